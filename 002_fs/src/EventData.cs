/*
 * Holds one event message: its integer type, the sender, the receivers and an optional payload.
 * EventLogicData pairs a trigger with the object that acted.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public struct EventData
    {
        public int type;
        public CoreObject sender;
        public List<CoreObject> receivers;
        public Value data;

        /// <summary>
        /// Without data, the payload is Value.invalid.
        /// </summary>
        public EventData(int type, CoreObject sender, CoreObject receiver)
            : this(type, sender, receiver, Value.invalid)
        {
        }

        public EventData(int type, CoreObject sender, CoreObject receiver, Value data)
        {
            this.type = type;
            this.sender = sender;
            receivers = new List<CoreObject>();
            receivers.Add(receiver);
            this.data = data;
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes to that list,
        /// AddReceiver calls included, are seen on both sides.
        /// </summary>
        public EventData(int type, CoreObject sender, List<CoreObject> receivers, Value data)
        {
            this.type = type;
            this.sender = sender;
            this.receivers = receivers;
            this.data = data;
        }

        public void AddReceiver(CoreObject receiver)
        {
            receivers.Add(receiver);
        }
    }

    public class EventLogicData
    {
        public EventTrigger trigger;
        public BaseObject actor;

        public EventLogicData(EventTrigger trigger, BaseObject actor)
        {
            this.trigger = trigger;
            this.actor = actor;
        }
    }
}
