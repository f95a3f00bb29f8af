/*
 * Tracks a construction site. The info lists the resources the finished object needs, and this
 * data records how much of each item has been delivered so far. BuildIteration pulls whatever the
 * given inventory can supply toward the missing amounts, progress divides the delivered total by
 * the info's resource count, and Build completes at once by clearing the delivered list. Delivered
 * resources are saved keyed by item id and rebuilt from InfoManager item infos on load.
 */
using UnityEngine;

using System.Collections.Generic;

namespace fs {
public class UnderConstructionObjectData : EntityData {
    protected bool m_pActivated;

    /// <summary>
    /// One entry per delivered item, matched to the info's required resources by reference to the
    /// item info.
    /// </summary>
    protected List<ItemResource> m_pConstructionResources = new List<ItemResource>();

    public UnderConstructionObjectData(UnderConstructionObjectInfo info) : base(info) {}

    public override Value Serialize() {
        ValueDictionary data = base.Serialize().ToDictionary();

        ValueDictionary underConstructionData = new ValueDictionary();

        ValueDictionary resourcesData = new ValueDictionary();

        for (int i = 0; i < m_pConstructionResources.Count; ++i) {
            // Entries are keyed by item id string. BuildIteration keeps at most one entry per
            // item, so no key is overwritten.
            resourcesData[m_pConstructionResources[i].item.id.ToString()] = m_pConstructionResources[i].Serialize();
        }
        underConstructionData["resources"] = resourcesData;

        data["under_construction_object"] = underConstructionData;

        return data;
    }

    public override bool Deserialize(Value value) {
        base.Deserialize(value);

        ValueDictionary underConstructionData = value["under_construction_object"].ToDictionary();
        ValueDictionary resourcesData = (ValueDictionary)underConstructionData["resources"];

        // Loading assigns a new list instead of clearing the old one, so a list obtained earlier
        // from usedConstructionResources no longer reflects the loaded data.
        m_pConstructionResources = new List<ItemResource>();

        foreach (string key in resourcesData.Keys) {
            m_pConstructionResources.Add(new ItemResource(InfoManager.GetItemInfo(int.Parse(key)), resourcesData[key]));
        }

        return true;
    }

    public bool Activate(bool v) {
        m_pActivated = v;

        return true;
    }

    public BuildIterationResult Build() {
        // Drops all delivered resources and always reports success and completion, with the
        // constructed message naming the target object.
        m_pConstructionResources.Clear();

        return new BuildIterationResult(true, true, string.Format(Tr.T("player.constructed"), constructionObject.name));
    }

    /// <summary>
    /// Works from a freshly computed list of missing amounts. For each entry it finds a matching
    /// inventory item, fresh or rotten, takes the smaller of the stack size and the missing amount,
    /// and reduces that stack. It then adds the amount to the delivered entry, creating one if
    /// absent. Example: 5 planks needed, 2 delivered and 10 in the inventory leaves 3 missing, so 3
    /// are taken and the delivered count becomes 5. The result reports completion once progress
    /// reaches 1; otherwise its first flag is whether anything was taken, with a matching message.
    /// </summary>
    public BuildIterationResult BuildIteration(int skill, Inventory inv) {
        int reducedItemQuantity = 0;

        List<ItemResource> unmetResources = requiredConstructionResources;

        for (int i = unmetResources.Count - 1; i >= 0; --i) {
            ItemResource requiredItem = unmetResources[i];

            InventoryItem item = inv.Find(requiredItem.item, RottenType.Both);
            if (item == null) {
                continue;
            }

            int itemQuantity = Mathf.Min(item.quantity, requiredItem.quantity);

            if (itemQuantity < 1) {
                continue;
            }

            reducedItemQuantity += itemQuantity;

            item.DecreaseQuantity(itemQuantity);

            // Stays a default value when no delivered entry matches, and the isValid check below
            // then adds a new entry.
            ItemResource usedResource = new ItemResource();

            for (int j = 0; j < m_pConstructionResources.Count; ++j) {
                if (object.ReferenceEquals(m_pConstructionResources[j].item, requiredItem.item)) {
                    usedResource = m_pConstructionResources[j];
                    usedResource.quantity += itemQuantity;
                    m_pConstructionResources[j] = usedResource;
                    break;
                }
            }
                
            if (!usedResource.isValid) {
                usedResource = new ItemResource(requiredItem.item, itemQuantity);
                m_pConstructionResources.Add(usedResource);
            }
        }

        if (progress >= 1f) {
            return new BuildIterationResult(true, true, string.Format(Tr.T("player.constructed"), constructionObject.name));
        }

        return new BuildIterationResult(reducedItemQuantity > 0, false, Tr.T(reducedItemQuantity > 0 ? "player.need_more_resources" : "player.not_enough_resources"));
    }

    public UnderConstructionObjectInfo underConstructionObjectInfo {
        get {
            return baseEntityInfo as UnderConstructionObjectInfo;
        }
    }

    public bool isActivated {
        get {
            return m_pActivated;
        }
    }

    public List<ItemResource> usedConstructionResources {
        get {
            return m_pConstructionResources;
        }
    }

    public List<ItemResource> constructionResources {
        get {
            return underConstructionObjectInfo.constructionResources;
        }
    }

    /// <summary>
    /// For each resource in the info, subtracts the delivered amount from the needed amount. Fully
    /// met items are left out, and items with nothing delivered appear at their full requirement.
    /// For example, 4 stone needed with 4 delivered is omitted, while 3 rope needed with none
    /// delivered gives rope 3.
    /// </summary>
    public List<ItemResource> requiredConstructionResources {
        get {
            List<ItemResource> resources = new List<ItemResource>();

            ItemResource res;
            bool r = false;

            for (int i = 0; i < constructionResources.Count; ++i) {
                r = false;

                for (int j = 0; j < m_pConstructionResources.Count; ++j) {
                    if (object.ReferenceEquals(m_pConstructionResources[j].item, constructionResources[i].item)) {
                        res = new ItemResource(m_pConstructionResources[j].item, constructionResources[i].quantity - m_pConstructionResources[j].quantity);
                        if (res.quantity > 0) {
                            resources.Add(res);
                        }

                        r = true;
                        break;
                    }
                }

                if (!r) {
                    resources.Add(constructionResources[i]);
                }
            }

            return resources;
        }
    }

    /// <summary>
    /// Sums delivered quantities across all items and divides by the info's resourceCount, so 6
    /// delivered of 12 gives 0.5.
    /// </summary>
    public float progress {
        get {
            int q = 0;

            for (int i = 0; i < m_pConstructionResources.Count; ++i) {
                q += m_pConstructionResources[i].quantity;
            }

            return (float)q / (float)underConstructionObjectInfo.resourceCount;
        }
    }

    public float placeDistance {
        get {
            return underConstructionObjectInfo.placeDistance;
        }
    }

    public bool allowedPlacingInBuilding {
        get {
            return underConstructionObjectInfo.allowedPlacingInBuilding;
        }
    }

    public ConstructionObjectInfo constructionObject {
        get {
            return underConstructionObjectInfo.constructionObject;
        }
    }
}
}
