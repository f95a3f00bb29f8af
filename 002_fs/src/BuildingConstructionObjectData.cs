/*
 * Saves building-construction state on top of the construction object data: the uid of the
 * building it creates, one uid per floor, and a pair of entry uids per floor. Integer floor ids
 * become string keys in the saved dictionaries and are read back with int.Parse on load. Loading
 * clears both maps before refilling them, so the result holds only what was saved.
 */
using UnityEngine;

using System.Collections.Generic;

namespace fs {
public class BuildingConstructionObjectData : ConstructionObjectData {
    protected string m_pBuildingUid = string.Empty;

    /// <summary>
    /// Floor id to that floor's uid.
    /// </summary>
    protected Dictionary<int, string> m_pFloorUids = new Dictionary<int, string>();
    /// <summary>
    /// Floor id to a pair whose first value is saved as "uid" and second as "out_uid".
    /// </summary>
    protected Dictionary<int, Pair<string, string>> m_pEntriesUids = new Dictionary<int, Pair<string, string>>();

    public BuildingConstructionObjectData(BuildingConstructionObjectInfo info) : base(info) {}

    public override Value Serialize() {
        ValueDictionary data = (ValueDictionary)base.Serialize();

        ValueDictionary buildingConstructionObjectData = new ValueDictionary();

        buildingConstructionObjectData["building_uid"] = m_pBuildingUid;

        ValueDictionary floorUidsD = new ValueDictionary();

        foreach (int floorId in m_pFloorUids.Keys) {
            // Floor ids are written as their decimal strings, so floor 3 is stored under the key
            // "3".
            floorUidsD[floorId.ToString()] = m_pFloorUids[floorId];
        }

        buildingConstructionObjectData["building_floor_uids"] = floorUidsD;

        ValueDictionary entriesUidsD = new ValueDictionary();

        ValueDictionary entryD;

        foreach (int floorId in m_pEntriesUids.Keys) {
            entryD = new ValueDictionary();
            entryD["uid"] = m_pEntriesUids[floorId].first;
            entryD["out_uid"] = m_pEntriesUids[floorId].second;
            entriesUidsD[floorId.ToString()] = entryD;
        }

        buildingConstructionObjectData["entries_floor_uids"] = entriesUidsD;

        data["building_construction_object"] = buildingConstructionObjectData;

        return data;
    }

    public override bool Deserialize(Value value) {
        base.Deserialize(value);

        Value v;
        ValueDictionary floorUidsD;
        ValueDictionary entriesUidsD;
        ValueDictionary entryD;

        // The "building_construction_object" dictionary and its "building_uid" are read
        // unconditionally. The floor and entry maps are optional: when a key is absent, that map
        // is left empty after its Clear.
        ValueDictionary buildingConstructionObjectData = (ValueDictionary)value["building_construction_object"];

        m_pBuildingUid = (string)buildingConstructionObjectData["building_uid"];

        m_pFloorUids.Clear();

        if (buildingConstructionObjectData.TryGetValue("building_floor_uids", out v)) {
            floorUidsD = (ValueDictionary)v;
            foreach (string floorIdStr in floorUidsD.Keys) {
                // int.Parse turns each key back into a floor id and throws on a key that is not an
                // integer.
                m_pFloorUids[int.Parse(floorIdStr)] = (string)floorUidsD[floorIdStr];
            }
        }

        m_pEntriesUids.Clear();

        if (buildingConstructionObjectData.TryGetValue("entries_floor_uids", out v)) {
            entriesUidsD = (ValueDictionary)v;
            foreach (string floorIdStr in entriesUidsD.Keys) {
                entryD = (ValueDictionary)entriesUidsD[floorIdStr];
                // Each saved entry must carry both "uid" and "out_uid" to be rebuilt into a pair.
                m_pEntriesUids[int.Parse(floorIdStr)] = new Pair<string, string>((string)entryD["uid"],
                                                                                 (string)entryD["out_uid"]);
            }
        }

        return true;
    }

    public BuildingConstructionObjectInfo buildingConstructionObjectInfo {
        get {
            return baseEntityInfo as BuildingConstructionObjectInfo;
        }
    }

    public string buildingUid {
        get {
            return m_pBuildingUid;
        }

        set {
            m_pBuildingUid = value;
        }
    }

    /// <summary>
    /// The getters expose the live dictionaries for in-place edits. The setters swap in a different
    /// dictionary object, which later Serialize calls then read.
    /// </summary>
    public Dictionary<int, string> buildingFloorUids {
        get {
            return m_pFloorUids;
        }

        set {
            m_pFloorUids = value;
        }
    }

    public Dictionary<int, Pair<string, string>> entriesUids {
        get {
            return m_pEntriesUids;
        }

        set {
            m_pEntriesUids = value;
        }
    }
}
}
