/*
 * Reads an ammo item's required bullet_type id in the constructor and turns it into a BulletInfo
 * in Prepare, so bulletInfo stays null until Prepare has run.
 */
using UnityEngine;

namespace fs
{
    public class AmmoItemInfo : ItemInfo
    {
		protected int m_pBulletType;
		protected BulletInfo m_pBulletInfo;

		public AmmoItemInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			m_pBulletType = (int)m_pParameters["bullet_type"];
		}

		public override void Prepare()
		{
            base.Prepare();
			m_pBulletInfo = InfoManager.GetBulletInfo(m_pBulletType);
		}

		public float bulletType
		{
			get
			{
				return m_pBulletType;
			}
		}

		public BulletInfo bulletInfo
		{
			get
			{
				return m_pBulletInfo;
			}
		}
	}
}
