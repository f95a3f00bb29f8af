namespace fs
{
	/// <summary>
	/// What LoadManager.StartLoadWorldScene loads: the location, the entry the player arrives at
	/// (null for a saved position), and how the load looks. A first load restores the saved
	/// position; a self load reloads the current location.
	/// </summary>
	public class LoadSceneData
	{
		public WorldMapElementData scene;
		public EntryPointInfo entry;
		public bool firstLoad;
		public bool selfLoad;
		public bool fadeIn = true;
		public bool fadeOut = true;
	}
}
