namespace fs
{
    // Damage statistics for chr from player hit
    public class DamageData
    {
        // Damage value calculated from damage scalers
        public float damage;
        /// <summary>
        /// Further effect amounts applied alongside damage.
        /// </summary>
        public float bleeding;
        public float burns;
        public float dehydration;
        public float fatigue;
        public float fractures;
        public float hunger;
        public float poisoning;
        public float temperature;
        public float temperatureBonus;
    }
}
