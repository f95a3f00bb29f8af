// Stands in for the Unity engine: the Animator keeps the parameters it is asked for again and the state played on each layer; nothing is animated and no animation events fire.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftHand, RightHand }

	public struct AnimatorStateInfo
	{
		internal float m_start, m_speed;
		public int shortNameHash { get; internal set; }
		public int fullPathHash { get; internal set; }
		public int tagHash { get; internal set; }
		public float length { get; internal set; }
		// Time since the state was entered, in clip lengths.
		public float normalizedTime => length > 0f ? (Time.time - m_start) * m_speed / length : 0f;
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
		public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
	}

	public partial class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
	}

	public partial class Animator : Behaviour
	{
		readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
		readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		readonly Dictionary<int, AnimatorStateInfo> m_states = new Dictionary<int, AnimatorStateInfo>();
		// The state machine behaviours that the controller asset would hold; the host adds them.
		public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		// Clip length given to a played state (the clips themselves are not loaded).
		public float stateLength = 1f;
		public float speed { get; set; } = 1f;

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}

		public void SetFloat(string name, float value) => m_floats[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => m_floats[id] = value;
		// Eases the parameter toward the value: about two thirds of the way after dampTime.
		public void SetFloat(int id, float value, float dampTime, float deltaTime) => m_floats[id] = dampTime > 0f ? Mathf.Lerp(GetFloat(id), value, deltaTime / (dampTime + deltaTime)) : value;
		public float GetFloat(int id) => m_floats.TryGetValue(id, out float v) ? v : 0f;
		public void SetInteger(string name, int value) { }
		public void SetInteger(int id, int value) { }
		public void SetBool(string name, bool value) => m_bools[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => m_bools[id] = value;
		public bool GetBool(int id) => m_bools.TryGetValue(id, out bool v) && v;
		public void SetTrigger(int id) => m_bools[id] = true;

		public void SetLayerWeight(int layerIndex, float weight) { }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_states.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
		public bool IsInTransition(int layerIndex) => false;

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			List<T> r = new List<T>();
			foreach (StateMachineBehaviour b in behaviours) if (b is T t) r.Add(t);
			return r.ToArray();
		}

		// A state name may be a full path ("Layer.State"); its tag is taken to be its short name.
		public void Play(string stateName, int layer = -1)
		{
			int dot = stateName.LastIndexOf('.');
			Enter(StringToHash(dot < 0 ? stateName : stateName.Substring(dot + 1)), StringToHash(stateName), layer);
		}

		public void Play(int stateNameHash, int layer = -1) => Enter(stateNameHash, stateNameHash, layer);

		// Leaves the layer's current state and enters the new one, calling the behaviours as the engine would.
		void Enter(int shortHash, int fullHash, int layer)
		{
			if (layer < 0) layer = 0;
			bool had = m_states.TryGetValue(layer, out AnimatorStateInfo old);
			AnimatorStateInfo s = new AnimatorStateInfo { shortNameHash = shortHash, fullPathHash = fullHash, tagHash = shortHash, length = stateLength, m_speed = speed, m_start = Time.time };
			m_states[layer] = s;
			foreach (StateMachineBehaviour b in behaviours.ToArray())
			{
				if (had) b.OnStateExit(this, old, layer);
				b.OnStateEnter(this, s, layer);
			}
		}
	}
}
