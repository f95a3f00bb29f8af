/*
 * A construction object with no behaviour of its own beyond its highlight colour. Its data and
 * info come from the base entity data, and spawning, despawning and serialization go straight to
 * ConstructionObject.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("Polar Works/Construction/Misc Construction Object")]
    public class MiscConstructionObject : ConstructionObject
    {
        public MiscConstructionObjectData miscConstructionObjectData
        {
            get
            {
                // The as cast yields null when the entity data is of another type.
                return baseEntityData as MiscConstructionObjectData;
            }
        }

        public MiscConstructionObjectInfo miscConstructionObjectInfo
        {
            get
            {
                return miscConstructionObjectData.miscConstructionObjectInfo;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
        }

        public override void Despawn()
        {
            base.Despawn();
        }

        public override Value Serialize()
        {
            return base.Serialize();
        }

        /// <summary>
        /// Returns true whatever the base call reports.
        /// </summary>
        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);

            return true;
        }

        /// <summary>
        /// Passes the construction highlight colour to the colour overload of Highlight.
        /// </summary>
        public override void Highlight()
        {
            base.Highlight(Consts.HC_CONSTRUCTION_OBJECT);
        }
    }
}
