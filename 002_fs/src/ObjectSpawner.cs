/*
 * Spawns objects from a list of configured items at a set of spawn points, choosing how many by
 * the spawner's select type and an optional "count_threshold" parameter. It pairs each chosen
 * spawn point with a distinct item, picked at random without replacement. Then it builds an entity
 * from the item's id and settings, using a different setup for each kind of entity. An optional
 * ValueDictionary can replace the position, rotation and scale that the spawn point would give.
 * After its own objects are placed, the base Spawn runs the child spawners and may despawn this
 * spawner.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("Example Games/Spawner/Object")]
    public class ObjectSpawner : Spawner
    {
        [System.Serializable]
        public class ObjectItem : Item
        {
        }

        public List<ObjectItem> m_items = new List<ObjectItem>();

        public ObjectSpawner()
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Lets the spawn be run from the component's context menu with no parameters, so no
        /// override or count threshold applies.
        /// </summary>
        [UnityEngine.ContextMenu("Spawn")]
        void Spawn()
        {
            Spawn(Value.invalid);
        }

        /// <summary>
        /// Parameters may be a ValueDictionary whose optional keys are "count_threshold",
        /// "position", "rotation" (Euler angles), "change_scale" and "scale". When one is given,
        /// the position, rotation and scale overrides apply to every object spawned in this call.
        /// </summary>
        public override void Spawn(Value parameters)
        {
            // dict can be null when parameters is not a dictionary, for example Value.invalid;
            // every read of an override below checks for null first.
            ValueDictionary dict = (ValueDictionary)parameters;
            // With no spawn points or no items nothing is placed, and the return also skips
            // base.Spawn, so child spawners are not run and auto-remove does not happen in this
            // case.
            if (m_spawnPoints.IsEmpty() || m_items.IsEmpty())
                return;

            // Any select type other than All or Count spawns exactly one object. Both lists are
            // known to be non-empty here, so one pick is always possible.
            int count = 1;
            List<SpawnItem> spawnPoints = new List<SpawnItem>();
            List<ObjectItem> items = new List<ObjectItem>();
            if (m_objectsSelectType == RandomSelectType.All)
            {
                // All fills as many points as can be paired with distinct items. For example, 5
                // spawn points and 3 items give count 3.
                count = Mathf.Min(m_spawnPoints.Count, m_items.Count);
            }
            else if (m_objectsSelectType == RandomSelectType.Count)
            {
                // Count is further capped by m_objectsSelectCount. For example, 5 points, 3 items
                // and a select count of 2 give 2.
                count = Mathf.Min(Mathf.Min(m_spawnPoints.Count, m_items.Count), m_objectsSelectCount);
            }

            // The threshold can only lower the count. SpawnPeriodically sets it to keep the number
            // of live entities under its limit.
            if (dict != null)
                count = Mathf.Min(count, dict.GetValue<int>("count_threshold", int.MaxValue));

            // If the threshold brings count to zero or below, nothing is spawned, but base.Spawn
            // still runs below.
            if (count > 0)
            {
                int index;
                SpawnItem spawnItem;
                // Working copies are used so that picked entries can be removed without changing
                // the configured lists. Because count never exceeds either list's size, the random
                // index is always in range.
                List<SpawnItem> availableSpawnPoints = new List<SpawnItem>(m_spawnPoints);
                List<ObjectItem> availableItems = new List<ObjectItem>(m_items);
                for (int i = 0; i < count; ++i)
                {
                    // Random.Range with int arguments excludes the upper bound, so the index is
                    // valid for the shrinking list.
                    index = Random.Range(0, availableSpawnPoints.Count);
                    spawnItem = availableSpawnPoints[index];
                    spawnPoints.Add(spawnItem);
                    availableSpawnPoints.RemoveAt(index);
                    index = Random.Range(0, availableItems.Count);
                    items.Add(availableItems[index]);
                    availableItems.RemoveAt(index);
                }

                ObjectInfo objectInfo;
                Vector3 position;
                Quaternion rotation;
                Vector3 scale;
                bool isScaled;
                BaseEntity baseEntity = null;
                ValueDictionary entityParameters;
                ObjectItem item;
                Value value;
                bool isSaveable = true;
                // The i-th chosen item is placed at the i-th chosen spawn point.
                for (int i = 0; i < count; ++i)
                {
                    item = items[i];
                    spawnItem = spawnPoints[i];
                    // An id of -1 is the default for an item left unset, so that pairing produces
                    // nothing, not even a path update.
                    if (item.id == -1)
                        continue;

                    if (dict != null && dict.TryGetValue("position", out value))
                    {
                        position = (Vector3)value;
                    }
                    else
                    {
                        position = spawnItem.spawn.center;
                    }
                    if (dict != null && dict.TryGetValue("rotation", out value))
                    {
                        rotation = Quaternion.Euler((Vector3)value);
                    }
                    else
                    {
                        rotation = spawnItem.spawn.randomRotation;
                    }
                    // Whether to scale comes from "change_scale". The scale vector falls back to
                    // Vector3.one when "scale" is missing. Without the key, the spawn point
                    // decides, and it draws a new random uniform scale each time it is read.
                    if (dict != null && dict.TryGetValue("change_scale", out value))
                    {
                        isScaled = (bool)value;
                        scale = dict.GetValue<Vector3>("scale", Vector3.one);
                    }
                    else
                    {
                        isScaled = spawnItem.spawn.randomizeScale;
                        scale = spawnItem.spawn.randomScale;
                    }

                    // A fresh dictionary is built for each object so that its parameters do not
                    // leak into the next one. parametersKeys and parametersValues are parallel
                    // lists indexed by k, and each value's type chooses which field is copied.
                    entityParameters = new ValueDictionary();
                    for (int k = 0; k < item.parametersKeys.Count; ++k)
                    {
                        // Values whose type matches none of these cases are left out of the entity
                        // parameters.
                        switch (item.parametersValues[k].type)
                        {
                            case Value.TYPE_BOOL:
                                entityParameters[item.parametersKeys[k]] = (Value)(item.parametersValues[k].b);
                            break;

                            case Value.TYPE_INTEGER:
                                entityParameters[item.parametersKeys[k]] = (Value)(item.parametersValues[k].i);
                            break;

                            case Value.TYPE_FLOAT:
                                entityParameters[item.parametersKeys[k]] = (Value)(item.parametersValues[k].f);
                            break;

                            case Value.TYPE_STRING:
                                entityParameters[item.parametersKeys[k]] = (Value)(item.parametersValues[k].s);
                            break;

                            case Value.TYPE_VECTOR2:
                                entityParameters[item.parametersKeys[k]] = (Value)(item.parametersValues[k].v2);
                            break;

                            case Value.TYPE_VECTOR3:
                                entityParameters[item.parametersKeys[k]] = (Value)(item.parametersValues[k].v3);
                            break;
                        }
                    }
                    // Objects from a Constantly spawner are marked not saveable, since
                    // ManageUpdate spawns them again on every update regardless of scene state.
                    isSaveable = (m_spawnerType != SpawnerType.Constantly);
                    entityParameters["saveable"] = (Value)isSaveable;
                    // Gives the spawn point's configured update bounds, or its own volume when
                    // none are set. These are sent to the entity and reused for the path update
                    // after spawning.
                    List<Bounds> updateBounds = spawnItem.spawn.GetUpdateBounds();
                    entityParameters["update_path"] = (Value)item.updatePath;
                    entityParameters["update_bounds"] = new Value(updateBounds);
                    // Simple objects go through ObjectTools.SpawnObject with the entity
                    // parameters. They get no uid, spawner uid or inventory handling like the base
                    // entities below.
                    if (InfoManager.IsSimpleObject(item.id))
                    {
                        objectInfo = InfoManager.GetInfo(item.id);
                        // An unknown simple object is skipped entirely, including its path update.
                        if (objectInfo == null)
                            continue;

                        // Uses the floor property, which falls back to the parent spawner's floor
                        // or a lookup by m_floorUid, while the branches below pass m_floor
                        // directly.
                        ObjectTools.SpawnObject(objectInfo, position, rotation, entityParameters, floor, isScaled, scale);
                    }
                    else
                    {
                        // The object type chooses the branch below and the subtype refines it.
                        // Each branch creates entity data from the id, applies the item's settings
                        // to it, and then spawns from that data.
                        int type = InfoManager.GetObjectType(item.id);
                        int subType = InfoManager.GetObjectSubType(item.id);
                        switch (type)
                        {
                            case Types.ENTITY_ITEM:
                            {
                                ItemData bed = ObjectTools.CreateBaseEntityData(item.id) as ItemData;
                                baseEntity = fs.Item.Spawn(bed, position, rotation, m_floor);
                            }
                            break;

                            case Types.ENTITY_BASE:
                                if (subType == Types.BASE_CONSTRUCTION_OBJECT)
                                {
                                    ConstructionObjectData constructionData = ObjectTools.CreateBaseEntityData(item.id) as ConstructionObjectData;
                                    baseEntity = ObjectTools.SpawnBaseEntity(constructionData, position, rotation, m_floor, isScaled, scale);
                                    // Only the building construction type gets extra handling.
                                    // Manual child spawners are run for every construction object
                                    // after this switch.
                                    switch (constructionData.constructionType)
                                    {
                                        case Types.CONSTRUCTION_BUILDING:
                                        {
                                            BuildingConstructionObjectData buildingData = constructionData as BuildingConstructionObjectData;
                                            if (SteamworksManager.statsValid)
                                            {
                                                SteamworksManager.stats.AddBuildingBuilt(buildingData.id);
                                            }
                                            // Gives the new building, each of its floors and each
                                            // of its entries freshly generated uids. They are
                                            // stored on the construction data as well as on the
                                            // spawned objects.
                                            if (item.generateAdditionalUids)
                                            {
                                                BuildingConstructionObject buildingConstruction = baseEntity as BuildingConstructionObject;
                                                buildingData.buildingUid = Uid.Generate();
                                                buildingConstruction.uid = buildingData.buildingUid;
                                                List<BuildingFloor> floors = buildingConstruction.building.floors;
                                                // Floor uids are keyed by the floor's index in
                                                // building.floors.
                                                Dictionary<int, string> floorsUids = new Dictionary<int, string>();
                                                for (int j = 0; j < floors.Count; ++j)
                                                {
                                                    floorsUids[j] = Uid.Generate();
                                                    floors[j].uid = floorsUids[j];
                                                }
                                                buildingData.buildingFloorUids = floorsUids;

                                                List<Building.Entry> entries = buildingConstruction.building.entries;
                                                // Each entry gets a pair: first is its own new uid,
                                                // and second is the uid of the entry it leads to.
                                                // second stays empty when no such entry exists.
                                                Dictionary<int, Pair<string, string>> entriesUids = new Dictionary<int, Pair<string, string>>();
                                                for (int j = 0; j < entries.Count; ++j)
                                                {
                                                    entriesUids[j] = new Pair<string, string>(Uid.Generate(), string.Empty);
                                                }

                                                // Links entries: if entries[0].outEntry equals
                                                // entries[2].entry, then entriesUids[0].second
                                                // becomes entriesUids[2].first. If several entries
                                                // match, the last matching k wins.
                                                for (int j = 0; j < entries.Count; ++j)
                                                {
                                                    for (int k = 0; k < entries.Count; ++k)
                                                    {
                                                        if (entries[j].outEntry == entries[k].entry)
                                                        {
                                                            entriesUids[j].second = entriesUids[k].first;
                                                        }
                                                    }
                                                }
                                                buildingData.entriesUids = entriesUids;
                                            }
                                        }
                                        break;

                                        default:
                                        break;
                                    }

                                    // Runs the construction's own manual child spawners now with
                                    // no parameters. Spawners of other types in that list are left
                                    // alone.
                                    ConstructionObject construction = baseEntity as ConstructionObject;
                                    List<Spawner> spawners = construction.manualSpawners;
                                    for (int j = 0; j < spawners.Count; ++j)
                                    {
                                        if (spawners[j].spawnerType == Spawner.SpawnerType.Manual)
                                        {
                                            spawners[j].Spawn(Value.invalid);
                                        }
                                    }
                                }
                                else
                                {
                                    baseEntity = ObjectTools.SpawnBaseEntity(item.id, position, rotation, m_floor, isScaled, scale);
                                }
                            break;

                            case Types.ENTITY_PROPS:
                                if (subType == Types.PROPS_CONTAINER)
                                {
                                    ContainerData bed = ObjectTools.CreateBaseEntityData(item.id) as ContainerData;
                                    bed.lockType = item.lockType;
                                    bed.lockedType = item.lockedType;
                                    bed.lockId = item.lockId;
                                    bed.lockUid = item.lockUid;
                                    bed.lockLevel = item.lockLevel;
                                    bed.keyType = item.keyType;
                                    baseEntity = ObjectTools.SpawnBaseEntity(bed, position, rotation, m_floor, isScaled, scale);
                                }
                                else
                                {
                                    baseEntity = ObjectTools.SpawnBaseEntity(item.id, position, rotation, m_floor, isScaled, scale);
                                }
                            break;

                            case Types.ENTITY_NPC:
                                NPCData npc;
                                // A human NPC also receives the item's weapon id. Every other NPC
                                // subtype is created as plain NPCData.
                                if (subType == Types.NPC_HUMAN)
                                {
                                    npc = ObjectTools.CreateBaseEntityData(item.id) as HumanNPCData;
                                    (npc as HumanNPCData).weaponId = item.weaponId;
                                }
                                else
                                {
                                    npc = ObjectTools.CreateBaseEntityData(item.id) as NPCData;
                                }
                                npc.dialogId = item.dialogId;
                                // Sets the NPC's faction and its combined enemy factions, as
                                // described at AssignFactions.
                                AssignFactions(npc, item.faction, ref item.enemies);
                                // The player's uid is taken from the live player if one exists,
                                // otherwise from the player profile. If neither exists, no
                                // personal enemy is added.
                                if (item.playerIsEnemy)
                                {
                                    if (Player.instance != null)
                                    {
                                        npc.AddPersonalEnemy(Player.instance.uid);
                                    }
                                    else if (PlayerProfile.instance != null)
                                    {
                                        npc.AddPersonalEnemy(PlayerProfile.instance.uid);
                                    }
                                }

                                // Health is replaced only when the item asks for it; otherwise the
                                // value from the created data stays.
                                if (item.overrideHealth)
                                {
                                    npc.health = item.health;
                                }
                                baseEntity = ObjectTools.SpawnBaseEntity(npc, position, rotation, m_floor, isScaled, scale);
                            break;

                            case Types.ENTITY_ANIMAL:
                                AnimalData animal = ObjectTools.CreateBaseEntityData(item.id) as AnimalData;
                                AssignFactions(animal, item.faction, ref item.enemies);
                                animal.dialogId = item.dialogId;
                                if (item.overrideHealth)
                                {
                                    animal.health = item.health;
                                }
                                baseEntity = ObjectTools.SpawnBaseEntity(animal, position, rotation, m_floor, isScaled, scale);
                            break;

                            case Types.ENTITY_ENEMY:
                                EnemyData enemy = ObjectTools.CreateBaseEntityData(item.id) as EnemyData;
                                AssignFactions(enemy, item.faction, ref item.enemies);
                                enemy.dialogId = item.dialogId;
                                if (item.overrideHealth)
                                {
                                    enemy.health = item.health;
                                }
                                baseEntity = ObjectTools.SpawnBaseEntity(enemy, position, rotation, m_floor, isScaled, scale);
                            break;

                            default:
                                baseEntity = ObjectTools.SpawnBaseEntity(item.id, position, rotation, m_floor, isScaled, scale);
                            break;
                        }

                        // baseEntity is reassigned by every branch of the switch above, so this
                        // check refers to the object spawned in this pass.
                        if (baseEntity != null)
                        {
                            // Records which spawner made the entity. SpawnPeriodically relies on
                            // this when it counts entities by spawner uid.
                            baseEntity.spawnerUid = this.uid;
                            // A configured item uid is reused as is. An empty one gets a new uid,
                            // so each spawn of such an item has its own identity.
                            baseEntity.uid = item.uid.IsEmpty() ? Uid.Generate() : item.uid;
                            // Inventory is randomized only for Entity instances whose info allows
                            // random mode Auto or Spawner, using the item's selector.
                            if (item.randomInventory)
                            {
                                Entity entity = baseEntity as Entity;
                                if (entity != null)
                                {
                                    RandomMode baseRandomMode = entity.entityInfo.baseRandomMode;
                                    if (baseRandomMode == RandomMode.Auto ||
                                        baseRandomMode == RandomMode.Spawner)
                                    {
                                        entity.RandomInventory(item.randomItemSelector, true);
                                    }
                                }
                            }
                            // Setup comes last, so the entity receives its parameters after its
                            // uid and inventory are set.
                            baseEntity.Setup(entityParameters);
                        }
                    }

                    // Runs for simple objects too. Each update bound is moved to the spawned
                    // position and rotated about it.
                    if (item.updatePath && PathManager.instance != null)
                    {
                        for (int j = 0; j < updateBounds.Count; ++j)
                        {
                            // The bounds center is offset by the spawn position, then rotated
                            // around that position by the spawn rotation. The size stays as
                            // configured, so the area stays axis-aligned.
                            Vector3 point = Tools.RotatePointAroundPivot(position + updateBounds[j].center, position, rotation);
                            PathManager.instance.UpdatePathArea(new UpdatePathData(new Bounds(point, updateBounds[j].size), false));
                        }   
                    }
                }
            }
            
            // Runs the child spawners with the same parameters and then applies auto-remove, so
            // children spawn after this spawner's own objects.
            base.Spawn(parameters);
        }

        /// <summary>
        /// Sets the character's faction only when one is given. All entries of enemies are combined
        /// with bitwise OR into a single enemy mask. For example, enemies [A, B] give A | B. An
        /// empty array, or a mask that ends up as None, leaves data.enemies unchanged.
        /// </summary>
        private void AssignFactions(ChrData data, Faction faction, ref Faction[] enemies)
        {
            if (data == null)
                return;

            if (faction != Faction.None)
            {
                data.faction = faction;
            }
            if (enemies.Length > 0)
            {
                // The faction parameter is reused as the accumulator; the faction was already
                // applied above.
                faction = enemies[0];
                for (int i = 1; i < enemies.Length; ++i)
                {
                    faction |= enemies[i];
                }
                if (faction != Faction.None)
                {
                    data.enemies = faction;
                }
            }
        }

        /// <summary>
        /// Identifies this spawner as the object spawner type.
        /// </summary>
        public override int type
        {
            get { return Types.SPAWNER_OBJECT; }
        }
    }
}
