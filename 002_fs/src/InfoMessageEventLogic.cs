/*
 * Trigger event logic that, on event enter, shows m_caption and m_text in the scene hint window.
 * Exit does nothing, and both handlers return true.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("Sample Games/Triggers/Base/Info Message")]
    public class InfoMessageEventLogic : Trigger, IEventLogic
    {
        public string m_caption;
        public string m_text;

        public override int type
        {
            get
            {
                return Types.TRIGGER_EVENT_LOGIC;
            }
        }

        public bool OnEventEnter(EventLogicData data)
        {
            // With no scene UI manager, or with auto hints off, the hint is skipped but enter
            // still reports true.
            if(SceneUIManager.instance == null || !Game.autoHints)
                return true;

            SceneUIManager.instance.hintWindow.ShowHint(m_caption, m_text);
            return true;
        }

        public bool OnEventExit(EventLogicData data)
        {
            return true;
        }
    }
}
