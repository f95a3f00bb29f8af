/*
 * Declares item kinds as thin subclasses whose constructors hand the numeric id and the parameter
 * dictionary straight to their base, so all reading of parameters happens in the base classes.
 * Campfire, radio, portable resting place, portable trap, fuel, supplies and med sit under
 * UsableItemInfo, flashlight under GadgetItemInfo, and misc, bag, pot, container and unique
 * directly under ItemInfo.
 */
namespace fs
{
	public class CampfireItemInfo : UsableItemInfo
	{
		/// <summary>
		/// The constructor adds no checks of its own; any handling of a bad id or missing
		/// parameters is left to the base constructor chain.
		/// </summary>
		public CampfireItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class RadioItemInfo : UsableItemInfo
	{
		public RadioItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class PortableRestingPlaceItemInfo : UsableItemInfo
	{
		public PortableRestingPlaceItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class PortableTrapItemInfo : UsableItemInfo
	{
		public PortableTrapItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class FuelItemInfo : UsableItemInfo
	{
		public FuelItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class SuppliesItemInfo : UsableItemInfo
	{
		public SuppliesItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class MedItemInfo : UsableItemInfo
	{
		public MedItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	/// <summary>
	/// Derives from ItemInfo directly rather than UsableItemInfo, so it gets none of the members
	/// UsableItemInfo adds.
	/// </summary>
	public class MiscItemInfo : ItemInfo
	{
		public MiscItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}
}

namespace fs
{
	/// <summary>
	/// These kinds add no members of their own; the kind is told by the class alone.
	/// </summary>
	public class BagItemInfo : ItemInfo
	{
		public BagItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class PotItemInfo : ItemInfo
	{
		public PotItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class ContainerItemInfo : ItemInfo
	{
		public ContainerItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class UniqueItemInfo : ItemInfo
	{
		public UniqueItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	/// <summary>
	/// The drain time is ItemInfo's energy_consumption_time.
	/// </summary>
	public class FlashlightItemInfo : GadgetItemInfo
	{
		public FlashlightItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}
}
