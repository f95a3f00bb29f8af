/*
 * Holds one configured random-loot entry: an item type plus lists of candidate quantities and
 * resource factors, and caps on how many may exist in the world and in the current scene.
 * Randomize picks one candidate from each list, clamps the quantity against the running totals
 * read from PlayerGameData, and builds ItemData. Items stored separately get one ItemData per unit
 * with their own resource rolls; others become a single stack.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
// the element of totally random items
public sealed class ItemRandomElement
{
    /// <summary>
    /// Requires "name" and "item" in the parameters; missing caps default to int.MaxValue, so that
    /// limit never cuts anything.
    /// </summary>
    public ItemRandomElement(int id, Value parameters)
    {
        m_pId = id;
        m_pName = (string)parameters["name"];

        m_pItem = InfoManager.GetItemInfo((int)parameters["item"]);

        m_pMaxQuantityInWorld = parameters.GetValue<int>("max_quantity_in_world", int.MaxValue);
        m_pMaxQuantityInScene = parameters.GetValue<int>("max_quantity_in_scene", int.MaxValue);

        var paramsDict = (ValueDictionary)parameters;
        Value v;

        // Each list holds alternatives, one picked at random, and each entry is either a single
        // value or a range; the defaults give quantity 1 and full resources.
        if (paramsDict.TryGetValue("quantity", out v))
            m_pQuantity = (ValueList)v;
        else
            m_pQuantity = new ValueList() { 1 };

        if (paramsDict.TryGetValue("resource", out v))
            m_pResource = (ValueList)v;
        else
            m_pResource = new ValueList() { 1f };

        if (paramsDict.TryGetValue("max_resource", out v))
            m_pMaxResource = (ValueList)v;
        else
            m_pMaxResource = new ValueList() { 1f };

        if (paramsDict.TryGetValue("energy_resource", out v))
            m_pEnergyResource = (ValueList)v;
        else
            m_pEnergyResource = new ValueList() { 1f };

        // An unknown item is only logged; the element is still constructed with a null item.
        if (m_pItem == null)
            Log.Error("Bad parameters of the random item: '" + name + "' with id: '" + id + "'.");
    }

    // returns NULL if this element is not valid
    public List<ItemData> Randomize()
    {
        if (m_pQuantity.Count < 1)
            return null;

        Value v;

        var globalQuantity = PlayerGameData.instance.world.GetTotalRandomizedItemQuantity(m_pItem);
        var localQuntity = PlayerGameData.instance.world.currentScene.GetTotalRandomizedItemQuantity(m_pItem);

        var results = new List<ItemData>();

        // Entries of any type other than integer or Vector2i leave quantity at 0, which makes the
        // method return null.
        v = m_pQuantity[UnityEngine.Random.Range(0, m_pQuantity.Count)];
        int quantity = 0;
        if (v.type == Value.TYPE_INTEGER)
        {
            quantity = (int)v;
        }
        else if (v.type == Value.TYPE_VECTOR2I)
        {
            // The +1 makes the upper bound inclusive, so (2,4) yields 2, 3 or 4.
            quantity = UnityEngine.Random.Range(v.ToVector2i().x, v.ToVector2i().y + 1);
        }
        // World cap first, then scene cap: with a world max of 10, 8 already placed and 4 rolled,
        // quantity drops to 2; with a scene max of 5 and 4 there it drops to 1.
        if (globalQuantity + quantity > m_pMaxQuantityInWorld)
        {
            quantity = m_pMaxQuantityInWorld - globalQuantity;
        }
        if (quantity <= 0)
        {
            return null;
        }
        if (localQuntity + quantity > m_pMaxQuantityInScene)
        {
            quantity = m_pMaxQuantityInScene - localQuntity;
        }
        if (quantity <= 0)
        {
            return null;
        }

        // Separately stored items get one ItemData per unit, each with independent rolls.
        if (m_pItem.storedSeparately)
        {
            for (int i = 0; i < quantity; ++i)
            {
                var item = ItemTools.CreateItemData(m_pItem);
                float resource = 1.0f;
                float maxResource = 1.0f;
                float energyResource = 1.0f;

                // determine resource
                v = m_pResource[UnityEngine.Random.Range(0, m_pResource.Count)];
                if (v.type == Value.TYPE_FLOAT)
                {
                    resource = (float)v;
                }
                else if (v.type == Value.TYPE_VECTOR2)
                {
                    resource = UnityEngine.Random.Range(v.ToVector2().x, v.ToVector2().y);
                }

                // determine max resource
                v = m_pMaxResource[UnityEngine.Random.Range(0, m_pMaxResource.Count)];
                if (v.type == Value.TYPE_FLOAT)
                {
                    maxResource = (float)v;
                }
                else if (v.type == Value.TYPE_VECTOR2)
                {
                    maxResource = UnityEngine.Random.Range(v.ToVector2().x, v.ToVector2().y);
                }

                // determine energy resource
                v = m_pEnergyResource[UnityEngine.Random.Range(0, m_pEnergyResource.Count)];
                if (v.type == Value.TYPE_FLOAT)
                {
                    energyResource = (float)v;
                }
                else if (v.type == Value.TYPE_VECTOR2)
                {
                    energyResource = UnityEngine.Random.Range(v.ToVector2().x, v.ToVector2().y);
                }

                // Max resource is rescaled first so the resource fraction and clamp use the new
                // maximum: base 100, factor 0.8 gives 80, and a resource factor of 1.2 gives 96,
                // clamped to 80.
                item.maxResource = Mathf.RoundToInt(maxResource * item.maxResource);
                item.resource = Mathf.Clamp(Mathf.RoundToInt(resource * item.maxResource), 0, item.maxResource);
                // Energy is not clamped, so a factor above 1 can exceed maxEnergyResource.
                item.energyResource = Mathf.RoundToInt(energyResource * item.maxEnergyResource);

                results.Add(item);
            }
        }
        else
        {
            // Stackable items come back as a single ItemData carrying the whole quantity.
            var item = ItemTools.CreateItemData(m_pItem);
            item.quantity = quantity;

            results.Add(item);
        }

        if (results.Count < 1)
            return null;

        return results;
    }

    public int id { get { return m_pId; } }
    public string name { get { return m_pName; } }
    public ItemInfo item { get { return m_pItem; } }

    private int m_pId;
    private string m_pName;
    private ItemInfo m_pItem;

    private ValueList m_pQuantity;
    private ValueList m_pResource;
    private ValueList m_pMaxResource;
    private ValueList m_pEnergyResource;
    private int m_pMaxQuantityInWorld = int.MaxValue;
    private int m_pMaxQuantityInScene = int.MaxValue;
}
} // namespace fs
