/*
 * Each instance ties one ConstructionsCategory to a button. Init copies the category id, names the
 * game object after it, loads the icon from Resources and sets the translated label. A click calls
 * Select, which stores the id in a static field shared by every instance. SelectionChanged is
 * raised only when that value actually changes. OnDestroy resets the field to -1, meaning no
 * selection, when the destroyed button held it.
 */
using UnityEngine;

namespace fs
{
	public class UIBuildCategory : MonoBehaviour
	{
		//===============================

		public event EventDelegate.Callback SelectionChanged;

		//--------------------------------

		public static int selectedCategory { get { return s_selected; } }
		public ConstructionsCategory category { get { return m_pCategory; } }
		public int categoryId { get { return m_pCategoryId; } }
		public UIButton button { get { return m_pButton; } }

		//===============================

		[SerializeField]
		private UITexture m_pIcon = null;

		[SerializeField]
		private UILabel m_pLabelName = null;

		//--------------------------------

		private ConstructionsCategory	m_pCategory = null;
		private UIButton				m_pButton = null;
		private int						m_pCategoryId = -1;

		private static int			s_selected = -1;

		//================================

		private void Awake()
		{
			// Caches the button and checks it in one step; the error is only logged, so the
			// component keeps running with a null button.
			if ((m_pButton = GetComponent<UIButton>()) == null)
				Debug.LogError("UIBuildCategory must be assigned to gameObjects with UIButton component!\n" +
					Tools.GetFullName(transform));
		}

		//--------------------------------

		public bool Init(ConstructionsCategory category)
		{
			if (category == null)
				return false;

			m_pCategory = category;
			m_pCategoryId = m_pCategory.id;
			name = m_pCategoryId.ToString();

			if (m_pIcon != null)
				m_pIcon.mainTexture = Resources.Load(m_pCategory.icon, typeof(Texture)) as Texture;

			UpdateLang();
			return true;
		}

		//--------------------------------

		public void Select()
		{
			// A button that was never initialised keeps id -1 and is ignored, and clicking the
			// already selected category raises no event.
			if(m_pCategoryId == -1 || s_selected == m_pCategoryId)
				return;

			s_selected = m_pCategoryId;

			if(SelectionChanged != null)
				SelectionChanged();
		}

		private void OnClick()
		{
			Select();
		}

		private void OnDestroy()
		{
			if(s_selected == m_pCategoryId)
				s_selected = -1;
		}

		//--------------------------------

		public void UpdateLang()
		{
			if(m_pLabelName != null)
				m_pLabelName.text = Tr.T(m_pCategory.nameKey);
		}
	}
}
