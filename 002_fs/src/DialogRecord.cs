/*
 * Holds one line an NPC can say in a dialog: its text, a sex value, the block to go to next, an
 * alternative fail text and fail next block, and three string lists for checks, commands and fail
 * commands. Serialize writes these into a ValueDictionary and leaves out the optional fail fields
 * and empty lists, and Deserialize reads them back with defaults. The id is never serialized: the
 * constructors take it separately, and CompareTo orders records by it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs {

	/// <summary>
	/// NPC's lines in the dialog
	/// </summary>
	public class DialogRecord : System.IComparable<DialogRecord>, ISerializable {
		private int m_pId;
		private Sex m_pSex;
		private string m_pText = string.Empty;
		private string m_pFailText = string.Empty;
		/// <summary>
		/// A value of -1 means no fail block is set, and Serialize writes fail_next_block only when
		/// the value is above -1.
		/// </summary>
		private int m_pNextBlock = -1;
		private int m_pFailNextBlock = -1;
		private List<string> m_pChecksList = new List<string>();
		private List<string> m_pCommandList = new List<string>();
		private List<string> m_pFailCommandList = new List<string>();

		public DialogRecord(int _id) {
			m_pId = _id;
		}

		/// <summary>
		/// The id is passed in here because the serialized data does not contain it.
		/// </summary>
		public DialogRecord(int _id, Value data) {
			m_pId = _id;
			Deserialize(data);
		}

		public Value Serialize() {
			ValueDictionary dict = new ValueDictionary();
			dict["sex"] = (int)m_pSex;
			dict["text"] = m_pText;
			dict["next_block"] = m_pNextBlock;
			// The fail text is stored only when it is non-empty, and Deserialize restores a
			// missing key as string.Empty.
			if(!m_pFailText.IsEmpty()) {
				dict["fail_text"] = m_pFailText;
			}
			if (m_pFailNextBlock > -1) {
				dict["fail_next_block"] = m_pFailNextBlock;
			}
			if(m_pChecksList.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pChecksList.Count; i++) {
					// Null or empty entries are dropped, so a list holding only empty strings is
					// still written, but as an empty list.
					if(!string.IsNullOrEmpty(m_pChecksList[i])) {
						list.Add(new Value(m_pChecksList[i]));
					}
				}
				dict["checks_list"] = list.ToValue();
			}
			if(m_pCommandList.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pCommandList.Count; i++) {
					if(!string.IsNullOrEmpty(m_pCommandList[i])) {
						list.Add(new Value(m_pCommandList[i]));
					}
				}
				dict["command_list"] = list.ToValue();
			}
			if(m_pFailCommandList.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pFailCommandList.Count; i++) {
					if(!string.IsNullOrEmpty(m_pFailCommandList[i])) {
						list.Add(new Value(m_pFailCommandList[i]));
					}
				}
				dict["fail_command_list"] = list.ToValue();
			}
			return dict.ToValue();
		}

		public bool Deserialize(Value data) {
			ValueDictionary dict = data.ToDictionary();
			if(dict == null) {
				return false;
			}
			// A missing sex key falls back to 0 cast to Sex.
			m_pSex = (Sex)(dict.GetValue<int>("sex", 0));
			m_pText = dict["text"];
			m_pNextBlock = dict["next_block"];
			m_pFailText = dict.GetValue<string>("fail_text", string.Empty);
			m_pFailNextBlock = dict.GetValue<int>("fail_next_block", -1);
			// Each list is cleared before it is read, so calling Deserialize again replaces the
			// old entries instead of appending to them.
			m_pChecksList.Clear();
			Value v = default(Value);
			ValueList list = null;
			if(dict.TryGetValue("checks_list", out v)) {
				list = v.ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pChecksList.Add(list[i].ToString());
					}
				}
			}
			m_pCommandList.Clear();
			if(dict.TryGetValue("command_list", out v)) {
				list = v.ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pCommandList.Add(list[i].ToString());
					}
				}
			}
			m_pFailCommandList.Clear();
			if(dict.TryGetValue("fail_command_list", out v)) {
				list = v.ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pFailCommandList.Add(list[i].ToString());
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Sorts by id in ascending order, and a null record sorts before this one; for example, id
		/// 3 compared with id 7 returns -1.
		/// </summary>
		public int CompareTo(DialogRecord another) {
			if(another == null) {
				return 1;
			}
			if(another.m_pId < m_pId) {
				return 1;
			} else if (another.m_pId == m_pId) {
				return 0;
			} else {
				return -1;
			}
		}

		//properties
		public int id { get { return m_pId; } }
		public Sex sex { get { return m_pSex; } }
		public string text { get { return m_pText; } set { m_pText = value; } }
		public string failText { get { return m_pFailText; } set { m_pFailText = value; } }
		public int nextBlock { get { return m_pNextBlock; } set { m_pNextBlock = value; } }
		public int failNextBlock { get { return m_pFailNextBlock; } set { m_pFailNextBlock = value; } }
		/// <summary>
		/// These list properties return the live lists, so callers edit the record's checks and
		/// commands in place.
		/// </summary>
		public List<string> checksList { get { return m_pChecksList; } }
		public List<string> commandList { get { return m_pCommandList; } }
		public List<string> failCommandList { get { return m_pFailCommandList; } }
	} //DialogRecord
}
