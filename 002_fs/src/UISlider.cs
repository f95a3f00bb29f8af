/*
 * Wraps an NGUI UISlider so that its 0..1 position maps to a float or integer value between min
 * and max, with labels for min, max and current. Values flow both ways. Setting currentValue moves
 * the slider, while the slider's onChange, hooked in Awake, calls SetCurrent without writing back
 * to the slider. The min and max setters push the other bound away when the two would cross, then
 * pull the current value back into range. SetCurrent ignores values outside the range and does
 * nothing if no slider is assigned. The integer version also sets one slider step per integer and
 * raises sliderChanged after each accepted value.
 */
using UnityEngine;

namespace fs
{
public class UIFloatSlider : MonoBehaviour 
{
	private float m_pMin = 0;
	private float m_pMax = 1;
	private float m_pCurrent = 1;
	private byte m_pPrecision = 1;
	private string m_pUnits = string.Empty;
	
	[SerializeField]
	private UISlider m_pSlider;
	[SerializeField]
	private UILabel m_pLblMin;
	[SerializeField]
	private UILabel m_pLblMax;
	[SerializeField]
	private UILabel m_pLblCurrent;
	
	public float min{ get{ return m_pMin; } set{
		m_pMin = value;
		if(m_pLblMin != null) m_pLblMin.text = FloatToString(m_pMin);
		// Example: with min 0, max 1 and current 1, setting min to 5 raises max to 6 and then
		// moves current up to 5.
		if(max <= m_pMin) max = m_pMin+1;
		if(currentValue < min || max < currentValue)
		{
			if(currentValue < min) currentValue = min;
			else currentValue = max;
		}
	} }
	public float max{ get{ return m_pMax; } set{
		m_pMax = value;
		if(m_pLblMax != null) m_pLblMax.text = FloatToString(m_pMax);
		if(min >= m_pMax) min = m_pMax-1;
		if(currentValue < min || max < currentValue)
		{
			if(currentValue < min) currentValue = min;
			else currentValue = max;
		}
	} }
	public float currentValue { get{ return m_pCurrent; } set{ SetCurrent(value, true); } }
	public int steps { get{ return m_pSlider == null ? 0 : m_pSlider.numberOfSteps; } set{ 
		if(m_pSlider != null)
			m_pSlider.numberOfSteps = value; } }
	public byte precision { get{ return m_pPrecision; } set{ 
		if(value < (byte)0 || (byte)4 < value)
			return;
		m_pPrecision = value;
	} }
	public string units { get{ return m_pUnits; } set{ 
		// Units longer than UIConsts.UNIT_STRING_LENGTH are cut to that length.
		if(value.IsEmpty())
			m_pUnits = string.Empty;
		else m_pUnits = value.Length > UIConsts.UNIT_STRING_LENGTH ? value.Substring(0, UIConsts.UNIT_STRING_LENGTH) : value;
	} }

#region MonoBehaviour functions

	private void Awake()
	{
		if(m_pSlider == null)
		{
			Debug.LogError("UISlider is not assigned for UIFloatSlider in inspector. Script will not work!\n"+Tools.GetFullName(transform));
			return;
		}
		m_pSlider.onChange.Add(new EventDelegate(UpdateSlider));
	}

#endregion

	private void UpdateSlider()
	{
		// Example: min 10, max 20 and the slider at 0.25 give 12.5.
		SetCurrent(min + (max - min) * m_pSlider.value, false);
	}

	private void SetCurrent(float value, bool updateSlider)
	{
		if(m_pSlider == null) return;
		if(value < min || value > max)
			return;
		m_pCurrent = value;
		if(m_pLblCurrent != null)
			m_pLblCurrent.text = FloatToString(currentValue);
		// The reverse mapping: 12.5 in the range 10..20 sets the slider to 0.25.
		if(updateSlider)
			m_pSlider.value = (m_pCurrent - min) / (max - min);
	}
	
	private string FloatToString(float f)
	{
		// Example: precision 2 and units "m" turn 3.14159 into "3.14m".
		return f.ToString("F"+m_pPrecision.ToString())+units;
	}
}

public class UIIntSlider : MonoBehaviour 
{
	private int m_pMin = 0;
	private int m_pMax = 1;
	private int m_pCurrent = 1;
	private string m_pUnits = string.Empty;
	
	[SerializeField]
	private UISlider m_pSlider;
	[SerializeField]
	private UILabel m_pLblMin;
	[SerializeField]
	private UILabel m_pLblMax;
	[SerializeField]
	private UILabel m_pLblCurrent;
	
	public event EventDelegate.Callback sliderChanged;
	
	public int min { get{ return m_pMin; } set{
		m_pMin = value;
		if(m_pLblMin != null) m_pLblMin.text = m_pMin.ToString()+units;
		if(max <= m_pMin) max = m_pMin+1;
		if(m_pSlider != null) m_pSlider.numberOfSteps = steps;
		if(currentValue < min || max < currentValue)
		{
			if(currentValue < min) currentValue = min;
			else currentValue = max;
		}} }
	public int max { get{ return m_pMax; } set{
		m_pMax = value;
		if(m_pLblMax != null) m_pLblMax.text = m_pMax.ToString()+units;
		if(min >= m_pMax) min = m_pMax-1;
		if(m_pSlider != null) m_pSlider.numberOfSteps = steps;
		if(currentValue < min || max < currentValue)
		{
			if(currentValue < min) currentValue = min;
			else currentValue = max;
		} } }
	public int currentValue { get{ return m_pCurrent; } set{ SetCurrent(value, true); } }
	/// <summary>
	/// One stop per integer: min 0 and max 10 give 11 slider stops.
	/// </summary>
	public int steps { get{ return max - min + 1; } }
	public string units { get{ return m_pUnits; } set{ 
		if(value.IsEmpty())
			m_pUnits = string.Empty;
		else m_pUnits = value.Length > UIConsts.UNIT_STRING_LENGTH ? value.Substring(0, UIConsts.UNIT_STRING_LENGTH) : value;
	} }
	public Color labelColor { 
		get{ return m_pLblCurrent != null ? m_pLblCurrent.color : Color.white; } 
		set{ if(m_pLblCurrent != null) m_pLblCurrent.color = value; } }

#region MonoBehaviour functions

	private void Awake()
	{
		if(m_pSlider == null)
		{
			Debug.LogError("UISlider is not assigned for UIIntSlider in inspector. Script will not work!\n"+Tools.GetFullName(transform));
			return;
		}
		m_pSlider.onChange.Add(new EventDelegate(UpdateSlider));
	}

#endregion
	
	private void UpdateSlider()
	{
		// Adding 0.5 before flooring rounds to the nearest integer: in the range 0..10, a slider
		// at 0.34 gives floor(3.9) = 3.
		SetCurrent(min + Mathf.FloorToInt((max - min) * m_pSlider.value + 0.5f), false);
	}

	private void SetCurrent(int value, bool updateSlider)
	{
		if(m_pSlider == null) return;
		if(value < min || value > max)
			return;
		m_pCurrent = value;
		if(m_pLblCurrent != null)
			m_pLblCurrent.text = currentValue.ToString()+units;
		if(updateSlider)
			m_pSlider.value = (float)(m_pCurrent - min) / (float)(max - min);
		// Fires for values set from code as well as from the slider, but not for values rejected
		// as out of range.
		OnSliderChange();
	}
	
	private void OnSliderChange()
	{
		if(sliderChanged != null)
			sliderChanged();
	}
}
}
