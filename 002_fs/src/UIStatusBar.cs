/*
 * Fill bar whose slider sprite is anchored to the bar and stretched to a fraction of its width or
 * height, with an optional numeric label. The fraction stays within 0..1, and the label shows it
 * scaled by a maximum, so SetValue(cur, max) sets both. Missing references are found by child name
 * in Awake. The display refreshes on enable and on every value or setting change.
 */
using UnityEngine;

namespace fs {
public class UIStatusBar : MonoBehaviour {
    #region editor variables

    [SerializeField]
    private UISprite m_pBackground;

    [SerializeField]
    private UISprite m_pSlider;

    [SerializeField]
    private UISprite m_pIcon;

    [SerializeField]
    private UILabel m_pLabel;

    [SerializeField]
    private UILabel m_pValueLabel;

    [SerializeField]
    private bool m_pVertical;

    [SerializeField]
    private bool m_pUseFullValue;

    /// <summary>
    /// Fraction shown by the slider; SetValue rejects values outside 0..1.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float m_pCurrentValue = 1;

    #endregion

    /// <summary>
    /// Scale for the value label only; the slider uses the fraction alone.
    /// </summary>
    private int m_pMaxValue = 100;

    #region mono

    private void Awake()
    {
        // The background always comes from this object's own sprite, replacing any serialized
        // reference.
        m_pBackground = GetComponent<UISprite>();

        Transform tr = transform.FindChild("Slider");
        if (tr != null)
        {
            m_pSlider = tr.GetComponent<UISprite>();
            if (m_pSlider != null)
            {
                // Stretches the slider over the whole bar with relative 0 on the left and bottom,
                // 1 on the right and top, and no pixel offsets. UpdateValue later moves the right
                // or top anchor to shrink it.
                m_pSlider.SetAnchor(gameObject);
                m_pSlider.leftAnchor.Set(0, 0);
                m_pSlider.rightAnchor.Set(1, 0);
                m_pSlider.bottomAnchor.Set(0, 0);
                m_pSlider.topAnchor.Set(1, 0);
            }
            else
                Debug.LogWarning("Status bar \"" + Tools.GetFullName(transform) + "\" lost it's slider!");
        }

        // Icon, label and value label are looked up only when not already assigned. A missing
        // child leaves the reference null, and that part is skipped later.
        if (m_pIcon == null)
        {
            tr = transform.FindChild("Icon");
            if (tr != null)
                m_pIcon = tr.GetComponent<UISprite>();
        }

        if (m_pLabel == null)
        {
            tr = transform.FindChild("Label");
            if (tr != null)
                m_pLabel = tr.GetComponent<UILabel>();
        }

        if (m_pValueLabel == null)
        {
            tr = transform.FindChild("Value");
            if (tr != null)
                m_pValueLabel = tr.GetComponent<UILabel>();
        }
    }

    private void OnEnable()
    {
        UpdateValue();
    }

    #endregion

    public void SetValue(float val)
    {
        // Out-of-range input only logs a warning and keeps the old value.
        if (0.0f <= val && val <= 1.0f)
        {
            m_pCurrentValue = val;
            UpdateValue();
        }
        else
            Debug.LogWarning("Using of restricted value for status bar current value: " + val.ToString() + "\nValue must be between 0 and 1");
    }

    public void SetValue(float curVal, int maxVal)
    {
        // Invalid input is dropped silently, such as a max of 0 or 150 out of 100. Valid input
        // such as 30 of 120 stores 120 and sets the fraction to 0.25.
        if (maxVal < 1 || curVal < 0 || curVal > maxVal)
            return;

        m_pMaxValue = maxVal;
        SetValue(curVal / maxVal);
    }

    public void UpdateValue()
    {
        if (m_pValueLabel != null)
            m_pValueLabel.text = Mathf.CeilToInt(m_pCurrentValue * m_pMaxValue).ToString() + (m_pUseFullValue ? "/" + m_pMaxValue.ToString() : string.Empty);

        if (m_pSlider != null)
        {
            // At exactly 0 the slider is hidden instead of being shrunk.
            if (m_pCurrentValue == 0)
                NGUITools.SetActive(m_pSlider.gameObject, false);
            else
            {
                if (!m_pSlider.gameObject.activeSelf)
                    NGUITools.SetActive(m_pSlider.gameObject, true);

                // Moves only the growing edge, top for vertical and right otherwise. MarkAsChanged
                // makes NGUI redraw the widget.
                if (m_pVertical)
                    m_pSlider.topAnchor.relative = m_pCurrentValue;
                else
                    m_pSlider.rightAnchor.relative = m_pCurrentValue;
                m_pSlider.MarkAsChanged();
            }
        }
    }

    #region getters/setters

    public UISprite background
    {
        get { return m_pBackground; }
    }

    public UISprite icon
    {
        get { return m_pIcon; }
        set { m_pIcon = value; }
    }

    public UILabel label
    {
        get { return m_pLabel; }
        set { m_pLabel = value; }
    }

    public UILabel valueLabel
    {
        get { return m_pValueLabel; }
        set { m_pValueLabel = value; }
    }

    public string labelText
    {
        get { return (m_pLabel == null) ? string.Empty : m_pLabel.text; }
        set
        {
            if (m_pLabel == null)
                return;

            // Null or empty text hides the label object; any other text shows it again.
            if (string.IsNullOrEmpty(value))
            {
                m_pLabel.text = string.Empty;
                NGUITools.SetActive(m_pLabel.gameObject, false);
            }
            else
            {
                if (!m_pLabel.gameObject.activeSelf)
                    NGUITools.SetActive(m_pLabel.gameObject, true);
                m_pLabel.text = value;
            }
        }
    }

    public float currentValue
    {
        get { return m_pCurrentValue; }
        set { SetValue(value); }
    }

    public int maxValue
    {
        get { return m_pMaxValue; }
        set
        {
            // Non-positive values are ignored. The fraction is kept, so the label rescales: at
            // 0.5, changing max from 100 to 200 turns 50 into 100.
            if (value > 0)
            {
                m_pMaxValue = value;
                UpdateValue();
            }
        }
    }

    public bool vertical
    {
        get { return m_pVertical; }
        set
        {
            if (m_pVertical == value)
                return;

            m_pVertical = value;
            if (m_pSlider != null)
            {
                // The axis no longer used is reset to full length before the new axis is applied.
                // Without a slider, only the flag changes.
                if (value)
                    m_pSlider.rightAnchor.relative = 1;
                else
                    m_pSlider.topAnchor.relative = 1;
                UpdateValue();
            }
        }
    }

    public bool useFullValue
    {
        get { return m_pUseFullValue; }
        set { m_pUseFullValue = value; }
    }

    #endregion
}
}
