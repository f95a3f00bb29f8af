using System;
using System.IO;
using System.Reflection;

using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class WorldTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "fs_world_" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(m_dir))
				Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// InfoManager.Awake quits at the licence check; the tables are read by Init, which runs
		/// behind that check, so it is called here as Awake would.
		/// </summary>
		private static void LoadGameData()
		{
			if (InfoManager.instance != null)
				return;

			InfoManager im = new GameObject("info").AddComponent<InfoManager>();
			typeof(InfoManager).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(im, null);
		}

		[Fact]
		public void ResourceSourceGivesItsStockAndRenewsIt()
		{
			LoadGameData();

			// The tree (807001): 5 firewood, hidden when empty, one unit back every 24 of game time.
			// The component stands for the prefab the spawn would instantiate.
			ResourceSourceData data = ObjectTools.CreateBaseEntityData(807001) as ResourceSourceData;
			ResourceSource tree = new GameObject("tree").AddComponent<ResourceSource>();
			tree.Spawn(data);

			for (int i = 0; i < 5; i++)
			{
				ExtractResourceResult r = ObjectTools.ExtractResources(new ExtractResourceData(null, tree, null, 0, 0f));
				Assert.True(r.success);
				Assert.Equal(610004, r.resources[0].id);
			}

			Assert.False(ObjectTools.ExtractResources(new ExtractResourceData(null, tree, null, 0, 0f)).success);
			Assert.Equal(0, tree.resourceQuantity);
			Assert.False(tree.visible);

			// The scene runs UpdateLogic on its resource sources; game time comes from the weather.
			// The sun is an inspector field of the weather in the scene.
			WeatherManager weather = new GameObject("weather").AddComponent<WeatherManager>();
			weather.m_sun = new GameObject("sun").AddComponent<Light>();
			EngineHost.RunFrame();
			ValueDictionary time = new ValueDictionary();
			time["game_time"] = 10f;
			weather.Deserialize(time);
			tree.UpdateLogic();
			Assert.Equal(0, tree.resourceQuantity);

			time["game_time"] = 24f;
			weather.Deserialize(time);
			tree.UpdateLogic();
			Assert.Equal(1, tree.resourceQuantity);
			Assert.True(tree.visible);
			Assert.True(ObjectTools.ExtractResources(new ExtractResourceData(null, tree, null, 0, 0f)).success);
		}

		[Fact]
		public void ControlBindingsAreSavedAndReadBack()
		{
			EngineHost.persistentDataPath = m_dir;
			Directory.CreateDirectory(m_dir);

			if (InputManager.instance == null)
				new GameObject("input").AddComponent<InputManager>();
			Control.ResetToDefaults();

			// Rebinding: the next key pressed becomes the jump key.
			Control.StartBinding("jump", true);
			Assert.True(InputManager.scanning);
			EngineHost.SetKey(KeyCode.K, true);
			EngineHost.RunFrame();
			Assert.False(InputManager.scanning);
			EngineHost.RunFrame();
			Assert.True(Control.jump);
			EngineHost.SetKey(KeyCode.K, false);
			EngineHost.RunFrame();

			Settings.Save();
			Control.ResetToDefaults();
			Assert.Equal("Space", Control.instance.GetInputItemByName("jump").keys[0]);

			Settings.Load();
			Assert.Equal("K", Control.instance.GetInputItemByName("jump").keys[0]);
		}
	}
}
