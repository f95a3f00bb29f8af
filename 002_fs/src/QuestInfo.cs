using UnityEngine;
using System.Collections.Generic;

namespace fs {

	/// <summary>
	/// Tools class to use in commands for quest achievements/dialogs.
	/// Supports commands with args divided by spaces:
	/// add_item [id_value] [num_value] - gives item to player inventory by id and quantity
	/// remove_item [id_value] [num_value] - takes item from player inventory by id and quantity
	/// start_quest [id_value] - starts quest by id. Ignored if that quest is already existent and started (or finished)
	/// finish_objective [target] [success_value] - finishes current objective according to success value (true or false).
	/// 	: Target format is "id#bid#oid", where id is a Quest id, bid is a Objective Block id and oid is an Objective id.
	/// 	: Examples: "1#2#3", "14 #3# 25", "12#2#1"
	/// add_stat [id_value] [num_value] - changes player's stat. Value can be positive or negative. Argument names correspond to stats class names
	/// replace_dialog [id_value] [id_value] - replaces dialog (first id) with another (second id). Useful for eg when using several npc actors in one level or for temporal replicas
	/// have_item [id_value] [num_value] - not a real command, but can be used for checks. Checks if player has certain item with specified quantity or greater (if any additional items);
	/// 	: If player's inventory will not contain this item, check will not pass.
	/// set_player_enemy - adds Player to npc personal enemies list.
	/// </summary>
	public static class QuestTools {

		/// <summary>
		/// Runs every command in list order, then applies the collected item checks, gifts,
		/// removals and stat changes together. Returns false at the first failure; anything done
		/// before that, such as started quests or finished objectives, stays done. Null or empty
		/// input returns true.
		/// </summary>
		public static bool ExecuteCommands(List<string> commands) {
			if(commands != null && commands.Count > 0) {
				Dictionary<int, int> checkHaveItems = new Dictionary<int, int>();
				Dictionary<int, int> giveItems = new Dictionary<int, int>();
				Dictionary<int, int> takeItems = new Dictionary<int, int>();
				Dictionary<string, float> addStats = new Dictionary<string, float>();
				for (int i = 0; i < commands.Count; i++) {
					// Empty entries are logged and skipped rather than failing the whole list.
					if(string.IsNullOrEmpty(commands[i])) {
						Debug.LogWarning(string.Format("Command #{0} is empty", i));
						continue;
					}
					// Arguments are split on single spaces, so a double space yields an empty
					// argument and breaks parsing.
					string[] commArgs = commands[i].Split(' ');
					switch(commArgs[0]) {
						case "add_item": {
							// int.Parse throws on bad or missing arguments; only start_quest,
							// finish_objective and add_stat fail with false.
							int id = int.Parse(commArgs[1]);
							int num = int.Parse(commArgs[2]);
							// Dictionary.Add throws when the same item id appears twice in one
							// list.
							giveItems.Add(id, num);
						} break;
						case "remove_item": {
							int id = int.Parse(commArgs[1]);
							int num = int.Parse(commArgs[2]);
							takeItems.Add(id, num);
						} break;
						case "start_quest": {
							int id = 0;
							if(!int.TryParse(commArgs[1], out id)) {
								return false;
							}
							// start_quest, finish_objective, replace_dialog and the NPC commands
							// run right away, before any item or stat step below.
							if(!QuestManager.instance.StartQuest(id)) {
								return false;
							}
						} break;
						case "finish_objective": {
							bool success = false;
							if(!bool.TryParse(commArgs[2], out success)) {
								return false;
							}
							if(!FinishObjective(commArgs[1], success)) {
								return false;
							}
						} break;
						case "add_stat": {
							if(commArgs.Length != 3) {
								return false;
							}
							float num = float.Parse(commArgs[2]);
							addStats.Add(commArgs[1], num);
						} break;
						case "replace_dialog": {
							int from = int.Parse(commArgs[1]);
							int to = int.Parse(commArgs[2]);
							if(!RedirectDialog(from, to)) {
								return false;
							}
						} break;
						case "have_item": {
							int id = int.Parse(commArgs[1]);
							int num = int.Parse(commArgs[2]);
							checkHaveItems.Add(id, num);
						} break;
						case "set_player_enemy": {
							if(Player.instance == null || WindowDialog.instance == null || WindowDialog.instance.currentNPC == null) {
								return false;
							}
							WindowDialog.instance.currentNPC.npcData.AddPersonalEnemy(Player.instance.uid);
						} break;
						case "change_faction": {
							if(Player.instance == null || WindowDialog.instance == null || WindowDialog.instance.currentNPC == null) {
								return false;
							}
							int to = int.Parse(commArgs[1]);
							WindowDialog.instance.currentNPC.npcData.faction = (Faction)to;
						} break;
						case "end_game":
							LoadManager.instance.StartLoadOutroScene();
							break;
						default: {
							return false;
						}
					}
				}
				// The have_item check runs after every command in the list has executed, so a
				// failed check does not undo them.
				if(checkHaveItems.Count > 0) {
					if(!CheckHaveItems(Player.instance, checkHaveItems)) {
						return false;
					}
				}
				// Items are given before they are taken; if the take step fails, the given items
				// stay with the player.
				if(giveItems.Count > 0) {
					if(!GiveItems(Player.instance, giveItems)) {
						return false;
					}
				}
				if(takeItems.Count > 0) {
					if(!TakeItems(Player.instance, takeItems)) {
						return false;
					}
				}
				if(addStats.Count > 0) {
					if(!AddStats(Player.instance, addStats)) {
						return false;
					}
				}
			}
			return true;
		}

		///Can check if player has this list of items in his inventory.
		///Non-existent item or such items count not enough to fill all requirements will produce a 'false'
		public static bool CheckHaveItems(Player p, Dictionary<int, int> items) {
			if(p == null || p.inventory == null || items == null || items.Count == 0) {
				return false;
			}
			List<InventoryItem> matching = new List<InventoryItem>();
			foreach (KeyValuePair<int, int> pair in items) {
				// Ids and quantities must both be at least 1.
				if(pair.Key < 1 || pair.Value < 1) {
					Log.Error(string.Format("ItemInfo can't have id and/or quantity less than 1 (ID: {0}; Quantity: {1})", pair.Key, pair.Value));
					return false;
				}
				ItemInfo ii = InfoManager.GetItemInfo(pair.Key);
				if(ii == null) {
					Log.Error(string.Format("Can't find ItemInfo with id '{0}'", pair.Key));
					return false;
				}
				if(p.inventory.FindAll(ii, out matching, RottenType.Both) < pair.Value) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hands the list to the inventory in a single Add call; a null player, null inventory or
		/// empty list returns false.
		/// </summary>
		public static bool GiveItems(Player p, List<InventoryItem> items) {
			if(p == null || p.inventory == null || items == null || items.Count == 0) {
				return false;
			}
			return p.inventory.Add(items, false);
		}

		/// <summary>
		/// Turns id/quantity pairs into inventory items. Any bad id or quantity stops the call
		/// before anything is added.
		/// </summary>
		public static bool GiveItems(Player p, Dictionary<int, int> items) {
			if(p == null || p.inventory == null || items == null || items.Count == 0) {
				return false;
			}
			List<InventoryItem> giveItems = new List<InventoryItem>();
			foreach (KeyValuePair<int, int> pair in items) {
				if(pair.Key < 1 || pair.Value < 1) {
					Log.Error(string.Format("ItemInfo can't have id and/or quantity less than 1 (ID: {0}; Quantity: {1})", pair.Key, pair.Value));
					return false;
				}
				ItemInfo ii = InfoManager.GetItemInfo(pair.Key);
				if(ii == null) {
					Log.Error(string.Format("Can't find ItemInfo with id '{0}'", pair.Key));
					return false;
				}
				ItemData itemData = ItemTools.CreateItemData(ii);
				// Separately stored items get one inventory item each, so quantity 3 gives 3
				// items; others get one stack with quantity 3.
				if(ii.storedSeparately) {
					for (int i = 0; i < pair.Value; i++) {
						giveItems.Add(ItemTools.CreateInventoryItem(itemData));
					}
				} else {
					itemData.quantity = pair.Value;
					giveItems.Add(ItemTools.CreateInventoryItem(itemData));
				}
			}
			return GiveItems(p, giveItems);
		}

		/// <summary>
		/// Removes the whole list in a single call, counting both rotten and fresh items.
		/// </summary>
		public static bool TakeItems(Player fromPlayer, List<ItemResource> items) {
			if(fromPlayer == null || fromPlayer.inventory == null || items == null || items.Count == 0) {
				return false;
			}
			return fromPlayer.inventory.Remove(items, false, RottenType.Both);
		}

		public static bool TakeItems(Player fromPlayer, Dictionary<int, int> items) {
			if(fromPlayer == null || fromPlayer.inventory == null || items == null || items.Count == 0) {
				return false;
			}
			List<ItemResource> takeItems = new List<ItemResource>();
			foreach (KeyValuePair<int, int> pair in items) {
				if(pair.Key < 1 || pair.Value < 1) {
					Log.Error(string.Format("ItemInfo can't have id and/or quantity less than 1 (ID: {0}; Quantity: {1})", pair.Key, pair.Value));
					return false;
				}
				ItemInfo ii = InfoManager.GetItemInfo(pair.Key);
				if(ii == null) {
					Log.Error(string.Format("Can't find ItemInfo with id '{0}'", pair.Key));
					return false;
				}
				// Separately stored items are requested one unit at a time; a quantity of 1 goes
				// to the single-resource branch.
				if(ii.storedSeparately && pair.Value > 1) {
					for (int i = 0; i < pair.Value; i++) {
						takeItems.Add(new ItemResource(ii, 1));
					}
				} else {
					takeItems.Add(new ItemResource(ii, pair.Value));
				}
			}
			return TakeItems(fromPlayer, takeItems);
		}

		/// <summary>
		/// Collects every stat into one DamageData and applies it in a single ReceiveDamage call;
		/// health is added after it. An unknown stat name returns false before any change.
		/// </summary>
		public static bool AddStats(Player toPlayer, Dictionary<string, float> stats) {
			if(toPlayer == null || stats == null || stats.Count == 0) {
				return false;
			}
			DamageData dd = new DamageData();
			float health = 0f;
			foreach (KeyValuePair<string, float> pair in stats) {
				switch(pair.Key) {
					case "health":
						// Not through damage, which ReceiveDamage clamps to zero when negative; the
						// other stats go through it negated: add_stat hunger 0.2 raises hunger by 0.2.
						health = pair.Value;
						break;
					case "bleeding":
						dd.bleeding = -pair.Value;
						break;
					case "burns":
						dd.burns = -pair.Value;
						break;
					case "dehydration":
						dd.dehydration = -pair.Value;
						break;
					case "fatigue":
						dd.fatigue = -pair.Value;
						break;
					case "fractures":
						dd.fractures = -pair.Value;
						break;
					case "poisoning":
						dd.poisoning = -pair.Value;
						break;
					case "hunger":
						dd.hunger = -pair.Value;
						break;
					case "temperature":
						dd.temperature = -pair.Value;
						break;
					default:
						Log.Error(string.Format("There is no such stat as '{0}'", pair.Key));
						return false;
				}
			}
			toPlayer.playerData.ReceiveDamage(dd);
			toPlayer.playerData.health += health;
			return true;
		}

		public static bool RedirectDialog(int from, int to) {
			if(QuestManager.instance == null) {
				return false;
			}
			return QuestManager.instance.RedirectDialog(from, to);
		}

		public static bool FinishObjective(string target, bool success) {
			if(string.IsNullOrEmpty(target)) {
				return false;
			}
			// Expects exactly three '#'-separated integers. int.TryParse allows surrounding
			// spaces, so "14 #3# 25" parses, but the command itself is split on spaces first.
			string[] split = target.Split('#');
			if(split.Length != 3) {
				return false;
			}
			int questID, blockID, objectiveID;
			if(int.TryParse(split[0], out questID) && int.TryParse(split[1], out blockID) && int.TryParse(split[2], out objectiveID)) {
				return FinishObjective(questID, blockID, objectiveID, success);
			}
			return false;
		}

		public static bool FinishObjective(int qId, int bId, int oId, bool success) {
			// Unlike RedirectDialog, this does not check QuestManager.instance for null.
			return QuestManager.instance.FinishObjective(qId, bId, oId, success);
		}
	} //class QuestTools

	/// <summary>
	/// Information, required to create/proceed/complete quest
	/// </summary>
	public class QuestInfo : System.IComparable<QuestInfo>, ISerializable {
		private int m_pId;
		private int m_pStartBlockId;
		private string m_pName = string.Empty;
		private Dictionary<int, ObjectiveBlockInfo> m_pBlocks = new Dictionary<int, ObjectiveBlockInfo>();
		private List<ObjectiveBlockInfo> m_pBlocksList = new List<ObjectiveBlockInfo>();
		private List<string> m_pSuccessCommands = new List<string>();
		private List<string> m_pFailCommands = new List<string>();

		public QuestInfo(int _id) {
			m_pId = _id;
		}

		public QuestInfo(int _id, Value data) {
			m_pId = _id;
			Deserialize(data);
		}

		public Value Serialize() {
			ValueDictionary dict = new ValueDictionary();

			dict["name"] = m_pName;
			dict["start_block_id"] = m_pStartBlockId;
			if(m_pBlocksList.Count > 0) {
				ValueDictionary blocks = new ValueDictionary();
				// The loop bound is count, which is m_pBlocksList.Count. Blocks with no objectives
				// are not written, so they are lost after a reload.
				for (int i = 0; i < count; i++) {
					ObjectiveBlockInfo obi = m_pBlocksList[i];
					if(obi.count > 0) {
						// Blocks are keyed by their id as a string; Deserialize parses the key
						// back and skips keys that are not integers.
						blocks.Add(obi.id.ToString(), obi.Serialize());
					}
				}
				dict["blocks"] = blocks.ToValue();
			}
			if(m_pSuccessCommands.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pSuccessCommands.Count; i++) {
					if(!string.IsNullOrEmpty(m_pSuccessCommands[i])) {
						list.Add(new Value(m_pSuccessCommands[i]));
					}
				}
				dict["success_commands"] = list.ToValue();
			}
			if(m_pFailCommands.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pFailCommands.Count; i++) {
					if(!string.IsNullOrEmpty(m_pFailCommands[i])) {
						list.Add(new Value(m_pFailCommands[i]));
					}
				}
				dict["fail_commands"] = list.ToValue();
			}
			return dict.ToValue();
		}

		public bool Deserialize(Value data) {
			ValueDictionary dict = data.ToDictionary();
			if(dict == null) {
				return false;
			}
			// "name" and "start_block_id" are read without defaults.
			m_pName = dict["name"];
			m_pStartBlockId = dict["start_block_id"];
			m_pBlocks.Clear();
			m_pBlocksList.Clear();
			if(dict.ContainsKey("blocks")) {
				ValueDictionary blocks = dict["blocks"].ToDictionary();
				if(blocks != null) {
					foreach (string key in blocks.Keys) {
						int blockNum = -1;
						if(!int.TryParse(key, out blockNum)) {
							continue;
						}
						ObjectiveBlockInfo obi = new ObjectiveBlockInfo(blockNum, blocks[key]);
						// Both collections hold the same block objects; AddBlock and RemoveBlock
						// keep them in step.
						m_pBlocks.Add(blockNum, obi);
						m_pBlocksList.Add(obi);
					}
					// Sorted by id so AddBlock can take the last id + 1 and the indexer keeps id
					// order.
					m_pBlocksList.Sort();
				}
			}
			m_pSuccessCommands.Clear();
			if(dict.ContainsKey("success_commands")) {
				ValueList list = dict["success_commands"].ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pSuccessCommands.Add(list[i].ToString());
					}
				}
			}
			m_pFailCommands.Clear();
			if(dict.ContainsKey("fail_commands")) {
				ValueList list = dict["fail_commands"].ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pFailCommands.Add(list[i].ToString());
					}
				}
			}
			return true;
		}

		public int CompareTo(QuestInfo another) {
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

		public ObjectiveBlockInfo AddBlock() {
			// Ids start at 1 and follow the highest id: with blocks 1, 2 and 5, the new block gets
			// 6. Ids freed by removal are never reused.
			int newId = m_pBlocksList.Count > 0 ? m_pBlocksList[m_pBlocksList.Count - 1].id + 1 : 1;
			ObjectiveBlockInfo obi = new ObjectiveBlockInfo(newId);
			m_pBlocksList.Add(obi);
			m_pBlocks.Add(newId, obi);
			return obi;
		}

		/// <summary>
		/// Removes the block from both the list and the dictionary; returns false if the id is
		/// unknown.
		/// </summary>
		public bool RemoveBlock(int _id) {
			if(m_pBlocks.ContainsKey(_id)) {
				ObjectiveBlockInfo obi = m_pBlocks[_id];
				if(m_pBlocksList.Remove(obi)) {
					return m_pBlocks.Remove(_id);
				}
				return false;
			} else {
				return false;
			}
		}

		public bool ContainsKey(int key) {
			return m_pBlocks.ContainsKey(key);
		}

		/// <summary>
		/// Returns null for an unknown id instead of throwing.
		/// </summary>
		public ObjectiveBlockInfo GetBlockById(int blockId) {
			ObjectiveBlockInfo obi = null;
			m_pBlocks.TryGetValue(blockId, out obi);
			return obi;
		}

		//properties
		public int id { get { return m_pId; } }
		public string name { get { return m_pName; } }
		///Objective block ID to start with
		public int startBlockId { get { return m_pStartBlockId; } }
		///Sorted list of blocks. Used in editor window
		public List<ObjectiveBlockInfo> sortedBlocks { get { return m_pBlocksList; } }
		///Allows to access ObjectiveBlockInfo by index in a internal list (sorted list contrary to 'dict')
		public ObjectiveBlockInfo this[int index] {
			get {
				return m_pBlocksList[index];
			}
		}
		public int count { get { return m_pBlocksList.Count; } }
		public Dictionary<int, ObjectiveBlockInfo>.KeyCollection keys { get { return m_pBlocks.Keys; } }
		public List<string> successCommands { get { return m_pSuccessCommands; } }
		public List<string> failCommands { get { return m_pFailCommands; } }
	} //QuestInfo

	/// <summary>
	/// Task blocks for the quest.
	/// </summary>
	public class ObjectiveBlockInfo : System.IComparable<ObjectiveBlockInfo>, ISerializable {
		private int m_pId;
		private int m_pNextBlock;
		private int m_pSecondaryBlock;
		/// <summary>
		/// A new block counts as main until loaded data says otherwise.
		/// </summary>
		private bool m_pIsMain = true;
		private string m_pDescription = string.Empty;
		private string m_pSuccessText = string.Empty;
		private List<string> m_pSuccessCommands = new List<string>();
		private List<string> m_pFailCommands = new List<string>();
		private Dictionary<int, ObjectiveInfo> m_pObjectives = new Dictionary<int, ObjectiveInfo>();
		private List<ObjectiveInfo> m_pObjectivesList = new List<ObjectiveInfo>();

		public ObjectiveBlockInfo(int _id) {
			m_pId = _id;
		}

		public ObjectiveBlockInfo(int _id, Value data) {
			m_pId = _id;
			Deserialize(data);
		}

		public Value Serialize() {
			ValueDictionary dict = new ValueDictionary();
			dict["is_main"] = m_pIsMain;
			dict["description"] = m_pDescription;
			dict["success_text"] = m_pSuccessText;
			dict["next_block"] = m_pNextBlock;
			dict["secondary_block"] = m_pSecondaryBlock;
			ValueDictionary objs = new ValueDictionary();
			for (int i = 0; i < m_pObjectivesList.Count; i++) {
				ObjectiveInfo oi = m_pObjectivesList[i];
				if(oi == null) {
					continue;
				}
				// Objectives are keyed by their id as a string, so ids stay the same on reload;
				// with ids 1, 2, 4 they come back as 1, 2, 4.
				objs.Add(oi.id.ToString(), oi.Serialize());
			}
			// "objectives" is always written, even when empty, because Deserialize casts it
			// without checking that it exists.
			dict["objectives"] = objs;
			if(m_pSuccessCommands.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pSuccessCommands.Count; i++) {
					if(!string.IsNullOrEmpty(m_pSuccessCommands[i])) {
						list.Add(new Value(m_pSuccessCommands[i]));
					}
				}
				dict["success_commands"] = list.ToValue();
			}
			if(m_pFailCommands.Count > 0) {
				ValueList list = new ValueList();
				for (int i = 0; i < m_pFailCommands.Count; i++) {
					if(!string.IsNullOrEmpty(m_pFailCommands[i])) {
						list.Add(new Value(m_pFailCommands[i]));
					}
				}
				dict["fail_commands"] = list.ToValue();
			}
			return dict.ToValue();
		}

		public bool Deserialize(Value data) {
			ValueDictionary dict = data.ToDictionary();
			if(dict == null) {
				return false;
			}
			m_pIsMain = dict.GetValue<bool>("is_main", true);
			m_pDescription = dict.GetValue<string>("description", string.Empty);
			m_pSuccessText = dict.GetValue<string>("success_text", string.Empty);
			// A missing next or secondary block loads as 0, meaning no further block.
			m_pNextBlock = dict.GetValue<int>("next_block", 0);
			m_pSecondaryBlock = dict.GetValue<int>("secondary_block", 0);
			m_pObjectives.Clear();
			m_pObjectivesList.Clear();
			// The cast has no null check; data without an "objectives" dictionary fails here.
			var objs = (ValueDictionary)(dict["objectives"]);
			foreach (KeyValuePair<string, Value> pair in objs) {
				int objNum = -1;
				if(!int.TryParse(pair.Key, out objNum)) {
					continue;
				}
				ObjectiveInfo obi = new ObjectiveInfo(objNum, pair.Value);
				m_pObjectives.Add(objNum, obi);
				m_pObjectivesList.Add(obi);
			}
			//sort once, after completion of list - to not run sort several times
			m_pObjectivesList.Sort();
			m_pSuccessCommands.Clear();
			if(dict.ContainsKey("success_commands")) {
				ValueList list = dict["success_commands"].ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pSuccessCommands.Add(list[i].ToString());
					}
				}
			}
			m_pFailCommands.Clear();
			if(dict.ContainsKey("fail_commands")) {
				ValueList list = dict["fail_commands"].ToList();
				if(list != null) {
					for (int i = 0; i < list.Count; i++) {
						m_pFailCommands.Add(list[i].ToString());
					}
				}
			}
			return true;
		}

		public int CompareTo(ObjectiveBlockInfo another) {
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

		public ObjectiveInfo AddObjective(ObjectiveType t) {
			// New ids follow the last objective in the sorted list, starting at 1 for an empty
			// block.
			int newId = m_pObjectivesList.Count > 0 ? m_pObjectivesList[m_pObjectivesList.Count - 1].id + 1 : 1;
			ObjectiveInfo obi = new ObjectiveInfo(newId, t);
			m_pObjectivesList.Add(obi);
			m_pObjectives.Add(newId, obi);
			return obi;
		}

		/// <summary>
		/// Removes the objective from both the list and the dictionary; returns false if the id is
		/// unknown.
		/// </summary>
		public bool RemoveObjective(int _id) {
			if(m_pObjectives.ContainsKey(_id)) {
				ObjectiveInfo oi = m_pObjectives[_id];
				if(m_pObjectivesList.Remove(oi)) {
					return m_pObjectives.Remove(_id);
				}
				return false;
			} else {
				return false;
			}
		}

		public bool ContainsKey(int key) {
			return m_pObjectives.ContainsKey(key);
		}

		/// <summary>
		/// Returns null for an unknown id.
		/// </summary>
		public ObjectiveInfo GetObjectiveById(int _id) {
			ObjectiveInfo oi = null;
			m_pObjectives.TryGetValue(_id, out oi);
			return oi;
		}

		//properties
		public int id { get { return m_pId; } }
		///Main blocks are neccessary for quest to be complete. Subquests aren't
		public bool isMain { get { return m_pIsMain; } }
		public string description { get { return m_pDescription; } }
		public string successText { get { return m_pSuccessText; } }
		///Zero value is 'default' - means, that there is no more neccessary objectives in this quest
		public int nextBlock { get { return m_pNextBlock; } }
		///Secondary block for current one
		public int secondaryBlockId { get { return m_pSecondaryBlock; } }
		///Allows to access ObjectiveInfo by index in a internal list (sorted list contrary to 'dict')
		public ObjectiveInfo this[int index] {
			get {
				return m_pObjectivesList[index];
			}
		}
		public int count { get { return m_pObjectivesList.Count; } }
		public List<string> successCommands { get { return m_pSuccessCommands; } }
		public List<string> failCommands { get { return m_pFailCommands; } }
	} //ObjectiveBlockInfo
}
