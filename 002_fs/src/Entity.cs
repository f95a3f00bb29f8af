/*
 * Scene component for every concrete entity. Awake caches its physics components and layer; Spawn
 * registers the entity with SceneManager when it has entity data, and OnDestroy unregisters it.
 * The entity tracks the building floor areas activated for it to pick its current floor, and it
 * combines its own visibility with that floor's visibility to switch renderers on or off. Phantom
 * mode disables collisions, moves it to the ignore-raycast layer and swaps every material.
 * Inventory actions (equipping, random loot, dropping, picking up) go through the inventory held
 * in its EntityData.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace fs {
public abstract class Entity : BaseEntity, IHitable {
    public MaterialType m_materialType = MaterialType.Default;

    /// <summary>
    /// Optional explicit bounds box. When it is unassigned, boundsCollider falls back to the main
    /// collider.
    /// </summary>
    public BoxCollider m_boundsCollider;
    public AimTrigger m_aimTrigger;

    /// <summary>
    /// Template material. PreparePhantomMaterial makes one copy of it, and that copy replaces every
    /// material while phantom mode is on.
    /// </summary>
    public Material m_phantomMaterial;

    /// <summary>
    /// Signal ids passed as the first argument to EmitSignal by the inventory callbacks below.
    /// </summary>
    public const int ON_REMOVE_INVENTORY_ITEMS          = 1;
    public const int ON_UPDATE_INVENTORY_ITEMS          = 2;
    public const int ON_EQUIP_INVENTORY_ITEM            = 3;
    public const int ON_HIT                             = 4;
    public const int ON_INVENTORY_ITEMS_ROTTEN          = 5;


    protected bool m_pPhantom;
    protected Material m_pPhantomMaterial;
    /// <summary>
    /// Each renderer's original material array, captured by PreparePhantom and restored when
    /// phantom mode ends.
    /// </summary>
    protected Dictionary<Renderer, Material[]> m_pPhantomDefaultMaterials;

    protected VisibilityType m_pVisibility = VisibilityType.Visible;

    /// <summary>
    /// Floor areas currently activated through ActivateFloor; the highest-level floor among them
    /// becomes the current floor.
    /// </summary>
    protected HashSet<BuildingFloorArea> m_pActivedFloors = new HashSet<BuildingFloorArea>();

    protected Rigidbody m_pRigidbody;
    protected CharacterController m_pCharacterController;

    protected Collider m_pCollider;
    protected BoxCollider m_pBoundsCollider;

    /// <summary>
    /// Layer to restore when phantom mode ends; it is set in Awake and captured again on each entry
    /// into phantom mode.
    /// </summary>
    protected int m_pCachedLayer = 0;

    protected Entity() : base() {}


    protected override void Awake() {
        base.Awake();

        m_pRigidbody = GetComponent<Rigidbody>();
        m_pCharacterController = GetComponent<CharacterController>();
        m_pCollider = GetComponent<Collider>();
        m_pBoundsCollider = m_boundsCollider;

        m_pCachedLayer = gameObject.layer;

        SetProperty("disable_despawn_event", false);
    }

    public override void Spawn(BaseEntityData data) {
        base.Spawn(data);

        // Registration depends on entityData not being null, the same check OnDestroy uses before
        // unregistering.
        if (entityData != null) {
            SceneManager.RegisterEntity(this);
        }
    }

    protected override void OnDestroy() {
        if (entityData != null) {
            SceneManager.UnregisterEntity(this);
        }

        base.OnDestroy();
    }

    public virtual void OnVolumeTriggerEnter(Collider other) {}

    public virtual void OnVolumeTriggerStay(Collider other) {}

    public virtual void OnVolumeTriggerExit(Collider other) {}

    /// <summary>
    /// Adds or removes an area and returns the resulting floor. Adding an area already in the set
    /// returns that area's floor at once, without re-evaluating. When no areas remain, the floor is
    /// cleared. Otherwise the highest-level floor wins: with areas on levels 0 and 2, level 2 is
    /// chosen, and removing the level 2 area drops back to level 0. On a tie in level, the first
    /// area met in set iteration keeps its place.
    /// </summary>
    public virtual BuildingFloor ActivateFloor(BuildingFloorArea area, bool v) {
        if (v) {
            if (!m_pActivedFloors.Add(area)) {
                return area.floor;
            }
        } else {
            m_pActivedFloors.Remove(area);
        }

        if (m_pActivedFloors.Count < 1) {
            SetFloor(null);
            return m_pFloor;
        }

        BuildingFloor hi = null;

        foreach (BuildingFloorArea fa in m_pActivedFloors) {
            if (hi == null || fa.floor.level > hi.level) {
                hi = fa.floor;
            }
        }

        if (hi != null && hi != m_pFloor) {
            SetFloor(hi);
        }

        return m_pFloor;
    }

    protected virtual void UpdateVisibility() {}

    protected virtual void SetVisibilityImmediately(bool v) {
        m_pVisibility = v ? VisibilityType.Visible : VisibilityType.Invisible;
        UpdateVisible();
    }

    public override void UpdateVisible() {
        // Renderers are enabled only when the entity is visible in its own right and its floor, if
        // any, is visible. Null renderer entries are skipped.
        bool v = visibility && visibilityByFloor;

        for (int i = 0; i < m_pRenderers.Count; ++i) {
            if (m_pRenderers[i] != null) {
                m_pRenderers[i].enabled = v;
            }
        }
    }

    public virtual void OnHit(HitData hit) {}

    public virtual void OnRemoveInventoryItems(List<InventoryItem> items) {
        EmitSignal(ON_REMOVE_INVENTORY_ITEMS, new Value(items));
    }

    public virtual void OnUpdateInventoryItems(List<InventoryItem> items) {
        EmitSignal(ON_UPDATE_INVENTORY_ITEMS, new Value(items));
    }

    public virtual void OnEquipInventorySlot(InventorySlot slot, InventoryItem item) {
        EmitSignal(ON_EQUIP_INVENTORY_ITEM, new Value(slot), new Value(item));
    }

    public virtual void OnItemsGetRotten(List<InventoryItem> items) {
        for (int i = 0; i < items.Count; i++) {
            // Shows one message per item. Items not stored separately get their quantity appended,
            // such as " x3".
            SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.item_spoiled"), name, items[i].name + (!items[i].storedSeparately ? " x" + items[i].quantity : string.Empty)));
        }

        EmitSignal(ON_INVENTORY_ITEMS_ROTTEN, new Value(items));
    }


    public bool EquipSlot(InventorySlot slot, InventoryItem item) {
        return EquipSlot(slot, item, true);
    }

    public virtual bool EquipSlot(InventorySlot slot, InventoryItem item, bool signal) {
        // A null item means unequip and skips the CanEquip check. A non-null item the slot rejects
        // returns false without touching the slot.
        if (item != null && !slot.CanEquip(item)) {
            return false;
        }

        return EquipItem(slot, item, signal);
    }

    protected bool EquipItem(InventorySlot slot, InventoryItem inventoryItem) {
        return EquipItem(slot, inventoryItem, true);
    }

    /// <summary>
    /// Unequips the current item when it is stored separately, when clearing, or when the new item
    /// has a different id, but never when the new item is the very same object. If the item to
    /// equip turns out to be the object already in the slot, the call returns true before any
    /// signal. With signal set, entityData is notified even when unequipping with a null item.
    /// </summary>
    protected virtual bool EquipItem(InventorySlot slot, InventoryItem inventoryItem, bool signal) {
        if (slot == null) {
            return false;
        }

        InventoryItem current = slot.inventoryItem;

        if (current != null && (current.storedSeparately || inventoryItem == null || current.id != inventoryItem.id)) {
            if (!object.ReferenceEquals(current, inventoryItem)) {
                slot.Unequip();
            }
        }

        if (inventoryItem != null) {
            if (!object.ReferenceEquals(inventory, inventoryItem.inventory)) {
                // An item from another inventory is first added to this one, and the object
                // AddImmediately returns is what gets compared and equipped from here on.
                inventoryItem = inventory.AddImmediately(inventoryItem);
            }

            if (current != null && object.ReferenceEquals(current, inventoryItem)) {
                return true;
            }

            if (!slot.Equip(inventoryItem)) {
                return false;
            }
        }

        if (signal) {
            entityData.OnEquipInventorySlot(slot, inventoryItem);
        }

        return true;
    }

    public override void Highlight() {
        if (!m_pPhantom) {
            base.Highlight(Consts.HC_ENTITY);
        }
    }

    public override void Highlight(Color color) {
        if (!m_pPhantom) {
            base.Highlight(color);
        }
    }

    public virtual bool SetCollisions(bool v) {
        if (m_pCollider != null) {  m_pCollider.isTrigger = !v;     }
        if (m_pRigidbody != null) { m_pRigidbody.detectCollisions = v; }

        return true;
    }

    public virtual bool SetColliders(bool v) {
        if (m_pCollider != null) {  m_pCollider.enabled = v;     }

        return true;
    }

    public virtual bool SetTrigger(bool v) {
        if (m_pCollider != null) {  m_pCollider.isTrigger = v;     }

        return true;
    }

    public virtual bool SetPhantom(bool v) {
        if (m_pPhantom == v) {
            return true;
        }

        m_pPhantom = v;

        // Entering phantom mode turns the collider into a trigger and stops the rigidbody from
        // detecting collisions; leaving it reverses both.
        SetCollisions(!m_pPhantom);

        if (m_pPhantom) {
            // The layer is captured again on each entry, so leaving phantom mode restores whatever
            // layer was set just before entry, not only the one recorded in Awake.
            m_pCachedLayer = gameObject.layer;
            gameObject.layer = Consts.L_IGNORE_RAYCAST;
        } else {
            gameObject.layer = m_pCachedLayer;
        }

        if (m_pPhantomDefaultMaterials == null) {
            // Original materials are snapshotted on the first switch only; later switches reuse
            // that snapshot to restore.
            PreparePhantom();
        }

        for (int i = 0; i < m_pRenderers.Count; ++i) {
            Renderer rr = m_pRenderers[i];

            if (m_pPhantom) {
                // Builds a new array with one slot per existing material, each filled with the
                // single phantom copy, and assigns the whole array to the renderer.
                Material[] materials = new Material[rr.materials.Length];
                for (int j = 0; j < rr.materials.Length; ++j) {
                    materials[j] = m_pPhantomMaterial;
                }

                rr.materials = materials;
            }
            else {
                rr.materials = m_pPhantomDefaultMaterials[rr];
            }
        }

        return true;
    }

    protected void PreparePhantom() {
        PreparePhantomMaterial();

        if (m_pPhantomDefaultMaterials == null) {
            m_pPhantomDefaultMaterials = new Dictionary<Renderer, Material[]>(1);
        }
        else {
            m_pPhantomDefaultMaterials.Clear();
        }

        for (int i = 0; i < m_pRenderers.Count; ++i) {
            m_pPhantomDefaultMaterials[m_pRenderers[i]] = m_pRenderers[i].materials;
        }

    }

    protected void PreparePhantomMaterial() {
        if (m_phantomMaterial != null && m_pPhantomMaterial == null) {
            // Copies the template, so changes to this entity's phantom material leave the shared
            // template untouched.
            m_pPhantomMaterial = new Material(m_phantomMaterial);
        }
    }

    public void RandomInventory(int randomSelector, bool clearInventory) {
        RandomInventory(InfoManager.GetItemRandomSchemeSelector(randomSelector), clearInventory);
    }

    /// <summary>
    /// Logs a warning and returns when the entity has no inventory. A null selector falls back to
    /// the info's base selector; if that is null too, nothing changes, not even the clear. The
    /// inventory is cleared before rolling, so with clearInventory false the rolled items are added
    /// to the existing contents. Items are added only when GetRandomItems returns true.
    /// </summary>
    public virtual void RandomInventory(ItemRandomSchemeSelector randomSelector, bool clearInventory) {
        if (inventory == null) {
            Debug.LogWarning(string.Format("Norvatro: Trying to make random inventory on object with no inventory {0}({1}), spawner UID: {2}", entityInfo.id, entityInfo.name, spawnerUid));
            return;
        }

        if (randomSelector == null) {
            randomSelector = entityInfo.baseRandomSelector;
        }

        if (randomSelector == null) {
            return;
        }

        if (clearInventory) {
            inventory.Clear();
        }

        List<ItemData> items;
        if (ItemTools.GetRandomItems(randomSelector, out items)) {
            inventory.AddImmediately(items);
        }
    }

    /// <summary>
    /// Removes the item from its inventory first, and drops nothing if that removal fails. It then
    /// unequips the item from any slot it occupies. Next it spawns a world item with a random yaw
    /// between 0 and 360 degrees and moves it to a drop position computed from this entity's
    /// position and center. Returns whether the spawn produced an item.
    /// </summary>
    public virtual bool DropItem(InventoryItem item) {
        if (item == null) {
            return false;
        }

        if (item.inventory != null && !item.inventory.Remove(item)) {
            return false;
        }

        if (item.slot != null) {
            EquipSlot(item.slot, null);
        }

        Item newItem = Item.Spawn(item.data, Vector3.zero, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
        if (newItem) {
            Vector3 pos = position;
            Vector3 normal = Vector3.up;
            ItemTools.GetDropPosition(position, center, newItem.dropPositionOffset, out pos, out normal);

            newItem.position = pos;
        }

        return newItem != null;
    }

    /// <summary>
    /// Only Item entities that allow pickup are taken. The world item is despawned only when Add
    /// returns an inventory item; otherwise the item stays in the scene and the call returns false.
    /// </summary>
    public virtual bool PickupEntity(Entity entity) {
        if (entity == null || !entity.canPickup) {
            return false;
        }

        Item item = entity as Item;
        if (item != null) {
            InventoryItem addedInvItem = inventory.Add(item.inventoryItem);
            
            if (addedInvItem != null) {
                Item.Despawn(item);
            }

            return addedInvItem != null;
        }

        return false;
    }

    public virtual bool UseItem(InventoryItem item) {
        return entityData.UseItem(item);
    }

    /// <summary>
    /// Returns false when either entity has no floor or the two floors belong to different
    /// buildings. It returns true when this floor's level is at or below the other's. Otherwise the
    /// two intersect only if they share an activated floor area: with this entity on level 2 and
    /// the other on level 1, the result is true only when some area is in both sets.
    /// </summary>
    public bool FloorsIntersects(Entity other) {
        if (other.floor == null || floor == null || (other.floor != null && floor != null) && other.floor.building != floor.building) {
            return false;
        }

        if (floor.level <= other.floor.level) {
            return true;
        }

        HashSet<BuildingFloorArea> oFloorAreas = other.activedFloors;

        foreach (BuildingFloorArea floorArea in m_pActivedFloors) {
            if (oFloorAreas.Contains(floorArea)) {
                return true;
            }
        }

        return false;
    }

    public int     id {
        get {
            return entityInfo.id;
        }
    }

    public virtual EntityData entityData {
        get {
            return baseEntityData as EntityData;
        }
    }

    public virtual EntityInfo entityInfo {
        get {
            return entityData.entityInfo;
        }
    }

    public virtual int carriedWeight {
        get {
            return entityData.carriedWeight;
        }
    }

    public virtual bool isLootable {
        get {
            return entityData.isLootable;
        }
    }

    public virtual bool canLoot {
        get {
            return true;
        }
    }

    public bool canPickup {
        get {
            return entityData.canPickup;
        }
    }

    public bool canHide {
        get {
            return entityData.canHide;
        }
    }

    public virtual bool isDead {
        get {
            return false;
        }
    }

    public virtual bool canHit {
        get {
            return false;
        }
    }
    
    public AimTrigger aimTrigger {
        get {
            return m_aimTrigger;
        }
    }

    public override Vector3 center {
        get {
            return bounds.center + m_centerOffset;
        }
    }

    public BoxCollider boxBoundsCollider {
        get {
            return m_pBoundsCollider;
        }
    }

    public virtual Bounds bounds {
        get {
            if (boundsCollider == null) {
                // With no collider, bounds is default(Bounds), so center then equals
                // m_centerOffset.
                return default(Bounds);
            }

            return boundsCollider.bounds;
        }
    }

    public virtual Collider boundsCollider {
        get {
            return m_pBoundsCollider != null ? m_pBoundsCollider : m_pCollider;
        }
    }

    public bool isPhantom {
        get {
            return m_pPhantom;
        }
    }

    public Material phantomMaterial {
        get {
            return m_pPhantomMaterial;
        }
    }

    public Collider collider {
        get {
            return m_pCollider;
        }
    }

    public MaterialType materialType {
        get {
            return m_materialType;
        }
    }

    public virtual Inventory inventory {
        get {
            return entityData.inventory;
        }

        protected set {
            entityData.inventory = value;
        }
    }

    public virtual bool visibility {
        get {
            // Requires both the base visible flag and a Visible or Appears state; any other state
            // hides the entity.
            return m_pVisible && (m_pVisibility == VisibilityType.Visible || m_pVisibility == VisibilityType.Appears);
        }
    }

    public bool visibilityByFloor {
        get {
            return m_pFloor == null || m_pFloor.visible;
        }
    }

    public HashSet<BuildingFloorArea> activedFloors {
        get {
            return m_pActivedFloors;
        }
    }

    public bool isInBuilding {
        get {
            return m_pFloor != null;
        }
    }
}
}
