using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCharacterTests : GameTest
	{
		static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				EngineHost.RunFrame();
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

			// The weather is colder than -5, so the surroundings count -5 and the body cools.
			Assert.True(WeatherManager.temperature <= -5f || data.surroundTemperature == -5f);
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

			// Stopping and crouching quietens the steps; a jump costs 5 stamina.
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

			// A used-up stack leaves the inventory; what is not usable is refused.
			Assert.Null(player.inventory.Find(603001));
			Assert.False(player.UseItem(Give(player, 610004)));
		}
	}
}
