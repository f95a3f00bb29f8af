/*
 * Holds the saved state of one scene. Load reads an encrypted JSON file named after the scene id
 * from the profile's scenes folder. Save writes the scene manager's serialized state back there,
 * together with the event trigger and audio event trigger records kept here. Those records are
 * read and changed through the getters and setters in between. isNew stays true until a save file
 * has been loaded successfully.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public sealed class SceneData
    {
        public const int VERSION = 2;

        private SceneInfo m_pInfo;
        private bool m_pIsNew = true;

        private ValueDictionary m_pSaveData = Value.invalid;
        private Dictionary<string, EventTriggerData> m_pEventTriggers = new Dictionary<string, EventTriggerData>();
        private Dictionary<string, EventTriggerData> m_pAudioEventTriggers = new Dictionary<string, EventTriggerData>();

        #region Properties
        public SceneInfo info { get { return m_pInfo; } }
        public bool isNew { get { return m_pIsNew; } }
        public string id { get { return m_pInfo.id; } }
        public string name { get { return m_pInfo.name; } }
        public float size { get { return m_pInfo.size; } }
        public WorldMapElementType sceneType { get { return m_pInfo.type; } }
        public ValueDictionary saveData { get { return m_pSaveData; } }
        /// <summary>
        /// Both versions fall back to 1 when no save data is loaded or the key is absent; a file
        /// written by Save reports a dataVersion of 2.
        /// </summary>
        public int sceneVersion { get { return m_pSaveData == null ? 1 : m_pSaveData.GetValue("scene_version", 1); } }
        public int dataVersion { get { return m_pSaveData == null ? 1 : m_pSaveData.GetValue("version", 1); } }
        #endregion

        public static SceneData instance { get { return PlayerGameData.instance.world.currentScene; } }

        #region Methods
        public SceneData(SceneInfo info)
        {
            m_pInfo = info;
        }

        #region File save-load stuff
        public bool Load(string id_override = "")
        {
            // The path is scenesPath + id + ".dat", and a non-empty id_override replaces the scene
            // id; an override of "cave" gives cave.dat in the scenes folder.
            string filePath = PlayerProfile.instance.scenesPath + (Extensions.IsEmpty(id_override) ? info.id : id_override) + ".dat";
            if (Tools.FileIsExists(filePath))
            {
                m_pSaveData = (ValueDictionary)JSON.LoadSecure(filePath, Tools.FILE_SAVE_KEY);
                // A null result is treated as an unreadable or outdated file: the file is deleted
                // and the scene starts as new, yet Load still reports success.
                if (m_pSaveData == null)
                {
                    Tools.FileRemove(filePath);
                    Debug.Log("Scene save file is old format or damaged and was removed.");
                    m_pSaveData = Value.invalid;
                    m_pIsNew = true;
                    return true;
                }

                // event_triggers must be present in the file, while audio_event_triggers falls
                // back to an empty dictionary when missing.
                ValueDictionary ets = (ValueDictionary)m_pSaveData["event_triggers"];
                foreach (string uid in ets.Keys)
                {
                    // Records are added into the existing dictionaries without clearing them
                    // first, so any entries not in the file stay.
                    m_pEventTriggers[uid] = new EventTriggerData(uid, (ValueDictionary)ets[uid]);
                }

                ValueDictionary audioEventTriggers = m_pSaveData.GetValue("audio_event_triggers", new ValueDictionary());
                foreach (string uid in audioEventTriggers.Keys)
                {
                    m_pAudioEventTriggers[uid] = new EventTriggerData(uid, (ValueDictionary)audioEventTriggers[uid]);
                }

                m_pIsNew = false;
            }
            else
            {
                m_pSaveData = Value.invalid;
                m_pIsNew = true;
            }

            // Load returns true on every path, including a missing or removed file.
            return true;
        }

        public bool Save(string id_override = "")
        {
            // Saving needs a live scene manager, whose serialized dictionary becomes the base of
            // the file. The trigger sections and the version are then written over it.
            if (SceneManager.instance == null)
                return false;

            ValueDictionary data = (ValueDictionary)SceneManager.instance.Serialize();
            ValueDictionary eventTriggers = new ValueDictionary();
            foreach (string uid in m_pEventTriggers.Keys)
                eventTriggers[uid] = m_pEventTriggers[uid].Serialize();
            data["event_triggers"] = eventTriggers;

            ValueDictionary audioEventTriggers = new ValueDictionary();
            foreach (string uid in m_pAudioEventTriggers.Keys)
                audioEventTriggers[uid] = m_pAudioEventTriggers[uid].Serialize();
            data["audio_event_triggers"] = audioEventTriggers;

            data["version"] = VERSION;

            string filePath = PlayerProfile.instance.scenesPath + (Extensions.IsEmpty(id_override) ? info.id : id_override) + ".dat";

            return JSON.SaveSecure(filePath, data, Tools.FILE_SAVE_KEY);
        }
        #endregion
        #region Randomized
        public int GetTotalRandomizedItemQuantity(ItemInfo item)
        {
            return 0;
        }


        #endregion

        #region Event_trigger
        public bool EventTriggerIsActivated(string uid)
        {
            EventTriggerData t = GetEventTrigger(uid);
            // An unknown uid counts as not activated.
            if (t == null)
                return false;

            return t.activated;
        }

        public EventTriggerData GetEventTrigger(string uid)
        {
            return m_pEventTriggers.TryGetValue(uid);
        }

        public void SetEventTrigger(string uid, EventTriggerData data)
        {
            // A null record is ignored, and any record already stored for the uid stays.
            if (data == null)
                return;

            m_pEventTriggers[uid] = data;
        }

        public void SetEventTrigger(string uid, bool activated, float activationTime)
        {
            EventTriggerData data = GetEventTrigger(uid);
            // An existing record is changed in place; a new one is created only when none is
            // stored for the uid.
            if (data == null)
                data = new EventTriggerData(uid);

            data.activated = activated;
            data.activationTime = activationTime;
            m_pEventTriggers[uid] = data;
        }
        #endregion

        #region Audio_event_trigger
        public EventTriggerData GetAudioEventTrigger(string uid)
        {
            return m_pAudioEventTriggers.TryGetValue(uid);
        }

        public void SetAudioEventTrigger(string uid, EventTriggerData data)
        {
            if (data == null)
                return;

            m_pAudioEventTriggers[uid] = data;
        }

        public void SetAudioEventTrigger(string uid, bool activated, float activationTime)
        {
            // Same in-place update or creation as for event triggers, but in the audio trigger
            // table.
            EventTriggerData data = GetAudioEventTrigger(uid);
            if (data == null)
                data = new EventTriggerData(uid);

            data.activated = activated;
            data.activationTime = activationTime;
            m_pAudioEventTriggers[uid] = data;
        }
        #endregion
        #endregion
    }
}
