/*
 * Entity wrapper around an EntryArea found on the same GameObject or on a child. Its entry getters
 * read the area's fields, and uid changes made through setup, loading or SetUid are pushed into
 * the area. It cannot be highlighted, used or aimed at, so the player reaches the entry only
 * through the area's trigger.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Triggers/EntryArea Object")]
    public class EntryAreaFacadeObject : EntryObject
    {
        public EntryArea m_entryArea;

        public override int type { get { return Types.ENTITY_BASE; } }
        public override int subType { get { return Types.BASE_ENTRY_POINT; } }
        public override bool canHighlight { get { return false; } }
        public override bool canUse { get { return false; } }
        public override bool canAim { get { return false; } }

        public override string entryUid { get { return entryArea.m_entryUid; } }
        public override string outEntryUid { get { return entryArea.m_outEntryUid; } }
        public override SceneInfoObject localSceneInfo { get { return entryArea.m_localSceneInfo; } }
        public override EntryType entryType { get { return entryArea.m_entryType; } }
        public override string name { get { return entryArea.m_name; } }
        public override string description { get { return entryArea.m_description; } }

        /// <summary>
        /// Looks up the area lazily, first on this GameObject and then in its children, and caches
        /// it once found.
        /// </summary>
        public EntryArea entryArea
        {
            get
            {
                if (m_entryArea == null)
                {
                    m_entryArea = GetComponent<EntryArea>();
                    if (m_entryArea == null)
                        m_entryArea = GetComponentInChildren<EntryArea>();
                }

                return m_entryArea;
            }
        }


        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start(); 
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);

            // The base call restores this object's uid fields from the saved data; copying them
            // into the area keeps both in agreement.
            entryArea.SetUid(m_entryUid, m_outEntryUid);

            return true;
        }

        public override bool Setup(ValueDictionary parameters)
        {
            // The base setup already assigns uid to m_entryUid, reads entry_type and out_entry
            // into this object's own fields and registers this object with ManageEntry. The lines
            // below repeat that work for the area.
            base.Setup(parameters);
            if (string.IsNullOrEmpty(m_entryUid))
                m_entryUid = uid;

            Value value;
            if (parameters.TryGetValue("entry_type", out value))
            {
                // The type is written to the area because the entryType getter reads it from
                // there.
                entryArea.m_entryType = (EntryType)value.ToInt();
            }

            if (parameters.TryGetValue("out_entry", out value))
                m_outEntryUid = value.ToString();

            entryArea.SetUid(m_entryUid, m_outEntryUid);
            SceneManager.instance.ManageEntry(entryArea);

            return true;
        }

        public override bool SetUid(string uid, string outUid)
        {
            base.SetUid(uid, outUid);
            return entryArea.SetUid(uid, outUid);
        }

        public Spawn GetRandomSpawnPoint()
        {
            return entryArea.GetRandomSpawnPoint();
        }
    }
}
