/*
 * Adds an animal temperament to the NPC data and saves it next to a flag that forces aggression.
 * isAgressive and isCoward combine the two, with the flag taking precedence over the type.
 */
namespace fs
{
    public class AnimalData : NPCData
    {
        protected AnimalType m_pAnimalType;
        protected bool m_pForceAgressive = false;

        public AnimalData(AnimalInfo info) : base(info)
        {
            m_pAnimalType = info.animalType;
        }

        public override Value Serialize()
        {
            ValueDictionary _out = base.Serialize().ToDictionary();
            _out["animal_type"] = (int)m_pAnimalType;
            // Both keys are always written here, which is why Deserialize reads them without
            // defaults.
            _out["force_agressive"] = m_pForceAgressive;
            return _out.ToValue();
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);
            // The enum is saved as an int and cast back.
            m_pAnimalType = (AnimalType)value["animal_type"].ToInt();
            m_pForceAgressive = (bool)value["force_agressive"];
            return true;
        }

        public AnimalInfo animalInfo
        {
            get { return entityInfo as AnimalInfo; }
        }

        public Animal animal
        {
            get { return entity as Animal; }
        }

        public AnimalType animalType
        {
            get { return m_pAnimalType; }
            set { m_pAnimalType = value; }
        }

        public bool forceAgressive
        {
            get { return m_pForceAgressive; }
            set { m_pForceAgressive = value; }
        }

        public bool isAgressive
        {
            // The forced flag wins. For example, a Coward animal with forceAgressive set is
            // aggressive here and not cowardly in isCoward.
            get { return m_pForceAgressive || m_pAnimalType == AnimalType.Agressive; }
        }
        
        public bool isCoward
        {
            get { return !m_pForceAgressive && m_pAnimalType == AnimalType.Coward; }
        }
    }
}
