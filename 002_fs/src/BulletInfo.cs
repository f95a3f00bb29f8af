/*
 * Holds a bullet's collision radius, read from the inherited parameter dictionary with a default
 * of 0.01.
 */
using UnityEngine;

namespace fs
{
    public class BulletInfo : EntityInfo
    {
        protected float m_pCollisionRadius = 0.01f;

        public BulletInfo(int id,ValueDictionary parameters) : base(id, parameters)
        {
            m_pCollisionRadius = m_pParameters.GetValue<float>("collision_radius", 0.01f);
        }

        public float collisionRadius
        {
            get { return m_pCollisionRadius; }
        }
    }
}
