using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCharacterTests : GameTest
	{
		/// <summary>No frame of the job ends in an exception.</summary>
		public override void Dispose()
		{
			base.Dispose();
			Assert.Empty(m_log);
		}

		static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				EngineHost.RunFrame();
		}

		/// <summary>
		/// The scene's UI root with the LUCH holding the skills panel (left) and the info panel
		/// (right), their tabs, and the skill row prefab.
		/// </summary>
		static UIPanelSkills SkillsUI()
		{
			GameObject ui = new GameObject("_UI");
			ui.SetActive(false);
			UIObjectManager manager = ui.AddComponent<UIObjectManager>();
			Set(manager, "m_pUIRoot", ui.AddComponent<UIRoot>());
			ui.AddComponent<UIPanel>();
			SceneUIManager sceneUI = ui.AddComponent<SceneUIManager>();
			Set(sceneUI, "m_pUIObjManager", manager);
			Set(sceneUI, "m_pWindowDetector", Add<WindowDetector>(ui, "window_detector"));
			Set(sceneUI, "m_pHintWindow", Add<WindowHint>(ui, "hint"));

			GameObject prefabs = new GameObject("prefabs");
			prefabs.SetActive(false);
			UISkill row = Add<UISkill>(prefabs, "skill");
			Set(row, "m_pLblTitle", Add<UILabel>(row.gameObject, "title"));
			Set(row, "m_pBtnMinus", Add<UIButton>(row.gameObject, "minus"));
			Set(row, "m_pBtnPlus", Add<UIButton>(row.gameObject, "plus"));
			UIWidget marks = Add<UIWidget>(row.gameObject, "marks");
			marks.width = 100;
			Set(row, "m_pMarksContainer", marks);
			Set(row, "m_pPrefabLvlMark", Add<UISprite>(prefabs, "mark"));
			Set(row, "m_pLblCost", Add<UILabel>(row.gameObject, "cost"));

			UILUCH luch = Add<UILUCH>(ui, "luch");
			Set(luch, "m_pBtnOnOff", Add<UISprite>(luch.gameObject, "on_off").gameObject.AddComponent<UIButton>().GetComponent<UISprite>());
			UIPanelSkills skills = Add<UIPanelSkills>(luch.gameObject, "skills");
			UIScrollView scroll = Add<UIScrollView>(skills.gameObject, "scroll");
			scroll.gameObject.AddComponent<UIPanel>();
			Set(skills, "m_pScrollView", scroll);
			Set(skills, "m_pListContainer", Add<UIWidget>(scroll.gameObject, "list"));
			Set(skills, "m_pPrefabSkill", row);
			Set(skills, "m_pBtnConfirm", Add<UIButton>(skills.gameObject, "confirm"));
			foreach (string label in new[] { "m_pLblConfirm", "m_pLblAntrazidol", "m_pLblAntrazidolAmount", "m_pLblAttrName", "m_pLblAttrDescr" })
				Set(skills, label, Add<UILabel>(skills.gameObject, label));
			UIPanelInfo info = Add<UIPanelInfo>(luch.gameObject, "info");
			foreach (UILUCHPanel panel in new UILUCHPanel[] { skills, info })
			{
				UIPanelTab tab = Add<UIPanelTab>(ui, panel.panelName + "_tab");
				Set(tab, "m_pButton", tab.GetComponent<UIButton>());
				Set(panel, "m_pTab", tab);
			}
			Set(luch, "m_pInitPanels", new UILUCHPanel[] { skills, info });
			Set(sceneUI, "m_pLUCH", luch);
			ui.SetActive(true);
			return skills;
		}

		static void Click(GameObject button)
		{
			UICamera.Notify(button, "OnClick", null);
		}

		static InventoryItem Give(Player player, int id, int quantity = 1)
		{
			ItemData item = ObjectTools.CreateBaseEntityData(id) as ItemData;
			item.quantity = quantity;
			return player.inventory.AddImmediately(item);
		}

		[Fact]
		public void SurvivalTickDrainsNeedsAndFollowsTheColdAndClothes()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;

			Frames(100);

			// Thirst runs out in 24 hours, hunger in 48: thirst drains twice as fast.
			Assert.InRange((1f - data.dehydration) / (1f - data.hunger), 1.9f, 2.1f);
			Assert.True(data.fatigue < 1f);

			// Outdoors the surroundings count no warmer than -5, and the body cools.
			Assert.Equal(Mathf.Min(WeatherManager.temperature, -5f), data.surroundTemperature);
			Assert.True(data.temperatureMultiplier < 0f);
			Assert.True(data.temperature < 1f);

			// A jacket (+5) brings the body's target up, so its multiplier rises.
			float cold = data.temperatureMultiplier;
			GameObject jacket = new GameObject("jacket");
			jacket.SetActive(false);
			jacket.AddComponent<ArmorItem>();
			EngineHost.SetPrefab("items/jacket", jacket);
			Assert.True(player.EquipSlot(data.armorBodySlot, Give(player, 605001)));
			Frames(100);
			Assert.True(data.temperatureMultiplier > cold);

			// Heavy bleeding (stage 3) drains health by the hour.
			player.OnHit(new HitData { damageData = new DamageData { bleeding = 0.8f } });
			Assert.Equal(3, data.bleedingType);
			Frames(50);
			Assert.InRange(data.health, 100f - 100f * 51 * 0.02f / (3 * 3600f) - 0.001f, 99.999f);
		}

		[Fact]
		public void HitsHurtAndTheLastOneKills()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;
			bool died = false;
			Tools.ConnectSignal(player, Chr.ON_DIE, player, (s, t, o) => died = true);

			player.OnHit(new HitData { type = HitType.Direct, damageData = new DamageData { damage = 30f, fractures = 0.6f } });
			Assert.Equal(70f, data.health);
			Assert.Equal(2, data.fracturesType);
			Frames(2);
			Assert.False(player.isDead);

			player.OnHit(new HitData { type = HitType.Direct, damageData = new DamageData { damage = 80f } });
			Assert.Equal(0f, data.health);
			Frames(2);
			Assert.True(player.isDead);
			Assert.True(died);
			// A blow over 40 plays the torso-hit death; most of the way through it the ragdoll
			// takes over from the animator.
			Assert.Equal(Animator.StringToHash("Death_Melee_Torso_Hit_Front"), player.m_animator.GetCurrentAnimatorStateInfo(6).shortNameHash);
			Frames(45);
			Assert.False(player.m_animator.enabled);
			// A further hit on the dead is ignored.
			player.OnHit(new HitData { damageData = new DamageData { damage = 10f } });
			Assert.True(data.isDead);
		}

		[Fact]
		public void MoveRunCrouchAndJumpSpendStaminaAndMakeNoise()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;
			Animator animator = player.m_animator;

			EngineHost.SetKey(KeyCode.W, true);
			Frames(3);
			Assert.Equal(1f, animator.GetFloat(Animator.StringToHash("InputVector")));

			// Run held: the root motion moves the body, which turns to the way it moves, the
			// animator is told to run and its controller enters Sprint.
			EngineHost.SetKey(KeyCode.LeftShift, true);
			player.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 5f);
			Frames(150);
			Assert.True(animator.GetBool(Animator.StringToHash("Run")));
			Assert.Equal(data.maxStamina, data.stamina);
			animator.Play("Sprint", 1);
			Frames(50);
			Assert.True(player.isRunning);
			Assert.InRange(data.stamina, data.maxStamina - 10.5f, data.maxStamina - 9f);
			Assert.Equal(player.moveNoise.z, player.noiseDistance);

			// A footstep on a new leg sounds.
			player.SendMessage("OnFootStep", 1);
			Assert.NotNull(player.m_footStepsAudioSource.clip);

			// Slowing down and crouching quietens the steps (the controller leaves Sprint for
			// Crouch); a jump costs 5 stamina.
			EngineHost.SetKey(KeyCode.LeftShift, false);
			animator.Play("Crouch", 1);
			player.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 1f);
			EngineHost.SetKey(KeyCode.C, true);
			Frames(50);
			Assert.True(animator.GetBool(Animator.StringToHash("Crouch")));
			Assert.True(player.noiseDistance < player.moveNoise.y);
			float stamina = data.stamina;
			EngineHost.SetKey(KeyCode.C, false);
			EngineHost.SetKey(KeyCode.Space, true);
			Frames(1);
			Assert.True(player.isJumping);
			Assert.InRange(data.stamina, stamina - 5f, stamina - 4.9f);
		}

		[Fact]
		public void FallingOutOfTheWorldReturnsToTheLastGround()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			player.position = new Vector3(2f, 0f, 3f);
			Frames(10);

			// The floor is gone from under the fall detector, and the body drops far below.
			player.GetComponentInChildren<FallDetector>().SendMessage("OnTriggerExit", GameObject.Find("floor").GetComponent<Collider>());
			player.GetComponent<Rigidbody>().velocity = new Vector3(0f, -20f, 0f);
			Frames(1);
			Assert.True(player.isFalling);
			player.position = new Vector3(2f, -150f, 3f);
			Frames(1);
			Assert.Equal(new Vector3(2f, 0f, 3f), player.position);
		}

		[Fact]
		public void EatDrinkAndBandage()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;
			player.OnHit(new HitData { damageData = new DamageData { damage = 50f, bleeding = 0.6f, hunger = 0.5f, dehydration = 0.5f } });

			InventoryItem meat = Give(player, 603101, 2);
			Assert.True(player.UseItem(meat));
			Assert.Equal(0.8f, data.hunger, 3);
			Assert.Equal(1, meat.quantity);

			Assert.True(player.UseItem(Give(player, 603201)));
			Assert.Equal(0.8f, data.dehydration, 3);

			Assert.True(player.UseItem(Give(player, 603001)));
			Assert.Equal(70f, data.health, 3);
			Assert.Equal(0.9f, data.bleeding, 3);

			// A spoiled can, as saved, feeds less and poisons.
			Value saved = ObjectTools.CreateBaseEntityData(603101).Serialize();
			saved["item"].ToDictionary()["is_rotten"] = true;
			Assert.True(player.UseItem(player.inventory.AddImmediately(ObjectTools.CreateBaseEntityData(603101, saved) as ItemData)));
			Assert.Equal(0.9f, data.hunger, 3);
			Assert.Equal(0.8f, data.poisoning, 3);

			// A used-up stack leaves the inventory; what is not usable is refused.
			Assert.Null(player.inventory.Find(603001));
			Assert.False(player.UseItem(Give(player, 610004)));
		}

		[Fact]
		public void AntrazidolRaisesSkills()
		{
			LoadGameData();
			PlayerWorld.CreateScene();
			UIPanelSkills panel = SkillsUI();
			Player player = PlayerWorld.SpawnPlayer();
			InventoryItem antrazidol = Give(player, 609002, 3);

			// K opens the LUCH on the skills panel, which lists a row per skill.
			EngineHost.SetKey(KeyCode.K, true);
			EngineHost.RunFrame();
			EngineHost.SetKey(KeyCode.K, false);
			Assert.True(panel.isVisible);
			Assert.Equal(3, panel.antrazidol);
			UISkill endurance = System.Array.Find(panel.GetComponentsInChildren<UISkill>(), r => r.info.id == "endurance");

			// Endurance 1: level 2 costs 1, level 3 costs 2; undoing the last gives its 2 back.
			GameObject plus = endurance.transform.Find("plus").gameObject;
			Click(plus);
			Click(plus);
			Assert.Equal(0, panel.antrazidol);
			Assert.False(plus.GetComponent<UIButton>().isEnabled);
			Click(endurance.transform.Find("minus").gameObject);
			Assert.Equal(2, panel.antrazidol);
			Assert.Equal(1, player.enduranceSkill);

			Click(panel.transform.Find("confirm").gameObject);
			Assert.Equal(2, player.enduranceSkill);
			Assert.Equal(2, antrazidol.quantity);
			Assert.Equal(120f, player.playerData.maxStamina, 3);

			// Strength 3 to 4 costs 3 and lets the player carry 2 kg more.
			Give(player, 609002, 1);
			int carried = player.playerData.carriedWeight;
			UISkill strength = System.Array.Find(panel.GetComponentsInChildren<UISkill>(), r => r.info.id == "strength");
			Click(strength.transform.Find("plus").gameObject);
			Click(panel.transform.Find("confirm").gameObject);
			Assert.Equal(4, player.playerData.strength);
			Assert.Equal(carried + 2000, player.playerData.carriedWeight);

			// Closing the LUCH resumes the game.
			SceneUIManager.instance.CloseLuch();
			Frames(60);
			Assert.False(CoreManager.isPaused);

			// After the reset of a load from the game over window the panel lists each skill once.
			int rows = panel.GetComponentsInChildren<UISkill>(true).Length;
			UILUCH.instance.Reset();
			EngineHost.SetKey(KeyCode.K, true);
			EngineHost.RunFrame();
			EngineHost.SetKey(KeyCode.K, false);
			Frames(1);
			Assert.Equal(rows, panel.GetComponentsInChildren<UISkill>().Length);
		}

		/// <summary>A lit campfire prefab with its heat volume, near the player.</summary>
		static Campfire Fire(Player player, Vector3 at)
		{
			GameObject go = new GameObject("campfire");
			go.SetActive(false);
			go.AddComponent<AudioSource>();
			go.AddComponent<BoxCollider>();
			Campfire fire = go.AddComponent<Campfire>();
			fire.m_light = Add<Light>(go, "light");
			fire.m_fireSystem = Add<ParticleSystem>(go, "fire");
			fire.m_smokeSystem = Add<ParticleSystem>(go, "smoke");
			TriggerBridge volume = Add<TriggerBridge>(go, "volume");
			go.transform.position = at;
			go.SetActive(true);
			fire.Spawn(ObjectTools.CreateBaseEntityData(802001));
			Give(player, 610004);
			Assert.True(fire.Activate(new ActivationData(ActivationType.Activation, player)));
			volume.SendMessage("OnTriggerEnter", player.collider);
			return fire;
		}

		[Fact]
		public void FiresWarmWithoutStackingAndCoolOffWhenLeft()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;

			// Heat is 10 within 2 m of a fire, none beyond 4 m: 3 m from the centre gives 5.
			Fire(player, player.center + new Vector3(0f, 0f, 3f));
			Frames(4);
			Assert.Equal(-5f + 5f, data.surroundTemperature, 2);

			// A second, weaker fire adds nothing.
			Fire(player, player.center + new Vector3(3.5f, 0f, 0f));
			Frames(4);
			Assert.Equal(0f, data.surroundTemperature, 2);

			// Out of both volumes the warmth fades over 3 s of game logic, then is gone.
			foreach (TriggerBridge v in Object.FindObjectsOfType<TriggerBridge>())
				v.SendMessage("OnTriggerExit", player.collider);
			Frames(75);
			Assert.InRange(data.surroundTemperature, -5f, -0.1f);
			Frames(100);
			Assert.Equal(-5f, data.surroundTemperature);
		}

		[Fact]
		public void ABuildingShelters()
		{
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;

			// A building with one floor whose area keeps 4 degrees of the cold out.
			GameObject house = new GameObject("house");
			house.SetActive(false);
			BuildingFloor floor = Add<BuildingFloor>(house, "floor");
			floor.m_level = 0;
			BuildingFloorArea area = Add<BuildingFloorArea>(floor.gameObject, "area");
			area.gameObject.AddComponent<BoxCollider>().size = new Vector3(8f, 3f, 8f);
			area.m_relatedObject = floor;
			area.m_temperatureBonus = 4f;
			floor.m_areas.Add(area);
			Building building = house.AddComponent<Building>();
			building.m_floors.Add(new Building.Floor { floor = floor });
			BuildingFloorArea Upper(int level)
			{
				BuildingFloor upper = Add<BuildingFloor>(house, "floor" + level);
				upper.m_level = level;
				BuildingFloorArea upperArea = Add<BuildingFloorArea>(upper.gameObject, "area");
				upperArea.gameObject.AddComponent<BoxCollider>();
				upperArea.m_relatedObject = upper;
				upper.m_areas.Add(upperArea);
				building.m_floors.Add(new Building.Floor { floor = upper });
				return upperArea;
			}
			BuildingFloorArea first = Upper(1), second = Upper(2), third = Upper(3);
			house.SetActive(true);
			Frames(2);

			// Walking in, the area's trigger meets the player.
			area.SendMessage("OnTriggerEnter", player.collider);
			Frames(2);
			Assert.Equal(floor, player.floor);
			Assert.Equal(-5f + 4f, data.surroundTemperature);

			area.SendMessage("OnTriggerExit", player.collider);
			Frames(2);
			Assert.Null(player.floor);
			Assert.Equal(-5f, data.surroundTemperature);

			// On the first floor the floors above are hidden; stepping from there onto the third
			// shows the second again.
			first.SendMessage("OnTriggerEnter", player.collider);
			Assert.False(second.floor.visible || third.floor.visible);
			third.SendMessage("OnTriggerEnter", player.collider);
			Assert.True(second.floor.visible && third.floor.visible);
		}

		[Fact]
		public void OnHardBlowsHitHarderAndLessIsCarried()
		{
			LoadGameData();
			PlayerWorld.CreateScene();
			EngineHost.RunFrame();
			// The game is started on Hard; the player keeps the difficulty it was made with.
			Game.difficulty = Difficulty.Hard;
			Player player = PlayerWorld.SpawnPlayer();
			Game.difficulty = Difficulty.Easy;
			PlayerData data = player.playerData;

			player.OnHit(new HitData { type = HitType.Direct, damageData = new DamageData { damage = 20f } });
			Assert.Equal(100f - 26f, data.health, 3);
			// Half the base weight on Hard; strength's share is added in full.
			Assert.Equal(25000 / 2 + 3 * 2000, data.carriedWeight);
		}
	}
}
