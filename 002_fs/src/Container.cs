/*
 * Models a lockable prop whose lock state is stored in containerData, which the ILockable
 * properties read and write. Picklock makes one unlock attempt chosen by the lock type, the key
 * type and the method given in PicklockData, and lockableCause and isBlocked report the outcome.
 */
using UnityEngine;

namespace fs {
	[AddComponentMenu("LansaRix Studio/Props/Container")]
	public class Container : Props, ILockable {

		public override void Highlight() {
			base.Highlight(Consts.HC_CONTAINER);
		}

		/// <summary>
		/// Unlocked or NoLock containers always succeed; a Simple lock takes whatever locked state
		/// the data asks for; Key locks need a matching code uid, a matching key item, or a
		/// successful picklock; any other lock type fails.
		/// </summary>
		public virtual bool Picklock(PicklockData data) {
			switch (lockType) {
				case LockType.NoLock: {
					lockedType = LockedType.Unlocked;
					return true;
				}

				case LockType.Simple: {
					lockedType = data.lockedType;
					return true;
				}

				case LockType.Key: {
					if (keyType == KeyType.Code && data.picklockMethod == PicklockMethod.Uid) {
						if (lockUid == data.uid) {
							lockedType = LockedType.Unlocked;
							return true;
						}
					}
					else {
						// A key item opens the lock only when its id equals lockId.
						if ((keyType == KeyType.KeyId || keyType == KeyType.ElectronicKeyId) && data.picklockMethod == PicklockMethod.Item) {
							if (data.item.id == lockId) {
								lockedType = LockedType.Unlocked;
								return true;
							}
						}
						else if (data.picklockMethod == PicklockMethod.Picklock && data.item != null) {
							// Picking requires a skill level of at least lockLevel. Code and
							// electronic locks then spend one resource of the single tool id
							// checked here, and other key types spend one unit of a different tool
							// id. A failed spend leaves the container locked.
							if (data.level >= lockLevel) {
								if (keyType == KeyType.Code || keyType == KeyType.ElectronicKeyId) {
									if (data.item.id == 610036 && data.item.DecreaseResource(1)) {
										lockedType = LockedType.Unlocked;
										return true;
									}
								}
								else {
									if (data.item.id == 610035 && data.item.DecreaseQuantity()) {
										lockedType = LockedType.Unlocked;
										return true;
									}
								}
							}
							else {
								SceneManager.instance.LogError(this, string.Format(Tr.T("ui.message.lvl_required"), lockLevel));
							}
						}
					}

					break;
				}
			}

			return false;
		}

#region BaseEntity

		public ContainerData containerData {
			get { return this.baseEntityData as ContainerData; }
		}

		public ContainerInfo containerInfo {
			get { return containerData.containerInfo; }
		}

		public override int subType {
			get {
				return Types.PROPS_CONTAINER;
			}
		}

#endregion

#region ILockable

		public virtual LockType lockType {
			get { return this.containerData.lockType; }
			protected set { this.containerData.lockType = value; }
		}

		public virtual LockedType lockedType {
			get { return this.containerData.lockedType; }
			protected set { this.containerData.lockedType = value; }
		}

		public virtual KeyType keyType {
			get { return this.containerData.keyType; }
		}

		public virtual int lockId {
			get { return this.containerData.lockId; }
			protected set { this.containerData.lockId = value; }
		}

		public virtual string lockUid {
			get { return this.containerData.lockUid; }
			protected set { this.containerData.lockUid = value; }
		}

		public virtual int lockLevel {
			get { return this.containerData.lockLevel; }
			protected set { this.containerData.lockLevel = value; }
		}

		public virtual bool isBlocked {
			// Any cause other than NoLocked counts as blocked, including Unknown.
			get { return !(lockableCause == LockableCause.NoLocked); }
		}

		public virtual LockableCause lockableCause {
			get {
				// A broken lock takes priority over the locked state.
				if (lockType == LockType.Broken) return LockableCause.BrokenLock;
				if (lockedType == LockedType.Locked) return LockableCause.Locked;
				if (lockedType == LockedType.Unlocked) return LockableCause.NoLocked;
				return LockableCause.Unknown;
			}
		}

#endregion
	}

}
