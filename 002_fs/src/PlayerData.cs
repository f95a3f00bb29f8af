/*
 * Holds the player's character state on top of ChrData: nineteen byte skills, eight survival
 * conditions kept in 0..1 where 1.0 means unaffected, stamina, equipment slots and learned
 * crafting recipes. The constructor seeds skills and stamina from PlayerInfo, and Serialize and
 * Deserialize round-trip that state under a "player" key plus a top-level "difficulty" entry. Each
 * Update tick drains conditions, builds a surrounding temperature from weather, floors, vehicle,
 * armor and the heat sources registered through SetTemperatureSource, then turns condition stages
 * into health loss. Combat values such as damage, defence, noise and ranges are derived from the
 * active weapon slot, armor slots, skills and condition stages, while ReceiveDamage and UseItem
 * push condition changes. Changes are reported by emitting signals on the Player entity returned
 * by the player property.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	/// <summary>
	/// Condition stages come from GetConditionTypeByValue: the lower a condition value, the higher
	/// its stage (0 to 3), and several penalties here key off stage 3.
	/// </summary>
	public class PlayerData:ChrData
	{
		/// <summary>
		/// Skill levels, seeded from PlayerInfo in the constructor. The public setters keep them
		/// within 0..10, but the constructor and Deserialize write these fields directly.
		/// </summary>
		protected byte m_pStealth;
		protected byte m_pStrength;
		protected byte m_pEndurance;
		protected byte m_pResistance;
		protected byte m_pLuck;
		protected byte m_pUnarmed;
		protected byte m_pMeleeWeapon;
		protected byte m_pFirearmWeapon;
		protected byte m_pTechWeapon;
		protected byte m_pBioWeapon;
		protected byte m_pExplosives;
		protected byte m_pArmor;
		protected byte m_pCrafting;
		protected byte m_pLockpick;
		protected byte m_pVision;
		protected byte m_pHearing;
		protected byte m_pIntelligence;
		protected byte m_pGathering;
		protected byte m_pBuilding;

		/// <summary>
		/// Smoothed temperature drive: each Update lerps it toward the computed surrounding
		/// temperature, and its sign and size set how m_pTemperature moves that tick.
		/// </summary>
		protected float m_pTemperatureMultiplier;
		/// <summary>
		/// Combined bonus of all live heat sources in m_pTemperatureSources, rebuilt from zero on
		/// every Update and kept so Serialize can save it.
		/// </summary>
		protected float m_pOTB;
		/// <summary>
		/// Surrounding temperature as computed before the running and clothing bonuses are added;
		/// exposed through surroundTemperature.
		/// </summary>
		protected float m_pSurroundTemperature;
		/// <summary>
		/// Always baseStamina * (1 + 0.1 * endurance); recomputed in the constructor, in
		/// Deserialize and in the endurance setter.
		/// </summary>
		protected float m_pMaxStamina;
		protected float m_pStamina;
		/// <summary>
		/// Value of CoreManager.time before which stamina does not regenerate; pushed forward by
		/// UpdateStaminaCooldown.
		/// </summary>
		protected float m_pStaminaCooldownTime;

		protected Difficulty m_pDifficulty;
		/// <summary>
		/// God mode: Update and ReceiveDamage hold health at 0.1 instead of letting it reach zero.
		/// </summary>
		protected bool m_pImmortal;

		/// <summary>
		/// Survival conditions in 0..1. 1.0 means unaffected (stage 0); decay and damage lower
		/// them, usable items can raise them, and each write in this class clamps back into 0..1.
		/// </summary>
		protected float m_pBleeding = 1.0f;
		protected float m_pTemperature = 1.0f;
		protected float m_pPoisoning = 1.0f;
		protected float m_pBurns = 1.0f;
		protected float m_pFractures = 1.0f;
		protected float m_pHunger = 1.0f;
		protected float m_pDehydration = 1.0f;
		protected float m_pFatigue = 1.0f;

		/// <summary>
		/// Recipes learned beyond the global list; GetCraftingRecipes appends these after the
		/// recipes from InfoManager.
		/// </summary>
		protected List<CraftingRecipe> m_pLearnedCraftRecipes = new List<CraftingRecipe>();

		/// <summary>
		/// Armor slots; when equipped, their armorData adds to defence and to the temperature sum
		/// in Update.
		/// </summary>
		protected InventorySlot m_pArmorBodySlot = new InventorySlot(Types.ITEM_ARMOR, Types.ARMOR_BODY);
		protected InventorySlot m_pArmorHeadSlot = new InventorySlot(Types.ITEM_ARMOR, Types.ARMOR_HEAD);
		/// <summary>
		/// Weapon slots; the constructor marks both as throwable. m_pActiveWeapon points at one of
		/// them, or is null when unarmed.
		/// </summary>
		protected InventorySlot m_pWeapon1Slot = new InventorySlot(Types.ITEM_WEAPON);
		protected InventorySlot m_pWeapon2Slot = new InventorySlot(Types.ITEM_WEAPON);
		/// <summary>
		/// Three gadget slots, reached through gadget1Slot to gadget3Slot; Serialize saves each uid
		/// together with its activation flag.
		/// </summary>
		protected InventorySlot[] m_pGadgets = new InventorySlot[]
		{
			new InventorySlot(Types.ITEM_GADGET),
			new InventorySlot(Types.ITEM_GADGET),
			new InventorySlot(Types.ITEM_GADGET)
		};
		/// <summary>
		/// Bag slots; each equipped bag adds its item's carriedWeight in the carriedWeight
		/// property.
		/// </summary>
		protected InventorySlot[] m_pBags = new InventorySlot[]
		{
			new InventorySlot(Types.ITEM_BAG),
			new InventorySlot(Types.ITEM_BAG),
			new InventorySlot(Types.ITEM_BAG)
		};
		/// <summary>
		/// Two quick-use item slots; m_pActiveItem selects between them.
		/// </summary>
		protected InventorySlot[] m_pItems = new InventorySlot[]
		{
			new InventorySlot(new int[] { Types.ITEM_USABLE }),
			new InventorySlot(new int[] { Types.ITEM_USABLE })
		};
		/// <summary>
		/// Same object as weapon1Slot, weapon2Slot, or null. Serialize maps it to 1, 2 or 0 by
		/// reference comparison, and damage, armedType, attackNoiseDistance and meleeHitRange read
		/// its weaponData.
		/// </summary>
		protected InventorySlot m_pActiveWeapon;
		/// <summary>
		/// 0 for none, 1 or 2 for item1Slot or item2Slot; the activeItem accessors move it to a
		/// filled slot when the chosen one is empty.
		/// </summary>
		protected int m_pActiveItem;

		/// <summary>
		/// Uid of a parent entity, saved as "parent_entity"; the setter turns null into an empty
		/// string.
		/// </summary>
		protected string m_pParentEntityUid = string.Empty;

		/// <summary>
		/// Heat sources keyed by the sending entity. Each entry keeps the bonus, the logic time at
		/// which its effect ends, and the frame of the last hit.
		/// </summary>
		protected Dictionary<Entity, TemperatureHitData> m_pTemperatureSources = new Dictionary<Entity, TemperatureHitData>();

		/// <summary>
		/// Игрок
		/// </summary>
		/// <param name="info"></param>
		public PlayerData(PlayerInfo info):
			base(info)
		{
			// Difficulty is captured once from the global setting; Deserialize may replace it with
			// the saved value.
			m_pDifficulty = Game.difficulty;

			//Исключаем некоторые типы предметов для вывода их в общий инвентарь
			m_pInventory.SetAdditionalExcludedFilter( Consts.ITEM_FILTER_INTERNAL_IDS );

			// A single flags dictionary is passed to both weapon slots, marking them as able to
			// hold throwable weapons.
			ValueDictionary flags = new ValueDictionary();
			flags["throwable"] = true;

			m_pWeapon1Slot.SetFlags( flags );
			m_pWeapon2Slot.SetFlags( flags );

			// Starts at full health as given by PlayerInfo.
			m_pHealth = info.maxHealth;

			//Навыки
			m_pStealth = info.GetSkill( "stealth" );
			m_pStrength = info.GetSkill( "strength" );
			m_pEndurance = info.GetSkill( "endurance" );
			m_pResistance = info.GetSkill( "resistance" );
			m_pLuck = info.GetSkill( "luck" );
			m_pUnarmed = info.GetSkill( "unarmed" );
			m_pMeleeWeapon = info.GetSkill( "melee_weapon" );
			m_pFirearmWeapon = info.GetSkill( "firearm_weapon" );
			m_pTechWeapon = info.GetSkill( "tech_weapon" );
			m_pBioWeapon = info.GetSkill( "bio_weapon" );
			m_pExplosives = info.GetSkill( "explosives" );
			m_pArmor = info.GetSkill( "armor" );
			m_pCrafting = info.GetSkill( "crafting" );
			m_pLockpick = info.GetSkill( "lockpick" );
			m_pVision = info.GetSkill( "vision" );
			m_pHearing = info.GetSkill( "hearing" );
			m_pIntelligence = info.GetSkill( "intelligence" );
			m_pStealth = info.GetSkill( "stealth" );
			m_pGathering = info.GetSkill( "gathering" );
			m_pBuilding = info.GetSkill( "building" );

			// Example: baseStamina 100 and endurance 5 give 100 * (1 + 0.5) = 150, and stamina
			// starts full at that value.
			m_pMaxStamina = info.baseStamina * ( 1.0f + 0.1f * m_pEndurance );
			m_pStamina = m_pMaxStamina;
		}

		#region DATA
		/// <summary>
		/// Extends the base serialization with a "player" dictionary holding skills, condition,
		/// slots, learned recipe ids and parent uid, plus a top-level "difficulty" int.
		/// </summary>
		public override Value Serialize()
		{
			ValueDictionary root = (ValueDictionary) base.Serialize();

			ValueDictionary player = new ValueDictionary();
			ValueDictionary tmp = new ValueDictionary();

			//Навыки
			tmp["stealth"] = (int) m_pStealth;
			tmp["strength"] = (int) m_pStrength;
			tmp["endurance"] = (int) m_pEndurance;
			tmp["resistance"] = (int) m_pResistance;
			tmp["luck"] = (int) m_pLuck;
			tmp["unarmed"] = (int) m_pUnarmed;
			tmp["melee_weapon"] = (int) m_pMeleeWeapon;
			tmp["firearm_weapon"] = (int) m_pFirearmWeapon;
			tmp["tech_weapon"] = (int) m_pTechWeapon;
			tmp["bio_weapon"] = (int) m_pBioWeapon;
			tmp["explosives"] = (int) m_pExplosives;
			tmp["armor"] = (int) m_pArmor;
			tmp["crafting"] = (int) m_pCrafting;
			tmp["lockpick"] = (int) m_pLockpick;
			tmp["vision"] = (int) m_pVision;
			tmp["hearing"] = (int) m_pHearing;
			tmp["intelligence"] = (int) m_pIntelligence;
			tmp["gathering"] = (int) m_pGathering;
			tmp["building"] = (int) m_pBuilding;

			player["skills"] = tmp;

			//Состояние
			tmp = new ValueDictionary();

			// Max stamina is not saved; Deserialize rebuilds it from endurance and PlayerInfo.
			tmp["stamina"] = m_pStamina;
			tmp["bleeding"] = m_pBleeding;
			tmp["temperature"] = m_pTemperature;
			tmp["poisoning"] = m_pPoisoning;
			tmp["burns"] = m_pBurns;
			tmp["fractures"] = m_pFractures;
			tmp["hunger"] = m_pHunger;
			tmp["dehydration"] = m_pDehydration;
			tmp["fatigue"] = m_pFatigue;
			tmp["temperature_multiplier"] = m_pTemperatureMultiplier;
			tmp["otb"] = m_pOTB;

			player["condition"] = tmp;

			//Слоты
			tmp = new ValueDictionary();
			// The active weapon is stored as an index rather than a uid: 0 for none, or 1 or 2 for
			// the slot it is the same object as.
			int activeWeapon = 0;

			if( m_pActiveWeapon != null && m_pActiveWeapon == m_pWeapon1Slot )
			{
				activeWeapon = 1;
			}
			else if( m_pActiveWeapon != null && m_pActiveWeapon == m_pWeapon2Slot )
			{
				activeWeapon = 2;
			}

			tmp["active_weapon"] = activeWeapon;
			// Each slot is saved by the uid of what it holds.
			tmp["weapon_1_uid"] = weapon1Slot.uid;
			tmp["weapon_2_uid"] = weapon2Slot.uid;

			tmp["active_item"] = m_pActiveItem;
			tmp["item_1_uid"] = item1Slot.uid;
			tmp["item_2_uid"] = item2Slot.uid;
			
			tmp["armor_body_uid"] = armorBodySlot.uid;
			tmp["armor_head_uid"] = armorHeadSlot.uid;

			tmp["gadget_1_uid"] = gadget1Slot.uid;
			tmp["gadget_1_activated"] = gadget1Slot.isActivated;

			tmp["gadget_2_uid"] = gadget2Slot.uid;
			tmp["gadget_2_activated"] = gadget2Slot.isActivated;

			tmp["gadget_3_uid"] = gadget3Slot.uid;
			tmp["gadget_3_activated"] = gadget3Slot.isActivated;

			tmp["bag_1_uid"] = bag1Slot.uid;
			tmp["bag_2_uid"] = bag2Slot.uid;
			tmp["bag_3_uid"] = bag3Slot.uid;

			player["slots"] = tmp;

			//Изученные рецепты для крафта
			ValueList crafting = new ValueList();
			// Only recipe ids are stored; Deserialize resolves them back through InfoManager.
			for( int i = 0; i < m_pLearnedCraftRecipes.Count; i++ )
				crafting.Add( m_pLearnedCraftRecipes[i].id );

			player["learned_craft_recipes"] = crafting;
			player["parent_entity"] = m_pParentEntityUid;

			root["player"] = player;
			root["difficulty"] = (int) m_pDifficulty;

			return root;
		}
		
		/// <summary>
		/// Reads back what Serialize wrote, after letting the base class restore its part. Missing
		/// skill keys default to 0; stamina, poisoning and the parent uid have fallbacks; every
		/// other condition key is read by indexer with no fallback. Always returns true.
		/// </summary>
		public override bool Deserialize( Value value )
		{
			base.Deserialize( value );

			var root = value.ToDictionary();
			// A save without "difficulty" keeps the current global difficulty; either way the
			// loaded value is also written back to Game.difficulty.
			var difficulty  = m_pDifficulty = (Difficulty) root.GetValue("difficulty",
				(int) Game.difficulty);
			Game.difficulty = difficulty;
			var player = (ValueDictionary) root["player"];
			var skills = (ValueDictionary) player["skills"];
			
			// Values are cast straight to byte, so they skip the 0..10 clamp that the skill
			// setters apply.
			m_pStealth = (byte) skills.GetValue("stealth", 0);
			m_pStrength = (byte) skills.GetValue("strength", 0);
			m_pEndurance = (byte) skills.GetValue("endurance", 0);
			m_pResistance = (byte) skills.GetValue("resistance", 0);
			m_pLuck = (byte) skills.GetValue("luck", 0);
			m_pUnarmed = (byte) skills.GetValue("unarmed", 0);
			m_pMeleeWeapon = (byte) skills.GetValue("melee_weapon", 0);
			m_pFirearmWeapon = (byte) skills.GetValue("firearm_weapon", 0);
			m_pTechWeapon = (byte) skills.GetValue("tech_weapon", 0);
			m_pExplosives = (byte) skills.GetValue("explosives", 0);
			m_pBioWeapon = (byte) skills.GetValue("bio_weapon", 0);
			m_pArmor = (byte) skills.GetValue("armor", 0);
			m_pCrafting = (byte) skills.GetValue("crafting", 0);
			m_pLockpick = (byte) skills.GetValue("lockpick", 0);
			m_pVision = (byte) skills.GetValue("vision", 0);
			m_pHearing = (byte) skills.GetValue("hearing", 0);
			m_pIntelligence = (byte) skills.GetValue("intelligence", 0);
			m_pGathering = (byte) skills.GetValue("gathering", 0);
			m_pBuilding = (byte) skills.GetValue("building", 0);
			
			// Max stamina is rebuilt from the loaded endurance before stamina is read, matching
			// what the constructor would compute.
			m_pMaxStamina = playerInfo.baseStamina * ( 1.0f + 0.1f * m_pEndurance );

			var conditions = (ValueDictionary) player["condition"];

			// Without a saved value the current stamina is kept.
			m_pStamina = conditions.GetValue("stamina", m_pStamina);
			m_pBleeding = (float) conditions["bleeding"];
			m_pTemperature = (float) conditions["temperature"];
			// Poisoning falls back to 1.0, the unaffected value.
			m_pPoisoning = conditions.GetValue( "poisoning", 1.0f );
			m_pBurns = (float) conditions["burns"];
			m_pFractures = (float) conditions["fractures"];
			m_pHunger = (float) conditions["hunger"];
			m_pDehydration = (float) conditions["dehydration"];
			m_pFatigue = (float) conditions["fatigue"];
			m_pTemperatureMultiplier = (float) conditions["temperature_multiplier"];
			m_pOTB = (float) conditions["otb"];
			
			// Missing key gives an empty string, the same default as the field.
			m_pParentEntityUid = player.GetValue( "parent_entity", string.Empty );
			
			//Изученные рецепты для крафта
			foreach( int id in player["learned_craft_recipes"].ToList().ToList<int>() )
			{
				CraftingRecipe recipe = InfoManager.GetCraftingRecipe( id );

				if( recipe != null )
					m_pLearnedCraftRecipes.Add( recipe );
			}

			return true;
		}
		#endregion
		
		#region getters chr
		/// <summary>
		/// Рецепты крафта
		/// </summary>
		/// <returns></returns>
		public List<CraftingRecipe> GetCraftingRecipes()
		{
			// Builds a fresh list on each call, global recipes first and learned ones after, so
			// callers can change it without affecting either source.
			List<CraftingRecipe> recipes = new List<CraftingRecipe>( InfoManager.GetCraftingRecipes() );
			
			recipes.AddRange( m_pLearnedCraftRecipes );

			return recipes;
		}

		/// <summary>
		/// Данные для крафта
		/// </summary>
		/// <param name="recipe"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool GetCraftingData( CraftingRecipe recipe, out CraftingData data )
		{
			// Fills one CraftingIngredient per recipe resource, in recipe order, and sets
			// maxQuantity from what the inventory holds. Always returns true.
			data = new CraftingData();
			data.ingredients = new List<CraftingIngredient>();
			// maxQuantity starts at 1 and is only lowered by Mathf.Min, so it ends as 0 or 1.
			// Example: 7 held and 3 needed give 7 / 3 = 2 and Min(1, 2) = 1; 2 held give 2 / 3 =
			// 0.
			data.maxQuantity = 1;
			data.recipe = recipe;

			List<ItemResource> resources = recipe.resources;
			
			for( int i = 0; i < resources.Count; i++ )
			{
				List<InventoryItem> items;
				// Counts matching items whether rotten or not; qty is the total quantity and items
				// the stacks found.
				int qty = inventory.FindAll( resources[i].item, out items, RottenType.Both );
				
				if( !items.IsEmpty() )
				{
					// Found stacks are attached to the ingredient; qty / quantity is integer
					// division.
					data.ingredients.Add( new CraftingIngredient( items, qty, resources[i].quantity ) );
					data.maxQuantity = Mathf.Min( data.maxQuantity, qty / resources[i].quantity );
				}
				else
				{
					// No stacks found: the ingredient records only the item and the required
					// amount, and maxQuantity drops to 0 for the whole recipe.
					data.ingredients.Add( new CraftingIngredient( resources[i].item, resources[i].quantity ) );
					data.maxQuantity = 0;
				}
			}
			
			return true;
		}
		#endregion

		#region updaters
		//Изменения в инвентаре
		public override void OnRemoveInventoryItems( List<InventoryItem> items )
		{
			// After the base class handles the change, the active weapon's counter is refreshed
			// and ON_CHANGE_ACTIVE_WEAPON is sent.
			base.OnRemoveInventoryItems( items );

			UpdateActiveWeapon();
		}

		//Изменения в инвентаре
		public override void OnUpdateInventoryItems( List<InventoryItem> items )
		{
			// Same refresh as on removal, for items that changed.
			base.OnUpdateInventoryItems( items );

			UpdateActiveWeapon();
		}

		/// <summary>
		/// Был нанесён удар в рукопашной
		/// </summary>
		public void OnMeleeAttack()
		{
			// An equipped weapon costs its own staminaConsumption; no active slot, or an empty
			// one, costs the fixed melee constant. Stamina is not clamped here and can go below
			// zero; Update clamps it only when it next drains or regenerates it.
			if( m_pActiveWeapon != null && m_pActiveWeapon.item != null )
				m_pStamina -= m_pActiveWeapon.weaponData.staminaConsumption;
			else
				m_pStamina -= Consts.C_STAMINA_MELEE_CONSUMPTION;

			// Delays regeneration by C_STAMINA_COOLDOWN from now.
			UpdateStaminaCooldown();
		}

		/// <summary>
		/// Был совершён прыжок
		/// </summary>
		public void OnJump()
		{
			// Same unclamped subtraction as OnMeleeAttack.
			m_pStamina -= Consts.C_STAMINA_JUMP_CONSUMPTION;

			UpdateStaminaCooldown();
		}
		#endregion

		#region update player
		/// <summary>
		/// Обновить счётчик текущего оружия
		/// </summary>
		public void UpdateActiveWeapon()
		{
			// Refreshes the counter of the active weapon's data, then notifies the Player entity.
			// Any exception thrown while emitting the signal is caught and ignored.
			if( m_pActiveWeapon != null && m_pActiveWeapon.weaponData != null )
				m_pActiveWeapon.weaponData.UpdateCounter();
			
			try
			{
				if( player != null )
					player.EmitSignal( Player.ON_CHANGE_ACTIVE_WEAPON );
			}
			catch {}
		}
		#endregion

		#region chea7ter
		/// <summary>
		/// Создать профиль пули для оружия
		/// </summary>
		/// <param name="weapon">Оружие</param>
		/// <returns>Профиль пули/дроби</returns>
		public override BulletData CreateBulletData( WeaponItemData weapon )
		{
			// Builds a bullet entity from the weapon's ammo bullet info and copies accuracy, range
			// and speed from the weapon info into it.
			if( weapon == null )
				return null;

			BulletData bullet = ObjectTools.CreateBaseEntityData( weapon.ammoInfo.bulletInfo ) as BulletData;

			// Damage comes from the damage property, which is computed from the active weapon slot
			// and skills rather than from the weapon argument.
			float dmg = damage;

			// Multi-shot weapons split damage evenly: 30 damage over 6 bullets gives 5 per bullet.
			bullet.damage = weapon.multiBullets ? ( dmg / weapon.multiBulletsCount ) : dmg;
			bullet.accuracy = weapon.weaponInfo.accuracy;
			bullet.accuracyMax = weapon.weaponInfo.accuracyMax;
			bullet.range = weapon.weaponInfo.range;
			bullet.speed = weapon.weaponInfo.bulletSpeed;

			bullet.pushBodyForce = weapon == null ? meleePushBodyForce : weapon.pushBodyForce;
			// The push radius comes from the character's melee hit radius.
			bullet.pushBodyRadius = chrInfo.meleePivotHitRadius;

			return bullet;
		}

		/// <summary>
		/// Излечиться
		/// </summary>
		public void CheatingHeal()
		{
			// Resets every condition to 1.0, stamina and health to their maxima, then reports each
			// condition as changed.
			m_pBleeding = 1.0f;
			m_pBurns = 1.0f;
			m_pDehydration = 1.0f;
			m_pFatigue = 1.0f;
			m_pFractures = 1.0f;
			m_pHunger = 1.0f;
			m_pPoisoning = 1.0f;
			m_pTemperature = 1.0f;
			m_pStamina = m_pMaxStamina;
			health = maxHealth;
			
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "bleeding" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "burns" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "dehydration" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "fatigue" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "fractures" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "hunger" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "poisoning" );
			player.EmitSignal( Player.ON_CHANGE_CONDITION, "temperature" );
		}

		/// <summary>
		/// Вкл/Выкл Режим бога
		/// </summary>
		/// <param name="immortality"></param>
		public void SetImmortality( bool immortality )
		{
			// Read by Update and ReceiveDamage, which then hold health at 0.1 instead of zero.
			m_pImmortal = immortality;
		}
		#endregion

		/// <summary>
		/// Использовать предмет
		/// </summary>
		/// <param name="item">Предмет</param>
		/// <returns>Предмет использован</returns>
		public override bool UseItem( InventoryItem item )
		{
			// Applies a usable item's deltas to conditions, stamina and health, consumes one unit,
			// and signals the change. Returns false for non-usable items or when the item data is
			// not UsableItemData.
			if( !item.isUsable )
				return false;

			UsableItemData data = item.data as UsableItemData;

			if( data != null )
			{
				// Rotten items apply their spoiled* deltas instead of the normal ones. Deltas are
				// added, so negative values worsen a condition. Example: hunger 0.6 plus 0.3 gives
				// 0.9, while 0.9 plus 0.3 clamps to 1.0.
				if( data.isRotten )
				{
					m_pBleeding = Mathf.Clamp01( m_pBleeding + data.spoiledBleeding );
					m_pBurns = Mathf.Clamp01( m_pBurns + data.spoiledBurns );
					m_pDehydration = Mathf.Clamp01( m_pDehydration + data.spoiledDehydration );
					m_pFatigue = Mathf.Clamp01( m_pFatigue + data.spoiledFatigue );
					m_pFractures = Mathf.Clamp01( m_pFractures + data.spoiledFractures );
					m_pHunger = Mathf.Clamp01( m_pHunger + data.spoiledHunger );
					m_pPoisoning = Mathf.Clamp01( m_pPoisoning + data.spoiledPoisoning );
					m_pTemperature = Mathf.Clamp01( m_pTemperature + data.spoiledTemperature );
					// Stamina and health clamp to their own maxima rather than to 1.
					m_pStamina = Mathf.Clamp( m_pStamina + data.spoiledStamina, 0.0f, m_pMaxStamina );
					health = Mathf.Clamp( m_pHealth + data.spoiledHealth, 0.0f, maxHealth );
				}
				else
				{
					m_pBleeding = Mathf.Clamp01( m_pBleeding + data.bleeding );
					m_pBurns = Mathf.Clamp01( m_pBurns + data.burns );
					m_pDehydration = Mathf.Clamp01( m_pDehydration + data.dehydration );
					m_pFatigue = Mathf.Clamp01( m_pFatigue + data.fatigue );
					m_pFractures = Mathf.Clamp01( m_pFractures + data.fractures );
					m_pHunger = Mathf.Clamp01( m_pHunger + data.hunger );
					m_pPoisoning = Mathf.Clamp01( m_pPoisoning + data.poisoning );
					m_pTemperature = Mathf.Clamp01( m_pTemperature + data.temperature );
					m_pStamina = Mathf.Clamp( m_pStamina + data.stamina, 0.0f, m_pMaxStamina );
					health = Mathf.Clamp( m_pHealth + data.health, 0.0f, maxHealth );
				}

				// Breakable items go through ItemTools.BreakItem with a count of one, and its
				// remains output is not used here; other items lose one unit of quantity.
				if( item.isBreakable )
				{
					List<InventoryItem> remains;
					ItemTools.BreakItem( item, 1, out remains );
				}
				else
				{
					data.DecreaseQuantity( 1 );
				}
				
				// Refreshes the item after its quantity changed.
				item.Update();
				
				if( player != null )
				{
					// ON_USE_ITEM carries the item data and is sent before the per-condition
					// signals.
					player.EmitSignal( Player.ON_USE_ITEM, new Value( data ) );

					// ON_CHANGE_CONDITION fires only for conditions this item actually changes.
					if( data.isRotten )
					{
						if( data.spoiledBleeding != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "bleeding" );

						if( data.spoiledBurns != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "burns" );

						if( data.spoiledDehydration != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "dehydration" );

						if( data.spoiledFatigue != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "fatigue" );

						if( data.spoiledFractures != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "fractures" );

						if( data.spoiledHunger != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "hunger" );

						if( data.spoiledPoisoning != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "poisoning" );

						if( data.spoiledTemperature != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "temperature" );
					}
					else
					{
						if( data.bleeding != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "bleeding" );

						if( data.burns != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "burns" );

						if( data.dehydration != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "dehydration" );

						if( data.fatigue != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "fatigue" );

						if( data.fractures != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "fractures" );

						if( data.hunger != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "hunger" );

						if( data.poisoning != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "poisoning" );

						if( data.temperature != 0.0f )
							player.EmitSignal( Player.ON_CHANGE_CONDITION, "temperature" );
					}
				}
				
				return true;
			}

			return false;
		}

		#region update chrs
		/// <summary>
		/// Обновить сущность
		/// </summary>
		public override void Update()
		{
			// One logic tick: conditions decay, temperature is computed and smoothed, stamina
			// drains or regenerates, health drops by the stage of each condition, and stage
			// changes are signalled. Nothing after the base update runs once the character is
			// dead.
			base.Update();

			//Если мёртв, то дальше проверять нет необходимости
			if( isDead )
				return;

			//Старые значения состояний
			byte oldBleedingType = bleedingType;
			// Condition stages are captured before this tick changes anything, so that
			// ON_CHANGE_CONDITION is sent only for conditions whose stage actually changed.
			byte oldBurnsType = burnsType;
			byte oldDehydrationType = dehydrationType;
			byte oldFatigueType = fatigueType;
			byte oldFracturesType = fracturesType;
			byte oldHungerType = hungerType;
			byte oldPoisoningType = poisoningType;
			byte oldTemperatureType = temperatureType;

			//Состояния
			//Усталость
			if( SceneManager.instance.isResting )
			{
				// Fatigue recovers while resting and drains otherwise. Endurance shifts the time
				// argument, subtracted with the y factor while resting and added with the x factor
				// otherwise. At poisoning stage 3 an extra drain from
				// influencePoisoningFatigueTime applies in both cases.
				m_pFatigue = Mathf.Clamp01( m_pFatigue +
					Tools.DeltaValue01( fatigueRestingTime - playerInfo.enduranceSkillFactor.y * endurance, CoreManager.logicDeltaTime ) -
					( poisoningType == 3 ? Tools.DeltaValue01( influencePoisoningFatigueTime.y, CoreManager.logicDeltaTime ) : 0.0f ) );
			}
			else
			{
				m_pFatigue = Mathf.Clamp01( m_pFatigue -
					Tools.DeltaValue01( fatigueTime + playerInfo.enduranceSkillFactor.x * endurance, CoreManager.logicDeltaTime ) -
					( poisoningType == 3 ? Tools.DeltaValue01( influencePoisoningFatigueTime.x, CoreManager.logicDeltaTime ) : 0.0f ) );
			}

			//Голод
			if( SceneManager.instance.isResting )
			{
				// Hunger always drains; while resting the drain is scaled by hungerRestingFactor.
				// Endurance adds to the time argument, with the y factor while resting and x
				// otherwise.
				m_pHunger = Mathf.Clamp01( m_pHunger -
					hungerRestingFactor * Tools.DeltaValue01( hungerTime + playerInfo.enduranceSkillFactor.y * endurance, CoreManager.logicDeltaTime ) );
			}
			else
			{
				m_pHunger = Mathf.Clamp01( m_pHunger -
					Tools.DeltaValue01( hungerTime + playerInfo.enduranceSkillFactor.x * endurance, CoreManager.logicDeltaTime ) );
			}

			//Жажда
			if( SceneManager.instance.isResting )
			{
				// Dehydration follows the hunger pattern with dehydrationRestingFactor, plus an
				// extra poisoning stage 3 drain from influencePoisoningDehydrationTime.
				m_pDehydration = Mathf.Clamp01( m_pDehydration -
					dehydrationRestingFactor * Tools.DeltaValue01( dehydrationTime + playerInfo.enduranceSkillFactor.y * endurance, CoreManager.logicDeltaTime ) -
					( poisoningType == 3 ? Tools.DeltaValue01( influencePoisoningDehydrationTime.y, CoreManager.logicDeltaTime ) : 0.0f ) );
			}
			else
			{
				m_pDehydration = Mathf.Clamp01( m_pDehydration -
					Tools.DeltaValue01( dehydrationTime + playerInfo.enduranceSkillFactor.x * endurance, CoreManager.logicDeltaTime ) -
					( poisoningType == 3 ? Tools.DeltaValue01( influencePoisoningDehydrationTime.x, CoreManager.logicDeltaTime ) : 0.0f ) );
			}
			
			//Температура
			//Температура среды
			float st = Mathf.Min( WeatherManager.temperature, Consts.C_MAX_WEATHER_TEMP );

			// The surrounding temperature st starts from the weather capped at C_MAX_WEATHER_TEMP,
			// then adds the average of the active floors when on a floor and the vehicle bonus
			// when inside one.
			if( player.floor != null )
				st += Tools.CalcAverageTemperature( player.activedFloors );
			
			if( player.isInVehicle )
				st += player.parentVehicle.temperatureBonus;

			//Суммируем все источники бонусов и штрафов к температуре
			m_pOTB = 0.0f;
			// Expired sources are gathered here and removed after the loop, because removing
			// entries from a Dictionary while enumerating it throws.
			List<Entity> failures = new List<Entity>();

			foreach( var item in m_pTemperatureSources )
			{
				float bonus;

				// A source hit within the last two frames counts in full. Older ones fade
				// linearly: the stored logicTime is the last hit plus C_HEAT_FADE_TIME, so halfway
				// through that window the bonus is halved, and once it passes the source is
				// dropped.
				if( CoreManager.frame - item.Value.frame <= 2 )
				{
					bonus = item.Value.temperatureBonus;
				}
				else
				{
					if( item.Value.logicTime < CoreManager.logicTime )
					{
						failures.Add( item.Key );

						continue;
					}

					bonus = item.Value.temperatureBonus * Mathf.Clamp01( (item.Value.logicTime - CoreManager.logicTime) / Consts.C_HEAT_FADE_TIME );
				}

				// Bonuses of opposite sign add, while same-sign ones keep only the strongest.
				// Mathf.Sign(0) is 1, so a first positive bonus is taken by Max and a first
				// negative one is added. Example, in order +5, +3, -2: 5, 5, 3. Order matters: -2,
				// +5, +3 gives -2, 3, 3.
				if( Mathf.Sign( bonus ) != Mathf.Sign( m_pOTB ) )
				{
					m_pOTB += bonus;
				}
				else
				{
					m_pOTB = bonus >= 0 ? Mathf.Max( m_pOTB, bonus ) : Mathf.Min( m_pOTB, bonus );
				}
			}

			//Удаляем все источники, на которые больше не действует температура
			if( failures.Count > 0 )
			{
				for( int i = 0; i < failures.Count; i++ )
				{
					m_pTemperatureSources.Remove( failures[i] );
				}
			}

			st += m_pOTB;
			
			// Stored before activity and clothing are added, so surroundTemperature covers
			// environment and heat sources only.
			m_pSurroundTemperature = st;

			//Температура от активности
			if( player.isRunning )
			{
				// Running warms the player, drains stamina and resets the regeneration cooldown.
				st += playerInfo.runTemperatureBonus;

				// Uses CoreManager.deltaTime, while the condition code uses logicDeltaTime.
				m_pStamina = Mathf.Clamp( m_pStamina - Consts.C_STAMINA_RUN_CONSUMPTION * CoreManager.deltaTime, 0.0f, m_pMaxStamina );

				UpdateStaminaCooldown();
			}
			else if( player.isJumping || player.isInMeleeAttack )
			{
				// Jumps and attacks pay their stamina in OnJump and OnMeleeAttack; here they only
				// keep regeneration delayed.
				UpdateStaminaCooldown();
			}
			else if( CoreManager.time > m_pStaminaCooldownTime )
			{
				// Otherwise stamina regenerates, but only after the cooldown time has passed.
				m_pStamina = Mathf.Clamp( m_pStamina + Consts.C_STAMINA_RESTORATION * CoreManager.deltaTime, 0.0f, m_pMaxStamina );
			}

			//Температура от одежды
			if( m_pArmorHeadSlot.isEquiped )
				st += m_pArmorHeadSlot.armorData.temperatureBonus;

			// Equipped head and body armor each add their temperature bonus; the threshold and the
			// resistance skill term are then applied.
			if( m_pArmorBodySlot.isEquiped )
				st += m_pArmorBodySlot.armorData.temperatureBonus;

			//Отнимаем порог
			st -= temperatureThreshold;

			//Температура от выносливости
			st += playerInfo.resistanceTemperatureMultiplierSkillFactor * resistance;

			//Интерполируем температуру
			temperatureMultiplier = Mathf.Lerp( temperatureMultiplier, st, CoreManager.logicDeltaTime * 0.3f );

			//Вычисляем множитель изменения здоровья в зависимости от температуры
			float v = m_pTemperatureMultiplier;

			// v is the smoothed multiplier, which Lerp moves toward st by logicDeltaTime * 0.3 of
			// the gap per tick (3% at a logic delta of 0.1). A positive drive is scaled by 8, so
			// for equal magnitude m_pTemperature moves eight times as much upward as downward;
			// Mathf.Sign(0) is 1, but 0 * 8 stays 0.
			if( Mathf.Sign( v ) > 0.0f )
				v *= 8;

			//Температура
			m_pTemperature = Mathf.Clamp01( m_pTemperature + Tools.DeltaValue01( temperatureTime, CoreManager.logicDeltaTime ) * v );
			
			//Здоровье
			float dh = 0.0f;
			// Health loss per tick: each condition's stage picks the x, y or z rate from its
			// influence vector, and stage 0 adds none. Fractures and fatigue are not in this sum;
			// they act through defence and melee penalties.
			dh += Tools.DeltaValue( 100.0f, GetInfluenceValue( influenceBleedingHealthTime, bleedingType ), CoreManager.logicDeltaTime );
			dh += Tools.DeltaValue( 100.0f, GetInfluenceValue( influenceBurnsHealthTime, burnsType ), CoreManager.logicDeltaTime );
			dh += Tools.DeltaValue( 100.0f, GetInfluenceValue( influenceDehydrationHealthTime, dehydrationType ), CoreManager.logicDeltaTime );
			dh += Tools.DeltaValue( 100.0f, GetInfluenceValue( influenceHungerHealthTime, hungerType ), CoreManager.logicDeltaTime );
			dh += Tools.DeltaValue( 100.0f, GetInfluenceValue( influencePoisoningHealthTime, poisoningType ), CoreManager.logicDeltaTime );
			dh += Tools.DeltaValue( 100.0f, GetInfluenceValue( influenceTemperatureHealthTime, temperatureType ), CoreManager.logicDeltaTime );

			//Лечение во время отдыха
			if( Difficulty.Easy == m_pDifficulty && SceneManager.instance.isResting )
				dh -= Tools.DeltaValue( 100.0f, healthRestingInHour, CoreManager.logicDeltaTime );

			// On Easy, resting first subtracts healthRestingInHour from the loss, which can turn
			// it negative and heal. dh then becomes the new health: health 50 with a loss of 0.4
			// gives 49.6. A result at or below zero becomes 0, or 0.1 when immortal.
			dh = m_pHealth - dh;

			if( dh <= 0.0f )
			{
				if( m_pImmortal )
					dh = 0.1f;
				else
					dh = 0.0f;
			}

			// Assigned through the health property rather than the field.
			health = dh;
			
			//Обратная связь игроку
			if( player != null )
			{
				if( oldBleedingType != bleedingType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "bleeding" );

				if( oldBurnsType != burnsType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "burns" );

				if( oldDehydrationType != dehydrationType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "dehydration" );

				if( oldFatigueType != fatigueType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "fatigue" );

				if( oldFracturesType != fracturesType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "fractures" );

				if( oldHungerType != hungerType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "hunger" );

				if( oldPoisoningType != poisoningType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "poisoning" );

				if( oldTemperatureType != temperatureType )
					player.EmitSignal( Player.ON_CHANGE_CONDITION, "temperature" );
			}
		}

		/// <summary>
		/// Обновить время задержки восстановления выносливости
		/// </summary>
		public void UpdateStaminaCooldown()
		{
			// Regeneration restarts C_STAMINA_COOLDOWN after the most recent exertion.
			m_pStaminaCooldownTime = CoreManager.time + Consts.C_STAMINA_COOLDOWN;
		}
		#endregion
		
		#region utils
		/// <summary>
		/// Thresholds are strict, so 0.2 gives stage 3, 0.6 gives stage 1, and exactly 0.75 gives
		/// stage 0.
		/// </summary>
		public static byte GetConditionTypeByValue( float v )
		{
			if( v < 0.25f )
				return 3;
			else if( v < 0.5f )
				return 2;
			else if( v < 0.75f )
				return 1;
			
			return 0;
		}

		/// <summary>
		/// Picks the x, y or z component for stages 1, 2 or 3; stage 0 or any other value gives 0.
		/// </summary>
		public static float GetInfluenceValue( Vector3 values, byte influenceType )
		{
			if( influenceType == 1 )
				return values.x;
			else if( influenceType == 2 )
				return values.y;
			else if( influenceType == 3 )
				return values.z;
			
			return 0.0f;
		}
		
		/// <summary>
		/// Converts a raw condition value to its stage first.
		/// </summary>
		public static float GetInfluenceValue( Vector3 values, float stat )
		{
			return GetInfluenceValue( values, GetConditionTypeByValue( stat ) );
		}
		#endregion

		/// <summary>
		/// Получение урона
		/// </summary>
		/// <param name="damageData">Профиль урона</param>
		public override void ReceiveDamage( DamageData damageData )
		{
			//Увеличиваем урон в режиме сложности Hard
			if( m_pDifficulty == Difficulty.Hard )
				damageData.damage *= Consts.C_HARD_DAMAGE_MULTIPLIER;
			
			// Hard difficulty has already scaled the damage. Defence is subtracted, but the result
			// never falls below damageAbsorption times the incoming damage. Example: 20 damage,
			// defence 15, absorption 0.3 give max(5, 6) = 6.
			damageData.damage = Mathf.Clamp( damageData.damage - defence, chrInfo.damageAbsorption * damageData.damage, float.MaxValue );

			// The base class applies the reduced damage; immortality then raises health to 0.1 if
			// it reached zero.
			base.ReceiveDamage( damageData );

			//Режим Бога не позволит уменьшить здоровье до нуля
			if( m_pImmortal && m_pHealth <= 0.0f )
				m_pHealth = 0.1f;

			//Наносим урон состояниям
			if( damageData.bleeding != 0.0f )
			{
				// Damage condition values are subtracted, so a positive amount worsens the
				// condition. Each non-zero entry is signalled even when clamping left the value
				// unchanged.
				m_pBleeding = Mathf.Clamp01( m_pBleeding - damageData.bleeding );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "bleeding" );
			}

			if( damageData.burns != 0.0f )
			{
				m_pBurns = Mathf.Clamp01( m_pBurns - damageData.burns );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "burns" );
			}

			if( damageData.dehydration != 0.0f )
			{
				m_pDehydration = Mathf.Clamp01( m_pDehydration - damageData.dehydration );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "dehydration" );
			}

			if( damageData.fatigue != 0.0f )
			{
				m_pFatigue = Mathf.Clamp01( m_pFatigue - damageData.fatigue );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "fatigue" );
			}

			if( damageData.fractures != 0.0f )
			{
				m_pFractures = Mathf.Clamp01( m_pFractures - damageData.fractures );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "fractures" );
			}

			if( damageData.hunger != 0.0f )
			{
				m_pHunger = Mathf.Clamp01( m_pHunger - damageData.hunger );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "hunger" );
			}

			if( damageData.poisoning != 0.0f )
			{
				m_pPoisoning = Mathf.Clamp01( m_pPoisoning - damageData.poisoning );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "poisoning" );
			}

			if( damageData.temperature != 0.0f )
			{
				m_pTemperature = Mathf.Clamp01( m_pTemperature - damageData.temperature );
				player.EmitSignal( Player.ON_CHANGE_CONDITION, "temperature" );
			}
		}

		/// <summary>
		/// Установить источник температурного урона (огонь)
		/// </summary>
		/// <param name="hit"></param>
		public void SetTemperatureSource( HitData hit )
		{
			// Registers or refreshes a heat source from a hit, keyed by hit.sender; Update reads
			// these to build m_pOTB. Hits without damage data are ignored.
			if( hit == null || hit.damageData == null )
				return;
			
			//Эм.... мы не знаем о том, будет ли наносится урон в последующих кадрах, поэтому добавляем
			//ещё 3 секунды.
			float ltime = CoreManager.logicTime + Consts.C_HEAT_FADE_TIME;

			//Добавляем или изменяем источник
			if( m_pTemperatureSources.ContainsKey( hit.sender ) )
			{
				// A repeat hit with a near-zero bonus removes the source at once, while a first
				// hit is added whatever its bonus.
				if ( Mathf.Approximately( hit.damageData.temperatureBonus, 0.0f ) ) {
					m_pTemperatureSources.Remove( hit.sender );
				} else {
					// Refreshing resets both the fade end time and the hit frame, so the source
					// counts in full again.
					m_pTemperatureSources[hit.sender] = new TemperatureHitData( hit.damageData.temperatureBonus, ltime, CoreManager.frame );
				}
			}
			else
			{
				m_pTemperatureSources.Add( hit.sender, new TemperatureHitData( hit.damageData.temperatureBonus, ltime, CoreManager.frame ) );
			}
		}

		#region chr properties
		public override int carriedWeight
		{
			get {
				// Easy keeps the base capacity; other difficulties halve it with integer division
				// (25 becomes 12). Equipped bags and strength then add on, with the strength term
				// truncated to int.
				int tmp = ( Difficulty.Easy == m_pDifficulty ? base.carriedWeight : base.carriedWeight / 2 );

				for( int i = 0; i < m_pBags.Length; i++ )
				{
					if( m_pBags[i].isEquiped )
						tmp += m_pBags[i].itemData.carriedWeight;
				}

				tmp += (int) ( playerInfo.strengthWeightSkillFactor * strength );

				return tmp;
			}
		}
		#endregion

		#region additional properties
		/// <summary>
		/// Температура
		/// </summary>
		public float temperatureThreshold
		{
			get { return playerInfo.temperatureThreshold; }
		}
		
		/// <summary>
		/// Множитель температуры - у игрока может меняться
		/// </summary>
		public float temperatureMultiplier
		{
			get { return m_pTemperatureMultiplier; }
			protected set { m_pTemperatureMultiplier = value; }
		}
		
		/// <summary>
		/// Температура окружжения и одежды
		/// </summary>
		public float surroundTemperature
		{
			get { return m_pSurroundTemperature; }
		}

		/// <summary>
		/// Множитель начальной защиты
		/// </summary>
		public override float defenceFactor
		{
			// Both factors are fixed at 1 for the player, so damage works out to d * (1 + s).
			get { return 1.0f; }
		}
		
		/// <summary>
		/// Множитель начального урона
		/// </summary>
		public override float damageFactor
		{
			get { return 1.0f; }
		}

		/// <summary>
		/// Защита
		/// </summary>
		public override float defence
		{
			get {
				// Base defence plus equipped armor, scaled up by the armor skill and down by
				// armorAffection for each of burns, fractures and fatigue at stage 3. Example:
				// armorAffection 0.2 with two of them at stage 3 gives p = 0.6.
				float d = chrInfo.defence;
				
				if( m_pArmorBodySlot.isEquiped )
					d += m_pArmorBodySlot.armorData.defence;

				if( m_pArmorHeadSlot.isEquiped )
					d += m_pArmorHeadSlot.armorData.defence;
				
				float p = 1.0f;

				if( burnsType == 3 )
					p -= armorAffection;

				if( fracturesType == 3 )
					p -= armorAffection;

				if( fatigueType == 3 )
					p -= armorAffection;

				return d * ( 1.0f + chrInfo.defenceSkillFactor * armor ) * p;
			}
		}
		
		/// <summary>
		/// Урон без оружия
		/// </summary>
		public override float unarmedDamage
		{
			get { return chrInfo.unarmedDamage; }
		}

		/// <summary>
		/// Урон
		/// </summary>
		public override float damage
		{
			get {
				// d is the base damage and s the skill bonus; the result is d * (1 + s *
				// damageFactor). Example: d 10, s 0.5, damageFactor 1 give 15.
				float d = 0.0f;
				float s = 0.0f;

				if( m_pActiveWeapon != null )
				{
					d = m_pActiveWeapon.weaponData.damage;

					// Weapon classes not listed leave s at 0, so damage is the weapon's own value.
					switch( m_pActiveWeapon.weaponData.weaponClass )
					{
						//Биооружие
						case Types.WEAPON_CLASS_BIO:
							s = playerInfo.bioSkillFactor * bioWeapon;
							break;
						//Огнестрельное
						case Types.WEAPON_CLASS_FIREARM:
							s = playerInfo.firearmSkillFactor * firearmWeapon;
							break;
						//Рукопашное
						case Types.WEAPON_CLASS_MELEE:
							// Melee weapons lose meleeAffectionTotal of their base damage, and
							// strength adds to their skill bonus.
							d *= 1.0f - meleeAffectionTotal;
							s = playerInfo.meleeSkillFactor * meleeWeapon + playerInfo.strengthMeleeSkillFactor * strength;
							break;
						//Техническое
						case Types.WEAPON_CLASS_TECH:
							s = playerInfo.techSkillFactor * techWeapon;
							break;
						//Взрывчатое
						case Types.WEAPON_CLASS_EXPLOSIVES:
							s = playerInfo.explosivesSkillFactor * explosives;
							break;
					}
				}
				else
				{
					// With no active weapon slot the character's unarmedDamage is used, with the
					// same melee penalty and the unarmed and strength skills.
					d = unarmedDamage * ( 1.0f - meleeAffectionTotal );
					s = playerInfo.unarmedSkillFactor * unarmed + playerInfo.strengthUnarmedSkillFactor * strength;
				}

				return d + d * s * damageFactor;
			}
		}

		/// <summary>
		/// Дистанция до которой будут слышать игрока при ударах
		/// </summary>
		public override float attackNoiseDistance
		{
			get {
				// An active weapon's own noise distance replaces the character's.
				if( m_pActiveWeapon != null )
					return m_pActiveWeapon.weaponData.noiseDistance;
					
				return chrInfo.noiseDistance;
			}
		}

		/// <summary>
		/// Тип вооружения
		/// </summary>
		public override ArmedType armedType
		{
			get {
				if( m_pActiveWeapon != null )
				{
					// Any weapon type other than WEAPON_MELEE counts as a bullet weapon.
					if( m_pActiveWeapon.weaponData.weaponType == Types.WEAPON_MELEE )
						return ArmedType.Melee;
					else
						return ArmedType.BulletWeapon;
				}
				
				return ArmedType.Unarmed;
			}
		}

		public override float meleeAttackAngle
		{
			get { return chrInfo.meleeAttackAngle; }
		}
		
		public override float meleeAttackRange
		{
			get { return chrInfo.meleeAttackRange; }
		}
		
		public override float meleeHitRange
		{
			get {
				// A melee weapon can only extend the hit range, never shorten it.
				float v = chrInfo.meleeHitRange;

				if( m_pActiveWeapon != null && m_pActiveWeapon.weaponData.weaponType == Types.WEAPON_MELEE )
					v = Mathf.Max( v, m_pActiveWeapon.weaponData.range );
					
				return v;
			}
		}
		#endregion
		
		#region getters and setters (player)
		//Информация о игроке
		public PlayerInfo playerInfo
		{
			// Cast of entityInfo; null if it is another type.
			get { return entityInfo as PlayerInfo; }
		}
		
		//Пол
		public Sex sex
		{
			get { return playerInfo.sex; }
		}

		//Объект
		public Player player
		{
			get { return entity as Player; }
		}
		
		//Здоровье
		public override float health
		{
			get { return base.health; }
			set{ base.health = value; }
		}

		//Максимальное здоровье
		public override float maxHealth
		{
			// Max health comes from chrInfo, while the constructor seeds health from
			// PlayerInfo.maxHealth.
			get { return chrInfo.maxHealth; }
		}

		//Дистанция слышимости
		public float hearingRange
		{
			// Base hearing range plus a linear bonus per hearing level.
			get { return playerInfo.hearingRange + playerInfo.hearingSkillFactor * hearing; }
		}
		
		//Рюкзаки
		public InventorySlot bag1Slot
		{
			get { return m_pBags[0]; }
		}
		
		public InventorySlot bag2Slot
		{
			get { return m_pBags[1]; }
		}
		
		public InventorySlot bag3Slot
		{
			get { return m_pBags[2]; }
		}

		/// <summary>
		/// Текущее оружие
		/// </summary>
		public InventorySlot activeWeapon
		{
			get { return m_pActiveWeapon; }
			// Setting the active weapon immediately refreshes its counter and signals the change.
			set{ m_pActiveWeapon = value; UpdateActiveWeapon(); } 
		}

		/// <summary>
		/// Текущий предмет
		/// </summary>
		public InventorySlot activeItem
		{
			// Reading can change state: when the chosen slot is empty, the first filled slot is
			// returned and becomes the choice. Example: choice 2 with slot 2 empty and slot 1
			// filled returns item1Slot and sets the choice to 1. Null when both are empty, leaving
			// the index unchanged.
			get {
				if( m_pActiveItem == 1 && item1Slot.isEquiped )
					return item1Slot;
				else if( m_pActiveItem == 2 && item2Slot.isEquiped )
					return item2Slot;
				else if( item1Slot.isEquiped )
				{
					m_pActiveItem = 1;
					return item1Slot;
				}
				else if( item2Slot.isEquiped )
				{
					m_pActiveItem = 2;
					return item2Slot;
				}
				
				return null;
			}
			// The requested slot is used only if it holds an item. Otherwise the first filled slot
			// is chosen, and 0 if none. ON_CHANGE_USE_ITEM is always sent.
			set {
				if( value == item1Slot && item1Slot.isEquiped )
					m_pActiveItem = 1;
				else if( value == item2Slot && item2Slot.isEquiped )
					m_pActiveItem = 2;
				else if( item1Slot.isEquiped )
					m_pActiveItem = 1;
				else if( item2Slot.isEquiped )
					m_pActiveItem = 2;
				else
					m_pActiveItem = 0;

				if( player != null )
					player.EmitSignal( Player.ON_CHANGE_USE_ITEM );
			}
		}

		/// <summary>
		/// Изученные рецепты для крафта
		/// </summary>
		public List<CraftingRecipe> learnedCraftRecipes
		{
			// Returns the held list itself, so changes made through it are what Serialize saves.
			get { return m_pLearnedCraftRecipes; }
		}

		public string parentEntityUid
		{
			get { return m_pParentEntityUid; }
			// Null becomes an empty string, so Serialize always writes a string.
			set { m_pParentEntityUid = value ?? string.Empty; }
		}
		#endregion
		
		#region player present condition
		/// <summary>
		/// Запас выносливости
		/// </summary>
		public float maxStamina
		{
			get { return m_pMaxStamina; }
		}

		/// <summary>
		/// Текущая выносливость
		/// </summary>
		public float stamina
		{
			get { return m_pStamina; }
		}

		/// <summary>
		/// Кровопотеря
		/// </summary>
		public float bleeding
		{
			get { return m_pBleeding; }
		}
		
		/// <summary>
		/// Ожоги
		/// </summary>
		public float burns
		{
			get { return m_pBurns; }
		}

		/// <summary>
		/// Обезвоживание
		/// </summary>
		public float dehydration
		{
			get { return m_pDehydration; }
		}
		
		/// <summary>
		/// Уставший
		/// </summary>
		public float fatigue
		{
			get { return m_pFatigue; }
		}
		
		/// <summary>
		/// Сломанные кости
		/// </summary>
		public float fractures
		{
			get { return m_pFractures; }
		}

		/// <summary>
		/// Голод
		/// </summary>
		public float hunger
		{
			get { return m_pHunger; }
		}

		/// <summary>
		/// Отравленный
		/// </summary>
		public float poisoning
		{
			get { return m_pPoisoning; }
		}
		
		/// <summary>
		/// Температура
		/// </summary>
		public float temperature
		{
			get { return m_pTemperature; }
		}

		/// <summary>
		/// Темп голода
		/// </summary>
		public float hungerTime
		{
			get { return playerInfo.hungerTime; }
		}

		/// <summary>
		/// Темп жажды
		/// </summary>
		public float dehydrationTime
		{
			get { return playerInfo.dehydrationTime; }
		}
		
		/// <summary>
		/// Темп голода во время отдыха
		/// </summary>
		public float hungerRestingFactor
		{
			get { return playerInfo.hungerRestingFactor; }
		}

		/// <summary>
		/// Темп жажды во время отдыха
		/// </summary>
		public float dehydrationRestingFactor
		{
			get { return playerInfo.dehydrationRestingFactor; }
		}

		/// <summary>
		/// Темп устали
		/// </summary>
		public float fatigueTime
		{
			get { return playerInfo.fatigueTime; }
		}

		/// <summary>
		/// Темп устали во время отдыха
		/// </summary>
		public float fatigueRestingTime
		{
			get { return playerInfo.fatigueRestingTime; }
		}

		/// <summary>
		/// Темп температуры
		/// </summary>
		public float temperatureTime
		{
			get { return playerInfo.temperatureTime; }
		}
		
		/// <summary>
		/// Лечение состояний во время отдыха
		/// </summary>
		public float healthRestingInHour
		{
			get { return playerInfo.healthRestingInHour; }
		}

		/// <summary>
		/// Влияния состояния на здоровье (голод)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 influenceHungerHealthTime
		{
			get { return playerInfo.influenceHungerHealthTime; }
		}

		/// <summary>
		/// Влияния состояния на здоровье (жажда)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 influenceDehydrationHealthTime
		{
			get { return playerInfo.influenceDehydrationHealthTime; }
		}

		/// <summary>
		/// Влияния состояния на здоровье (кровотечение)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 influenceBleedingHealthTime
		{
			get { return playerInfo.influenceBleedingHealthTime; }
		}

		/// <summary>
		/// Влияния состояния на здоровье (отравление)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 influencePoisoningHealthTime
		{
			get { return playerInfo.influencePoisoningHealthTime; }
		}

		/// <summary>
		/// Влияния состояния на здоровье (ожоги)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 influenceBurnsHealthTime
		{
			get { return playerInfo.influenceBurnsHealthTime; }
		}

		/// <summary>
		/// Влияния состояния на здоровье (температура)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 influenceTemperatureHealthTime
		{
			get { return playerInfo.influenceTemperatureHealthTime; }
		}

		/// <summary>
		/// Урон отравления по состоянию Жажда в секунду
		/// </summary>
		public Vector2 influencePoisoningDehydrationTime
		{
			get { return playerInfo.influencePoisoningDehydrationTime; }
		}

		/// <summary>
		/// Урон отравления по состоянию Уставший в секунду
		/// </summary>
		public Vector2 influencePoisoningFatigueTime
		{
			get { return playerInfo.influencePoisoningFatigueTime; }
		}
		
		/// <summary>
		/// Влияния состояния на точность (кровотечение)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 accuracyAffectionBleeding
		{
			get { return playerInfo.accuracyAffectionBleeding; }
		}

		/// <summary>
		/// Влияния состояния на точность (ожоги)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 accuracyAffectionBurns
		{
			get { return playerInfo.accuracyAffectionBurns; }
		}

		/// <summary>
		/// Влияния состояния на точность (уставший)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 accuracyAffectionFatigue
		{
			get { return playerInfo.accuracyAffectionFatigue; }
		}

		/// <summary>
		/// Влияния состояния на точность (сломанные кости)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 accuracyAffectionFractures
		{
			get { return playerInfo.accuracyAffectionFractures; }
		}

		/// <summary>
		/// Влияния состояния на точность (температура)
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 accuracyAffectionTemperature
		{
			get { return playerInfo.accuracyAffectionTemperature; }
		}

		/// <summary>
		/// Влияния состояния на рукопашную
		/// <note>xyz - это 1-е, 2-е и 3-е влияния соответсвенно</note>
		/// </summary>
		public Vector3 meleeAffection
		{
			get { return playerInfo.meleeAffection; }
		}

		/// <summary>
		/// Общее состояние для рукопашной
		/// </summary>
		public float meleeAffectionTotal
		{
			// Sums the meleeAffection component chosen by the stage of burns, fractures and
			// fatigue. Example: vector (0.1, 0.2, 0.3) with burns at stage 1, fractures at 0 and
			// fatigue at 3 gives 0.4.
			get { return GetInfluenceValue( meleeAffection, burnsType ) + GetInfluenceValue( meleeAffection, fracturesType ) + GetInfluenceValue( meleeAffection, fatigueType ); }
		}

		/// <summary>
		/// Ограничение защиты от сломанного состояния
		/// </summary>
		public float armorAffection
		{
			get { return playerInfo.armorAffection; }
		}
		
		/// <summary>
		/// Тип состояния
		/// </summary>
		public byte bleedingType
		{
			// Stage accessors are recomputed from the current value on each read, which lets
			// Update compare stages before and after a tick.
			get { return GetConditionTypeByValue( m_pBleeding ); }
		}
		
		public byte temperatureType
		{
			get { return GetConditionTypeByValue( m_pTemperature ); }
		}
		
		public byte poisoningType
		{
			get { return GetConditionTypeByValue( m_pPoisoning ); }
		}
		
		public byte burnsType
		{
			get { return GetConditionTypeByValue( m_pBurns ); }
		}
		
		public byte fracturesType
		{
			get { return GetConditionTypeByValue( m_pFractures ); }
		}
		
		public byte hungerType
		{
			get { return GetConditionTypeByValue( m_pHunger ); }
		}
		
		public byte dehydrationType
		{
			get { return GetConditionTypeByValue( m_pDehydration ); }
		}
		
		public byte fatigueType
		{
			get { return GetConditionTypeByValue( m_pFatigue ); }
		}
		#endregion
		
		#region player skills
		public byte stealth
		{
			get{ return m_pStealth; }
			// Clamped to 0..10 through Mathf's int overload before the cast back to byte.
			set{ m_pStealth = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte strength
		{
			get{ return m_pStrength; }
			set{ m_pStrength = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte endurance
		{
			get{ return m_pEndurance; }
			// Also recomputes max stamina; current stamina is left as it is.
			set{ m_pEndurance = (byte) Mathf.Clamp( value, 0, 10 ); m_pMaxStamina = playerInfo.baseStamina * ( 1.0f + 0.1f * m_pEndurance ); }
		}
		
		public byte resistance
		{
			get{ return m_pResistance; }
			set{ m_pResistance = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte luck
		{
			get{ return m_pLuck; }
			set{ m_pLuck = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte unarmed
		{
			get{ return m_pUnarmed; }
			set{ m_pUnarmed = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte meleeWeapon
		{
			get{ return m_pMeleeWeapon; }
			set{ m_pMeleeWeapon = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte firearmWeapon
		{
			get{ return m_pFirearmWeapon; }
			set{ m_pFirearmWeapon = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte techWeapon
		{
			get{ return m_pTechWeapon; }
			set{ m_pTechWeapon = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte bioWeapon
		{
			get{ return m_pBioWeapon; }
			set{ m_pBioWeapon = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte explosives
		{
			get{ return m_pExplosives; }
			set{ m_pExplosives = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte armor
		{
			get{ return m_pArmor; }
			set{ m_pArmor = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte crafting
		{
			get{ return m_pCrafting; }
			set{ m_pCrafting = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte picklock
		{
			get{ return m_pLockpick; }
			set{ m_pLockpick = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte intelligence
		{
			get{ return m_pIntelligence; }
			set{ m_pIntelligence = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte vision
		{
			get{ return m_pVision; }
			set{ m_pVision = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte hearing
		{
			get{ return m_pHearing; }
			set{ m_pHearing = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte gathering
		{
			get{ return m_pGathering; }
			set{ m_pGathering = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		public byte building
		{
			get{ return m_pBuilding; }
			set{ m_pBuilding = (byte) Mathf.Clamp( value, 0, 10 ); }
		}
		
		//Дальность видимости
		public override float visionDistance
		{
			// The vision level adds linearly to distance, angle and near radius.
			get{ return chrInfo.visionDistance + playerInfo.visionDistanceSkillFactor * vision; }
		}
		
		//Угол зрения
		public override float visionAngle
		{
			get{ return chrInfo.visionAngle + playerInfo.visionAngleSkillFactor * vision; }
		}
		
		//Радиус ближнего зрения
		public override float visionNearRadius
		{
			get{ return chrInfo.visionNearRadius + playerInfo.visionNearSkillFactor * vision; }
		}
		
		//Шум от движения
		public override Vector3 moveNoise
		{
			get
			{
				Vector3 t = chrInfo.moveNoise;

				// Stealth lowers each noise axis by its own factor, floored at 0 and never above
				// the base value.
				t.x = Mathf.Clamp( t.x - playerInfo.stealthMoveSkillFactor.x * stealth, 0.0f, t.x );
				t.y = Mathf.Clamp( t.y - playerInfo.stealthMoveSkillFactor.y * stealth, 0.0f, t.y );
				t.z = Mathf.Clamp( t.z - playerInfo.stealthMoveSkillFactor.z * stealth, 0.0f, t.z );

				return t;
			}
		}
		#endregion
		
		#region player items
		//Броня тела
		public InventorySlot armorBodySlot
		{
			get { return m_pArmorBodySlot; }
		}
		
		//Броня головы
		public InventorySlot armorHeadSlot
		{
			get { return m_pArmorHeadSlot; }
		}
		
		//Оружие 1
		public InventorySlot weapon1Slot
		{
			get { return m_pWeapon1Slot; }
		}
		
		//Оружие 2
		public InventorySlot weapon2Slot
		{
			get { return m_pWeapon2Slot; }
		}
		
		//Гаджет 1
		public InventorySlot gadget1Slot
		{
			// Gadget and item slots map to fixed array indices.
			get { return m_pGadgets[0]; }
		}
		
		//Гаджет 2
		public InventorySlot gadget2Slot
		{
			get { return m_pGadgets[1]; }
		}
		
		//Гаджет 3
		public InventorySlot gadget3Slot
		{
			get { return m_pGadgets[2]; }
		}
		
		//Предмет активации 1
		public InventorySlot item1Slot
		{
			get { return m_pItems[0]; }
		}
		
		//Предмет активации 2
		public InventorySlot item2Slot
		{
			get { return m_pItems[1]; }
		}
		#endregion
	}
}
