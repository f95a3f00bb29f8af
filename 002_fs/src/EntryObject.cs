/*
 * Usable entity that acts as a scene entry point: activating it asks the scene manager to acquire
 * it. Its name, description, type and both uids survive saving and loading. Setup takes the entity
 * uid as the entry uid, reads the optional type and out-entry parameters, and then registers the
 * object with ManageEntry. The two out-only types turn off use, aiming and highlighting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Triggers/Entry Object")]
    public class EntryObject : BaseEntity, IEntry
    {
        public string m_entryUid;
        public string m_name = string.Empty;
        public string m_description = string.Empty;
        public string m_outEntryUid = string.Empty;
        public EntryType m_entryType;
        public SceneInfoObject m_localSceneInfo;
        public List<SpawnItem> m_spawnPoints = new List<SpawnItem>();
        public override int type { get { return Types.ENTITY_BASE; } }
        public override int subType { get { return Types.BASE_ENTRY_POINT; } }
        public override bool canHighlight { get { return canUse; } }
        /// <summary>
        /// False for PortalOnlyOut and SceneOnlyOut and true for every other type; canHighlight and
        /// canAim follow this value.
        /// </summary>
        public override bool canUse { get { return m_entryType != EntryType.PortalOnlyOut && m_entryType != EntryType.SceneOnlyOut; } }
        public override bool canAim { get { return canUse; } }
        public override string name { get { return m_name; } }
        /// <summary>
        /// Saved only when the base allows it and spawn data is attached.
        /// </summary>
        public override bool isSaveable { get { return base.isSaveable && baseEntityData != null; } }
        public virtual string entryUid { get { return m_entryUid; } }
        public virtual string outEntryUid { get { return m_outEntryUid; } }
        public virtual EntryType entryType { get { return m_entryType; } }
        public virtual string description { get { return m_description; } }
        public virtual SceneInfoObject localSceneInfo { get { return m_localSceneInfo; } }

        #region MonoBehavior
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }
        #endregion
        #region Methods
        public override Value Serialize()
        {
            // Extends the base record with five keys. Deserialize reads back the same key names,
            // so renaming one here needs the same change there.
            ValueDictionary result = base.Serialize().ToDictionary();

            result["name"] = m_name;
            result["description"] = m_description;
            result["entry_type"] = (int)m_entryType;
            result["entry_uid"] = m_entryUid;
            result["out_entry_uid"] = m_outEntryUid;

            return result.ToValue();
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);

            ValueDictionary data = value.ToDictionary();

            m_name = (string)data["name"];
            m_description = (string)data["description"];
            // The entry type is stored as its integer value and cast back to the enum.
            m_entryType = (EntryType)data["entry_type"].ToInt();
            m_entryUid = (string)data["entry_uid"];
            m_outEntryUid = (string)data["out_entry_uid"];

            return true;
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
        }
        #endregion

        #region Game
        public override void Highlight()
        {
            // SceneOnlyOut gets the scene highlight colour, and every other type gets the portal
            // colour.
            if(m_entryType == EntryType.SceneOnlyOut)
            {
                base.Highlight(Consts.HC_ENTRY_SCENE_OBJECT);
            }
            else
            {
                base.Highlight(Consts.HC_ENTRY_PORTAL_OBJECT);
            }
        }

        public override bool Activate(ActivationData data)
        {
            // The activation data is ignored; the result is whatever AcquireEntry returns.
            return SceneManager.instance.AcquireEntry(this);
        }

        public override bool Setup(ValueDictionary parameters)
        {
            base.Setup(parameters);
            // Always overwritten with the entity uid, so an entry uid set earlier does not survive
            // setup.
            m_entryUid = uid;

            Value value;
            if (parameters.TryGetValue("entry_type", out value))
                m_entryType = (EntryType)value.ToInt();
            if (parameters.TryGetValue("out_entry", out value))
                m_outEntryUid = value.ToString();

            // Registration happens only after the uid, type and out entry are set.
            SceneManager.instance.ManageEntry(this);

            return true;
        }

        public virtual bool SetUid(string uid, string outUid)
        {
            m_entryUid = uid;
            m_outEntryUid = outUid;

            return true;
        }

        public Spawn GetRandomSpawnPoint()
        {
            // Picks uniformly among the spawn items. The list must not be empty, because index 0
            // into an empty list throws.
            return m_spawnPoints[UnityEngine.Random.Range(0, m_spawnPoints.Count)].spawn;
        }
        #endregion
    }
}
