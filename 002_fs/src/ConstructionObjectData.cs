/*
 * Base for placed construction objects. It adds an empty "construction_object" dictionary to the
 * entity data when saving and only runs the base chain when loading. It forwards placement rules,
 * such as whether the object may be placed inside a building and its construction type, to its
 * ConstructionObjectInfo.
 */
using UnityEngine;


namespace fs {
public class ConstructionObjectData : EntityData {
    public ConstructionObjectData(ConstructionObjectInfo info) : base(info) {}

    public override Value Serialize() {
        ValueDictionary data = (ValueDictionary)base.Serialize();

        ValueDictionary contructionObjectData = new ValueDictionary();

        data["construction_object"] = contructionObjectData;

        return data;
    }

    public override bool Deserialize(Value value) {
        base.Deserialize(value);

        return true;
    }

    public ConstructionObjectInfo constructionObjectInfo {
        get {
            // Uses as, so an info of another type yields null here.
            return baseEntityInfo as ConstructionObjectInfo;
        }
    }

    public bool allowedPlacingInBuilding {
        get {
            return constructionObjectInfo.allowedPlacingInBuilding;
        }
    }

    public int constructionType {
        get {
            return constructionObjectInfo.constructionType;
        }
    }
}
}
