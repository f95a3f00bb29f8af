/*
 * Keeps an NGUI UIToggle in step with a two-position PreferencesEnumerator in Bool mode, where
 * position 1 means checked. Unity calls Awake first, which builds the enumerator and finds the
 * toggle. OnEnable then pulls a stored int through getter into intOn. Start pushes the state to
 * the toggle and subscribes CheckChanged to it. A change made through on or intOn fires onChange,
 * but only when the value actually differs.
 */
using UnityEngine;
using fs;

namespace alrato
{
	public class CheckBox : MonoBehaviour
	{
		public EventDelegate.Callback onChange;
		public IntDelegate getter = null;
		
		public UIToggle m_checkbox;

		public delegate int IntDelegate();
		private IBothSideEnumerator m_pEnumerator; //to save human prefereces only

		public int m_min = -1;
		public int m_max = -1;	
		public int m_startValue = -1;

		void Awake()
		{
			// Inspector values for m_min, m_max and m_startValue are read here. For Bool they
			// replace the default 0/1 pair, so min 3 and max 5 make the box checked when the
			// current value is 5.
			m_pEnumerator = new PreferencesEnumerator(BothSideEnumAvailableEnums.Bool, m_min, m_max, m_startValue);
			if (m_checkbox == null)
			{
				m_checkbox = transform.GetComponent<UIToggle>();
			}
			if (m_checkbox == null)
			{
				Debug.LogWarning("\"CheckBox\" component of \"" + Tools.GetFullName(transform) + "\" GameObject never used (UIToggle component not found)");
				return;
			}
					
		}

		void Start()
		{
			if (m_checkbox == null)
			{
				return;
			}
			m_checkbox.value = on;
			m_checkbox.onChange.Add(new EventDelegate(CheckChanged));
		}

		void OnEnable()
		{
			GetValue();
		}
	
		public bool GetValue()
		{
			if (getter == null) return false;
			intOn = getter();
			return true;
		}

		public void CheckChanged()
		{
			on = UIToggle.current.value;
		}

		private void OnChange()
		{
			if (onChange != null)
			{
				onChange();
			}
		}

		public bool on{
			get {
				return m_pEnumerator.currentPos == 1;
			}		
			set{
				if (value != on)
				{
					if (value)
					{
						m_pEnumerator.currentPos = 1;
					}
					else 
					{
						m_pEnumerator.currentPos = 0;
					}
					OnChange();
				}
			}
		}
	
		public int intOn{
			get{
				return m_pEnumerator.current;
			}
			set{
				// Values outside the pair are snapped by the enumerator: with pair 0/1, setting 7
				// moves to position 1 and checks the box. The toggle is updated before onChange
				// runs.
				if (value != m_pEnumerator.current)
				{
					m_pEnumerator.current = value;
					m_checkbox.value = on;
					OnChange();
				}
			}
		}
	
	}
}
