/*
 * Fills an NGUI popup list with the named values of an enumerator and keeps the enumerator's
 * position and the popup selection in step. Awake builds the enumerator over plain ints (an
 * explicit list when one is set, otherwise the m_min..m_max range) or as a PreferencesEnumerator
 * for the chosen enum type. It then fills the list, subscribes to the popup and pulls the stored
 * value through getter. A user pick updates currentPos and fires onChange; setting current moves
 * the enumerator and the popup's shown item.
 */
#region Using

using System;
using UnityEngine;
using fs;

#endregion

namespace alrato
{
	[Serializable]
	public class QualityOptionsDropDown : Translatable
	{
		public delegate int IntDelegate();
		public EventDelegate.Callback onChange = null;
		public IntDelegate getter = null;

		public UIPopupList m_dropDown = null;
		public int m_min = -1;
		public int m_max = -1;
		public int m_startValue = -1;
		public int[] m_possibleIntValues = new int[0]; // default value for unity inspector
		public BothSideEnumAvailableEnums m_usedType;

		private IBothSideEnumerator m_pEnumerator;

		protected override void Awake()
		{
			if (m_dropDown == null) m_dropDown = gameObject.GetComponent<UIPopupList>();

			// Without a popup, the component returns before creating its enumerator, so none of
			// the later setup runs.
			if (m_dropDown == null)
			{
				Debug.LogWarning("\"QualityOptionsDropDown\" component of \"" + Tools.GetFullName(transform) + "\" GameObject never used (UIPopupList component not found)");
				return;
			}

			if (m_usedType == BothSideEnumAvailableEnums.Int)
			{
				if (m_possibleIntValues.Length == 0)
					m_pEnumerator = new IntBothSideEnumerator(m_min, m_max);
				else
					m_pEnumerator = new IntBothSideEnumerator(m_possibleIntValues);
				m_pEnumerator.current = m_startValue;
			}
			else
			{
				m_pEnumerator = new PreferencesEnumerator(m_usedType, m_min, m_max, m_startValue);
			}

			FillList();
			m_dropDown.onChange.Add(new EventDelegate(UpdateValueFromDropDown));

			GetValue();
			base.Awake();
			Tools.CreateLink(UIManager.instance, this);
		}

		public void FillList()
		{
			m_dropDown.items.Clear();
			for (int it = 0; it < m_pEnumerator.Count; ++it)
			{
				string name = m_pEnumerator.GetName(m_pEnumerator[it]);
				m_dropDown.items.Add(name);
				if (it == currentPos)
					m_dropDown.value = name;
			}
		}

		public bool GetValue()
		{
			if (getter == null)
				return false;

			current = getter();
			return true;
		}

		/// <summary>
		/// Refills the list so the item names are fetched again after a language change.
		/// </summary>
		public override void UpdateLang()
		{
			FillList();
		}

		void UpdateValueFromDropDown()
		{
			int curPos = UITools.GetPopupSelectedIndex(UIPopupList.current);
			// Reselecting the current item returns here, so onChange fires only on a real change
			// of position.
			if (curPos == currentPos) return;

			currentPos = curPos;
			if (onChange != null)
				onChange();
		}

		private void OnEnable()
		{
			GetValue();
		}

		#region Enumerator
		public int current
		{
			get { return m_pEnumerator.current; }
			set
			{
				if (m_pEnumerator == null)
				{
					Debug.LogError(Tools.GetFullName(transform));
					return;
				}

				if (m_pEnumerator.current != value)
				{
					m_pEnumerator.current = value;
					if (m_dropDown != null)
						m_dropDown.value = m_dropDown.items[currentPos];
				}
			}
		}

		public int currentPos
		{
			get { return m_pEnumerator.currentPos; }
			set { m_pEnumerator.currentPos = value; }
		}
		#endregion

		// Translatable
		public override int objectType
		{
			get { return Types.UI_COMPONENT; }
		}
	}
}
