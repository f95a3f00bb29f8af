using System.Collections.Generic;
using System;
using UnityEngine;
using System.IO;

#if UNITY_EDITOR
using UnityEditor;
#endif

using System.Security.Cryptography;

namespace fs
{
    [AddComponentMenu("Lumen Forge/Managers/Info Manager")]
    public sealed class InfoManager: Manager
    {
        static InfoManager s_instance = null;
        public const int ENTITIES_OFSET = 100000;
        Texture2D m_pItemIcons;

        WorldInfo m_pWorldInfo;

        ValueDictionary       m_pPlayerDefaults;

        Dictionary<int,ItemRandomScheme>      m_pItemRandomSchemes = new Dictionary<int,ItemRandomScheme>();
        Dictionary<int,ItemRandomElement>     m_pItemRandomElements = new Dictionary<int,ItemRandomElement>();
        Dictionary<int,ItemRandomSchemeSelector> m_pItemRandomSchemeSelectors = new Dictionary<int,ItemRandomSchemeSelector>();
        
        Dictionary<int,ItemInfo>          m_pItems = new Dictionary<int,ItemInfo>();
        Dictionary<int,ChrInfo>           m_pChrs = new Dictionary<int,ChrInfo>();
        Dictionary<int,BulletInfo>        m_pBullets = new Dictionary<int, BulletInfo>();
        Dictionary<int,PropsInfo>         m_pProps = new Dictionary<int,PropsInfo>();
        Dictionary<int,VehicleInfo>       m_pVehicles = new Dictionary<int,VehicleInfo>();
        Dictionary<int,BaseEntityInfo>    m_pBaseEntities = new Dictionary<int,BaseEntityInfo>();
        Dictionary<int,DoorInfo>          m_pDoors = new Dictionary<int,DoorInfo>();
        Dictionary<int,UnderConstructionObjectInfo>  m_pUnderConstructionObjects = new Dictionary<int,UnderConstructionObjectInfo>();
        Dictionary<int,ConstructionObjectInfo> m_pConstructionObjects = new Dictionary<int,ConstructionObjectInfo>();
        Dictionary<int, ObjectInfo>[] m_pSimpleObjects = new Dictionary<int,ObjectInfo>[] { new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>(), new Dictionary<int,ObjectInfo>() };
        Dictionary<int,EffectInfo>        m_pImpacts = new Dictionary<int,EffectInfo>();
        Dictionary<int,EffectInfo>        m_pMuzzles = new Dictionary<int,EffectInfo>();

        ObjectInfoPrefabCache             m_pBaseEntitiesPrefabs = new ObjectInfoPrefabCache();
        ObjectInfoPrefabCache             m_pItemsPrefabs = new ObjectInfoPrefabCache();
        ObjectInfoPrefabCache             m_pChrsPrefabs = new ObjectInfoPrefabCache();
        ObjectInfoPrefabCache             m_pBulletsPrefabs = new ObjectInfoPrefabCache();
        ObjectInfoPrefabCache             m_pPropsPrefabs = new ObjectInfoPrefabCache();
        ObjectInfoPrefabCache             m_pVehiclesPrefabs = new ObjectInfoPrefabCache();
        ObjectInfoPrefabCache[]           m_pSimpleObjectsPrefabs = new ObjectInfoPrefabCache[]{ new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache(), new ObjectInfoPrefabCache() };

        PrefabCache                       m_pPrefabs = new PrefabCache();
        UICache                           m_pUIPrefabs = new UICache();
        AudioCache                        m_pMusicCache = new AudioCache();
        AudioCache                        m_pSoundCache = new AudioCache();

        Dictionary<int,string>            m_pDoorMaterials = new Dictionary<int,string>(16);
        MaterialCache                     m_pDoorMaterialsCache = new MaterialCache();
        Dictionary<MaterialType,MaterialInfo> m_pMaterials = new Dictionary<MaterialType,MaterialInfo>(16);
        Dictionary<PhysicMaterial,MaterialInfo> m_pPhysicMaterials = new Dictionary<PhysicMaterial,MaterialInfo>(16);
        PhysicMaterialCache               m_pPhysicMaterialCache = new PhysicMaterialCache();
        AudioCache                        m_pMaterialsSoundCache = new AudioCache();

        Dictionary<string,AudioItemInfo>  m_pAudioActions = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioActionsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioUI = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioUICache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioDoors = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioDoorsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioActivations = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioActivationsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioEnemies = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioEnemiesCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioAnimals = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioAnimalsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioWeapons = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioWeaponsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioImpacts = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioImpactsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioExplosions = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioExplosionsCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioMusic = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioMusicCache = new AudioCache();
        Dictionary<string,AudioItemInfo>  m_pAudioBackgrounds = new Dictionary<string,AudioItemInfo>();
        AudioCache                        m_pAudioBackgroundsCache = new AudioCache();

		Dictionary<int,CraftingCategory>  m_pCraftingCategories = new Dictionary<int,CraftingCategory>();
		List<CraftingCategory> m_pCraftingCategoriesList = new List<CraftingCategory>();
        Dictionary<int,CraftingRecipe>    m_pCraftingRecipes = new Dictionary<int,CraftingRecipe>();
        List<CraftingRecipe>              m_pCraftingRecipesList = new List<CraftingRecipe>();

		Dictionary<int,ConstructionsCategory>  m_pConstructionsCategories = new Dictionary<int,ConstructionsCategory>();
		List<ConstructionsCategory>            m_pConstructionsCategoriesList = new List<ConstructionsCategory>();
        Dictionary<int,ConstructionInfo>       m_pConstructions = new Dictionary<int,ConstructionInfo>();
        List<ConstructionInfo>                 m_pConstructionList = new List<ConstructionInfo>();

        Dictionary<string,SkillInfo>      m_pSkills = new Dictionary<string,SkillInfo>();

        Dictionary<string,LangInfo>       m_pLanguages = new Dictionary<string,LangInfo>();
        Dictionary<int, string>           m_pControlStrings = new Dictionary<int, string>();

        TextureCache                      m_pHintsTexturesCache = new TextureCache();
        Dictionary<string,string>         m_pHints = new Dictionary<string,string>();

        Dictionary<int,Note>              m_pNotes = new Dictionary<int,Note>();
        Dictionary<int,DialogInfo>        m_pDialogs = new Dictionary<int,DialogInfo>();
        Dictionary<int,QuestInfo>         m_pQuests = new Dictionary<int,QuestInfo>();

        public InfoManager()
            : base ()
        {
        }

        protected override void Awake()
        {
            
            if (s_instance != null)
            {
                Destroy(this);
                return;
            }

            base.Awake();

            s_instance = this;

            String szSteamLib;
            String szLibHash;

            if(IntPtr.Size == 4)
            {
               szSteamLib = Tools.ApplicationPath() + "fs_Data/Plugins/steam_api.dll";
               szLibHash = "o+7g33e2WPyUIxyU5RHM4A==";
            }
            else
            {
               szSteamLib = Tools.ApplicationPath() + "fs64_Data/Plugins/steam_api64.dll";
               szLibHash = "wj+uRrmmR1pmXL4glJ/WMg==";
            }

            FileStream steamLib;

            try
            {
                steamLib = new FileStream(szSteamLib, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                Application.Quit();
                return;
            }

            BinaryReader reader = new BinaryReader(steamLib);

            MD5 md5 = new MD5CryptoServiceProvider();
            
            md5.ComputeHash(reader.ReadBytes((int)steamLib.Length));
            
            string szSteamLibHash = Convert.ToBase64String(md5.Hash);
            
            if (System.String.Compare(szSteamLibHash, szLibHash) != 0)
            {
                Application.Quit();
            }

            Init();
        }

        bool Init()
        {
            InitLanguages();
            InitAudioItems();
            InitObjectsInfo();
            InitCraftInfo();
			InitConstructionsInfo();
            InitSkills();
            InitMaterials();
            InitItemRandom();
            InitWorldInfo();
            InitDefaults();
            LateInit();

            return true;
        }

        public void InitTranslatable()
        {
            InitHints();
            InitNotesInfo();
            InitDialogsInfo();
            InitQuestsInfo();

            ValueDictionary cs = Tr.lang.info.isResource
                            ? JSON.LoadResource(Tr.lang.info.folder + "control_strings").ToDictionary()
                            : JSON.Load(Tr.lang.info.folder + "control_strings.txt").ToDictionary();

            m_pControlStrings = new Dictionary<int, string>(cs.Count);

            foreach (KeyValuePair<string, Value> pair in cs)
            {
                m_pControlStrings[pair.Key.GetHashCode()] = pair.Value.ToString();
            }

            TranslateObjects();

            foreach (SkillInfo skill in m_pSkills.Values)
            {
                skill.name = Tr.T("skill." + skill.id);
                skill.description = Tr.T("skill.d." + skill.id);
            }
        }

        void InitDefaults()
        {
            ValueDictionary defaults = (ValueDictionary)JSON.LoadResource("defaults");
            m_pPlayerDefaults = (ValueDictionary)defaults["player"];
        }

        void InitLanguages()
        {
            string[] requiredFiles = new string[]{
                "control_strings.txt",
                "credits.txt",
                "dialogs.txt",
                "hints.txt",
                "intro.txt",
                "lang.txt",
                "lang_info.txt",
                "manual.txt",
                "notes.txt",
                "objects.txt",
                "outro.txt",
                "quests.txt"
            };

            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("languages");

            foreach (string langId in vl.Keys)
            {
                m_pLanguages[langId] = new LangInfo(langId, (ValueDictionary)vl[langId], true);
            }

            if(Directory.Exists("translations"))
            {
                string[] translations = Directory.GetDirectories("translations");

                foreach (string translation in translations)
                {
                    string drectoryPath = translation.Replace('\\','/') + "/";

                    int foundFiles = 0;
                    string[] subFiles = Directory.GetFiles(drectoryPath);
                    for (int j = 0; j < subFiles.Length; ++j) subFiles[j] = subFiles[j].Replace('\\','/');

                    for (int i = 0; i < requiredFiles.Length; ++i)
                    {
                        if (subFiles.Contains(drectoryPath + requiredFiles[i]))
                        {
                            ++foundFiles;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if(foundFiles == requiredFiles.Length)
                    {
                        vl = (ValueDictionary)JSON.Load(drectoryPath + "lang_info.txt");

                        if (vl == null) continue;

                        foreach (string langId in vl.Keys)
                        {
                            ((ValueDictionary)vl[langId])["folder"] = drectoryPath;
                            m_pLanguages[langId] = new LangInfo(langId, (ValueDictionary)vl[langId], false);
                        }
                    }
                }

            }
        }

        void InitHints()
        {
            ValueDictionary vl = (ValueDictionary)(Tr.lang.info.isResource 
                                        ? JSON.LoadResource(Tr.lang.info.folder + "hints")
                                        : JSON.Load(Tr.lang.info.folder + "hints.txt"));


            m_pHints = vl.ToDictionary<string>();
        }

        void InitItemRandom()
        {
            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("random_items");
            ValueDictionary v;
            int id;

            v = (ValueDictionary)vl["items"];
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pItemRandomElements[id] = new ItemRandomElement(id, v[idStr]);
            }

            v = (ValueDictionary)vl["schemes"];
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pItemRandomSchemes[int.Parse(idStr)] = new ItemRandomScheme(id, v[idStr]);
            }

            v = (ValueDictionary)vl["scheme_selectors"];
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pItemRandomSchemeSelectors[int.Parse(idStr)] = new ItemRandomSchemeSelector(id, v[idStr]);
            }
        }

        void InitAudioItems()
        {
            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("audio_items");
            ValueDictionary v;

            v = (ValueDictionary)vl["actions"];
            AudioItemInfo ai;
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioActionsCache);
                m_pAudioActions[name] = ai;
            }

            v = (ValueDictionary)vl["ui"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioUICache);
                m_pAudioUI[name] = ai;
            }

            v = (ValueDictionary)vl["doors"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioDoorsCache);
                m_pAudioDoors[name] = ai;
            }

            v = (ValueDictionary)vl["weapons"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioWeaponsCache);
                m_pAudioWeapons[name] = ai;
            }

            v = (ValueDictionary)vl["impacts"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioImpactsCache);
                m_pAudioImpacts[name] = ai;
            }

            v = (ValueDictionary)vl["activations"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioActivationsCache);
                m_pAudioActivations[name] = ai;
            }

            v = (ValueDictionary)vl["enemies"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioEnemiesCache);
                m_pAudioEnemies[name] = ai;
            }

            v = (ValueDictionary)vl["animals"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioAnimalsCache);
                m_pAudioAnimals[name] = ai;
            }

            v = (ValueDictionary)vl["explosions"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioExplosionsCache);
                m_pAudioExplosions[name] = ai;
            }

            v = (ValueDictionary)vl["music"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioMusicCache);
                m_pAudioMusic[name] = ai;
            }

            v = (ValueDictionary)vl["backgrounds"];
            foreach (string name in v.Keys)
            {
                ai = new AudioItemInfo(name, (ValueDictionary)v[name], m_pAudioBackgroundsCache);
                m_pAudioBackgrounds[name] = ai;
            }
        }

        void InitMaterials()
        {
            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("materials");
            ValueDictionary v;

			MaterialInfo mi;

            v = (ValueDictionary)vl["physic_materials"];
            foreach (Value entry in v.Values)
            {
				int type = entry.GetValue<int>("material_type", -3);

				if (type != -3 && !m_pMaterials.ContainsKey((MaterialType)type))
				{
					mi = new MaterialInfo(entry);

					m_pMaterials[mi.type] = mi;
					m_pPhysicMaterials[mi.physicMaterial] = mi;
				}
			}

            v = (ValueDictionary)vl["door_materials"];
            foreach (string idStr in v.Keys)
            {
                int id = int.Parse(idStr);

                m_pDoorMaterials[id] = (string)v[idStr];
            }
        }

        void InitWorldInfo()
        {
            m_pWorldInfo = new WorldInfo(JSON.LoadResource("world/world"));
            m_pWorldInfo.Prepare();
        }

        void InitConstructionsInfo()
        {
            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("constructions/constructions");
            ValueDictionary v;

            v = (ValueDictionary)vl["constructions"];
            int id;
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pConstructions.Add(id, new ConstructionInfo(id, (ValueDictionary)v[idStr]));
            }

            m_pConstructionList = new List<ConstructionInfo>(m_pConstructions.Values);

            for (int i = 0; i < m_pConstructionList.Count; ++i)
            {
                m_pConstructionList[i].Prepare();
            }

            v = (ValueDictionary)vl["categories"];
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pConstructionsCategories.Add(id, new ConstructionsCategory(id, (ValueDictionary)v[idStr]));
            }

            m_pConstructionsCategoriesList = new List<ConstructionsCategory>(m_pConstructionsCategories.Values);
        }

        void InitCraftInfo()
        {
            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("crafting");
            ValueDictionary v;

            v = (ValueDictionary)vl["recipes"];
			int id;
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pCraftingRecipes.Add(id, new CraftingRecipe(id, (ValueDictionary)v[idStr]));
            }

            m_pCraftingRecipesList = new List<CraftingRecipe>(m_pCraftingRecipes.Values);

            v = (ValueDictionary)vl["categories"];
            foreach (string idStr in v.Keys)
            {
                id = int.Parse(idStr);
                m_pCraftingCategories.Add(id, new CraftingCategory(id, (ValueDictionary)v[idStr]));
            }

            m_pCraftingCategoriesList = new List<CraftingCategory>(m_pCraftingCategories.Values);

            for (int i = 0; i < m_pCraftingRecipesList.Count; ++i)
            {
                m_pCraftingRecipesList[i].Prepare();
            }
        }

        void InitNotesInfo()
        {
            ValueDictionary vl = (ValueDictionary)(Tr.lang.info.isResource
                                        ? JSON.LoadResource(Tr.lang.info.folder + "notes")
                                        : JSON.Load(Tr.lang.info.folder + "notes.txt"));
            int idx;

            foreach (string idStr in vl.Keys)
            {
                if (!int.TryParse(idStr, out idx)) continue;

                m_pNotes[idx] = new Note(idx, vl[idStr]);
            }

            Debug.Log(string.Format("{0} notes loaded", m_pNotes.Count));
        }

        void InitDialogsInfo()
        {
            ValueDictionary vl = (ValueDictionary)(Tr.lang.info.isResource
                                        ? JSON.LoadResource(Tr.lang.info.folder + "dialogs")
                                        : JSON.Load(Tr.lang.info.folder + "dialogs.txt"));
            int idx;

            foreach (string idStr in vl.Keys)
            {
                if (!int.TryParse(idStr, out idx)) continue;

                m_pDialogs[idx] = new DialogInfo(idx, vl[idStr]);
            }

            Debug.Log(string.Format("{0} dialogs loaded", m_pDialogs.Count));
        }

        void InitQuestsInfo()
        {
            ValueDictionary vl = (ValueDictionary)(Tr.lang.info.isResource
                                        ? JSON.LoadResource(Tr.lang.info.folder + "quests")
                                        : JSON.Load(Tr.lang.info.folder + "quests.txt"));
			int idx;

            foreach (string idStr in vl.Keys)
            {
                if (!int.TryParse(idStr, out idx)) continue;

                m_pQuests[idx] = new QuestInfo(idx, vl[idStr]);
            }

            Debug.Log(string.Format("{0} quests loaded", m_pQuests.Count));
        }

        void InitSkills()
        {
            ValueDictionary vl = (ValueDictionary)JSON.LoadResource("skills");

            foreach (string skillId in vl.Keys)
            {
                m_pSkills.Add(skillId, new SkillInfo(skillId, vl[skillId].ToDictionary()));
            }
        }

        void InitObjectsInfo()
        {
            var v = JSON.LoadResource("objects");
            ValueDictionary o;
            int id, type, subType;

            ValueDictionary vl = v["object"].ToDictionary();
            foreach (string idStr in vl.Keys)
            {
                o = vl[idStr].ToDictionary();
                id = int.Parse(idStr);
                type = GetObjectType(id);
                m_pSimpleObjects[type][id] = new ObjectInfo(id, o);
            }

            vl = v["entity"].ToDictionary();
            foreach (string idStr in vl.Keys)
            {
                o = vl[idStr].ToDictionary();
                id = int.Parse(idStr);
                type = o.GetValue<int>("type", -1);
                subType = o.GetValue<int>("sub_type", -1);

                switch (type)
                {
                    case Types.ENTITY_ITEM:
                        switch(subType)
                        {
                            case Types.ITEM_EXPLOSIVE:
                                m_pItems[id] = new ExplosiveItemInfo(id, o);
                                break;
                            case Types.ITEM_WEAPON:
                                m_pItems[id] = new WeaponItemInfo(id, o);
                                break;
                            case Types.ITEM_AMMO:
                                m_pItems[id] = new AmmoItemInfo(id, o);
                                break;
                            case Types.ITEM_ARMOR:
                                m_pItems[id] = new ArmorItemInfo(id, o);
                                break;
                            case Types.ITEM_BAG:
                                m_pItems[id] = new BagItemInfo(id, o);
                                break;
                            case Types.ITEM_USABLE:
                                int bwid = o["usable_type"].ToInt();
                                switch(bwid)
                                {
                                    case Types.USABLE_FOOD:
                                        m_pItems[id] = new SuppliesItemInfo(id, o);
                                        break;
                                    case Types.USABLE_DRINK:
                                        m_pItems[id] = new SuppliesItemInfo(id, o);
                                        break;
                                    case Types.USABLE_MED:
                                        m_pItems[id] = new MedItemInfo(id, o);
                                        break;
                                    case Types.USABLE_CAMPFIRE:
                                        m_pItems[id] = new CampfireItemInfo(id, o);
                                        break;
                                    case Types.USABLE_RADIO:
                                        m_pItems[id] = new RadioItemInfo(id, o);
                                        break;
                                    case Types.USABLE_PORTABLE_RESTING_PLACE:
                                        m_pItems[id] = new PortableRestingPlaceItemInfo(id, o);
                                        break;
                                    case Types.USABLE_PORTABLE_TRAP:
                                        m_pItems[id] = new PortableTrapItemInfo(id, o);
                                        break;
                                    case Types.USABLE_FUEL:
                                        m_pItems[id] = new FuelItemInfo(id, o);
                                        break;
                                }
                                break;
                            case Types.ITEM_MISC:
                                m_pItems[id] = new MiscItemInfo(id, o);
                                break;
                            case Types.ITEM_UNIQUE:
                                m_pItems[id] = new UniqueItemInfo(id, o);
                                break;
                            case Types.ITEM_GADGET:
                                int gId = o["gadget_type"].ToInt();
                                switch(gId)
                                {
                                    case Types.GADGET_FLASHLIGHT:
                                        m_pItems[id] = new FlashlightItemInfo(id, o);
                                        break;
                                    default:
                                        m_pItems[id] = new GadgetItemInfo(id, o);
                                        break;
                                }
                                break;
                            case Types.ITEM_NOTE:
                                m_pItems[id] = new NoteItemInfo(id, o);
                                break;
                            case Types.ITEM_POT:
                                m_pItems[id] = new PotItemInfo(id, o);
                                break;
                            case Types.ITEM_CONTAINER:
                                m_pItems[id] = new ContainerItemInfo(id, o);
                                break;
                        }
                        break;
                    case Types.ENTITY_PLAYER:
                        m_pChrs[id] = new PlayerInfo(id, o);
                        break;
                    case Types.ENTITY_NPC:
                        switch(subType)
                        {
                            case Types.NPC_HUMAN:
                                m_pChrs[id] = new HumanNPCInfo(id, o);
                                break;
                            default:
                                m_pChrs[id] = new NPCInfo(id, o);
                                break;
                        }
                        break;
                    case Types.ENTITY_ANIMAL:
                        m_pChrs[id] = new AnimalInfo(id, o);
                        break;
                    case Types.ENTITY_ENEMY:
                        switch(subType)
                        {
                            case Types.ENEMY_GAUNT:
                                m_pChrs[id] = new GauntInfo(id, o);
                                break;
                            case Types.ENEMY_PIERCER:
                                m_pChrs[id] = new PiercerInfo(id, o);
                                break;
                            case Types.ENEMY_JACKAL_JUMPER:
                                m_pChrs[id] = new JackalJumperInfo(id, o);
                                break;
                            default:
                                m_pChrs[id] = new EnemyInfo(id, o);
                                break;
                        }
                        break;
                    case Types.ENTITY_VEHICLE:
                        m_pVehicles[id] = new VehicleInfo(id, o);
                        break;
                    case Types.ENTITY_BULLET:
                        m_pBullets[id] = new BulletInfo(id, o);
                        break;
                    case Types.ENTITY_PROPS:
                        switch(subType)
                        {
                            case Types.PROPS_RESTING_PLACE:
                                m_pProps[id] = new RestingPlaceInfo(id, o);
                                break;
                            case Types.PROPS_PORTABLE_RESTING_PLACE:
                                m_pProps[id] = new PortableRestingPlaceInfo(id, o);
                                break;
                            case Types.PROPS_HIDDEN_PLACE:
                                m_pProps[id] = new HiddenPlaceInfo(id, o);
                                break;
                            case Types.PROPS_CONTAINER:
                                m_pProps[id] = new ContainerInfo(id, o);
                                break;
                            case Types.PROPS_CAMPFIRE:
                                m_pProps[id] = new CampfireInfo(id, o);
                                break;
                            case Types.PROPS_RADIO:
                                m_pProps[id] = new RadioInfo(id, o);
                                break;
                            case Types.PROPS_RESOURCE_SOURCE:
                                m_pProps[id] = new ResourceSourceInfo(id, o);
                                break;
                            case Types.PROPS_LIGHT_SOURCE:
                                m_pProps[id] = new LightSourceInfo(id, o);
                                break;
                            case Types.PROPS_WORKBENCH:
                                m_pProps[id] = new WorkbenchInfo(id, o);
                                break;
                            case Types.PROPS_TRAP:
                                m_pProps[id] = new TrapInfo(id, o);
                                break;
                        }
                        break;
                    case Types.ENTITY_BASE:
                        switch(subType)
                        {
                            case Types.BASE_DOOR:
                                m_pDoors[id] = new DoorInfo(id, o);
                                break;
                            case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
                                m_pUnderConstructionObjects[id] = new UnderConstructionObjectInfo(id, o);
                                break;
                            case Types.BASE_CONSTRUCTION_OBJECT:
                                int ct = o["construction_type"].ToInt();
                                switch(ct)
                                {
                                    case Types.CONSTRUCTION_BUILDING:
                                        m_pConstructionObjects[id] = new BuildingConstructionObjectInfo(id, o);
                                        break;
                                    case Types.CONSTRUCTION_BARRAGE:
                                        m_pConstructionObjects[id] = new BarrageConstructionObjectInfo(id, o);
                                        break;
                                    case Types.CONSTRUCTION_MISC:
                                        m_pConstructionObjects[id] = new MiscConstructionObjectInfo(id, o);
                                        break;
                                    default:
                                        m_pConstructionObjects[id] = new ConstructionObjectInfo(id, o);
                                        break;
                                }
                                break;
                            default:
                                m_pBaseEntities[id] = new BaseEntityInfo(id, o);
                                break;
                        }
                        break;
                    case Types.ENTITY_EFFECT:
                        switch(subType)
                        {
                            case Types.EFFECT_IMPACT:
                                m_pImpacts[id] = new EffectInfo(id, o);
                                break;
                            case Types.EFFECT_MUZZLE:
                                m_pMuzzles[id] = new EffectInfo(id, o);
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }

            foreach (int key in m_pProps.Keys) m_pProps[key].Prepare();
            foreach (int key in m_pChrs.Keys) m_pChrs[key].Prepare();
            foreach (int key in m_pBaseEntities.Keys) m_pBaseEntities[key].Prepare();
            foreach (int key in m_pUnderConstructionObjects.Keys) m_pUnderConstructionObjects[key].Prepare();
            foreach (int key in m_pVehicles.Keys) m_pVehicles[key].Prepare();

            m_pItemIcons = new Texture2D(4096, 4096, TextureFormat.DXT5, false);

            var itemsList = new List<ItemInfo>();
            var iconsList = new List<Texture2D>();
            ItemInfo curItem;

            foreach (int key in m_pItems.Keys)
            {
                curItem = m_pItems[key];
                curItem.Prepare();
                itemsList.Add(curItem);
                iconsList.Add(Resources.Load(curItem.icon, typeof(Texture2D)) as Texture2D);
            }

            Texture2D[] icons = iconsList.ToArray();
            Rect[] coords = m_pItemIcons.PackTextures(icons, 0, 4096);

            int i;
            for (i = 0; i < itemsList.Count; i++)
            {
                itemsList[i].atlas = m_pItemIcons;
                itemsList[i].atlasCoords = coords[i];
            }

            itemsList.Clear();
            iconsList.Clear();
            foreach (var item in icons) Resources.UnloadAsset(item);
            icons = null;
        }

        void LateInit()
        {
            foreach (int key in m_pItems.Keys) m_pItems[key].LatePrepare();
            foreach (int key in m_pProps.Keys) m_pProps[key].LatePrepare();
            foreach (int key in m_pChrs.Keys) m_pChrs[key].LatePrepare();
        }

        void TranslateObjects()
        {
			ValueDictionary vl = (ValueDictionary)(Tr.lang.info.isResource 
	                                        ? JSON.LoadResource(Tr.lang.info.folder + "objects")
	                                        : JSON.Load(Tr.lang.info.folder + "objects.txt"));

	        Dictionary<int,string> objectsNames = new Dictionary<int,string>(vl.Count);

	        foreach (KeyValuePair<string,Value> entry in vl)
	        {
	            objectsNames[entry.Key.GetHashCode()] = entry.Value.ToString();
	        }

			string sT;

	        for (int i = 0; i < m_pSimpleObjects.Length; ++i)
	        {
	            Dictionary<int,ObjectInfo> d = m_pSimpleObjects[i];

	            foreach (ObjectInfo item in d.Values)
	            {
	            	if (item == null) continue;
	                if(objectsNames.TryGetValue(item.nameKeyHash, out sT))
	                {
	                    item.name = sT;
	                }
	            }
	        }

	        BaseEntityInfo o;

	        foreach (int key in m_pBaseEntities.Keys)
	        {
	            o = m_pBaseEntities[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }

	            if(objectsNames.TryGetValue(o.descriptionKeyHash, out sT))
	            {
	                o.description = sT;
	            }
	        }

	        foreach (int key in m_pProps.Keys)
	        {
	            o = m_pProps[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }

	            if(objectsNames.TryGetValue(o.descriptionKeyHash, out sT))
	            {
	                o.description = sT;
	            }
	        }

	        foreach (int key in m_pChrs.Keys)
	        {
	            o = m_pChrs[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }

	            if(objectsNames.TryGetValue(o.descriptionKeyHash, out sT))
	            {
	                o.description = sT;
	            }
	        }

	        foreach (int key in m_pUnderConstructionObjects.Keys)
	        {
	            o = m_pUnderConstructionObjects[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }

	            if(objectsNames.TryGetValue(o.descriptionKeyHash, out sT))
	            {
	                o.description = sT;
	            }
	        }

	        foreach (int key in m_pConstructionObjects.Keys)
	        {
	            o = m_pConstructionObjects[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }
	        }

	        foreach (int key in m_pItems.Keys)
	        {
	            o = m_pItems[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }

	            if(objectsNames.TryGetValue(o.descriptionKeyHash, out sT))
	            {
	                o.description = sT;
	            }
	        }

	        foreach (int key in m_pBullets.Keys)
	        {
	            o = m_pBullets[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }
	        }

	        foreach (int key in m_pVehicles.Keys)
	        {
	            o = m_pVehicles[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }

	            if(objectsNames.TryGetValue(o.descriptionKeyHash, out sT))
	            {
	                o.description = sT;
	            }
	        }

	        foreach (int key in m_pDoors.Keys)
	        {
	            o = m_pDoors[key];

	            if(objectsNames.TryGetValue(o.nameKeyHash, out sT))
	            {
	                o.name = sT;
	            }
	        }
	    }

        public void ClearCaches()
        {
            const float timeoffset = 180f;

            m_pBaseEntitiesPrefabs.ClearCache(timeoffset);
            m_pItemsPrefabs.ClearCache(timeoffset);
            m_pChrsPrefabs.ClearCache(timeoffset);
            m_pBulletsPrefabs.ClearCache(timeoffset);
            m_pPropsPrefabs.ClearCache(timeoffset);
            m_pVehiclesPrefabs.ClearCache(timeoffset);
            for (int i = 0; i < m_pSimpleObjectsPrefabs.Length; ++i) m_pSimpleObjectsPrefabs[i].ClearCache(timeoffset);
            m_pPrefabs.ClearCache(timeoffset);
            m_pUIPrefabs.ClearCache(timeoffset);
            m_pMusicCache.ClearCache(timeoffset);
            m_pSoundCache.ClearCache(timeoffset);
            m_pDoorMaterialsCache.ClearCache(timeoffset);
            m_pAudioActionsCache.ClearCache(timeoffset);
            m_pAudioUICache.ClearCache(timeoffset);
            m_pAudioDoorsCache.ClearCache(timeoffset);
            m_pAudioActivationsCache.ClearCache(timeoffset);
            m_pAudioEnemiesCache.ClearCache(timeoffset);
            m_pAudioAnimalsCache.ClearCache(timeoffset);
            m_pAudioWeaponsCache.ClearCache(timeoffset);
            m_pAudioImpactsCache.ClearCache(timeoffset);
            m_pAudioExplosionsCache.ClearCache(timeoffset);
            m_pAudioMusicCache.ClearCache(timeoffset);
            m_pAudioBackgroundsCache.ClearCache(timeoffset);
            m_pHintsTexturesCache.ClearCache(timeoffset);

            Resources.UnloadUnusedAssets();
        }

        public static new InfoManager instance { get { return s_instance; } }

        public override int type { get { return Types.MANAGER_INFO; } }

		public static MaterialInfo GetMaterialInfo(MaterialType type)
		{
            MaterialInfo mi = s_instance.m_pMaterials.TryGetValue(type);
            return mi;
		}

		public static MaterialInfo GetMaterialInfo(PhysicMaterial physicMaterial)
		{
            if(physicMaterial == null) return GetMaterialInfo(MaterialType.Default);

            MaterialInfo mi = s_instance.m_pPhysicMaterials.TryGetValue(physicMaterial);

            if (mi == null)
                mi = GetMaterialInfo(MaterialType.Default);

            return mi;
		}

        public static Dictionary<int,BulletInfo> bulletsInfo { get { return s_instance.m_pBullets; } }
        public static Dictionary<int,EffectInfo> impactsInfo { get { return s_instance.m_pImpacts; } }
        public static Dictionary<int,EffectInfo> muzzlessInfo { get { return s_instance.m_pMuzzles; } }
        public static WorldInfo worldInfo { get { return s_instance.m_pWorldInfo; } }

        public static ItemInfo[] ItemsToArray()
        {
            ItemInfo[] array = new ItemInfo[s_instance.m_pItems.Count];
            s_instance.m_pItems.Values.CopyTo(array, 0);
            return array; 
        }

        public static Texture2D[] ItemsAtlases()
        {
            return new Texture2D[]{ s_instance.m_pItemIcons }; 
        }

        public static bool IsSimpleObject(int id)
        {
            return (id < ENTITIES_OFSET);
        }

        public static int GetObjectType(int id)
        {
            return (id >= 100000) ? (int)(id / 100000) : (int)(id / 10000);
        }

        public static int GetObjectSubType(int id)
        {
            return (id - (int)(id/100000)*100000)/1000;
        }

        public static int GetStartIdByObjectType(int type)
        {
            return type * 100000;
        }

        public static ItemRandomElement GetItemRandomElement(int id)
        {
            return s_instance.m_pItemRandomElements.TryGetValue(id);
        }

        public static ItemRandomScheme GetItemRandomScheme(int id)
        {
            return s_instance.m_pItemRandomSchemes.TryGetValue(id);
        }

        public static ItemRandomSchemeSelector GetItemRandomSchemeSelector(int id)
        {
            return s_instance.m_pItemRandomSchemeSelectors.TryGetValue(id);
        }

        public static CraftingRecipe GetCraftingRecipe(int id)
        {
            return s_instance.m_pCraftingRecipes.TryGetValue(id);
        }

		public static List<CraftingRecipe> GetCraftingRecipes()
		{
			return s_instance.m_pCraftingRecipesList;
		}

		public static List<CraftingRecipe> GetCraftingRecipes(int category)
		{
            List<CraftingRecipe> ret = new List<CraftingRecipe>();

            for (int i = 0; i < s_instance.m_pCraftingRecipesList.Count; ++i)
            {
                if (category == s_instance.m_pCraftingRecipesList[i].categoryId)
                    ret.Add(s_instance.m_pCraftingRecipesList[i]);
            }

            return ret;
        }

		public static List<CraftingCategory> GetCraftingCategories()
		{
            return s_instance.m_pCraftingCategoriesList;
        }

		public static CraftingCategory GetCraftingCategory(int category)
		{
            CraftingCategory ret = null;
            s_instance.m_pCraftingCategories.TryGetValue(category, out ret);
            return ret;
        }

		public static List<ConstructionsCategory> GetConstructionsCategories()
		{
            return s_instance.m_pConstructionsCategoriesList;
        }

		public static ConstructionsCategory GetConstructionsCategory(int category)
		{
            ConstructionsCategory ret = null;
            s_instance.m_pConstructionsCategories.TryGetValue(category, out ret);
            return ret;
        }

        public static ConstructionInfo GetConstruction(int id)
        {
            return s_instance.m_pConstructions.TryGetValue(id);
        }

		public static List<ConstructionInfo> GetConstructions()
		{
			return s_instance.m_pConstructionList;
		}

		public static List<ConstructionInfo> GetConstructions(int category)
		{
            List<ConstructionInfo> ret = new List<ConstructionInfo>();

            for (int i = 0; i < s_instance.m_pConstructionList.Count; ++i)
            {
                if (category == s_instance.m_pConstructionList[i].categoryId)
                    ret.Add(s_instance.m_pConstructionList[i]);
            }

            return ret;
        }

        public static ObjectInfo GetInfo(int id)
        {
            ObjectInfo info = null;

            int type;

            type = GetObjectType(id);

            if(id < ENTITIES_OFSET)
            {
                info = GetSimpleInfo(id);
            }
            else
            {
                int subType = GetObjectSubType(id);

                switch(type)
                {
                    case Types.ENTITY_PLAYER:
                        info = GetChrInfo(id);
                        break;
                    case Types.ENTITY_EFFECT:
                        switch(subType)
                        {
                            case Types.EFFECT_IMPACT:
                                info = GetImpactInfo(id);
                                break;
                            case Types.EFFECT_MUZZLE:
                                info = GetMuzzleInfo(id);
                                break;
                        }
                        break;
                    case Types.ENTITY_VEHICLE:
                        info = GetVehicleInfo(id);
                        break;
                    case Types.ENTITY_NPC:
                        info = GetChrInfo(id);
                        break;
                    case Types.ENTITY_ANIMAL:
                        info = GetChrInfo(id);
                        break;
                    case Types.ENTITY_ENEMY:
                        info = GetChrInfo(id);
                        break;
                    case Types.ENTITY_BULLET:
                        info = GetBulletInfo(id);
                        break;
                    case Types.ENTITY_PROPS:
                        info = GetPropsInfo(id);
                        break;
                    case Types.ENTITY_ITEM:
                        info = GetItemInfo(id);
                        break;
                    case Types.ENTITY_BASE:
                        switch(subType)
                        {
                            case Types.BASE_DOOR:
                                info = GetDoorInfo(id);
                                break;
                            case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
                                info = GetUnderConstructionObjectInfo(id);
                                break;
                            case Types.BASE_CONSTRUCTION_OBJECT:
                                info = GetConstructionObjectInfo(id);
                                break;
                            default:
                                info = GetBaseEntityInfo(id);
                                break;
                        }
                        break;
                }

                return info;
            }

            return info;
        }

        public static ObjectInfo GetSimpleInfo(int id)
        {
            ObjectInfo info = null;
            int type = GetObjectType(id);
            s_instance.m_pSimpleObjects[type].TryGetValue(id, out info);
            return info;
        }

        public static BaseEntityInfo GetBaseEntityInfo(int id)
        {
            return s_instance.m_pBaseEntities.TryGetValue(id);
        }

        public static DoorInfo GetDoorInfo(int id)
        {
            return s_instance.m_pDoors.TryGetValue(id);
        }

		public static UnderConstructionObjectInfo GetUnderConstructionObjectInfo(int id)
		{
			return s_instance.m_pUnderConstructionObjects.TryGetValue(id);
		}

		public static ConstructionObjectInfo GetConstructionObjectInfo(int id)
		{
			return s_instance.m_pConstructionObjects.TryGetValue(id);
		}

        public static SkillInfo GetSkill(string id)
        {
            return s_instance.m_pSkills[id];
        }

        public static EffectInfo GetImpactInfo(int id)
        {
            return s_instance.m_pImpacts.TryGetValue(id);
        }

        public static EffectInfo GetMuzzleInfo(int id)
        {
            return s_instance.m_pMuzzles.TryGetValue(id);
        }

        public static ItemInfo GetItemInfo(int id)
        {
            return s_instance.m_pItems.TryGetValue(id);
        }

        public static ChrInfo GetChrInfo(int id)
        {
            return s_instance.m_pChrs.TryGetValue(id);
        }

        public static VehicleInfo GetVehicleInfo(int id)
        {
            return s_instance.m_pVehicles.TryGetValue(id);
        }

        public static PropsInfo GetPropsInfo(int id)
        {
            return s_instance.m_pProps.TryGetValue(id);
        }

        public static BulletInfo GetBulletInfo(int id)
        {
            return s_instance.m_pBullets.TryGetValue(id);
        }

        public static AudioItemInfo GetEnemyAudioInfo(string name)
        {
            return s_instance.m_pAudioEnemies.TryGetValue(name);
        }

        public static AudioItemInfo GetAnimalAudioInfo(string name)
        {
            return s_instance.m_pAudioAnimals.TryGetValue(name);
        }

        public static AudioItemInfo GetDoorAudioInfo(string name)
        {
            return s_instance.m_pAudioDoors.TryGetValue(name);
        }

        public static AudioItemInfo GetExplosionAudioInfo(string name)
        {
            return s_instance.m_pAudioExplosions.TryGetValue(name);
        }

        public static AudioItemInfo GetWeaponAudioInfo(string name)
        {
            return s_instance.m_pAudioWeapons.TryGetValue(name);
        }

        public static AudioItemInfo GetImpactAudioInfo(string name)
        {
            return s_instance.m_pAudioImpacts.TryGetValue(name);
        }

        public static AudioItemInfo GetActionAudioInfo(string name)
        {
            return s_instance.m_pAudioActions.TryGetValue(name);
        }

        public static AudioItemInfo GetUIAudioInfo(string name)
        {
            return s_instance.m_pAudioUI.TryGetValue(name);
        }

        public static AudioItemInfo GetActivationAudioInfo(string name)
        {
            return s_instance.m_pAudioActivations.TryGetValue(name);
        }

        public static AudioItemInfo GetMusicAudioInfo(string name)
        {
            return s_instance.m_pAudioMusic.TryGetValue(name);
        }

        public static AudioItemInfo GetBackgroundsAudioInfo(string name)
        {
            return s_instance.m_pAudioBackgrounds.TryGetValue(name);
        }

        public static LangInfo GetLangInfo(string id)
        {
            return s_instance.m_pLanguages.TryGetValue(id);
        }

        public static int questsCount { get {return (s_instance == null ||(object)s_instance.m_pQuests == null ? 0 : s_instance.m_pQuests.Count); } }

        public static Dictionary<string,LangInfo> availableLanguages { get { return s_instance.m_pLanguages; } }

        public static string GetControlString(string id)
        {
            string str;

            if (s_instance.m_pControlStrings.TryGetValue(id.GetHashCode(), out str))
                return str;


            return id;
        }

        public static string GetHint(string id)
        {
            return s_instance.m_pHints.TryGetValue(id);
        }

        public static Texture GetHintTexture(string resourcePath)
        {
            return GetResourceCacheItem<Texture>(s_instance.m_pHintsTexturesCache, resourcePath);
        }

        public static Note GetNote(int id)
        {
            return s_instance.m_pNotes.TryGetValue(id);
        }

        public static DialogInfo GetDialogInfo(int id)
        {
            return s_instance.m_pDialogs.TryGetValue(id);
        }

        public static QuestInfo GetQuestInfo(int id)
        {
            return s_instance.m_pQuests.TryGetValue(id);
        }

        public static Transform GetSimplePrefab(ObjectInfo info)
        {
            if(info == null) return null;
            int type = GetObjectType(info.id);
            return s_instance.m_pSimpleObjectsPrefabs[type].Get(info);
        }

        public static Transform GetBaseEntityPrefab(ObjectInfo info)
        {
            if(info == null) return null;
            return s_instance.m_pBaseEntitiesPrefabs.Get(info);
        }

        public static Transform GetItemPrefab(ObjectInfo info)
        {
            if(info == null) return null;
            return s_instance.m_pItemsPrefabs.Get(info);
        }

        public static Transform GetChrPrefab(ObjectInfo info)
        {
            if(info == null) return null;
            return s_instance.m_pChrsPrefabs.Get(info);
        }

        public static Transform GetBulletPrefab(ObjectInfo info)
        {
            if(info == null) return null;
            return s_instance.m_pBulletsPrefabs.Get(info);
        }

        public static Transform GetPropPrefab(ObjectInfo info)
        {
            if(info == null) return null;
            return s_instance.m_pPropsPrefabs.Get(info);
        }

        public static Transform GetVehiclePrefab(ObjectInfo info)
        {
            if(info == null) return null;
            return s_instance.m_pVehiclesPrefabs.Get(info);
        }

        public static Transform GetPrefab(ObjectInfo info)
        { 
            int type = GetObjectType(info.id);

            if( info.id < ENTITIES_OFSET )
                return GetSimplePrefab(info);
            else
            {
                switch(type)
                {
                    case Types.ENTITY_EFFECT: 
                    case Types.ENTITY_BASE: return GetBaseEntityPrefab(info);
                    case Types.ENTITY_PROPS: return GetPropPrefab(info);
                    case Types.ENTITY_VEHICLE: return GetVehiclePrefab(info);
                    case Types.ENTITY_PLAYER:
                    case Types.ENTITY_NPC:
                    case Types.ENTITY_ENEMY:
                    case Types.ENTITY_ANIMAL: return GetChrPrefab(info);
                    case Types.ENTITY_ITEM: return GetItemPrefab(info);
                    case Types.ENTITY_BULLET: return GetBulletPrefab(info);
                }
            }
            return null;
        }

        public static Material GetDoorMaterial(int id)
        {
            return GetResourceCacheItem<Material>(s_instance.m_pDoorMaterialsCache, s_instance.m_pDoorMaterials[id]);
        }

        public static Material GetDoorMaterial(string resourcePath)
        {
            return GetResourceCacheItem<Material>(s_instance.m_pDoorMaterialsCache, resourcePath);
        }

        public static Transform GetPrefab(string resourcePath)
        {
            return GetResourceCacheItem<Transform>(s_instance.m_pPrefabs, resourcePath);
        }

        public static GameObject GetUIPrefab(string resourcePath)
        {
            return GetResourceCacheItem<GameObject>(s_instance.m_pUIPrefabs, resourcePath);
        }

        public static AudioClip GetMusic(string resourcePath)
        {
            return GetResourceCacheItem<AudioClip>(s_instance.m_pMusicCache, resourcePath);
        }

        public static AudioClip GetSound(string resourcePath)
        {
            return GetResourceCacheItem<AudioClip>(s_instance.m_pSoundCache, resourcePath);
        }

        public static AudioClip GetMaterialsSound( string resourcePath)
        {
            return GetResourceCacheItem<AudioClip>(s_instance.m_pMaterialsSoundCache, resourcePath);
        }

        public static PhysicMaterial GetPhysicMaterial(string resourcePath )
        {
            return GetResourceCacheItem<PhysicMaterial>(s_instance.m_pPhysicMaterialCache, resourcePath);
        }

        public static ValueDictionary GetPlayerDefaults(int id)
        {
            Value sv = Value.invalid;
            s_instance.m_pPlayerDefaults.TryGetValue(id.ToString(), out sv);
            return (sv.isValid) ? sv.ToDictionary() : null;
        }

        static T GetResourceCacheItem<T>(ResourceCache<T> cache, string resourcePath) where T : class
        {
            if(resourcePath.IsEmpty()) return null;

            return cache.Get(resourcePath);
        }
    }

}
