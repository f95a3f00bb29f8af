using Xunit;

namespace fs.Tests
{
	public class DataTests : GameTest
	{
		[Fact]
		public void GameDataLoadsAndTranslates()
		{
			LoadGameData();
			// Switching language last to English makes Tr.Load read the files into this InfoManager.
			Game.language = "de";
			Tr.Load();
			Assert.Equal("Schaden", Tr.T("string.damage"));
			Game.language = "en";
			Tr.Load();

			PlayerInfo maria = InfoManager.GetChrInfo(102000) as PlayerInfo;
			Assert.Equal("Maria", maria.name);
			Assert.Equal(3, maria.GetSkill("crafting"));
			Assert.Equal("Antrazidol", InfoManager.GetItemInfo(609002).name);
			Assert.Equal(603301, InfoManager.GetCraftingRecipe(1).item.id);
			Assert.Equal(904007, InfoManager.GetConstruction(1).objectInfo.constructionObject.id);
			Assert.Equal("location_001_0", InfoManager.worldInfo.storyModeStartLocation.scene);
			// The English reload must fully replace the German table read earlier.
			Assert.Equal("Damage", Tr.T("string.damage"));
		}
	}
}
