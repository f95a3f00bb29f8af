using UnityEngine;

namespace fs
{
	/// <summary>
	/// Tells the camera and the hearing objects whether the player is listening (hearing mode).
	/// </summary>
	[AddComponentMenu("Bluefin Works/Managers/Hearing Manager")]
	public sealed class HearingManager : Manager
	{
		private static HearingManager s_instance = null;

		protected override void Awake()
		{
			if (s_instance != null)
			{
				Destroy(this); return;
			}

			base.Awake();
			s_instance = this;
		}

		public bool isHearing { get { return Player.instance != null && Player.instance.isHearing; } }

		public override int type { get { return Types.MANAGER_HEARING; } }
		public static HearingManager instance { get { return s_instance; } }
	}
}
