/*
 * Serves as the base class for spawners: it stores spawn points and spawn settings and decides
 * from the spawner type when to spawn. Spawners can form a tree. A child registers with its parent
 * in Awake, and a parent's Spawn runs its children and then may despawn itself. ManageUpdate is
 * the entry point that compares the spawner type with scene state. Periodic spawning is gated by a
 * named event trigger whose activation time is stored in scene or world data, and it can run once
 * or from a half-second real-time coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
    public abstract class Spawner : BaseObject
    {
        /// <summary>
        /// Holds one typed parameter value. type chooses which of the fields ObjectSpawner reads
        /// when it builds entity parameters.
        /// </summary>
        [System.Serializable]
        public class ParameterValue
        {
            public int type;
            public string s = string.Empty;
            public int i;
            public float f;
            public bool b;
            public Vector2 v2 = Vector2.zero;
            public Vector3 v3 = Vector3.zero;
        }

        /// <summary>
        /// Describes one thing to spawn, with settings that only some entity kinds read: locks for
        /// containers, factions, health and dialog for characters, and a weapon for human NPCs.
        /// </summary>
        [System.Serializable]
        public class Item
        {
            public int id = -1;
            /// <summary>
            /// Each item gets a new uid when it is created. ObjectSpawner reuses it as the spawned
            /// entity's uid unless it is empty.
            /// </summary>
            public string uid = Uid.Generate();
            public bool updatePath;
            public LockType lockType;
            public KeyType keyType;
            public int lockLevel;
            public LockedType lockedType;
            public Faction faction;
            public int weaponId;
            public List<string> parametersKeys = new List<string>();
            public List<ParameterValue> parametersValues = new List<ParameterValue>();
            public bool randomInventory = true;
            public int randomItemSelector = -1;
            public int lockId = -1;
            public string lockUid = string.Empty;
            public bool playerIsEnemy;
            /// <summary>
            /// Enemy factions are OR-combined into one mask when they are applied to a character.
            /// </summary>
            public Faction[] enemies = new Faction[0];
            public bool overrideHealth;
            public float health;
            public bool generateAdditionalUids;
            public int dialogId = -1;
        }

        [System.Serializable]
        public class SpawnItem
        {
            public Spawn spawn = null;

            public SpawnItem(Spawn spawn)
            {
                this.spawn = spawn;
            }
        }

        public enum ManagementType
        {
            Once,
            RealTime
        }

        public enum SpawnerType
        {
            Auto,
            OnlyOnGenerate,
            Constantly,
            Manual,
            Periodically
        }

        public enum PeriadicallyConditionType
        {
            Constantly,
            Less
        }

        /// <summary>
        /// Filled from a Spawn component on the same object in Awake when left empty.
        /// </summary>
        public List<SpawnItem> m_spawnPoints = new List<SpawnItem>();
        public ValueDictionary m_parameters = new ValueDictionary();
        public Spawner m_parentSpawner = null;
        public string m_floorUid = string.Empty;
        public BuildingFloor m_floor = null;
        public bool m_autoRemove = true;
        public ManagementType m_managementType = ManagementType.Once;
        public SpawnerType m_spawnerType = SpawnerType.Auto;
        public bool m_blockChildsSpawn = true;
        public bool m_skipFirstSpawn = false;
        public RandomSelectType m_objectsSelectType;
        public int m_objectsSelectCount = 1;
        public PeriadicallyConditionType m_periodicallyConditionType;
        public int m_periodicallyCountCondition = 0;
        public int m_version = 1;
        public string m_eventTrigger = string.Empty;
        public EventLevelType m_eventTriggerType = EventLevelType.Scene;
        public int m_periodicallyCountByStep = 1;
        public float m_periodicallyTime = 24.0f;

        /// <summary>
        /// Child spawners registered through ManageSpawner. A set ignores duplicate registration.
        /// </summary>
        protected HashSet<Spawner> m_pChildSpawners = new HashSet<Spawner>();
        protected Coroutine m_updateProcess;

        protected Spawner()
        {
        }

        /// <summary>
        /// If no spawn points are configured and the object has a Spawn component, that component
        /// becomes the only spawn point. The spawner then registers with its parent and inherits
        /// the parent's floor when it has none of its own.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (m_spawnPoints.IsEmpty())
            {
                Spawn spawn = GetComponent<Spawn>();
                if (spawn != null)
                {
                    m_spawnPoints.Add(new SpawnItem(spawn));
                }
            }
            if (m_parentSpawner != null)
            {
                m_parentSpawner.ManageSpawner(this);
            }

            if (m_floor == null && m_parentSpawner != null)
            {
                m_floor = m_parentSpawner.floor;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stops the periodic coroutine so that it cannot keep running after the spawner is
            // destroyed.
            if (m_updateProcess != null)
            {
                m_updateProcess.Cancel();
                m_updateProcess = null;
            }
        }

        /// <summary>
        /// Despawns the spawner only when m_autoRemove is set, unregistering it from its parent
        /// first so that the parent no longer runs it.
        /// </summary>
        protected void UpdateAutoRemove()
        {
            if (m_autoRemove)
            {
                if (m_parentSpawner != null)
                {
                    m_parentSpawner.UnmanageSpawner(this);
                }
                ObjectTools.Despawn(this);
            }
        }

        public virtual void Spawn(Value parameters)
        {
            if (!m_pChildSpawners.IsEmpty())
            {
                // Iterates over a copy because a child's own Spawn can call UnmanageSpawner on
                // this parent through auto-remove, which would change the set during the loop.
                foreach (Spawner spawner in new List<Spawner>(m_pChildSpawners))
                {
                    spawner.Spawn(parameters);
                }
            }
            UpdateAutoRemove();
        }

        /// <summary>
        /// Spawners whose parent blocks child spawning do nothing here; they spawn only when the
        /// parent's Spawn runs them.
        /// </summary>
        public void ManageUpdate(Value parameters)
        {
            if (spawnIsBlockedByParent)
                return;

            WorldData worldData = WorldData.instance;
            // Constantly spawns on every call. Auto and OnlyOnGenerate spawn only when the scene
            // is new or this spawner's version is above the scene's stored version. For example,
            // version 2 against scene version 1 spawns, while version 1 does not. Manual and
            // Periodically never spawn here.
            if ((m_spawnerType != SpawnerType.Manual && m_spawnerType != SpawnerType.Periodically) &&
                ((m_spawnerType == SpawnerType.Constantly) ||
                ((worldData.currentScene.isNew || version > worldData.currentScene.sceneVersion) &&
                 (m_spawnerType == SpawnerType.OnlyOnGenerate || m_spawnerType == SpawnerType.Auto))))
            {
                Spawn(parameters);
            }
            else
            {
                // Any non-periodic spawner that did not spawn, Manual included, is auto-removed
                // here when m_autoRemove is set.
                if (m_spawnerType != SpawnerType.Periodically)
                {
                    UpdateAutoRemove();
                }
                else if (m_spawnerType == SpawnerType.Periodically)
                {
                    if (managementType == ManagementType.RealTime)
                    {
                        // The coroutine is started once and then repeats every half second until
                        // OnDestroy cancels it.
                        if (m_updateProcess == null)
                        {
                            m_updateProcess = Coroutine.StartCoroutineWithResult(this, UpdateProcess());
                        }
                    }
                    else
                    {
                        SpawnPeriodically(parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns at most once per m_periodicallyTime of game time. The last activation is recorded
        /// in a named event trigger held in scene data or world data, depending on
        /// m_eventTriggerType.
        /// </summary>
        public virtual void SpawnPeriodically(Value parameters)
        {
            WorldData worldData = WorldData.instance;
            if (worldData == null)
                return;

            SceneData sceneData = SceneData.instance;
            if (sceneData == null)
                return;

            bool isNew = false;
            float gameTime = WeatherManager.gameTime;
            EventTriggerData trigger = m_eventTriggerType == EventLevelType.Scene ? sceneData.GetEventTrigger(m_eventTrigger) :
                                                                                    worldData.GetEventTrigger(m_eventTrigger);
            // A missing trigger means this spawner has never fired, so it counts as the first
            // spawn and is not throttled by time or by entity count.
            if (trigger == null)
            {
                trigger = new EventTriggerData(m_eventTrigger);
                isNew = true;
            }
            else if ((gameTime - trigger.activationTime) < m_periodicallyTime)
            {
                // Returns while too little game time has passed. For example, with a period of 24,
                // an activation at 10 and a game time of 30, 20 < 24, so nothing happens.
                return;
            }

            if (SceneManager.instance == null)
                return;
            
            if (!isNew)
            {
                // Counts the live entities that carry this spawner's uid, which ObjectSpawner
                // writes into each spawned entity.
                List<Entity> entitiesBySpawner = SceneManager.instance.GetEntitiesBySpawner(m_uid, true);
                if (m_periodicallyConditionType == PeriadicallyConditionType.Less)
                {
                    if (entitiesBySpawner.Count >= m_periodicallyCountCondition)
                        return;

                    if (!parameters.isValid)
                        parameters = new ValueDictionary();

                    // Caps this spawn so the count stays under the limit. For example, a condition
                    // of 5, 2 existing entities and a step of 1 give a threshold of min(3, 1) = 1.
                    parameters["count_threshold"] = (Value)Mathf.Min(m_periodicallyCountCondition - entitiesBySpawner.Count, m_periodicallyCountByStep);
                }
            }

            // The trigger is stored before spawning, so the next period is measured from this game
            // time.
            trigger.activated = true;
            trigger.activationTime = gameTime;
            if (m_eventTriggerType == EventLevelType.Scene)
            {
                sceneData.SetEventTrigger(m_eventTrigger, trigger);
            }
            else
            {
                worldData.SetEventTrigger(m_eventTrigger, trigger);
            }

            // Only the very first activation can be skipped by m_skipFirstSpawn; the timer still
            // starts from it.
            if (!isNew || !m_skipFirstSpawn)
            {
                Spawn(parameters);
            }
            // With m_autoRemove set, a periodic spawner is despawned after any pass that reaches
            // here, so it keeps running only when auto-remove is off.
            UpdateAutoRemove();
        }

        protected IEnumerator UpdateProcess()
        {
            while (true)
            {
                SpawnPeriodically(Value.invalid);

                // Waits in real seconds, so the checks go on at the same rate whatever the game
                // time scale. The game-time period inside SpawnPeriodically decides when a spawn
                // happens.
                yield return Coroutine.WaitForRealSeconds(0.5f);
            }
        }

        public bool ManageSpawner(Spawner spawner)
        {
            return m_pChildSpawners.Add(spawner);
        }

        public bool UnmanageSpawner(Spawner spawner)
        {
            return m_pChildSpawners.Remove(spawner);
        }

        public abstract int type
        {
            get;
        }
        
        public override int objectType
        {
            get
            {
                return Types.OBJECT_SPAWNER;
            }
        }

        public List<Item> items
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the floor from this spawner's own setting, then from the parent chain, and
        /// otherwise by looking up m_floorUid in the scene manager.
        /// </summary>
        public BuildingFloor floor
        {
            get
            {
                if (m_floor == null)
                {
                    if (m_parentSpawner != null)
                    {
                        return m_parentSpawner.floor;
                    }
                    else
                    {
                        return SceneManager.instance.GetFloorByUid(m_floorUid);
                    }
                }
                else
                    return m_floor;
            }
        }

        public ManagementType managementType
        {
            get
            {
                return m_managementType;
            }
        }

        public SpawnerType spawnerType
        {
            get
            {
                return m_spawnerType;
            }
        }

        public Spawner parentSpawner
        {
            get
            {
                return m_parentSpawner;
            }
            set
            {
                m_parentSpawner = value;
            }
        }

        public bool blockChildsSpawn
        {
            get
            {
                return m_blockChildsSpawn;
            }
        }

        /// <summary>
        /// True only when there is a parent and that parent blocks its children from spawning on
        /// their own.
        /// </summary>
        public bool spawnIsBlockedByParent
        {
            get
            {
                return (m_parentSpawner != null && m_parentSpawner.blockChildsSpawn);
            }
        }

        /// <summary>
        /// Compared with the scene's stored version in ManageUpdate, so raising it makes Auto and
        /// OnlyOnGenerate spawners spawn again in scenes that already exist.
        /// </summary>
        public int version
        {
            get
            {
                return m_version;
            }
        }
    }
}
