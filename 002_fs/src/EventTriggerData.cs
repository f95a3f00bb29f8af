/*
 * Holds whether an event trigger has fired and when, keyed by a uid that is supplied at
 * construction. Serialize stores only the activated flag and the activation time, so the uid is
 * not written out and must be passed back in when rebuilding from stored data.
 */
namespace fs
{
    using UnityEngine;

    /// <summary>
    /// 事件触发器数据 - 记录触发信息
    /// </summary>
    public class EventTriggerData : ISerializable
    {
        public bool activated;
        public float activationTime;
        public string uid = string.Empty;
        /// <summary>
        /// 构建一个新的EventTriggerData
        /// </summary>
        public EventTriggerData(string uid)
        {
            this.uid = uid;
        }

        /// <summary>
        /// Restores the two stored fields right away, so an instance built from saved data starts
        /// with its saved state.
        /// </summary>
        public EventTriggerData(string uid, ValueDictionary data)
        {
            this.uid = uid;
            Deserialize(data);
        }

        virtual public Value Serialize()
        {
            ValueDictionary _map = new ValueDictionary();
            _map["activated"] = this.activated;
            _map["activation_time"] = this.activationTime;
            return _map;
        }

        virtual public bool Deserialize(Value data)
        {
            // The data is expected to be the dictionary that Serialize produces.
            ValueDictionary _map = (ValueDictionary)data;
            // Missing keys fall back to the defaults passed here: false and 0.
            this.activated = _map.GetValue<bool>("activated", false);
            this.activationTime = _map.GetValue<float>("activation_time", 0);
            return true;
        }
    }
}
