/*
 * Runs a single fishing popup. Open(rs) stores the resource source, finds tackle of that source's
 * tool class in the player's inventory, and shows either that item with an hours slider or a
 * missing-tackle message. While the popup is open, Update closes it when the player leaves use
 * distance and steps the slider on held ui_left/ui_right. OK runs Fish, which passes the source,
 * the slider value and the tackle to SceneManager.StartFishing and then closes.
 */
using System;
using UnityEngine;

namespace fs
{
    /// <summary>
    /// Popup for fishing.
    /// </summary>
	public class PopupFishing
		: UIPopupWindow
	{
		/// <summary>
		/// Single instance of PopupFishing.
		/// </summary>
		private static PopupFishing s_instance = null;

		[SerializeField]
		private UILabel m_pLabelCaption = null;         // Label with 'Fishing' string
		[SerializeField]
		private UILabel m_pLabelNoTackle = null;        // Label shown if player has no fishing tackle
		[SerializeField]
		private UIWidget m_pItemNSlider = null;         // Widget for tackle item and slider
		[SerializeField]
		private UIDragableItem m_pItem = null;          // Item component
		[SerializeField]
		private UIFloatSlider m_pSlider = null;         // Time slider (how log player wants to fish)
		[SerializeField]
		private UILabel m_pLabelHours = null;           // Label with 'hours' measure
		[SerializeField]
		private UIButton m_pBtnOk = null;               // Apply button
		[SerializeField]
		private UILabel m_pLabelOk = null;              // Apply button label
		[SerializeField]
		private UIButton m_pBtnCancel = null;           // Cancel button
		[SerializeField]
		private UILabel m_pLabelCancel = null;          // Cancel button label

		/// <summary>
		/// Resource source in which player wants to fish.
		/// </summary>
		private ResourceSource m_pResourceSource;
		/// <summary>
		/// Smooth slider value changer.
		/// </summary>
		private HoldClicker m_pHoldClicker = new HoldClicker();

		/// <summary>
		/// Get single instance of PopupFishing.
		/// </summary>
		public static PopupFishing instance { get { return s_instance; } }

		protected override void Awake()
		{
			// An extra copy only logs the error; s_instance keeps the first one, and the extra
			// copy is not destroyed here.
			if (s_instance == null)
				s_instance = this;
			else
				Debug.LogError("This instance of PopupFishing is ecxess and must be destroyed: "+
							   Tools.GetFullName(this.transform)+"\n"+
							   "First one here: "+Tools.GetFullName(s_instance.transform));

			if (m_pItemNSlider == null)
				Debug.LogError("\"Item and Slider\" widget is not set in inspector for PopupFishing, script will not work!\n"+Tools.GetFullName(this.transform));
			if (m_pItem == null)
				Debug.LogError("UIDragableItem is not set in inspector for PopupFishing, script will not work!\n"+Tools.GetFullName(this.transform));
			if (m_pSlider == null)
				Debug.LogError("UIFloatSlider is not set in inspector for PopupFishing, script will not work: "+Tools.GetFullName(this.transform));
			else
			{
				// The range is 0.5 to 6, measured by the hours label, and starts at 3; Open sets
				// steps back to 12.
				m_pSlider.precision = 1;
				m_pSlider.steps = 12;
				m_pSlider.min = 0.5f;
				m_pSlider.max = 6f;
				m_pSlider.currentValue = 3f;
			}
            if (m_pBtnOk == null)
                Debug.LogError("Button \"Ok\" is not set in inspector for PopupFishing, popup will work incorrectly: " + Tools.GetFullName(transform));
            else
                m_pBtnOk.onClick.Add(new EventDelegate(Fish));
            if (m_pBtnCancel == null)
                Debug.LogError("Button \"Cancel\" is not set in inspector for PopupFishing, popup will work incorrectly: " + Tools.GetFullName(transform));
            else
                m_pBtnCancel.onClick.Add(new EventDelegate(Close));

			base.Awake();
			Tools.CreateLink(UIManager.instance, this);
		}

		protected override void Update()
		{
			base.Update();

			if (!isOpened)
				return;

			// Distance between player and resource source
			if (!UITools.CheckInUseDistance(m_pResourceSource))
			{
				this.Close();
			}

			// With neither direction held, a started HoldClicker is reset so the next press starts
			// fresh.
			if (Control.GetButton("ui_left"))
			{
				// Each held frame subtracts the step HoldClicker.Click returns and clamps to the
				// range. For example, 0.7 minus a step of 0.5 gives 0.2, which is clamped to 0.5.
				// At the minimum, Click is not called.
				if (m_pSlider.currentValue > m_pSlider.min)
					m_pSlider.currentValue = Mathf.Clamp(m_pSlider.currentValue - m_pHoldClicker.Click(), m_pSlider.min, m_pSlider.max);
			}
			else if (Control.GetButton("ui_right"))
			{
				// At 5.8, adding a step of 0.5 gives 6.3, which is clamped to 6.
				if (m_pSlider.currentValue < m_pSlider.max)
					m_pSlider.currentValue = Mathf.Clamp(m_pSlider.currentValue + m_pHoldClicker.Click(), m_pSlider.min, m_pSlider.max);
			}
			else if (m_pHoldClicker.isStarted)
				m_pHoldClicker.Reset();
		}

		/// <summary>
		/// Open window for player for specified resource source.
		/// </summary>
		/// <param name="rs">Resource source to fish.</param>
		public void Open(ResourceSource rs)
		{
			if (rs == null)
				return;

			if (m_pSlider != null)
				m_pSlider.steps = 12;

			// The base Open may leave the window closed; then no source is stored and the widgets
			// stay as they were.
			this.Open();
			if (!isOpened)
				return;

			this.m_pResourceSource = rs;
			// A null result means the player has no tackle of the required tool class; every
			// widget below keys off that null.
			InventoryItem fishingTackle = Player.instance.inventory.FindByToolClass(m_pResourceSource.toolClass);

			if (m_pItemNSlider != null)
				NGUITools.SetActive(m_pItemNSlider.gameObject, fishingTackle != null);
			if (m_pItem != null)
				m_pItem.item = fishingTackle;
			if (m_pLabelNoTackle != null)
			{
				NGUITools.SetActive(m_pLabelNoTackle.gameObject, fishingTackle == null);
				if (fishingTackle == null)
					m_pLabelNoTackle.text = String.Format(Tr.T("ui.message.you_dont_have"), StringTools.ToolClassToString(m_pResourceSource.toolClass));
			}
			// Without tackle, OK is disabled, so the button cannot start Fish.
			if (m_pBtnOk != null)
				m_pBtnOk.isEnabled = fishingTackle != null;
		}

		public override void Close()
		{
			// Clearing the source first leaves Fish and the distance check with no source once the
			// window closes.
			m_pResourceSource = null;
			base.Close();
		}

		/// <summary>
		/// Fish on GameScene.
		/// </summary>
		private void Fish()
		{
			// The source is set only between a successful Open and the next Close.
			if (m_pSlider == null || m_pResourceSource == null)
				return;
			// FishingData is built before Close, since Close nulls m_pResourceSource.
			SceneManager.instance.StartFishing(new FishingData(m_pResourceSource, m_pSlider.currentValue, m_pItem.item));
			Close();
		}

		public override void UpdateLang()
		{
			if (m_pLabelCaption != null)
				m_pLabelCaption.text = Tr.T("ui.action.fishing");
			if (m_pLabelHours != null)
				m_pLabelHours.text = Tr.T("string.h");
			// On a joystick, the button labels get the pad prefix (A) or (B) before the localized
			// text.
			if (m_pLabelOk != null)
				m_pLabelOk.text = (Control.isJoystick ? "(A) " : String.Empty) + Tr.T("ui.action.ok");
			if (m_pLabelCancel != null)
				m_pLabelCancel.text = (Control.isJoystick ? "(B) " : String.Empty) + Tr.T("ui.action.cancel");
		}

		#region Non-inherited Properties

		public override bool isImportant
		{
			get { return true; }
		}

		public override bool blockBackgroundActions
		{
			get { return true; }
		}

		public override bool isOpenedOnlyWhilePlayerAlive
		{
			get { return true; }
		}
        #endregion
    }
}
