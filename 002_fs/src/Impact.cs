/*
 * A bullet-impact effect taken from the Impact pool, placed at the hit point facing along the
 * surface normal, and returned to that pool when it despawns.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Effects/Impact")]
    public class Impact : Effect
    {
        public Impact () : base () { }

        public static void Spawn(Vector3 pos, Vector3 normal, MaterialInfo materialInfo)
        {
            // Uses the effect that the material info returns for a bullet impact.
            Spawn(pos, normal, materialInfo.GetRandomBulletImpact());
        }

        public static void Spawn(Vector3 pos, Vector3 normal, EffectInfo info)
        {
            // The effect is spawned without a parent, so the prefab offsets that Effect.Spawn
            // applied are overwritten with the world position and a rotation whose forward axis is
            // the normal.
            Effect impact = Spawn(null, pos, PoolType.Impact, info);
            impact.position = pos;
            impact.rotation = Quaternion.LookRotation(normal);
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
        }

        public override void Despawn()
        {
            base.Despawn();
            PoolManager.Despawn(PoolType.Impact, m_pTransform);
        }

        public override int subType
        {
            get { return Types.EFFECT_IMPACT; }
        }
    }
}
