namespace alrato
{
	/// <summary>
	/// The value lists an options control can step through: Int is an IntBothSideEnumerator over
	/// numbers, the others a PreferencesEnumerator over the enum (or bool) of the same name.
	/// </summary>
	public enum BothSideEnumAvailableEnums
	{
		Int,
		Bool,
		QualityType,
		AntiAliasingType,
		VSyncType,
		Difficulty,
	}
}
