namespace fs
{
	/// <summary>
	/// Base of the managers: one per kind (type is one of Types.MANAGER_*). Prepare readies a
	/// manager for a loaded scene, Reset clears it before the scene goes.
	/// </summary>
	public abstract class Manager : CoreObject
	{
		public string m_uid = Uid.Generate();

		public virtual void Prepare()
		{
		}

		public virtual void Reset()
		{
		}

		public override int objectType
		{
			get { return Types.OBJECT_MANAGER; }
		}

		public abstract int type { get; }

		public string uid
		{
			get { return m_uid; }
			set { m_uid = value; }
		}
	}
}
