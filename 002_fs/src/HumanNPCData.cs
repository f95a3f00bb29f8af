/*
 * Extends NPC data with a weapon ID and ranged firing settings (shots per burst and wait between
 * shots), seeded from the info and saved with the NPC data. Damage uses the equipped weapon's data
 * when the scene NPC holds a weapon, otherwise the unarmed damage.
 */
using UnityEngine;
namespace fs
{
    public class HumanNPCData : NPCData
    {
        /// <summary>
        /// Not set by the constructor, so it starts at 0 until assigned or loaded.
        /// </summary>
        protected int m_pWeaponId;
        /// <summary>
        /// Defaults to one shot per burst when the info supplies none. The constructor overwrites
        /// it from the info.
        /// </summary>
        protected Vector2i m_pShotsInRow = new Vector2i(1, 1);
        protected Vector2 m_pWaitBetweenShots = Vector2.zero;

        public HumanNPCData(HumanNPCInfo info) : base(info)
        {
            m_pShotsInRow = info.shotsInRow;
            m_pWaitBetweenShots = info.waitBetweenShots;
        }

        public override Value Serialize()
        {
            ValueDictionary _out = base.Serialize().ToDictionary();
            _out["weapon_id"] = m_pWeaponId;
            _out["range_shots_in_row"] = m_pShotsInRow;
            _out["wait_between_shots"] = m_pWaitBetweenShots;
            return _out.ToValue();
        }

        public override bool Deserialize(Value value)
        {
            base.Deserialize(value);
            // Each key has a fallback, so a save without these entries gives weapon 0, bursts of
            // (1, 1) and no wait.
            ValueDictionary _dict = value.ToDictionary();
            m_pWeaponId = _dict.GetValue<int>("weapon_id", 0);
            m_pShotsInRow = _dict.GetValue<Vector2i>("range_shots_in_row", new Vector2i(1, 1));
            m_pWaitBetweenShots = _dict.GetValue<Vector2>("wait_between_shots", Vector2.zero);
            return true;
        }

        public HumanNPC humanNPC
        {
            get { return entity as HumanNPC; }
        }

        public HumanNPCInfo humanNPCInfo
        {
            get { return entityInfo as HumanNPCInfo; }
        }

        public Vector2i shotsInRow
        {
            get { return m_pShotsInRow; }
            set { m_pShotsInRow = value; }
        }

        public Vector2 waitBetweenShots
        {
            get { return m_pWaitBetweenShots; }
            set { m_pWaitBetweenShots = value; }
        }

        public int weaponId
        {
            get { return m_pWeaponId; }
            set { m_pWeaponId = value; }
        }

        public override float damage
        {
            // Reads the live entity's weapon rather than weaponId, so the result depends on what
            // the scene NPC currently holds.
            get { return humanNPC.weapon != null ? humanNPC.weapon.weaponData.damage : unarmedDamage; }
        }
    }
}
