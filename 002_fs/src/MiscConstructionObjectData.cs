/*
 * Adds an empty "misc_construction_object" dictionary to the construction object data when saving
 * and only runs the base chain when loading. It exposes the info cast to
 * MiscConstructionObjectInfo, which is null for any other info type.
 */
using UnityEngine;


namespace fs {
public class MiscConstructionObjectData : ConstructionObjectData {
    public MiscConstructionObjectData(MiscConstructionObjectInfo info) : base(info) {}

    public override Value Serialize() {
        ValueDictionary data = (ValueDictionary)base.Serialize();

        ValueDictionary miscConstructionObjectData = new ValueDictionary();

        data["misc_construction_object"] = miscConstructionObjectData;

        return data;
    }

    public override bool Deserialize(Value value) {
        base.Deserialize(value);

        return true;
    }

    public MiscConstructionObjectInfo miscConstructionObjectInfo {
        get {
            return baseEntityInfo as MiscConstructionObjectInfo;
        }
    }
}
}
