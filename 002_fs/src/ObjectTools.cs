/*
 * Static helpers that turn info records into runtime data and scene objects, and answer spatial
 * questions about those objects. Entity creation starts from an id or an info.
 * CreateBaseEntityData picks a data class by type and subtype and stamps a fresh uid, then
 * SpawnBaseEntity instantiates the prefab through Spawn, hands the data to the entity and
 * registers it with a building floor. Ids below InfoManager.ENTITIES_OFSET skip the data path and
 * become plain prefab instances, set up through an ObjectEmulator. The other helpers build filter
 * paths, measure distances, test line of sight, change walkability and roll resource yields.
 */
using UnityEngine;

namespace fs {
    public static class ObjectTools {
        /// <summary>
        /// Looks up the info for id and builds matching data. The result is null when the info is
        /// missing or is not a BaseEntityInfo, because the as cast then yields null and the info
        /// overload returns null for it.
        /// </summary>
        public static BaseEntityData CreateBaseEntityData(int id) {
            return CreateBaseEntityData(InfoManager.GetInfo(id) as BaseEntityInfo);
        }
        
        /// <summary>
        /// The id must resolve to creatable entity data, since a null result from the id overload
        /// would make the Deserialize call throw. Fresh data is built first, uid included, and only
        /// then are its fields loaded from value.
        /// </summary>
        public static BaseEntityData CreateBaseEntityData(int id, Value value) {
            BaseEntityData data = CreateBaseEntityData(id);
            data.Deserialize(value);
            return data;
        }
        
        /// <summary>
        /// Builds a slash path for the object's category, adding one segment per level of type and
        /// subtype. An unlisted subtype just ends the path early: an item of an unlisted subtype
        /// gives "object/entity/item".
        /// </summary>
        public static string GetObjectFilter(CoreObject obj) {
            string filter = "object";
            if (obj.objectType == Types.OBJECT_ENTITY) {
                // The cast is used without a null check, so any object that reports OBJECT_ENTITY
                // must be an Entity.
                Entity et = obj as Entity;
                var et_t = et.type;
                var et_st = et.subType;
                filter += "/entity";
                switch (et_t) {
                    // The subtype cases here mirror those in CreateBaseEntityData, so the two
                    // tables must be kept in step by hand.
                    case Types.ENTITY_BASE:
                        filter += "/base";
                        switch (et_st) {
                            case Types.BASE_MISC: filter += "/misc"; break;
                            case Types.BASE_DOOR: filter += "/door"; break;
                            case Types.BASE_UNDER_CONSTRUCTION_OBJECT: filter += "/under_construction"; break;
                            case Types.BASE_CONSTRUCTION_OBJECT: filter += "/construction"; break;
                        }
                        break;
                    case Types.ENTITY_ITEM:
                        filter += "/item";
                        switch (et_st) {
                            case Types.ITEM_AMMO: filter += "/ammo"; break;
                            case Types.ITEM_ARMOR: filter += "/armor"; break;
                            case Types.ITEM_BAG: filter += "/bag"; break;
                            case Types.ITEM_GADGET: filter += "/gadget"; break;
                            case Types.ITEM_MISC: filter += "/misc"; break;
                            case Types.ITEM_NOTE: filter += "/notes"; break;
                            case Types.ITEM_POT: filter += "/pots"; break;
                            case Types.ITEM_CONTAINER: filter += "/containers"; break;
                            case Types.ITEM_UNIQUE: filter += "/unique"; break;
                            case Types.ITEM_USABLE: filter += "/usable"; break;
                            case Types.ITEM_WEAPON: filter += "/weapon"; break;
                            case Types.ITEM_EXPLOSIVE: filter += "/explosive"; break;
                        }
                        break;
                    case Types.ENTITY_PROPS:
                        filter += "/props";
                        switch (et_st) {
                            case Types.PROPS_RESTING_PLACE: filter += "/resting_place"; break;
                            case Types.PROPS_HIDDEN_PLACE: filter += "/hidden_place"; break;
                            case Types.PROPS_CONTAINER: filter += "/container"; break;
                            case Types.PROPS_CAMPFIRE: filter += "/campfire"; break;
                            case Types.PROPS_RADIO: filter += "/radio"; break;
                            case Types.PROPS_PORTABLE_RESTING_PLACE: filter += "/portable_resting_place"; break;
                        }
                        break;
                    case Types.ENTITY_NPC:
                        filter += "/npc";
                        break;
                    case Types.ENTITY_ANIMAL:
                        filter += "/animal";
                        break;
                    case Types.ENTITY_ENEMY:
                        // Enemies replace the whole prefix instead of extending it, so a gaunt
                        // yields "enemy/gaunt" and not a path starting with "object/entity".
                        filter = "enemy";
                        switch (et_st) {
                            case Types.ENEMY_GAUNT: filter += "/gaunt"; break;
                            case Types.ENEMY_PIERCER: filter += "/piercer"; break;
                            case Types.ENEMY_JACKAL_JUMPER: filter += "/jackal_jumper"; break;
                            case Types.ENEMY_SLINK: filter += "/slink"; break;
                        }
                        break;
                    case Types.ENTITY_VEHICLE:
                        filter += "/vehicle";
                        break;
                }
            } else if (obj.objectType == Types.OBJECT_BASE) {
                filter += "/base";
            } else if (obj.objectType == Types.OBJECT_CONTROLLER) {
                filter += "/controller";
            } else if (obj.objectType == Types.OBJECT_HANDLER) {
                filter += "/handler";
            } else if (obj.objectType == Types.OBJECT_MANAGER) {
                filter += "/manager";
                
                // As with entities, an object that reports OBJECT_MANAGER must be a Manager, or
                // reading its type throws.
                var man = obj as Manager;
                switch (man.type) {
                    case Types.MANAGER_WEATHER: filter += "/weather"; break;
                    case Types.MANAGER_VIDEO: filter += "/video"; break;
                    case Types.MANAGER_UI: filter += "/ui"; break;
                    case Types.MANAGER_TERRAIN: filter += "/terrain"; break;
                    case Types.MANAGER_SNOW_DUST: filter += "/snow_dust"; break;
                    case Types.MANAGER_SCENE: filter += "/scene"; break;
                    case Types.MANAGER_POOL: filter += "/pool"; break;
                    case Types.MANAGER_PATH: filter += "/path"; break;
                    case Types.MANAGER_INFO: filter += "/info"; break;
                    case Types.MANAGER_NOISE: filter += "/noise"; break;
                    case Types.MANAGER_LOAD: filter += "/load"; break;
                    case Types.MANAGER_INPUT: filter += "/input"; break;
                    case Types.MANAGER_HEARING: filter += "/hearing"; break;
                    case Types.MANAGER_FOOT_STEP: filter += "/foot_step"; break;
                    case Types.MANAGER_DECAL: filter += "/decal"; break;
                    case Types.MANAGER_CORE: filter += "/core"; break;
                    case Types.MANAGER_BUILDING_FLOOR: filter += "/building_floor"; break;
                    case Types.MANAGER_BUILDING: filter += "/building"; break;
                    case Types.MANAGER_AUDIO: filter += "/audio"; break;
                }
            } else if (obj.objectType == Types.OBJECT_SPAWNER) {
                filter += "/spawner";
            } else if (obj.objectType == Types.OBJECT_TRIGGER) {
                filter += "/trigger";
                
                var trg = obj as Trigger;
                switch (trg.type) {
                    case Types.TRIGGER_AIM: filter += "/aim"; break;
                    case Types.TRIGGER_AREA: filter += "/area"; break;
                    case Types.TRIGGER_BUILDING_FLOOR_AREA: filter += "/building_floor_area"; break;
                    case Types.TRIGGER_SCENE_ENTRY_POINT: filter += "/scene_entry_point"; break;
                    case Types.TRIGGER_TRANSPARENT: filter += "/trasparent"; break;
                    case Types.TRIGGER_EVENT: filter += "/event"; break;
                }
            }
            return filter;
        }

        /// <summary>
        /// Chooses the concrete data class from type, then subtype, and for construction objects,
        /// usable items and gadgets from a third field. Any combination not listed leaves data
        /// null, and so does any type below 1.
        /// </summary>
        public static BaseEntityData CreateBaseEntityData(BaseEntityInfo info) {
            if (info == null) return null;
            
            BaseEntityData data = null;
            
            int t = info.type;
            if (t >= 1) {
                int st = info.subType;
                
                switch (t) {
                    case Types.ENTITY_BASE:
                        switch (st) {
                            case Types.BASE_DOOR: data = new DoorData(info as DoorInfo); break;
                            case Types.BASE_UNDER_CONSTRUCTION_OBJECT: data = new UnderConstructionObjectData(info as UnderConstructionObjectInfo); break;
                            case Types.BASE_CONSTRUCTION_OBJECT:
                                // Here info must be a ConstructionObjectInfo; otherwise the cast
                                // yields null and reading constructionType throws.
                                ConstructionObjectInfo cinfo = info as ConstructionObjectInfo;
                                switch (cinfo.constructionType) {
                                    case ConstructionObjectInfo.BUILDING: data = new BuildingConstructionObjectData(info as BuildingConstructionObjectInfo); break;
                                    case ConstructionObjectInfo.BARRAGE: data = new BarrageConstructionObjectData(info as BarrageConstructionObjectInfo); break;
                                    case ConstructionObjectInfo.MISC: data = new MiscConstructionObjectData(info as MiscConstructionObjectInfo); break;
                                    default: data = new ConstructionObjectData(info as ConstructionObjectInfo); break;
                                }
                                break;
                            default: data = new BaseEntityData(info); break;
                        }
                        break;
                    case Types.ENTITY_EFFECT:
                        data = new EffectData(info as EffectInfo);
                        break;
                    case Types.ENTITY_PLAYER:
                        data = new PlayerData(info as PlayerInfo);
                        break;
                    case Types.ENTITY_NPC:
                        switch(st) {
                            case Types.NPC_HUMAN: data = new HumanNPCData(info as HumanNPCInfo); break;
                            default: data = new NPCData(info as NPCInfo); break;
                        }
                        break;
                    case Types.ENTITY_ANIMAL:
                        data = new AnimalData(info as AnimalInfo);
                        break;
                    case Types.ENTITY_ENEMY:
                        switch (st) {
                            case Types.ENEMY_GAUNT: data = new GauntData(info as GauntInfo); break;
                            case Types.ENEMY_PIERCER: data = new PiercerData(info as PiercerInfo); break;
                            case Types.ENEMY_JACKAL_JUMPER: data = new JackalJumperData(info as JackalJumperInfo); break;
                            default: data = new EnemyData(info as EnemyInfo); break;
                        }
                        break;
                    case Types.ENTITY_BULLET:
                        data = new BulletData(info as BulletInfo);
                        break;
                    case Types.ENTITY_VEHICLE:
                        data = new VehicleData(info as VehicleInfo);
                        break;
                    case Types.ENTITY_PROPS:
                        // Unlike base, NPC and enemy entities, props and items have no default
                        // branch, so an unlisted subtype returns null instead of a generic data
                        // object.
                        switch (st) {
                            case Types.PROPS_RESTING_PLACE: data = new RestingPlaceData(info as RestingPlaceInfo); break;
                            case Types.PROPS_HIDDEN_PLACE: data = new HiddenPlaceData(info as HiddenPlaceInfo); break;
                            case Types.PROPS_CONTAINER: data = new ContainerData(info as ContainerInfo); break;
                            case Types.PROPS_CAMPFIRE: data = new CampfireData(info as CampfireInfo); break;
                            case Types.PROPS_RADIO: data = new RadioData(info as RadioInfo); break;
                            case Types.PROPS_PORTABLE_RESTING_PLACE: data = new PortableRestingPlaceData(info as PortableRestingPlaceInfo); break;
                            case Types.PROPS_RESOURCE_SOURCE: data = new ResourceSourceData(info as ResourceSourceInfo); break;
                            case Types.PROPS_LIGHT_SOURCE: data = new LightSourceData(info as LightSourceInfo); break;
                            case Types.PROPS_WORKBENCH: data = new WorkbenchData(info as WorkbenchInfo); break;
                            case Types.PROPS_TRAP: data = new TrapData(info as TrapInfo); break;
                        }
                        break;
                    case Types.ENTITY_ITEM:
                        switch (st) {
                            case ItemInfo.SUBTYPE_ARMOR: data = new ArmorItemData(info as ArmorItemInfo); break;
                            case ItemInfo.SUBTYPE_BAG: data = new BagItemData(info as BagItemInfo); break;
                            case ItemInfo.SUBTYPE_USABLE:
                                UsableItemInfo usable_info = info as UsableItemInfo;
                                switch (usable_info.usableType) {
                                    case UsableItemInfo.SUBTYPE_MED: data = new MedItemData(info as MedItemInfo); break;
                                    case UsableItemInfo.SUBTYPE_SUPPLIES: data = new SuppliesItemData(info as SuppliesItemInfo); break;
                                    // Food items share the supplies data class and expect a
                                    // SuppliesItemInfo.
                                    case UsableItemInfo.SUBTYPE_FOOD: data = new SuppliesItemData(info as SuppliesItemInfo); break;
                                    case UsableItemInfo.SUBTYPE_CAMPFIRE: data = new CampfireItemData(info as CampfireItemInfo); break;
                                    case UsableItemInfo.SUBTYPE_RADIO: data = new RadioItemData(info as RadioItemInfo); break;
                                    case UsableItemInfo.SUBTYPE_PORTABLE_RESTING_PLACE: data = new PortableRestingPlaceItemData(info as PortableRestingPlaceItemInfo); break;
                                    case UsableItemInfo.SUBTYPE_PORTABLE_TRAP: data = new PortableTrapItemData(info as PortableTrapItemInfo); break;
                                    case UsableItemInfo.SUBTYPE_FUEL: data = new FuelItemData(info as FuelItemInfo); break;
                                }
                                break;
                            case ItemInfo.SUBTYPE_MISC: data = new MiscItemData(info as MiscItemInfo); break;
                            case ItemInfo.SUBTYPE_NOTES: data = new NoteItemData(info as NoteItemInfo); break;
                            case ItemInfo.SUBTYPE_POT: data = new PotItemData(info as PotItemInfo); break;
                            case ItemInfo.SUBTYPE_CONTAINER: data = new ContainerItemData(info as ContainerItemInfo); break;
                            case ItemInfo.SUBTYPE_UNIQUE: data = new UniqueItemData(info as UniqueItemInfo); break;
                            case ItemInfo.SUBTYPE_WEAPON: data = new WeaponItemData(info as WeaponItemInfo); break;
                            case ItemInfo.SUBTYPE_EXPLOSIVE: data = new ExplosiveItemData(info as ExplosiveItemInfo); break;
                            case ItemInfo.SUBTYPE_AMMO: data = new AmmoItemData(info as AmmoItemInfo); break;
                            case ItemInfo.SUBTYPE_GADGET:
                                GadgetItemInfo g_info = info as GadgetItemInfo;
                                switch (g_info.gadgetType) {
                                    case GadgetItemInfo.FLASHLIGHT: data = new FlashlightItemData(info as FlashlightItemInfo); break;
                                    // Gadgets that are not flashlights reuse the already cast
                                    // g_info.
                                    default: data = new GadgetItemData(g_info); break;
                                }
                                break;
                        }
                        break;
                }
            }
            
            // Each successful creation gets a new uid; a null result gets none.
            if (data != null) data.uid = Uid.Generate();
            
            return data;
        }

        /// <summary>
        /// The SpawnObject overloads that take no data all lead to the eight-argument version. This
        /// one and the Spawn-point overload below take the position, the random rotation and the
        /// scale settings from the point.
        /// </summary>
        public static GameObject SpawnObject(int id, Spawn spawn, ValueDictionary parameters, BuildingFloor floor) {
            return SpawnObject(InfoManager.GetInfo(id), null, spawn.center, spawn.randomRotation, parameters, floor, spawn.randomizeScale, spawn.randomScale);
        }

        public static GameObject SpawnObject(int id, Vector3 pos, Quaternion rot, ValueDictionary parameters, BuildingFloor floor, bool changeScale, Vector3 scale) {
            return SpawnObject(InfoManager.GetInfo(id), null, pos, rot, parameters, floor, changeScale, scale);
        }

        public static GameObject SpawnObject(ObjectInfo info, Vector3 pos, Quaternion rot, ValueDictionary parameters, BuildingFloor floor, bool changeScale, Vector3 scale) {
            return SpawnObject(info, null, pos, rot, parameters, floor, changeScale, scale);
        }
        
        public static GameObject SpawnObject(ObjectInfo info, Spawn spawn, ValueDictionary parameters, BuildingFloor floor) {
            return SpawnObject(info, null, spawn.center, spawn.randomRotation, parameters, floor, spawn.randomizeScale, spawn.randomScale);
        }

        /// <summary>
        /// When spawnChangeScale is false the scale is forced to Vector3.one. The default zero
        /// vector therefore never reaches SpawnBaseEntity, which stores it as the entity's
        /// spawnScale.
        /// </summary>
        public static GameObject SpawnObject(ObjectInfo info, BaseEntityData data, Vector3 pos, Quaternion rot, BuildingFloor floor = null, bool spawnChangeScale = false, Vector3 spawnScale = default(Vector3)) {
            return SpawnObject(info, data, pos, rot, null, floor, spawnChangeScale, spawnChangeScale ? spawnScale : Vector3.one);
        }

        /// <summary>
        /// Branches on the id range. Ids below InfoManager.ENTITIES_OFSET are instantiated directly
        /// from their prefab, and that branch ignores data, changeScale and scale. Other ids become
        /// entities, and that branch ignores parameters. Returns null for null info, a missing
        /// prefab or a failed entity spawn.
        /// </summary>
        public static GameObject SpawnObject(ObjectInfo info, BaseEntityData data, Vector3 pos, Quaternion rot, ValueDictionary parameters, BuildingFloor floor, bool changeScale, Vector3 scale) {
            if (info == null) {
                return null;
            }
            
            if (info.id < InfoManager.ENTITIES_OFSET) {
                Transform prefab = InfoManager.GetPrefab(info);
                if (prefab != null) {
                    Transform ret = Object.Instantiate(prefab, pos, rot) as Transform;
                    if (ret != null) {
                        ObjectEmulator emu = ret.GetComponent<ObjectEmulator>();
                        if (emu != null) {
                            emu.id = info.id;
                            // A "saveable" entry in parameters overrides the info's flag; without
                            // parameters the info's flag is used.
                            emu.isSaveable = parameters != null ? parameters.GetValue<bool>("saveable", info.isSaveable) : info.isSaveable;
                            Value val;
                            // "update_path" defaults to false. "update_bounds" is copied only when
                            // it holds a List<Bounds>, because the as cast leaves null otherwise.
                            emu.updatePath = parameters != null && parameters.TryGetValue("update_path", out val) ? val.ToBool() : false;
                            if (parameters != null && parameters.TryGetValue("update_bounds", out val)) {
                                emu.updateBounds = val.ToObject() as System.Collections.Generic.List<Bounds>;
                            }
                        }
                        
                        TryAddObjectToFloorManagement(ret.gameObject, floor);
                        
                        return ret.gameObject;
                    }
                }
            } else {
                BaseEntity ret;
                // Given data is spawned as it is, keeping its uid and state. Without data, fresh
                // data is created from info, which must then be a BaseEntityInfo.
                if (data == null) {
                    ret = SpawnBaseEntity(info as BaseEntityInfo, pos, rot, floor, changeScale, scale);
                } else {
                    ret = SpawnBaseEntity(data, pos, rot, floor, changeScale, scale);
                }
                if (ret != null) {
                    return ret.gameObject;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Uses the spawn point's fixed rotation, while the data overload below uses its random
        /// rotation.
        /// </summary>
        public static BaseEntity SpawnBaseEntity(int id, Spawn point, BuildingFloor floor) {
            return SpawnBaseEntity(CreateBaseEntityData(id), point.center, point.rotation, floor, point.randomizeScale, point.randomScale);
        }
        
        public static BaseEntity SpawnBaseEntity(int id, Vector3 pos, Quaternion rot, BuildingFloor floor, bool changeScale, Vector3 scale) {
            return SpawnBaseEntity(CreateBaseEntityData(id), pos, rot, floor, changeScale, scale);
        }
        
        public static BaseEntity SpawnBaseEntity(BaseEntityData data, Spawn point, BuildingFloor floor) {
            return SpawnBaseEntity(data, point.center, point.randomRotation, floor, point.randomizeScale, point.randomScale);
        }
        
        public static BaseEntity SpawnBaseEntity(BaseEntityData data, Vector3 pos, Quaternion rot, BuildingFloor floor = null) {
            return SpawnBaseEntity(data, pos, rot, floor, false, Vector3.one);
        }

        /// <summary>
        /// Instantiates the prefab of the data's info, applying scale only when changeScale is set.
        /// It records the spawn transform on the entity, hands the entity the data, then assigns a
        /// floor. If the prefab has no BaseEntity component, the instance is destroyed and null is
        /// returned.
        /// </summary>
        public static BaseEntity SpawnBaseEntity(BaseEntityData data, Vector3 pos, Quaternion rot, BuildingFloor floor, bool changeScale, Vector3 scale) {
            if (data == null) {
                return null;
            }
            
            BaseObject b;
            if (changeScale) {
                b = Spawn(data.baseEntityInfo, pos, rot, scale);
            } else {
                b = Spawn(data.baseEntityInfo, pos, rot);
            }
            
            if (b == null) {
                return null;
            }
            
            BaseEntity ret = b.GetComponent<BaseEntity>();
            if (ret != null) {
                ret.spawnPosition = pos;
                ret.spawnRotation = rot;
                ret.spawnChangeScale = changeScale;
                ret.spawnScale = scale;
                ret.Spawn(data);
                // The result of floor registration is not checked; the entity is returned either
                // way.
                TryAddEntityToFloorManagement(ret, floor);
            
                return ret;
            }
            
            Despawn(b);
            
            return null;
        }

        public static BaseEntity SpawnBaseEntity(BaseEntityInfo baseEntityInfo, Vector3 pos, Quaternion rot, BuildingFloor floor, bool changeScale, Vector3 scale) {
            // Returns null without instantiating anything when no data class matches the info.
            BaseEntityData data = CreateBaseEntityData(baseEntityInfo);
            if (data == null) {
                return null;
            }

            return SpawnBaseEntity(data, pos, rot, floor, changeScale, scale);
        }
        
        public static BaseEntity SpawnBaseEntity(BaseEntityInfo baseEntityInfo, Vector3 pos, Quaternion rot, BuildingFloor floor = null) {
            return SpawnBaseEntity(baseEntityInfo, pos, rot, floor, false, Vector3.one);
        }
        
        /// <summary>
        /// Each step has its own try. An exception from BaseEntity.Despawn is swallowed and the
        /// GameObject is still destroyed, and exceptions from the destroy are swallowed too.
        /// </summary>
        public static void DespawnBaseEntity(BaseEntity obj) {
            try {
                BaseEntity.Despawn(obj);
            } catch {}
            try {
                Despawn(obj);
            } catch {}
        }

        public static BaseObject Spawn(ObjectInfo info, Vector3 pos, Quaternion rot, Vector3 scale) {
            BaseObject ret = Spawn(info, pos, rot);
            if (ret == null) {
                return null;
            }
            
            // Scale is applied after the object has run Spawn(info), replacing the prefab's local
            // scale.
            ret.localScale = scale;
            
            return ret;
        }
        
        public static BaseObject Spawn(ObjectInfo info, Vector3 pos, Quaternion rot) {
            if (info == null) {
                return null;
            }
            
            Transform prefab = InfoManager.GetPrefab(info);
            if (prefab == null) {
                Log.Error("Prefab for the '" + info.id + " - " + info.name + "' is null! Object not spawned!");
                return null;
            }
            
            Transform instantiated = Object.Instantiate(prefab, pos, rot) as Transform;
            
            // Unity gives clones a "(Clone)" suffix, so the prefab name is restored to keep
            // instance names equal to prefab names.
            instantiated.name = prefab.name;
            
            // Only prefabs with a BaseObject on their root are accepted. Any other instance is
            // destroyed at once so none is left behind.
            BaseObject ret = instantiated.GetComponent<BaseObject>();
            if (ret != null) {
                ret.Spawn(info);
                return ret;
            }
            
            Tools.Destroy(instantiated.gameObject);
            
            return null;
        }
        
        public static BaseObject Spawn(int id, Spawn point) {
            // Uses the point's fixed rotation, not its random one.
            return Spawn(id, point.center, point.rotation);
        }
        
        public static BaseObject Spawn(int id, Vector3 pos, Quaternion rot) {
            return Spawn(InfoManager.GetInfo(id), pos, rot);
        }
        
        public static void Despawn(BaseObject obj) {
            Tools.Destroy(obj.gameObject);
        }
        
        /// <summary>
        /// Assigns an entity to a building floor: the given floor if there is one, otherwise the
        /// highest-level floor area whose collider bounds contain the entity's bounds centre.
        /// Returns false for non-entities, for construction objects not allowed in buildings, for
        /// sleeping rigidbodies when no floor is given, and for positions outside every area.
        /// </summary>
        public static bool TryAddEntityToFloorManagement(BaseEntity obj, BuildingFloor floor) {
            if (!(obj is Entity)) {
                return false;
            }
            
            Entity entity = obj as Entity;
            
            int t = obj.type;
            int st;
            switch (t) {
                case Types.ENTITY_BASE:
                    st = entity.subType;
                    // Only under-construction and construction objects are filtered here; every
                    // other entity kind passes through.
                    switch (st) {
                        case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
                            UnderConstructionObject uc_obj = entity as UnderConstructionObject;
                            if (!uc_obj.allowedPlacingInBuilding) {
                                return false;
                            }
                            break;
                        case Types.BASE_CONSTRUCTION_OBJECT:
                            ConstructionObject obj_t = entity as ConstructionObject;
                            if (!obj_t.allowedPlacingInBuilding) {
                                return false;
                            }
                            break;
                    }
                    break;
            }
            
            // An explicit floor skips the rigidbody and overlap checks entirely.
            if (floor != null) {
                obj.SetFloor(floor);
                return true;
            }

            // A sleeping rigidbody makes the search give up before any overlap test.
            if (obj.GetComponent<Rigidbody>() != null && obj.GetComponent<Rigidbody>().IsSleeping()) {
                return false;
            }
            
            Vector3 center = obj.center;
            // Fallback box one unit in size, raised by half a unit; it is replaced by the entity's
            // bounds or the collider's bounds when they are available.
            Bounds bound = new Bounds(new Vector3(0, 0.5f, 0), Vector3.one);
            if (entity != null) {
                bound = entity.bounds;
            } else {
                Collider coll = obj.GetComponent<Collider>();
                if (coll != null) {
                    bound = coll.bounds;
                }
            }
            
            // OverlapObject returns null, not an empty list, when nothing overlaps, hence both
            // checks.
            System.Collections.Generic.List<BuildingFloorArea> floors = OverlapObject<BuildingFloorArea>(center, bound);
            if (floors != null && !floors.IsEmpty()) {
                BuildingFloorArea floorArea = null;
                // Keeps the highest-level area that contains the bounds centre, and the later area
                // wins on equal levels because of >=. Example: areas at levels 0, 1 and 1 that all
                // contain the centre end with the second level-1 area. If the level-1 areas miss
                // the centre, the level-0 area is kept.
                for (int i = 0; i < floors.Count; i++) {
                    if (floorArea == null || floors[i].level >= floorArea.level) {
                        if (floors[i].collider.bounds.Contains(bound.center)) {
                            floorArea = floors[i];
                        }
                    }
                }
                
                // Areas that overlap but do not contain the centre count as no floor.
                if (floorArea == null) {
                    return false;
                }
                
                if (entity != null) {
                    entity.ActivateFloor(floorArea, true);
                } else {
                    obj.SetFloor(floorArea.floor);
                }
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Plain-object version of floor assignment, used by the prefab branch of SpawnObject. It
        /// registers all child renderers with the floor and reparents the object under the floor's
        /// objectsContainer.
        /// </summary>
        public static bool TryAddObjectToFloorManagement(GameObject obj, BuildingFloor floor) {
            if (floor != null) {
                System.Collections.Generic.List<Renderer> appls = new System.Collections.Generic.List<Renderer>(obj.GetComponentsInChildren<Renderer>());
                floor.ManageRenderers(appls);
                
                // Setting transform.parent keeps the object's world position.
                obj.transform.parent = floor.objectsContainer;
                var em = obj.GetComponent<ObjectEmulator>();
                if (em != null) {
                    em.floor = floor;
                }
                return true;
            }

            if (obj.GetComponent<Rigidbody>() != null && obj.GetComponent<Rigidbody>().IsSleeping()) {
                return false;
            }
            
            // Objects without a collider on their root are never assigned automatically. Unlike
            // the entity version, there is no level or containment test: any overlapping area
            // qualifies.
            Collider coll = obj.GetComponent<Collider>();
            if (coll != null) {
                System.Collections.Generic.List<BuildingFloorArea> floors = OverlapObject<BuildingFloorArea>(obj.transform.position, coll.bounds);
                if (floors != null && !floors.IsEmpty()) {
                    System.Collections.Generic.List<Renderer> appls = new System.Collections.Generic.List<Renderer>(obj.GetComponentsInChildren<Renderer>());
                    floors[0].floor.ManageRenderers(appls);
                    
                    obj.transform.parent = floors[0].floor.objectsContainer;
                    var em = obj.GetComponent<ObjectEmulator>();
                    if (em != null) {
                        // This assigns the floor of the first overlapping area.
                        em.floor = floors[0].floor;
                    }
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Entities are measured between their colliders through Tools.Distance, starting from
        /// actorPos. Any other pair falls back to centre-to-centre distance, where actorPos is not
        /// used.
        /// </summary>
        public static float Distance(Vector3 actorPos, BaseObject actor, BaseObject target) {
            if (actor.objectType == Types.OBJECT_ENTITY && target.objectType == Types.OBJECT_ENTITY) {
                Entity e1 = actor as Entity, e2 = target as Entity;
                if (e1 != null && e2 != null) {
                    return Tools.Distance(actorPos, e1.collider, e2.collider);
                }
            }
            
            return Vector3.Distance(actor.center, target.center);
        }
        
        public static float Distance(BaseObject actor, BaseObject target) {
            return Distance(actor.center, actor, target);
        }
        
        /// <summary>
        /// Estimates the gap between two entities' surfaces. A ray from the actor's centre finds
        /// the target's surface, then a ray from that point back to the actor's centre finds the
        /// actor's surface. Example: with centres 10 apart and each collider reaching 1 unit
        /// towards the other, the first ray hits at 9 and the back ray hits the actor after 8, so 8
        /// is returned. Null input gives 0.
        /// </summary>
        public static float Distance2(Entity actor, Entity target) {
            if (actor == null || target == null) {
                return 0f;
            }
            
            float dst = Vector3.Distance(actor.center, target.center);
            // The starting estimate is the centre distance, with the nearest point on the target's
            // bounds as the surface point. Every ray below is capped at that distance.
            Vector3 closestPoint = target.collider.ClosestPointOnBounds(actor.center);
            float ret = dst;
            
            RaycastHit info;
            Vector3 dir = closestPoint - actor.center;
            // When the actor's centre lies within the target's vertical span, the direction is
            // made horizontal. Otherwise, if the target's centre lies within the actor's span, the
            // direction is reversed and flattened and the roles are swapped, so the rays start
            // from the other entity's centre.
            if (actor.center.y >= target.boundsCollider.bounds.min.y && actor.center.y <= target.boundsCollider.bounds.max.y) {
                dir.y = 0;
            } else if (target.center.y >= actor.boundsCollider.bounds.min.y && target.center.y <= actor.boundsCollider.bounds.max.y) {
                dir = new Vector3(-dir.x, 0, -dir.z);
                var temp = actor;
                actor = target;
                target = temp;
            }
            
            if (dir != Vector3.zero) {
                dir.Normalize();
                
                // Flips the direction so the ray always heads towards the target's centre,
                // whichever entity ended up as the actor.
                if (Vector3.Dot(dir, target.center - actor.center) < 0) {
                    dir = -dir;
                }
                
                if (target.collider.Raycast(new Ray(actor.center, dir), out info, dst)) {
                    if (info.distance < ret) {
                        ret = info.distance;
                        closestPoint = info.point;
                    }
                }
            }
            
            // A second try with a purely horizontal ray towards the target's centre; the nearer of
            // the two hits is kept.
            if (target.collider.Raycast(new Ray(actor.center, Tools.HorizontalNormalize(target.center - actor.center)), out info, dst)) {
                if (info.distance < ret) {
                    ret = info.distance;
                    closestPoint = info.point;
                }
            }
            
            // This hit replaces the result instead of taking a minimum. If it misses, the distance
            // from the actor's centre to the target's surface stays.
            if (actor.collider.Raycast(new Ray(closestPoint, (actor.center - closestPoint).normalized), out info, dst)) {
                ret = info.distance;
            }
            
            return ret;
        }
        
        /// <summary>
        /// Collects components of type T that sit on the same GameObject as each collider from
        /// Tools.OverlapBounds, so components on parents or children are not found. A GameObject
        /// with several overlapping colliders is listed once per collider. Returns null instead of
        /// an empty list.
        /// </summary>
        public static System.Collections.Generic.List<T> OverlapObject<T>(Vector3 pos, Bounds b) where T : Component {
            Collider[] colliders = Tools.OverlapBounds(pos, b);
            var list = new System.Collections.Generic.List<T>();
            T component;
            for (int i = 0; i < colliders.Length; i++) {
                component = colliders[i].GetComponent<T>();
                if (component != null) {
                    list.Add(component);
                }
            }
            
            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Casts eight lines between the entities at matching fractions of their heights, from 0 up
        /// to seven eighths. For example, an actor 1.6 units tall casts from offsets 0, 0.2 and so
        /// on up to 1.4. The target counts as visible as soon as one line is clear or its first hit
        /// is the target's collider or bounds collider.
        /// </summary>
        public static bool SimpleVisibleCheck(Entity actor, Entity target, int layers) {
            var ret = false;
            RaycastHit info;
            
            float delta_0_h = actor.bounds.size.y / 8f;
            float delta_1_h = target.bounds.size.y / 8f;
            
            for (int i = 0; i < 8; i++) {
                if (!Physics.Linecast(actor.position + new Vector3(0, i * delta_0_h, 0), target.position + new Vector3(0, i * delta_1_h, 0), out info, layers)) {
                    ret = true;
                    break;
                } else {
                    if (info.collider == target.collider || info.collider == target.boundsCollider) {
                        ret = true;
                        break;
                    }
                }
            }
            
            return ret;
        }
        
        public static bool SimpleVisibleCheck(Vector3 actor, Vector3 target, int layers) {
            RaycastHit info;
            // Any hit on the given layers counts as blocked, including a hit on the target itself.
            if (!Physics.Linecast(actor, target, out info, layers)) {
                return true;
            } else {
                return false;
            }
        }
        
        public static bool SimpleVisibleCheck(Collider actor, Collider target, int layers) {
            // The line runs from the actor's transform position to the nearest point on the
            // target's bounds, and hitting the target itself counts as visible.
            if (actor == target) {
                return true;
            }
            
            RaycastHit info;
            if (!Physics.Linecast(actor.transform.position, target.ClosestPointOnBounds(actor.transform.position), out info, layers)) {
                return true;
            } else {
                if (info.collider == target) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Every listed area, offset by the object's position, is given the walkability
        /// argument. Always returns true.
        /// </summary>
        public static bool UpdatePath(BaseObject obj, bool walkability) {
            // setupParameters must be non-null. Bounds in "update_bounds" are relative to the
            // object: a box centred at (0,1,0) on an object at (10,0,5) updates the same-size area
            // centred at (10,1,5). The hard cast throws if the value is not a List<Bounds>.
            // Nothing is updated while no PathManager instance exists.
            ValueDictionary pars = obj.setupParameters;
            if (pars.GetValue<bool>("update_path", false)) {
                System.Collections.Generic.List<Bounds> b_list;
                Value val;
                if (pars.TryGetValue("update_bounds", out val)) {
                    b_list = (System.Collections.Generic.List<Bounds>)val.ToObject();
                } else {
                    b_list = null;
                }
                if (b_list != null) {
                    for (int i = 0; i < b_list.Count; i++) {
                        Bounds bound = b_list[i];
                        if (PathManager.instance != null) {
                            PathManager.instance.UpdatePathArea(new UpdatePathData(new Bounds(obj.position + bound.center, bound.size), walkability));
                        }
                    }
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// Hand-gathered sources with a positive duration yield Extract(duration) scaled by a
        /// random factor; all others yield Extract(1) plus a flat bonus. A null extraction becomes
        /// a failure with a translated message and an empty, non-null resource list.
        /// </summary>
        public static ExtractResourceResult ExtractResources(ExtractResourceData data) {
            ExtractResourceResult ret = new ExtractResourceResult();
            System.Collections.Generic.List<ItemData> ress = new System.Collections.Generic.List<ItemData>();
            ResourceSource sr = data.resourceSource;
            
            ItemData res;
            if (data.duration > 0 && data.resourceSource.toolClass == ResourceSourceInfo.TOOL_HANDS) {
                res = sr.Extract(data.duration);
                if (res != null) {
                    // Example: quantity 2, duration 0.5, a random draw of 1.7 and a bonus of 1
                    // give 2 × 2.7 = 5.4, which is truncated to 5. A draw near 0 with no bonus can
                    // drop the quantity to 0.
                    res.quantity = (int)(res.quantity * (Random.Range(0.0f, data.duration * 6) + GetGatheringSkillBonus(data.skill)));
                }
            } else {
                // Non-hand tools, and hands with zero or negative duration, call Extract with 1
                // and add the bonus to the quantity.
                res = sr.Extract(1);
                if (res != null) {
                    res.quantity += GetGatheringSkillBonus(data.skill);
                }
            }
            
            if (res == null) {
                ret.success = false;
                ret.message = Tr.T("player.not_enough_resources");
            } else {
                ress.Add(res);
                ret.success = true;
                ret.message = string.Empty;
            }

            ret.resources = ress;
            
            return ret;
        }
        
        /// <summary>
        /// Builds a cap b from skill, then draws an integer from 1 up to b-1. Unity's integer
        /// Random.Range excludes the max and returns 1 when b is 1. Examples: skill 0 gives 0;
        /// skill 3 gives b=1, so 1; skill 5 gives b=2, so 1; skill 25 gives b=4, so 1 to 3.
        /// Negative skills give 0.
        /// </summary>
        private static int GetGatheringSkillBonus(int skill) {
            int b = skill / 10 + (skill > 4 ? 1 : 0) + (skill > 0 ? 1 : 0);
            return b > 0 ? Random.Range(1, b) : 0;
        }
    }
}
