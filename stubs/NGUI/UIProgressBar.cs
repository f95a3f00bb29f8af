// Stands in for NGUI's UIProgressBar, UISlider and UIScrollBar: a value clamped to 0..1, snapped to steps, reported through onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	public Transform thumb;
	public UIWidget backgroundWidget;
	/// More than 1 snaps the value to that many evenly spaced steps.
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			float before = this.value;
			mValue = val;
			if (before != this.value) Notify();
		}
	}

	/// Reports the starting value once, as NGUI does.
	protected void Start() { Notify(); }

	protected void Notify()
	{
		if (!NGUITools.GetActive(this)) return;
		UIProgressBar old = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = old;
	}
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider
{
	[SerializeField] protected float mSize = 1f;

	/// The bar's size as a fraction of the whole; a change is reported through onChange.
	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize == val) return;
			mSize = val;
			Notify();
		}
	}
}
