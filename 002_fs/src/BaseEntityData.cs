/*
 * Holds the saved state that every entity data object shares: its static info record, its own uid
 * and the uid of whatever spawned it, plus a link to the scene BaseEntity once SetBaseEntity
 * attaches one. Serialize writes these into a ValueDictionary, and subclasses extend it with their
 * own sub-dictionaries. Deserialize reads back only the uid and spawner uid, because the info
 * record is given to the constructor. Most read-only properties forward to the info record.
 */
using UnityEngine;


namespace fs {
public class BaseEntityData : ISerializable {
    private BaseEntityInfo m_pInfo;

    protected BaseEntity m_pBaseEntity;

    private string m_pUid = string.Empty;
    private string m_pSpawnerUid = string.Empty;

    public BaseEntityData(BaseEntityInfo info) {
        m_pInfo = info;
        // The uid starts as the info's uid and is later replaced by the saved value in Deserialize
        // or by the setter.
        m_pUid = info.uid;
    }

    public virtual void SetBaseEntity(BaseEntity baseEntity) {
        m_pBaseEntity = baseEntity;
    }

    public virtual void Update() {}

    public virtual Value Serialize() {
        ValueDictionary data = new ValueDictionary();

        // The info id is written for reference only; Deserialize does not read it back, since the
        // info is fixed when the object is constructed.
        data["object_id"]    = (Value)m_pInfo.id;
        data["uid"]          = (Value)m_pUid;
        data["spawner_uid"]  = (Value)m_pSpawnerUid;

        return data;
    }

    public virtual bool Deserialize(Value value) {
        ValueDictionary data = value.ToDictionary();

        m_pUid = (string)data["uid"];
        m_pSpawnerUid = (string)data["spawner_uid"];

        return true;
    }

    public virtual BaseEntityData CreateOnUseData() {
        // Builds a fresh data object from the info this entity becomes when used.
        // CreateOnDespawnData does the same with the despawn info.
        return ObjectTools.CreateBaseEntityData(baseEntityInfo.transformOnUse as BaseEntityInfo);
    }

    public virtual BaseEntityData CreateOnDespawnData() {
        return ObjectTools.CreateBaseEntityData(baseEntityInfo.transformOnDespawn as BaseEntityInfo);
    }

    public virtual ItemResource[] GetActivateResources() {
        return m_pInfo.GetActivateResources();
    }

    public virtual float noiseDistance {
        get {
            return baseEntityInfo.noiseDistance;
        }
    }

    public int id {
        get {
            return m_pInfo.id;
        }
    }

    public string name {
        get {
            return m_pInfo.name;
        }
    }

    public string description {
        get {
            return m_pInfo.description;
        }
    }

    public BaseEntity baseEntity {
        get {
            return m_pBaseEntity;
        }
    }

    public BaseEntityInfo baseEntityInfo {
        get {
            return m_pInfo;
        }
    }

    public bool isValid {
        get {
            return m_pInfo != null;
        }
    }

    public bool isSpawned {
        get {
            return m_pBaseEntity != null;
        }
    }

    public virtual string uid {
        get {
            return m_pUid;
        }

        set {
            m_pUid = value;
        }
    }

    public virtual string spawnerUid {
        get {
            return m_pSpawnerUid;
        }

        set {
            m_pSpawnerUid = value;
        }
    }
}
}
