/*
 * Shows a popup menu with one generated button per action of a UIContext, stacked downwards from
 * the top. Depending on the scene UI state, the menu is either centred and semi-transparent or
 * placed at the cursor fully opaque. The first instance becomes the static instance, and further
 * instances are allowed. ClearMenu is hooked on close: it destroys the generated buttons and drops
 * the context, and a non-static instance also destroys its own GameObject.
 */
using System;
using UnityEngine;

namespace fs
{
	public class ContextMenu : UIPopupWindow
	{
		/// <summary>
		/// Only the first Awake sets this field. Other instances are kept until their first close.
		/// </summary>
		private static ContextMenu s_instance;
		[SerializeField] private UIWidget m_pBtnContainer;
		[SerializeField] private Button m_pButtonPrefab;
		[SerializeField] private UISprite m_pBackground;
		[SerializeField] private UILabel m_pLabel;

		UIContext m_pContext;
		ContextMenu m_pSubMenu = null;

		public static ContextMenu instance { get { return s_instance; } }
		public override bool isImportant { get { return false; } }
		public override bool isOpenedOnlyWhilePlayerAlive { get { return false; } }
		public override bool blockBackgroundActions { get { return true; } }

		public string labelText
		{
			get
			{
				return m_pLabel.text;
			}
			set
			{
				m_pLabel.text = value;
			}
		}

		/// <summary>
		/// Takes x and y from the background's left and top anchor absolute offsets, while the
		/// setter goes through SetRect.
		/// </summary>
		public Rect position 
		{ 
			get
			{
				return new Rect(
					m_pBackground.leftAnchor.absolute, 
					m_pBackground.topAnchor.absolute, 
					m_pBackground.width,
					m_pBackground.height);
			}
			set
			{
				m_pBackground.SetRect(value.xMin, value.yMin, value.width, value.height);
			}
		}
		
		//-------------------------------------------------------------------------
		protected override void Awake()
		{
			// Only one instance allowed:
			if (s_instance == null)
			{
				s_instance = this;
			}

			// Hooked in Awake, so every close path, whether a menu button or OnClick, clears the
			// generated buttons.
			CloseCallback += ClearMenu;

			base.Awake();
		}

		//-------------------------------------------------------------------------
		protected override void OnEnable()
		{
			base.OnEnable();
		}

		//-------------------------------------------------------------------------
		protected override void Start()
		{
			base.Start();
		}

		//-------------------------------------------------------------------------
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (s_instance == this)
			{
				s_instance = null;
			}
		}

		//-------------------------------------------------------------------------
		public void OpenMenu(string caption, UIContext context)
		{
			// Without a context or a button prefab, the menu does not open at all.
			if (context == null || m_pButtonPrefab == null)
				return;

			labelText = caption;
			m_pContext = context;
			UIContext.Action[] arr = m_pContext.actions;

			// In fact: Last button's position.
			int vertPos = 0;

			for (int i = 0; i < arr.Length; i++)
			{
				GameObject go = NGUITools.AddChild(m_pBtnContainer.gameObject, m_pButtonPrefab.gameObject);
				if (!go.activeSelf)
				{
					NGUITools.SetActive(go, true);
				}
				go.name = "Button_" + i;

				Button cmenuBtn = go.GetComponent<Button>();
				if (cmenuBtn == null)
				{
					Log.Error("Button component of ContextMenu button \"" + Tools.GetFullName(go.transform) + "\" is null!");
					// A copy without a Button component stays in the container and is skipped, so
					// vertPos does not advance for it.
					continue;
				}

				// Установка позиции элемента:
				cmenuBtn.transform.localPosition = new Vector3(0.0f, vertPos, 0.0f);
				// Each button sits 62 units below the previous one, so after n buttons vertPos is
				// −62n.
				vertPos -= 62; // Button height plus space between buttons.

				if (arr[i].closeContextMenu)
				{
					// Close is added before the action callback, so it comes first in the button's
					// click list.
					cmenuBtn.button.onClick.Add(new EventDelegate(Close));
				}

				if (arr[i].callback != null)
				{
					cmenuBtn.button.onClick.Add(new EventDelegate(arr[i].callback));
				}

				// Установка текста надписи:
				cmenuBtn.label.text = arr[i].labelText;
			}

			// Sizing and placement below follow Open and depend on the final vertPos.
			base.Open();

			// Set the menu on it's position:
			m_pBackground.height = -vertPos + 60 + 5;

			// The background height is 62 per button plus 65, e.g. three buttons give vertPos −186
			// and a height of 251. The cursor branch leaves the buttons' own opacity unchanged.
			if (SceneUIManager.state == UIState.PopupWindow)
			{
				UITools.CenterOnScreen(m_pBackground);
				SetOpacity(0.7f, true);
			}
			else
			{
				UITools.SetOnMouse(m_pBackground);
				SetOpacity(1.0f, false);
			}
		}

		//-------------------------------------------------------------------------
		void OnClick()
		{
			Close();
		}

		//-------------------------------------------------------------------------
		void ClearMenu()
		{
			Tools.DestroyAllChilds(m_pBtnContainer);
			m_pContext = null;
			// A menu that is not the static instance removes its whole GameObject once closed.
			if (s_instance != this)
				Destroy(gameObject);
		}

		//-------------------------------------------------------------------------
		void SetOpacity(float opacity, bool changeButtonsOpacity)
		{
			if (m_pBackground != null)
			{
				m_pBackground.alpha = opacity;
			}

			if (changeButtonsOpacity && m_pBtnContainer != null)
			{
				m_pBtnContainer.alpha = opacity;
			}
		}
	}
}
