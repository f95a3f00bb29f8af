using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Blood splats left on the ground where a character is hit. At most m_maxDecals stay; the
	/// oldest goes first. A splat inside a building belongs to the hit character's floor and is
	/// hidden with it.
	/// </summary>
	[AddComponentMenu("Bluefin Works/Managers/Decal Manager")]
	public sealed class DecalManager : Manager
	{
		public Transform m_bloodDecal;
		public int m_maxDecals = 64;

		private static DecalManager s_instance = null;

		private List<Transform> m_pDecals = new List<Transform>();
		private Dictionary<Transform, BuildingFloor> m_pFloors = new Dictionary<Transform, BuildingFloor>();

		protected override void Awake()
		{
			if (s_instance != null)
			{
				Destroy(this); return;
			}

			base.Awake();
			s_instance = this;
		}

		public override void Reset()
		{
			for (int i = 0; i < m_pDecals.Count; i++)
				if (m_pDecals[i] != null) Destroy(m_pDecals[i].gameObject);

			m_pDecals.Clear();
			m_pFloors.Clear();
		}

		/// <summary>
		/// Drops a splat on the floor below the hit point (down to 2 units).
		/// </summary>
		public static void Splat(Entity target, HitData hit)
		{
			if (s_instance == null || s_instance.m_bloodDecal == null || target == null || hit == null)
				return;

			RaycastHit ground;
			if (!Physics.Raycast(hit.point + Vector3.up * 0.1f, Vector3.down, out ground, 2f, Consts.LM_FLOOR))
				return;

			Quaternion rot = Quaternion.FromToRotation(Vector3.up, ground.normal) * Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
			Transform decal = Instantiate(s_instance.m_bloodDecal, ground.point + ground.normal * 0.01f, rot);
			s_instance.Add(decal, target.floor);
		}

		private void Add(Transform decal, BuildingFloor floor)
		{
			if (m_pDecals.Count >= m_maxDecals)
			{
				Transform old = m_pDecals[0];
				m_pDecals.RemoveAt(0);
				m_pFloors.Remove(old);
				if (old != null) Destroy(old.gameObject);
			}

			m_pDecals.Add(decal);

			if (floor != null)
			{
				m_pFloors[decal] = floor;
				decal.parent = floor.objectsContainer;
				SetVisible(decal, floor.visible);
			}
		}

		public void OnFloorVisibility(BuildingFloor floor, bool v)
		{
			foreach (var pair in m_pFloors)
				if (pair.Value == floor && pair.Key != null) SetVisible(pair.Key, v);
		}

		private static void SetVisible(Transform decal, bool v)
		{
			foreach (Renderer r in decal.GetComponentsInChildren<Renderer>())
				r.enabled = v;
		}

		public override int type { get { return Types.MANAGER_DECAL; } }
		public static DecalManager instance { get { return s_instance; } }
	}

	namespace DecalPool { }
}
