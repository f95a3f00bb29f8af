namespace fs
{
	/// <summary>
	/// Two values kept together, e.g. an image path and its position in a text.
	/// </summary>
	public class Pair<T1, T2>
	{
		public T1 first;
		public T2 second;

		public Pair(T1 first, T2 second)
		{
			this.first = first;
			this.second = second;
		}
	}
}
