/*
 * Keeps a list of the non-trigger colliders whose layer is in Consts.LM_PLAYER_PLATFORM and which
 * overlap this trigger, so other code can read floorsCount or hasFloor. OnTriggerEnter adds a
 * collider and OnTriggerExit removes it. FixedUpdate also drops entries that were destroyed,
 * disabled or deactivated, so they stop counting as floor without waiting for an exit event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class FallDetector : MonoBehaviour
	{
        List<Collider> m_pColliders = new List<Collider>();

        // Update

        void FixedUpdate()
        {
            // Walking backwards lets RemoveAt shift later items without skipping the next one.
            for (int i = m_pColliders.Count - 1; i > -1; i--)
            {
                if (m_pColliders[i] == null || !m_pColliders[i].enabled || !m_pColliders[i].gameObject.activeInHierarchy)
                {
                    m_pColliders.RemoveAt(i);
                }
            }
        }

        // Trigger

        void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger && CheckLayer(other))
            {
                // Each collider is listed once, so the count is of distinct colliders.
                if (!m_pColliders.Contains(other))
                {
                    m_pColliders.Add(other);
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger && CheckLayer(other))
            {
                if (m_pColliders.Contains(other))
                {
                    m_pColliders.Remove(other);
                }
            }
        }

        private bool CheckLayer(Collider other)
        {
            // Bit test of the layer against the mask: layer 8 gives 1 << 8 = 256, which counts
            // when the mask has that bit.
            return (Consts.LM_PLAYER_PLATFORM & (1 << other.gameObject.layer)) > 0;
        }

        public int floorsCount => m_pColliders.Count;
		public bool hasFloor => m_pColliders.Count > 0;
    }
}
