namespace fs
{
	/// <summary>
	/// Signals of the MiniMapManager.
	/// </summary>
	public enum MMEvents
	{
		MapUpdated,
	}
}
