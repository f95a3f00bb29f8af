namespace fs
{
	/// <summary>
	/// The side a direction points to, relative to a forward one; No is none.
	/// </summary>
	public enum DirectionType
	{
		No,
		Up,
		Down,
		Left,
		Right,
	}
}
