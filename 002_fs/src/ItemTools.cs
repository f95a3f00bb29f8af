/*
 * Static helpers that turn item definitions and resource entries into item data and inventory
 * items. They also run item actions such as crafting, repair, breaking, recharging, upgrading and
 * random loot rolls. Most actions delegate to Inventory, ItemData or InfoManager, adding checks,
 * random rolls and player messages through SceneUIManager. Drop placement uses Unity physics
 * raycasts against Consts.LM_DROP_ITEM, and upgrade text reads the next level from the item's
 * upgrade data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace fs
{
	public static class ItemTools
	{
		static Dictionary<string, int> quantityUpgrade = new Dictionary<string, int>(3)
		{
			{ "quantity2", 2 },
			{ "quantity3", 5 },
			{ "quantity4", 10 },
			{ "quantity5", 25 },
			{ "quantity6", 50 },
		};

		static Dictionary<string, int> rechargedUpgrade = new Dictionary<string, int>(3)
		{
			{ "recharged2", 2 },
			{ "recharged3", 5 },
			{ "recharged4", 10 },
			{ "recharged5", 25 },
			{ "recharged6", 50 },
		};

		public static InventoryItem CreateInventoryItem (ItemData source)
		{
			return new InventoryItem (source.Clone ());
		}

		public static InventoryItem CreateInventoryItem (InventoryItem source)
		{
			return CreateInventoryItem (source.data);
		}

		public static ItemData CreateItemData (ItemInfo item)
		{
			return ObjectTools.CreateBaseEntityData (item) as ItemData;
		}

		public static ItemData CreateItemData (ItemResource resource)
		{
			var result = CreateItemData (resource.item);

			if (result != null) {
				result.quantity = resource.quantity;

				// A zero resource or max resource keeps the value that CreateItemData(ItemInfo)
				// produced.
				if (resource.resource != 0) {
					result.resource = resource.resource;
				}

				if (resource.maxResource != 0) {
					result.maxResource = resource.maxResource;
				}
			}

			return result;
		}

		public static List<ItemData> CreateItemData (ItemResource[] resources)
		{
			return CreateItemData (new List<ItemResource> (resources));
		}

		public static List<ItemData> CreateItemData (List<ItemResource> resources)
		{
			var result = new List<ItemData> ();

			if (resources == null) {
				return result;
			}

			for (var i = 0; i < resources.Count; i++) {
				var item = CreateItemData (resources [i]);

				if (item != null) {
					result.Add (item);
				}
			}

			// A null input gives an empty list, but input that yields no items gives null, so
			// callers must handle both.
			if (result.Count < 1) {
				return null;
			}

			return result;
		}

		public static List<InventoryItem> CreateInventoryItems (List<ItemData> items)
		{
			var result = new List<InventoryItem> ();

			if (items == null) {
				return result;
			}

			for (int i = 0; i < items.Count; i++) {
				result.Add (CreateInventoryItem (items [i]));
			}

			// Same rule as above: null input gives an empty list, and no items gives null.
			if (result.Count < 1) {
				return null;
			}

			return result;
		}

		public static List<InventoryItem> CreateInventoryItems (List<ItemResource> resources)
		{
			// When CreateItemData returns null, CreateInventoryItems turns it into an empty list.
			return CreateInventoryItems (CreateItemData (resources));
		}

		public static AttackType GetWeaponAttackType (int weaponType)
		{
			var attackType = AttackType.Melee;

			switch (weaponType) {
			case Types.WEAPON_MELEE:
				attackType = AttackType.MeleeWeapon;
				break;
			case Types.WEAPON_THROW:
				attackType = AttackType.RangedNotInterruptible;
				break;
			case Types.WEAPON_NO_WEAPON:
				attackType = AttackType.Melee;
				break;
			default:
				// Any weapon type not listed above is treated as ranged and interruptible.
				attackType = AttackType.RangedInterruptible;
				break;
			}

			return attackType;
		}

		public static bool GetDropPosition (Vector3 defaultPos, Vector3 startPos, Vector3 posOffset,
		                                    out Vector3 position, out Vector3 normal)
		{
			// These defaults are what the caller gets when every try fails.
			position = defaultPos;
			normal = Vector3.up;

			const int MAX_RAYCASTS = 3;
			var pos = defaultPos;

			// Tries up to three random points within 1.25 units around startPos. On success, the
			// result is the ground hit point plus posOffset, together with the surface normal.
			for (var i = 0; i < MAX_RAYCASTS; i++) {
				RaycastHit hit;
				var rnd = UnityEngine.Random.insideUnitCircle * 1.25f;

				pos = rnd;

				// Horizontal probe: the 2D sample becomes an XZ direction and its length the ray
				// distance, so anything in the drop mask between startPos and the point rejects
				// that try.
				if (!Physics.Raycast (startPos, new Vector3 (pos.x, 0f, pos.y), out hit, rnd.magnitude,
					                  Consts.LM_DROP_ITEM)) {
					pos = new Vector3 (startPos.x + pos.x, startPos.y, startPos.z + pos.y);

					// Casts down from the candidate at startPos height; ground more than 2 units
					// below is missed.
					if (Physics.Raycast (pos, Vector3.down, out hit, 2f, Consts.LM_DROP_ITEM)) {
						position = hit.point;
						position += posOffset;
						normal = hit.normal;

						return true;
					}
				}
			}

			return false;
		}

		public static void AttachTo (Transform parent, Item item, Vector3 position, Quaternion rotation)
		{
			item.transform.parent = parent;
			item.transform.localPosition = position;
			item.transform.localRotation = rotation;
		}

		public static bool GetRandomItems (int selector, out List<ItemData> items)
		{
			return GetRandomItems (InfoManager.GetItemRandomSchemeSelector (selector), out items);
		}

		public static bool GetRandomItems (ItemRandomSchemeSelector selector, out List<ItemData> items)
		{
			// items is never null on return; the result is true only when at least one selected
			// scheme produced items.
			items = new List<ItemData> ();

			List<ItemRandomScheme> schemes = null;

			if (!selector.GetRandom (out schemes)) {
				return false;
			}

			List<ItemData> result = null;

			for (var i = 0; i < schemes.Count; i++) {
				if (schemes [i].GetRandom (out result)) {
					items.AddRange (result);
				}
			}

			return !items.IsEmpty ();
		}

		public static bool BreakItem (InventoryItem source, int quantity, out List<InventoryItem> result)
		{
			return BreakItem (source.inventory, source, quantity, out result);
		}

		public static bool BreakItem (Inventory inventory, InventoryItem source, int quantity,
		                              out List<InventoryItem> result)
		{
			return Inventory.Break (inventory, source, quantity, out result);
		}

		public static RechargeResult RechargeItem (InventoryItem source, InventoryItem energy, int quantity)
		{
			return Inventory.Recharge (source, energy, quantity);
		}

		public static RechargeResult RechargeItem (InventoryItem source, int quantity)
		{
			return Inventory.Recharge (source, quantity);
		}

		public static bool CraftItem (Inventory inventory, CraftingData data, int quantity,
		                              out List<ItemResource> resources, out List<InventoryItem> craftedItems)
		{
			craftedItems = new List<InventoryItem> (1);
			quantity = Mathf.Max (quantity, data.maxQuantity);
			resources = new List<ItemResource> ();

			// Each ingredient cost is scaled by the craft count; for example, requiredQuantity 2
			// at quantity 3 removes 6.
			for (var i = 0; i < data.ingredients.Count; i++) {
				resources.Add (new ItemResource (data.ingredients [i].itemInfo,
					data.ingredients [i].requiredQuantity * quantity));
			}

			// Ingredients are removed first, and the product is added only if that removal
			// succeeds. The return is true even when no item could be created, and in that case
			// the ingredients are still gone.
			if (inventory.Remove (resources, true, RottenType.Both)) {
				// Output is a single item whose quantity is quantity times recipe quantity; for
				// example, 3 crafts of a recipe yielding 2 give one item of 6.
				var itemResource = new ItemResource (data.recipe.item, quantity * data.recipe.quantity);
				var item = CreateInventoryItem (CreateItemData (itemResource));

				if (item != null) {
					craftedItems.Add (item);
					inventory.Add (item);
				}

				return true;
			}

			return false;
		}

		public static string ItemListToString (List<ItemInfo> items)
		{
			var result = string.Empty;

			for (var i = 0; i < items.Count; i++) {
				result += ((i > 0 && i < (items.Count - 1)) ? ", '" : "'") + items [i].name + "'";
			}

			return result;
		}

		public static void ParseItemResources (ValueDictionary d, ref List<ItemResource> l)
		{
			// A null dictionary leaves l untouched; otherwise l is replaced by a new list.
			if (d == null) {
				return;
			}

			l = new List<ItemResource> (1);

			var itemResource = new ItemResource ();

			foreach (var key in d.Keys) {
				var data = d [key];

				// Keys are item ids as integer strings; unknown ids are skipped, and a non-integer
				// key makes int.Parse throw.
				itemResource.item = InfoManager.GetItemInfo (int.Parse (key));

				if (itemResource.item == null) {
					continue;
				}

				itemResource.resource = data.GetValue<int> ("resource", 0);
				itemResource.maxResource = data.GetValue<int> ("max_resource", 0);
				itemResource.resourceFactor = itemResource.maxResourceFactor = 1f;

				var quantity = data.GetValue<int> ("quantity", 1); 

				// Items stored separately become one entry of quantity 1 per unit, so quantity 3
				// adds three entries. Other items add one entry holding the full quantity.
				if (itemResource.item.storedSeparately) {
					itemResource.quantity = 1;

					for (var i = 0; i < quantity; i++) {
						l.Add (itemResource);
					}
				} else {
					itemResource.quantity = quantity;

					l.Add (itemResource);
				}
			}
		}

		public static bool UpgradeItem (InventoryItem item, string upgradeType, Inventory resourceInventory, byte craftingLvl)
		{
			if (item == null) {
				return false;
			}

			return item.data.Upgrade (upgradeType, resourceInventory, craftingLvl);
		}

		public static bool TryBreakItem (ItemData item, byte craftingLvl)
		{
			if (item == null) {
				return false;
			}

			// The break chance range shrinks linearly with crafting level: level 5 halves it, for
			// example (0.2, 0.4) to (0.1, 0.2), and level 10 makes it zero. A value drawn from
			// that range is then rolled as a probability.
			var chance = item.repairBreakChance * (1f - (craftingLvl / 10f));

			if (Probability.Occurrence (UnityEngine.Random.Range (chance.x, chance.y))) {
				SceneUIManager.ShowMessage (string.Format (Tr.T ("inventory.item_was_broken"), item.name));
				// Max resource 0 is the broken state, which RepairItem rejects as not repairable.
				item.maxResource = 0;
				return true;
			}

			return false;
		}

		public static bool RepairItem (InventoryItem item, Inventory resourceInventory, byte craftingLvl)
		{
			if (item == null || resourceInventory == null) {
				return false;
			}

			// Of these checks, only the resource removal changes state. After it, the item may
			// still break in TryBreakItem, and the spent resources are not returned.
			if (Mathf.Approximately (item.resource, item.maxResource)) {
				SceneUIManager.ShowMessage (Tr.T ("inventory.nothing_to_repair"));
				return false;
			}

			if (item.maxResource == 0) {
				SceneUIManager.ShowMessage (string.Format (Tr.T ("inventory.not_repairable"), item.name));
				return false;
			}

			if (!resourceInventory.Remove (item.data.repairResources, false, RottenType.Both)) {
				SceneUIManager.ShowMessage (Tr.T ("ui.message.not_enough_resources"), LogType.Error);
				return false;
			}

			if (TryBreakItem (item.data, craftingLvl)) {
				return false;
			}

			var itemData = item.data;
			var chance = itemData.repairResourceLoses * (1f - (craftingLvl / 10f));
			var r = UnityEngine.Random.Range (chance.x, chance.y);
			// Each repair lowers max resource, with the crafting factor applied twice. Example:
			// max 100, level 5, loss range (0.2, 0.4) gives range (0.1, 0.2); drawing 0.1 yields
			// round(100 * (1 - 0.1 * 0.5)) = 95, and resource is refilled to 95.
			itemData.maxResource = Mathf.RoundToInt (itemData.maxResource * (1f - (r * (1f - (craftingLvl / 10f)))));
			itemData.resource = itemData.maxResource;

			return true;
		}

		public static string GetUpgradeStatText (ItemData data, string upgradeType)
		{
			if (data == null || string.IsNullOrEmpty (upgradeType)) {
				return string.Empty;
			}

			string a, b;
			var nextLevelInfo = data.availableUpgrades [upgradeType].nextLevelInfo;
			var nextValue = nextLevelInfo.valueAfterUpgrade;

			if (data is ArmorItemData) {
				var _data = data as ArmorItemData;

				switch (upgradeType) {
				case "defence":
					a = _data.defence.ToString ("F2");
					b = nextValue.ToFloat ().ToString ("F2");

					break;
				case "temperature_bonus":
					a = _data.temperatureBonus.ToString ("F2");
					b = nextValue.ToFloat ().ToString ("F2");

					break;
				default:
					return string.Empty;
				}
			} else if (data is WeaponItemData) {
				var _data = data as WeaponItemData;

				switch (upgradeType) {
				case "damage":
					a = _data.damage.ToString ("F2");
					b = nextValue.ToFloat ().ToString ("F2");

					break;
				case "accuracy":
					// Accuracy is a min-max pair shown as percentages; for example, 0.6 and 0.9
					// give 60-90%.
					a = string.Format ("{0}-{1}%", _data.accuracy * 100f, _data.accuracyMax * 100f);

					var v = nextValue.ToVector2 ();
					b = string.Format ("{0}-{1}%", v.x * 100f, v.y * 100f);

					break;
				case "attack_rate":
					// Shown as attacks per second, because attackRate is the delay WeaponItem adds
					// between shots; a delay of 0.5 shows as 2.00.
					a = (1f / _data.attackRate).ToString ("F2");
					b = (1f / nextValue.ToFloat ()).ToString ("F2");

					break;
				case "range":
					a = _data.range.ToString ("F2");
					b = nextValue.ToFloat ().ToString ("F2");

					break;
				case "reload_time":
					a = _data.reloadTime.ToString ("F2");
					b = nextValue.ToFloat ().ToString ("F2");

					break;
				case "ammo_capacity":
					a = _data.ammoCapacity.ToString ();
					b = nextValue.ToInt ().ToString ();

					break;
				case "push_body_force":
					a = _data.pushBodyForce.ToString ("F2");
					b = nextValue.ToFloat ().ToString ("F2");

					break;
				default:
					return string.Empty;
				}
			} else {
				return string.Empty;
			}

			// Unhandled item or upgrade types have already returned an empty string. Example:
			// damage 10 rising to 12 at level 3 gives "label: 10.00 -> 12.00 (lvl-text 3)", with
			// both texts translated.
			return string.Format ("{0}: {1} -> {2} ({3} {4})", Tr.T (Consts.D_UPGRADE_TYPES [upgradeType]),
								  a, b, Tr.T ("string.lvl"), nextLevelInfo.level);
		}
	}
}
