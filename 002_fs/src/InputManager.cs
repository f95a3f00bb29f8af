using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Reads the controls once a frame (Control.Update) and hands the Control settings to the
	/// objects linked to it. scanning is set while a key is being rebound.
	/// </summary>
	[AddComponentMenu("Bluefin Works/Managers/Input Manager")]
	public sealed class InputManager : Manager
	{
		private static InputManager s_instance = null;

		public static bool scanning = false;

		protected override void Awake()
		{
			if (s_instance != null)
			{
				Destroy(this); return;
			}

			base.Awake();
			s_instance = this;
		}

		private void Update()
		{
			Control.instance.Update();
		}

		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			ILinkable[] links = this.links;

			foreach (var link in links)
			{
				var obj = link as CoreObject;
				if (obj != null)
					obj.OnApplySettings(settingsType, settings);
			}

			return true;
		}

		public override int type { get { return Types.MANAGER_INPUT; } }
		public static InputManager instance { get { return s_instance; } }
	}
}
