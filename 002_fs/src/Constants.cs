/*
 * Collects the program's fixed numeric codes and tuning values as compile-time constants, grouped
 * into static classes by purpose. Because they are const, each value is copied into the code that
 * reads it when that code is compiled, so changing one means rebuilding the code that uses it.
 * Most groups in Types restart at 0 or 1, so the same integer stands for different things in
 * different groups. A code only has meaning together with the category it is checked against.
 */
namespace fs
{
	#region Constants
	public static class Events
	{
		/// <summary>
		/// Event codes are plain ints, so nothing stops a value from one group being passed where
		/// another is expected; EVENT_FADE shares the value 100 with
		/// FSMConsts.E_G_GLOBAL_PARAMETER.
		/// </summary>
		public const int EVENT_CORE_INVOKE_METHOD = 10;
		public const int EVENT_FADE = 100;
	}

	public static class FSMConsts
	{
		public const int E_G_GLOBAL_PARAMETER = 100;
		public const int E_G_STATE_PARAMETER = 101;
	}

	public static class SteamworksConsts
	{
		/// <summary>
		/// Held as a uint, so it cannot be negative.
		/// </summary>
		public const uint APP_ID = 0u;
		/// <summary>
		/// Eight Base64 strings, one for each pairing of the API and CSW groups with the W32, W64,
		/// L32 and L64 suffixes, stored here as text.
		/// </summary>
		public const string B64_API_W32 = "o+7g33e2WPyUIxyU5RHM4A==";
		public const string B64_API_W64 = "wj+uRrmmR1pmXL4glJ/WMg==";
		public const string B64_API_L32 = "O1CL1BY9xBNml7RTOKFdLw==";
		public const string B64_API_L64 = "A4Yw9JdkKOgmbEhY8FTbeA==";
		public const string B64_CSW_W32 = "SAJgilmp0mjvlKXAcn7Hdw==";
		public const string B64_CSW_W64 = "t/WOWtEIv+3B+QzTUlrSmg==";
		public const string B64_CSW_L32 = "Jnyd/xsklQ9Fqw6Ps54+cw==";
		public const string B64_CSW_L64 = "lcqXZZu78WLGs2ncwZL1QA==";
	}

	public static class Types
	{
		/// <summary>
		/// Base object categories run from 0 to 5, then jump to 10 for spawners and 11 for scene
		/// info, leaving 6 to 9 unused.
		/// </summary>
		public const int OBJECT_BASE = 0;
		public const int OBJECT_ENTITY = 1;
		public const int OBJECT_TRIGGER = 2;
		public const int OBJECT_CONTROLLER = 3;
		public const int OBJECT_MANAGER = 4;
		public const int OBJECT_HANDLER = 5;
		
		public const int OBJECT_SPAWNER = 10;
		public const int OBJECT_SCENE_INFO = 11;
		
		/// <summary>
		/// Entity kinds run without gaps from 0 to 10; ENTITY_OBJECT shares 0 with OBJECT_BASE, so
		/// the group must be known before a value can be read.
		/// </summary>
		public const int ENTITY_OBJECT = 0;
		public const int ENTITY_PLAYER = 1;
		public const int ENTITY_NPC = 2;
		public const int ENTITY_ENEMY = 3;
		public const int ENTITY_VEHICLE = 4;
		public const int ENTITY_EFFECT = 5;
		public const int ENTITY_ITEM = 6;
		public const int ENTITY_BULLET = 7;
		public const int ENTITY_PROPS = 8;
		public const int ENTITY_BASE = 9;
		public const int ENTITY_ANIMAL = 10;
		
		/// <summary>
		/// Each SIMPLE_OBJECT code equals the digit in its name, covering 0 to 9.
		/// </summary>
		public const int SIMPLE_OBJECT_0 = 0;
		public const int SIMPLE_OBJECT_1 = 1;
		public const int SIMPLE_OBJECT_2 = 2;
		public const int SIMPLE_OBJECT_3 = 3;
		public const int SIMPLE_OBJECT_4 = 4;
		public const int SIMPLE_OBJECT_5 = 5;
		public const int SIMPLE_OBJECT_6 = 6;
		public const int SIMPLE_OBJECT_7 = 7;
		public const int SIMPLE_OBJECT_8 = 8;
		public const int SIMPLE_OBJECT_9 = 9;
		
		/// <summary>
		/// Trigger codes 0 to 11 have no gaps; slots 2 and 5 carry RESERVER names, which keeps the
		/// later codes at their numbers.
		/// </summary>
		public const int TRIGGER_UNKNOWN = 0;
		public const int TRIGGER_AIM = 1;
		public const int TRIGGER_RESERVER_2 = 2;
		public const int TRIGGER_BUILDING_FLOOR_AREA = 3;
		public const int TRIGGER_EVENT = 4;
		public const int TRIGGER_RESERVER_5 = 5;
		public const int TRIGGER_SPAWN_POINT = 6;
		public const int TRIGGER_AREA = 7;
		public const int TRIGGER_SNOW_DUST_AREA = 8;
		public const int TRIGGER_TRANSPARENT = 9;
		public const int TRIGGER_SCENE_ENTRY_POINT = 10;
		public const int TRIGGER_EVENT_LOGIC = 11;
		
		/// <summary>
		/// Controller and handler codes start at 1, so 0 is left without a name in these groups.
		/// </summary>
		public const int CONTROLLER_PATHFINDER = 1;
		public const int CONTROLLER_FOG_OF_WAR = 2;
		public const int CONTROLLER_CAMERA = 3;
		public const int CONTROLLER_AUDIO = 4;
		public const int CONTROLLER_HEARING_OBJECT = 5;
		public const int CONTROLLER_FADE_EFFECT = 6;
		public const int CONTROLLER_LOADING_SCREEN = 7;
		public const int CONTROLLER_CONSOLE_COMMANDS = 8;
		
		public const int HANDLER_UI = 1;
		
		/// <summary>
		/// Manager codes skip 9 and 13, so code that walks the manager codes cannot assume they run
		/// without gaps up to 27.
		/// </summary>
		public const int MANAGER_CORE = 1;
		public const int MANAGER_SCENE = 2;
		public const int MANAGER_POOL = 3;
		public const int MANAGER_LOAD = 4;
		public const int MANAGER_INFO = 5;
		public const int MANAGER_WEATHER = 6;
		public const int MANAGER_TERRAIN = 7;
		public const int MANAGER_INPUT = 8;
		public const int MANAGER_BUILDING = 10;
		public const int MANAGER_BUILDING_FLOOR = 11;
		public const int MANAGER_VIDEO = 12;
		public const int MANAGER_AUDIO = 14;
		public const int MANAGER_SNOW_DUST = 15;
		public const int MANAGER_PATH = 16;
		public const int MANAGER_NOISE = 17;
		public const int MANAGER_FOOT_STEP = 18;
		public const int MANAGER_DECAL = 19;
		public const int MANAGER_UI = 20;
		public const int MANAGER_HEARING = 21;
		public const int MANAGER_STEAMWORKS = 22;
		public const int MANAGER_CAMERA_EFFECTS = 23;
		public const int MANAGER_MINIMAP = 24;
		public const int MANAGER_QUESTS = 25;
		public const int MANAGER_MENU = 26;
		public const int MANAGER_WORLD = 27;

		public const int PROPS_CONTAINER = 1;
		public const int PROPS_CAMPFIRE = 2;
		public const int PROPS_RADIO = 3;
		public const int PROPS_HIDDEN_PLACE = 4;
		public const int PROPS_RESTING_PLACE = 5;
		public const int PROPS_PORTABLE_RESTING_PLACE = 6;
		public const int PROPS_RESOURCE_SOURCE = 7;
		public const int PROPS_LIGHT_SOURCE = 8;
		public const int PROPS_WORKBENCH = 9;
		public const int PROPS_TRAP = 10;
		
		public const int EFFECT_IMPACT = 1;
		public const int EFFECT_MUZZLE = 2;
		
		/// <summary>
		/// BASE and CONSTRUCTION codes both start at 0 and overlap in value; for example, BASE_MISC
		/// and CONSTRUCTION_MISC are both 0.
		/// </summary>
		public const int BASE_MISC = 0;
		public const int BASE_DOOR = 1;
		public const int BASE_ENTRY_POINT = 2;
		public const int BASE_UNDER_CONSTRUCTION_OBJECT = 3;
		public const int BASE_CONSTRUCTION_OBJECT = 4;
		public const int CONSTRUCTION_MISC = 0;
		public const int CONSTRUCTION_BUILDING = 1;
		public const int CONSTRUCTION_BARRAGE = 2;
		
		public const int DOOR_HINGED = 0;
		public const int DOOR_SLIDING = 1;
		
		/// <summary>
		/// Item codes skip 6 and 13, and ITEM_RESERVER_8 holds 8, so the highest code, 15, is not
		/// the count of item kinds.
		/// </summary>
		public const int ITEM_UNKNOWN = 0;
		public const int ITEM_WEAPON = 1;
		public const int ITEM_GADGET = 2;
		public const int ITEM_USABLE = 3;
		public const int ITEM_AMMO = 4;
		public const int ITEM_ARMOR = 5;
		public const int ITEM_BAG = 7;
		public const int ITEM_RESERVER_8 = 8;
		public const int ITEM_UNIQUE = 9;
		public const int ITEM_MISC = 10;
		public const int ITEM_EXPLOSIVE = 11;
		public const int ITEM_NOTE = 12;
		public const int ITEM_POT = 14;
		public const int ITEM_CONTAINER = 15;
		
		/// <summary>
		/// No-weapon sits at -1, below WEAPON_RESERVED at 0, so every named weapon kind from melee
		/// to bio has a value of 1 or more.
		/// </summary>
		public const int WEAPON_NO_WEAPON = -1;
		public const int WEAPON_RESERVED = 0;
		public const int WEAPON_MELEE = 1;
		public const int WEAPON_PISTOLET = 2;
		public const int WEAPON_SHORT_RIFLE = 3;
		public const int WEAPON_LONG_RIFLE = 4;
		public const int WEAPON_SHOTGUN = 5;
		public const int WEAPON_THROW = 6;
		public const int WEAPON_BIO = 7;

		/// <summary>
		/// Weapon classes are a separate scale from weapon kinds: WEAPON_CLASS_MELEE is 3 while
		/// WEAPON_MELEE is 1.
		/// </summary>
		public const int WEAPON_CLASS_FIREARM = 0;
		public const int WEAPON_CLASS_EXPLOSIVES = 1;
		public const int WEAPON_CLASS_TECH = 2;
		public const int WEAPON_CLASS_MELEE = 3;
		public const int WEAPON_CLASS_BIO = 4;

		public const int USABLE_MED = 1;
		public const int USABLE_FOOD = 2;
		public const int USABLE_CAMPFIRE = 3;
		public const int USABLE_RADIO = 4;
		public const int USABLE_PORTABLE_RESTING_PLACE = 5;
		public const int USABLE_DRINK = 6;
		public const int USABLE_PORTABLE_TRAP = 7;
		public const int USABLE_FUEL = 8;
		
		public const int ARMOR_HEAD = 0;
		public const int ARMOR_BODY = 1;
		
		public const int GADGET_FLASHLIGHT = 1;
		public const int GADGET_WRISTWATCH = 2;
		public const int GADGET_THERMOMETER = 3;

		public const int VEHICLE_GAZM20 = 1;
		
		public const int BULLET_GUNPOWDER = 1;
		public const int BULLET_CLOT = 2;
		
		public const int EXPLOSIVE_TIMER = 1;
		public const int EXPLOSIVE_CONTACT = 2;
		
		public const int RESOURCE_SOURCE_STANDART = 0;
		public const int RESOURCE_SOURCE_FISH_PLACE = 1;
		public const int RESOURCE_SOURCE_TREE = 2;
		
		public const int TOOL_CLASS_NONE = 0;
		public const int TOOL_CLASS_FISH = 1;
		public const int TOOL_CLASS_WOOD = 2;
		public const int TOOL_CLASS_DIG = 3;
		
		public const int SPAWNER_BASE_ENTITY = 1;
		public const int SPAWNER_OBJECT = 2;
		public const int SPAWNER_DOOR = 3;
		public const int SPAWNER_GROUP = 4;
		public const int SPAWNER_GROUP_ITEM = 5;
		
		/// <summary>
		/// EVENT_STATUS_OK is 0, so an int status left at its default reads as OK.
		/// </summary>
		public const int EVENT_STATUS_OK = 0;
		public const int EVENT_STATUS_CANCELED = 1;
		
		// Playable Characters
		public const int PLAYER_INGVAR = 1;
		public const int PLAYER_MARIA = 2;
		public const int PLAYER_STAS = 3;

		// Enemies
		public const int ENEMY_SLINK = 1;
		/// <summary>
		/// Like the player codes, enemy, animal and NPC codes each restart at 1, leaving 0 unnamed
		/// in every one of these groups.
		/// </summary>
		public const int ENEMY_PIERCER = 2;
		public const int ENEMY_GAUNT = 3;
		public const int ENEMY_JACKAL_JUMPER = 4;
		public const int ENEMY_HATEFUL = 5;
		public const int ENEMY_STEP_DAUGHTER = 6;
		public const int ENEMY_SPINE_CRUNCHER = 7;
		public const int ENEMY_WIDOW = 8;

		// Animals
		public const int ANIMAL_BEAR = 1;
		public const int ANIMAL_BOAR = 2;
		public const int ANIMAL_DEER = 3;
		public const int ANIMAL_FOX = 4;
		public const int ANIMAL_MOOSE = 5;
		public const int ANIMAL_RABBIT = 6;
	   
		// NPCs
		public const int NPC_P1000 = 1;
		public const int NPC_ATM = 2;
		public const int NPC_HUMAN = 3;

		// TypesUI
		public const int UI_OBJECT = 1000;
		/// <summary>
		/// UI codes begin at 1000, above every other value in Types, whose largest is 27, so a UI
		/// code never equals a non-UI code.
		/// </summary>
		public const int UI_OBJECT_MANAGER = 1001;
		public const int UI_WINDOW = 1002;
		public const int UI_SLOT = 1003;
		public const int UI_ITEM = 1004;
		public const int UI_COMPONENT = 1005;
		public const int UI_TRANSLATOR = 1006;
	}
	
	public static class UIConsts
	{
		/// <summary>
		/// The maximum screen size is 1920 by 1200, a 16:10 ratio.
		/// </summary>
		public const int SCREEN_MAX_WIDTH = 1920;
		public const int SCREEN_MAX_HEIGHT = 1200;
		
		public const float STATUS_UPDATE_TIME = 0.25f;

		public const int UNIT_STRING_LENGTH = 5;

		/// <summary>
		/// The default cursor speed of 500 is the midpoint of the 300 to 700 range, 200 from either
		/// limit.
		/// </summary>
		public const float DEFAULT_CURSOR_SPEED = 500f;
		public const float MIN_CURSOR_SPEED = 300f;
		public const float MAX_CURSOR_SPEED = 700f;

		/// <summary>
		/// Likewise, the default scroll speed of 0.25 is the midpoint of 0.15 to 0.35, 0.1 from
		/// either end.
		/// </summary>
		public const float DEFAULT_SCROLL_SPEED = 0.25f;
		public const float MIN_SCROLL_SPEED = 0.15f;
		public const float MAX_SCROLL_SPEED = 0.35f;
	}
	#endregion
}
