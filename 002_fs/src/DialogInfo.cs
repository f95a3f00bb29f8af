/*
 * Holds a dialog as numbered blocks, each block holding numbered records, and converts both levels
 * to and from a ValueDictionary tree keyed by the ids as strings. Each container keeps its
 * children in two places at once: a dictionary for lookup by id and a list sorted by id for
 * ordered access. Every add, remove and load path updates both. New ids are the last sorted id
 * plus one, so they depend on the list staying in ascending order.
 */
using System.Collections.Generic;
using System;

namespace fs
{
	public class DialogInfo : IComparable <DialogInfo>, ISerializable
	{
		int m_pId;
		/// <summary>
		/// Mirrors m_pBlocksList; both must hold the same blocks, and AddBlock, RemoveBlock and
		/// Deserialize keep them in step.
		/// </summary>
		Dictionary <int, DialogBlock> m_pBlocks = new Dictionary <int, DialogBlock> ();
		List <DialogBlock> m_pBlocksList = new List<DialogBlock> ();
		/// <summary>
		/// -1 marks a dialog with no start block set; only Deserialize changes it.
		/// </summary>
		int m_pStartBlockId = -1;

		public DialogInfo (int _id)
		{
			m_pId = _id;
		}

		/// <summary>
		/// Loads content right away; if Deserialize fails, the dialog stays empty with start id -1
		/// because its return value is ignored.
		/// </summary>
		public DialogInfo (int _id, Value data)
		{
			m_pId = _id;

			Deserialize (data);
		}

		public Value Serialize ()
		{
			var serializedData = new ValueDictionary ();

			serializedData ["start_block_id"] = m_pStartBlockId;

			if (m_pBlocksList.Count > 0) {
				var serializedBlocks = new ValueDictionary ();

				for (int i = 0; i < count; i++) {
					var block = m_pBlocksList [i];

					// Blocks with no records are left out, so an empty block does not survive a
					// save and load.
					if (block.count > 0) {
						serializedBlocks.Add (block.id.ToString (), block.Serialize ());
					}
				}

				serializedData ["blocks"] = serializedBlocks.ToValue ();
			}

			return serializedData.ToValue ();
		}

		public bool Deserialize (Value data)
		{
			// Adds to any blocks already present rather than clearing them; the constructor calls
			// it on an empty instance.
			var serializedData = data.ToDictionary ();

			if (serializedData == null) {
				return false;
			}

			m_pStartBlockId = (int)serializedData ["start_block_id"];

			if (serializedData.ContainsKey ("blocks")) {
				var serializedBlocks = serializedData ["blocks"].ToDictionary ();

				if (serializedBlocks != null) {
					int id;

					// Keys that are not integers are skipped; two keys that parse to the same id,
					// such as "1" and "01", make Dictionary.Add throw.
					foreach (var key in serializedBlocks.Keys) {
						if (!Int32.TryParse (key, out id)) {
							continue;
						}

						var block = new DialogBlock (id, serializedBlocks [key]);

						m_pBlocks.Add (id, block);
						m_pBlocksList.Add (block);
					}

					// Dictionary key order is not guaranteed, so the list is sorted by id to
					// restore the ascending order AddBlock relies on.
					m_pBlocksList.Sort ();
				}
			}

			return true;
		}

		public int CompareTo (DialogInfo another)
		{
			// Orders by id; a null sorts before any dialog.
			if (another == null) {
				return 1;
			} else if (another.m_pId < m_pId) {
				return 1;
			} else if (another.m_pId == m_pId) {
				return 0;
			}

			return -1;
		}

		public DialogBlock AddBlock ()
		{
			int maxId;
			DialogBlock block;

			// Example: sorted ids 1, 2, 5 give 6, and an empty dialog gets 1. Removing the highest
			// id lets that id be handed out again.
			maxId = (m_pBlocksList.Count > 0) ? m_pBlocksList [m_pBlocksList.Count - 1].id + 1 : 1;

			block = new DialogBlock (maxId);

			m_pBlocksList.Add (block);
			m_pBlocks.Add (maxId, block);

			return block;
		}

		public bool RemoveBlock (int _id)
		{
			if (m_pBlocks.ContainsKey (_id)) {
				var block = m_pBlocks [_id];

				// Both collections change only when the list held the block, so they stay
				// consistent.
				if (m_pBlocksList.Remove (block)) {
					return m_pBlocks.Remove (_id);
				}

				return false;
			}

			return false;
		}

		public bool ContainsKey (int key)
		{
			return m_pBlocks.ContainsKey (key);
		}

		public DialogBlock GetBlockById (int blockId)
		{
			DialogBlock block;

			// Returns null when the id is absent.
			m_pBlocks.TryGetValue (blockId, out block);

			return block;
		}

		public int id
		{
			get { return m_pId; }
		}

		public int startBlockId
		{
			get { return m_pStartBlockId; }
		}

		/// <summary>
		/// Returns the live list; changing it directly bypasses the dictionary and breaks the
		/// pairing.
		/// </summary>
		public List <DialogBlock> sortedBlocks
		{
			get { return m_pBlocksList; }
		}

		public DialogBlock this[int index]
		{
			get { return m_pBlocksList[index]; }
		}

		public int count
		{
			get { return m_pBlocksList.Count; }
		}

		public Dictionary <int, DialogBlock>.KeyCollection keys
		{
			get { return m_pBlocks.Keys; }
		}
	}

	/// <summary>
	/// Follows the same two-collection pattern as DialogInfo one level down, and also stores the
	/// player_owner flag.
	/// </summary>
	public class DialogBlock : IComparable <DialogBlock>, ISerializable
	{
		int m_pId;
		bool m_pIsPlayerOwner;
		Dictionary <int, DialogRecord> m_pRecords = new Dictionary<int, DialogRecord> ();
		List<DialogRecord> m_pRecordsList = new List<DialogRecord> ();

		public DialogBlock (int _id)
		{
			m_pId = _id;
		}

		public DialogBlock (int _id, Value data)
		{
			m_pId = _id;

			Deserialize (data);
		}

		public Value Serialize ()
		{
			var serializedData = new ValueDictionary ();

			serializedData ["player_owner"] = m_pIsPlayerOwner;

			// Unlike DialogInfo, every record is written, with no filter on empty entries.
			if (m_pRecords.Count > 0) {
				var serializedRecords = new ValueDictionary ();

				for (int i = 0; i < m_pRecordsList.Count; i++) {
					var record = m_pRecordsList [i];
					
					serializedRecords.Add (record.id.ToString (), record.Serialize ());
				}

				serializedData ["records"] = serializedRecords.ToValue ();
			}

			return serializedData.ToValue ();
		}

		public bool Deserialize (Value data)
		{
			var serializedData = data.ToDictionary ();

			if (serializedData == null) {
				return false;
			}

			m_pIsPlayerOwner = (bool)serializedData ["player_owner"];

			if (serializedData.ContainsKey ("records")) {
				var serializedRecords = serializedData ["records"].ToDictionary ();

				if (serializedRecords != null) {
					int id;
				
					// Non-integer keys are skipped, and duplicate parsed ids throw in
					// Dictionary.Add, as in DialogInfo.
					foreach (var key in serializedRecords.Keys) {
						if (!Int32.TryParse (key, out id)) {
							continue;
						}

						var record = new DialogRecord (id, serializedRecords [key]);

						m_pRecords.Add (id, record);
						m_pRecordsList.Add (record);
					}

					// Sorting by id keeps AddRecord's last-plus-one rule valid after a load.
					m_pRecordsList.Sort ();
				}
			}

			return true;
		}

		public int CompareTo (DialogBlock another)
		{
			if (another == null) {
				return 1;
			} else if (another.m_pId < m_pId) {
				return 1;
			} else if (another.m_pId == m_pId) {
				return 0;
			}
			
			return -1;
		}

		public DialogRecord AddRecord ()
		{
			int maxId;
			DialogRecord record;

			// Example: records 1 and 3 give 4; an empty block starts at 1.
			maxId = (m_pRecordsList.Count > 0) ? m_pRecordsList [m_pRecordsList.Count - 1].id + 1 : 1;
			
			record = new DialogRecord (maxId);
			
			m_pRecordsList.Add (record);
			m_pRecords.Add (maxId, record);

			return record;
		}

		public bool RemoveRecord (int _id)
		{
			if (m_pRecords.ContainsKey (_id)) {
				var record = m_pRecords [_id];

				if (m_pRecordsList.Remove (record)) {
					return m_pRecords.Remove (_id);
				}
				
				return false;
			}
			
			return false;
		}

		public bool ContainsKey (int key)
		{
			return m_pRecords.ContainsKey (key);
		}

		public DialogRecord GetRecordById (int _id)
		{
			DialogRecord record = null;

			// Leaves record null when the id is absent.
			m_pRecords.TryGetValue (_id, out record);

			return record;
		}

		public int id
		{
			get { return m_pId; }
		}

		public bool isPlayerOwner
		{
			get { return m_pIsPlayerOwner; }
		}

		public List<DialogRecord> sortedRecords
		{
			get { return m_pRecordsList; }
		}

		public DialogRecord this[int index]
		{
			get { return m_pRecordsList[index]; }
		}

		public int count
		{
			get { return m_pRecordsList.Count; }
		}

		/// <summary>
		/// Live key view of the dictionary; it reflects later adds and removes.
		/// </summary>
		public Dictionary <int, DialogRecord>.KeyCollection keys
		{
			get { return m_pRecords.Keys; }
		}
	}
}
