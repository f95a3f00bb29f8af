/*
 * Shows a text hint panel that slides in when gamepad input and hints are turned on. It slides
 * back out after m_pLiveTime real seconds, or when clicked. Show sizes the background to the
 * label, sets the start and end positions and plays the tween forward while LiveTimer counts. Hide
 * plays the tween in reverse and deactivates the object when it finishes. The opened flag also
 * toggles the collider, so clicks register only while the hint is open.
 */
using UnityEngine;
using System.Collections;

namespace fs
{
public class GamepadHint : CoreObject
{
	[SerializeField]
	private UILabel m_pLabel;
	[SerializeField]
	private UISprite m_pBackground;
	[SerializeField]
	private TweenPosition m_pTweenPos;
	[SerializeField]
	private Collider m_pCollider;
	[SerializeField]
	private float m_pLiveTime = 5.0f;
	private float m_pTimePassed = 0.0f;
	private bool m_pIsOpened = false;

	public override int objectType { get { return Types.UI_OBJECT; } }

	public bool opened{ 
		get{ return m_pIsOpened; } 
		private set{
			m_pIsOpened = value;
			if(m_pCollider != null)
				m_pCollider.enabled = value;
		} }

	protected override void Start ()
	{
		if(m_pCollider == null)
			m_pCollider = GetComponent<Collider>();
	}
	 
	public void Show(string text)
	{
		if(text.IsEmpty()) return;
		if(opened)
			HideImmediately();
		if(!Control.isJoystick || !Control.showGamepadHint)
			return;
		// Clears any HideImmediately callback left by an earlier Hide, so it cannot close this new
		// hint when the tween ends.
		m_pTweenPos.onFinished.Clear();
		NGUITools.SetActive(gameObject, true);
		opened = true;
		m_pLabel.text = text;
		UpdateStartEndPos();
		m_pTimePassed = 0.0f;
		StartCoroutine("LiveTimer");
		m_pTweenPos.PlayForward();
	}

	public void Hide()
	{
		opened = false;
		m_pTweenPos.onFinished.Add(new EventDelegate(HideImmediately));
		m_pTweenPos.PlayReverse();
	}

	public void HideImmediately()
	{
		opened = false;
		m_pTweenPos.ResetToBeginning();
		NGUITools.SetActive(gameObject, false);
	}

	private void UpdateStartEndPos()
	{
		m_pBackground.width = m_pLabel.width+30;
		m_pBackground.height = m_pLabel.height+20;
		// Example: nguiHeight 720 and a label 40 high give a background 60 high, so the panel
		// moves from y = 390 to y = 330.
		float y = (UIManager.nguiHeight + m_pBackground.height)/2.0f;
		transform.localPosition = new Vector3(0, y, 0);
		m_pTweenPos.from = transform.localPosition;
		m_pTweenPos.to = new Vector3(0, y-m_pBackground.height, 0);
	}

	public void OnClick()
	{
		Hide();
	}

	private IEnumerator LiveTimer()
	{
		while(m_pIsOpened && m_pTimePassed < m_pLiveTime)
		{
			yield return null;
			m_pTimePassed += CoreManager.realDeltaTime;
		}
		Hide();
	}
}
}
