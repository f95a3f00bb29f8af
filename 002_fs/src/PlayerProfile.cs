/*
 * Manages save profiles as directories under Tools.GetProfilePath(uid), each holding an encrypted
 * game_data.dat and a world/ subfolder, and keeps one static active profile that
 * PlayerGameData.instance reads through. A new game goes through Create for directory setup, then
 * CreateGameData, then Save. An existing game goes through Load, which first checks the file with
 * ProfileIsValid. ProfileIsValid deletes a profile directory whose file cannot be decrypted or
 * whose version is older than PlayerGameData.VERSION, so Exists and Load can remove saves as a
 * side effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    /// <summary> 玩家存档 </summary>
    public sealed class PlayerProfile
    {
        ///=================================================
        /// 常量
        ///=================================================
        #region Constants

        public const string             C_DEFAULT_PROFILE_ID        = "ad967a28-7610-41fb-94df-b74712940875" ;  // 默认档位ID

        #endregion


        ///=================================================
        /// 静态成员
        ///=================================================
        #region StaticVariables

        private static PlayerProfile    s_activeProfile = null;                                         // 激活的玩家档位

        #endregion


        ///=================================================
        /// 成员字段
        ///=================================================
        #region Variables

        private PlayerGameData          m_pData = null;                                                 // 玩家游戏数据
        /// <summary>
        /// Directory name of the profile; empty until Create or Load sets it.
        /// </summary>
        private string                  m_pUid = string.Empty;                                          // 玩家存档ID

        #endregion


        ///=================================================
        /// 访问器
        ///=================================================
        #region Accessors

        /// <summary> 玩家数据 </summary>
        /// <value> The player.</value>
        public PlayerData player {
            get {
                return m_pData == null ? null : m_pData.player;
            }
        }

        /// <summary> 游戏数据 </summary>
        /// <value> The data.</value>
        public PlayerGameData data {
            get {
                return m_pData;
            }
            private set {
                m_pData = value;
            }
        }

        /// <summary> 玩家 ID </summary>
        /// <value> The uid.</value>
        public string uid {
            get {
                return m_pUid;
            }
        }

        /// <summary> 档位是否有效 </summary>
        /// <value> <c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool isValid {
            // A profile is usable only once game data exists, through CreateGameData or Load.
            get {
                return( m_pData != null ) ;
            }
        }

        /// <summary> 档位是否激活 </summary>
        /// <value> <c>true</c> if this instance is actived; otherwise, <c>false</c>.</value>
        public bool isActived {
            get {
                // Reflects whether any profile is active, not whether this one is.
                return( s_activeProfile != null ) ;
            }
        }

        /// <summary> 游戏数据目录 </summary>
        /// <value> The data path.</value>
        public string dataPath {
            get {
                // Every file path below derives from uid, so uid must be set first.
                return Tools.GetProfilePath(m_pUid) ;
            }
        }

        /// <summary> 游戏场景目录 </summary>
        /// <value> The scenes path.</value>
        public string scenesPath {
            get {
                return ( dataPath + "world/" );
            }
        }

        /// <summary> 激活的玩家档位 </summary>
        /// <value> The instance.</value>
        public static PlayerProfile instance {
            get {
                return s_activeProfile ;
            }
        }

        #endregion


        ///=================================================
        /// 辅助方法
        ///=================================================
        #region Methods

        // 构造函数
        public PlayerProfile()
        {}

        // 创建玩家存档
        public static PlayerProfile Create(Value data, string uid) {
            // Remove old profile if need
            if ( Exists( uid ) ) {
	            // Exists also runs ProfileIsValid, which may already delete a damaged or outdated
	            // profile; a valid one is removed so the new game starts empty.
	            Remove( uid );
	        }	

			// An empty uid gets a freshly generated one.
			string id = uid.IsEmpty() ? Uid.Generate() : uid ;
			string profilePath = Tools.GetProfilePath(id) ;

			Tools.MkDir(profilePath);
			Tools.MkDir(profilePath+"world/");
			
			var profile = new PlayerProfile();
			profile.m_pUid = id ;
            // m_pData is still null here, so this Save returns false and writes nothing;
            // game_data.dat appears only after CreateGameData and a later Save.
            profile.Save(false);
			return profile;
		}

        // 读取玩家存档
        public static PlayerProfile Load(string uid, Value parameters) {
            // Damaged or outdated profiles are deleted by this check and yield null.
            if (!ProfileIsValid( uid )) {
				return null;
			}
			
			try {
				
				var profile = new PlayerProfile();
				profile.m_pUid = uid;
				profile.m_pData = new PlayerGameData();
				// A failed decrypt inside PlayerGameData.Load also yields null; any exception is
				// logged and likewise ends in null.
				if (profile.m_pData.Load(profile.dataPath, parameters) == false) {
					return null;
				}
				return profile;

			} catch (System.Exception e) {
				UnityEngine.Debug.LogException( e );
			}
			return null;
		}
		
		public static bool ProfileIsValid(string uid) {
            string profilePath = Tools.GetProfilePath( uid ) ;
			if (!Tools.DirIsExists(profilePath)) {
				return false;
			}
			if (!Tools.FileIsExists(profilePath + "game_data.dat")) {
				return false;
			}
			// The whole file is decrypted just to read "version"; a missing version counts as 0
			// and is therefore treated as outdated.
			ValueDictionary data = (ValueDictionary)JSON.LoadSecure( profilePath + "game_data.dat", "SAVE_DATA_PASSWORD_PLACEHOLDER" );
			if ( data == null ) {
                Tools.DirRemove(profilePath);
                return false;
			}
			int version = data.GetValue<int>( "version", 0 );
            // 如果版本号发生改变了,则将之前的版本进行删除
            if(version<PlayerGameData.VERSION)
            {
                Tools.DirRemove(profilePath);
                return false;
            } 

			return true;
		}

        public static bool Activate(PlayerProfile profile) {
            if ( profile == null )
                return false ;

            // Replaces any previously active profile without deactivating it first.
            s_activeProfile = profile ;
            return true ;
        }

        public static bool Deactivate() {
            if ( s_activeProfile == null )
                return false ;

            s_activeProfile = null ;
            return true ;
        }

        public static bool Exists(string uid) {
            return ( Tools.DirIsExists( Tools.GetProfilePath(uid) ) && ProfileIsValid( uid ) ) ;
        }
	
	    // 删除玩家存档
		public static void Remove(string uid) {
			Tools.DirRemove(Tools.GetProfilePath(uid));
		}

        // 获取玩家存档列表
        public static List<string> GetProfiles() {
            List<string> uids = new List<string>() ;

            // Only the fixed default profile id is listed.
            uids.Add( C_DEFAULT_PROFILE_ID ) ;
            
			return uids;
		}

        // 创建游戏数据
        public bool CreateGameData( Value data ) {
			m_pData = new PlayerGameData();
			m_pData.Create( data );
			// The created player takes the profile uid; the result of Create is ignored, so this
			// always reports true.
			m_pData.player.uid = uid ;
            return true;
		}
		
        // 保存玩家存档
        public bool Save( Value parameters ) {
            // Returns false without writing when no game data exists yet.
            return( isValid ? m_pData.Save(dataPath, parameters) : false ) ;
		}

		#endregion
    }
}
