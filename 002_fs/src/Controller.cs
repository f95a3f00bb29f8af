namespace fs
{
	/// <summary>
	/// Base of the controllers (camera, fades, audio objects...); type is one of
	/// Types.CONTROLLER_*.
	/// </summary>
	public abstract class Controller : CoreObject
	{
		public override int objectType
		{
			get { return Types.OBJECT_CONTROLLER; }
		}

		public abstract int type { get; }
	}
}
