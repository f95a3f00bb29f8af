/*
 * Shared base for doors in the world that keeps all door state in a DoorData record reached
 * through baseEntityData. Lock, health, status and broken flags all read and write that one
 * object, so they persist through Serialize. Spawn settles the door: it keeps one random fractured
 * variant, turns a saved in-motion status into its end state, applies the material and loads the
 * sounds. Activate toggles between the Open and Close hooks; here those hooks and OpenImmediately
 * and CloseImmediately only return false, and subclasses supply the motion. Picklock changes
 * lockedType, which canOpen then checks, and OnHit lowers health and calls Break, which scatters
 * the fracture chunks, hides the door and emits ON_BREAK.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using fastJSON;

namespace fs
{
    public abstract class Door : Entity, ILockable
    {
        /// <summary>
        /// Signal id passed to EmitSignal once Break has succeeded.
        /// </summary>
        public const int ON_BREAK = 100;

        /// <summary>
        /// How far ahead a closing SlidingDoor sweeps its rigidbody for obstacles.
        /// </summary>
        protected const float C_SWEEP_DISTANCE = 0.3f; // in meters
        /// <summary>
        /// Pause before a blocked closing door tries its sweep again.
        /// </summary>
        protected const float C_WAIT_AFHTER_COLLISION = 0.5f; // in seconds

        public Material m_material;

        // Destructible
        protected FracturedObject m_pFracturedObject;
        /// <summary>
        /// Chunks of the chosen fractured variant. Spawn sets this together with
        /// m_pFracturedObject, so Break can walk it whenever m_pFracturedObject is non-null.
        /// </summary>
        protected List<FracturedChunk> m_pFracturedChunks;

        /// <summary>
        /// One breakable variant of the door: its fracture root, the renderer of the intact mesh,
        /// and the chunks that Break activates. The Serializable attribute lets lists of these be
        /// filled in the Unity inspector.
        /// </summary>
        [Serializable]
        public class FracturedElement
        {
            public FracturedObject fracturedObject;
            public Renderer mainRenderer;
            public List<FracturedChunk> fracturedChunks = new List<FracturedChunk>();
        }

        /// <summary>
        /// Candidate variants. Spawn keeps one at random and destroys the rest. An empty list means
        /// the door has no fracture visuals, and Break then only hides it.
        /// </summary>
        public List<FracturedElement> m_fracturedObjects = new List<FracturedElement>();

        // Renderer
        protected Renderer m_pMainRenderer;

        // Audios
        protected AudioItemInfo m_pActivationSound;
        protected AudioItemInfo m_pLockedSound;
        protected AudioItemInfo m_pBrokenSound;
        protected AudioItemInfo m_pPicklockSuccessedSound;
        protected AudioItemInfo m_pPicklockFailedSound;
        protected AudioItemInfo m_pSmashSound;

        /// <summary>
        /// Handle of the running open/close motion. Subclasses start a new one only when this is
        /// null or no longer in progress.
        /// </summary>
        protected Coroutine m_pCoroutine;

        protected Door() : base() { }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);

            // Take a random element!
            if (!m_fracturedObjects.IsEmpty()) {
                FracturedElement fracturedElement;

                // With several variants, one is picked at random. Random.Range with int arguments
                // excludes the upper bound, so for 3 variants randomIndex is 0, 1 or 2.
                if (m_fracturedObjects.Count > 1) {
                    int randomIndex = UnityEngine.Random.Range(0, m_fracturedObjects.Count);
                    fracturedElement = m_fracturedObjects[randomIndex];

                    for (int i = 0; i < m_fracturedObjects.Count; ++i)
                    {
                        if (i != randomIndex) {
                            // The discarded variant's renderer is removed from m_pRenderers before
                            // its object is destroyed, so the entity keeps no renderer of a
                            // destroyed object.
                            m_pRenderers.Remove(m_fracturedObjects[i].mainRenderer);
                            Tools.Destroy(m_fracturedObjects[i].fracturedObject.gameObject);
                        }
                    }
                }
                else {
                    fracturedElement = m_fracturedObjects[0];
                }

                m_pFracturedObject = fracturedElement.fracturedObject;
                m_pFracturedChunks = fracturedElement.fracturedChunks;
                m_pMainRenderer = fracturedElement.mainRenderer;
            }

            // No motion runs right after spawn, so a door saved mid-swing is treated as having
            // finished. Subclasses then snap to that state with OpenImmediately or
            // CloseImmediately.
            if (doorData.doorStatus == DoorStatus.Closing) {
                doorData.doorStatus = DoorStatus.Closed;
            }
            else if (doorData.doorStatus == DoorStatus.Opening) {
                doorData.doorStatus = DoorStatus.Opened;
            }

            // A negative material id leaves the renderers' current material in place and only logs
            // the id.
            if (doorData.doorMaterialId >= 0) {
                SetMaterial(InfoManager.GetDoorMaterial(doorData.doorMaterialId));
            }
            else {
                Debug.Log("DOOR Mat ID: " + doorData.doorMaterialId);
            }

            // Sounds
            if (doorInfo.doorType == Types.DOOR_HINGED) {
                if (materialType == MaterialType.Wood)
                    m_pActivationSound = InfoManager.GetDoorAudioInfo("wood_hinged");
                else
                    m_pActivationSound = InfoManager.GetDoorAudioInfo("metal_hinged");
            }
            else {
                m_pActivationSound = InfoManager.GetDoorAudioInfo("metal_sliding");
            }

            // Only wooden doors get a smash sound. For other doors it is not assigned here, and
            // PlaySmashSound skips a null sound.
            if (materialType == MaterialType.Wood) {
                m_pSmashSound = InfoManager.GetDoorAudioInfo("wood_smash");
            }

            m_pLockedSound = InfoManager.GetDoorAudioInfo("locked");
            m_pBrokenSound = InfoManager.GetDoorAudioInfo("lock_broken");

            m_pPicklockSuccessedSound = InfoManager.GetDoorAudioInfo("picklock_successed");
            m_pPicklockFailedSound = InfoManager.GetDoorAudioInfo("picklock_failed");
        }

        public override void Highlight()
        {
            base.Highlight(Consts.HC_DOOR);
        }

        /// <summary>
        /// Tries to change the lock state with the given attempt and returns true when it set
        /// lockedType. Failing paths leave lockedType unchanged and return false. Trigger, Broken
        /// and any other lock type always fail.
        /// </summary>
        public virtual bool Picklock(PicklockData data)
        {
            switch (lockType)
            {
                case LockType.NoLock:
                    {
                        // A door without a lock is simply marked unlocked, whatever the attempt.
                        lockedType = LockedType.Unlocked;
                        return true;
                    }
                case LockType.Simple:
                    {
                        // A simple lock takes whatever state the caller asks for, so this call can
                        // also lock the door.
                        lockedType = data.lockedType;
                        return true;
                    }
                case LockType.Key:
                    {
                        // A code lock opens when the typed code matches the world value stored
                        // under lockUid.
                        if (keyType == KeyType.Code && data.picklockMethod == PicklockMethod.Uid)
                        {
                            WorldData worldData = WorldData.instance;
                            if (worldData != null) {
                                // The stored world value is cast to string and compared with the
                                // typed uid. A mismatch drops through to the lock-pick check
                                // below.
                                if ((string)worldData.GetWorldRandomElementValue(lockUid) == data.uid) {
                                    lockedType = LockedType.Unlocked;
                                    return true;
                                }
                            }
                        }
                        else if (keyType == KeyType.KeyId || keyType == KeyType.ElectronicKeyId)
                        {
                            if (data.picklockMethod == PicklockMethod.Item)
                            {
                                if (data.item == null) {
                                    // A break here leaves the switch, and the method returns
                                    // false.
                                    break;
                                }

                                if (data.item.id == lockId)
                                {
                                    lockedType = LockedType.Unlocked;
                                    return true;
                                }
                            }
                        }

                        // Picking is tried for every key type once the key checks above have not
                        // opened the door.
                        if (data.picklockMethod == PicklockMethod.Picklock)
                        {
                            if (data.item == null) {
                                break;
                            }

                            // A skill level below lockLevel logs the required level and fails; for
                            // example, lockLevel 3 with level 2 shows the message with 3.
                            if (data.level < lockLevel) {
                                SceneManager.instance.LogError(this, string.Format(Tr.T("ui.message.lvl_required"), lockLevel));
                                break;
                            }

                            // The item is spent only when its id matches and the decrease reports
                            // success; because of the && short-circuit, a tool with a wrong id is
                            // not touched.
                            if (keyType == KeyType.Code || keyType == KeyType.ElectronicKeyId)
                            {
                                // Code and electronic locks spend a resource of the electronic
                                // pick, key locks one lock pick from the stack.
                                if (data.item.id == 610036 && data.item.DecreaseResource(1)) {
                                    lockedType = LockedType.Unlocked;
                                    return true;
                                }
                            }
                            else {
                                if (data.item.id == 610035 && data.item.DecreaseQuantity(1)) {
                                    lockedType = LockedType.Unlocked;
                                    return true;
                                }
                            }
                        }
                        break;
                    }
                case LockType.Trigger:
                    break;
                case LockType.Broken:
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Motion hooks. In this class they do nothing and report failure, and subclasses override
        /// them with the actual movement.
        /// </summary>
        protected virtual bool Open()
        {
            return false;
        }

        protected virtual bool Close()
        {
            return false;
        }

        protected virtual bool OpenImmediately()
        {
            return false;
        }

        protected virtual bool CloseImmediately()
        {
            return false;
        }

        /// <summary>
        /// Each Play method plays its sound at the door's center and does nothing if that sound was
        /// not loaded.
        /// </summary>
        protected virtual void PlayActivationSound()
        {
            if (m_pActivationSound != null) {
                AudioManager.PlayEffect(m_pActivationSound, center);
            }
        }

        protected virtual void PlaySmashSound()
        {
            if (m_pSmashSound != null) {
                AudioManager.PlayEffect(m_pSmashSound, center);
            }
        }

        protected virtual void PlayLockedSound()
        {
            if (m_pLockedSound != null) {
                AudioManager.PlayEffect(m_pLockedSound, center);
            }
        }

        protected virtual void PlayLockBrokenSound()
        {
            if (m_pBrokenSound != null) {
                AudioManager.PlayEffect(m_pBrokenSound, center);
            }
        }

        /// <summary>
        /// Saves the DoorData fields plus position and spawnRotation. The rotation written is the
        /// spawn one, not the current one, so an open hinged door comes back through its saved
        /// status, which Spawn snaps to. floor_uid is written only when it is non-empty.
        /// </summary>
        public override Value Serialize()
        {
            var serialized = baseEntityData.Serialize().ToDictionary();
            serialized["position"] = position;
            serialized["rotation"] = spawnRotation.eulerAngles;
            if (!floorUid.IsEmpty()) {
                serialized["floor_uid"] = floorUid;
            }
            return serialized;
        }

        /// <summary>
        /// Toggles the door: a door that is open or still opening gets closed, and any other status
        /// opens it, so activating it mid-swing reverses it.
        /// </summary>
        public override bool Activate(ActivationData data)
        {
            // A broken lock blocks both directions.
            if (lockType == LockType.Broken) {
                PlayLockBrokenSound();
                return false;
            }

            if (status == DoorStatus.Opened || status == DoorStatus.Opening)
                return Close();

            // else if closed or closing
            return Open();
        }

        /// <summary>
        /// Returns false for an unbreakable door. Otherwise it marks the door broken, releases the
        /// fracture chunks, pushes nearby bodies, then hides and disables the intact door and emits
        /// ON_BREAK.
        /// </summary>
        protected virtual bool Break(HitData hit)
        {
            if (!isBreakable) {
                return false;
            }

            isBroken = true;

            PlaySmashSound();

            if (m_pFracturedObject != null)
            {
                FracturedChunk chunk;
                Collider chunkCollider;
                // Every chunk ignores the player's collider, so debris does not collide with the
                // player.
                Collider playerCollider = Player.instance.collider;
                Collider[] chunkColliders = new Collider[m_pFracturedChunks.Count];

                for (int i = 0; i < m_pFracturedChunks.Count; ++i)
                {
                    chunk = m_pFracturedChunks[i];
                    chunk.gameObject.SetActive(true);

                    chunkCollider = chunk.GetComponent<Collider>();
                    chunkCollider.enabled = true;
                    chunkColliders[i] = chunkCollider;

                    Physics.IgnoreCollision(playerCollider, chunkCollider);

                    chunk.ListAdjacentChunks.Clear();

                    if (chunk.IsDestructibleChunk() && !chunk.IsDetachedChunk) {
                        chunk.DetachFromObject(false);
                    }

                    chunk.transform.parent = transform;
                }

                // Forces are applied only for a valid hit; an invalid one still breaks the door,
                // but nothing is pushed.
                if (hit.isValid) {
                    // Bodies on the player-melee layer within pushBodyRadius of the hit point get
                    // hit.pushBodyForce. Colliders without a rigidbody, or with a kinematic one,
                    // are skipped.
                    Collider[] colliders = Physics.OverlapSphere(hit.point, hit.pushBodyRadius, Consts.LM_PLAYER_MELEE);
                    Rigidbody rigidbody;
                    for (int i = 0; i < colliders.Length; ++i)
                    {
                        rigidbody = colliders[i].attachedRigidbody;
                        if (rigidbody == null || rigidbody.isKinematic) {
                            continue;
                        }
                        rigidbody.AddExplosionForce(hit.pushBodyForce, hit.point, 0f, 0f);
                    }

                    Vector3 playerCenter = Player.instance.center;
                    // Chunks are blown away from the player. The radius is the
                    // player-to-door-center distance plus 2; for example, a player 1.5 from the
                    // center gives a radius of 3.5, which reaches chunks around the door.
                    float damagingRadius = Vector3.Distance(playerCenter, center) + 2f;
                    for (int i = 0; i < chunkColliders.Length; ++i)
                    {
                        rigidbody = chunkColliders[i].attachedRigidbody;
                        if (rigidbody == null || rigidbody.isKinematic) {
                            continue;
                        }
                        rigidbody.AddExplosionForce(Consts.C_DOOR_DESTROY_EXPLOSIVE_FORCE, playerCenter, damagingRadius, 0f);
                    }
                }
            }

            SetCollisions(false);
            SetColliders(false);
            SetVisible(false);

            // Listeners of ON_BREAK are notified only after the door is already hidden.
            EmitSignal(ON_BREAK);

            return true;
        }

        /// <summary>
        /// Ignores null hits and doors that cannot break or are already broken, which also keeps
        /// Break from running twice. Damage is subtracted from the shared DoorData: health 50
        /// becomes 30 after a hit of 20, and a following hit of 40 takes it to -10 and breaks the
        /// door.
        /// </summary>
        public override void OnHit(HitData hit)
        {
            if (hit == null || !isBreakable || isBroken) {
                return;
            }

            DoorData data = doorData;
            data.health -= hit.damageData.damage;
            if (data.health <= 0f) {
                Break(hit);
            }
        }
        
        #region Accessors

        /// <summary>
        /// Applies the material to the intact renderer and to each chunk's Renderer so the debris
        /// matches the door. Spawn calls this after choosing the variant, so only that variant's
        /// chunks are changed. A null material is logged and changes nothing.
        /// </summary>
        public void SetMaterial(Material mat)
        {
            if (mat == null)
            {
                Debug.LogError("Material is null!");
                return;
            }

            if (m_pMainRenderer != null)
            {
                m_pMainRenderer.material = mat;
            }

            if (m_pFracturedChunks != null && !m_pFracturedChunks.IsEmpty())
            {
                foreach (FracturedChunk chunk in m_pFracturedChunks)
                {
                    chunk.GetComponent<Renderer>().material = mat;
                }
            }
        }

        public override int subType
        {
            get { return Types.BASE_DOOR; }
        }

        /// <summary>
        /// A broken door cannot be highlighted, used or hit, and it counts as dead.
        /// </summary>
        public override bool canHighlight
        {
            get { return !isBroken; }
        }

        public override bool canUse
        {
            get { return !isBroken; }
        }

        public override bool isDead
        {
            get { return isBroken; }
        }

        public override bool canHit
        {
            get { return !isBroken && isBreakable; }
        }

        /// <summary>
        /// status and the properties below are views onto doorData, so setting them changes the
        /// saved state directly.
        /// </summary>
        public DoorStatus status
        {
            get { return doorData.doorStatus; }
            protected set { doorData.doorStatus = value; }
        }

        /// <summary>
        /// Opening counts as opened, which matches Activate's choice to close.
        /// </summary>
        public bool isOpened
        {
            get { return doorData.doorStatus == DoorStatus.Opened || doorData.doorStatus == DoorStatus.Opening; }
        }

        public float health
        {
            get { return doorData.health; }
            protected set { doorData.health = value; }
        }

        public float maxHealth
        {
            get { return doorData.maxHealth; }
            protected set { doorData.maxHealth = value; }
        }

        public float range
        {
            get { return doorData.range; }
        }

        public virtual LockType lockType
        {
            get { return doorData.lockType; }
            protected set { doorData.lockType = value; }
        }

        public virtual LockedType lockedType
        {
            get { return doorData.lockedType; }
            protected set { doorData.lockedType = value; }
        }

        public virtual KeyType keyType
        {
            get { return doorData.keyType; }
        }

        public virtual int lockId
        {
            get { return doorData.lockId; }
            protected set { doorData.lockId = value; }
        }

        public virtual string lockUid
        {
            get { return doorData.lockUid; }
            protected set { doorData.lockUid = value; }
        }

        public virtual int lockLevel
        {
            get { return doorData.lockLevel; }
            protected set { doorData.lockLevel = value; }
        }

        /// <summary>
        /// Anything but NoLocked counts as blocked, including Unknown.
        /// </summary>
        public virtual bool isBlocked
        {
            get
            {
                return lockableCause != LockableCause.NoLocked;
            }
        }

        /// <summary>
        /// Order matters. A broken lock wins over everything, and Locked is reported only for a
        /// closed or closing door. Otherwise an unlocked door gives NoLocked, while, for example,
        /// an open door whose lockedType is Locked gives Unknown.
        /// </summary>
        public virtual LockableCause lockableCause
        {
            get
            {
                if (lockType == LockType.Broken)
                    return LockableCause.BrokenLock;

                if (status == DoorStatus.Closed || status == DoorStatus.Closing) {
                    if (lockedType == LockedType.Locked)
                        return LockableCause.Locked;
                }

                if (lockedType == LockedType.Unlocked)
                    return LockableCause.NoLocked;

                return LockableCause.Unknown;
            }
        }

        /// <summary>
        /// A door with LockType.NoLock opens even if lockedType says Locked; any other lock needs
        /// Unlocked.
        /// </summary>
        protected virtual bool canOpen
        {
            get { return !isBroken && lockType != LockType.Broken && (lockType == LockType.NoLock || lockedType == LockedType.Unlocked); }
        }

        /// <summary>
        /// Closing ignores the lock state, so a locked door can still be shut unless the door or
        /// its lock is broken.
        /// </summary>
        protected virtual bool canClose
        {
            get { return !isBroken && lockType != LockType.Broken; }
        }

        protected virtual bool isLocked
        {
            get { return !isBroken && lockedType == LockedType.Locked; }
        }

        public virtual bool isBroken
        {
            get { return doorData.brokenStatus; }
            protected set { doorData.brokenStatus = value; }
        }

        public virtual bool isBreakable
        {
            get { return doorData.isBreakable; }
        }

        /// <summary>
        /// The as cast gives null when the entity data is not a DoorData, and most accessors here
        /// read through it.
        /// </summary>
        public DoorData doorData
        {
            get { return baseEntityData as DoorData; }
        }

        public DoorInfo doorInfo
        {
            get { return doorData.doorInfo; }
        }

        public int doorType
        {
            get { return doorInfo.doorType; }
        }

        #endregion
    }
}
