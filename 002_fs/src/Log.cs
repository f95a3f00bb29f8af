using UnityEngine;

namespace fs
{
	/// <summary>
	/// The game's log: each level goes to the engine's console.
	/// </summary>
	public static class Log
	{
		public static void Info(string message)
		{
			Debug.Log(message);
		}

		public static void Warning(string message)
		{
			Debug.LogWarning(message);
		}

		public static void Error(string message)
		{
			Debug.LogError(message);
		}
	}
}
