/*
 * Forwards trigger enter, stay and exit events from this object's colliders to an Entity. The
 * Entity comes from the inspector or else from the parent on Awake, and events are dropped when
 * none is found.
 */
using UnityEngine;

namespace fs
{
    public class TriggerBridge : MonoBehaviour
    {
        [SerializeField]
        Entity m_pEntity;

        void Awake()
        {
            if (m_pEntity == null && transform.parent != null)
                m_pEntity = transform.parent.GetComponent<Entity>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (m_pEntity != null)
                m_pEntity.OnVolumeTriggerEnter(other);
        }

        void OnTriggerStay(Collider other)
        {
            if (m_pEntity != null)
                m_pEntity.OnVolumeTriggerStay(other);
        }

        void OnTriggerExit(Collider other)
        {
            if (m_pEntity != null)
                m_pEntity.OnVolumeTriggerExit(other);
        }
    }
}
