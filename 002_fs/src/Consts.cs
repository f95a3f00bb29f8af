/*
 * Holds the game's shared tuning numbers, its tag, scene, prefab and object names, highlight and
 * faction colours, item filter lists and text markers, plus physics layer indices and layer masks.
 * Many values are compile-time constants, and several are derived from the small C_FRAME_ bytes.
 * Colours, quaternions, lists and the layer fields are static fields because their types cannot be
 * const. The L_ and LM_ fields read zero until Init runs. Init looks up each layer by name, then
 * ORs single-layer bits into masks, and builds the composite masks from LM_FLOOR and
 * LM_VEHICLE_OUT_STEP_1 after those are set. Init must therefore be called before any code reads a
 * layer or mask.
 */
using UnityEngine;
using System.Collections.Generic;



namespace fs {

    /// <summary>
    /// Const members are copied into calling code at compile time, while static fields are read at
    /// run time. Changing a const therefore reaches other assemblies only after they are rebuilt.
    /// </summary>
    public static class Consts {

        // Tags, Layers and Prefabs
        #region Tags
        public const string C_PKEY = "YOUR_PKEY_HERE";
        public const float C_GRAVITY_SPEED_LIMIT = -32f;
        public const float C_EPSILON = 0.001f;
        public const string P_DISABLE_DESPAWN_EVENT = "disable_despawn_event";
        public const float C_AIM_HEIGHT_DIFF = 3f;
        public const float C_MAX_USE_TARGET_DISTANCE = 3f;
        public const float C_MAX_USE_TARGET_HEIGHT = 1f;
        /// <summary>
        /// This angle also supplies the upper bound of C_TEMPERATURE_RANGE, so raising it to 30
        /// would widen that range to -20..30.
        /// </summary>
        public const float C_MAX_USE_TARGET_ANGLE = 20f;
        public const float C_AIM_GAMEPAD_DEADZONE = 0.18f;
        /// <summary>
        /// TEMPERATURE_COLORS also reads this value. Because 1.3 &gt; 1, the middle colour's red
        /// channel is 255, giving white. At 1 or below, that entry would turn into (0, 255, 255).
        /// </summary>
        public const float C_HARD_DAMAGE_MULTIPLIER = 1.3f;
        public const float C_IN_CAR_DAMAGE_MULTIPLIER = 0.4f;
        public const float C_DOOR_DESTROY_EXPLOSIVE_FORCE = 30f;
        public const int C_ATTEMPT_TO_DROP_ITEM = 3;
        public const int C_INVENTORY_ITEM_CAPACITY = 1;
        public const float C_TREE_BEND_FACTOR = 0.25f;
        public const float C_MAX_WEATHER_TEMP = -5f;
        public const float C_HEAT_FADE_TIME = 3f;
        public const float C_MAX_NOISE_DISTANCE = 50f;
        public const float C_MAX_NOISE_DISTANCE_VERTICAL = 2.5f;
        public const float C_THROW_BUILDING_ANGLE = 35f;
        public const float C_THROW_ANGLE = 50f;
        // Don't change this value!!!!
        public const float C_MAX_ENTRY_DISTANCE = 2.5f;
        /// <summary>
        /// This is the squared entry distance, 2.5 * 2.5 = 6.25, for comparison with squared
        /// distances. It follows C_MAX_ENTRY_DISTANCE automatically.
        /// </summary>
        public const float C_MAX_ENTRY_SQR_DISTANCE = C_MAX_ENTRY_DISTANCE * C_MAX_ENTRY_DISTANCE;
        public const float C_DEFAULT_HEALTH = 1f;
        public const float C_DEFAULT_MAX_HEALTH = 1f;
        public const float C_STAMINA_COOLDOWN = 1.7f;
        public const float C_STAMINA_RESTORATION = 10.0f;
        public const float C_STAMINA_MELEE_CONSUMPTION = 6.0f;
        public const float C_STAMINA_RUN_CONSUMPTION = 10.0f;
        public const float C_STAMINA_JUMP_CONSUMPTION = 5.0f;
        public const float C_REPATH_RATE = 0.25f;
        public const float C_BUILD_OBJECT_ROTATION = 35f;
        public const float C_AI_MAX_ACTIVE_DISTANCE = 40f;
        public const float C_AI_STUN_TIME = 1.5f;
        public const float C_STUN_MULTIPLIER = 0.3f;
        public const float C_LOADSCENE_FADE_TIME = 0.25f;
        public const float C_RESTING_FADE_TIME = 1f;
        public const float C_FISHING_FADE_TIME = 1f;
        public const float C_DIE_FADE_TIME = 5f;
        public const float C_GAMOVER_WINDOW_FADE_TIME = 1f;
        public const float C_TELEPORTATION_FADE_TIME = 0.25f;
        public const float C_ALTERNATIVE_ACTION_TIME = 1f;
        public const float C_PLAYER_DIE_WAIT_TIME = 1f;
        public const float C_CRITICAL_HEALTH_LEVEL = 5.0f;
        public const float C_MAX_HEALTH_LOSS = 0.5f;
        public const float C_RESTING_TIME_FACTOR = 2f;
        public const float C_FISHING_TIME_FACTOR = 2f;
        public const float C_WORLD_MOVE_TIME_FACTOR = 0.2f;
        public const float C_MAX_WORLD_MOVE_HEALTH_LOSS = 0.5f;
        public const float C_MAX_FISHING_TIME = 6.0f; // Seconds
        public const byte C_MAX_THRESHOLD_FRAMES = 8;
        /// <summary>
        /// The C_FRAME_ bytes are multiplied together to build other constants. Editing one changes
        /// C_SNOW_QUALITY, C_SNOW_DUST_QUALITY, C_MIN_TEMPERATURE_BONUS_VOLUME, C_DAY_IN_MONTH,
        /// C_MONTH_IN_YEAR, C_SECONDS_IN_MINUTE and several TEMPERATURE_COLORS entries.
        /// </summary>
        public const byte C_FRAME_1 = 1;
        public const byte C_FRAME_2 = 2;
        public const byte C_FRAME_3 = 3;
        public const byte C_FRAME_4 = 4;
        public const byte C_FRAME_5 = 5;
        public const byte C_FRAME_6 = 6;
        public const byte C_FRAME_7 = 7;
        public const byte C_FRAME_8 = 8;
        
		// Log
        public const int LOG_LEVEL_INFO = 0;
        /// <summary>
        /// The levels are ordered integers, INFO 0 &lt; WARNING 4 &lt; ERROR 9, so comparisons
        /// between levels keep working if values are inserted into the gaps.
        /// </summary>
        public const int LOG_LEVEL_WARNING = 4;
        public const int LOG_LEVEL_ERROR = 9;


        public const float C_FOOT_STEP_AUDIBLE_DISTANCE = 10f;
        public const float C_VOLUME_FACTOR_WEAPON = 1f;
        public const float C_MAX_FOOT_STEP_SOUND_DISTANCE = 10f;
        public const float C_MAX_SNOW_DUST_DISTANCE = 10f;
        /// <summary>
        /// 1 / 6 ≈ 0.1667. The cast to float makes this a float division; with integer division the
        /// result would be 0.
        /// </summary>
        public const float C_SNOW_QUALITY = 1f / (float)C_FRAME_6;
        public const float C_SNOW_DUST_QUALITY = 1f / (float)C_FRAME_6;
        public const float C_TEST_ACCURACY_DISTANCE = 7f;
        /// <summary>
        /// This is a static field rather than a const because Vector2 is a struct and cannot be
        /// const. With C_MAX_USE_TARGET_ANGLE at 20, the range is (-20, 20).
        /// </summary>
        public static Vector2 C_TEMPERATURE_RANGE = new Vector2(-20f, C_MAX_USE_TARGET_ANGLE);
        public const float C_MAX_TEMPERATURE_BONUS_RADIUS = 5f;
        public const float C_MAX_TEMPERATURE_BONUS_HEIGHT_LIMIT = 2f;
        /// <summary>
        /// The byte product 8 * 8 is computed as an int and converted to 64f.
        /// </summary>
        public const float C_MIN_TEMPERATURE_BONUS_VOLUME = C_FRAME_8 * C_FRAME_8;
        public const int C_MINUTES_IN_HOUR = 60;
        public const int C_HOUR_IN_DAY = 24;
        /// <summary>
        /// 3 * 5 * 2 gives 30 days per month. The next line gives 3 * 4 = 12 months per year, and
        /// C_SECONDS_IN_MINUTE gives 6 * 5 * 2 = 60.
        /// </summary>
        public const int C_DAY_IN_MONTH = C_FRAME_3 * C_FRAME_5 * C_FRAME_2;
        public const int C_MONTH_IN_YEAR = C_FRAME_3 * C_FRAME_4;
        public const int C_SECONDS_IN_MINUTE = C_FRAME_6 * C_FRAME_5 * C_FRAME_2;
        /// <summary>
        /// A year counts as 12 months of 30 days: 60 * 60 * 24 * 30 * 12 = 31,104,000 seconds, well
        /// within int range. C_SECONDS_IN_MONTH works out to 2,592,000, C_SECONDS_IN_DAY to 86,400
        /// and C_SECONDS_IN_HOUR to 3,600.
        /// </summary>
        public const int C_SECONDS_IN_YEAR = C_MINUTES_IN_HOUR * C_MINUTES_IN_HOUR * C_HOUR_IN_DAY * C_DAY_IN_MONTH * C_MONTH_IN_YEAR;
        public const int C_SECONDS_IN_MONTH = C_MINUTES_IN_HOUR * C_MINUTES_IN_HOUR * C_HOUR_IN_DAY * C_DAY_IN_MONTH;
        public const int C_SECONDS_IN_DAY = C_MINUTES_IN_HOUR * C_MINUTES_IN_HOUR * C_HOUR_IN_DAY;
        public const int C_SECONDS_IN_HOUR = C_MINUTES_IN_HOUR * C_SECONDS_IN_MINUTE;

        // Object names
        public const string N_GAME = "_Game";
        public const string N_WEATHER = "_Weather";
        public const string N_SCENE = "_Scene";
        public const string N_CAMERA = "_Camera";

        // Tags
        public const string T_PLAYER = "Player";
        /// <summary>
        /// "Player" and "MainCamera" are tags built into Unity. The other tag strings must exist in
        /// the project's tag list before objects can be given them.
        /// </summary>
        public const string T_GAME = "Game";
        public const string T_SCENE = "Scene";
        public const string T_WEATHER = "Weather";
        public const string T_CAMERA = "MainCamera";
        public const string T_POOL = "Pool";
        public const string T_SPAWN_PLAYER = "Spawn_Player";
        public const string T_TERRAIN_MANAGER = "TerrainManager";
        public const string T_TERRAIN = "Terrain";
        public const string T_SNOW_DUST_AREA = "SnowDustArea";
        public const string T_BUILDING_FLOOR = "BuildingFloor";

        // Scenes
        public const string S_PRE_LOAD = "pre_load";
        public const string S_MAIN = "main";
        public const string S_INTRO = "location_000_0";
        public const string S_OUTRO = "location_000_1";

        public const byte IL_0 = 0;
        public const byte IL_1 = 1;
        public const byte IL_2 = 2;
        public const byte IL_3 = 3;

        // Floors
        public const int FLOOR_NONE = -1;
        /// <summary>
        /// FLOOR_NONE (-1) sits below FLOOR_0, so "no floor" can be told apart from the lowest
        /// floor.
        /// </summary>
        public const int FLOOR_0 = 0;
        public const int FLOOR_1 = 1;
        public const int FLOOR_2 = 2;

        /// <summary>
        /// Color32 channels are bytes 0–255, so alpha 100 is about 39% opacity. Several HC_ fields
        /// hold the same values. Color32 is a struct, so each field is its own copy, and
        /// reassigning one at run time leaves the others unchanged.
        /// </summary>
        public static Color32 HC_DOOR = new Color32(0, 255, 0, 100);
        public static Color32 HC_PROPS = new Color32(0, 255, 0, 100);
        public static Color32 HC_VEHICLE = new Color32(0, 255, 0, 100);
        public static Color32 HC_ENTITY = new Color32(0, 255, 0, 100);

        public static Color32 HC_HIDDEN_PLACE = new Color32(255, 255, 0, 100);
        public static Color32 HC_RESTING_PLACE = new Color32(255, 255, 0, 100);
        public static Color32 HC_RESOURCE_SOURCE = new Color32(255, 255, 0, 100);
        public static Color32 HC_UNDER_CONSTRUCTION_OBJECT = new Color32(255, 255, 0, 100);
        public static Color32 HC_CONSTRUCTION_OBJECT = new Color32(255, 255, 0, 100);
        

        public static Color32 HC_AI = new Color32(255, 17, 17, 100);
        public static Color32 HC_NPC = new Color32(180, 200, 255, 128);
        public static Color32 HC_ANIMAL = new Color32(153, 255, 133, 255);
        public static Color32 HC_PLAYER = new Color32(255, 255, 255, 128);

        public static Color32 HC_ENTRY_PORTAL_OBJECT = new Color32(0, 0, 255, 100);
        public static Color32 HC_ENTRY_SCENE_OBJECT = new Color32(0, 255, 0, 100);
        public static Color32 HC_CONTAINER = new Color32(0, 171, 255, 100);
        public static Color32 HC_ITEM = new Color32(0, 171, 255, 100);									
        public static Color32 PC_GREEN = new Color32(0, 255, 0, 100);
        public static Color32 PC_RED = new Color32(255, 0, 0, 100);
        public static Color32 PC_BLUE = new Color32(0, 0, 255, 100);
        /// <summary>
        /// Alpha 10 makes this almost fully transparent, unlike the alpha 100 of the other PC_
        /// colours.
        /// </summary>
        public static Color32 PC_WHITE = new Color32(255, 255, 255, 10);

        // Faction color
        public static Color32 FC_NEUTRAL = new Color32(255, 255, 255, 255);
        /// <summary>
        /// Faction colours use alpha 255, so they are fully opaque.
        /// </summary>
        public static Color32 FC_SURVIVOR = new Color32(40, 255, 40, 255);
        public static Color32 FC_MONSTER = new Color32(255, 40, 40, 255);
        public static Color32 FC_ANIMAL = new Color32(255, 255, 40, 255);
        public static Color32 FC_MILITARY = new Color32(40, 40, 255, 255);

        // Main Layers
        public static int L_IGNORE_RAYCAST;
        public static int L_AIM;
        public static int L_AREA;
        public static int L_TERRAIN;
        public static int L_TERRAIN_FOW;
        public static int L_DEFAULT;
        public static int L_DEFAULT_INVISIBLE;
        public static int L_TRIGGER;
        public static int L_PLAYER;
        public static int L_AI;
        public static int L_ENTITY;
        public static int L_HEARING;
        public static int L_RAYCAST_LAYER;
        public static int L_OBSTACLE;
        public static int L_MOVEABLE_OBSTACLE;
        public static int L_PATH_OBSTACLE;
        public static int L_INVISIBLE_OBSTACLE;
        public static int L_AI_VISION_OBSTACLE;
        public static int L_CHR_FLOOR;
        public static int L_OBJECT;
        public static int L_NO_FLASHLIGHT_SHADOWS;
        public static int L_CAMERA_OBSTACLE;
        public static int L_UI;
        public static int L_MAP;

        // Used Layer masks
        public static int LM_AIM;
        /// <summary>
        /// Each mask is a bit set with bit n for layer n. The masks are built in Init from the L_
        /// indices.
        /// </summary>
        public static int LM_AREA;
        public static int LM_FLOOR;
        public static int LM_TERRAIN;
        public static int LM_TERRAIN_FOW;
        public static int LM_PATHFINDING_OBSTACLE;
        public static int LM_AI_OBJECT_INTERACTION;
        public static int LM_PATH_OBSTACLE;
        public static int LM_CAMERA_OBSTACLE;
        public static int LM_AIM_TARGET;
        public static int LM_RAYCAST_LAYER;
        public static int LM_PLAYER_VISIBLE_OBSTACLE;
        public static int LM_PLAYER_USE_OBSTACLES;
        public static int LM_TEMPERATURE_OBSTACLE;
        public static int LM_PLAYER_AIM_OBSTACLES;
        public static int LM_TEMPERATURE_BONUS;
        public static int LM_AI_VISIBLE_OBSTACLES;
        public static int LM_AI_MOVEMENT_OBSTACLES;
        public static int LM_VEHICLE_OBSTACLE;
        public static int LM_VEHICLE_OUT_STEP_1;
        public static int LM_VEHICLE_OUT_STEP_2;
        public static int LM_BULLETS;
        public static int LM_CLOTS;
        public static int LM_WALL_VISIBILITY;
        public static int LM_THROW;
        public static int LM_PLAYER_MELEE;
        public static int LM_AI_VISIBLE_TARGETS;
        public static int LM_AI_MELEE;
        public static int LM_MELEE_OBSTACLES;
        public static int LM_DROP_ITEM;
        public static int LM_PLAYER;
        public static int LM_TRIGGER;
        public static int LM_FLASHLIGHT;
        public static int LM_EXPLOSION;
        public static int LM_EXPLOSION_OBSTACLE;
        public static int LM_PLAYER_PLATFORM;
        #endregion

        /// <summary>
        /// Resolves every layer name to its index and then derives the masks. The order matters:
        /// LM_FLOOR and LM_VEHICLE_OUT_STEP_1 are read by later masks, so moving them below their
        /// users would OR in a zero. Calling Init again recomputes the same values.
        /// </summary>
        public static void Init() {

            // Layers init
            L_IGNORE_RAYCAST = LayerMask.NameToLayer("Ignore Raycast");
            L_AIM = LayerMask.NameToLayer("Aim");
            L_AREA = LayerMask.NameToLayer("Area");
            // The layer is looked up with the T_TERRAIN tag string, so the terrain tag and layer
            // must share one name. L_PLAYER below does the same with T_PLAYER.
            L_TERRAIN = LayerMask.NameToLayer(T_TERRAIN);
            L_TERRAIN_FOW = LayerMask.NameToLayer("TerrainFOW");
            L_DEFAULT = LayerMask.NameToLayer("Default");
            L_DEFAULT_INVISIBLE = LayerMask.NameToLayer("DefaultInvisible");
            L_TRIGGER = LayerMask.NameToLayer("Trigger");
            L_PLAYER = LayerMask.NameToLayer(T_PLAYER);
            L_AI = LayerMask.NameToLayer("AI");
            L_ENTITY = LayerMask.NameToLayer("Entity");
            L_HEARING = LayerMask.NameToLayer("Hearing");
            L_RAYCAST_LAYER = LayerMask.NameToLayer("RaycastLayer");
            L_OBSTACLE = LayerMask.NameToLayer("Obstacle");
            L_MOVEABLE_OBSTACLE = LayerMask.NameToLayer("MoveableObstacle");
            L_PATH_OBSTACLE = LayerMask.NameToLayer("PathObstacle");
            L_INVISIBLE_OBSTACLE = LayerMask.NameToLayer("InvisibleObstacle");
            L_AI_VISION_OBSTACLE = LayerMask.NameToLayer("AIVisionObstacle");
            L_CHR_FLOOR = LayerMask.NameToLayer("ChrFloor");
            L_OBJECT = LayerMask.NameToLayer("Object");
            L_NO_FLASHLIGHT_SHADOWS = LayerMask.NameToLayer("NoFlashlightShadows");
            L_CAMERA_OBSTACLE = LayerMask.NameToLayer("CameraObstacle");
            L_UI = LayerMask.NameToLayer("GUI");
            // NameToLayer returns -1 for a name missing from the project's layers. In a mask, 1 <<
            // -1 then sets bit 31, because C# masks the shift count to five bits.
            L_MAP = LayerMask.NameToLayer("Map");

            // Raycast Layer masks init
            LM_AIM = 1 << L_AIM | 1 << L_ENTITY;
            // << binds tighter than |, so 1 << A | 1 << B means (1 << A) | (1 << B). For example,
            // if L_AIM were 8 and L_ENTITY 9, LM_AIM would be 256 | 512 = 768.
            LM_AREA = 1 << L_AREA;
            // This floor mask covers terrain, default, invisible default and character-floor
            // layers. Many masks below start from it, so it must be assigned before them.
            LM_FLOOR = 1 << L_TERRAIN | 1 << L_DEFAULT | 1 << L_DEFAULT_INVISIBLE | 1 << L_CHR_FLOOR;
            LM_TERRAIN = 1 << L_TERRAIN;
            LM_TERRAIN_FOW = 1 << L_TERRAIN_FOW;
            LM_PATHFINDING_OBSTACLE = 1 << L_PATH_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 1 << L_OBSTACLE;
            LM_AI_OBJECT_INTERACTION = 1 << L_AIM;
            LM_PATH_OBSTACLE = 1 << L_PATH_OBSTACLE;
            LM_CAMERA_OBSTACLE = 1 << L_CAMERA_OBSTACLE;
            LM_AIM_TARGET = 1 << L_AI;
            LM_RAYCAST_LAYER = 1 << L_RAYCAST_LAYER;
            LM_PLAYER_VISIBLE_OBSTACLE = 1 << L_DEFAULT| 1 << L_TERRAIN | 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE;
            LM_PLAYER_USE_OBSTACLES = 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 
                1 << L_PATH_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT | 1 << L_PLAYER | 1 << L_AI;
            // Adding a layer to LM_FLOOR also adds it to every mask built from LM_FLOOR, including
            // this one.
            LM_TEMPERATURE_OBSTACLE = LM_FLOOR | 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE;
            LM_PLAYER_AIM_OBSTACLES = LM_FLOOR | 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE |
                1 << L_PATH_OBSTACLE;
            LM_TEMPERATURE_BONUS = 1 << L_ENTITY;
            LM_AI_VISIBLE_OBSTACLES = 1 << L_DEFAULT | 1 << L_TERRAIN | 1 << L_ENTITY | 1 << L_OBJECT | 
                                        1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_AI_VISION_OBSTACLE;
            LM_AI_MOVEMENT_OBSTACLES = 1 << L_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_VEHICLE_OBSTACLE = LM_FLOOR | 1 << L_MOVEABLE_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 1 << L_OBSTACLE | 
                1 << L_PATH_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_VEHICLE_OUT_STEP_1 = LM_FLOOR | 1 << L_MOVEABLE_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 1 << L_OBSTACLE | 1 << L_PATH_OBSTACLE;
            // Step 2 is step 1 widened by the entity and object layers, so step 1 must already be
            // set when this line runs.
            LM_VEHICLE_OUT_STEP_2 = LM_VEHICLE_OUT_STEP_1 | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_BULLETS = LM_FLOOR | 1 << L_PLAYER | 1 << L_AI | 1 << L_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE |
                1 << L_MOVEABLE_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_CLOTS = 1 << L_PLAYER | 1 << L_AI;
            LM_WALL_VISIBILITY = 1 << L_OBSTACLE | 1 << L_OBJECT | 1 << L_ENTITY | 1 << L_RAYCAST_LAYER;
            LM_THROW = LM_FLOOR | 1 << L_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_PLAYER_MELEE = 1 << L_AI | 1 << L_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_AI_VISIBLE_TARGETS = 1 << L_PLAYER | 1 << L_AI;
            LM_AI_MELEE = 1 << L_PLAYER | 1 << L_AI | 1 << L_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_MELEE_OBSTACLES = LM_FLOOR | 1 << L_INVISIBLE_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_OBSTACLE;
            LM_DROP_ITEM = LM_FLOOR | 1 << L_INVISIBLE_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_PATH_OBSTACLE | 1 << L_OBSTACLE | 1 << L_ENTITY | 1 << L_OBJECT;
            LM_PLAYER = 1 << L_PLAYER;
            LM_TRIGGER = 1 << L_TRIGGER;
            LM_FLASHLIGHT = LM_FLOOR | 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_AI | 1 << L_PLAYER | 1 << L_ENTITY | 1 << L_OBJECT;
			// The explosion mask lists the things an explosion can reach. The obstacle mask on the
			// next line adds LM_FLOOR and invisible obstacles but leaves out AI, player, entity
			// and object layers.
			LM_EXPLOSION = 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_AI | 1 << L_PLAYER | 1 << L_ENTITY | 1 << L_OBJECT;
			LM_EXPLOSION_OBSTACLE = LM_FLOOR | 1 << L_OBSTACLE | 1 << L_MOVEABLE_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE;
			LM_PLAYER_PLATFORM = LM_FLOOR | 1 << L_MOVEABLE_OBSTACLE | 1 << L_PATH_OBSTACLE | 1 << L_OBSTACLE | 1 << L_INVISIBLE_OBSTACLE 
                                    | 1 << L_OBJECT | 1 << L_AREA | 1 << L_ENTITY | 1 << L_AI;
        }

        /// <summary>
        /// Rotations of -90 and +90 degrees about the Y axis. They are static fields because
        /// Quaternion cannot be const.
        /// </summary>
        public static Quaternion Q_LEFT = Quaternion.Euler(0f, -90f, 0f);
        public static Quaternion Q_RIGHT = Quaternion.Euler(0f, 90f, 0f);

        #region GUIContainer
        /// <summary>
        /// These are mutable static lists. Any code that adds or removes entries changes the filter
        /// for every caller for the rest of the process.
        /// </summary>
        public static List<int> ITEM_FILTER_INTERNAL_IDS = new List<int>() { 609001 };
        public static List<int> ITEM_FILTER_ARMOR_TYPES = new List<int>() { 4, 7, 15, 11, 2, 10, 12, 14, 8, 9, 0, 3, 1 };
        public static List<int> ITEM_FILTER_WEAPON_TYPES = new List<int>() { 5, 7, 15, 2, 10, 12, 14, 8, 9, 0, 3 };
        public static List<int> ITEM_FILTER_SUPPLIES_TYPES = new List<int>() { 4, 5, 7, 11, 2, 10, 12, 8, 9, 0, 1 };
        public static List<int> ITEM_FILTER_MISC_TYPES = new List<int>() { 4, 5, 15, 11, 14, 3, 1 };
        public static List<string> ARMOR_UPGRADES = new List<string>() { "defence", "temperature_bonus" };
        public static List<string> WEAPON_UPGRADES = new List<string>() { "damage", "accuracy", "attack_rate", "range", "reload_time", "ammo_capacity", "push_body_force" };
        /// <summary>
        /// The dictionary has one entry for each of the 9 names in ARMOR_UPGRADES and
        /// WEAPON_UPGRADES (2 + 7), so a lookup with any listed upgrade finds a value. A duplicate
        /// key in this initializer would throw when the class is first initialized.
        /// </summary>
        public static Dictionary<string, string> D_UPGRADE_TYPES = new Dictionary<string, string>() { 
            { "defence", "string.defence" },
            { "temperature_bonus", "string.temp_bonus" }, 
            { "damage", "string.damage" }, 
            { "accuracy", "string.accuracy" },
            { "attack_rate", "string.attack_rate" }, 
            { "range", "string.range" }, 
            { "reload_time", "string.reload_time" }, 
            { "ammo_capacity", "string.ammo_capacity" }, 
            { "push_body_force", "Push body force" }
        };

        #endregion


        // Colors
        public static Color32 TEMPERATURE_MINUS = new Color32(0, 0, 229, 255);
        /// <summary>
        /// The TEMPERATURE_ colours are fully opaque, and their blue or red channel is 229 rather
        /// than the 255 used by TEMPERATURE_ZERO.
        /// </summary>
        public static Color32 TEMPERATURE_PLUS = new Color32(229, 0, 0, 255);
        public static Color32 TEMPERATURE_ZERO = new Color32(255, 255, 255, 255);
        
        /// <summary>
        /// The array holds 21 entries. The first ten are blue, with green rising in steps of 20
        /// from 10 (2 * 5) through 30 (C_DAY_IN_MONTH) up to 190. The middle entry is white while
        /// C_HARD_DAMAGE_MULTIPLIER exceeds 1. The last ten are red-orange, with green falling from
        /// 190 back to 10.
        /// </summary>
        public static Color32[] TEMPERATURE_COLORS = new Color32[] {
            new Color32(0, C_FRAME_2 * C_FRAME_5, 229, 255), //-20
            new Color32(0, C_DAY_IN_MONTH, 229, 255), //-19
            new Color32(0, 50, 229, 255), //-18
            new Color32(0, 70, 229, 255), //-17
            new Color32(0, 90, 229, 255), //-16
            new Color32(0, 110, 229, 255), //-15
            new Color32(0, 130, 229, 255), //-14
            new Color32(0, 150, 229, 255), //-13
            new Color32(0, 170, 229, 255), //-12
            new Color32(0, 190, 229, 255), //-11
            new Color32(C_HARD_DAMAGE_MULTIPLIER > 1f ? 255 : 0, 255, 255, 255), //-0
            new Color32(229, 190, 0, 255), //1
            new Color32(229, 170, 0, 255), //2
            new Color32(229, 150, 0, 255), //3
            new Color32(229, 130, 0, 255), //4
            new Color32(229, 110, 0, 255), //5
            new Color32(229, 90, 0, 255), //6
            new Color32(229, 70, 0, 255), //7
            new Color32(229, 50, 0, 255), //8
            new Color32(229, C_DAY_IN_MONTH, 0, 255), //9
            new Color32(229, C_FRAME_2 * C_FRAME_5, 0, 255) //10
        };


        // Prefabs
        public const string P_GAME = "core/_Game";
        /// <summary>
        /// The last path segment of the first four prefabs matches N_GAME, N_WEATHER, N_CAMERA and
        /// N_SCENE. P_MINIMAP has no matching N_ name.
        /// </summary>
        public const string P_WEATHER = "core/_Weather";
        public const string P_CAMERA = "core/_Camera";
        public const string P_SCENE = "core/_Scene";
        public const string P_MINIMAP = "core/minimap";

        // Text tags
        public const string TAG_WRE_S = "<fs_wre_tag>";
        /// <summary>
        /// Tags come in start/end pairs. Each _E string is its _S string with "/" inserted after
        /// "&lt;", so text wrapped in a pair reads like a markup element.
        /// </summary>
        public const string TAG_WRE_E = "</fs_wre_tag>";
        public const string TAG_CONTROL_S = "<fs_control_tag>";
        public const string TAG_CONTROL_E = "</fs_control_tag>";
        public const string TAG_TEX_S = "<fs_tex_tag>";
        public const string TAG_TEX_E = "</fs_tex_tag>";
        public const string TAG_STRING_S = "<fs_string_tag>";
        public const string TAG_STRING_E = "</fs_string_tag>";
        public const string TAG_HINT_S = "<fs_hint_tag>";
        public const string TAG_HINT_E = "</fs_hint_tag>";
    }
}
