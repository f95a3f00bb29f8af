/*
 * Base data for gadget items. Serialization is inherited unchanged, and itemType reports the
 * definition's gadgetType instead of the generic subtype, so gadgets are classified by gadget
 * type.
 */
namespace fs
{
    public class GadgetItemData : ItemData
    {
        public GadgetItemData(GadgetItemInfo info) : base(info)
        {

        }

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public GadgetItemInfo gadgetInfo { get { return entityInfo as GadgetItemInfo; } }
        public int gadgetType { get { return gadgetInfo.gadgetType; } }

        public override int itemType { get { return gadgetType; } }
    }
}
