/*
 * Stores a door's mutable state: lock, key and locked kinds, door status, health, breakability,
 * lock id, uid and level, material id and range. It saves this state as a "door" sub-dictionary of
 * the entity data. Health and breakability start from the DoorInfo. The other fields keep their
 * defaults until set through the virtual properties or restored by Deserialize, which reads every
 * key that Serialize writes.
 */
using UnityEngine;


namespace fs {
public class DoorData : EntityData {
    protected LockType m_pLockType;
    protected KeyType m_pKeyType;
    protected LockedType m_pLockedType;

    protected bool m_pBrokenStatus;
    protected bool m_pBreakable;
    protected DoorStatus m_pStatus;

    protected float m_pHealth;
    protected float m_pMaxHealth;

    /// <summary>
    /// Starts at -1 until a lock id is assigned or loaded; the door material id uses the same
    /// starting value.
    /// </summary>
    protected int m_pLockId = -1;
    protected string m_pLockUid = string.Empty;
    protected int m_pLockLevel;

    protected int m_pDoorMaterialId = -1;

    protected float m_pRange;

    public DoorData(DoorInfo info) : base(info) {
        // Health and max health both start at the info's health, so a newly created door is at
        // full health.
        m_pHealth = m_pMaxHealth = doorInfo.health;
        m_pBreakable = doorInfo.isBreakable;
    }

    public override Value Serialize() {
        ValueDictionary data = base.Serialize().ToDictionary();

        ValueDictionary doorData = new ValueDictionary();

        // Enums are stored as their integer values and cast back on load, so reordering enum
        // members changes how saved doors are read.
        doorData["lock_type"] = (Value)(int)m_pLockType;
        doorData["key_type"] = (Value)(int)m_pKeyType;
        doorData["locked_type"] = (Value)(int)m_pLockedType;
        doorData["breakable"] = (Value)m_pBreakable;
        doorData["status"] = (Value)(int)m_pStatus;
        doorData["health"] = (Value)m_pHealth;
        doorData["max_health"] = (Value)m_pMaxHealth;
        doorData["lock_id"] = (Value)m_pLockId;
        doorData["lock_uid"] = (Value)m_pLockUid;
        doorData["lock_level"] = (Value)m_pLockLevel;
        doorData["material_id"] = (Value)m_pDoorMaterialId;
        doorData["range"] = (Value)m_pRange;

        data["door"] = doorData;

        return data;
    }

    public override bool Deserialize(Value value) {
        base.Deserialize(value);

        ValueDictionary doorData = value["door"].ToDictionary();

        m_pLockType = (LockType)doorData["lock_type"].ToInt();
        m_pKeyType = (KeyType)doorData["key_type"].ToInt();
        m_pLockedType = (LockedType)doorData["locked_type"].ToInt();
        m_pBreakable = (bool)doorData["breakable"];
        m_pStatus = (DoorStatus)doorData["status"].ToInt();
        // Health is assigned straight to the field rather than through the health setter, so the
        // loaded value is not clamped against the loaded max health.
        m_pHealth = (float)doorData["health"];
        m_pMaxHealth = (float)doorData["max_health"];
        m_pLockId = (int)doorData["lock_id"];
        m_pLockUid = (string)doorData["lock_uid"];
        m_pLockLevel = (int)doorData["lock_level"];
        m_pDoorMaterialId = (int)doorData["material_id"];
        m_pRange = (float)doorData["range"];

        return true;
    }

    public DoorInfo doorInfo {
        get {
            return baseEntityInfo as DoorInfo;
        }
    }

    public virtual float range {
        get {
            return m_pRange;
        }

        set {
            m_pRange = value;
        }
    }

    public virtual float health {
        get {
            return m_pHealth;
        }

        set {
            // Clamps into the range 0 to maxHealth. With a max of 100, setting 130 stores 100 and
            // setting -5 stores 0. The clamp uses maxHealth at the moment of the set, so lowering
            // maxHealth later leaves the stored health unchanged.
            m_pHealth = Mathf.Clamp(value, 0f, maxHealth);
        }
    }

    public virtual float maxHealth {
        get {
            return m_pMaxHealth;
        }

        set {
            // Stores the value as given, without clamping it or adjusting current health.
            m_pMaxHealth = value;
        }
    }

    public virtual bool isBreakable {
        get {
            return m_pBreakable;
        }

        set {
            m_pBreakable = value;
        }
    }

    public virtual LockType lockType {
        get {
            return m_pLockType;
        }

        set {
            m_pLockType = value;
        }
    }

    public virtual KeyType keyType {
        get {
            return m_pKeyType;
        }

        set {
            m_pKeyType = value;
        }
    }

    public virtual LockedType lockedType {
        get {
            return m_pLockedType;
        }

        set {
            m_pLockedType = value;
        }
    }

    public virtual bool brokenStatus {
        get {
            return m_pBrokenStatus;
        }

        set {
            m_pBrokenStatus = value;
        }
    }

    public virtual DoorStatus doorStatus {
        get {
            return m_pStatus;
        }

        set {
            m_pStatus = value;
        }
    }

    public virtual int lockId {
        get {
            return m_pLockId;
        }

        set {
            m_pLockId = value;
        }
    }

    public virtual string lockUid {
        get {
            return m_pLockUid;
        }

        set {
            m_pLockUid = value;
        }
    }

    public virtual int lockLevel {
        get {
            return m_pLockLevel;
        }

        set {
            m_pLockLevel = value;
        }
    }

    public virtual int doorMaterialId {
        get {
            return m_pDoorMaterialId;
        }

        set {
            m_pDoorMaterialId = value;
        }
    }
}
}
