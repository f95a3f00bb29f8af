/*
 * Keeps one persistent manager that tracks the scene's entries, AI, vehicles, resource sources and
 * building floors, runs the player's timed actions (fishing, resting, teleportation, world-map
 * travel), and saves and restores scene entities as a Value dictionary. The shared state is
 * m_pAction: each Start method proceeds only from the state it expects, sets its action, and its
 * coroutine or the load-completed handler returns it to None, so at most one action runs at a
 * time. OnCreateLink and OnDestroyLinks sort linked objects into the AI, vehicle, entry and
 * resource collections. Serialize groups entities into typed lists. Deserialize spawns them back
 * in a fixed order, with constructions first, so that floors of restored buildings are registered
 * before later entries look up their floor_uid. A static map, keyed by the hash of each entity's
 * uid, offers entity lookup apart from the link collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
	[AddComponentMenu("CyroZo/Managers/Scene Manager")]
	public sealed class SceneManager : Manager
	{
		/// <summary>
		/// Signal ids passed to EmitSignal. A cancelled world-map move emits
		/// ON_WORLD_MAP_MOVE_CANCELED and then ON_WORLD_MAP_MOVE_STOPPED, because the cancel path
		/// calls StopWorldMapMove.
		/// </summary>
		public const int ON_RESTING_STARTED = 101;
		public const int ON_RESTING_COMPLETED = 102;
		public const int ON_RESTING_CANCELED = 103;
		public const int ON_TELEPORTATION_STARTED = 104;
		public const int ON_TELEPORTATION_COMPLETED = 105;
		public const int ON_FISHING_STARTED = 106;
		public const int ON_FISHING_COMPLETED = 107;
		public const int ON_FISHING_CANCELED = 108;
		public const int ON_ACQUIRE_ENTRY = 109;
		public const int ON_RELEASE_ENTRY = 110;
		public const int ON_WORLD_MAP_STARTED = 111;
		public const int ON_WORLD_MAP_STOPPED = 112;
		public const int ON_WORLD_MAP_MOVE_STARTED = 113;
		public const int ON_WORLD_MAP_MOVE_CANCELED = 114;
		public const int ON_WORLD_MAP_MOVE_STOPPED = 115;

		/// <summary>
		/// Set by CancelAction and read by the process loops, which clear it when they consume it.
		/// Every action start and end also clears it, so a stale request cannot cancel the next
		/// action.
		/// </summary>
		private bool m_pCancelOperationFlag = false;
		/// <summary>
		/// The single current action. Start methods refuse to run unless this holds the state they
		/// expect, which is None for most of them.
		/// </summary>
		private SceneAction m_pAction = SceneAction.None;
		/// <summary>
		/// True only between StartWorldMapMove and StopWorldMapMove, and only while the action is
		/// WorldMap.
		/// </summary>
		private bool m_pWorldMapMove = false;
		/// <summary>
		/// Kept so StopWorldMapMove can cancel the running travel coroutine.
		/// </summary>
		private Coroutine m_pUpdateWorldMapMove = null;
		private Coroutine m_pUpdateAI = null;
		/// <summary>
		/// Entries keyed by entryUid. Registering a second entry with the same uid replaces the
		/// first.
		/// </summary>
		private Dictionary<string, IEntry> m_pEntries = new Dictionary<string, IEntry>();
		/// <summary>
		/// At most one entry is acquired at a time. Update releases it once the player moves out of
		/// range.
		/// </summary>
		private IEntry m_pAcquiredEntry = null;
		/// <summary>
		/// Set only by OnPlayerDie while the world map is open and cleared by StartWorldMap.
		/// StopWorldMap then skips travel and forces a fade, and DieProccess skips its fade delay.
		/// </summary>
		private bool m_pPlayerDie = false;

		private Dictionary<Building, List<BuildingFloor>> m_pBuilding = new Dictionary<Building, List<BuildingFloor>>();
		/// <summary>
		/// Floors by uid, filled by Prepare and by restored constructions. Floors with an empty uid
		/// are never added, so an empty floor_uid never resolves to one of them.
		/// </summary>
		private Dictionary<string, BuildingFloor> m_pBuildingFloorByUid = new Dictionary<string, BuildingFloor>();
		/// <summary>
		/// A HashSet, so linking the same AI twice keeps a single copy.
		/// </summary>
		private HashSet<AI> m_pAI = new HashSet<AI>();
		private List<Vehicle> m_pVehicles = new List<Vehicle>();
		private List<ResourceSource> m_pResources = new List<ResourceSource>();

		//==========================================
		private static SceneManager s_instance = null;
		/// <summary>
		/// Static, so it outlives scene loads. Keys are uid hash codes, so a later entity whose uid
		/// gives the same hash replaces the earlier one. ClearNulls prunes destroyed entries after
		/// each load.
		/// </summary>
		private static Dictionary<int, Entity> s_sceneEntities = new Dictionary<int, Entity>();
		//==========================================

		protected override void Awake()
		{
			// A second manager destroys itself and returns before base.Awake and before s_instance
			// is assigned, so the first instance stays in charge.
			if (s_instance != null)
			{
				Log.Error("A scene can contain only one SceneManager.");
				DestroyImmediate(gameObject);
				return;
			}

			// The manager survives scene loads. The minimap parented to it below survives with it.
			DontDestroyOnLoad(gameObject);
			base.Awake();

			//Инициализируем карту.
			GameObject minimap = Tools.Instantiate("core/minimap", "minimap");
			minimap.transform.parent = transform;

			// Assigned only after setup, so instance stays null while a duplicate is being
			// rejected.
			s_instance = this;
			// The link to LoadManager plus ON_LOAD_COMPLETED makes OnLoadSceneCompleted run after
			// every load. That call resumes the game and clears the SceneLoad action.
			Tools.CreateLink(this, LoadManager.instance);
			Tools.ConnectSignal(LoadManager.instance, LoadManager.ON_LOAD_COMPLETED, this, OnLoadSceneCompleted);
		}

		protected override void Start()
		{
			base.Start();
			// The AI on/off loop starts once for the manager's lifetime and runs until the object
			// is destroyed.
			m_pUpdateAI = Coroutine.StartCoroutineWithResult(this, UpdateAI());
		}

		private void Update()
		{
			//Скрываем интерфейс управления персонажем.
			if (PlayerCamera.instance != null)
			{
				// The control UI hides while a fullscreen menu or the world map is up and shows
				// again once neither holds. Each branch acts only on a change, so SetVisible is
				// not called every frame.
				if (PlayerCamera.instance.isVisible)
				{
					if (SceneUIManager.isInFullscreenMenu || m_pAction == SceneAction.WorldMap)
					{
						PlayerCamera.instance.SetVisible(false);
					}
				}
				else
				{
					if (!PlayerCamera.instance.isVisible && !SceneUIManager.isInFullscreenMenu && m_pAction != SceneAction.WorldMap)
					{
						PlayerCamera.instance.SetVisible(true);
					}
				}
			}

			//Убираем точку.
			if (m_pAcquiredEntry != null && Player.instance != null)
			{
				EntryObject eo = m_pAcquiredEntry as EntryObject;

				if (eo != null)
				{
					// Squared distances are compared, so no square root is needed. Only
					// EntryObject entries are range-checked; any other IEntry stays acquired until
					// it is released explicitly.
					if ((eo.center - Player.instance.center).sqrMagnitude > Consts.C_MAX_ENTRY_SQR_DISTANCE)
					{
						ReleaseEntry(m_pAcquiredEntry);
					}
				}
			}

			// Iterating backwards keeps the index valid if a source removes itself from
			// m_pResources during UpdateLogic.
			for (int i = m_pResources.Count - 1; i >= 0; i--)
			{
				m_pResources[i].UpdateLogic();
			}
		}

		/// <summary>
		/// Once per real-time second, AI within C_AI_MAX_ACTIVE_DISTANCE of the camera are enabled
		/// and those beyond it are disabled. All AI are disabled while the world map is open, and
		/// nothing changes during SceneLoad. For example, if the limit were 100, an enabled AI 120
		/// units away would be switched off and would switch back on once it came within 100.
		/// </summary>
		private IEnumerator UpdateAI()
		{
			while (true)
			{
				if (!m_pAI.IsEmpty() && m_pAction != SceneAction.SceneLoad && PlayerCamera.instance != null)
				{
					Vector3 cp = PlayerCamera.instance.center;

					foreach (AI it in m_pAI)
					{
						// Destroyed AI compare equal to null under Unity's rules. They are skipped
						// here rather than removed, and removal happens through OnDestroyLinks.
						if (it == null)
						{
							continue;
						}

						if (it.enable)
						{
							if (m_pAction == SceneAction.WorldMap || Vector3.Distance(it.center, cp) > Consts.C_AI_MAX_ACTIVE_DISTANCE)
							{
								it.enable = false;
								// The continue stops the enable check below from turning this AI
								// straight back on in the same pass.
								continue;
							}
						}

						if (!it.enable && m_pAction != SceneAction.WorldMap && Vector3.Distance(it.center, cp) <= Consts.C_AI_MAX_ACTIVE_DISTANCE)
						{
							it.enable = true;
						}
					}
				}

				yield return new WaitForSeconds(1.0f);
			}
		}

		/// <summary>
		/// Passing null releases whichever entry is acquired. Only the entry registry is cleared;
		/// buildings, AI and vehicles are kept.
		/// </summary>
		public override void Reset()
		{
			ReleaseEntry(null);
			m_pEntries.Clear();
		}

		/// <summary>
		/// Rebuilds the entry registry from the loaded scene and records each building's floors.
		/// Areas are registered before objects, so an EntryObject wins when both share a uid.
		/// </summary>
		public override void Prepare()
		{
			Reset();

			Building[] bos = FindObjectsOfType<Building>();

			foreach (Building it in bos)
			{
				// Copies the floors into a new list, so later changes to that list do not touch
				// the building's own collection.
				List<BuildingFloor> bfs = new List<BuildingFloor>(it.floors);
				m_pBuilding[it] = bfs;

				foreach (BuildingFloor jt in bfs)
				{
					if (jt.uid.IsEmpty())
					{
						continue;
					}

					m_pBuildingFloorByUid[jt.uid] = jt;
				}
			}

			EntryArea[] eas = FindObjectsOfType<EntryArea>();

			foreach (EntryArea it in eas)
			{
				ManageEntry(it);
			}

			EntryObject[] eos = FindObjectsOfType<EntryObject>();

			foreach (EntryObject it in eos)
			{
				ManageEntry(it);
			}
		}

		/// <summary>
		/// Returns false and ignores entries with a null or empty uid. CoreObject entries are also
		/// linked, and OnDestroyLinks later unmanages them through the IEntry branch.
		/// </summary>
		public bool ManageEntry(IEntry entry)
		{
			if (string.IsNullOrEmpty(entry.entryUid))
			{
				return false;
			}

			m_pEntries[entry.entryUid] = entry;

			CoreObject co = entry as CoreObject;

			if (co != null)
			{
				Tools.CreateLink(this, co);
			}

			return true;
		}

		/// <summary>
		/// Returns false when the uid is not registered. OnDestroyLinks relies on this to go on to
		/// its AI, vehicle and resource checks.
		/// </summary>
		public bool UnmanageEntry(IEntry entry)
		{
			if (string.IsNullOrEmpty(entry.entryUid))
			{
				return false;
			}

			if (m_pEntries.Remove(entry.entryUid))
			{
				CoreObject co = entry as CoreObject;

				if (co != null)
				{
					ReleaseLink(co);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// AddUnique keeps a source from being added twice, and the link is made only on the first
		/// add.
		/// </summary>
		public bool ManageResourceSource(ResourceSource resource)
		{
			if (m_pResources.AddUnique(resource))
			{
				Tools.CreateLink(this, resource);
				return true;
			}

			return false;
		}

		public bool UnmanageResourceSource(ResourceSource resource)
		{
			if (m_pResources.Remove(resource))
			{
				ReleaseLink(resource);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Any current entry is released first, so ON_RELEASE_ENTRY fires before ON_ACQUIRE_ENTRY.
		/// Acquiring the entry already held fires both signals again. Always returns true.
		/// </summary>
		public bool AcquireEntry(IEntry entry)
		{
			ReleaseEntry(null);

			CoreObject co = entry as CoreObject;

			if (co != null)
			{
				Tools.CreateLink(this, co);
			}

			m_pAcquiredEntry = entry;
			EmitSignal(ON_ACQUIRE_ENTRY, new Value(m_pAcquiredEntry));
			return true;
		}

		/// <summary>
		/// Null means release whatever is acquired. A non-null entry must be the acquired one,
		/// otherwise nothing changes and the result is false.
		/// </summary>
		public bool ReleaseEntry(IEntry entry)
		{
			if (entry != null && m_pAcquiredEntry != entry)
			{
				return false;
			}

			if (m_pAcquiredEntry != null)
			{
				CoreObject co = m_pAcquiredEntry as CoreObject;

				if (co != null)
				{
					ReleaseLink(co);
				}

				IEntry e = m_pAcquiredEntry;
				// The field is cleared before the signal, so handlers of ON_RELEASE_ENTRY see no
				// acquired entry.
				m_pAcquiredEntry = null;
				EmitSignal(ON_RELEASE_ENTRY, new Value(e));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Scene and World entries resolve to an entry point from WorldData, trying outEntryUid
		/// first and then the entry's own uid. Portal entries teleport to the registered entry
		/// named by outEntryUid. Any other type, or a failed lookup, returns false.
		/// </summary>
		public bool ActivateEntry(IEntry entry)
		{
			ReleaseEntry(null);

			if (entry.entryType == EntryType.Scene || entry.entryType == EntryType.World)
			{
				EntryPointInfo ei = WorldData.instance.info.GetEntryPoint(entry.outEntryUid);

				if (ei == null)
				{
					ei = WorldData.instance.info.GetEntryPoint(entry.entryUid);
				}

				if (ei != null)
				{
					return ActivateSceneEntryPoint(ei);
				}
			}
			else if (entry.entryType == EntryType.Portal)
			{
				IEntry e = instance.GetEntry(entry.outEntryUid);

				if (e != null)
				{
					TeleportationData td = new TeleportationData(e);
					return instance.StartTeleportation(td);
				}
			}

			return false;
		}

		/// <summary>
		/// Builds a dictionary with scene_version, one list per entity category, the object
		/// emulators under objects, and the active scene info uid when there is one.
		/// </summary>
		public Value Serialize(Value parameters = default(Value))
		{
			ValueDictionary result = new ValueDictionary();

			//--------------
			result["scene_version"] = SceneInfoObject.version;
			//--------------

			Value objData;
			ValueList vehiclesData = new ValueList();
			ValueList propsData = new ValueList();
			ValueList entriesData = new ValueList();
			ValueList npcsData = new ValueList();
			ValueList itemsData = new ValueList();
			ValueList constructionsData = new ValueList();
			ValueList doorsData = new ValueList();
			ValueList enemiesData = new ValueList();
			ValueList underConstructionsData = new ValueList();

			List<BaseEntity> entities = new List<BaseEntity>(FindObjectsOfType<BaseEntity>());

			// AI that UpdateAI has disabled are added to the scan list too, so they are saved
			// along with the entities found by FindObjectsOfType.
			foreach (AI it in m_pAI)
			{
				if (!it.enable)
				{
					entities.Add(it);
				}
			}

			for (int i = 0; i < entities.Count; i++)
			{
				BaseEntity entity = entities[i];

				try
				{
					if (!entity.isSaveable)
					{
						continue;
					}

					// Entities with a non-negative embeddedId are skipped here.
					if (entity.embeddedId >= 0)
					{
						continue;
					}

					switch (entity.type)
					{
					case Types.ENTITY_VEHICLE:
						// The vehicle the player is sitting in is left out of the vehicles list.
						if (Player.instance != null && Player.instance.isInVehicle && Player.instance.parentVehicle == entity)
						{
							continue;
						}
						objData = entity.Serialize();
						if (objData.isValid) vehiclesData.Add(objData);
						break;
					case Types.ENTITY_PROPS:
						objData = entity.Serialize();
						if (objData.isValid) propsData.Add(objData);
						break;
					case Types.ENTITY_ENEMY:
						Enemy enemy = entity as Enemy;

						// Dead enemies and NPCs, equipped items and broken doors are never saved,
						// so they do not come back on load.
						if (enemy.isDead)
						{
							continue;
						}

						objData = entity.Serialize();

						if (objData.isValid)
						{
							enemiesData.Add(objData);
						}

						break;
					case Types.ENTITY_NPC:
						NPC npc = entity as NPC;

						if (npc.isDead)
						{
							continue;
						}

						objData = entity.Serialize();

						if (objData.isValid)
						{
							npcsData.Add(objData);
						}

						break;
					case Types.ENTITY_ITEM:
						Item item = entity as Item;

						if (item.isEquiped)
						{
							continue;
						}

						objData = entity.Serialize();
						if (objData.isValid) itemsData.Add(objData);
						break;
					case Types.ENTITY_BASE:
						switch (entity.subType)
						{
						case Types.BASE_DOOR:
							Door door = entity as Door;

							if (door.isBroken)
							{
								continue;
							}

							objData = entity.Serialize();
							if (objData.isValid) doorsData.Add(objData);
							break;
						case Types.BASE_CONSTRUCTION_OBJECT:
							objData = entity.Serialize();
							if (objData.isValid) constructionsData.Add(objData);
							break;
						case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
							objData = entity.Serialize();
							if (objData.isValid) underConstructionsData.Add(objData);
							break;
						case Types.BASE_ENTRY_POINT:
							objData = entity.Serialize();
							if (objData.isValid) entriesData.Add(objData);
							break;
						}
						break;
					}
				}
				catch
				{
					// If one entity throws, the error is logged with whatever identifying data
					// exists, and the loop goes on with the remaining entities.
					if(entity == null)
					{
						Debug.LogError("Entity == null");
					}
					else if(entity.baseEntityData == null)
					{
						Debug.LogError(string.Format("Entity saving error: entity.baseEntityData == null, path = {0}", entity.GetFullName()));
					}
					else
					{
						Debug.LogError(string.Format("Entity saving error: name = {0}, path = {1}, spawner = {2}", entity.baseEntityData.id, entity.GetFullName(), entity.spawnerUid));
					}
				}
			}

			result["vehicles"] = vehiclesData;
			result["props"] = propsData;
			result["items"] = itemsData;
			result["doors"] = doorsData;
			result["enemies"] = enemiesData;
			result["npcs"] = npcsData;
			result["under_constructions"] = underConstructionsData;
			result["constructions"] = constructionsData;
			result["entries"] = entriesData;

			//Emulators
			ObjectEmulator[] emulators = FindObjectsOfType<ObjectEmulator>();
			ValueList objectsData = new ValueList();

			foreach (ObjectEmulator it in emulators)
			{
				// Emulators that are not saveable or have a negative id are skipped. Each saved
				// record holds id, position, Euler rotation, an optional floor_uid, update_path
				// and update_bounds.
				if (!it.isSaveable || it.id < 0)
				{
					continue;
				}

				ValueDictionary oe = new ValueDictionary();

				oe["id"] = it.id;
				oe["position"] = it.position;
				oe["rotation"] = it.rotation.eulerAngles;

				if (it.floor != null)
				{
					oe["floor_uid"] = it.floor.uid;
				}

				oe["update_path"] = it.updatePath;

				ValueList updateBounds = new ValueList();
				List<Bounds> bs = it.updateBounds;

				for (int j = 0; j < bs.Count; j++)
				{
					updateBounds.Add(bs[j]);
				}

				oe["update_bounds"] = updateBounds;

				objectsData.Add(oe);
			}

			result["objects"] = objectsData;

			if (SceneInfoObject.current != null)
			{
				result["scene_info_object"] = SceneInfoObject.current.uid;
			}

			return result;
		}

		/// <summary>
		/// Rebuilds saved entities in a fixed order: constructions, under-constructions, doors,
		/// enemies, NPCs, props, entries, items, vehicles, then objects. The constructions,
		/// under_constructions, entries and scene_info_object keys are optional. The other lists
		/// are read through the indexer without a presence check. Returns false only for invalid
		/// data.
		/// </summary>
		public bool Deserialize(Value data)
		{
			if (!data.isValid)
			{
				return false;
			}

			ValueDictionary l = data.ToDictionary();
			ValueDictionary obj;
			BuildingFloor floor;
			ValueDictionary objParam;
			Value val;

			//Создаём конструкции.
			if (l.TryGetValue("constructions", out val))
			{
				ValueList conList = (ValueList)val;

				for (int i = 0; i < conList.Count; i++)
				{
					obj = conList[i].ToDictionary();
					// A missing floor_uid becomes an empty string before the floor lookup.
					floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
					ConstructionObjectData conData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as ConstructionObjectData;
					ConstructionObject con = ObjectTools.SpawnBaseEntity(conData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor) as ConstructionObject;
					con.Deserialize(obj);
					objParam = GetElementParameters(obj);
					con.Setup(objParam);

					BuildingConstructionObject bco = con as BuildingConstructionObject;

					// Floors of a restored building are registered here so that later records in
					// this pass can find them by floor_uid.
					if (bco != null && bco.building != null)
					{
						foreach (BuildingFloor it in bco.building.floors)
						{
							if (it.uid.IsEmpty())
							{
								continue;
							}

							m_pBuildingFloorByUid[it.uid] = it;
						}
					}
				}
			}

			//Создаём строящиеся.
			if (l.TryGetValue("under_constructions", out val))
			{
				ValueList conList = (ValueList)val;

				for (int i = 0; i < conList.Count; i++)
				{
					obj = conList[i].ToDictionary();
					floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
					UnderConstructionObjectData conData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as UnderConstructionObjectData;
					UnderConstructionObject con = ObjectTools.SpawnBaseEntity(conData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor) as UnderConstructionObject;
					// Under-construction objects are activated before their saved state is
					// applied.
					con.Activate(true);
					con.Deserialize(obj);
				}
			}

			//Создаём двери.
			ValueList doorList = (ValueList)l["doors"];

			for (int i = 0; i < doorList.Count; i++)
			{
				obj = doorList[i].ToDictionary();
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				DoorData doorData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as DoorData;
				Door door = ObjectTools.SpawnBaseEntity(doorData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor) as Door;
				door.Deserialize(obj);
			}

			//Создаём врагов.
			ValueList enemyList = (ValueList)l["enemies"];

			for (int i = 0; i < enemyList.Count; i++)
			{
				obj = enemyList[i].ToDictionary();
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				EnemyData enemyData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as EnemyData;
				Enemy enemy = ObjectTools.SpawnBaseEntity(enemyData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"])) as Enemy;
				enemy.Deserialize(obj);
			}

			//Создаём NPC.
			ValueList npcList = (ValueList)l["npcs"];

			for (int i = 0; i < npcList.Count; i++)
			{
				obj = npcList[i].ToDictionary();
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				NPCData npcData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as NPCData;
				NPC npc = ObjectTools.SpawnBaseEntity(npcData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"])) as NPC;
				npc.Deserialize(obj);
			}

			//Создаём статику.
			ValueList propsList = (ValueList)l["props"];
			Vector3 propScale;
			bool propChangeScale;

			for (int i = 0; i < propsList.Count; i++)
			{
				obj = propsList[i].ToDictionary();
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				PropsData propsData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as PropsData;
				// Scale defaults to Vector3.one, and change_scale defaults to false, in which case
				// the scale is presumably left as spawned.
				propScale = obj.GetValue<Vector3>("scale", Vector3.one);
				propChangeScale = obj.GetValue<bool>("change_scale", false);
				Props prop = ObjectTools.SpawnBaseEntity(propsData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor, propChangeScale, propScale) as Props;
				prop.Deserialize(obj);
				objParam = GetElementParameters(obj);
				prop.Setup(objParam);
			}

			//Восстанавливаем Spawner'ы.
			if (l.TryGetValue("entries", out val))
			{
				ValueList spawnerList = (ValueList)val;

				for (int i = 0; i < spawnerList.Count; i++)
				{
					obj = spawnerList[i].ToDictionary();
					floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
					BaseEntityData bed = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj);
					propScale = obj.GetValue<Vector3>("scale", Vector3.one);
					propChangeScale = obj.GetValue<bool>("change_scale", false);
					EntryObject eo = ObjectTools.SpawnBaseEntity(bed, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor, propChangeScale, propScale) as EntryObject;
					eo.Deserialize(obj);
					objParam = GetElementParameters(obj);
					eo.Setup(objParam);
				}
			}

			//Создаём вещи.
			ValueList itemList = (ValueList)l["items"];

			for (int i = 0; i < itemList.Count; i++)
			{
				obj = itemList[i].ToDictionary();
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				ItemData itemData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as ItemData;
				// Items spawn through Item.Spawn instead of ObjectTools.SpawnBaseEntity.
				Item item = Item.Spawn(itemData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor);
				item.Deserialize(obj);
				objParam = GetElementParameters(obj);
				item.Setup(objParam);
			}

			//Создаём транспорт.
			ValueList vehicleList = (ValueList)l["vehicles"];

			for (int i = 0; i < vehicleList.Count; i++)
			{
				obj = vehicleList[i].ToDictionary();
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				VehicleData vehicleData = ObjectTools.CreateBaseEntityData((int)obj["object_id"], (Value)obj) as VehicleData;
				Vehicle vehicle = ObjectTools.SpawnBaseEntity(vehicleData, (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), floor) as Vehicle;
				vehicle.Deserialize(obj);
				objParam = GetElementParameters(obj);
				vehicle.Setup(objParam);
			}

			//Создаём объекты.
			ValueList objList = (ValueList)l["objects"];

			for (int i = 0; i < objList.Count; i++)
			{
				obj = objList[i].ToDictionary();
				objParam = GetElementParameters(obj);
				floor = GetFloorByUid(obj.GetValue<string>("floor_uid", string.Empty));
				// A missing id falls back to -1. GetElementParameters runs before the spawn, so
				// any path refresh for this object is requested first.
				ObjectTools.SpawnObject(obj.GetValue<int>("id", -1), (Vector3)obj["position"], Quaternion.Euler((Vector3)obj["rotation"]), objParam, floor, false, Vector3.one);
				
				objParam["saveable"] = true;
			}

			//Проверка SceneInfoObject.
			if (l.TryGetValue("scene_info_object", out val))
			{
				// The saved SceneInfoObject is activated by uid. Only the first match is
				// activated, and an empty uid activates nothing.
				string uid = val.ToString();

				if (!uid.IsEmpty())
				{
					foreach (SceneInfoObject it in FindObjectsOfType<SceneInfoObject>())
					{
						if (it.uid == uid)
						{
							it.Activate();
							break;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns update_path and, when present, update_bounds as a List&lt;Bounds&gt;. As a side
		/// effect, when update_path is true and bounds exist, each bound is turned into a
		/// world-space area and sent to PathManager if one exists.
		/// </summary>
		public ValueDictionary GetElementParameters(ValueDictionary element)
		{
			ValueDictionary result = new ValueDictionary();

			result["update_path"] = element.GetValue<bool>("update_path", false);

			Value v;
			List<Bounds> updateBounds;

			if (element.TryGetValue("update_bounds", out v))
			{
				ValueList ub = v.ToList();
				updateBounds = new List<Bounds>();

				for (int j = 0; j < ub.Count; j++)
				{
					updateBounds.Add(ub[j]);
				}

				result["update_bounds"] = new Value(updateBounds);
			}
			else
			{
				updateBounds = null;
			}

			//Обновляем пути, если необходимо.
			if(updateBounds != null)
			{
				if ((bool)result["update_path"])
				{
					for (int j = 0; j < updateBounds.Count; j++)
					{
						Bounds ub = updateBounds[j];
						// The bound's center is offset by the element position and passed, with
						// that position as pivot and the element rotation, to
						// Tools.RotatePointAroundPivot. The bound's size is used unchanged.
						Vector3 center = Tools.RotatePointAroundPivot(element["position"].ToVector3() + ub.center, element["position"].ToVector3(), Quaternion.Euler((Vector3)element["rotation"]));

						if (PathManager.instance != null)
						{
							PathManager.instance.UpdatePathArea(new UpdatePathData(new Bounds(center, ub.size), false));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Starts the death sequence with no action-state check, and always returns true.
		/// </summary>
		public bool StartDie()
		{
			Coroutine.StartCoroutineWithResult(this, DieProccess());
			return true;
		}

		/// <summary>
		/// Shows a death fade with the days survived. If the death happened on the world map, the
		/// fade is instant with no wait. Otherwise it fades over C_DIE_FADE_TIME and waits about
		/// five real seconds. Afterwards the player is despawned and the profile is deactivated.
		/// Hard difficulty then removes a profile save and loads the main scene; other difficulties
		/// open the game-over window.
		/// </summary>
		private IEnumerator DieProccess()
		{
			GameDateTime gameDateTime = new GameDateTime();

			//Получаем текущее игровое время.
			if (WeatherManager.instance != null)
			{
				gameDateTime = Tools.ConvertGameTime(WeatherManager.gameTime);
			}

			List<string> texts = new List<string>();
			texts.Add(Tr.T("string.you_died"));
			texts.Add(string.Format(Tr.T("string.survived_days"), gameDateTime.day));

			//Сообщение.
			if (m_pPlayerDie)
			{
				UIManager.instance.ActivateFade(true, 0.0f, texts);
			}
			else
			{
				UIManager.instance.ActivateFade(true, Consts.C_DIE_FADE_TIME, texts);
				yield return StartCoroutine(Coroutine.WaitForRealSeconds(5.01f));
			}

			//Исчезновение объекта игрока.
			if (Player.instance != null)
			{
				Player.instance.Despawn();
			}

			PlayerProfile.Deactivate();

			if (Game.difficulty == Difficulty.Hard)
			{
				//Удаляем сохранение игрока.
				PlayerProfile.Remove("ad967a28-7610-41fb-94df-b74712940875");

				LoadManager.instance.StartLoadMainScene();
			}
			else
			{
				//Показ окна с сообщением о том, что игрок мёртв.
				UIManager.gameOverWindow.Open(Consts.C_GAMOVER_WINDOW_FADE_TIME);
			}

			yield break;
		}

		/// <summary>
		/// Only starts when no action is running and health is above C_CRITICAL_HEALTH_LEVEL.
		/// Player.instance must be non-null here.
		/// </summary>
		public bool StartFishing(FishingData data)
		{
			if (m_pAction != SceneAction.None || Player.instance.health <= Consts.C_CRITICAL_HEALTH_LEVEL)
			{
				return false;
			}

			m_pAction = SceneAction.Fishing;

			Coroutine.StartCoroutineWithResult(this, FishingProccess(data));

			EmitSignal(ON_FISHING_STARTED);

			return true;
		}

		/// <summary>
		/// Fades in, waits about one real second, then speeds up logic time until the accumulated
		/// logic time exceeds half of data.duration. With duration 8, it completes once fishingTime
		/// passes 4. It cancels if health drops to half of its value at start; starting at 80, it
		/// cancels at 40 or below, or at the critical level, whichever comes first.
		/// </summary>
		private IEnumerator FishingProccess(FishingData data)
		{
			UIManager.instance.ActivateFade(true, Consts.C_FISHING_FADE_TIME);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(1.01f));

			float startPlayerHealth = Player.instance.health;
			float fishingTime = 0.0f;
			bool canceled = false;
			string err = string.Empty;

			CoreManager.logicTimeScale = WeatherManager.RealToWorldTime(Tools.HoursToSeconds(Consts.C_FISHING_TIME_FACTOR));

			while (true)
			{
				// While the game is paused the loop waits, so no fishing time builds up.
				while (CoreManager.isPaused)
				{
					yield return null;
				}

				float playerHealth = Player.instance.health;
				fishingTime += CoreManager.deltaTime;

				if (fishingTime > data.duration * 0.5f)
				{
					break;
				}

				if (playerHealth / startPlayerHealth <= 0.5f || playerHealth <= Consts.C_CRITICAL_HEALTH_LEVEL)
				{
					canceled = true;
					err = Tr.T("ui.message.fishing_not_possible");
					break;
				}

				if (m_pCancelOperationFlag)
				{
					m_pCancelOperationFlag = false;
					canceled = true;
					break;
				}

				yield return null;
			}

			// The time scale is restored before the fade-out. The action clears one frame later,
			// so new actions are refused until then.
			CoreManager.logicTimeScale = 1.0f;
			UIManager.instance.ActivateFade(false, Consts.C_FISHING_FADE_TIME);
			yield return null;
			m_pAction = SceneAction.None;
			m_pCancelOperationFlag = false;

			if (canceled)
			{
				// A cancel through m_pCancelOperationFlag leaves err empty, so the message logged
				// has empty text.
				LogError(Player.instance, err);
				EmitSignal(ON_FISHING_CANCELED);
			}
			else
			{
				if (Player.instance != null)
				{
					// The extraction gets the full data.duration, though the loop ended after half
					// of it in logic time.
					Player.instance.ExtractResource(new ExtractResourceData(Player.instance, data.resourceSource, data.tool, Player.instance.gatheringSkill, data.duration));
				}

				EmitSignal(ON_FISHING_COMPLETED);
			}
		}

		/// <summary>
		/// Opens the map only when idle. It resets the move and death flags left from any earlier
		/// visit.
		/// </summary>
		public bool StartWorldMap()
		{
			if (m_pAction != SceneAction.None)
			{
				return false;
			}

			m_pAction = SceneAction.WorldMap;
			m_pWorldMapMove = false;
			m_pPlayerDie = false;
			EmitSignal(ON_WORLD_MAP_STARTED);

			return true;
		}

		/// <summary>
		/// Travel needs the map open with no move running, health above critical, and, when in a
		/// vehicle, a started engine. Failures show a message and return false.
		/// </summary>
		public bool StartWorldMapMove()
		{
			if (m_pAction != SceneAction.WorldMap || m_pWorldMapMove)
			{
				return false;
			}

			if (Player.instance.health <= Consts.C_CRITICAL_HEALTH_LEVEL)
			{
				SceneUIManager.ShowMessage(Tr.T("ui.message.moving_not_possible"), LogType.Error);
				return false;
			}

			if (Player.instance.isInVehicle && !Player.instance.parentVehicle.isEngineStarted)
			{
				SceneUIManager.ShowMessage(Tr.T("ui.message.no_fuel_to_move"), LogType.Error);
				return false;
			}

			m_pWorldMapMove = true;
			CoreManager.logicTimeScale = WeatherManager.RealToWorldTime(Tools.HoursToSeconds(Consts.C_WORLD_MOVE_TIME_FACTOR));
			m_pUpdateWorldMapMove = Coroutine.StartCoroutineWithResult(this, WorldMapProccess());
			EmitSignal(ON_WORLD_MAP_MOVE_STARTED);

			return true;
		}

		public bool StopWorldMapMove()
		{
			if (m_pAction != SceneAction.WorldMap || !m_pWorldMapMove)
			{
				return false;
			}

			// This cancels the travel coroutine. When WorldMapProccess itself calls this method,
			// it cancels its own handle at its final step.
			if (m_pUpdateWorldMapMove != null)
			{
				m_pUpdateWorldMapMove.Cancel();
			}

			m_pWorldMapMove = false;
			CoreManager.logicTimeScale = 1.0f;
			EmitSignal(ON_WORLD_MAP_MOVE_STOPPED);

			return true;
		}

		public bool StopWorldMap(WorldMapElementData newPosition)
		{
			if (m_pAction != SceneAction.WorldMap)
			{
				return false;
			}

			// StopWorldMapMove runs while the action is still WorldMap, so an active move is
			// cancelled and its time scale reset before m_pAction is cleared.
			StopWorldMapMove();
			m_pAction = SceneAction.None;
			m_pCancelOperationFlag = false;
			EmitSignal(ON_WORLD_MAP_STOPPED);

			// A death on the map skips travel even when a destination is given. Passing null
			// simply closes the map.
			if (newPosition != null && !m_pPlayerDie)
			{
				MoveToWorldMapElement(newPosition);
			}

			if (m_pPlayerDie || (Player.instance != null && Player.instance.inDieProcess))
			{
				UIManager.instance.ActivateFade(true, 0.0f);
			}

			return true;
		}

		/// <summary>
		/// Runs each frame while the map move lasts. A health drop to half the starting value or to
		/// the critical level, a stalled vehicle engine, or a cancel request ends the move through
		/// the cancel path. If the player or its data disappears, the loop just stops without a
		/// cancel signal.
		/// </summary>
		private IEnumerator WorldMapProccess()
		{
			Player p = Player.instance;
			float startPlayerHealth = p.health;
			bool canceled = false;
			string err = string.Empty;

			while (p != null && p.playerData != null && m_pAction == SceneAction.WorldMap && m_pWorldMapMove)
			{
				float playerHealth = p.health;

				if (playerHealth / startPlayerHealth <= 0.5f || playerHealth <= Consts.C_CRITICAL_HEALTH_LEVEL)
				{
					canceled = true;
					err = Tr.T("ui.message.moving_not_possible");
					break;
				}

				if (p.isInVehicle && !p.parentVehicle.isEngineStarted)
				{
					canceled = true;
					err = Tr.T("ui.message.no_fuel_to_move");
					break;
				}

				if (m_pCancelOperationFlag)
				{
					m_pCancelOperationFlag = false;
					canceled = true;
					break;
				}

				yield return null;
			}

			if (canceled)
			{
				LogError(Player.instance, err);
				EmitSignal(ON_WORLD_MAP_MOVE_CANCELED);
				StopWorldMapMove();
			}
		}

		/// <summary>
		/// Null returns true with no effect. Otherwise the game pauses, a random entry point of the
		/// target scene is picked, and the load starts with fade-out only. The action stays
		/// SceneLoad until OnLoadSceneCompleted clears it.
		/// </summary>
		public bool MoveToWorldMapElement(WorldMapElementData element)
		{
			if (element == null)
			{
				return true;
			}

			CoreManager.Pause();

			EntryPointInfo entry = element.scene.GetRandomEntryPoint();

			LoadSceneData data = new LoadSceneData();
			data.scene = element;
			data.entry = entry;
			data.firstLoad = false;
			data.fadeIn = false;
			data.fadeOut = true;

			LoadManager.instance.StartLoadWorldScene(data);
			m_pAction = SceneAction.SceneLoad;
			m_pCancelOperationFlag = false;

			return true;
		}

		/// <summary>
		/// Same entry rule as fishing: the manager must be idle and health above the critical
		/// level.
		/// </summary>
		public bool StartResting(RestingData data)
		{
			if (m_pAction != SceneAction.None || Player.instance.health <= Consts.C_CRITICAL_HEALTH_LEVEL)
			{
				return false;
			}

			m_pAction = SceneAction.Resting;
			m_pCancelOperationFlag = false;
			Coroutine.StartCoroutineWithResult(this, RestingProccess(data));
			EmitSignal(ON_RESTING_STARTED);

			return true;
		}

		/// <summary>
		/// Follows the fishing flow with the resting time factor and gives no reward. Damage taken
		/// while resting cancels it through OnPlayerHit.
		/// </summary>
		private IEnumerator RestingProccess(RestingData data)
		{
			UIManager.instance.ActivateFade(true, Consts.C_RESTING_FADE_TIME);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(1.01f));

			float startPlayerHealth = Player.instance.health;
			float restingTime = 0.0f;
			bool canceled = false;
			string err = string.Empty;

			CoreManager.logicTimeScale = WeatherManager.RealToWorldTime(Tools.HoursToSeconds(Consts.C_RESTING_TIME_FACTOR));

			while (true)
			{
				// Unlike the fishing loop, a pause here yields one frame and then goes on to the
				// checks below.
				if (CoreManager.isPaused)
				{
					yield return null;
				}

				float playerHealth = Player.instance.health;
				restingTime += CoreManager.deltaTime;

				if (restingTime > data.duration * 0.5f)
				{
					break;
				}

				if (playerHealth / startPlayerHealth <= 0.5f || playerHealth <= Consts.C_CRITICAL_HEALTH_LEVEL)
				{
					canceled = true;
					err = Tr.T("ui.message.resting_not_possible");
					break;
				}

				if (m_pCancelOperationFlag)
				{
					m_pCancelOperationFlag = false;
					canceled = true;
					break;
				}

				yield return null;
			}

			CoreManager.logicTimeScale = 1.0f;
			UIManager.instance.ActivateFade(false, Consts.C_RESTING_FADE_TIME);
			yield return null;
			m_pAction = SceneAction.None;
			m_pCancelOperationFlag = false;

			if (canceled)
			{
				LogError(Player.instance, err);
				EmitSignal(ON_RESTING_CANCELED);
			}
			else
			{
				EmitSignal(ON_RESTING_COMPLETED);
			}
		}

		/// <summary>
		/// Requires an idle manager. ActivateEntry and ActivateSceneEntryPoint both route
		/// same-scene moves through here.
		/// </summary>
		public bool StartTeleportation(TeleportationData data)
		{
			if (m_pAction != SceneAction.None)
			{
				return false;
			}

			m_pAction = SceneAction.Teleportation;
			m_pCancelOperationFlag = false;
			Coroutine.StartCoroutineWithResult(this, TeleportationProccess(data));
			EmitSignal(ON_TELEPORTATION_STARTED);

			return true;
		}

		/// <summary>
		/// Fades, waits about a quarter of a real second, then places the player at a random spawn
		/// of the target entry if it has one. It then activates that entry's local scene info, or
		/// resets the current one when there is none. This process never checks the cancel flag.
		/// </summary>
		private IEnumerator TeleportationProccess(TeleportationData data)
		{
			UIManager.instance.ActivateFade(true, Consts.C_TELEPORTATION_FADE_TIME);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.26f));

			Spawn spawn = data.entry.GetRandomSpawnPoint();
			
			if (spawn != null)
			{
				Player.instance.position = spawn.position;
				Player.instance.rotation = spawn.rotation;
			}

			if (data.entry.localSceneInfo == null)
			{
				SceneInfoObject.ResetCurrent();
			}
			else
			{
				data.entry.localSceneInfo.Activate();
			}

			UIManager.instance.ActivateFade(false, Consts.C_TELEPORTATION_FADE_TIME);
			yield return null;
			m_pAction = SceneAction.None;
			m_pCancelOperationFlag = false;
			EmitSignal(ON_TELEPORTATION_COMPLETED);
		}

		/// <summary>
		/// Only Resting and Teleportation accept a cancel request. In any other state the call is
		/// ignored.
		/// </summary>
		public void CancelAction()
		{
			if (m_pAction != SceneAction.Resting && m_pAction != SceneAction.Teleportation)
			{
				return;
			}

			m_pCancelOperationFlag = true;
		}

		/// <summary>
		/// Returns the first active object tagged Spawn_Player that has a Spawn component, in the
		/// order FindGameObjectsWithTag gives them, or null if there is none.
		/// </summary>
		public Spawn GetRandomSpawnPlayerPoint()
		{
			GameObject[] spawns = GameObject.FindGameObjectsWithTag("Spawn_Player");

			foreach (GameObject it in spawns)
			{
				if (it.activeSelf)
				{
					Spawn spawn = it.GetComponent<Spawn>();

					if (spawn != null)
					{
						return spawn;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Entities with an empty spawnerUid never match. With aliveOnly set, dead entities are
		/// left out.
		/// </summary>
		public List<Entity> GetEntitiesBySpawner(string spawnerUid, bool aliveOnly)
		{
			List<Entity> result = new List<Entity>();

			foreach (Entity it in FindObjectsOfType<Entity>())
			{
				if (!string.IsNullOrEmpty(it.spawnerUid) && it.spawnerUid == spawnerUid)
				{
					if (!aliveOnly || (aliveOnly && !it.isDead))
					{
						result.Add(it);
					}
				}
			}

			return result;
		}

		public List<ObjectShape> GetShapes()
		{
			List<ObjectShape> shapes = new List<ObjectShape>(FindObjectsOfType<ObjectShape>());
			return shapes;
		}

		public bool EntryExists(string uid)
		{
			return GetEntry(uid) != null;
		}

		public IEntry GetEntry(EntryPointInfo entryInfo)
		{
			return m_pEntries.TryGetValue(entryInfo.uid);
		}

		public IEntry GetEntry(string uid)
		{
			return m_pEntries.TryGetValue(uid);
		}

		public Spawn GetEntrySpawn(EntryPointInfo entryInfo)
		{
			IEntry entry = GetEntry(entryInfo);

			if (entry != null)
			{
				return entry.GetRandomSpawnPoint();
			}

			return null;
		}

		public Spawn GetEntrySpawn(string uid)
		{
			IEntry entry = GetEntry(uid);

			if (entry != null)
			{
				return entry.GetRandomSpawnPoint();
			}

			return null;
		}

		/// <summary>
		/// Refused unless idle or given a null point. When the target entry is in the current
		/// scene, this becomes a teleport. Otherwise the game pauses and loads the target scene,
		/// and the action stays SceneLoad until the load completes.
		/// </summary>
		public bool ActivateSceneEntryPoint(EntryPointInfo entryPoint)
		{
			if (m_pAction != SceneAction.None)
			{
				return false;
			}

			if (entryPoint == null)
			{
				return false;
			}

			EntryPointInfo outEntry = WorldData.instance.GetEntryPoint(entryPoint.outEntry);

			if (outEntry.scene == WorldData.instance.currentScene.id)
			{
				return StartTeleportation(new TeleportationData(GetEntry(entryPoint.outEntry)));
			}

			CoreManager.Pause();

			LoadSceneData data = new LoadSceneData();
			data.scene = WorldData.instance.GetMapElement(outEntry.scene);
			data.entry = outEntry;
			data.firstLoad = false;

			LoadManager.instance.StartLoadWorldScene(data);
			m_pAction = SceneAction.SceneLoad;
			m_pCancelOperationFlag = false;

			return true;
		}

		/// <summary>
		/// Asks every spawner in the scene to update, passing Value.invalid.
		/// </summary>
		public void UpdatePeriodicallySpawners()
		{
			Spawner[] spawners = FindObjectsOfType<Spawner>();

			foreach (Spawner it in spawners)
			{
				it.ManageUpdate(Value.invalid);
			}
		}

		public bool LogInfo(Entity actor, string text)
		{
			return LogEvent(actor, LogType.Log, text);
		}

		public bool LogWarning(Entity actor, string text)
		{
			return LogEvent(actor, LogType.Warning, text);
		}

		public bool LogError(Entity actor, string text)
		{
			return LogEvent(actor, LogType.Error, text);
		}

		/// <summary>
		/// The actor's object filter goes into the LogItemData, but the message shown uses only its
		/// text and type. actor must be non-null.
		/// </summary>
		public bool LogEvent(Entity actor, LogType type, string text)
		{
			return LogEvent(new LogItemData(actor.GetObjectFilter(), type, text));
		}

		public bool LogEvent(LogItemData logItem)
		{
			SceneUIManager.ShowMessage(logItem.text, logItem.type);
			return true;
		}

		/// <summary>
		/// Runs after every load: prunes destroyed entities, resumes the game, clears SceneLoad,
		/// and refreshes spawners.
		/// </summary>
		private Value OnLoadSceneCompleted(CoreObject sender, int signalType, params Value[] optional)
		{
			ClearNulls();
			CoreManager.Resume();
			m_pAction = SceneAction.None;
			m_pCancelOperationFlag = false;
			UpdatePeriodicallySpawners();
			return true;
		}

		/// <summary>
		/// The player gets hit and death handlers. AI and vehicles join their collections. Any
		/// other linked object is ignored here.
		/// </summary>
		public override void OnCreateLink(ILinkable another)
		{
			Player pl = another as Player;

			if (pl != null)
			{
				Tools.ConnectSignal(pl, Entity.ON_HIT, this, OnPlayerHit);
				Tools.ConnectSignal(pl, Chr.ON_DIE, this, OnPlayerDie);
				return;
			}

			AI ai = another as AI;

			if(ai != null)
			{
				m_pAI.Add(ai);
				return;
			}

			Vehicle vehicle = another as Vehicle;

			if(vehicle != null)
			{
				m_pVehicles.Add(vehicle);
				return;
			}
		}

		/// <summary>
		/// Checks each link in turn: player, registered entry, AI, vehicle, then resource source.
		/// An IEntry that is not registered falls through to the later checks, so an AI that is
		/// also an unregistered entry still leaves m_pAI.
		/// </summary>
		public override void OnDestroyLinks(List<ILinkable> links)
		{
			for (int i = 0; i < links.Count; i++)
			{
				Player pl = links[i] as Player;

				if (pl != null)
				{
					Tools.DisconnectSignal(pl, Entity.ON_HIT, this);
					continue;
				}

				IEntry entry = links[i] as IEntry;

				if (entry != null)
				{
					if (UnmanageEntry(entry))
					{
						continue;
					}
				}

				AI ai = links[i] as AI;

				if(ai != null)
				{
					m_pAI.Remove(ai);
					continue;
				}

				Vehicle vehicle = links[i] as Vehicle;

				if (vehicle != null)
				{
					m_pVehicles.Remove(vehicle);
					continue;
				}

				ResourceSource resource = links[i] as ResourceSource;

				if(resource != null)
				{
					UnmanageResourceSource(resource);
					continue;
				}
			}
		}

		private Value OnPlayerHit(CoreObject sender, int signalType, params Value[] optional)
		{
			HitData hd = optional[0].ToObject() as HitData;

			// Only positive damage cancels, and only while resting.
			if (hd.damageData.damage > 0.0f && m_pAction == SceneAction.Resting)
			{
				CancelAction();
			}

			return true;
		}

		private Value OnPlayerDie(CoreObject sender, int signalType, params Value[] optional)
		{
			// A death is only recorded while the map is open, where StopWorldMap and DieProccess
			// read it.
			if (m_pAction == SceneAction.WorldMap)
			{
				m_pPlayerDie = true;
			}

			return true;
		}

		//==========================================
		public static void RegisterEntity(Entity e)
		{
			if (e == null)
			{
				return;
			}

			// Keyed by the hash of the uid string. Registering again replaces the entry for that
			// hash.
			s_sceneEntities[e.uid.GetHashCode()] = e;
		}

		public static bool UnregisterEntity(Entity e)
		{
			if (e == null)
			{
				return false;
			}

			return s_sceneEntities.Remove(e.uid.GetHashCode());
		}

		public static Entity FindEntity(string uid)
		{
			// An empty uid never resolves.
			if (uid.IsEmpty())
			{
				return null;
			}

			Entity result;

			if (s_sceneEntities.TryGetValue(uid.GetHashCode(), out result))
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Copies the non-null entries into a new dictionary, because removing entries during the
		/// enumeration would throw. The null check uses Unity's comparison, so destroyed entities
		/// are dropped too.
		/// </summary>
		private void ClearNulls()
		{
			Dictionary<int, Entity> temp = new Dictionary<int, Entity>(s_sceneEntities.Count);

			foreach (KeyValuePair<int, Entity> it in s_sceneEntities)
			{
				if (it.Value != null)
				{
					temp.Add(it.Key, it.Value);
				}
			}

			s_sceneEntities = temp;
		}
		//==========================================

		//==========================================
		public BuildingFloor GetFloorByUid(string uid)
		{
			return m_pBuildingFloorByUid.TryGetValue(uid);
		}

		public SceneAction action
		{
			get
			{
				return m_pAction;
			}
		}

		public bool isInAction
		{
			get
			{
				return m_pAction != SceneAction.None;
			}
		}

		public bool isResting
		{
			get
			{
				return m_pAction == SceneAction.Resting;
			}
		}

		public bool isSceneLoading
		{
			get
			{
				return m_pAction == SceneAction.SceneLoad;
			}
		}

		/// <summary>
		/// Returns false with no vehicles and true with two or more. With exactly one, it is false
		/// only when the player is sitting in a vehicle; for example, a player driving the only
		/// vehicle gives false.
		/// </summary>
		public bool hasEmptyVehicles
		{
			get
			{
				if (m_pVehicles.Count == 0)
				{
					return false;
				}

				if (m_pVehicles.Count > 1)
				{
					return true;
				}

				if (Player.instance != null && Player.instance.isInVehicle)
				{
					return false;
				}

				return true;
			}
		}

		public override int type
		{
			get
			{
				return Types.MANAGER_SCENE;
			}
		}

		/// <summary>
		/// Null until the first manager's Awake has run.
		/// </summary>
		public static SceneManager instance
		{
			get
			{
				return s_instance;
			}
		}
		//==========================================
	}
}
