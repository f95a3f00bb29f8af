/*
 * Trigger volume that tells the scene manager when the player, or the vehicle the player is
 * riding, enters or leaves an entry point. It also carries that entry's identifiers, type, local
 * scene info and spawn points. Entering calls AcquireEntry and leaving calls ReleaseEntry, but the
 * two out-only entry types skip both calls. SetUid lets a wrapping object overwrite the two
 * identifiers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Triggers/Entry Area")]
    public sealed class EntryArea : AreaTrigger, IEntry
    {
        public string m_entryUid;
        public string m_name = string.Empty;
        public string m_description = string.Empty;
        public string m_outEntryUid = string.Empty;
        public EntryType m_entryType;
        public SceneInfoObject m_localSceneInfo;
        public List<SpawnItem> m_spawnPoints = new List<SpawnItem>();
        public override int type { get { return Types.TRIGGER_SCENE_ENTRY_POINT; } }
        public override string name { get { return m_name; } }
        public string entryUid { get { return m_entryUid; } }
        public string outEntryUid { get { return m_outEntryUid; } }
        public EntryType entryType { get { return m_entryType; } }
        public string description { get { return m_description; } }
        public SceneInfoObject localSceneInfo { get { return m_localSceneInfo; } }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override bool OnObjectAcquired(BaseObject obj)
        {
            // Out-only entry types never acquire the entry, but the overlap still returns true as
            // handled.
            if (m_entryType == EntryType.SceneOnlyOut || m_entryType == EntryType.PortalOnlyOut)
                return true;

            // Only the player itself counts, or the player's parent vehicle while the player is in
            // one; any other object passes through without effect.
            if(Player.instance == obj ||
                (Player.instance.isInVehicle && Player.instance.parentVehicle == obj))
                SceneManager.instance.AcquireEntry(this);

            return true;
        }

        protected override bool OnObjectReleased(BaseObject obj)
        {
            if (m_entryType == EntryType.SceneOnlyOut || m_entryType == EntryType.PortalOnlyOut)
                return true;

            if (Player.instance == obj ||
                (Player.instance.isInVehicle && Player.instance.parentVehicle == obj))
                SceneManager.instance.ReleaseEntry(this);

            return true;
        }

        /// <summary>
        /// Random.Range with int bounds excludes the maximum, so with three items the index is 0, 1
        /// or 2. The list must hold at least one item, because index 0 into an empty list throws.
        /// </summary>
        public Spawn GetRandomSpawnPoint()
        {
            return m_spawnPoints[UnityEngine.Random.Range(0, m_spawnPoints.Count)].spawn;
        }

        public bool SetUid(string uid, string outUid)
        {
            m_entryUid = uid;
            m_outEntryUid = outUid;

            return true;
        }
    }
}
