/*
 * Holds one save slot's game state: the live player and world objects, plus the raw dictionaries
 * last written or read, which other code reads through the loaded accessors. Create builds a fresh
 * game from a config value, rolling the starting inventory and placing the player at the story
 * start entry. Save serializes player, optional vehicle, world and weather into one encrypted
 * game_data.dat under the given path and refreshes the cached dictionaries. Load reads that file
 * back and rebuilds player and world. Create or Load must run before Save, because Save uses the
 * player and world data without null checks.
 */
using UnityEngine;

namespace fs
{
    /// <summary> 玩家游戏数据 </summary>
    public sealed class PlayerGameData
    {
        ///=================================================
        /// 常量
        ///=================================================
        #region Constants

        public const int                VERSION = 6;                                    // 版本号
        
        #endregion


        ///=================================================
        /// 成员字段
        ///=================================================
        #region Variables

        private PlayerData          m_pPlayerData = null ;                              // 玩家数据
        /// <summary>
        /// Each loaded dictionary caches the last saved or loaded form of its part; Save and Load
        /// both overwrite them.
        /// </summary>
        private ValueDictionary     m_pLoadedPlayerData = null;                         // 玩家数据
        private ValueDictionary     m_pLoadedPlayerPosition = null;                     // 玩家位置
        /// <summary>
        /// Null until a save or load; Save falls back to it for the weather entry when no
        /// WeatherManager exists.
        /// </summary>
        private ValueDictionary     m_pLoadedAWTData = null ;                           // 天气系统数据
        /// <summary>
        /// Null when the player was not in a vehicle at the last save, or when the loaded file had
        /// no "vehicle" key.
        /// </summary>
        private ValueDictionary     m_pLoadedVehicleData = null;                        // 载具数据

        private WorldData           m_pWorldData = null ;                               // 世界数据 //
        /// <summary>
        /// Starts from Value.invalid cast to a dictionary; Save and Load replace it.
        /// </summary>
        private ValueDictionary     m_pLoadedWorldData = (ValueDictionary)Value.invalid;// 世界数据 //

        #endregion


        ///=================================================
        /// 访问器
        ///=================================================
        #region Accessors

        // 获取玩家数据
        public PlayerData player {
            get {
                return m_pPlayerData;
            }
        }

        // 获取世界数据
        public WorldData world {
            get {
                // Returns this object's own world data.
                return m_pWorldData;
            }
        }

        // 获取当前装载的玩家数据
        public ValueDictionary loadedPlayerData {
            get {
                return m_pLoadedPlayerData;
            }
        }

        // 获取当前装载的玩家位置
        public ValueDictionary loadedPlayerPosition {
            get {
                return m_pLoadedPlayerPosition;
            }
        }

        // 获取当前装载的世界数据
        public ValueDictionary loadedWorldData {
            get {
                return m_pLoadedWorldData;
            }
        }

        // 获取天气系统的数据
        public ValueDictionary loadedAWTData {
            get {
                return m_pLoadedAWTData;
            }
        }

        // 获取当前装载的载具数据
        public ValueDictionary loadedVehicleData {
            get {
                return m_pLoadedVehicleData;
            }
        }

        /// <summary>
        /// Reaches the data of the profile activated through PlayerProfile.Activate; null when no
        /// profile is active.
        /// </summary>
        public static PlayerGameData instance {
            get {
                return PlayerProfile.instance == null ? null : PlayerProfile.instance.data;
            }
        }

        #endregion


        ///=================================================
        /// 辅助方法
        ///=================================================
        #region Methods

        // 构造函数
        public PlayerGameData()
        {}

        // 创建玩家数据 //
        public bool Create( Value data ) {
            // Only the "player" entry of data is read; its "id" picks the character info, falling
            // back to 101000 when absent.
            ValueDictionary playerData = data["player"].ToDictionary() ;
            int id = playerData.GetValue("id", 101000) ;

            // 玩家数据
            m_pPlayerData = new PlayerData(InfoManager.GetChrInfo(id) as PlayerInfo);
            Inventory inventory = m_pPlayerData.inventory;

            // 物品栏数据 //
            ValueDictionary playerDefaultsData= InfoManager.GetPlayerDefaults( m_pPlayerData.id ) ;
            // Hard difficulty uses the "inventory_hard" table and every other difficulty the
            // "inventory" table; each key is an item info id as a decimal string, and each value
            // may hold "probability", "quantity", "max_resource", "resource" and
            // "energy_resource".
            ValueDictionary itemDictionary = (ValueDictionary)(Game.difficulty == Difficulty.Hard ? playerDefaultsData[ "inventory_hard" ] : playerDefaultsData[ "inventory" ]);

            ValueList  _valueList;
            Value value;
            
            foreach (string itemKeyString in itemDictionary.Keys) {
                // int.Parse throws on a key that is not a number, which aborts the whole Create.
                int infoID = int.Parse(itemKeyString);
                ValueDictionary itemValue = (ValueDictionary)itemDictionary[itemKeyString];
                ItemInfo info = InfoManager.GetItemInfo(infoID);
                // Defaults used when an entry is missing: one item, full resource and max
                // resource, no energy, always granted.
                int quantity = 1;
                float resource = 1.0f;
                float resourceMax = 1.0f;
                float energyResource = 0.0f;
                float probability = itemValue.GetValue<float>("probability", 1.0f);
                if (itemValue.TryGetValue("quantity", out value)) {
                    _valueList = (ValueList)value;
                    // Each random entry is a list of choices and one is picked uniformly; an
                    // integer is taken as is and a Vector2i as a range, where Unity's integer
                    // Random.Range excludes the upper end, so (2,5) yields 2, 3 or 4; any other
                    // type leaves quantity at 1.
                    Value randvalue = _valueList[Random.Range(0, _valueList.Count)];
                    if (randvalue.type == Value.TYPE_INTEGER) {
                        quantity = (int)randvalue;
                    }
                    else if(randvalue.type == Value.TYPE_VECTOR2I) {
                        quantity = Random.Range(randvalue.ToVector2i().x,randvalue.ToVector2i().y );
                    }
                }
                // Items stored separately are created one at a time, each with its own probability
                // roll and its own random resources, so quantity 3 with probability 0.5 can yield
                // anywhere from 0 to 3 items.
                if (info.storedSeparately) {
                    for (int j = 0; j < quantity; j++) {
                        // The item is built before the roll, so a failed roll just discards it.
                        ItemData itemData = ObjectTools.CreateBaseEntityData(info) as ItemData;
                        if (!Probability.Occurrence(probability))
                            continue;

                        // For Vector2 entries the float Random.Range includes both ends.
                        if (itemValue.TryGetValue("max_resource", out value)) {
                            _valueList = (ValueList)value;
                            Value randvalue = _valueList[Random.Range(0, _valueList.Count)];
                            if (randvalue.type == Value.TYPE_FLOAT) {
                                resourceMax = (float)randvalue;
                            }
                            else if(randvalue.type == Value.TYPE_VECTOR2) {
                                resourceMax = Random.Range(randvalue.ToVector2().x,randvalue.ToVector2().y );
                            }
                        }
                        
                        if (itemValue.TryGetValue("resource", out value)) {
                            _valueList = (ValueList)value;
                            Value randvalue = _valueList[Random.Range(0, _valueList.Count)];
                            if (randvalue.type == Value.TYPE_FLOAT) {
                                resource = (float)randvalue;
                            }
                            else if(randvalue.type == Value.TYPE_VECTOR2) {
                                resource = Random.Range(randvalue.ToVector2().x,randvalue.ToVector2().y );
                            }
                        }

                        if (itemValue.TryGetValue("energy_resource", out value)) {
                            _valueList = (ValueList)value;
                            Value randvalue = _valueList[Random.Range(0, _valueList.Count)];
                            if (randvalue.type == Value.TYPE_FLOAT) {
                                energyResource = (float)randvalue;
                            }
                            else if(randvalue.type == Value.TYPE_VECTOR2) {
                                energyResource = Random.Range(randvalue.ToVector2().x,randvalue.ToVector2().y );
                            }

                        }

                        // Each separately stored copy is a single item.
                        itemData.quantity = 1;
                        // max_resource and resource are fractions: with a base maximum of 100, 0.8
                        // gives maxResource 80, then resource 0.5 gives 40, since resource scales
                        // the already scaled maximum.
                        itemData.maxResource = Mathf.RoundToInt(resourceMax * itemData.maxResource);

                        itemData.resource = Mathf.RoundToInt(resource * itemData.maxResource);
                        // Energy scales maxEnergyResource and is not rounded.
                        itemData.energyResource = energyResource * itemData.maxEnergyResource;

                        //主角身上物品要叠加
                        inventory.AddImmediately(itemData, true);
                    }
                 }
                 else if(quantity>0 && Probability.Occurrence(probability)) {
                     ItemData itemData = ObjectTools.CreateBaseEntityData(info) as ItemData;
                     //正常差遣处理物品数据
                     itemData.quantity = quantity;
                     itemData.resource = 1;
                     itemData.maxResource=1;

                     inventory.AddImmediately(itemData, true);
                 }                
            }
            
            // 世界数据
            m_pWorldData = new WorldData(InfoManager.worldInfo);
            // The world is generated fresh here, while Load deserializes it instead.
            m_pWorldData.Generate();

            // 玩家位置
            m_pLoadedPlayerPosition = new ValueDictionary();
            // A new game starts at the story start entry with no scene and zero position and
            // rotation; Save writes this dictionary back whenever its parameters carry no
            // position.
            m_pLoadedPlayerPosition["player_position_type"]  = (Value)(int)PlayerPositionType.Entry;
            m_pLoadedPlayerPosition["player_position_entry"] = (Value)InfoManager.worldInfo.storyModeStartLocation.uid;
            m_pLoadedPlayerPosition["player_position_scene"] = (Value)(string.Empty);
            m_pLoadedPlayerPosition["player_position"]       = (Value)Vector3.zero;
            m_pLoadedPlayerPosition["player_rotation"]       = (Value)Vector3.zero;
            return true;
		}

        // 保存玩家数据
        public bool Save( string path, Value parameters ) {
            ValueDictionary data = new ValueDictionary();

            // 玩家
            ValueDictionary playerParams = (ValueDictionary)parameters;
            ValueDictionary playerData = (ValueDictionary)m_pPlayerData.Serialize();
            // The cached player dictionary is the same object that receives the "position" entry
            // below.
            m_pLoadedPlayerData = playerData;

            // 设置是否为场景的值或默认从最后一个保存状态
            if (playerParams.ContainsKey("player_position_type"))
            {
                // A "player_position_type" key means the caller supplies a fresh position: the
                // five position keys are copied and also become the cached position; otherwise the
                // position from the last Create, save or load is written again.
                ValueDictionary data_p = new ValueDictionary();
                data_p["player_position_type"]   = playerParams["player_position_type"];
                data_p["player_position"]        = playerParams["player_position"];
                data_p["player_rotation"]        = playerParams["player_rotation"];
                data_p["player_position_entry"]  = playerParams["player_position_entry"];
                data_p["player_position_scene"]  = playerParams["player_position_scene"];
                playerData[ "position" ] = data_p ;
                m_pLoadedPlayerPosition = data_p;
            }
            else
                playerData[ "position" ] = m_pLoadedPlayerPosition ;
            PlayerData player = m_pPlayerData;
            // Vehicle data is stored only when the live player entity sits in a vehicle; without a
            // live entity any cached vehicle is dropped.
            if (player.entity != null)
            {
                Player thisPlayer = player.entity as Player;
                if (thisPlayer.isInVehicle)
                    m_pLoadedVehicleData = (ValueDictionary)thisPlayer.parentVehicle.Serialize();
                else
                    m_pLoadedVehicleData = null;
            }
            else
                m_pLoadedVehicleData = null;

            // 数据
            data["version"] = PlayerGameData.VERSION;
            //游戏版本信息
            data["build_version"] = 263;
            data["player"] = playerData;
            if (m_pLoadedVehicleData != null)
                data["vehicle"] = m_pLoadedVehicleData;
            // 世界
            data["world"] = m_pWorldData.Serialize();

            // 天气系统
            data["awt"] = ( WeatherManager.instance != null ) ? WeatherManager.instance.Serialize() : ( m_pLoadedAWTData != null ) ? m_pLoadedAWTData.ToValue() : Value.invalid ;
            // Weather comes from the live WeatherManager if there is one, else from the dictionary
            // cached by the last save or load, else Value.invalid; the cache is then set to that
            // result, or to null when it is invalid.
            m_pLoadedAWTData = data["awt"].isValid ? data["awt"].ToDictionary() : null ;

            // 保存加密
            JSON.SaveSecure( path + "game_data.dat", data, "SAVE_DATA_PASSWORD_PLACEHOLDER" ) ;

            // 保存场景
            m_pWorldData.SaveScene();
            // The scene is saved after game_data.dat is written and the cached world dictionary is
            // taken afterwards, while the "world" entry in the file was serialized before
            // SaveScene.
            m_pLoadedWorldData = (ValueDictionary)m_pWorldData.Serialize();
            // Returns true whenever execution reaches this point.
            return true ;
		}
		
		// 读取玩家数据
		public bool Load( string path, Value parameters ) {
            // Decrypts with the same password string Save uses; a null result makes the method
            // call Tools.FileRemove on the profile path and return false.
            ValueDictionary data = (ValueDictionary)JSON.LoadSecure( path + "game_data.dat", "SAVE_DATA_PASSWORD_PLACEHOLDER" ) ;
			if ( data == null ) {
				// 加密失败时
				Tools.FileRemove( path );
				Debug.Log("Save file is old format or damaged and was removed.");
				return false;
			}
            else
            {
                //ID 获取的
                m_pLoadedPlayerData = (ValueDictionary)data["player"];
                // The concrete player data type comes from the saved "object_id" and is filled
                // from the saved player dictionary.
                m_pPlayerData = ObjectTools.CreateBaseEntityData((int)m_pLoadedPlayerData["object_id"], m_pLoadedPlayerData) as PlayerData;
                m_pLoadedAWTData = (ValueDictionary)data["awt"];

                // The position is read from inside the player dictionary, where Save nested it.
                m_pLoadedPlayerPosition = (ValueDictionary)m_pLoadedPlayerData["position"];

                m_pWorldData = new WorldData(InfoManager.worldInfo);
                m_pLoadedWorldData = (ValueDictionary)data["world"];
                // World data is deserialized onto a new WorldData, where Create calls Generate
                // instead.
                m_pWorldData.Deserialize(m_pLoadedWorldData);

                Value vehicleValue;
                // The "vehicle" key exists only when the player was in a vehicle at save time.
                bool result = data.TryGetValue("vehicle", out vehicleValue);
                if (result)
                    m_pLoadedVehicleData = vehicleValue.ToDictionary();
                else
                    m_pLoadedVehicleData = null;
            }
            return true;
        }

        #endregion
    }
}
