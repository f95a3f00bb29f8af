/*
 * Steps through integers either from a fixed sorted array or from a contiguous range starting at
 * min. A single position, m_pCurPos, is either an index into that array or an offset from min.
 * current, the indexer and Count all choose their mode by whether the array is empty.
 */
using System;
using fs;

namespace alrato
{
	public class IntBothSideEnumerator : IBothSideEnumerator
	{
		private int m_pMin;
		private int m_pMax;
		int m_pCurPos;
		
		private int[] m_pPossibleValues = new int[0];

		/// <summary>
		/// In range mode the index is simply added to min, with no bounds check. In array mode it
		/// indexes the sorted array.
		/// </summary>
		public int this[int index]
		{
			get {
				if (m_pPossibleValues.Length == 0)
				{
					return m_pMin + index;
				}
				return m_pPossibleValues[index];
			}
		}

		/// <summary>
		/// Values from array <paramref name="possibleValues"/> only.
		/// </summary>
		public IntBothSideEnumerator(int[] possibleValues)
		{
			if (possibleValues.Length == 0) {
				throw new ArgumentException("Array must contain at least one value");
			}
			// The caller's array is sorted in place and then kept by reference. The caller
			// therefore sees it reordered, and any later edits to it reach this enumerator.
			Array.Sort(possibleValues);
			m_pPossibleValues = possibleValues;
			m_pMin = possibleValues[0];
			m_pMax = possibleValues[possibleValues.Length - 1];
		}
		
		/// <summary>
		/// The position starts at 0, so current begins at min.
		/// </summary>
		public IntBothSideEnumerator(int min, int max)
		{
			m_pMin = min;
			m_pMax = max;
		}

		public bool MoveNext() {
			if (m_pCurPos < (Count-1))
			{
				m_pCurPos++;
				return true;
			}
			return false;
		}

		public bool MovePrevious() {
			if (m_pCurPos > 0)
			{
				m_pCurPos--;
				return true;
			}
			return false;
		}

		public string GetName(int value) {
			return value.ToString();
		}
		
		public int min {
			get { return m_pMin;}
			// Assignments are ignored; the bounds are fixed at construction.
			set {}
		}
		
		public int max {
			get { return m_pMax;}
			set {}
		}
		
		
		public int current{
			get{
				if (m_pPossibleValues.Length == 0)
				{
					return m_pMin + m_pCurPos;
				}
				return m_pPossibleValues[m_pCurPos];
			}
			set{
				// Values outside [min, max] are ignored. In array mode, a value inside the bounds
				// but absent from the array also leaves the position unchanged: with {1, 4, 9},
				// setting 5 keeps the current position.
				if (value < m_pMin || m_pMax < value) return;
				if (m_pPossibleValues.Length == 0)
				{
					m_pCurPos = value - m_pMin;
				}
				else 
				{				
					for (int i = 0; i < m_pPossibleValues.Length; i++)
					{
						if (m_pPossibleValues[i] == value)
						{
							m_pCurPos = i;
							break;
						}
					}	
				}
			}
		}
		
		public int currentPos{
			get{
				return m_pCurPos;
			}
			set{
				if (m_pCurPos == value) return;
				if (m_pPossibleValues.Length == 0)
				{
					// In range mode this checks the position against 0 and Count.
					if (value < 0 || Count <= value) return;
				}
				else
				{
					if (value < 0 || m_pPossibleValues.Length <= value) return;
				}
				
				m_pCurPos = value;
			}
		}
		
		public int Count{
			get{
				if (m_pPossibleValues.Length == 0)
				{
					return m_pMax - m_pMin;
				}
				return m_pPossibleValues.Length;
			}
		}
		
		public bool hasNext {
			get { 
				// Uses the same Count as MoveNext, so hasNext is true exactly when MoveNext would
				// advance.
				return m_pCurPos < Count-1;
			}
		}
		
		public bool hasPrevious {
			get { 
				return m_pCurPos > 0;
			}
		}
	}
}
