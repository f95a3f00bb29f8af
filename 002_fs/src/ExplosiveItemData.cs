/*
 * Explosive item data with no per-instance state of its own. Every property reads straight from
 * the ExplosiveItemInfo definition, so all explosives built from the same definition report the
 * same damage, range, timer, push force, effects and sound.
 */
using UnityEngine;

namespace fs
{
    public class ExplosiveItemData : ItemData
    {
        public ExplosiveItemData(ExplosiveItemInfo info) : base(info)
        {

        }

        public ExplosiveItemInfo explosiveInfo { get { return entityInfo as ExplosiveItemInfo; } }
        public int explosiveType { get { return explosiveInfo.explosiveType; } }
        public float damage { get { return explosiveInfo.damage; } }
        public float range { get { return explosiveInfo.range; } }
        public Vector4 bleeding { get { return explosiveInfo.bleeding; } }
        public Vector4 burns { get { return explosiveInfo.burns; } }
        public EffectInfo explosionImpact { get { return explosiveInfo.explosionImpact; } }
        public float timerValue { get { return explosiveInfo.timerValue; } }
        public AudioItemInfo explosionSound { get { return explosiveInfo.explosionSound; } }
        public float pushBodyForce { get { return explosiveInfo.pushBodyForce; } }
    }
}
