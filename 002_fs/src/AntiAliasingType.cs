namespace fs
{
	/// <summary>
	/// Multisample anti-aliasing modes; each value is the sample count (0 for none), as
	/// QualitySettings.antiAliasing takes it.
	/// </summary>
	public enum AntiAliasingType
	{
		NoAA = 0,
		MSAA2 = 2,
		MSAA4 = 4,
		MSAA8 = 8,
	}
}
