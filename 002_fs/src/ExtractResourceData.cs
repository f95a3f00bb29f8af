/*
 * Groups what one resource extraction needs: the character, the resource source, the tool, the
 * skill value and the duration.
 */
using UnityEngine;

namespace fs
{
    public struct ExtractResourceData
    {
        public Chr actor;
        public ResourceSource resourceSource;
        public InventoryItem tool;
        public int skill;
        public float duration;

        public ExtractResourceData(Chr actor, ResourceSource resourceSource, InventoryItem tool, int skill, float duration)
        {
            this.actor = actor;
            this.resourceSource = resourceSource;
            this.tool = tool;
            this.skill = skill;
            this.duration = duration;
        }
    }
}
