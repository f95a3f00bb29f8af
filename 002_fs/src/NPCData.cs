/*
 * Adds an optional dialog ID to the AI data, where -1 means no dialog, and saves it only when it
 * is set.
 */
namespace fs
{
    public class NPCData : AIData
    {
        protected int m_pDialogId = -1;

        public NPCData(NPCInfo info) : base(info)
        {
            
        }

        public override Value Serialize()
        {
            ValueDictionary _out = base.Serialize().ToDictionary();
            // Only positive IDs are written. For example, an ID of 0 is not saved and reads back
            // as -1.
            if (m_pDialogId > 0)
                _out["dialog_id"] = m_pDialogId;
            return _out.ToValue();
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);
            m_pDialogId = value.GetValue<int>("dialog_id", -1);
            return true;
        }
        
        public NPCInfo npcInfo
        {
            get { return entityInfo as NPCInfo; }
        }

        public NPC npc
        {
            get { return entity as NPC; }
        }

        public int dialogId
        {
            get { return m_pDialogId; }
            set { m_pDialogId = value; }
        }
    }
}
