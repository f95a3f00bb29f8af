using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// An area the player walks into to start an event: on enter and exit every event logic in
	/// m_logics (components implementing IEventLogic) is called. The trigger's state is kept as
	/// EventTriggerData in the scene's or the world's save under the trigger's uid; a trigger
	/// marked once fires only the first time.
	/// </summary>
	[AddComponentMenu("CyroZo/Triggers/Event")]
	public class EventTrigger : AreaTrigger
	{
		public List<CoreObject> m_logics = new List<CoreObject>();
		public EventLevelType m_levelType = EventLevelType.Scene;
		public bool m_once = true;

		protected override bool OnObjectAcquired(BaseObject obj)
		{
			if (!(obj is Player))
				return false;

			EventTriggerData data = eventTriggerData;
			if (m_once && data != null && data.activated)
				return false;

			if (m_levelType == EventLevelType.Scene)
			{
				if (SceneData.instance != null)
					SceneData.instance.SetEventTrigger(uid, true, WeatherManager.gameTime);
			}
			else if (WorldData.instance != null)
			{
				WorldData.instance.SetEventTrigger(uid, true, WeatherManager.gameTime);
			}

			EventLogicData logicData = new EventLogicData(this, obj);
			for (int i = 0; i < m_logics.Count; i++)
			{
				IEventLogic logic = m_logics[i] as IEventLogic;
				if (logic != null)
					logic.OnEventEnter(logicData);
			}

			return true;
		}

		protected override bool OnObjectReleased(BaseObject obj)
		{
			if (!objects.Contains(obj))
				return false;

			EventLogicData logicData = new EventLogicData(this, obj);
			for (int i = 0; i < m_logics.Count; i++)
			{
				IEventLogic logic = m_logics[i] as IEventLogic;
				if (logic != null)
					logic.OnEventExit(logicData);
			}

			return true;
		}

		public EventTriggerData eventTriggerData
		{
			get
			{
				if (m_levelType == EventLevelType.Scene)
					return SceneData.instance != null ? SceneData.instance.GetEventTrigger(uid) : null;

				return WorldData.instance != null ? WorldData.instance.GetEventTrigger(uid) : null;
			}
		}

		public override int type { get { return Types.TRIGGER_EVENT; } }
	}
}
