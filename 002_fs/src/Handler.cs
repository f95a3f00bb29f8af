namespace fs
{
	/// <summary>
	/// Base of the handlers; type is one of Types.HANDLER_*.
	/// </summary>
	public abstract class Handler : CoreObject
	{
		public override int objectType
		{
			get { return Types.OBJECT_HANDLER; }
		}

		public abstract int type { get; }
	}
}
