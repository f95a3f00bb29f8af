namespace fs
{
	#region Enums
	/// <summary>
	/// Activation and Deactivation are requests that change the state; Active and Inactive name the
	/// state itself; Toggle flips it.
	/// </summary>
	public enum ActivationType
	{
		Inactive = 0,
		Active = 1,
		Deactivation = 2,
		Activation = 3,
		Toggle = 4,
	}

	public enum ActivatorType
	{
		None = 0,
		Object = 1,
		Entity = 2,
	}

	/// <summary>
	/// Saved as an int with the door, so the values must not change.
	/// </summary>
	public enum DoorStatus
	{
		Closed = 0,
		Opening = 1,
		Opened = 2,
		Closing = 3,
	}

	/// <summary>
	/// Read as an int from the info's "animal_type" and saved with the animal.
	/// </summary>
	public enum AnimalType
	{
		Coward = 0,
		Agressive = 1,
	}

	public enum AIPathType
	{
		None = 0,
		Path = 1,
	}
	#endregion

	/// <summary>
	/// The leg passed with a foot step animation event: 0 for the left, 1 for the right.
	/// </summary>
	public static class CharacterFootStepFlag
	{
		public const int Right = 1;
	}
}
