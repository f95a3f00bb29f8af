/*
 * Stores the lock settings of a lootable container together with the inventory it owns. The
 * constructor creates the Inventory, which EntityData uses to report the container as lootable and
 * to sum its weight. Serialize adds the inventory and a "container" section to the PropsData
 * output, and Deserialize reads them back in the same shape.
 */
using UnityEngine;

namespace fs
{
	public class ContainerData : PropsData
	{
		protected LockType m_pLockType;
		protected KeyType m_pKeyType;
		protected LockedType m_pLockedType;
		protected int m_pLockLevel;
		/// <summary>
		/// The lock id starts at -1 and the lock uid empty until they are set or loaded.
		/// </summary>
		protected int m_pLockId = -1;
		protected string m_pLockUid = string.Empty;

		public ContainerInfo containerInfo { get { return entityInfo as ContainerInfo; } }
		public virtual LockType lockType { get { return m_pLockType; } set { m_pLockType = value; } }
		public virtual KeyType keyType { get { return m_pKeyType; } set { m_pKeyType = value; } }
		public virtual LockedType lockedType { get { return m_pLockedType; } set { m_pLockedType = value; } }
		public virtual int lockId { get { return m_pLockId; } set { m_pLockId = value; } }
		public virtual string lockUid { get { return m_pLockUid; } set { m_pLockUid = value; } }
		public virtual int lockLevel { get { return m_pLockLevel; } set { m_pLockLevel = value; } }

		public ContainerData(ContainerInfo info) : base(info)
		{
			m_pInventory = new Inventory(this);
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			res["inventory"] = m_pInventory.Serialize();

			var container = new ValueDictionary();

			// Enums are stored as ints and cast back after ToInt on load, so reordering an enum's
			// members changes what old saves mean.
			container["lock_type"] = (int)m_pLockType;
			container["key_type"] = (int)m_pKeyType;
			container["locked_type"] = (int)m_pLockedType;
			container["lock_id"] = m_pLockId;
			container["lock_uid"] = m_pLockUid;
			container["lock_level"] = m_pLockLevel;

			res["container"] = container;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			m_pInventory.Deserialize(value["inventory"]);

			var container = value["container"].ToDictionary();

			m_pLockType = (LockType)container["lock_type"].ToInt();
			m_pKeyType = (KeyType)container["key_type"].ToInt();
			m_pLockedType = (LockedType)container["locked_type"].ToInt();
			m_pLockId = (int)container["lock_id"];
			m_pLockUid = (string)container["lock_uid"];
			m_pLockLevel = (int)container["lock_level"];

			return true;
		}
	}
}
