/*
 * Trigger event logic that runs its list of quest command strings through QuestTools when the
 * event is entered. Exiting does nothing and returns true.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("Sample Games/Triggers/Base/Info Message")]
    public class QuestToolsEventLogic : Trigger, IEventLogic
    {
        public List<string> m_commands = new List<string>(1);

        public override int type
        {
            get
            {
                return Types.TRIGGER_EVENT_LOGIC;
            }
        }

        public bool OnEventEnter(EventLogicData data)
        {
            // A null or empty command list makes enter return false instead of true.
            if(m_commands == null || m_commands.Count == 0)
                return false;

            QuestTools.ExecuteCommands(m_commands);
            return true;
        }

        public bool OnEventExit(EventLogicData data)
        {
            return true;
        }
    }
}
