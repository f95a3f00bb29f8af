/*
 * Links an item record to a note through a required integer note_id read in the constructor.
 */
using UnityEngine;

namespace fs
{
    public class NoteItemInfo : ItemInfo
    {
        protected int m_pNoteId;

        public NoteItemInfo(int id,ValueDictionary parameters) : base(id, parameters)
        {
            m_pNoteId = parameters["note_id"].ToInt();
        }

        public int noteId
        {
            get { return m_pNoteId; }
        }
    }
}
