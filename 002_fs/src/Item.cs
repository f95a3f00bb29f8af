/*
 * Defines the base behaviour for items that exist either in a held form or as world drops. The
 * static Spawn overloads create the entity through ObjectTools, then mark it as equipped or not. A
 * held item reuses the InventoryItem it was given; a world drop gets a fresh InventoryItem and
 * Inventory wrapped around its ItemData. Prepare must run after that flag and data are set,
 * because it strips aim, collider, highlight and rigidbody from held items, and gives world drops
 * a trigger collider, no shadows and their drop rotation. Throw adds physics to a spawned drop,
 * and OnCollisionEnter can break it on a hard hit.
 */
using UnityEngine;

namespace fs
{
[AddComponentMenu("Bluefield Games/Items/Unknown Item")]
public abstract class Item : Entity
{
    protected Item() { }

    protected override void Awake()
    {
        base.Awake();
        m_pAimTrigger = GetComponent<AimTrigger>();

        SetProperty("disable_despawn_event", true);
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void Despawn()
    {
        // Clears the floor link before the base despawn runs and before the GameObject itself is
        // destroyed.
        SetFloor(null);

        base.Despawn();

        Destroy(gameObject);
    }

    public override void Highlight()
    {
        base.Highlight(Consts.HC_ITEM);
    }

    public static Item Spawn(InventoryItem inventoryItem, BuildingFloor floor = null)
    {
        return Spawn(inventoryItem, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Creates the held form: the given InventoryItem is kept as is, no Inventory is built, and
    /// Prepare then removes the world-only components.
    /// </summary>
    public static Item Spawn(InventoryItem inventoryItem, Vector3 pos, Quaternion rot)
    {
        var e = ObjectTools.SpawnBaseEntity(inventoryItem.data, pos, rot, null);
        if (e == null)
            return null;

        var item = e as Item;
        if (item == null)
            return null;

        item.isEquiped = true;
        item.inventoryItem = inventoryItem;
        item.position = pos;
        item.rotation = rot;
        item.Prepare();

        return item;
    }

    public static Item Spawn(ItemData itemData, Spawn spawnPoint, BuildingFloor floor = null)
    {
        return Spawn(itemData, spawnPoint.center, spawnPoint.randomRotation, floor);
    }

    public static Item Spawn(ItemData itemData, BuildingFloor floor = null)
    {
        return Spawn(itemData, Vector3.zero, floor);
    }

    public static Item Spawn(ItemData itemData, Vector3 pos, BuildingFloor floor = null)
    {
        // A world drop placed this way gets a random yaw between 0 and 360 degrees around the
        // vertical axis, with no pitch or roll.
        var e = ObjectTools.SpawnBaseEntity(itemData, pos, Quaternion.Euler(0f, UnityEngine.Random.Range(0.0f, 360.0f), 0f), floor);
        if (e == null)
            return null;

        var item = e as Item;
        if (item == null)
            return null;

        return Spawn(item, itemData);
    }

    public static Item Spawn(ItemData itemData, Vector3 pos, Quaternion rot, BuildingFloor floor = null)
    {
        var e = ObjectTools.SpawnBaseEntity(itemData, pos, rot, floor);
        if (e == null)
            return null;

        var item = e as Item;
        if (item == null)
            return null;

        // Prepare later sets rotation from m_dropRotation, so the requested rotation is added
        // component-wise to the configured drop rotation rather than replacing it; a drop rotation
        // of (90,0,0) and a 45 degree yaw give (90,45,0).
        item.dropRotation += rot.eulerAngles;

        return Spawn(item, itemData);
    }

    /// <summary>
    /// Shared finish for world drops: a new InventoryItem wraps the data and is added to a new
    /// Inventory owned by the item, and Prepare runs only after isEquiped is false.
    /// </summary>
    static private Item Spawn(Item item, ItemData itemData)
    {
        item.isEquiped = false;

        item.inventoryItem = new InventoryItem(itemData);
        item.inventory = new Inventory(itemData, 1);
        item.inventory.Add(item.inventoryItem, true);

        item.Prepare();
        return item;
    }

    /// <summary>
    /// Returns false only for a null item; otherwise it despawns the item and reports true.
    /// </summary>
    public static bool Despawn(Item item)
    {
        if (item == null)
            return false;

        item.Despawn();

        return true;
    }

    public static Item Throw(ItemData data, ThrowData throwData)
    {
        // Uses the random-yaw overload at the throw start position, then hands the physics setup
        // to StartThrow.
        var item = Spawn(data, throwData.startPosition);

        item.StartThrow(throwData);
        return item;
    }

    public override bool Setup(ValueDictionary parameters)
    {
        base.Setup(parameters);

        Value value;

        // Quantity is either an exact integer or a Vector2i range fed to integer Random.Range;
        // values of any other type leave the quantity unchanged.
        if (parameters.TryGetValue("quantity", out value))
        {
            // explicit value
            if (value.type == Value.TYPE_INTEGER)
            {
                itemData.quantity = (int)value;
            }
            // ranged value
            else if (value.type == Value.TYPE_VECTOR2I)
            {
                itemData.quantity = UnityEngine.Random.Range(value.ToVector2i().x, value.ToVector2i().y);
            }
        }

        // Float values here act as multipliers of the current maximum, not absolute amounts: 0.5
        // on a maxResource of 80 gives 40.
        if (parameters.TryGetValue("max_resource", out value))
        {
            // relative value
            if (value.type == Value.TYPE_FLOAT)
            {
                itemData.maxResource = Mathf.RoundToInt(value.ToFloat() * itemData.maxResource);
            }
            // ranged value
            else if (value.type == Value.TYPE_VECTOR2)
            {
                itemData.maxResource = Mathf.RoundToInt(UnityEngine.Random.Range(value.ToVector2().x, value.ToVector2().y) * itemData.maxResource);
            }
        }

        // Runs after max_resource, so the fraction applies to the already rescaled maximum: max
        // 100, max_resource 0.5 and resource 0.5 give 50 and then 25.
        if (parameters.TryGetValue("resource", out value))
        {
            // relative value
            if (value.type == Value.TYPE_FLOAT)
            {
                itemData.resource = Mathf.RoundToInt(value.ToFloat() * itemData.maxResource);
            }
            // ranged value
            else if (value.type == Value.TYPE_VECTOR2)
            {
                itemData.resource = Mathf.RoundToInt(UnityEngine.Random.Range(value.ToVector2().x, value.ToVector2().y) * itemData.maxResource);
            }
        }

        if (parameters.TryGetValue("energy_resource", out value))
        {
            // relative value
            if (value.type == Value.TYPE_FLOAT)
            {
                // Energy is scaled against maxEnergyResource, which no parameter here changes.
                itemData.energyResource = Mathf.RoundToInt(value.ToFloat() * itemData.maxEnergyResource);
            }
            // ranged value
            else if (value.type == Value.TYPE_VECTOR2)
            {
                itemData.energyResource = Mathf.RoundToInt(UnityEngine.Random.Range(value.ToVector2().x, value.ToVector2().y) * itemData.maxEnergyResource);
            }
        }

        // Reports success whatever base.Setup returned and whether or not any key was present.
        return true;
    }

    public override Value Serialize()
    {
        ValueDictionary value = (ValueDictionary)base.Serialize();

        // Adds the spawn rotation as Euler angles to the dictionary produced by the base entity.
        value["rotation"] = spawnRotation.eulerAngles;

        return value;
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        // Only items that are in flight and marked breakable react; held or resting items ignore
        // collisions here.
        if (!isThrown || !itemData.throwableIsBreakable)
            return;

        // if the collision force is too high, break it
        if (collision.relativeVelocity.magnitude >= itemData.throwableBreakForce)
        {
            AudioManager.PlayEffect(itemData.throwableBreakSound, center);
            Impact.Spawn(center, Vector3.up, itemData.throwableBreakImpact);
            NoiseManager.NoiseEvent(new NoiseData(center, itemData.throwableBreakNoise));
            // Sound, impact effect and noise event all use the item's centre before the entity is
            // despawned.
            ObjectTools.DespawnBaseEntity(this);
        }
    }

    /// <summary>
    /// Hook for subclasses, called last in StartThrow once the physics and ignored colliders are in
    /// place.
    /// </summary>
    public virtual void OnThrowStarted() { }

    protected void StartThrow(ThrowData throwData)
    {
        // enable the physics
        EnablePhysics();

        // Storing valid throw data is what makes isThrown true and enables breaking in
        // OnCollisionEnter.
        this.throwData = throwData;
        GetComponent<Rigidbody>().mass = throwData.mass;
        // Velocity is zeroed first so the launch comes only from the applied force, plus a random
        // torque of 0 to 1 on each axis.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().AddForce(throwData.applyForce);
        GetComponent<Rigidbody>().AddTorque(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));

        if (throwData.ignoreColliders != null)
            for (int i = 0; i < throwData.ignoreColliders.Count; ++i)
            {
                // Each listed collider stops colliding with this item's collider, so the throw
                // does not hit them.
                Physics.IgnoreCollision(throwData.ignoreColliders[i], collider);

            }

        OnThrowStarted();
    }

    /* Overrides */
    public override BuildingFloor ActivateFloor(BuildingFloorArea area, bool v)
    {
        // Items in player's hands DON'T care about their floors
        if (isEquiped)
            return null;

        return base.ActivateFloor(area, v);
    }

    public override void UpdateVisible()
    {
        // Held items follow visibility alone; world items must also have a visible floor, and
        // having no floor counts as visible.
        bool v = visibility;

        if (!isEquiped)
            v &= this.m_pFloor == null || this.m_pFloor.visible;

        for (int i = 0; i < m_pRenderers.Count; i++)
            m_pRenderers[i].enabled = v;
    }

    /// <summary>
    /// Turns the trigger collider into a solid one and hands the body to gravity; null checks cover
    /// held items whose collider and rigidbody Prepare destroyed.
    /// </summary>
    protected void EnablePhysics()
    {
        if (m_pCollider != null)
        {
            m_pCollider.enabled = true;
            m_pCollider.isTrigger = false;
        }
        if (m_pRigidbody != null)
        {
            m_pRigidbody.useGravity = true;
            m_pRigidbody.isKinematic = false;
        }
    }

    protected virtual void Prepare()
    {
        if (isEquiped)
        {
            if (m_pAimTrigger != null)
            {
                Tools.Destroy(m_pAimTrigger);
                m_pAimTrigger = null;
            }

            if (m_pCollider != null)
            {
                Tools.Destroy(m_pCollider);
                m_pCollider = null;
            }

            if (m_highlightObject != null)
            {
                Tools.Destroy(m_highlightObject);
                m_highlightObject = null;
            }

            if (m_pRigidbody != null)
            {
                Tools.Destroy(m_pRigidbody);
                m_pRigidbody = null;
            }
        }
        else
        {
            // World drops start with a trigger collider, so they are detected but not solid until
            // EnablePhysics runs for a throw.
            m_pCollider.enabled = true;
            m_pCollider.isTrigger = true;

            for (int i = 0; i < m_pRenderers.Count; ++i)
                m_pRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            rotation = Quaternion.Euler(m_dropRotation);
        }
    }

    private InventoryItem m_pItem;
    private bool m_pEquiped = false;

    protected ThrowData m_pThrowData;

    protected AimTrigger m_pAimTrigger = null;

    /// <summary>
    /// Public fields, so Unity serializes them and they can be set per prefab; the properties below
    /// wrap them.
    /// </summary>
    public Vector3 m_dropPositionOffset = Vector3.zero;
    public Vector3 m_dropRotation = Vector3.zero;

    /* Interfaces */
    public override int type { get { return Types.ENTITY_ITEM; } }
    public override bool canHighlight { get { return !isEquiped; } }
    public override bool canUse { get { return !isEquiped; } }

    public InventoryItem inventoryItem { get { return m_pItem; } private set { m_pItem = value; } }

    /// <summary>
    /// Falls back to the entity's base data cast to ItemData when no InventoryItem is attached yet.
    /// </summary>
    public ItemData itemData { get { return m_pItem != null ? m_pItem.data : m_pBaseEntityData as ItemData; } }
    public ItemInfo itemInfo { get { return itemData.itemInfo; } }
    /// <summary>
    /// Unlike itemData, this and itemType read m_pItem directly with no fallback.
    /// </summary>
    public int itemId { get { return m_pItem.data.id; } }
    public int itemType { get { return m_pItem.data.subType; } }
    
    public bool isEquiped { get { return m_pEquiped; } set { m_pEquiped = value; } }
    /// <summary>
    /// Thrown state is derived from the stored throw data rather than kept as a separate flag.
    /// </summary>
    public bool isThrown { get { return m_pThrowData.isValid; } }

    public ThrowData throwData { get { return m_pThrowData; } protected set { m_pThrowData = value; } }

    public Vector3 dropPositionOffset { get { return m_dropPositionOffset; } set { m_dropPositionOffset = value; } }
    public Vector3 dropRotation { get { return m_dropRotation; } set { m_dropRotation = value; } }
}
} // namespace fs
