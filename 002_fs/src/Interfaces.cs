/*
 * Declares the contracts that game objects implement for animation callbacks, settings, locking,
 * noise, pooling, linking, hits, serialization and signals. Several of them pass the shared Value
 * type, which carries settings, serialized data and signal payloads.
 */
using UnityEngine;

namespace fs
{
	#region Interfaces
	/// <summary>
	/// The methods match the callback signatures of Unity's StateMachineBehaviour, so a behaviour
	/// can forward each call to a listener unchanged.
	/// </summary>
	public interface IAnimSMBListener
	{
		void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateMachineEnter(Animator animator, int stateMachinePathHash);
		void OnStateMachineExit(Animator animator, int stateMachinePathHash);
	}

	public interface IApplySettings
	{
		bool OnApplySettings(SettingsType settingsType, Value settings);
	}

	/// <summary>
	/// Unlike IEnumerator, this steps both ways and exposes its bounds through min and max.
	/// </summary>
	public interface IBothSideEnumerator
	{
		bool MoveNext();
		bool MovePrevious();
		int this[int index] { get; }
		string GetName(int value);

		int min { get; set; }
		int max { get; set; }
		int current { get; set; }
		int currentPos { get; set; }

		int Count { get; }

		bool hasNext { get; }
		bool hasPrevious { get; }
	}

	public interface IEntry
	{
		bool SetUid(string uid, string outUid);
		Spawn GetRandomSpawnPoint();
		string entryUid { get; }
		string outEntryUid { get; }
		EntryType entryType { get; }
		string name { get; }
		string description { get; }
		SceneInfoObject localSceneInfo { get; }
	}

	public interface IEventLogic
	{
		bool OnEventEnter(EventLogicData data);
		bool OnEventExit(EventLogicData data);
	}

	public interface IHidable
	{
		bool isHidden { get; }
		float hiddenLevel { get; }
	}

	public interface IHighlightable
	{
		void Highlight();
		void Highlight(Color color);
	}

	public interface IHitable
	{
		void OnHit(HitData hit);
	}

	public interface ILinkable
	{
		void OnCreateLink(ILinkable another);
		void OnDestroyLinks(System.Collections.Generic.List<ILinkable> links);
		void OnDespawn(System.Collections.Generic.List<ILinkable> links);
		void DestroyLinks();
		void CreateLink(ILinkable another);
		void DestroyLink(ILinkable another);
		bool CanDestroyLinkWith(ILinkable another);
	}

	public interface ILockable
	{
		LockType lockType { get; }
		LockedType lockedType { get; }
		KeyType keyType { get; }
		int lockId { get; }
		string lockUid { get; }
		int lockLevel { get; }
		bool isBlocked { get; }
		LockableCause lockableCause { get; }

		bool Picklock(PicklockData data);
	}

	public interface INoiseListener
	{
		void OnNoise(NoiseData noise);
		Vector3 position { get; }
		void UpdateNoiseSearch();
	}

	public interface INoiseSource
	{
		float noiseDistance { get; }
		Vector3 position { get; }
		bool isInBuilding { get; }
	}

	public interface IPoolable
	{
		void Spawn(PoolData poolData);
		void Despawn();
	}

	/// <summary>
	/// This fs.ISerializable shares its name with the .NET runtime interface; inside namespace fs,
	/// the name resolves to this one.
	/// </summary>
	public interface ISerializable
	{
		Value Serialize();
		bool Deserialize(Value data);
	}

	/// <summary>
	/// Signal handlers receive the sender, an int type and any number of Value arguments, and
	/// return a Value, the same type EmitSignal returns.
	/// </summary>
	public delegate Value SignalDelegate(CoreObject sender, int type, params Value[] data);

	public interface ISignalable
	{
		Value EmitSignal(int signal, params Value[] data);
		/// <summary>
		/// Connections are keyed by signal and by the connected object, which are also what the
		/// disconnect methods take.
		/// </summary>
		bool ConnectSignal(int signal, CoreObject obj, SignalDelegate objMethod);
		void DisconnectSignal(int signal, CoreObject obj);
		void DisconnectSignals(CoreObject obj);
		void DisconnectSignals();
	}
	public interface IVolumeHit
	{
		HitData CalcHit(Entity target);
	}
	#endregion
}
