using UnityEngine;


namespace fs
{
	/// <summary>
	/// Passes each Animator state machine callback on to one listener that is set at runtime, so
	/// code on a scene object can react to animation states.
	/// </summary>
	public class AnimStateMachineBahaviour : StateMachineBehaviour
	{
		private IAnimSMBListener _listener;

		public AnimStateMachineBahaviour()
		{

		}

		/// <summary>
		/// Only one listener is held; setting another replaces it, and passing null turns
		/// forwarding off.
		/// </summary>
		public void SetListener(IAnimSMBListener l)
		{
			_listener = l;
		}
	
		// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Without a listener every callback does nothing, so the behaviour is harmless until
			// SetListener is called.
			if (_listener == null)
				return;
			_listener.OnStateEnter(animator, stateInfo, layerIndex);
		}
	
		// OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{	
			if (_listener == null)
				return;
			_listener.OnStateUpdate(animator, stateInfo, layerIndex);
		}

		// OnStateExit is called before OnStateExit is called on any state inside this state machine
		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (_listener == null)
				return;
			_listener.OnStateExit(animator, stateInfo, layerIndex);
		}

		// OnStateIK is called before OnStateIK is called on any state inside this state machine
		override public void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (_listener == null)
				return;
			_listener.OnStateIK(animator, stateInfo, layerIndex);
		}

		// OnStateMachineEnter is called when entering into a statemachine via its Entry Node
		override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
			if (_listener == null)
				return;
			_listener.OnStateMachineEnter(animator, stateMachinePathHash);
		}

		// OnStateMachineExit is called when exiting a statemachine via its Exit Node
		override public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
			if (_listener == null)
				return;
			_listener.OnStateMachineExit(animator, stateMachinePathHash);
		}
	}
}
