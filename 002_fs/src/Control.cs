/*
 * Keeps the player's input bindings and turns raw Unity keyboard, mouse and gamepad readings into
 * per-frame button and axis states, which game code asks for through static properties. A new
 * instance copies each template in s_items into a dictionary keyed by name, so rebinding changes
 * only the copies. Each frame Update reads every item from either its gamepad binding or its two
 * keyboard slots, and keeps the previous pressed flag so Down and Up can compare two frames.
 * StartBinding makes Update scan for the next key instead of reading items, and Apply then pushes
 * the settings to InputManager. Deserialize, ResetInputs and ResetToDefaults each restore the
 * default bindings before anything else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Selector index of UIControls: 0 is mouse and keyboard, any other value a gamepad.
	/// </summary>
	public enum ControlType
	{
		MouseKeyboard = 0,
		/// <summary>
		/// Because isJoystick only tests for a value other than MouseKeyboard, None also counts as
		/// a gamepad type, so Update reads the joy bindings in that mode.
		/// </summary>
		None = 1,
		JoystickXBoxOne = 2,
	}

	/// <summary>
	/// The player's controls: every action is an input item with two keyboard/mouse bindings
	/// (rebindable) and one gamepad binding. A binding is a KeyCode name ("W", "Mouse0",
	/// "JoystickButton0") or an input axis name ("Mouse X", "Joy Y"). Axes are read as an item
	/// "name_primary" minus "name_secondary". Button states are taken once per frame by
	/// InputManager (Update), so a press is seen as Down on exactly one frame.
	/// Saved in the "control" section of the settings.
	/// </summary>
	public sealed class Control : Singleton<Control>, ISerializable
	{
		/// <summary>
		/// One action's bindings and its live state. Update writes pressed, wasPressed and value;
		/// reset is set by ResetButton and cleared by Update.
		/// </summary>
		public class InputItem
		{
			public string name;
			/// <summary>
			/// Two keyboard/mouse slots: index 0 is the primary and 1 the secondary. An empty
			/// string leaves a slot unbound, and it reads as 0.
			/// </summary>
			public string[] keys;
			/// <summary>
			/// SetDefaultBindings copies these back. The constructor builds keys as a separate
			/// array, so editing keys leaves defaults unchanged.
			/// </summary>
			public string[] defaults;
			/// <summary>
			/// The single gamepad binding. Serialize and Deserialize leave it out, and StartBinding
			/// writes only keys.
			/// </summary>
			public string joy;
			/// <summary>
			/// StartBinding, Serialize and Deserialize skip read-only items, so their keyboard
			/// bindings stay at the defaults.
			/// </summary>
			public bool readOnly;
			/// <summary>
			/// pressed means |value| above 0.5. wasPressed holds the previous frame's pressed.
			/// reset hides the press from Held and Down until the button is let go.
			/// </summary>
			public bool pressed, wasPressed, reset;
			/// <summary>
			/// The raw reading: 0 or 1 for a key, or the axis value, which can be negative.
			/// </summary>
			public float value;

			public InputItem(string name, string key1, string key2, string joy, bool readOnly)
			{
				this.name = name;
				this.defaults = new string[] { key1, key2 };
				this.keys = new string[] { key1, key2 };
				this.joy = joy;
				this.readOnly = readOnly;
			}
		}

		#region members
		/// <summary>
		/// Templates only. The constructor copies each entry, and nothing here writes into them.
		/// Names ending in _primary and _secondary pair up for Axis. For example, move_forward is
		/// S/DownArrow minus W/UpArrow, so W alone gives 0 - 1 = -1, while on a pad the secondary
		/// joy is empty and Joy Y passes through.
		/// </summary>
		private static readonly InputItem[] s_items = new InputItem[]
		{
			new InputItem("move_forward_primary", "S", "DownArrow", "Joy Y", false),
			new InputItem("move_forward_secondary", "W", "UpArrow", "", false),
			new InputItem("move_right_primary", "D", "RightArrow", "Joy X", false),
			new InputItem("move_right_secondary", "A", "LeftArrow", "", false),
			new InputItem("aim_forward_primary", "Mouse Y", "", "Joy 5th", true),
			new InputItem("aim_right_primary", "Mouse X", "", "Joy 4th", true),
			new InputItem("camera", "Mouse2", "", "JoystickButton9", false),
			new InputItem("camera_up", "PageUp", "", "", false),
			new InputItem("camera_down", "PageDown", "", "", false),
			new InputItem("camera_toggle", "V", "", "", false),
			new InputItem("camera_rotation_primary", "Mouse X", "", "Joy 4th", true),
			new InputItem("camera_movement", "Mouse1", "", "", false),
			new InputItem("crouch", "C", "", "JoystickButton8", false),
			new InputItem("jump", "Space", "", "JoystickButton0", false),
			new InputItem("run", "LeftShift", "", "JoystickButton1", false),
			new InputItem("run_toggle", "CapsLock", "", "", false),
			new InputItem("fire1", "Mouse0", "", "Joy 10th", false),
			new InputItem("fire1_cancel", "", "", "Joy 9th", true),
			new InputItem("unarmed", "BackQuote", "", "", false),
			new InputItem("weapon1", "Alpha1", "", "", false),
			new InputItem("weapon2", "Alpha2", "", "", false),
			new InputItem("next_weapon", "", "", "Joy 6th", true),
			new InputItem("prev_weapon", "", "", "Joy 6th-", true),
			new InputItem("item1", "Alpha3", "", "Joy 7th-", false),
			new InputItem("item2", "Alpha4", "", "", false),
			new InputItem("switch_item", "", "", "Joy 7th-", true),
			new InputItem("action", "E", "", "JoystickButton4", false),
			new InputItem("use_item", "Q", "", "Joy 9th", false),
			new InputItem("use_item_confirm", "Mouse0", "", "Joy 10th", false),
			new InputItem("use_item_cancel", "Mouse1", "", "JoystickButton1", true),
			new InputItem("hearing", "H", "", "JoystickButton3", false),
			new InputItem("cancel_under_construction", "X", "", "JoystickButton1", false),
			new InputItem("rotation", "T", "", "JoystickButton5", false),
			new InputItem("reload", "R", "", "JoystickButton2", false),
			new InputItem("flashlight", "F", "", "Joy 7th", false),
			new InputItem("vehicle_engine_toggle", "G", "", "JoystickButton2", false),
			new InputItem("vehicle_forward_primary", "S", "DownArrow", "Joy Y", true),
			new InputItem("vehicle_forward_secondary", "W", "UpArrow", "", true),
			new InputItem("vehicle_right_primary", "D", "RightArrow", "Joy X", true),
			new InputItem("vehicle_right_secondary", "A", "LeftArrow", "", true),
			new InputItem("ui_luch", "Tab", "", "JoystickButton6", false),
			new InputItem("ui_open_menu", "Escape", "", "JoystickButton7", false),
			new InputItem("ui_luch_inventory", "I", "", "", false),
			new InputItem("ui_luch_skills", "K", "", "", false),
			new InputItem("ui_luch_map", "M", "", "", false),
			new InputItem("ui_luch_manual", "F1", "", "", false),
			new InputItem("ui_luch_info", "P", "", "", false),
			new InputItem("ui_luch_crafting", "B", "", "", false),
			new InputItem("ui_luch_journal", "J", "", "", false),
			new InputItem("ui_luch_building", "N", "", "", false),
			new InputItem("ui_confirm", "Return", "", "JoystickButton0", true),
			new InputItem("ui_cancel", "Escape", "", "JoystickButton1", true),
			new InputItem("ui_up", "UpArrow", "", "Joy 7th", true),
			new InputItem("ui_down", "DownArrow", "", "Joy 7th-", true),
			new InputItem("ui_left", "LeftArrow", "", "Joy 6th-", true),
			new InputItem("ui_right", "RightArrow", "", "Joy 6th", true),
			new InputItem("ui_page_left", "", "", "JoystickButton4", true),
			new InputItem("ui_page_right", "", "", "JoystickButton5", true),
			new InputItem("ui_cursor_x_primary", "", "", "Joy X", true),
			new InputItem("ui_cursor_y_primary", "", "", "Joy Y", true),
			new InputItem("ui_scroll_x_primary", "", "", "Joy 4th", true),
			new InputItem("ui_scroll_y_primary", "Mouse ScrollWheel", "", "Joy 5th", true),
			new InputItem("x_y", "", "", "JoystickButton3", true),
		};

		/// <summary>
		/// The live items, keyed by name. Held, Down, Up and the primary lookup in Axis dereference
		/// the item without checking, so they need a name that is present here.
		/// </summary>
		private Dictionary<string, InputItem> m_pItems = new Dictionary<string, InputItem>();
		/// <summary>
		/// Decides which binding Update reads. Activate and Deserialize set it, and ResetInputs
		/// keeps it.
		/// </summary>
		private ControlType m_pType = ControlType.MouseKeyboard;
		/// <summary>
		/// Multipliers for the gamepad virtual cursor and scroll axes used by uiCursorX/Y and
		/// uiScrollX/Y.
		/// </summary>
		private float m_pVCursorSpeed = UIConsts.DEFAULT_CURSOR_SPEED;
		private float m_pVCursorScrollSpeed = UIConsts.DEFAULT_SCROLL_SPEED;
		private bool m_pShowGamepadHint = true;
		/// <summary>
		/// The last value passed to Deserialize, possibly invalid. ResetInputs replays it.
		/// </summary>
		private Value m_pLoaded = Value.invalid;

		/// <summary>
		/// Not null while a rebind waits for a key. Update then scans keys instead of reading the
		/// items.
		/// </summary>
		private InputItem m_pBindingItem;
		/// <summary>
		/// 0 for the primary slot, 1 for the secondary.
		/// </summary>
		private int m_pBindingSlot;
		#endregion

		public Control()
		{
			// The dictionary indexer would let a later entry with the same name replace an earlier
			// one.
			foreach (InputItem it in s_items)
				m_pItems[it.name] = new InputItem(it.name, it.defaults[0], it.defaults[1], it.joy, it.readOnly);
		}

		#region methods
		/// <summary>
		/// The active type, the virtual cursor settings and the keyboard/mouse bindings of every
		/// rebindable item.
		/// </summary>
		public Value Serialize()
		{
			ValueDictionary res = new ValueDictionary();
			// Stored as the enum's integer, and Deserialize casts it straight back.
			res["active"] = (int)m_pType;
			res["v_cursor_speed"] = m_pVCursorSpeed;
			res["v_cursor_scroll_speed"] = m_pVCursorScrollSpeed;
			res["show_gamepad_hint"] = m_pShowGamepadHint;

			ValueDictionary bindings = new ValueDictionary();
			foreach (InputItem item in m_pItems.Values)
			{
				// Read-only items are left out, and Deserialize would ignore them anyway.
				if (item.readOnly)
					continue;

				// Always two entries, with an empty string for an unbound slot, so list positions
				// map back to slots on load.
				ValueList keys = new ValueList();
				keys.Add(item.keys[0]);
				keys.Add(item.keys[1]);
				bindings[item.name] = keys;
			}
			res["bindings"] = bindings;

			return res;
		}

		/// <summary>
		/// Missing values keep their defaults; an invalid value gives the defaults. The loaded value
		/// is kept for ResetInputs.
		/// </summary>
		public bool Deserialize(Value value)
		{
			// Stored before the validity check, so after an invalid load ResetInputs also ends up
			// with just the defaults.
			m_pLoaded = value;
			// Defaults come first, so an item missing from the saved bindings ends up with its
			// default rather than an earlier binding.
			SetDefaultBindings();

			// An invalid value still leaves the defaults applied above, but the type and the
			// cursor settings keep their current values.
			if (!value.isValid)
				return false;

			// Any saved integer casts, and isJoystick treats every value other than 0 as a
			// gamepad.
			m_pType = (ControlType)value.GetValue<int>("active", (int)ControlType.MouseKeyboard);
			m_pVCursorSpeed = value.GetValue<float>("v_cursor_speed", UIConsts.DEFAULT_CURSOR_SPEED);
			m_pVCursorScrollSpeed = value.GetValue<float>("v_cursor_scroll_speed", UIConsts.DEFAULT_SCROLL_SPEED);
			m_pShowGamepadHint = value.GetValue<bool>("show_gamepad_hint", true);

			Value bindings;
			if (value.ToDictionary().TryGetValue("bindings", out bindings))
			{
				foreach (KeyValuePair<string, Value> pair in bindings.ToDictionary())
				{
					InputItem item = GetInputItemByName(pair.Key);
					// Names not in m_pItems are skipped, and so are read-only items.
					if (item == null || item.readOnly)
						continue;

					ValueList keys = pair.Value.ToList();
					// At most two entries are read. A one-entry list sets only the primary, and
					// the secondary keeps its default.
					for (int i = 0; i < 2 && i < keys.Count; i++)
						item.keys[i] = keys[i].ToString();
				}
			}

			return true;
		}

		/// <summary>
		/// Does not call Apply. The next Update reads the bindings for the new type.
		/// </summary>
		public void Activate(ControlType type)
		{
			m_pType = type;
		}

		/// <summary>
		/// Returns null for an unknown name.
		/// </summary>
		public InputItem GetInputItemByName(string name)
		{
			InputItem item;
			return m_pItems.TryGetValue(name, out item) ? item : null;
		}

		/// <summary>
		/// Covers read-only items too. The type and the cursor settings are left alone.
		/// </summary>
		private void SetDefaultBindings()
		{
			foreach (InputItem item in m_pItems.Values)
			{
				item.keys[0] = item.defaults[0];
				item.keys[1] = item.defaults[1];
			}
		}

		/// <summary>
		/// Reads every item once; InputManager calls it each frame. While a binding is started,
		/// the first key pressed is bound instead (Escape cancels).
		/// </summary>
		public void Update()
		{
			// While rebinding, no item is read, so the pressed flags and values stay frozen until
			// binding ends.
			if (m_pBindingItem != null)
			{
				ScanBinding();
				return;
			}

			foreach (InputItem item in m_pItems.Values)
			{
				// Saved before the new reading, so Down (pressed now, not before) and Up (pressed
				// before, not now) compare two frames.
				item.wasPressed = item.pressed;
				// Gamepad mode reads only joy. Keyboard mode tries slot 0 first.
				item.value = isJoystick ? ReadBinding(item.joy) : ReadBinding(item.keys[0]);
				// Slot 1 is read only when slot 0 is near zero, so holding both S and DownArrow
				// still gives 1, from S.
				if (!isJoystick && Mathf.Abs(item.value) < 0.001f)
					item.value = ReadBinding(item.keys[1]);
				// The 0.5 threshold turns axes into buttons as well: Joy 10th at 0.7 is pressed
				// and at 0.3 is not. Because of Abs, an axis at -0.7 also counts as pressed.
				item.pressed = Mathf.Abs(item.value) > 0.5f;

				// reset clears only on a frame when the button reads released, so a button held
				// the whole time stays hidden.
				if (item.reset && !item.pressed)
					item.reset = false;
			}
		}

		private void ScanBinding()
		{
			// Enum.GetValues lists every KeyCode, so when several keys are held, the first in enum
			// order is bound.
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			{
				// Input.GetKey reports held state, so a key that is still down when a scan runs is
				// taken on that scan.
				if (key == KeyCode.None || !Input.GetKey(key))
					continue;

				// Escape ends binding without changing the slot, so it cannot be bound this way.
				if (key != KeyCode.Escape)
					m_pBindingItem.keys[m_pBindingSlot] = key.ToString();

				// Clearing the item lets Update go back to reading items on the next frame. Apply
				// then pushes the result.
				m_pBindingItem = null;
				InputManager.scanning = false;
				Apply();
				return;
			}
		}

		/// <summary>
		/// A KeyCode gives 1 while held; an axis name gives the axis, or only its negative half
		/// turned positive when the name ends with "-".
		/// </summary>
		private static float ReadBinding(string binding)
		{
			// Empty slots and empty joy bindings read 0.
			if (string.IsNullOrEmpty(binding))
				return 0f;

			KeyCode key;
			// Names that parse as a KeyCode, such as Mouse0 or JoystickButton9, are read as keys.
			// Any other name is taken as an input axis.
			if (Enum.TryParse<KeyCode>(binding, out key))
				return Input.GetKey(key) ? 1f : 0f;

			// For "Joy 6th-", an axis at -0.8 gives 0.8 and one at +0.8 gives 0.
			if (binding.EndsWith("-"))
				return Mathf.Max(0f, -Input.GetAxis(binding.Substring(0, binding.Length - 1)));

			return Input.GetAxis(binding);
		}

		/// <summary>
		/// Goes through the singleton instance, so every static reader works on the same Control.
		/// </summary>
		private static InputItem Item(string name)
		{
			return instance.GetInputItemByName(name);
		}

		/// <summary>
		/// reset makes a held button read as released until it is let go.
		/// </summary>
		private static bool Held(string name) { InputItem i = Item(name); return i.pressed && !i.reset; }
		/// <summary>
		/// True only on the first pressed frame after a released one.
		/// </summary>
		private static bool Down(string name) { InputItem i = Item(name); return i.pressed && !i.wasPressed && !i.reset; }
		/// <summary>
		/// Ignores reset, so a reset button still reports its release.
		/// </summary>
		private static bool Up(string name) { InputItem i = Item(name); return !i.pressed && i.wasPressed; }
		/// <summary>
		/// Primary minus secondary, with 0 when there is no secondary item. For example,
		/// camera_rotation has no secondary item and returns its primary value.
		/// </summary>
		private static float Axis(string name)
		{
			InputItem n = Item(name + "_secondary");
			return Item(name + "_primary").value - (n != null ? n.value : 0f);
		}
		#endregion

		#region static methods
		/// <summary>
		/// Sends the Control settings to the objects linked to the input manager.
		/// </summary>
		public static void Apply()
		{
			// Sends the same dictionary that gets saved. Without an input manager, nothing
			// happens.
			if (InputManager.instance != null)
				InputManager.instance.OnApplySettings(SettingsType.Control, instance.Serialize());
		}

		/// <summary>
		/// The next key pressed becomes the primary (or secondary) binding of the action.
		/// </summary>
		public static void StartBinding(string name, bool primary)
		{
			InputItem item = Item(name);
			// Unknown and read-only actions cannot be rebound.
			if (item == null || item.readOnly)
				return;

			instance.m_pBindingItem = item;
			instance.m_pBindingSlot = primary ? 0 : 1;
			InputManager.scanning = true;
		}

		/// <summary>
		/// Back to the bindings last loaded from the settings.
		/// </summary>
		public static void ResetInputs()
		{
			// The active type is kept across the reload, so only bindings, cursor speeds and the
			// hint flag revert.
			ControlType type = instance.m_pType;
			instance.Deserialize(instance.m_pLoaded);
			instance.m_pType = type;
			Apply();
		}

		public static void ResetToDefaults()
		{
			// Only the bindings revert; the type and the cursor settings stay.
			instance.SetDefaultBindings();
			Apply();
		}

		/// <summary>
		/// The button counts as released until it really is; used so one press is not taken twice.
		/// </summary>
		public static void ResetButton(string name)
		{
			// Unknown names are ignored here, unlike in GetButton, which needs a known name.
			InputItem item = Item(name);
			if (item != null)
				item.reset = true;
		}

		public static bool GetButton(string name) { return Held(name); }
		public static bool GetButtonUp(string name) { return Up(name); }

		/// <summary>
		/// The localized name of the binding in slot 1 or 2, or of "None" when the slot is empty.
		/// </summary>
		public static string GetText(string name, int slot = 1)
		{
			InputItem item = Item(name);
			// Slot 1 is the primary and 2 the secondary. Other values clamp, so 0 gives the
			// primary and 5 the secondary. An unknown name shows "None". Only keyboard slots are
			// shown, even in gamepad mode.
			string key = item != null ? item.keys[Mathf.Clamp(slot - 1, 0, 1)] : string.Empty;
			return InfoManager.GetControlString(string.IsNullOrEmpty(key) ? "None" : key);
		}
		#endregion

		#region static properties
		public static ControlType type { get { return instance.m_pType; } }
		public static bool isJoystick { get { return instance.m_pType != ControlType.MouseKeyboard; } }
		/// <summary>
		/// Narrower than isJoystick: true only for this one pad type.
		/// </summary>
		public static bool isXBOPad { get { return instance.m_pType == ControlType.JoystickXBoxOne; } }

		/// <summary>
		/// The setters change the value in memory; it is saved only when Serialize runs.
		/// </summary>
		public static float vCursorSpeed { get { return instance.m_pVCursorSpeed; } set { instance.m_pVCursorSpeed = value; } }
		public static float vCursorScrollSpeed { get { return instance.m_pVCursorScrollSpeed; } set { instance.m_pVCursorScrollSpeed = value; } }
		public static bool showGamepadHint { get { return instance.m_pShowGamepadHint; } set { instance.m_pShowGamepadHint = value; } }

		/// <summary>
		/// With keys these axes are -1, 0 or 1; on a pad they give the raw stick value.
		/// </summary>
		public static float moveForward { get { return Axis("move_forward"); } }
		public static float moveRight { get { return Axis("move_right"); } }
		/// <summary>
		/// With the mouse, Mouse Y and Mouse X give the mouse movement of the frame rather than a
		/// -1..1 range.
		/// </summary>
		public static float aimForward { get { return Axis("aim_forward"); } }
		public static float aimRight { get { return Axis("aim_right"); } }
		public static float cameraRotation { get { return Axis("camera_rotation"); } }
		public static float vehicleForward { get { return Axis("vehicle_forward"); } }
		public static float vehicleRight { get { return Axis("vehicle_right"); } }
		/// <summary>
		/// For example, a stick at 0.5 with a cursor speed of 10 reads 5. The keyboard slots are
		/// empty, so with keys this reads 0.
		/// </summary>
		public static float uiCursorX { get { return Axis("ui_cursor_x") * vCursorSpeed; } }
		public static float uiCursorY { get { return Axis("ui_cursor_y") * vCursorSpeed; } }
		public static float uiScrollX { get { return Axis("ui_scroll_x") * vCursorScrollSpeed; } }
		/// <summary>
		/// With the mouse, the scroll wheel movement is multiplied by the scroll speed.
		/// </summary>
		public static float uiScrollY { get { return Axis("ui_scroll_y") * vCursorScrollSpeed; } }

		public static bool action { get { return Held("action"); } }
		public static bool actionDown { get { return Down("action"); } }
		public static bool actionUp { get { return Up("action"); } }
		public static bool camera { get { return Held("camera"); } }
		public static bool cameraUp { get { return Held("camera_up"); } }
		public static bool cameraDown { get { return Held("camera_down"); } }
		public static bool cameraToggle { get { return Down("camera_toggle"); } }
		public static bool cameraMovement { get { return Held("camera_movement"); } }
		public static bool cancelUnderConstructionDown { get { return Down("cancel_under_construction"); } }
		/// <summary>
		/// crouch is a Down read, once per press, while run is Held.
		/// </summary>
		public static bool crouch { get { return Down("crouch"); } }
		public static bool jump { get { return Down("jump"); } }
		public static bool run { get { return Held("run"); } }
		public static bool runToggle { get { return Down("run_toggle"); } }
		/// <summary>
		/// fire1 gives single shots on press, fire1Auto repeats while held, and fire1End fires on
		/// release.
		/// </summary>
		public static bool fire1 { get { return Down("fire1"); } }
		public static bool fire1Auto { get { return Held("fire1"); } }
		public static bool fire1End { get { return Up("fire1"); } }
		public static bool flashlight { get { return Held("flashlight"); } }
		public static bool flashlightDown { get { return Down("flashlight"); } }
		public static bool flashlightUp { get { return Up("flashlight"); } }
		public static bool hearing { get { return Down("hearing"); } }
		public static bool unarmed { get { return Down("unarmed"); } }
		public static bool weapon1 { get { return Down("weapon1"); } }
		public static bool weapon2 { get { return Down("weapon2"); } }
		/// <summary>
		/// next_weapon and prev_weapon share the Joy 6th axis through the "-" suffix. Both keyboard
		/// slots are empty, so they react only to a pad.
		/// </summary>
		public static bool nextWeapon { get { return Down("next_weapon"); } }
		public static bool prevWeapon { get { return Down("prev_weapon"); } }
		public static bool item1 { get { return Down("item1"); } }
		public static bool item2 { get { return Down("item2"); } }
		/// <summary>
		/// Same pad binding as item1, so one push reads Down for both.
		/// </summary>
		public static bool switchItem { get { return Down("switch_item"); } }
		public static bool reload { get { return Down("reload"); } }
		public static bool rotation { get { return Held("rotation"); } }
		public static bool useItem { get { return Down("use_item"); } }
		/// <summary>
		/// Shares Mouse0 and Joy 10th with fire1, so one click reads Down for both.
		/// </summary>
		public static bool useItemConfirm { get { return Down("use_item_confirm"); } }
		public static bool useItemCancel { get { return Down("use_item_cancel"); } }
		public static bool vehicleEngine { get { return Down("vehicle_engine_toggle"); } }
		/// <summary>
		/// Pad only: its keyboard slots are empty.
		/// </summary>
		public static bool xY { get { return Down("x_y"); } }
		/// <summary>
		/// The ui_luch actions are Down reads, so holding a key triggers them once per press.
		/// </summary>
		public static bool uiLuch { get { return Down("ui_luch"); } }
		public static bool uiOpenMenu { get { return Down("ui_open_menu"); } }
		public static bool uiLuchInventory { get { return Down("ui_luch_inventory"); } }
		public static bool uiLuchSkills { get { return Down("ui_luch_skills"); } }
		public static bool uiLuchMap { get { return Down("ui_luch_map"); } }
		public static bool uiLuchManual { get { return Down("ui_luch_manual"); } }
		public static bool uiLuchInfo { get { return Down("ui_luch_info"); } }
		public static bool uiLuchCrafting { get { return Down("ui_luch_crafting"); } }
		public static bool uiLuchJournal { get { return Down("ui_luch_journal"); } }
		public static bool uiLuchBuilding { get { return Down("ui_luch_building"); } }
		public static bool uiConfirm { get { return Down("ui_confirm"); } }
		public static bool uiConfirmHold { get { return Held("ui_confirm"); } }
		public static bool uiConfirmUp { get { return Up("ui_confirm"); } }
		/// <summary>
		/// ui_cancel and ui_open_menu both use Escape, so one press reads Down for both unless
		/// ResetButton hides it from one of them.
		/// </summary>
		public static bool uiCancel { get { return Down("ui_cancel"); } }
		public static bool uiCancelUp { get { return Up("ui_cancel"); } }
		/// <summary>
		/// On a pad these four split two axes by sign with the "-" suffix; on the keyboard they are
		/// the arrow keys.
		/// </summary>
		public static bool uiUp { get { return Down("ui_up"); } }
		public static bool uiDown { get { return Down("ui_down"); } }
		public static bool uiLeft { get { return Down("ui_left"); } }
		public static bool uiRight { get { return Down("ui_right"); } }
		/// <summary>
		/// Pad only: the keyboard slots are empty.
		/// </summary>
		public static bool uiPageLeft { get { return Down("ui_page_left"); } }
		public static bool uiPageRight { get { return Down("ui_page_right"); } }
		#endregion
	}
}
