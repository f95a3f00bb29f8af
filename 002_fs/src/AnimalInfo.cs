/*
 * Adds animal settings to the NPCInfo data: a required animal type, plus flee settings that have
 * defaults.
 */
using UnityEngine;

namespace fs
{
    public class AnimalInfo : NPCInfo
    {
        protected AnimalType m_pAnimalType;

        protected float m_pStartFleeDistance = 1.0f;
        protected Vector2i m_pFleeParams = Vector2i.zero;

        public AnimalInfo(int id, ValueDictionary parameters) : base(id, parameters)
        {
            // animal_type is read through the indexer with no default, then converted from an
            // integer to the AnimalType enum.
            m_pAnimalType = (AnimalType)(parameters["animal_type"].ToInt());

            m_pStartFleeDistance = parameters.GetValue<float>("start_flee_distance", 1.0f);
            // The default is a zero pair.
            m_pFleeParams = parameters.GetValue<Vector2i>("flee_params", Vector2i.zero);
        }

        public AnimalType animalType
        {
            get { return m_pAnimalType; }
        }

        public float startFleeDistance
        {
            get { return m_pStartFleeDistance; }
        }

        public Vector2i fleeParams
        {
            get { return m_pFleeParams; }
        }
    }
}
