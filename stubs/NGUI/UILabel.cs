// Stands in for NGUI's UILabel: a widget holding its text and font.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	public Font trueTypeFont;

	public string text { get { return mText; } set { mText = value ?? ""; } }
}
