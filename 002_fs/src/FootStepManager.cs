using UnityEngine;

namespace fs
{
	/// <summary>
	/// Plays a character's foot steps with the sound of the ground under it: the material of the
	/// collider below, or snow outdoors when nothing is below.
	/// </summary>
	[AddComponentMenu("Bluefin Works/Managers/Foot Step Manager")]
	public sealed class FootStepManager : Manager
	{
		private static FootStepManager s_instance = null;

		protected override void Awake()
		{
			if (s_instance != null)
			{
				Destroy(this); return;
			}

			base.Awake();
			s_instance = this;
		}

		/// <summary>
		/// A step is heard only when sound is set (a new leg); the volume follows the ground
		/// material and the character's movement type.
		/// </summary>
		public static void FootStep(Chr chr, int leg, bool outdoor, bool sound)
		{
			if (s_instance == null || !sound || chr == null || chr.m_footStepsAudioSource == null)
				return;

			MaterialInfo material;
			RaycastHit ground;
			if (Physics.Raycast(chr.position + Vector3.up * 0.5f, Vector3.down, out ground, 1f, Consts.LM_FLOOR))
				material = InfoManager.GetMaterialInfo(ground.collider.sharedMaterial);
			else
				material = InfoManager.GetMaterialInfo(outdoor ? MaterialType.Snow : MaterialType.Default);

			if (material == null)
				return;

			MovementType movement = chr.movementType;
			AudioManager.PlayFootStep(chr.m_footStepsAudioSource, material.GetRandomClip(movement),
				material.footStepsVolumeFactor * material.GetMovementVolumeFactor(movement), Consts.C_MAX_FOOT_STEP_SOUND_DISTANCE);
		}

		public override int type { get { return Types.MANAGER_FOOT_STEP; } }
		public static FootStepManager instance { get { return s_instance; } }
	}
}
