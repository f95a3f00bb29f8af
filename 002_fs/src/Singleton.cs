namespace fs
{
	/// <summary>
	/// A plain (non-scene) object made once, on first use of instance, then set up by Init.
	/// </summary>
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		private static T s_instance;

		protected virtual void Init()
		{
		}

		public static T instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new T();
					s_instance.Init();
				}
				return s_instance;
			}
		}
	}
}
