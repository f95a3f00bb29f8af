namespace fs
{
	public static class Probability
	{
		/// <summary>
		/// True with the given chance (0 never, 1 always).
		/// </summary>
		public static bool Occurrence(float chance)
		{
			return UnityEngine.Random.value < chance;
		}
	}
}
