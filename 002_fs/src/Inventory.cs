/*
 * Keeps an entity's item stacks: it merges added items into matching stacks, checks carry weight,
 * takes away required resources, and splits, breaks and recharges items. Every item lives in
 * m_pItems, while code that indexes or counts goes through m_pFilteredItems. That view is rebuilt
 * by Filter, through Update, from the exclusion lists after each change. Most mutators end by
 * calling Update and then telling the owning EntityData through OnUpdateInventoryItems or
 * OnRemoveInventoryItems. Batch methods pass doUpdate false for each item and send one notice at
 * the end. Each InventoryItem points back to its inventory, and adding it here first removes it
 * from any other inventory.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    /// <summary>
    /// A List of items that also holds the Inventory owning it. Inventory uses one as its filtered
    /// view, so code holding only the list can still reach the owner.
    /// </summary>
    public class InventoryList : List<InventoryItem>
    {
        private Inventory m_pInventory;

        public InventoryList(Inventory inventory)
        {
            m_pInventory = inventory;
        }

        public int count { get { return Count; } }
        public Inventory inventory { get { return m_pInventory; } }
    }

    public class Inventory : ISerializable
    {
        /// <summary>
        /// The filtered view is created first because Update, called last, rebuilds it; with no
        /// items the view starts empty.
        /// </summary>
        public Inventory(EntityData data)
        {
            m_pFilteredItems = new InventoryList(this);
            m_pEntityData = data;
            m_pItems = new List<InventoryItem>();
            Update();
        }

        /// <summary>
        /// Same as the constructor above, except that capacity only presizes the backing list and
        /// sets no limit on the number of items.
        /// </summary>
        public Inventory(EntityData data, int capacity)
        {
            m_pFilteredItems = new InventoryList(this);
            m_pEntityData = data;
            m_pItems = new List<InventoryItem>(capacity);
            Update();
        }


        /// <summary>
        /// Writes every stored item, including those hidden by the filter, as a list under the
        /// "items" key. Each entry is the item data's own serialized form.
        /// </summary>
        public Value Serialize()
        {
            ValueDictionary serialized = new ValueDictionary();
            ValueList items = new ValueList();

            for (int i = 0; i < m_pItems.Count; i++)
                items.Add(m_pItems[i].data.Serialize());

            serialized["items"] = items;

            return serialized;
        }

        /// <summary>
        /// Replaces the contents: it clears the list, resolves each entry's "object_id" to item
        /// info, builds fresh data and loads the entry into it. Entries for which
        /// ItemTools.CreateItemData returns null are skipped. Only Filter runs afterwards, so the
        /// entity gets no add or remove notices, and the method returns true once the loop
        /// finishes.
        /// </summary>
        public bool Deserialize(Value data)
        {
            m_pItems.Clear();
            InventoryItem inventoryItem;
            ItemData itemData;

            ValueList items = (ValueList)data["items"];

            foreach (ValueDictionary item in items)
            {
                itemData = ItemTools.CreateItemData(InfoManager.GetItemInfo(item["object_id"].ToInt()));

                if (itemData == null)
                    continue;

                itemData.Deserialize(item);
                inventoryItem = ItemTools.CreateInventoryItem(itemData);
                // Loaded items get their inventory link set directly rather than through
                // AddImmediately, so stacks are not merged here.
                inventoryItem.inventory = this;
                m_pItems.Add(inventoryItem);
            }

            Filter();
            return true;
        }

        /// <summary>
        /// Removes the exact object from the list. On success the view is rebuilt and the entity is
        /// told of the removal, and only after that is the item's back link cleared.
        /// </summary>
        public bool Remove(InventoryItem item)
        {
            if (item == null)
                return false;

            bool ret = m_pItems.Remove(item);

            if (ret == true)
            {
                Update();

                if (m_pEntityData != null)
                    m_pEntityData.OnRemoveInventoryItems(new List<InventoryItem>() { item });

                item.inventory = null;
            }

            return ret;
        }

        /// <summary>
        /// Takes requirements all or nothing. The first loop only looks up each requirement with
        /// Find and returns false, changing nothing, when a stack is missing or holds too little
        /// resource, quantity or maxResource. Only after every check passes does the second loop
        /// subtract.
        /// </summary>
        public bool Remove(List<ItemResource> l, bool useWater = false, RottenType rottenType = RottenType.Both)
        {
            Dictionary<InventoryItem, ItemResource> removeItems = new Dictionary<InventoryItem, ItemResource>(l.Count);
            InventoryItem item;
            ItemResource itemResource;

            for (int i = 0; i < l.Count; i++)
            {
                itemResource = l[i];
                item = Find(itemResource.item, rottenType);

                if (item == null || item.resource < itemResource.resource || item.quantity < itemResource.quantity || item.maxResource < itemResource.maxResource)
                    return false;

                // Keys are the found stacks, so if two requirements resolve to the same stack,
                // only the later one stays in the map.
                removeItems[item] = itemResource;
            }

            foreach (InventoryItem k in removeItems.Keys)
            {
                itemResource = removeItems[k];

                if (itemResource.quantity > 0)
                {
                    // When useWater is set, items listed in Id.ITEMS_WATER are taken through
                    // ItemTools.BreakItem instead of a plain quantity decrease.
                    if (useWater && Id.ITEMS_WATER.Contains(k.id))
                    {
                        List<InventoryItem> _result;
                        ItemTools.BreakItem(k, itemResource.quantity, out _result);
                    }
                    else
                        k.DecreaseQuantity(itemResource.quantity);
                }

                if (itemResource.resource > 0)
                    k.DecreaseResource(itemResource.resource);

                if (itemResource.maxResource > 0)
                    k.data.maxResource -= itemResource.maxResource;
            }

            // One removal notice lists every stack touched, including stacks that still have
            // quantity left.
            if (m_pEntityData != null)
                m_pEntityData.OnRemoveInventoryItems(new List<InventoryItem>(removeItems.Keys));

            return true;
        }


        /// <summary>
        /// Returns null for a null item or one over the weight limit. Otherwise it returns what
        /// AddImmediately returns, which may be an existing stack the item merged into rather than
        /// the item passed in.
        /// </summary>
        public InventoryItem Add(InventoryItem item, bool weightCheck = true)
        {
            if (item == null)
                return null;

            if (CanAdd(item, weightCheck) == false)
                return null;

            return AddImmediately(item);
        }

        /// <summary>
        /// Wraps raw data in a new InventoryItem with no inventory, then applies the same weight
        /// check.
        /// </summary>
        public InventoryItem Add(ItemData itemData, bool weightCheck = true)
        {
            return Add(new InventoryItem(itemData, null), weightCheck);
        }

        public InventoryItem AddImmediately(ItemData itemData, bool doUpdate = true)
        {
            return AddImmediately(new InventoryItem(itemData, null), doUpdate);
        }

        /// <summary>
        /// Adds without a weight check. A stack not stored separately merges into the first other
        /// stack with the same id and the same rotten state and, when fresh, the same
        /// spoilPercentage; that stack is returned and the passed object is not listed. Otherwise
        /// the item itself is appended, unless already present, and linked to this inventory. With
        /// doUpdate false the caller must run Update and send the notice itself.
        /// </summary>
        public InventoryItem AddImmediately(InventoryItem item, bool doUpdate = true)
        {
            if (item == null)
                return null;

            ItemData itemData = item.data;

            // A zero quantity is logged with the current scene id, or "Main menu" when there is
            // none, and raised to 1.
            if (itemData.quantity == 0)
            {
                Debug.LogError(string.Format("{0}: ITEM \"{1}\" WITH QUANTITY 0 FOUND!!!",
                    WorldData.instance != null && WorldData.instance.currentScene != null ? WorldData.instance.currentScene.id : "Main menu",
                    itemData.name));
                itemData.quantity = 1;
            }

            // The same rot test as CheckForRotten runs at insert time, so an overdue item gets the
            // rotten flag before the stack search compares rotten states.
            if (itemData.subType == Types.ITEM_USABLE && itemData.canGetRotten && itemData.isRotten == false && itemData.rotStarted && itemData.timeTillGetRotten < WeatherManager.gameTime)
                itemData.isRotten = true;

            InventoryItem sameItem = null;
            bool alreadyInInventory = false;
            int sp;
            int sp2;
            int i;

            if (itemData.storedSeparately == false)
            {
                sp = item.spoilPercentage;

                for (i = 0; i < m_pItems.Count; i++)
                {
                    sameItem = m_pItems[i];

                    // The item may already be in this list. This is noted so it is not appended
                    // twice, and the search goes on for a different stack to merge into.
                    if (sameItem == item)
                    {
                        alreadyInInventory = true;
                        continue;
                    }

                    if (sameItem.id != itemData.id)
                        continue;

                    if (sameItem.isRotten != itemData.isRotten)
                        continue;

                    sp2 = sameItem.spoilPercentage;

                    // Fresh stacks merge only at equal spoil percentage: 40 and 40 merge, but 40
                    // and 55 stay apart. Rotten items merge whatever their percentage.
                    if (itemData.isRotten == false && sp2 != sp)
                        continue;

                    // The item is removed from a different inventory before merging. A rotten item
                    // is removed even from this one, which is how CheckForRotten folds newly
                    // rotten items into an existing rotten stack.
                    if (item.inventory != null && (item.inventory != this || itemData.isRotten == true))
                        item.inventory.Remove(item);

                    // The amount merged is item.quantity, read after any removal above.
                    sameItem.data.AddQuantity(item.quantity);

                    if (doUpdate == true)
                    {
                        Update();

                        if (m_pEntityData != null)
                            m_pEntityData.OnUpdateInventoryItems(new List<InventoryItem>() { sameItem });
                    }

                    return sameItem;
                }
            }

            // An item coming from another inventory is removed there first, which runs that
            // inventory's own update and removal notice.
            if (item.inventory != null && item.inventory != this)
                item.inventory.Remove(item);

            if (alreadyInInventory == false)
                m_pItems.Add(item);

            if (item.inventory == null)
                item.inventory = this;

            if (doUpdate == true)
            {
                Update();

                if (m_pEntityData != null)
                    m_pEntityData.OnUpdateInventoryItems(new List<InventoryItem>() { item });
            }

            return item;
        }

        /// <summary>
        /// Checks whether quantity units of the item fit, counting baseWeight times quantity. For
        /// example, 40 carried plus a baseWeight of 3 times 4 gives 52, which is refused at a
        /// carriedWeight of 50. A carriedWeight or item weight of -1 skips the check, and a
        /// negative quantity is always refused. With weightCheck set, the entity data must be
        /// non-null.
        /// </summary>
        public bool CanAdd(InventoryItem item, int quantity, bool weightCheck = true)
        {
            if (quantity < 0)
                return false;

            if (weightCheck == true && m_pEntityData.carriedWeight != -1 && item.weight != -1 && weight + item.data.baseWeight * quantity > m_pEntityData.carriedWeight)
                return false;

            return true;
        }

        /// <summary>
        /// Same test using the item's whole weight: 40 carried plus 15 is refused at a limit of 50
        /// and accepted at 55.
        /// </summary>
        public bool CanAdd(InventoryItem item, bool weightCheck = true)
        {
            if (weightCheck == true && m_pEntityData.carriedWeight != -1 && item.weight != -1 && weight + item.weight > m_pEntityData.carriedWeight)
                return false;

            return true;
        }

        /// <summary>
        /// Each item is tested on its own against the current weight, not against a running total,
        /// and nothing is added if any test fails.
        /// </summary>
        public bool Add(List<InventoryItem> items, bool weightCheck = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (CanAdd(items[i], weightCheck) == false)
                    return false;
            }

            AddImmediately(items);
            return true;
        }

        /// <summary>
        /// Each entry goes through AddImmediately with updates off, and the resulting stacks are
        /// collected without duplicates, since several entries may merge into one stack. Then the
        /// view is rebuilt and one notice is sent. An empty list returns true at once with no
        /// notice.
        /// </summary>
        public bool AddImmediately(List<ItemData> items)
        {
            if (items.Count == 0)
                return true;

            List<InventoryItem> inventoryItems = new List<InventoryItem>();
            InventoryItem item;

            for (int i = 0; i < items.Count; i++)
            {
                item = AddImmediately(items[i], false);

                if (inventoryItems.Contains(item) == false)
                    inventoryItems.Add(item);
            }

            Update();

            if (m_pEntityData != null)
                m_pEntityData.OnUpdateInventoryItems(inventoryItems);

            return true;
        }

        /// <summary>
        /// Same batch add as above for existing items; CheckForRotten, Break and TakeAllFrom go
        /// through these batch paths or the same pattern.
        /// </summary>
        public bool AddImmediately(List<InventoryItem> items)
        {
            if (items.Count == 0)
                return true;

            List<InventoryItem> inventoryItems = new List<InventoryItem>();
            InventoryItem item;

            for (int i = 0; i < items.Count; i++)
            {
                item = AddImmediately(items[i], false);

                if (inventoryItems.Contains(item) == false)
                    inventoryItems.Add(item);
            }

            Update();

            if (m_pEntityData != null)
                m_pEntityData.OnUpdateInventoryItems(inventoryItems);

            return true;
        }

        /// <summary>
        /// Builds a display string of icon tags and have/need counts joined by ", ". The have count
        /// comes from the first matching stack only, and a shortfall is wrapped in red color
        /// markup: holding 1 of 3 gives "[FF0000]1/3[-]", while 4 of 3 gives "4/3".
        /// </summary>
        public string GetRequaredResourcesText(List<ItemResource> requared, RottenType rottenType = RottenType.Both)
        {
            string ret = string.Empty;
            InventoryItem item;
            ItemInfo itemInfo;
            int q;
            int mq;

            for (int i = 0; i < requared.Count; i++)
            {
                if (i > 0) ret += ", ";

                itemInfo = requared[i].item;
                item = Find(requared[i].item, rottenType);

                ret += "<fs_tex_tag>" + itemInfo.icon + "</fs_tex_tag> - ";
                q = requared[i].quantity;
                mq = item != null ? item.quantity : 0;

                if (mq < q)
                    ret += string.Format("[FF0000]{0}/{1}[-]", mq, q);
                else
                    ret += string.Format("{0}/{1}", mq, q);
            }

            return ret;
        }

        /// <summary>
        /// Resolves the id through InfoManager and searches by that info.
        /// </summary>
        public InventoryItem Find(int id, RottenType rottenType = RottenType.Both)
        {
            return Find(InfoManager.GetItemInfo(id), rottenType);
        }

        /// <summary>
        /// Returns the first stack whose info equals itemInfo. The rotten filter applies only to
        /// usable items that can rot; any other match is returned whatever rottenType says, and
        /// RottenType.Both never skips.
        /// </summary>
        public InventoryItem Find(ItemInfo itemInfo, RottenType rottenType = RottenType.Both)
        {
            for (int i = 0; i < m_pItems.Count; i++)
            {
                if (m_pItems[i].info == itemInfo)
                {
                    if (itemInfo.subType == Types.ITEM_USABLE && m_pItems[i].canGetRotten && rottenType != RottenType.Both)
                    {
                        if ((m_pItems[i].data.isRotten && rottenType == RottenType.OnlyGood) || (!m_pItems[i].data.isRotten && rottenType == RottenType.OnlyRotten))
                            continue;
                    }

                    return m_pItems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every matching stack under the same rotten rules as Find and returns their
        /// summed quantity. For example, stacks of 2 and 5 give 7, with both in l.
        /// </summary>
        public int FindAll(ItemInfo itemInfo, out List<InventoryItem> l, RottenType rottenType = RottenType.Both)
        {
            l = new List<InventoryItem>();
            int ret = 0;

            for (int i = 0; i < m_pItems.Count; i++)
            {
                if (m_pItems[i].info == itemInfo)
                {
                    if (itemInfo.subType == Types.ITEM_USABLE && m_pItems[i].canGetRotten && rottenType != RottenType.Both)
                    {
                        if ((m_pItems[i].data.isRotten && rottenType == RottenType.OnlyGood) || (!m_pItems[i].data.isRotten && rottenType == RottenType.OnlyRotten))
                            continue;
                    }

                    ret += m_pItems[i].quantity;
                    l.Add(m_pItems[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Tries the infos in list order and returns the first hit, so earlier entries take
        /// priority.
        /// </summary>
        public InventoryItem Find(List<ItemInfo> items, RottenType rottenType = RottenType.Both)
        {
            InventoryItem ret;

            for (int i = 0; i < items.Count; i++)
            {
                ret = Find(items[i], rottenType);
                if (ret != null) return ret;
            }

            return null;
        }

        /// <summary>
        /// Matches the uid on the item data across all stored items, ignoring the filter.
        /// </summary>
        public InventoryItem Find(string uid)
        {
            for (int i = 0; i < m_pItems.Count; i++)
                if (m_pItems[i].data.uid == uid)
                    return m_pItems[i];

            return null;
        }

        public InventoryItem FindByToolClass(int toolClass)
        {
            for (int i = 0; i < m_pItems.Count; i++)
                if (m_pItems[i].toolClass == toolClass)
                    return m_pItems[i];

            return null;
        }

        /// <summary>
        /// Rebuilds the view in place from all stored items. An item is kept only if its type is
        /// not in the excluded types and its id is in neither excluded id list. The same
        /// InventoryList object is reused, so anyone holding the view sees the new contents.
        /// </summary>
        public InventoryList Filter()
        {
            m_pFilteredItems.Clear();

            for (int i = 0; i < m_pItems.Count; i++)
            {
                if (m_pExcludedFilterTypes.IsEmpty() == true || !m_pExcludedFilterTypes.Contains(m_pItems[i].type))
                {
                    if (m_pExcludedFilterIds.IsEmpty() == true || !m_pExcludedFilterIds.Contains(m_pItems[i].id))
                    {
                        if (m_pAdditionalExcludedFilterIds.IsEmpty() == true || !m_pAdditionalExcludedFilterIds.Contains(m_pItems[i].id))
                            m_pFilteredItems.Add(m_pItems[i]);
                    }
                }
            }

            return m_pFilteredItems;
        }

        /// <summary>
        /// Only refilters; the callers send notices separately.
        /// </summary>
        public void Update()
        {
            Filter();
        }

        /// <summary>
        /// Moves items from the front of the source's filtered view until it is empty, or until the
        /// next item would exceed the weight limit, in which case a warning is shown and the loop
        /// stops. Each step subtracts the whole stack, so its quantity reaches zero, UpdateItem
        /// removes it from the source, and the loop moves on. Items hidden by the source's filter
        /// are not moved. Returns true when at least one stack moved.
        /// </summary>
        public bool TakeAllFrom(Inventory sourceInventory)
        {
            if (sourceInventory == null || sourceInventory.items.Count == 0)
                return false;

            int count = 0;
            List<InventoryItem> inventoryItems = new List<InventoryItem>();

            while (sourceInventory.items.Count > 0)
            {
                InventoryItem item = sourceInventory.items[0];

                if (CanAdd(item, true) == false)
                {
                    SceneUIManager.ShowMessage(Tr.T("player.cant_take_more"), LogType.Warning);
                    break;
                };

                // AddImmediately runs with updates off; one Update and one notice follow the loop.
                inventoryItems.Add(AddImmediately(Subtract(item, item.quantity), false));
                count++;
            }

            if (count > 0)
            {
                Update();

                if (m_pEntityData != null)
                    m_pEntityData.OnUpdateInventoryItems(inventoryItems);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps in a new empty list and returns the old one with every back link cleared. Returns
        /// null, with no notice, when already empty.
        /// </summary>
        public List<InventoryItem> Clear()
        {
            if (m_pItems.Count == 0)
                return null;

            List<InventoryItem> removed = m_pItems;
            m_pItems = new List<InventoryItem>();

            for (int i = 0; i < removed.Count; i++)
                removed[i].inventory = null;

            Update();

            if (m_pEntityData != null)
                m_pEntityData.OnRemoveInventoryItems(removed);

            return removed;
        }

        /// <summary>
        /// Sums the weights of all stored items, filtered or not.
        /// </summary>
        public int Weight()
        {
            int ret = 0;

            for (int i = 0; i < m_pItems.Count; i++)
                ret += m_pItems[i].weight;

            return ret;
        }

        /// <summary>
        /// Recharges from the source's own inventory, so the source must be in one. It uses the
        /// first energy item listed for the source that is held, skipping rotten ones. It fails
        /// with a translated message when the source is not rechargeable, lists no energy items, or
        /// holds none of them.
        /// </summary>
        public static RechargeResult Recharge(InventoryItem source, int quantity)
        {
            List<ItemInfo> energyItems = source.energyItems;

            if (source.isRechargeable == false)
                return new RechargeResult(false, Tr.T("inventory.not_rechargeable"));

            if (energyItems == null || energyItems.IsEmpty() == true)
                return new RechargeResult(false, string.Format(Tr.T("inventory.no_recharge_resource"), ItemTools.ItemListToString(energyItems)));

            InventoryItem energy = source.inventory.Find(energyItems, RottenType.OnlyGood);

            if (energy == null)
                return new RechargeResult(false, string.Format(Tr.T("inventory.no_recharge_resource"), ItemTools.ItemListToString(energyItems)));

            return Recharge(source, energy, quantity);
        }

        /// <summary>
        /// Energy gained is the energy item's energyResource times quantity, so 50 times 3 gives
        /// 150. A separately stored energy item loses one unit whatever quantity is. A stacked one
        /// must hold the full quantity, or the call fails before recharging. The message reports 1
        /// or quantity to match.
        /// </summary>
        public static RechargeResult Recharge(InventoryItem source, InventoryItem energy, int quantity)
        {
            if (source.isRechargeable == false)
                return new RechargeResult(false, Tr.T("inventory.not_rechargeable"));

            List<ItemInfo> energyItems = source.energyItems;

            if (energyItems == null || !energyItems.Exists(i => i.id == energy.id))
                return new RechargeResult(false, string.Format(Tr.T("inventory.no_recharge_resource"), ItemTools.ItemListToString(energyItems)));

            float resource = energy.data.energyResource * quantity;

            if (energy.storedSeparately)
                energy.DecreaseQuantity(1);
            else
            {
                if (!energy.DecreaseQuantity(quantity))
                    return new RechargeResult(false, string.Format(Tr.T("inventory.no_recharge_resource"), ItemTools.ItemListToString(energyItems)));
            }

            source.data.Recharge(resource);
            UpdateItem(source);

            return new RechargeResult(true, string.Format(Tr.T("inventory.recharged"), source.name, energy.name, energy.storedSeparately ? 1 : quantity));
        }

        /// <summary>
        /// Breaks the source into its break resources and adds them to the given inventory without
        /// a weight check. It fails, after refreshing the source, when the source is in no
        /// inventory or, for a stacked item, when quantity is not between 1 and the amount held.
        /// </summary>
        public static bool Break(Inventory inventory, InventoryItem source, int quantity, out List<InventoryItem> result)
        {
            result = new List<InventoryItem>();

            if (source.inventory == null || (source.storedSeparately == false && (quantity <= 0 || source.data.quantity < quantity)))
            {
                UpdateItem(source);
                return false;
            }

            ItemResource itemResource;
            List<ItemResource> resources = new List<ItemResource>(source.data.GetBreakResources(quantity));

            // A separately stored item is removed whole, and its yields scale with its remaining
            // resource. With resource 30 of maxResource 100, a yield quantity of 5 becomes
            // ceil(1.5) = 2; yields that scale to 0 or less are dropped.
            if (source.storedSeparately == true)
            {
                if (!source.inventory.Remove(source))
                    return false;

                // Walks backwards so RemoveAt does not shift entries still to be visited.
                for (int i = resources.Count - 1; i >= 0; i--)
                {
                    itemResource = resources[i];

                    if (itemResource.item.storedSeparately == true)
                    {
                        itemResource.resource = Mathf.CeilToInt((float)itemResource.maxResource * source.resource / source.maxResource);
                        if (itemResource.resource <= 0)
                        {
                            resources.RemoveAt(i);
                            continue;
                        }
                    }
                    else
                    {
                        itemResource.quantity = Mathf.CeilToInt((float)itemResource.quantity * source.resource / source.maxResource);
                        if (itemResource.quantity <= 0)
                        {
                            resources.RemoveAt(i);
                            continue;
                        }
                    }

                    // The edited copy is written back into the list by index.
                    resources[i] = itemResource;
                }

                // Stored energy comes back as the listed energy item with the smallest
                // energyResource, truncated: 250 stored over items worth 100 and 40 picks the 40
                // one and yields 6.
                if (source.energyResource > 0)
                {
                    List<ItemInfo> energyItems = source.energyItems;
                    ItemInfo energyItem = null;

                    for (int i = 0; i < energyItems.Count; i++)
                    {
                        if (energyItem == null || energyItems[i].energyResource < energyItem.energyResource)
                            energyItem = energyItems[i];
                    }

                    if (energyItem != null)
                    {
                        itemResource = new ItemResource(energyItem, (int)(source.energyResource / energyItem.energyResource));

                        if (itemResource.quantity > 0)
                        {
                            bool added = false;

                            // A stacked energy yield is added to an existing entry with the same
                            // id instead of forming a second entry.
                            if (itemResource.item.storedSeparately == false)
                            {
                                for (int i = 0; i < resources.Count; i++)
                                {
                                    if (resources[i].item.id == itemResource.item.id)
                                    {
                                        itemResource.quantity += resources[i].quantity;
                                        resources[i] = itemResource;
                                        added = true;
                                        break;
                                    }
                                }
                            }

                            if (!added)
                                resources.Add(itemResource);
                        }
                    }
                }
            }
            else if (Subtract(source, quantity) == null)
                return false;

            // The method returns true even when no resources remain to be added.
            if (resources.IsEmpty() == false)
            {
                result = ItemTools.CreateInventoryItems(resources);
                inventory.AddImmediately(result);
            }

            return true;
        }

        /// <summary>
        /// Splits off quantity units as a new item copied from the source and lowers the source:
        /// taking 4 from 10 returns an item of 4 and leaves 6. Returns null for zero, negative or
        /// more than is held. A separately stored copy does not get its quantity overwritten.
        /// Refreshing the source removes it from its inventory once it reaches 0.
        /// </summary>
        public static InventoryItem Subtract(InventoryItem source, int quantity)
        {
            if (quantity <= 0 || source.data.quantity < quantity)
            {
                UpdateItem(source);
                return null;
            }

            InventoryItem ret = ItemTools.CreateInventoryItem(source);

            if (ret.storedSeparately == false)
                ret.data.quantity = quantity;

            source.data.DecreaseQuantity(quantity);
            UpdateItem(source);
            return ret;
        }

        /// <summary>
        /// Removes the item from its inventory when its quantity is 0 or less; otherwise it sends
        /// an update notice for that item alone. An item with no inventory is ignored.
        /// </summary>
        public static void UpdateItem(InventoryItem item)
        {
            Inventory inventory = item.inventory;

            if (inventory == null)
                return;

            if (item.quantity <= 0)
            {
                inventory.Remove(item);
            }
            else
            {
                inventory.m_pEntityData.OnUpdateInventoryItems(new List<InventoryItem>() { item });
            }
        }

        /// <summary>
        /// The index refers to the filtered view, not the full list, so a hidden item cannot be
        /// removed this way.
        /// </summary>
        public bool Remove(int index)
        {
            return Remove(Get(index));
        }

        public InventoryItem Get(int index)
        {
            // Out-of-range indexes return null instead of throwing.
            return index >= 0 && index < m_pFilteredItems.count ? m_pFilteredItems[index] : null;
        }

        public int GetWeight()
        {
            int w = 0;

            for (int i = 0; i < m_pItems.Count; i++)
                w += m_pItems[i].weight;

            return w;
        }

        /// <summary>
        /// Money is the quantity of the first stack found with the Id.MONEY id, or 0 when none is
        /// held.
        /// </summary>
        public int GetMoney()
        {
            InventoryItem item = Find(Id.MONEY);

            if (item != null)
                return item.quantity;

            return 0;
        }

        public void SetMoney(int m) { }

        /// <summary>
        /// A null list resets to empty. A non-null list is kept by reference, so later changes to
        /// it take effect at the next Filter.
        /// </summary>
        public void SetAdditionalExcludedFilter(List<int> ids)
        {
            if (ids == null)
                m_pAdditionalExcludedFilterIds = new List<int>();
            else
                m_pAdditionalExcludedFilterIds = ids;

            Update();
        }

        /// <summary>
        /// Both lists follow the same rule: null resets to empty, and anything else is kept by
        /// reference. The view is rebuilt at once.
        /// </summary>
        public void SetExcludedFilter(List<int> types = null, List<int> ids = null)
        {
            if (types == null)
                m_pExcludedFilterTypes = new List<int>();
            else
                m_pExcludedFilterTypes = types;

            if (ids == null)
                m_pExcludedFilterIds = new List<int>();
            else
                m_pExcludedFilterIds = ids;

            Update();
        }

        /// <summary>
        /// Marks as rotten each usable, rot-capable item whose rot has started and whose
        /// timeTillGetRotten is earlier than the current game time, unequipping it if it is
        /// equipped. The marked items are then re-added, which merges each into an existing rotten
        /// stack of the same id if one exists. The entity is then told which items rotted. Returns
        /// whether any item rotted.
        /// </summary>
        public bool CheckForRotten()
        {
            InventoryItem item;
            ItemData itemData;
            List<InventoryItem> rotten = new List<InventoryItem>();
            float gt = WeatherManager.gameTime;

            for (int i = 0; i < m_pItems.Count; i++)
            {
                item = m_pItems[i];
                itemData = item.data;

                if (itemData.subType == Types.ITEM_USABLE && itemData.canGetRotten && !itemData.isRotten && itemData.rotStarted && itemData.timeTillGetRotten < gt)
                {
                    itemData.isRotten = true;
                    rotten.Add(item);

                    if (item.isEquiped)
                        item.slot.Unequip();
                }
            }

            if (rotten.Count > 0)
            {
                AddImmediately(rotten);
                m_pEntityData.OnItemsGetRotten(rotten);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counting and indexing go through the filtered view, while weight and money look at all
        /// stored items.
        /// </summary>
        public InventoryList items { get { return m_pFilteredItems; } }
        public int count { get { return m_pFilteredItems.count; } }
        public InventoryItem this[int index] { get { return Get(index); } }
        public bool isEmpty { get { return m_pFilteredItems.IsEmpty(); } }
        public EntityData entityData { get { return m_pEntityData; } }
        public int weight { get { return GetWeight(); } }
        public int money { get { return GetMoney(); } }
        /// <summary>
        /// A carriedWeight of -1 means no limit, so the inventory is then never overloaded.
        /// </summary>
        public bool isOverload { get { return m_pEntityData.carriedWeight != -1 && weight > m_pEntityData.carriedWeight; } }
        public bool isValid { get { return m_pEntityData != null; } }

        private EntityData m_pEntityData;
        /// <summary>
        /// Every stored stack, including stacks hidden by the filter.
        /// </summary>
        private List<InventoryItem> m_pItems;
        /// <summary>
        /// The view returned by items, rebuilt in place by Filter.
        /// </summary>
        private InventoryList m_pFilteredItems;
        private List<int> m_pExcludedFilterTypes = new List<int>(4);
        private List<int> m_pExcludedFilterIds = new List<int>();
        private List<int> m_pAdditionalExcludedFilterIds = new List<int>();
    }
}
