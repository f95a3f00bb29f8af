/*
 * Declares the enumerations shared across the game's systems. Most members are given explicit
 * values, so the stored or compared integer stays fixed if members are reordered. Where values are
 * left implicit, they follow declaration order starting from 0. The default of any enum field is
 * 0, which is not always the first member listed, or even a named member.
 */
namespace fs
{
	#region Enums
	public enum EntryType
	{
		Scene = 0,
		SceneOnlyOut = 1,
		Portal = 2,
		PortalOnlyOut = 3,
		World = 4,
	}

	public enum EventClass
	{
		None = 0,
		Info = 10,
		Tutorial = 11,
		Help = 12,
		Audio = 13,
	}

	public enum EventLevelType
	{
		World = 0,
		Scene = 1,
	}

	/// <summary>
	/// Only the first member is numbered, so fsSignal_GameCompleted and fsSignal_PlayerDead take 1
	/// and 2 from their order.
	/// </summary>
	public enum FSClientGameState
	{
		fsSignal_NewGame = 0,
		fsSignal_GameCompleted,
		fsSignal_PlayerDead,
	}
	
	/// <summary>
	/// State values skip 13, going from PathObstacle at 12 to Flee at 14.
	/// </summary>
	public enum FSMStateType
	{
		None = 0,
		Idle = 1,
		Dead = 2,
		Sleep = 3,
		Patrol = 4,
		Defend = 5,
		Follow = 6,
		Seek = 7,
		Walk = 8,
		MeleeAttack = 9,
		RangedAttack = 10,
		SeekNoise = 11,
		PathObstacle = 12,
		Flee = 14,
	}

	/// <summary>
	/// Factions are bit flags with power-of-two values, so several can be combined; Survivor |
	/// Military gives 10, and None (0) means no faction bit is set.
	/// </summary>
	[System.Flags]
	public enum Faction
	{
		None = 0,
		FullNeutral = 1,
		Survivor = 2,
		Monster = 4,
		Military = 8,
		Animal = 16,
	}

	/// <summary>
	/// None is -1, so an unset field of this type holds 0, which is In.
	/// </summary>
	public enum FadeEffectType
	{
		None = -1,
		In = 0,
		Out = 1
	}

	/// <summary>
	/// This enum is not marked as flags, so these are separate codes; the members are listed out of
	/// numeric order, with Windows64 = 2 declared last.
	/// </summary>
	public enum GamePlatform
	{
		Windows = 0x1,
		MacOSUniversal = 0x3,
		Linux = 0x4,
		Windows64 = 0x2
	}
	public enum HitType
	{
		None = 0,
		Direct = 1,
		Bullet = 2,
		Aura = 3,
	}

	/// <summary>
	/// No member is 0, so a default IconType holds an unnamed value.
	/// </summary>
	public enum IconType
	{
		Small = 1,
		Big = 2,
	}
	public enum KeyType
	{
		Code = 0,
		KeyId = 1,
		ElectronicKeyId = 2,
	}
	public enum LockType
	{
		NoLock = 0,
		Simple = 1,
		Key = 2,
		Trigger = 3,
		Broken = 4,
	}
	public enum LockedType
	{
		Unlocked = 0,
		Locked = 1,
	}
	/// <summary>
	/// Members have no explicit values, so they are 0 to 4 in listed order, and reordering them
	/// changes the stored numbers; NoLocked is 0.
	/// </summary>
	public enum LockableCause
	{
		NoLocked,
		Unknown,
		BrokenLock,
		Locked,
		Trigger
	}

	/// <summary>
	/// The two negative members sit before Concrete, so default(MaterialType) is Concrete (0), not
	/// Default (-1).
	/// </summary>
	public enum MaterialType
	{
		BlackHole = -2,
		Default = -1,
		Concrete = 0,
		Dirt = 1,
		Metal = 2,
		Sand = 3,
		Wood = 4,
		Blood = 5,
		AlienOrganic = 6,
		Chemical = 7,
		Paper = 8,
		Glass = 9,
		Food = 10,
		Snow = 11,
		Water = 12,
		Ice = 13,
		Rocks = 14,
		Plastic = 15,
		Cloth = 16,
	}
	public enum WorldMapCellState
	{
		Hidden = 0,
		Half = 1,
		Open = 2,
	}

	public enum WorldMapElementLockType
	{
		Unlocked = 0,
		EventTrigger = 1,
		Temporary = 2,
		Locked = 3,
	}
	public enum WorldMapElementType
	{
		Test = 0,
		Start = 1,
		City = 2,
		Village = 3,
		Forest = 4,
		Industrial = 5,
		Ruins = 6,
		Temporary = 7,
		Secret = 8,
		Lake = 9,
		Tractor = 10,
	}

	public enum MiniMapIconScaleMode
	{
		ScaleWithZoom,
		NoScale,
		DefinedPerIcon,
	}

	public enum NoiseType
	{
		None = 0,
		Source = 1,
		Event = 2,
	}

	public enum ObjectiveType
	{
		Talk = 0,
		Take = 1,
		Bring = 2,
		Find = 3,
	}
	public enum OutOfResourceAction
	{
		None = 0,
		Despawn = 1,
		Hide = 2,
	}
	public enum PanelSide
	{
		Left = 0,
		Right = 1,
	}

	public enum PicklockMethod
	{
		Uid = 0,
		Item = 1,
		Picklock = 2,
	}
	public enum PlayerPositionType
	{
		Spawn = 0,
		Entry = 1,
		Position = 2,
		Map = 3
	}

	public enum PoolType
	{
		None = 0,
		Bullet = 1,
		Muzzle = 2,
		Impact = 3,
		BaseSound = 4,
	}

	public enum ProcessStatus
	{
		Idle = 0,
		Starting = 1,
		Started = 2,
		Ending = 3,
	}

	public enum QualityType
	{
		Disabled = 0,
		VeryLow = 1,
		Low = 2,
		Medium = 3,
		High = 4,
		VeryHigh = 5,
		Maximum = 6,
	}

	public enum RandomMode
	{
		Disabled = 0,
		Auto = 1,
		Spawner = 2,
		Self = 3,
	}
	public enum RandomSelectType
	{
		One = 0,
		All = 1,
		Count = 2,
	}
	/// <summary>
	/// Both is 0 even though it is listed last, so it is the default value.
	/// </summary>
	public enum RottenType
	{
		OnlyGood = 1,
		OnlyRotten = 2,
		Both = 0,
	}

	public enum SceneAction
	{
		None = 0,
		Resting = 1,
		SceneLoad = 2,
		Teleportation = 3,
		Fishing = 4,
		WorldMap = 5,
	}

	public enum SceneType
	{
		None = 0,
		PreLoad = 1,
		Main = 2,
		World = 3,
		Intro = 4,
	}

	public enum SettingsType
	{
		None = 0,
		Game = 1,
		Audio = 2,
		Video = 3,
		Control = 4,
	}

	public enum Sex
	{
		None = 0,
		Male = 1,
		Female = 2,
	}

	public enum ShadowModeType
	{
		Realtime = 0,
		RealTimeBaked = 1,
	}

	public enum ShapeDrawMode
	{
		Additive = 0,
		Subtractive = 1,
		Detail = 2
	}
	public enum SlotType
	{
		Default = 0,
		Inventory = 1,
		Item = 2,
	}

	public enum TargetType
	{
		None = 0,
		Direction = 1,
		Point = 2,
		Target = 3,
	}

	public enum TimeType
	{
		Base = 0,
		Real = 1,
		Logic = 2,
	}

	public enum UINavListType
	{
		Vertical = 0,
		Horizontal = 1,
	}

	public enum UIState
	{
		None = 0,
		InGame = 1,
		PopupWindow = 2,
		SidePanel = 3,
		FullScreenMenu = 4,
	}

	public enum UsageType
	{
		NoUsable = 0,
		OnSelf = 1,
		OnTarget = 2,
	}

	public enum VisibilityType
	{
		Invisible = 0,
		Visible = 1,
		Appears = 2,
		Disappears = 3,
	}

	public enum VSyncType
	{
		Disabled = 0,
		EveryFrame = 1,
		EverySecondFrame = 2,
	}
	#endregion
}
