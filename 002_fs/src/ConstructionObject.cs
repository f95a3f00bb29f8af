using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// A finished construction. Manual spawners among its children are listed for whoever places
	/// it, to run them with it.
	/// </summary>
	public class ConstructionObject : Entity
	{
		protected List<Spawner> m_pManualSpawners = new List<Spawner>();

		protected override void Awake()
		{
			base.Awake();

			foreach (Spawner s in GetComponentsInChildren<Spawner>())
				if (s.spawnerType == Spawner.SpawnerType.Manual)
					m_pManualSpawners.Add(s);
		}

		public override int type { get { return Types.ENTITY_BASE; } }
		public override int subType { get { return Types.BASE_CONSTRUCTION_OBJECT; } }

		public bool allowedPlacingInBuilding { get { return (baseEntityData as ConstructionObjectData).allowedPlacingInBuilding; } }
		public List<Spawner> manualSpawners { get { return m_pManualSpawners; } }
	}

	/// <summary>
	/// A construction holding a building (its own, not the floor it stands on). On spawn the
	/// floors and entries take the uids saved in the data, so saved floor links find them again.
	/// </summary>
	public class BuildingConstructionObject : ConstructionObject
	{
		protected Building m_pBuilding;

		protected override void Awake()
		{
			base.Awake();

			m_pBuilding = GetComponentInChildren<Building>();
		}

		public override void Spawn(BaseEntityData data)
		{
			base.Spawn(data);

			BuildingConstructionObjectData d = data as BuildingConstructionObjectData;

			if (d == null || m_pBuilding == null)
				return;

			foreach (KeyValuePair<int, string> kv in d.buildingFloorUids)
				if (kv.Key < m_pBuilding.floors.Count)
					m_pBuilding.floors[kv.Key].uid = kv.Value;

			foreach (KeyValuePair<int, Pair<string, string>> kv in d.entriesUids)
			{
				EntryObject entry = kv.Key < m_pBuilding.entries.Count ? m_pBuilding.entries[kv.Key].entry as EntryObject : null;

				if (entry != null)
					entry.SetUid(kv.Value.first, kv.Value.second);
			}
		}

		public new Building building { get { return m_pBuilding; } }
	}
}
