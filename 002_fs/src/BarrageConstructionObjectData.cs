/*
 * Adds an empty "barrage_construction_object" dictionary on top of the construction object's saved
 * data. Loading only runs the base chain. The typed info property casts the shared info with as,
 * so it gives null for any other info type.
 */
using UnityEngine;


namespace fs {
public class BarrageConstructionObjectData : ConstructionObjectData {
    public BarrageConstructionObjectData(BarrageConstructionObjectInfo info) : base(info) {}

    public override Value Serialize() {
        ValueDictionary data = (ValueDictionary)base.Serialize();

        ValueDictionary barrageConstructionObjectData = new ValueDictionary();

        data["barrage_construction_object"] = barrageConstructionObjectData;

        return data;
    }

    public override bool Deserialize(Value value) {
        base.Deserialize(value);

        return true;
    }

    public BarrageConstructionObjectInfo barrageConstructionObjectInfo {
        get {
            return baseEntityInfo as BarrageConstructionObjectInfo;
        }
    }
}
}
