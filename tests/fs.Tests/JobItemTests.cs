using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Xunit.Abstractions;

namespace fs.Tests
{
	/// <summary>
	/// The item jobs (16, 17, 19-22), run on a player and items built as their prefabs hold them.
	/// </summary>
	public class JobItemTests : GameTest
	{
		readonly ITestOutputHelper m_out;
		readonly System.IO.StringWriter m_log = new System.IO.StringWriter();
		public JobItemTests(ITestOutputHelper o) { m_out = o; Console.SetOut(m_log); }
		public override void Dispose() { m_out.WriteLine(m_log.ToString()); base.Dispose(); }

		// Prefabs are assets, not scene objects: they sit under an inactive holder, so they never wake,
		// and Resources.Load hands them out by path as the engine would.
		GameObject m_assets;

		static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		GameObject Asset(string path, params Type[] components)
		{
			if (m_assets == null) { m_assets = new GameObject("assets"); m_assets.SetActive(false); }
			GameObject go = new GameObject(path);
			go.transform.parent = m_assets.transform;
			foreach (Type t in components) go.AddComponent(t);
			var cache = (Dictionary<string, UnityEngine.Object>)typeof(Resources).GetField("s_cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			cache["UnityEngine.Object:" + path] = go;
			cache["UnityEngine.GameObject:" + path] = go;
			cache["UnityEngine.Transform:" + path] = go.transform;
			return go;
		}

		/// <summary>
		/// The world scene's managers and the player, as the scene and the player's prefab hold them.
		/// </summary>
		Player World()
		{
			LoadGameData();
			Asset("core/minimap");
			foreach (string item in new[] { "firewood", "bottle", "canned_meat", "batteries", "backpack", "jacket", "campfire_kit" })
				Asset("items/" + item, typeof(MiscItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/axe", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/flashlight", typeof(FlashlightItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("props/campfire", typeof(Campfire), typeof(BoxCollider));

			new GameObject("core").AddComponent<CoreManager>();
			new GameObject("scene").AddComponent<SceneManager>();
			new GameObject("ui").AddComponent<SceneUIHandler>();
			WeatherManager weather = new GameObject("weather").AddComponent<WeatherManager>();
			weather.m_sun = new GameObject("sun").AddComponent<Light>();
			GameObject cam = new GameObject("camera");
			cam.SetActive(false);
			cam.AddComponent<Camera>();
			cam.AddComponent<VignetteAndChromaticAberration>();
			cam.AddComponent<FrostEffect>();
			cam.AddComponent<BloodVignetteEffect>();
			cam.AddComponent<HearingEffect>();
			PlayerCamera pc = cam.AddComponent<PlayerCamera>();
			pc.m_frostEffectCurve = new AnimationCurve();
			pc.m_hearingCamera = new GameObject("hearing").AddComponent<Camera>();
			cam.SetActive(true);
			EngineHost.RunFrame();

			GameObject go = new GameObject("player");
			go.SetActive(false);
			Player player = go.AddComponent<Player>();
			var hands = new List<Transform>();
			for (int i = 0; i < 4; i++) { hands.Add(new GameObject("hand" + i).transform); hands[i].parent = go.transform; }
			player.m_handsPivots = hands;
			go.AddComponent<Animator>();
			go.AddComponent<Highlightable>();
			new GameObject("fall").AddComponent<FallDetector>().transform.parent = go.transform;
			go.SetActive(true);
			player.Spawn(ObjectTools.CreateBaseEntityData(101000));
			EngineHost.RunFrame();
			return player;
		}

		Item Lay(int id, int quantity, Vector3 at)
		{
			ItemData data = ItemTools.CreateItemData(InfoManager.GetItemInfo(id));
			data.quantity = quantity;
			return Item.Spawn(data, at);
		}

		[Fact]
		public void PicksUpAWholeStackOrTheAmountChosen()
		{
			Player player = World();
			Item wood = Lay(610004, 3, new Vector3(1f, 0f, 0f));
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(wood, false));
			EngineHost.RunFrame();
			Assert.Equal(3, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
			Assert.True(wood == null);
		}
	}
}
