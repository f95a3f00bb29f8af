namespace fs
{
	/// <summary>
	/// A pair of ints: screen resolutions, map cells and integer ranges (x to y).
	/// </summary>
	public struct Vector2i
	{
		public int x;
		public int y;

		public Vector2i(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2i zero
		{
			get { return new Vector2i(0, 0); }
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", x, y);
		}
	}
}
