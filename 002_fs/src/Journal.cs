/*
 * Defines two serializable journal entry types. JournalRecord pairs an id with the game time it
 * was recorded and an optional options dictionary, and it sorts by that time. Note holds a name, a
 * rich-text body and a developer comment, and it sorts by id; like DialogRecord, it gets its id
 * from the constructor and not from the data.
 */
using UnityEngine;

namespace fs {

	public class JournalRecord : System.IComparable<JournalRecord>, ISerializable {
		private int m_pId;
		private float m_pRecTime;
		private ValueDictionary m_pOptions;

		public JournalRecord(int _id, ValueDictionary _options = null) {
			m_pId = _id;
			// This constructor stamps the record with the current game time taken from
			// WeatherManager.
			m_pRecTime = WeatherManager.gameTime;
			m_pOptions = _options;
		}

		public JournalRecord(int _id, float _recTime, ValueDictionary _options = null) {
			m_pId = _id;
			m_pRecTime = _recTime;
			m_pOptions = _options;
		}

		public Value Serialize() {
			ValueDictionary dict = new ValueDictionary();

			dict["id"] = m_pId;
			dict["recording_time"] = m_pRecTime;
			// Options are written only when present, and Deserialize restores a missing key as
			// null.
			if(m_pOptions != null) {
				dict["options"] = m_pOptions.ToValue();
			}
			return dict.ToValue();
		}

		public bool Deserialize(Value data) {
			ValueDictionary dict = data.ToDictionary();
			if(dict == null) {
				return false;
			}
			// Unlike Note, JournalRecord stores its own id in the data.
			m_pId = dict.GetValue<int>("id", 0);
			m_pRecTime = dict.GetValue<float>("recording_time", 0f);
			m_pOptions = dict.GetValue<ValueDictionary>("options", null);
			return true;
		}

		public int CompareTo(JournalRecord other) {
			if(other == null) {
				return 1;
			}
			if(m_pRecTime > other.m_pRecTime) {
				return 1;
			} else if (m_pRecTime < other.m_pRecTime) {
				return -1;
			} else {
				return 0;
			}
		}

		//properties
		public int id { get { return m_pId; } }
		/// <summary>
		/// Negative times are ignored, and the previous value is kept.
		/// </summary>
		public float recordingTime { get { return m_pRecTime; } set { if(value >= 0f) m_pRecTime = value; } }
		public string recordingTimeString {
			get {
				GameDateTime gameTime = Tools.ConvertGameTime(m_pRecTime);
				// The day number counts 360 days per year and 30 per month, plus one. For example,
				// year 0, month 1, day 4, 7:05 gives 0+30+4+1 and the text "day 35 07:05".
				return string.Format("day {0} {1}:{2}", gameTime.year * 360 + gameTime.month * 30 + gameTime.day + 1, UITools.AddZeroes(gameTime.hour, 2), UITools.AddZeroes(gameTime.minute, 2));
			}
		}
		public ValueDictionary options { get { return m_pOptions; } set { m_pOptions = value; } }
	}//JournalRecord

	/// <summary>
	/// Note for journal. Its content will be automatically rendered as rich text when it is shown.
	/// So, to use styles just add appropriate tags. See Unity documentation for list of supported tags.
	/// </summary>
	public class Note : System.IComparable<Note>, ISerializable {
		private int m_pId;
		private string m_pName = string.Empty;
		private string m_pText = string.Empty;
		private string m_pDevComment = string.Empty;

		public Note(int _id) {
			m_pId = _id;
		}

		public Note(int _id, Value v) {
			m_pId = _id;
			Deserialize(v);
		}

		public Value Serialize() {
			ValueDictionary dict = new ValueDictionary();
			dict["name"] = new Value(m_pName);
			dict["text"] = new Value(m_pText);
			// The dev comment is written only when it is non-empty.
			if(!string.IsNullOrEmpty(m_pDevComment)) {
				dict["dev_comment"] = new Value(m_pDevComment);
			}
			return dict.ToValue();
		}

		public bool Deserialize(Value data) {
			ValueDictionary dict = data.ToDictionary();
			if(dict == null) {
				return false;
			}
			m_pName = dict.GetValue<string>("name", string.Empty);
			m_pText = dict.GetValue<string>("text", string.Empty);
			m_pDevComment = dict.GetValue<string>("dev_comment", string.Empty);
			return true;
		}

		public int CompareTo(Note another) {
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
		/// <summary>
		/// The setters turn null into an empty string, so these fields do not become null through
		/// them.
		/// </summary>
		public string name { get { return m_pName; } set {m_pName = value == null ? string.Empty : value; } }
		public string text { get { return m_pText; } set {m_pText = value == null ? string.Empty : value; } }
		public string devComment { get { return m_pDevComment; } set {m_pDevComment = value == null ? string.Empty : value; } }
	} //class Note
}
