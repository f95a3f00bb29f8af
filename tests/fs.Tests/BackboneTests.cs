using System;
using System.IO;

using fs;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class BackboneTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a distinct directory and
		/// never reads another test's files.
		/// </summary>
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "fs_backbone_" + Guid.NewGuid().ToString("N"));

		public BackboneTests()
		{
			EngineHost.Reset();
			// This is set after Reset so that files from Tools land in m_dir. The plain save test
			// asserts that the settings file resolves under this directory.
			EngineHost.persistentDataPath = m_dir;
		}

		public void Dispose()
		{
			// Resuming first undoes a Pause left behind by a test that failed between its Pause
			// and Resume calls.
			CoreManager.Resume();
			EngineHost.Reset();
			if (Directory.Exists(m_dir))
				Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// The shape of a save: numbers, text, vectors, lists and nested dictionaries.
		/// </summary>
		private static ValueDictionary SaveShaped()
		{
			var player = new ValueDictionary();
			player["player_position"] = new Vector3(12.5f, 0.25f, -3f);
			player["player_rotation"] = new Vector3(0f, 90f, 0f);
			player["resolution"] = new Vector2i(1920, 1080);
			player["health"] = 0.75f;
			player["learned_craft_recipes"] = Value.ToValueList(new[] { 3, 7, 11 });

			var items = new ValueList();
			var item = new ValueDictionary();
			item["object_id"] = 609002;
			item["uid"] = "a1b2";
			// AssertSameSave requires this pair to come back with type IntRange and y equal to 4.
			item["quantity"] = new Vector2i(1, 4);
			items.Add(item);
			player["inventory"] = items;

			var data = new ValueDictionary();
			data["version"] = 3;
			data["player"] = player;
			// The check afterwards only requires that this key reads as not valid after loading.
			data["awt"] = Value.invalid;
			return data;
		}

		private static void AssertSameSave(ValueDictionary expected, Value loaded)
		{
			ValueDictionary data = loaded.ToDictionary();
			Assert.NotNull(data);
			Assert.Equal(3, (int)data["version"]);
			Assert.False(data["awt"].isValid);

			ValueDictionary player = data["player"];
			ValueDictionary exp = expected["player"];
			Assert.Equal((Vector3)exp["player_position"], (Vector3)player["player_position"]);
			Assert.Equal((Vector3)exp["player_rotation"], player["player_rotation"].ToVector3());
			Assert.Equal(1920, player["resolution"].ToVector2i().x);
			Assert.Equal(0.75f, (float)player["health"]);
			Assert.Equal(new[] { 3, 7, 11 }, player["learned_craft_recipes"].ToArray<int>());

			ValueDictionary item = player["inventory"].ToList()[0];
			Assert.Equal(609002, (int)item["object_id"]);
			Assert.Equal("a1b2", (string)item["uid"]);
			Assert.Equal(Value.Type.IntRange, item["quantity"].type);
			Assert.Equal(4, item["quantity"].ToVector2i().y);
		}

		[Fact]
		public void SaveAndLoadKeepASaveShapedDictionary()
		{
			ValueDictionary data = SaveShaped();
			string file = Tools.SettingsFile();

			Assert.True(JSON.Save(file, data));
			Assert.StartsWith(m_dir, Path.GetFullPath(file));
			AssertSameSave(data, JSON.Load(file));
		}

		[Fact]
		public void SecureSaveLoadsOnlyWithItsPassword()
		{
			ValueDictionary data = SaveShaped();
			string file = Tools.GetProfilePath("profile") + "world/scene.dat";

			Assert.True(JSON.SaveSecure(file, data, Tools.FILE_SAVE_KEY));
			// The secure save must not leave the key names readable in the file.
			Assert.DoesNotContain("player_position", File.ReadAllText(file));
			AssertSameSave(data, JSON.LoadSecure(file, Tools.FILE_SAVE_KEY));

			// A wrong password reads as a damaged save: the callers get null.
			Assert.Null((ValueDictionary)JSON.LoadSecure(file, "another password"));
		}

		/// <summary>
		/// This listener counts each signal it receives. Its handlers return true.
		/// </summary>
		public sealed class Listener : CoreObject
		{
			public int pauses;
			public int resumes;

			public Value OnCorePause(CoreObject sender, int type, params Value[] data)
			{
				pauses++;
				return true;
			}

			public Value OnCoreResume(CoreObject sender, int type, params Value[] data)
			{
				resumes++;
				return true;
			}
		}

		[Fact]
		public void CoreSignalsReachALinkedObjectUntilTheLinkIsReleased()
		{
			CoreManager core = new GameObject("core").AddComponent<CoreManager>();
			Listener listener = new GameObject("listener").AddComponent<Listener>();

			// The link is made before the signals are connected. Releasing the link later is what
			// must stop delivery.
			Tools.CreateLink(core, listener);
			Assert.True(core.IsLinked(listener) && listener.IsLinked(core));
			Assert.True(Tools.ConnectSignal(core, (int)CoreSignal.Pause, listener, listener.OnCorePause));
			Assert.True(Tools.ConnectSignal(core, (int)CoreSignal.Resume, listener, listener.OnCoreResume));

			// One frame runs first. Once paused, deltaTime must read 0.
			EngineHost.RunFrame();
			CoreManager.Pause();
			Assert.True(CoreManager.isPaused);
			Assert.Equal(0f, CoreManager.deltaTime);
			CoreManager.Resume();
			Assert.Equal(1, listener.pauses);
			Assert.Equal(1, listener.resumes);

			// Releasing the link from the listener side must clear it in both directions. The
			// pause and resume that follow must leave both counts at 1.
			listener.ReleaseLink(core);
			Assert.False(core.IsLinked(listener) || listener.IsLinked(core));
			CoreManager.Pause();
			CoreManager.Resume();
			Assert.Equal(1, listener.pauses);
			Assert.Equal(1, listener.resumes);
		}
	}
}
