/*
 * Steps through the int values of a few settings types (bool and several enums) inside a window of
 * positions, from m_pMinPos to m_pMaxPos. It tracks a current position and gives localized names
 * for values. The static constructor maps each selector to its type and each type to a
 * value-to-key name table. The instance constructor builds the full value list, lets a bool caller
 * replace the 0/1 pair, then turns min, max and start values into positions. currentPos and the
 * indexer count from the window start, so position 0 is always the window's minimum.
 */
using UnityEngine;
using fs;
using System;
using System.Collections.Generic;

namespace alrato
{			
	public class PreferencesEnumerator : IBothSideEnumerator
	{
		private static readonly Dictionary<BothSideEnumAvailableEnums, Type> acceptableTypes;
		private static readonly Dictionary<Type, Dictionary<int, string>> dictionaries;

		static PreferencesEnumerator()
		{
			acceptableTypes = new Dictionary<BothSideEnumAvailableEnums, Type>() {
				{BothSideEnumAvailableEnums.QualityType, typeof(QualityType)},
				{BothSideEnumAvailableEnums.AntiAliasingType, typeof(AntiAliasingType)},
				{BothSideEnumAvailableEnums.VSyncType, typeof(VSyncType)},
				{BothSideEnumAvailableEnums.Bool, typeof(bool)},
				{BothSideEnumAvailableEnums.Difficulty, typeof(Difficulty)}
			};

			// The three PreferencesLayer tables are stored as the same dictionary objects, not
			// copies. All tables are keyed by raw value, except that a bool's custom pair is first
			// mapped back to 0 and 1 in GetName.
			dictionaries = new Dictionary<Type, Dictionary<int, string>>(){
				{typeof(bool), new Dictionary<int, string>() {
						{0, "False"},
						{1, "True"}
					}
				},
				{typeof(QualityType), PreferencesLayer.m_qualityTypeNames},
				{typeof(AntiAliasingType), PreferencesLayer.m_AATypeNames},
				{typeof(VSyncType), PreferencesLayer.m_VSyncTypeNames},
				{typeof(Difficulty), new Dictionary<int, string>() {
						{0, "option.normal"},
						{1, "option.hard"}
					}
				}
			};
		}
		
		private Type m_pUsedType;
		private PossibleValues m_pPossibleValues;
		
		//for a bit more power later on, if we want more settings per checkbox.
		private int m_pMinPos = -1;
		private int m_pMaxPos = -1;
		int m_pCurPos = -1;

		public PreferencesEnumerator(BothSideEnumAvailableEnums usedEnum, int min = -1, int max = -1, int startValue = -1)
		{
			// An unmapped selector makes the dictionary lookup throw KeyNotFoundException.
			m_pUsedType = acceptableTypes[usedEnum];
			m_pPossibleValues = new PossibleValues(m_pUsedType);

			if (m_pUsedType == typeof(bool))
			{
				if (min > -1 && max > -1)
				{
					// Swapping keeps the smaller value first: min 5 and max 3 become the pair 3,
					// 5.
					if (min>max)
					{
						int tmp = max;
						max = min;
						min = tmp;
					}
				}
				if (min > -1)
				{
					m_pPossibleValues[0] = min;
				}
				if (max > -1)
				{
					m_pPossibleValues[1] = max;
				}
				else
				{
					// With only min given, the pair becomes min and min+1. With neither given, it
					// stays 0 and 1, because the default first value is 0.
					m_pPossibleValues[1] = m_pPossibleValues[0] + 1;
				}	
			}
			

			//for a bit more power later on, if we want more settings per checkbox.
			if (min != -1 || max != -1 || startValue != -1)
			{
				// Each argument is matched to a position. Arguments not in the list leave their
				// default in place: min position 0, max position Count-1, and current at the min
				// position. For example, values {0, 1, 2} with min 1 and start 7 give positions 1,
				// 2 and 1.
				for (int i = 0; i < m_pPossibleValues.Count; i++)
				{
					if (m_pPossibleValues[i] == min)
					{
						m_pMinPos = i;
					}
					if (m_pPossibleValues[i] == max)
					{
						m_pMaxPos = i;
					}
					if (m_pPossibleValues[i] == startValue)
					{
						m_pCurPos = i;
					}
					if (m_pMinPos != -1 && m_pMaxPos != -1 && m_pCurPos != -1)
					{
						break;
					}
				}
			}
			if (m_pMinPos == -1)
			{
				m_pMinPos = 0;
			}
			if (m_pMaxPos == -1)
			{
				m_pMaxPos = m_pPossibleValues.Count - 1;
			}
			if (m_pMinPos > m_pMaxPos)
			{
				int tmp = m_pMaxPos;
				m_pMaxPos = m_pMinPos;
				m_pMinPos = tmp;
			}
			if (m_pCurPos == -1)
			{
				m_pCurPos = m_pMinPos;
			}
		}

		public bool MoveNext()
		{
			// MoveNext stops at the max position; MovePrevious stops at the min position.
			if (m_pCurPos+1 > m_pMaxPos)
			{
				return false;
			}
			m_pCurPos++;
			return true;
		
		}

		public bool MovePrevious()
		{
			if (m_pCurPos == m_pMinPos)
			{
				return false;
			}
			m_pCurPos--;
			return true;
		}

		public string GetName(int value)
		{
			// For bool, the custom pair's raw values are mapped to the 0/1 keys. Any other value
			// goes straight to the lookup, where a missing key throws KeyNotFoundException.
			if (m_pUsedType == typeof(bool))
			{
				if (value == m_pPossibleValues[0])
				{
					value = 0;
				}
				else if (value == m_pPossibleValues[1])
				{
					value = 1;
				}
			}
			return Tr.T(dictionaries[m_pUsedType][value]);
		}

		public int this[int index]
		{
			get {
				// The index is relative to the window, so index 0 returns the window's minimum
				// value.
				return m_pPossibleValues[m_pMinPos + index];
			}
		}

		public Type usedType
		{
			get {
				return m_pUsedType;
			}
		}

		public int min
		{
			get {
				return m_pPossibleValues[m_pMinPos];
			}
			set {
				// The range check uses PossibleValues.min and max, which are fixed when the list
				// is built. For bool these stay 0 and 1 even after the constructor rewrites the
				// pair. When min moves up, max and current are pushed up so that min ≤ current ≤
				// max still holds.
				if (m_pPossibleValues.Count == 0 || value < m_pPossibleValues.min || m_pPossibleValues.max < value)
				{
					return;
				}
				for (int i = 0; i < m_pPossibleValues.Count; i++)
				{
					if (value == m_pPossibleValues[i])
					{
						m_pMinPos = i;
						if(m_pMaxPos < m_pMinPos)
						{
							m_pMaxPos = m_pMinPos;
						}
						if(m_pCurPos < m_pMinPos)
						{
							m_pCurPos = m_pMinPos;
						}
						break;
					}
				}
			}
		}

		public int max
		{
			get {
				return m_pPossibleValues[m_pMaxPos];
			}
			set {
				// Mirrors the min setter: when max moves down, min and current are pulled down
				// with it.
				if (m_pPossibleValues.Count == 0 || value < m_pPossibleValues.min || m_pPossibleValues.max < value)
				{
					return;
				}
				for (int i = 0; i < m_pPossibleValues.Count; i++)
				{
					if (value == m_pPossibleValues[i])
					{
						m_pMaxPos = i;
						if(m_pMinPos > m_pMaxPos)
						{
							m_pMinPos = m_pMaxPos;
						}
						if(m_pCurPos > m_pMaxPos)
						{
							m_pCurPos = m_pMaxPos;
						}
						break;
					}
				}
			}
		}
		
		
		public int current {
			get {
				return m_pPossibleValues[m_pCurPos];
			}
			set {
				// Only positions inside the window are searched. If no match is found, a bool
				// snaps: a value at or below the first entry goes to position 0, anything else to
				// 1. An enum value that is not found leaves the position unchanged.
				for (int i = m_pMinPos; i <= m_pMaxPos; i++)
				{
					if (m_pPossibleValues[i] == value)
					{
						m_pCurPos = i;
						return;
					}
				}
				if (m_pUsedType == typeof(bool))
				{
					if (value <= m_pPossibleValues[0])
					{
						m_pCurPos = 0;
					}
					else
					{
						m_pCurPos = 1;
					}
				}
			}
		}

		public int currentPos {
			get {
				// The position is measured from the window start: with min position 1 and current
				// 2, this returns 1. CheckBox relies on this, reading 1 as checked.
				return m_pCurPos - m_pMinPos;
			}
			set {
				int pos = value + m_pMinPos;
				//in range, and value != current
				if(pos == m_pCurPos || pos < m_pMinPos || m_pMaxPos < pos)
				{
					return;
				}
				m_pCurPos = pos;
			}
		}
		
		public int Count {
			get {
				return m_pMaxPos - m_pMinPos + 1; //Смотря, как понимать Count
			}
		}

		public bool hasNext {
			get {
				return m_pCurPos < m_pMaxPos;
			}
		}

		public bool hasPrevious {
			get {
				return m_pCurPos > m_pMinPos;
			}
		}
		
		/// <summary>
		/// Holds a type's full value list along with its first and last values, and the outer
		/// window indexes into this list.
		/// </summary>
		private class PossibleValues
		{
			public readonly int[] m_valuesList;
			private int m_pMin;
			private int m_pMax;
			
			public bool	Contains(int value)
			{
				return m_valuesList.Contains (value);
			}
			
			public int min
			{
				get {
					return m_pMin;
				}
			}
			
			public int max
			{
				get {
					return m_pMax;
				}
			}
			
			public int Count //can be used as maximum value according to the rampage of indexes 
			{
				get {
					return m_valuesList.Length;
				}
			}
			
			public int this[int index]
			{
				get {
					return m_valuesList[index];
				}
				set {
					m_valuesList[index] = value;
				}
			}
			
			public PossibleValues(Type enumType)
			{
				if (enumType == typeof(bool))
				{
					//Convention(?) false, true
					m_valuesList = new []{0, 1};
					m_pMin = 0;
					m_pMax = 1;
				}
				else if (enumType.IsEnum)
				{
					// The cast to int[] requires an enum whose underlying type is int.
					m_valuesList = (int[])Enum.GetValues(enumType);
					if(m_valuesList.Length == 0)
					{
						throw new ArgumentException("Enum must have at least 1 possible value");
					}
					//order is guaranteed
					m_pMin = m_valuesList[0];
					m_pMax = m_valuesList[m_valuesList.Length - 1];
				}
				else
				{
					throw new ArgumentException("enumType value must be \"System.Boolean\" type or any \"System.Enum\" inherited type");
				}
			}
		}
	}
}
