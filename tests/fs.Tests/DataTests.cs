using System.Reflection;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class DataTests
	{
		[Fact]
		public void GameDataLoadsAndTranslates()
		{
			// InfoManager.Awake quits at the licence check (no Steam library here); the tables are
			// read by Init, which runs behind that check, so the test calls it as Awake would.
			if (InfoManager.instance == null)
			{
				InfoManager im = new GameObject("info").AddComponent<InfoManager>();
				typeof(InfoManager).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(im, null);
			}
			Game.language = "en";
			Tr.Load();

			PlayerInfo maria = InfoManager.GetChrInfo(102000) as PlayerInfo;
			Assert.Equal("Maria", maria.name);
			Assert.Equal(3, maria.GetSkill("crafting"));
			Assert.Equal("Antrazidol", InfoManager.GetItemInfo(609002).name);
			Assert.Equal(603301, InfoManager.GetCraftingRecipe(1).item.id);
			Assert.Equal(904007, InfoManager.GetConstruction(1).objectInfo.constructionObject.id);
			Assert.Equal("location_001_0", InfoManager.worldInfo.storyModeStartLocation.scene);
			Assert.Equal("Damage", Tr.T("string.damage"));
		}
	}
}
