using System;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Окошко подтверждения какого-либо действия.
	/// </summary>
	public class PopupConfirm
		: UIPopupWindow
	{
		[SerializeField]
		private UIButton m_pBtnOk = null;         // Кнопка подтверждения действия
		[SerializeField]
		private UIButton m_pBtnCancel = null;     // Кнопка отказа от действия
		[SerializeField]
		private UILabel m_pLblText = null;        // Подпись
		[SerializeField]
		private UILabel m_pLblOk = null;          // Надпись на кнопке ok
		[SerializeField]
		private UILabel m_pLblCancel = null;      // Надпись на кнопке cancel

		/// <summary>
		/// Срабатывает, когда пользователь нажал 'ok', после срабатывания ивента инстанс PopupConfirm'а '
		/// уничтожается и диспечер освобождает ресурсы.
		/// </summary>
		public event EventDelegate.Callback OnConfirm = null;

		/// <summary>
		/// Handlers are added before base.Awake so they are in place whatever the base setup does.
		/// </summary>
		protected override void Awake()
		{
			// Ставим обработчик на кнопку OK
			if (m_pBtnOk == null)
				Debug.Log("\"Ok\" Button is not set in inspector!\n"+Tools.GetFullName(this.transform));
			else
			{
				// ConfirmNClose already calls Close, so with this second handler Close runs twice
				// on one OK click.
				m_pBtnOk.onClick.Add(new EventDelegate(this.ConfirmNClose));
				m_pBtnOk.onClick.Add(new EventDelegate(this.Close));
			}

            // Ставим обработчик на кнопку Cancel
			if (m_pBtnCancel == null)
				Debug.Log("\"Cancel\" Button is not set in inspector!\n"+Tools.GetFullName(this.transform));
			else
			{
				m_pBtnCancel.onClick.Add(new EventDelegate(this.OnClose));
			}

			base.Awake();
		}

		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			// Only the Control settings change the labels here, since the "(A)"/"(B)" hints depend
			// on joystick use.
			if (settingsType == SettingsType.Control)
			{
				this.UpdateLang();
			}
			return true;
		}

		// Подтверждение и закрытие окошка
		private void ConfirmNClose()
		{
			// Close runs before the event, so OnConfirm handlers see the popup already closed and
			// must not touch it.
			this.Close();
			if (OnConfirm != null)
            {
		  		this.OnConfirm();
            }
		}

		/// <summary>
		/// Closing also asks the manager to destroy the whole popup, so an instance is used once
		/// and never reopened.
		/// </summary>
		public override void Close()
		{
			base.Close();
			manager.DestroyRootObject(this);
		}

		public override void UpdateLang()
		{
			if (m_pLblOk != null)
				m_pLblOk.text = (Control.isJoystick ? "(A) " : String.Empty) + Tr.T("ui.action.ok");
			if (m_pLblCancel != null)
				m_pLblCancel.text = (Control.isJoystick ? "(B) " : String.Empty) + Tr.T("ui.action.cancel");
		}

		#region Non-inherited Properties

		public override bool blockBackgroundActions
		{
			get { return true; }
		}

		public override bool isImportant
		{
			get { return false; }
		}

		public override bool isOpenedOnlyWhilePlayerAlive
		{
			get { return true; }
		}

		public UILabel textLabel
		{
			get { return m_pLblText; }
		}

		/// <summary>
		/// Reads an empty string and ignores writes when no text label is set.
		/// </summary>
		public string text
		{
			get { return m_pLblText != null ? m_pLblText.text : String.Empty; }
			set 
			{
				if (m_pLblText == null)
					return;
				m_pLblText.text = value; 
			}
		}
		#endregion
	}
}
