/*
 * A pooled visual effect that deactivates itself on Awake, clears its particles when spawned and
 * again when despawned, and despawns itself after m_lifeTime seconds. The static Spawn takes an
 * instance from the pool, parents it, copies the prefab's position and rotation as local offsets
 * and then calls the instance's Spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public abstract class Effect : BaseEntity
    {
        public List<ParticleEmitter> m_particleEmitters;
        public float m_lifeTime = 1f;

        public List<ParticleSystem> m_particleSystems = new List<ParticleSystem>();

        protected Effect() : base() { }

        public static Effect Spawn(Transform parent, Vector3 pos, PoolType poolType, EffectInfo info)
        {
            // The pool prefab's transform gives the local offset that the instance gets under
            // parent.
            Transform localProto = PoolManager.GetPrefab(poolType, info.poolName);
            Transform obj = PoolManager.Spawn(poolType, info.poolName, pos, Quaternion.identity);
            obj.parent = parent;
            obj.localPosition = localProto.position;
            obj.localRotation = localProto.rotation;

            Effect effect = obj.GetComponent<Effect>();
            // Spawning with null data still starts the lifetime timer.
            effect.Spawn(null);
            return effect;
        }

        protected override void Awake()
        {
            base.Awake();
            gameObject.SetActive(false);
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
            if (m_particleEmitters != null) {
                for (int i = 0; i < m_particleEmitters.Count; ++i) {
                    m_particleEmitters[i].ClearParticles();
                }
            }
            // The coroutine is started by name, so this string must match the name of the
            // coroutine method.
            StartCoroutine("DefferedDestroy");
        }

        public override void Despawn()
        {
            for (int i = 0; i < m_particleSystems.Count; ++i)
            {
                m_particleSystems[i].Clear();
            }

            if (m_particleEmitters != null) {
                for (int i = 0; i < m_particleEmitters.Count; ++i) {
                    m_particleEmitters[i].ClearParticles();
                }
            }

            base.Despawn();
        }

        protected IEnumerator DefferedDestroy()
        {
            yield return new WaitForSeconds(m_lifeTime);
            Despawn();
        }

        public override int type
        {
            get { return Types.ENTITY_EFFECT; }
        }
    }
}
