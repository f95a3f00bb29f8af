/*
 * Gives each kind of item its own data class, wrapping an ItemData whose entityInfo is the
 * matching item info type, and exposes that info through an accessor that downcasts entityInfo
 * with `as`. UsableItemData adds read-only effect values and their spoiled counterparts, each read
 * straight from its usableInfo. The campfire, resting place, trap, fuel, radio, supplies and med
 * classes build on it, while the misc, note, unique, bag, pot and container classes derive from
 * ItemData directly and have no effect values. The Serialize and Deserialize overrides only
 * forward to the base, so none of these subclasses adds anything to the saved form. Only the
 * campfire and radio classes change behaviour, by adjusting the data that CreateOnUseData returns.
 */
using UnityEngine;

namespace fs
{
    /// <summary>
    /// Every effect property goes through usableInfo. If entityInfo is not a UsableItemInfo,
    /// usableInfo is null and each getter here throws NullReferenceException. The constructor takes
    /// a UsableItemInfo and hands it to the base.
    /// </summary>
    public class UsableItemData : ItemData
    {
        public UsableItemData(UsableItemInfo info)
        : base(info)
        {}

        /// <summary>
        /// Read from usableInfo on every access; this class keeps no copy, so the value is whatever
        /// the info object carries at that moment.
        /// </summary>
        public float bleeding
        {
            get
            {
                return usableInfo.bleeding;
            }
        }

        public float temperature
        {
            get
            {
                return usableInfo.temperature;
            }
        }

        public float poisoning
        {
            get
            {
                return usableInfo.poisoning;
            }
        }

        public float burns
        {
            get
            {
                return usableInfo.burns;
            }
        }

        public float fractures
        {
            get
            {
                return usableInfo.fractures;
            }
        }

        public float hunger
        {
            get
            {
                return usableInfo.hunger;
            }
        }

        public float dehydration
        {
            get
            {
                return usableInfo.dehydration;
            }
        }

        public float fatigue
        {
            get
            {
                return usableInfo.fatigue;
            }
        }

        public float stamina
        {
            get
            {
                return usableInfo.stamina;
            }
        }

        public float health
        {
            get
            {
                return usableInfo.health;
            }
        }

        /// <summary>
        /// The spoiled group mirrors the plain effect values one for one. Each is its own field on
        /// the info; nothing here derives it from the plain counterpart.
        /// </summary>
        public float spoiledHealth
        {
            get
            {
                return usableInfo.spoiledHealth;
            }
        }

        public float spoiledBleeding
        {
            get
            {
                return usableInfo.spoiledBleeding;
            }
        }

        public float spoiledTemperature
        {
            get
            {
                return usableInfo.spoiledTemperature;
            }
        }

        public float spoiledPoisoning
        {
            get
            {
                return usableInfo.spoiledPoisoning;
            }
        }

        public float spoiledBurns
        {
            get
            {
                return usableInfo.spoiledBurns;
            }
        }

        public float spoiledFractures
        {
            get
            {
                return usableInfo.spoiledFractures;
            }
        }

        public float spoiledHunger
        {
            get
            {
                return usableInfo.spoiledHunger;
            }
        }

        public float spoiledDehydration
        {
            get
            {
                return usableInfo.spoiledDehydration;
            }
        }

        public float spoiledFatigue
        {
            get
            {
                return usableInfo.spoiledFatigue;
            }
        }

        public float spoiledStamina
        {
            get
            {
                return usableInfo.spoiledStamina;
            }
        }


        /// <summary>
        /// `as` yields null rather than throwing when entityInfo is another info type; every effect
        /// getter above depends on this being non-null.
        /// </summary>
        public UsableItemInfo usableInfo
        {
            get
            {
                return entityInfo as UsableItemInfo;
            }
        }
    }

    public class CampfireItemData : UsableItemData
    {
        public CampfireItemData(CampfireItemInfo info)
        : base(info)
        {}

        /// <summary>
        /// Only forwards to the base, so a campfire item saves exactly what its base saves;
        /// Deserialize below mirrors this.
        /// </summary>
        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        /// <summary>
        /// Relies on the base returning a CampfireData: any other type makes the `as` cast null and
        /// the Activate call throw. Callers receive data that has already had Activate(true, null)
        /// applied.
        /// </summary>
        public override BaseEntityData CreateOnUseData()
        {
            CampfireData data = base.CreateOnUseData() as CampfireData;

            data.Activate(true, null);

            return data;
        }

        /// <summary>
        /// Null when entityInfo holds an info of another type; the same holds for every typed info
        /// accessor in this file.
        /// </summary>
        public CampfireItemInfo campfireItemInfo
        {
            get
            {
                return entityInfo as CampfireItemInfo;
            }
        }
    }

    public class PortableRestingPlaceItemData : UsableItemData
    {
        public PortableRestingPlaceItemData(PortableRestingPlaceItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public PortableRestingPlaceItemInfo portableRestingPlaceItemInfo
        {
            get
            {
                return entityInfo as PortableRestingPlaceItemInfo;
            }
        }
    }

    public class PortableTrapItemData : UsableItemData
    {
        public PortableTrapItemData(PortableTrapItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public PortableTrapItemInfo portableTrapItemInfo
        {
            get
            {
                return entityInfo as PortableTrapItemInfo;
            }
        }
    }

    public class FuelItemData : UsableItemData
    {
        public FuelItemData(FuelItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        /// <summary>
        /// The FuelItemInfo for this item.
        /// </summary>
        public FuelItemInfo fuelItemInfo
        {
            get
            {
                return entityInfo as FuelItemInfo;
            }
        }
    }

    public class RadioItemData : UsableItemData
    {
        public RadioItemData(RadioItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        /// <summary>
        /// Same cast rule as the campfire: a non-RadioData result from the base makes data null and
        /// the next line throw. Recharge runs before Activate, so activation happens on data
        /// already charged with this item's energyResource.
        /// </summary>
        public override BaseEntityData CreateOnUseData()
        {
            RadioData data = base.CreateOnUseData() as RadioData;

            data.Recharge(energyResource);
            data.Activate(true, null);

            return data;
        }

        public RadioItemInfo radioItemInfo
        {
            get
            {
                return entityInfo as RadioItemInfo;
            }
        }
    }

    public class SuppliesItemData : UsableItemData
    {
        public SuppliesItemData(SuppliesItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public SuppliesItemInfo suppliesInfo
        {
            get
            {
                return entityInfo as SuppliesItemInfo;
            }
        }
    }

    public class MedItemData : UsableItemData
    {
        public MedItemData(MedItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public MedItemInfo medInfo
        {
            get
            {
                return entityInfo as MedItemInfo;
            }
        }
    }

    /// <summary>
    /// Derives from ItemData rather than UsableItemData, so it has neither usableInfo nor effect
    /// values; the note, unique, bag, pot and container classes below share this.
    /// </summary>
    public class MiscItemData : ItemData
    {
        public MiscItemData(MiscItemInfo info)
        : base(info)
        {}

        /// <summary>
        /// Pure forwarding, like every Serialize and Deserialize override in this file; adding a
        /// field to one of these items means writing and reading it here.
        /// </summary>
        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public MiscItemInfo miscInfo
        {
            get
            {
                return entityInfo as MiscItemInfo;
            }
        }
    }

    public class NoteItemData : ItemData
    {
        public NoteItemData(NoteItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        /// <summary>
        /// The NoteItemInfo for this item.
        /// </summary>
        public NoteItemInfo noteInfo
        {
            get
            {
                return entityInfo as NoteItemInfo;
            }
        }
    }

    public class UniqueItemData : ItemData
    {
        public UniqueItemData(UniqueItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public UniqueItemInfo uniqueInfo
        {
            get
            {
                return entityInfo as UniqueItemInfo;
            }
        }
    }

    public class BagItemData : ItemData
    {
        public BagItemData(BagItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        /// <summary>
        /// Check for null before use, since a mismatched info type gives null instead of an
        /// exception.
        /// </summary>
        public BagItemInfo bagInfo
        {
            get
            {
                return entityInfo as BagItemInfo;
            }
        }
    }

    public class PotItemData : ItemData
    {
        public PotItemData(PotItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public PotItemInfo potInfo
        {
            get
            {
                return entityInfo as PotItemInfo;
            }
        }
    }

    public class ContainerItemData : ItemData
    {
        public ContainerItemData(ContainerItemInfo info)
        : base(info)
        {}

        public override Value Serialize()
        {
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public ContainerItemInfo containerInfo
        {
            get
            {
                return entityInfo as ContainerItemInfo;
            }
        }
    }
}
