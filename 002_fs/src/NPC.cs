/*
 * Base for AI characters that can talk. It highlights in the NPC colour only while visible, keeps
 * its dialog id in the NPCData, and can be highlighted when dead or able to talk.
 */
using UnityEngine;

namespace fs
{
    [RequireComponent(typeof(Highlightable))]
    public abstract class NPC : AI
    {
        // visibility

        public override void Highlight()
        {
            if (visibility)
            {
                Highlight(Consts.HC_NPC);
            }
        }

        // props

        public override int type => Types.ENTITY_NPC;

        /// <summary>
        /// The as cast yields null when entityData is not NPCData.
        /// </summary>
        public NPCData npcData => entityData as NPCData;
        public NPCInfo npcInfo => npcData.npcInfo;

        public int dialogId
        {
            get => npcData.dialogId;
            set => npcData.dialogId = value;
        }

        // talking

        public virtual bool canTalk
        {
            get
            {
                // A dialog id of zero or less means there is nothing to say.
                return !isDead && dialogId > 0 && !isInAction && !IsEnemy(Player.instance);
            }
        }

        // highlightable

        public override bool canHighlight
        {
            get
            {
                return isDead || canTalk;
            }
        }
    }
}
