using fs;
using Xunit;

namespace fs.Tests
{
	public class InventoryTests
	{
		/// <summary>
		/// An item info as items.json holds it; the data is then built by the game's own switch.
		/// </summary>
		private static ItemInfo Misc(int id, int weight, bool storedSeparately)
		{
			var p = new ValueDictionary();
			p["name_key"] = "item." + id;
			p["type"] = Types.ENTITY_ITEM;
			p["sub_type"] = Types.ITEM_MISC;
			p["icon"] = "icons/" + id;
			p["weight"] = weight;
			p["stored_separately"] = storedSeparately;
			p["resource"] = 1;
			return new MiscItemInfo(id, p);
		}

		private static Inventory Container(int carriedWeight)
		{
			var p = new ValueDictionary();
			p["name_key"] = "props.box";
			p["type"] = Types.ENTITY_PROPS;
			p["sub_type"] = Types.PROPS_CONTAINER;
			p["carried_weight"] = carriedWeight;
			return new ContainerData(new ContainerInfo(800001, p)).inventory;
		}

		[Fact]
		public void TakesItemsUpToItsWeightLimitAndRefusesTheNext()
		{
			// The limit is 10: three stones of 3 weigh 9, and a fourth would make 12.
			Inventory inventory = Container(10);
			// A stone stored separately is its own entry, so the count grows by one with each add.
			ItemInfo stone = Misc(610001, 3, true);

			for (int i = 0; i < 3; i++)
				Assert.NotNull(inventory.Add(ItemTools.CreateItemData(stone)));

			Assert.Equal(9, inventory.weight);
			Assert.Null(inventory.Add(ItemTools.CreateItemData(stone)));
			Assert.Equal(3, inventory.count);
			Assert.False(inventory.isOverload);
		}

		[Fact]
		public void StacksAndDecreaseQuantityEmptiesTheStackOut()
		{
			// Here -1 sets no weight limit on the container.
			Inventory inventory = Container(-1);
			ItemInfo wood = Misc(610002, 1, false);

			ItemData a = ItemTools.CreateItemData(wood);
			a.quantity = 2;
			ItemData b = ItemTools.CreateItemData(wood);
			b.quantity = 3;

			InventoryItem stack = inventory.Add(a);
			// Stacks of the same item merge: 2 + 3 = 5 in one entry.
			Assert.Same(stack, inventory.Add(b));
			Assert.Equal(1, inventory.count);
			Assert.Equal(5, stack.quantity);

			// Taking 6 of 5 fails and leaves the stack whole. Taking 4 then leaves 1.
			Assert.False(stack.DecreaseQuantity(6));
			Assert.True(stack.DecreaseQuantity(4));
			Assert.Same(inventory, stack.inventory);

			// Taking the last one removes the stack and clears its link to the inventory.
			Assert.True(stack.DecreaseQuantity());
			Assert.Equal(0, inventory.count);
			Assert.Null(stack.inventory);
			Assert.Null(inventory.Find(wood));
		}
	}
}
