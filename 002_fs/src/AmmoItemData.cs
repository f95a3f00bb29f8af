/*
 * Item data for ammunition. It keeps all base item state and serialization unchanged, and ammoInfo
 * exposes its definition as AmmoItemInfo.
 */
namespace fs
{
    public class AmmoItemData : ItemData
    {
        public AmmoItemData(AmmoItemInfo info) : base(info)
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

        public AmmoItemInfo ammoInfo { get { return entityInfo as AmmoItemInfo; } }
    }
}
