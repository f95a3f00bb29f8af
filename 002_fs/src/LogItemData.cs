/*
 * One log line: a filter label, Unity's log type and the text.
 */
using UnityEngine;

namespace fs
{
    public struct LogItemData
    {
        public string filter;
        public LogType type;
        public string text;

        public LogItemData(string filter, LogType type, string text)
        {
            this.filter = filter;
            this.type = type;
            this.text = text;
        }
    }
}
