/*
 * Builds a tree of manual topics from a ValueDictionary. Each node takes its name and text from
 * the dictionary, then recursively builds one child node for each entry of its "topics"
 * dictionary, using that entry's key as the child's id.
 */
using System.Collections.Generic;

namespace fs
{
    public sealed class ManualTopic
    {
        string m_pId = null;
        string m_pName = null;
        string m_pText = null;
        List<ManualTopic> m_pSubtopics = new List<ManualTopic>();

        public ManualTopic(string _id, ValueDictionary data)
        {
            m_pId = _id;
            m_pName = (string)data["name"];
            m_pText = (string)data["text"];

            // The parameter is reused to hold the subtopics dictionary; a topic whose "topics" has
            // no keys becomes a leaf.
            data = data["topics"].ToDictionary();
            foreach (string key in data.Keys)
                m_pSubtopics.Add(new ManualTopic(key, (ValueDictionary)data[key]));
        }

        public string id { get { return m_pId; } }
        public string name { get { return m_pName; } set { m_pName = value; } }
        public string text { get { return m_pText; } set { m_pText = value; } }
        public List<ManualTopic> subtopics { get { return m_pSubtopics; } }
    }
}
