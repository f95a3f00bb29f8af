/*
 * Provides a single popup that lets the player pick a quantity on a slider before a
 * caller-supplied action runs. Open stores the action, an optional check and an optional cancel
 * callback, then sets the slider to the full maximum and shows the window. With a maximum of
 * exactly one, it runs the action at once and closes without showing. The check is evaluated on
 * every slider change to enable OK and colour the slider label, and again before the action runs,
 * so OK closes the window only when the check passes. Close clears all callbacks, and Update lets
 * held left and right buttons step the slider.
 */
using UnityEngine;

namespace fs
{
	// If single:	`OK` == close and execute action
	// If not single:	`OK` == ask to select amount and close and execute action
	public class AmountSelector : UIPopupWindow
	{
		/// <summary>
		/// Set by the first Awake. Later copies log an error and remove themselves. OnDestroy
		/// clears this only when it still points to the destroyed object.
		/// </summary>
		private static AmountSelector s_instance = null;
		/// <summary>
		/// Update calls Click() for the step to apply on each frame a direction is held, and calls
		/// Reset() once neither direction is held.
		/// </summary>
		private HoldClicker m_pHoldClicker = new HoldClicker();

		public delegate bool CallbackBool();

		/// <summary>
		/// Action run by a successful OK. It is null outside an open session, and then TryAction
		/// returns false.
		/// </summary>
		EventDelegate.Callback m_pAction;		
		/// <summary>
		/// Optional predicate on the current selection, where null means allowed. Both
		/// OnSliderChange and TryAction call it.
		/// </summary>
		CallbackBool m_pCheck;
		/// <summary>
		/// Optional callback that CancelPress runs before Close.
		/// </summary>
		EventDelegate.Callback m_pCancel;

		public static AmountSelector instance { get { return s_instance; } }
		public override bool isImportant { get { return true; } }
		public override bool isOpenedOnlyWhilePlayerAlive { get { return true; } }
		public override bool blockBackgroundActions { get { return true; } }

		[SerializeField] private UIDragableItem m_pItem;
		[SerializeField] private UIIntSlider m_pSlider;

		[SerializeField] private UIButton m_pBtnOk;
		[SerializeField] private UIButton m_pBtnCancel;

		[SerializeField] private UILabel m_pLabelCaption;
		[SerializeField] private UILabel m_pLabelOk;
		[SerializeField] private UILabel m_pLabelCancel;

		public int selectedAmount 
		{
			get 
			{
				// Falls back to 1 when no slider is assigned.
				if (m_pSlider == null)
					return 1;
				return m_pSlider.currentValue;
			}
		}
		//-------------------------------------------------------------------------
		protected override void Awake()
		{
			if (s_instance == null)
			{
				s_instance = this;
			}
			else
			{
				Debug.LogError("There must be only one AmountSelector instance in the scene! This copy will be destroyed: " + Tools.GetFullName(transform) + "\n" + "The first instance is on: " + Tools.GetFullName(s_instance.transform));
				// Destroy(this) removes only this component, not the GameObject. The return skips
				// the wiring below, so the duplicate never subscribes to the slider or buttons.
				Destroy(this);
				return;
			}

			if (m_pSlider == null) 
			{
				Debug.LogError("AmountSelector will not work correctly! No slider assigned!" + Tools.GetFullName(transform));
			}
			else
			{
				// A minimum of 1 keeps the selection positive. Each Open call sets the maximum.
				m_pSlider.min = 1;
				m_pSlider.sliderChanged += OnSliderChange;
			}

			if (m_pBtnOk == null) 
			{
				Debug.LogError("AmountSelector will not work correctly! \"OK\" button is not assigned!" + Tools.GetFullName(transform));
			}
			else
			{
				m_pBtnOk.onClick.Add(new EventDelegate(OkPress));
			}

			if (m_pBtnCancel == null) 
			{
				Debug.LogError("AmountSelector will not work correctly! \"Cancel\" button is not assigned!" + Tools.GetFullName(transform));
			}
			else
			{
				m_pBtnCancel.onClick.Add(new EventDelegate(CancelPress));
			}

			base.Awake();

			// Links this window to UIManager. What UIManager keeps depends on which link type this
			// object matches in its OnCreateLink.
			Tools.CreateLink(UIManager.instance, this);
		}

		//-------------------------------------------------------------------------
		protected override void Update()
		{
			base.Update();

			if (!isOpened)
			{
				return;
			}

			if (Control.GetButton("ui_left"))
			{
				if (m_pSlider.currentValue > m_pSlider.min)
				{
					// The boundary check avoids calling Click when nothing can move. The clamp
					// stops a large step from overshooting, e.g. value 3, min 1 and a step of 5
					// give −2, clamped to 1.
					m_pSlider.currentValue = Mathf.Clamp(m_pSlider.currentValue - m_pHoldClicker.Click(), m_pSlider.min, m_pSlider.max);
				}
			}
			else if (Control.GetButton("ui_right"))
			{
				if (m_pSlider.currentValue < m_pSlider.max)
				{
					m_pSlider.currentValue = Mathf.Clamp(m_pSlider.currentValue + m_pHoldClicker.Click(), m_pSlider.min, m_pSlider.max);
				}
			}
			else if (m_pHoldClicker.isStarted)
			{
				// Once both directions are released, the hold state resets so the next press
				// starts a fresh hold.
				m_pHoldClicker.Reset();
			}
		}

		//-------------------------------------------------------------------------
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// A destroyed duplicate leaves the registered instance untouched.
			if (s_instance == this)
			{
				s_instance = null;
			}
		}

		//-------------------------------------------------------------------------
		public void Open(int maxAmount, EventDelegate.Callback action, CallbackBool check, EventDelegate.Callback cancel)
		{
			if (m_pSlider == null)
			{
				Debug.LogError("AmountSelector can't open because UISlider is not assigned!" + Tools.GetFullName(transform));
				return;
			}

			if (maxAmount < 1)
			{
				Debug.LogWarning("AmountSelector.Open \"maxAmount\" parameter is less than 1. Function will nor work.");
				return;
			}

			if (action == null)
			{
				Debug.LogWarning("AmountSelector.Open \"action\" parameter is null. Function will nor work.");
				return;
			}

			// Максимальное кол-во предметов:
			if (maxAmount > 1)
			{
				// For a maximum of one, the slider max is left as it was, because that path closes
				// immediately below.
				m_pSlider.max = maxAmount; 
			}

			// Всегда начинаем ВСЕ перемещать:
			m_pSlider.currentValue = maxAmount;

			// The callbacks must be stored before TryAction reads them. Close clears them again in
			// the single-item path.
			m_pAction = action;
			m_pCancel = cancel;
			m_pCheck = check;

			// Если во всех стаках всего один предмет => сразу выполняем действие и закрываемся:
			if (maxAmount == 1)
			{
				// The TryAction result is ignored here. If the check fails, nothing runs, yet
				// Close still clears the callbacks.
				TryAction();
				Close();
				return;
			}

			// Evaluates the check once for the initial full amount, so the OK state and label
			// colour are correct before the window appears.
			OnSliderChange();
			Open();
		}

		//-------------------------------------------------------------------------
		public void Open(InventoryItem item, EventDelegate.Callback action, CallbackBool check, EventDelegate.Callback cancel)
		{
			if (item == null)
			{
				Debug.LogWarning("AmountSelector.Open \"item\" parameter is null. Function will nor work.");
				return;
			}

			if (m_pItem != null)
			{
				if (!m_pItem.gameObject.activeSelf)
				{
					NGUITools.SetActive(m_pItem.gameObject, true);
				}

				// Выставляем предмет на инвентарный объект
				m_pItem.item = item;
			}

			// Uses the item's quantity as the maximum, so a stack of one runs the action without
			// showing the window.
			Open(item.quantity, action, check, cancel);
		}

		//-------------------------------------------------------------------------
		public override void Close()
		{
			// With the callbacks cleared, a later OK does nothing until the next Open.
			m_pAction = null;
			m_pCheck = null;
			m_pCancel = null;

			if (m_pItem != null)
			{
				m_pItem.item = null;
				if (m_pItem.gameObject.activeSelf)
				{
					NGUITools.SetActive(m_pItem.gameObject, false); // Выключение: Критическое действие,
					                                                //   меняющее ID слоя в дочерних объектах.
				}
			}

			base.Close();
		}

		//-------------------------------------------------------------------------
		void OnSliderChange()
		{
			bool can = (m_pCheck == null || m_pCheck());

			if (m_pBtnOk != null)
			{
				m_pBtnOk.isEnabled = can;
			}
			
			if (m_pSlider != null)
			{
				m_pSlider.labelColor = can ? Color.white : Color.red;
			}
		}

		//-------------------------------------------------------------------------
		void OkPress()
		{
			// Проверка уже есть в TryAction
			if (TryAction()) 
			{
				// The window stays open when the check rejects the amount, so the player can move
				// the slider and press OK again.
				Close();
			}
		}

		//-------------------------------------------------------------------------
		void CancelPress()
		{
			if (m_pCancel != null)
			{
				m_pCancel();
			}

			Close();
		}

		//-------------------------------------------------------------------------
		// Avoid to close the window only in case, 
		//	when check function returns false: this makes us able to set callback functions
		// 	every time the AmountSelector depends on.
		// For example: during the reading Log items you don't need to drop off
		// 	items until AmountSelector's slider reaches zero. 
		bool TryAction()
		{
			if (m_pAction == null)
				return false;

			if (m_pCheck != null && !m_pCheck())
				return false;

			// All conditions to perform an action was accomplished:
			m_pAction();
			return true;
		}

		public override void UpdateLang()
		{
			if (m_pLabelCaption != null)
			{
				m_pLabelCaption.text = Tr.T("ui.hint.select_amount");	// Select amount:
			}

			if (m_pLabelOk != null)
			{
				// The joystick prefix is applied only when UpdateLang runs, so it does not follow
				// a device switch on its own.
				m_pLabelOk.text = (Control.isJoystick ? "(A) " : string.Empty) + Tr.T("ui.action.ok");		// OK
			}
			
			if (m_pLabelCancel != null)
			{
				m_pLabelCancel.text = (Control.isJoystick ? "(B) " : string.Empty) + Tr.T("ui.action.cancel");	// Cancel
			}
		}
	}
}
