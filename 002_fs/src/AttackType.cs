namespace fs
{
	#region Enums
	/// <summary>
	/// The attack under way. A hit interrupts only RangedInterruptible; No means none.
	/// </summary>
	public enum AttackType
	{
		No = 0,
		Melee = 1,
		MeleeWeapon = 2,
		RangedInterruptible = 3,
		RangedNotInterruptible = 4,
		Armed = 5,
	}

	/// <summary>
	/// What a character holds, for swing and impact sounds.
	/// </summary>
	public enum ArmedType
	{
		Unarmed = 0,
		Melee = 1,
		BulletWeapon = 2,
	}
	#endregion
}
