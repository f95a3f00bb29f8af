/*
 * Shows one inventory item in a UI slot and handles pressing, dragging, dropping, tooltips, the
 * context menu and scrolling for it. Drag state lives in static fields shared by all instances.
 * OnPress records the source slot and item, and OnDrag moves a drag icon while s_dragInited is
 * set. OnDragEnd finds the target slot from the hovered object and emits ON_DRAG_N_DROP to the
 * SceneUIHandler linked in Start. InitDragDrop reaches the same signal with a slot given directly.
 * Assigning item refreshes the display and starts or stops two coroutines: one shows a
 * rechargeable item's energy, the other checks when a rotting item spoils. OnEnable restarts them
 * from their flags and OnDisable stops them.
 */
using UnityEngine;
using System.Collections;
using fs;

namespace fs
{
[RequireComponent(typeof(UIWidget))]
public class UIDragableItem : CoreObject, System.IComparable<UIDragableItem>
{
	public const int ON_DRAG_N_DROP = 501;
	public const int ON_ITEM_ROTTEN = 502;
	
	/// <summary>
	/// The rot check compares times once every this many frames rather than every frame.
	/// </summary>
	private const int UPDATE_PER_THIS_FRAMES = 5;
	
	/// <summary>
	/// Drag state shared by every item, so only one drag is tracked at a time; targetSlot can also
	/// be set from outside.
	/// </summary>
	private static UISlot s_sourceSlot = null;
	private static UISlot s_targetSlot;
	private static UIDragableItem s_item;
	private static bool s_dragInited = false;
	
	 

	private UISlot m_pSlot;
	private InventoryItem m_pItem;
	private UIWidget m_pSelf;
	[SerializeField]
	private UITexture m_pIcon;
	[SerializeField]
	private UILabel m_pLabel;
	[SerializeField]
	private UILabel m_pQuantity;
	[SerializeField]
	private UIRect m_pEquipMark;
	[SerializeField]
	private UIStatusBar m_pStatusBar;
	[SerializeField]
	private string m_pQuantityPrefix = string.Empty;
	[SerializeField]
	private bool m_pGadgetStyle = false;
	private bool m_pStatusUpdating = false;
	private bool m_pRottenStatusUpdating = false;
	private int m_pRottenUpdateSkips = UPDATE_PER_THIS_FRAMES;

	 

	public override int objectType { get { return Types.UI_ITEM; } }
	public static UISlot sourceSlot { get { return s_sourceSlot; } }
	public static UISlot targetSlot { get { return s_targetSlot; } set { s_targetSlot = value; } }
	public static UIDragableItem sourceItem { get { return s_item; } }
	public static bool dragInited { get { return s_dragInited; } }

	public UISlot slot{
		get{ return m_pSlot; }
		// Null assignments are ignored, so this setter can never clear the slot.
		set{
			if(value != null)
				m_pSlot = value;
		} }

	public InventoryItem item
	{
		get{ return m_pItem; }
		set{
			// UpdateItemInfo runs on every assignment, even of the same item, so reassigning
			// refreshes the display; assigning null clears it through ResetItem.
			if(m_pItem != value) m_pItem = value;
			UpdateItemInfo();
			if(m_pItem != null && m_pItem.storedSeparately)
			{
				// Only separately stored items show the status bar; in gadget style it stays
				// hidden unless the item is rechargeable.
				m_pStatusUpdating = m_pItem.isRechargeable;
				if(m_pStatusBar == null) return;
				if(m_pGadgetStyle && !m_pStatusUpdating){
					//for little item icons to not show the meter on them
					if(m_pStatusBar.gameObject.activeSelf)
						NGUITools.SetActive(m_pStatusBar.gameObject, false);
				}else if(!m_pStatusBar.gameObject.activeSelf){
					NGUITools.SetActive(m_pStatusBar.gameObject, true);
					m_pStatusBar.UpdateValue();
				}
				// While disabled, the coroutine is not started here; OnEnable starts it later
				// because m_pStatusUpdating stays set.
				if(m_pItem.isRechargeable && enabled)
					StartCoroutine("UpdateItemStatus");
			}else{
				m_pStatusUpdating = false;
				if(m_pStatusBar != null && m_pStatusBar.gameObject.activeSelf)
					NGUITools.SetActive(m_pStatusBar.gameObject, false);
			}
			// The rot check runs only for items that can rot, have started rotting and are not yet
			// rotten. The flag stops a second copy from starting when the same item is assigned
			// again.
			if(m_pItem != null && m_pItem.canGetRotten && !m_pItem.isRotten && m_pItem.rotStarted){
				if(!m_pRottenStatusUpdating){
					m_pRottenStatusUpdating = true;
					if(isActiveAndEnabled)
						StartCoroutine("UpdateRottenCheck");
				}
			}else if(m_pRottenStatusUpdating){
				m_pRottenStatusUpdating = false;
				if(enabled)
					StopCoroutine("UpdateRottenCheck");
			}
			m_pRottenUpdateSkips = UPDATE_PER_THIS_FRAMES;
		}
	}

	public bool isItemInSlot{ 
		get{ return m_pSlot != null && m_pItem != null; } }
	public UIWidget widget { 
		get{ 
			if(m_pSelf == null)
				m_pSelf = GetComponent<UIWidget>();
			return m_pSelf; 
		} }
	public UILabel label { get{ return m_pLabel; } }
	public UILabel quantityLabel { get{ return m_pQuantity; } }
	public UITexture icon { get{ return m_pIcon; } }

#region MonoBehaviour functions

	protected override void Start()
	{
		base.Start();
		Tools.CreateLink(this, SceneUIHandler.instance);
	}

	private void OnEnable()
	{
		UpdateItemInfo();
		if(m_pStatusUpdating)
			StartCoroutine("UpdateItemStatus");
		if(m_pRottenStatusUpdating){
			m_pRottenUpdateSkips = UPDATE_PER_THIS_FRAMES;
			StartCoroutine("UpdateRottenCheck");
		}
	}

	private void OnDisable()
	{
		if(m_pStatusUpdating)
			StopCoroutine("UpdateItemStatus");
		if(m_pRottenStatusUpdating)
			StopCoroutine("UpdateRottenCheck");
	}

	private void OnPress(bool pressed)
	{
		if(pressed)
		{
			// Only a press on an item that is in a slot can begin a drag, and it clears any target
			// left from the previous drop.
			if(!isItemInSlot) return;
			s_sourceSlot = m_pSlot;
			s_targetSlot = null;
			s_item = this;
			if(m_pSlot.isInventory)
				(m_pSlot as UISlotInventory).selectedItem = this;
		}
	}
	
	private void OnClick()
	{
		// Opens the context menu only when the last virtual cursor key (with a joystick) or the
		// current touch id (without one) equals -2.
		if((Control.isJoystick ? VirtualCursor.lastKey : UICamera.currentTouchID) == -2 && m_pItem != null){
			SceneUIManager.instance.contextMenu.OpenMenu(m_pItem.name, new UIContextDragable(this));
		}
	}
	
	private void OnTooltip(bool show)
	{
		if(show)
		{
			if(isItemInSlot && m_pSlot.isInventoryItem)
				UITooltip.Show(item.name);
		}else{
			if(UITooltip.isVisible)
				UITooltip.Hide();
		}
	}

	private IEnumerator OnDrag()
	{
		// Returns at once if a drag is already running, so only one drag-icon loop exists; the
		// loop ends on the frame after OnDragEnd clears s_dragInited.
		if(dragInited || !isItemInSlot) yield break;
		s_dragInited  = true;
		SceneUIManager.instance.ShowDragIcon(m_pItem);
		while(dragInited)
		{
			SceneUIManager.instance.UpdateDragIcon();
			yield return null;
		}
	}
	
	private void OnDragEnd()
	{
		s_dragInited = false;
		SceneUIManager.instance.HideDragIcon();
		if(!isItemInSlot){
			s_sourceSlot = null;
			return;
		}if(UICamera.hoveredObject == null) return;
		// Dropping onto another item counts as dropping onto that item's slot.
		s_targetSlot = UICamera.hoveredObject.GetComponent<UISlot>();
		if(s_targetSlot == null)
		{
			var uiItem = UICamera.hoveredObject.GetComponent<UIDragableItem>();
			if(uiItem != null)
				s_targetSlot = uiItem.slot;
		}if(s_targetSlot == null || !s_targetSlot.CanRecieveItem(item)) return;
		// Dropping back onto the source slot does nothing; the signal reaches the handler only
		// through the link made in Start.
		if(s_sourceSlot != s_targetSlot){
			Debug.Log("Throwing "+item.info.name+" from "+sourceSlot+" to "+targetSlot);
			if(IsLinked(SceneUIHandler.instance))
				EmitSignal(ON_DRAG_N_DROP);
			else Debug.LogError("UIDragableItem must be linked with SceneUIHandler.instance!");
		}
	}
	
	private void OnScroll(float delta)
	{
		// Passes wheel scrolling to the inventory slot's scroll view, so scrolling over an item
		// still scrolls the list.
		if(m_pSlot != null && m_pSlot.isInventory && NGUITools.GetActive(this))
		{
			var inventorySlot = m_pSlot as UISlotInventory;
			if(inventorySlot != null && inventorySlot.scrollView != null)
				inventorySlot.scrollView.Scroll(delta);
		}
	}

#endregion

	public void Enable()
	{
        // Enable and Disable change only the collider, which NGUI needs to send input events to
        // this item.
        if (GetComponent<Collider>() && !GetComponent<Collider>().enabled)
            GetComponent<Collider>().enabled = true;
	}

	public void Disable()
	{
        if (GetComponent<Collider>() && GetComponent<Collider>().enabled)
            GetComponent<Collider>().enabled = false;
	}

	public void Init(UISlot s, InventoryItem i)
    {
        if (s == null || i == null) return;
        slot = s;
        item = i;
	}
	
	public void UpdateItemInfo()
	{
		if(m_pItem == null)
		{
			ResetItem();
			return;
		}
		if(m_pLabel != null)
			m_pLabel.text = m_pItem.info.name;
		UITools.SetItemTexture(m_pIcon, m_pItem);
		// Separately stored items show just the prefix, with no count.
		if(m_pQuantity != null)
			m_pQuantity.text = m_pQuantityPrefix + (m_pItem.storedSeparately ? string.Empty : m_pItem.quantity.ToString());
		if(m_pEquipMark != null)
		{
			if(m_pItem.isEquiped && !m_pEquipMark.gameObject.activeSelf)
				NGUITools.SetActive(m_pEquipMark.gameObject, true);
			if(!m_pItem.isEquiped && m_pEquipMark.gameObject.activeSelf)
				NGUITools.SetActive(m_pEquipMark.gameObject, false);
		}
		if(m_pStatusBar != null && m_pItem.storedSeparately)
			m_pStatusBar.SetValue(m_pItem.resource, m_pItem.maxResource);
	}
	
	public void ResetItem()
	{
		if(m_pItem != null)
			m_pItem = null;
		if(m_pLabel != null)
			m_pLabel.text = string.Empty;
		if(m_pIcon != null)
			m_pIcon.mainTexture = null;
		if(m_pQuantity != null)
			m_pQuantity.text = string.Empty;
		if(m_pEquipMark != null && m_pEquipMark.gameObject.activeSelf)
			NGUITools.SetActive(m_pEquipMark.gameObject, false);
	}

	private IEnumerator UpdateItemStatus()
	{
		if(m_pStatusBar == null) yield break;
		while(m_pStatusUpdating)
		{
			m_pStatusBar.currentValue = m_pItem.energyResourceNormalized;
			// Waits 0.25 real seconds between updates of the bar.
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.25f));
		}
	}

	private IEnumerator UpdateRottenCheck()
	{
		yield return null;
		while(m_pItem != null && (m_pItem.canGetRotten && !m_pItem.isRotten))
		{
			// Example: the counter starts at 5 and falls to 4, 3, 2, 1, 0, so every fifth pass
			// compares the rot time with game time and resets the counter to 5. The slot is
			// refreshed only once the rot time has passed.
			if(--m_pRottenUpdateSkips <= 0){
				m_pRottenUpdateSkips = UPDATE_PER_THIS_FRAMES;
				if(m_pItem.data.timeTillGetRotten < WeatherManager.gameTime)
					m_pSlot.UpdateSlot();
			}
			yield return null;
		}
	}

	/// <summary>
	/// Ordering: a null other sorts first. Entries with no slot or no item sort before filled ones,
	/// and two empty entries are equal. Filled entries compare by label text, or by item name when
	/// there is no label. Example: "Axe" against "Rope" gives a negative result, so Axe comes
	/// first.
	/// </summary>
	public int CompareTo (UIDragableItem other)
	{
		if(other == null)
			return 1;
		if(!isItemInSlot)
			return other.isItemInSlot ? -1 : 0;
		if(!other.isItemInSlot)
			return 1;
		string a = m_pLabel != null ? m_pLabel.text : m_pItem.name;
		string b = (other.label != null ? other.label.text : other.item.name);
		return a.CompareTo(b);
	}
	
	/// <summary>
	/// Performs a drop with no drag; the source slot is whatever the last OnPress recorded.
	/// </summary>
	public void InitDragDrop(UISlot s)
	{
		if(s == null || !s.CanRecieveItem(item))
			return;
		s_targetSlot = s;
		if(s_sourceSlot != s_targetSlot){
			Debug.Log("Throwing "+item.info.name+" from "+sourceSlot+" to "+targetSlot);
			if(IsLinked(SceneUIHandler.instance))
				EmitSignal(ON_DRAG_N_DROP);
			else Debug.LogError("UIDragableItem must be linked with SceneUIHandler.instance!");
		}
	}
}
}
