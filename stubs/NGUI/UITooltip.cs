// Stands in for NGUI's UITooltip: one tooltip that shows a text and hides again; nothing is drawn.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
	static UITooltip mInstance;

	public Camera uiCamera;
	public UILabel text;

	bool mVisible;

	public static bool isVisible { get { return mInstance != null && mInstance.mVisible; } }

	void Awake() { mInstance = this; }
	void OnDestroy() { if (mInstance == this) mInstance = null; }

	public static void Show(string tooltipText)
	{
		if (mInstance == null) return;
		mInstance.mVisible = !string.IsNullOrEmpty(tooltipText);
		if (mInstance.text != null) mInstance.text.text = tooltipText;
	}

	public static void Hide() { Show(null); }
}
