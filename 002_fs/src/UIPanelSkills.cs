/*
 * Lists fourteen fixed skills as UISkill rows and lets the player spend a counted inventory item
 * on them before confirming. UpdateSlotsInfo copies the item's quantity into the antrazidol
 * property, builds the rows on its first call and resets them on later calls. Each row receives
 * this panel in Init. Commit removes from the inventory the difference between the stored quantity
 * and antrazidol, commits every row, then refreshes all slots. Reset destroys the rows so that the
 * next refresh builds them again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public class UIPanelSkills : UILUCHPanel
	{
		#region Variables
		[SerializeField]
		private UIScrollView m_pScrollView;
		private UIPanel m_pScrollPanel;
		[SerializeField]
		private UIWidget m_pListContainer;
		[SerializeField]
		private int m_pListPadding = 10;
		[SerializeField]
		private UISkill m_pPrefabSkill;
		private UISkill[] m_pSkills;
		/// <summary>
		/// This order sets the row order and the two-digit prefix of each row's name.
		/// </summary>
		private string[] m_pSkillsList =
		{
			"strength","endurance","hearing","vision",
			"resistance","stealth",
			"melee_weapon","firearm_weapon","tech_weapon","explosives","armor","crafting","lockpick","gathering"
		};
		[SerializeField]
		private UIButton			m_pBtnConfirm;
		[SerializeField]
		private UILabel				m_pLblConfirm;
		[SerializeField]
		private UILabel				m_pLblAntrazidol;
		[SerializeField]
		private UILabel				m_pLblAntrazidolAmount;
		[SerializeField]
		private UILabel				m_pLblAttrName;
		[SerializeField]
		private UILabel				m_pLblAttrDescr;
		private bool				m_pInited;
		private InventoryItem		m_pAntrazidolItem;
		private int					m_pAntrazidol;
		#endregion

		#region Interface
		public override PanelSide side { get { return PanelSide.Left; } }
		public override bool oneSidePanel { get { return true; } }
		public override string panelName { get { return "Skills"; } }

		public int antrazidol
		{
			get { return m_pAntrazidol; }
			set
			{
				m_pAntrazidol = value;
				(m_pLblAntrazidolAmount).text = m_pAntrazidol.ToString();
				// Confirm is enabled only when the item exists and the value differs from its
				// stored quantity.
				if (m_pBtnConfirm != null)
					m_pBtnConfirm.isEnabled = (m_pAntrazidolItem != null && !(m_pAntrazidolItem.quantity == m_pAntrazidol));
			}
		}
		#endregion

		#region Core
		protected override void Awake()
		{
			base.Awake();

			if (m_pScrollView == null) Debug.LogError("ScrollView is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pScrollPanel = m_pScrollView.GetComponent<UIPanel>();
			if (m_pListContainer == null) Debug.LogError("Skills List Container is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pBtnConfirm == null) Debug.LogError("\"Confirm\" Button is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pBtnConfirm.onClick.Add(new EventDelegate(Commit));
			if (m_pLblConfirm == null) Debug.LogError("\"Confirm\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pLblAntrazidol == null) Debug.LogError("\"Antrazidol (name)\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pLblAntrazidolAmount == null) Debug.LogError("\"Antrazidol Amount\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pLblAttrName == null) Debug.LogError("\"Attribute Name\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pLblAttrDescr == null) Debug.LogError("\"Attribute Description\" Label is not set in inspector!\n" + Tools.GetFullName(transform));

			Tools.CreateLink(UIManager.instance, this);
		}
		#endregion

		#region UpdateLang
		public override void UpdateLang()
		{
			if (m_pLblConfirm != null) m_pLblConfirm.text = Tr.T("ui.action.confirm");
			if (m_pLblAntrazidol != null) m_pLblAntrazidol.text = InfoManager.GetItemInfo(609002).name;

			if (m_pSkills == null) return;
			for (int i = 0; i < m_pSkills.Length; i++)
			{
				m_pSkills[i].UpdateLang();
			}
		}
		#endregion

		#region Update slots
		public override void UpdateSlotsInfo()
		{
			// A hidden panel skips the whole refresh, including the base one, so the rows are
			// first built on a refresh while the panel is visible.
			if (!isVisible) return;
			base.UpdateSlotsInfo();

			m_pAntrazidolItem = Player.instance.inventory.Find(609002, RottenType.Both);
			// A missing item counts as zero.
			this.antrazidol = m_pAntrazidolItem == null ? 0 : m_pAntrazidolItem.quantity;

			if (!m_pInited) Init();
			else
			{
				// Later refreshes clear the description and reset each row instead of rebuilding
				// them.
				SetDescription(null);
				for (int i = 0; i < m_pSkills.Length; i++)
				{
					m_pSkills[i].Reset();
				}
			}
		}

		public override void Reset()
		{
			// Old rows are removed here; the rows are built again on the next refresh.
			if (m_pSkills != null)
			{
				for (int i = 0; i < m_pSkills.Length; i++)
				{
					Destroy(m_pSkills[i].gameObject);
				}
				m_pSkills = null;
			}
			m_pInited = false;
		}

		public void Commit()
		{
			// Nothing is committed without rows or the item, or when the counter exceeds the
			// stored quantity, which would make the removed amount negative.
			if (m_pSkills == null || m_pAntrazidolItem == null || m_pAntrazidolItem.quantity < antrazidol) return;

			// With 5 in the inventory and antrazidol at 2, 3 are recorded as consumed and removed.
			if (SteamworksManager.statsValid)
				SteamworksManager.stats.AddAntrazidolConsumed(m_pAntrazidolItem.quantity - m_pAntrazidol);
			m_pAntrazidolItem.DecreaseQuantity(m_pAntrazidolItem.quantity - m_pAntrazidol);

			for (int i = 0; i < m_pSkills.Length; i++)
			{
				m_pSkills[i].Commit();
			}

			SceneUIManager.instance.UpdateAllSlots();
		}

		public void UpdateButtons()
		{
			if (m_pSkills == null) return;
			for (int i = 0; i < m_pSkills.Length; i++)
			{
				m_pSkills[i].UpdateButtons();
			}
		}

		public void SetDescription(SkillInfo info)
		{
			// A null info clears both labels; otherwise the name is shown in quotes.
			if (m_pLblAttrName != null) m_pLblAttrName.text = info == null ? string.Empty : string.Format("\"{0}\"", info.name);
			if (m_pLblAttrDescr != null) m_pLblAttrDescr.text = info == null ? string.Empty : info.description;
		}

		private void Init()
		{
			if (m_pScrollView == null || m_pScrollPanel == null || m_pListContainer == null || m_pPrefabSkill == null) return;

			m_pListContainer.width = (int)m_pScrollPanel.width;
			// The height is one row plus padding per skill, plus the soft-clip margin at top and
			// bottom. With 60-high rows, padding 10, 14 skills and softness 4, that is 70 × 14 + 8
			// = 988.
			m_pListContainer.height = (m_pPrefabSkill.widget.height + m_pListPadding) * m_pSkillsList.Length + Mathf.CeilToInt(m_pScrollPanel.clipSoftness.y) * 2;
			
			m_pSkills = new UISkill[m_pSkillsList.Length];
            for (int i = 0; i < m_pSkillsList.Length; i++)
            {
                UISkill uiSkill = NGUITools.AddChild(m_pListContainer.gameObject, m_pPrefabSkill.gameObject).GetComponent<UISkill>();
                uiSkill.Init(this, InfoManager.GetSkill(m_pSkillsList[i]));
                uiSkill.name = string.Format("{0}_{1}", UITools.AddZeroes(i, 2), uiSkill.info.id);
                // Each row sits one row pitch below the previous one, offset by the soft-clip
                // margin. In the example above, row 2 is at y -(140 + 4) = -144.
                uiSkill.transform.localPosition = new Vector3(0, -((uiSkill.widget.height + m_pListPadding) * i + m_pScrollPanel.clipSoftness.y), 0);
                m_pSkills[i] = uiSkill;
            }

			m_pScrollView.ResetPosition();
			// This flag is set last, so an early return above leaves Init to run again on the next
			// refresh.
			m_pInited = true;
		}
		#endregion
	}
}
