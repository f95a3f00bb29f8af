// Stands in for NGUI's UITweener, TweenPosition and UIPlayTween: a tween jumps straight to its end and reports it through onFinished; nothing is animated.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mReverse;

	/// Applies the tween at factor 0 (from) to 1 (to).
	protected abstract void OnUpdate(float factor);

	public void PlayForward() { Play(false); }
	public void PlayReverse() { Play(true); }

	/// Goes back to the start of the last played direction.
	public void ResetToBeginning() { OnUpdate(mReverse ? 1f : 0f); }

	void Play(bool reverse)
	{
		mReverse = reverse;
		OnUpdate(reverse ? 0f : 1f);
		EventDelegate.Execute(onFinished);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor) { transform.localPosition = from * (1f - factor) + to * factor; }
}

public class UIPlayTween : MonoBehaviour { }
