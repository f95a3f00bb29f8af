/*
 * Drives the lock interaction panel for an entity that implements ILockable. Simple locks get a
 * latch slider; Key locks get either a key slot with the latch or, for Code keys, a numeric code
 * pad, plus a pick-lock tool slot with a skill-level check. Awake wires the dial, Enter, Reset and
 * Pick-lock buttons, but the lock data itself arrives through OnCreateLink, and UpdateSlotsInfo
 * rebuilds which widgets are visible from it. Every unlock attempt goes through PickLock, which
 * fills a PicklockData, calls ILockable.Picklock, reports the outcome and then closes the panel
 * for doors or switches to looting for containers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class UIPanelLock : UIIPTopPanel
    {
        /// <summary>
        /// Upper bound on digits kept by DialNumber; once the field holds 10 characters, further
        /// key presses are ignored.
        /// </summary>
        private const int PASSWORD_MAX_LENGTH = 10;

        // MONO SERIALIZED FIELDS //

        [SerializeField]
        private UILabel             m_pLabelEntityName = null;
        [SerializeField]
        private UILabel             m_pLabelLatch = null;
        [SerializeField]
        private UILabel             m_pLabelLocked = null;
        [SerializeField]
        private UILabel             m_pLabelUnlocked = null;
        [SerializeField]
        private UISlider            m_pSliderLatch = null;
        [SerializeField]
        private UIDragableItem      m_pSlotKey = null;

        [SerializeField]
        private UIWidget            m_pPanelCode = null;
        [SerializeField]
        private UILabel             m_pLabelPassword = null;
        [SerializeField]
        private UILabel             m_pLabelEnterField = null;
        [SerializeField]
        private UIWidget            m_pPanelNumKeys = null;
        [SerializeField]
        private UIButton            m_pBtnEnter = null;
        [SerializeField]
        private UILabel             m_pLabelEnter = null;
        [SerializeField]
        private UIButton            m_pBtnReset = null;
        [SerializeField]
        private UILabel             m_pLabelReset = null;

        [SerializeField]
        private UIButton            m_pBtnPickLock = null;
        [SerializeField]
        private UILabel             m_pLabelPickLock = null;
        [SerializeField]
        private UIDragableItem      m_pSlotUnlockTool = null;
        [SerializeField]
        private UILabel             m_pLabelRequiredLvl = null;

        // PRIVATE FIELDS //

        private ILockable           m_pLockData = null;
        /// <summary>
        /// One-shot flag set by PickLockWithTool just before it calls PickLock; it picks the tool
        /// branch for Key locks and gates the stats update, and PickLock clears it before
        /// returning.
        /// </summary>
        private bool                m_pUseTool = false;

        // OVERRIDED MONOBEHAVIOUR METHODS //

        protected override void Awake()
        {
            base.Awake();

            // Missing references are collected here and reported as a single error after all
            // checks, with the emitter's full name appended.
            List<string> e = new List<string>();

            if (m_pSliderLatch == null)
                e.Add("\"Latch\" slider is not set.");

            if (m_pSlotKey == null)
                e.Add("\"Key\" item slot is not set.");
            else
                m_pSlotKey.Disable();

            if (m_pPanelCode == null)
                e.Add("\"Code\" UIWidget is not set.");

            if (m_pPanelNumKeys == null)
                e.Add("\"Number keys\" UIWidget is not set.");
            else
                for (int i = 0; i < m_pPanelNumKeys.transform.childCount; ++i)
                {
                    Transform t = m_pPanelNumKeys.transform.GetChild(i);
                    // Only children with one-character names count as dial keys, because the
                    // button name itself is the digit sent to DialNumber: a child named "7" dials
                    // 7, while longer names are skipped.
                    if (t.name.Length > 1)
                        continue;

                    UIButton b = t.GetComponent<UIButton>();
                    
                    if (b != null)
                        b.onClick.Add(new EventDelegate(GetDialNumber(b)));
                }

            if (m_pBtnEnter == null)
                e.Add("\"Enter\" button is not set.");
            else
                m_pBtnEnter.onClick.Add(new EventDelegate(PickLock));

            if (m_pBtnReset == null)
                e.Add("\"Reset\" button is not set.");
            else
                m_pBtnReset.onClick.Add(new EventDelegate(ResetCode));

            if (m_pBtnPickLock == null)
                e.Add("\"Pin lock\" button is not set.");
            else
                m_pBtnPickLock.onClick.Add(new EventDelegate(PickLockWithTool));
            
            if (m_pSlotUnlockTool == null)
                e.Add("\"Unlock tool\" item slot is not set.");
            else
                m_pSlotUnlockTool.Disable();

            if (e.Count > 0)
            {
                e.Add("Emitter: " + Tools.GetFullName(transform));
                string[] arr = new string[e.Count];
                e.CopyTo(arr);
                Debug.LogError(string.Join("\n", arr));
            }

            // Registers this panel with UIManager through the link mechanism.
            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Update()
        {
            // Only joystick input is handled here, and only while lock data is linked.
            if (m_pLockData == null || !Control.isJoystick)
                return;

            if (    m_pLockData.lockType == LockType.Simple
                 && m_pLockData.lockedType == LockedType.Locked
                 && Control.uiRight)
            {
                // Moves a locked simple latch to its open end, the same value UseLatchSlider
                // treats as an unlock request.
                m_pSliderLatch.value = 1.0f;
            }
        }

        // OVERRIDED BASE CLASS METHODS //

        public override void Open(Entity e)
        {
            if (e == null)
            {
                Log.Error("Entity for UIPanelLock.Open always must be not null! " +
                          "Error emmiter: " + Tools.GetFullName(transform));
                return;
            }
            if (!(e is ILockable))
            {
                Log.Error("Entity for UIPanelLock.Open must implement ILockable interface! " +
                          "Error emmiter: " + Tools.GetFullName(transform));
                return;
            }

            ILockable l = e as ILockable;
            // Only Key and Simple locks use this panel; any other lock type closes the interaction
            // panel at once and base.Open is never reached.
            if (l.lockType != LockType.Key && l.lockType != LockType.Simple)
            {
                UIInteractionPanel.instance.CloseImmediately();
                return;
            }

            if (m_pLabelEntityName != null)
                m_pLabelEntityName.text = e.name;

            base.Open(e);
        }

        /// <summary>
        /// The lock data is taken from the linked object here, not in Open, so UpdateSlotsInfo and
        /// PickLock depend on this link existing.
        /// </summary>
        public override void OnCreateLink(ILinkable another)
        {
            if (another is ILockable)
            {
                m_pLockData = another as ILockable;

                // A linked lock that is already unlocked and not broken skips the lock UI:
                // containers go straight to the Loot panel, anything else closes the interaction
                // panel.
                if (    m_pLockData.lockType != LockType.Broken
                     && m_pLockData.lockedType == LockedType.Unlocked)
                {
                    if (another is Container)
                        SceneUIManager.instance.OpenInteractionPanel("Loot");
                    else
                        SceneUIManager.instance.CloseInteractionPanel();
                }
            }

            base.OnCreateLink(another);
        }

        public override void OnDestroyLinks(List<ILinkable> links)
        {
            // The reference is dropped as soon as any destroyed link is lockable; afterwards
            // Update and UpdateSlotsInfo return early.
            for (int i = 0; i < links.Count; ++i)
                if (links[i] is ILockable)
                {
                    m_pLockData = null;
                    break;
                }

            base.OnDestroyLinks(links);
        }

        /// <summary>
        /// Matches widget visibility to the lock and key type. Each widget is null-checked and
        /// toggled only when its active state differs from the wanted one.
        /// </summary>
        public override void UpdateSlotsInfo()
        {
            if (m_pLockData == null)
                return;

            switch (m_pLockData.lockType)
            {
                // Simple locks show only the latch label and slider; the key slot, code pad, tool
                // slot, pick-lock button and level label are hidden.
                case LockType.Simple:
                    if (    m_pLabelLatch != null
                         && !m_pLabelLatch.gameObject.activeSelf)
                        NGUITools.SetActive(m_pLabelLatch.gameObject, true);

                    if (m_pSliderLatch != null)
                    {
                        if (    !m_pSliderLatch.gameObject.activeSelf)
                            NGUITools.SetActive(m_pSliderLatch.gameObject, true);
	                  
                        SetLatch();
                    }

                    if (    m_pSlotKey != null
                         && m_pSlotKey.gameObject.activeSelf)
                        NGUITools.SetActive(m_pSlotKey.gameObject, false);

                    if (    m_pPanelCode != null
                         && m_pPanelCode.gameObject.activeSelf)
                        NGUITools.SetActive(m_pPanelCode.gameObject, false);

                    if (    m_pBtnPickLock != null
                         && m_pBtnPickLock.gameObject.activeSelf)
                        NGUITools.SetActive(m_pBtnPickLock.gameObject, false);

                    if (    m_pSlotUnlockTool != null
                         && m_pSlotUnlockTool.gameObject.activeSelf)
                        NGUITools.SetActive(m_pSlotUnlockTool.gameObject, false);

                    if (    m_pLabelRequiredLvl != null
                         && m_pLabelRequiredLvl.gameObject.activeSelf)
                        NGUITools.SetActive(m_pLabelRequiredLvl.gameObject, false);
                    break;

                // Key locks hide the latch label and then choose widgets by key type.
                case LockType.Key:
                    if (    m_pLabelLatch != null
                         && m_pLabelLatch.gameObject.activeSelf)
                        NGUITools.SetActive(m_pLabelLatch.gameObject, false);

                    switch (m_pLockData.keyType)
                    {
                        // Code keys show the code pad instead of the key slot and slider, and
                        // clear any digits already entered.
                        case KeyType.Code:
                             if (    m_pSlotKey != null
                                  && m_pSlotKey.gameObject.activeSelf)
                                 NGUITools.SetActive(m_pSlotKey.gameObject, false);

                             if (    m_pSliderLatch != null
                                  && m_pSliderLatch.gameObject.activeSelf)
                                 NGUITools.SetActive(m_pSliderLatch.gameObject, false);

                             if (m_pPanelCode != null)
                             {
                                 if (!m_pPanelCode.gameObject.activeSelf)
                                     NGUITools.SetActive(m_pPanelCode.gameObject, true);

                                 ResetCode();
                             }
                             break;

                        // Other key types look up the item matching lockId in the player's
                        // inventory; when none is found the slot label shows a hint. The latch
                        // slider stays available next to the key slot.
                        default:
                             if (m_pSlotKey != null)
                             {
                                 if (!m_pSlotKey.gameObject.activeSelf)
                                     NGUITools.SetActive(m_pSlotKey.gameObject, true);
                                 
                                 m_pSlotKey.item = Player.instance.inventory.Find(m_pLockData.lockId, RottenType.Both);

                                 if (m_pSlotKey.item == null)
                                     m_pSlotKey.label.text = Tr.T("ui.hint.key_not_found");
                             }

                             if (m_pSliderLatch != null)
                             {
                                 if (!m_pSliderLatch.gameObject.activeSelf)
                                     NGUITools.SetActive(m_pSliderLatch.gameObject, true);

                                 SetLatch();
                             }

                             if (    m_pPanelCode != null
                                  && m_pPanelCode.gameObject.activeSelf)
                                 NGUITools.SetActive(m_pPanelCode.gameObject, false);
                             break;
                    }

                    // The unlock-tool slot is filled by a fixed item id chosen per key type: KeyId
                    // uses one, Code and ElectronicKeyId share another, and any other key type
                    // gets no tool.
                    if (m_pSlotUnlockTool != null)
                    {
                        if (!m_pSlotUnlockTool.gameObject.activeSelf)
                            NGUITools.SetActive(m_pSlotUnlockTool.gameObject, true);

                        if (m_pLockData.keyType == KeyType.KeyId)
                            m_pSlotUnlockTool.item = Player.instance.inventory.Find(610035, RottenType.Both);
                        else if (    m_pLockData.keyType == KeyType.Code
                                  || m_pLockData.keyType == KeyType.ElectronicKeyId)
                            m_pSlotUnlockTool.item = Player.instance.inventory.Find(610036, RottenType.Both);
                        else
                            m_pSlotUnlockTool.item = null;

                        if (m_pSlotUnlockTool.item == null)
                            m_pSlotUnlockTool.label.text = Tr.T("ui.hint.tool_not_found");
                    }

                    if (m_pBtnPickLock != null)
                    {
                        if (!m_pBtnPickLock.gameObject.activeSelf)
                            NGUITools.SetActive(m_pBtnPickLock.gameObject, true);

                        // Enabled only with a tool found and enough skill, e.g. picklockSkill 3
                        // against lockLevel 4 leaves the button disabled.
                        m_pBtnPickLock.isEnabled =    (m_pSlotUnlockTool.item != null) 
                                                   && (Player.instance.picklockSkill >= m_pLockData.lockLevel);
                    }

                    if (m_pLabelRequiredLvl != null)
                    {
                        // With skill 3 and lockLevel 4 the label reads the required-level text,
                        // then ": 4 (", the current text, ": 3)".
                        if (Player.instance.picklockSkill < m_pLockData.lockLevel)
                        {
                            if (!m_pLabelRequiredLvl.gameObject.activeSelf)
                                NGUITools.SetActive(m_pLabelRequiredLvl.gameObject, true);

                            m_pLabelRequiredLvl.text =   Tr.T("string.level_required") + ": " 
                                                       + m_pLockData.lockLevel + " ("
                                                       + Tr.T("string.current") + ": "
                                                       + Player.instance.picklockSkill + ")";
                        }
                        else if (m_pLabelRequiredLvl.gameObject.activeSelf)
                            NGUITools.SetActive(m_pLabelRequiredLvl.gameObject, false);
                    }
                    break;

                default:
                    break;
            }
        }

        // PUBLIC METHODS //

        private EventDelegate.Callback GetDialNumber(UIButton b)
        {
            // The closure reads b.name when clicked, so renaming a button changes the digit it
            // dials.
            if (b == null) return null;
            return delegate { DialNumber(b.name); };
        }

        private void DialNumber(string num)
        {
            // Rejects input unless it is exactly one character from 0 to 9, and stops accepting
            // input once the field reaches PASSWORD_MAX_LENGTH.
            if (    m_pLabelEnterField == null
                 || string.IsNullOrEmpty(num)
                 || num.Length > 1
                 || !"0123456789".Contains(num)
                 || m_pLabelEnterField.text.Length >= PASSWORD_MAX_LENGTH)
                return;

            m_pLabelEnterField.text += num;
        }

        private void ResetCode()
        {
            if (m_pLabelEnterField != null)
                m_pLabelEnterField.text = string.Empty;
        }

        /// <summary>
        /// Single entry point for the latch slider, the Enter button and the tool button; the
        /// method field of the PicklockData decides how the lock checks the attempt.
        /// </summary>
        private void PickLock()
        {
            if (m_pLockData.lockedType == LockedType.Unlocked)
            {
                SceneUIManager.ShowMessage(Tr.T("ui.hint.lock_already_unlocked"), LogType.Warning);
                return;
            }

            // Every attempt asks for the Unlocked state and passes the player's current picklock
            // skill as the level.
            PicklockData pd = new PicklockData();
            pd.lockedType = LockedType.Unlocked;
            pd.level = Player.instance.picklockSkill;

            switch (m_pLockData.lockType)
            {
                // A simple latch uses the Picklock method with no item.
                case LockType.Simple:
                    pd.picklockMethod = PicklockMethod.Picklock;
                    break;

                case LockType.Key:
                    if (m_pUseTool)
                    {
                        // With no tool in the slot, the slots are refreshed and the flag is
                        // cleared here, because this early return skips the reset at the end.
                        if (m_pSlotUnlockTool.item == null)
                        {
                            UpdateSlotsInfo();
                            m_pUseTool = false;
                            return;
                        }

                        pd.picklockMethod = PicklockMethod.Picklock;
                        pd.item = m_pSlotUnlockTool.item;
                    }
                    else
                    {
                        if (m_pLockData.keyType == KeyType.Code)
                        {
                            // The typed digits are sent as the uid; an empty field is sent as an
                            // empty string.
                            pd.picklockMethod = PicklockMethod.Uid;
                            pd.uid = m_pLabelEnterField.text;
                        }
                        else
                        {
                            // A missing key item refreshes the slots, which looks the key up again
                            // and shows the not-found hint.
                            if (m_pSlotKey.item == null)
                            {
                                UpdateSlotsInfo();
                                return;
                            }

                            pd.picklockMethod = PicklockMethod.Item;
                            pd.item = m_pSlotKey.item;
                        }
                    }
                    break;

                // Other lock types leave the method unset.
                default:
                    break;
            }

            bool result = m_pLockData.Picklock(pd);

            if (result)
            {
                // The stats counter is updated only for tool-based successes, and only while
                // SteamworksManager reports valid stats.
                if (m_pUseTool && SteamworksManager.statsValid)
                    SteamworksManager.stats.AddPickedLock();

                SceneUIManager.ShowMessage(Tr.T("ui.hint.lock_opened"));

                // Removes the UseLatchSlider handler before UpdateSlotsInfo, whose SetLatch moves
                // the slider to 1, so that change cannot start another attempt.
                if (m_pSliderLatch != null)
                    m_pSliderLatch.onChange.Clear();

                UpdateSlotsInfo();

                // Doors close the interaction panel after a short delay; the coroutine is started
                // only while this component is enabled. Containers switch to the Loot panel for
                // the same entity.
                if (m_pLockData is Door)
                {
                    if (enabled)
                        StartCoroutine("WaitAndClosePanel");
                }
                else if (m_pLockData is Container)
                    UIInteractionPanel.instance.Open("Loot", m_pSlotsEntity);
            }
            else if (pd.picklockMethod == PicklockMethod.Picklock)
                SceneUIManager.ShowMessage(Tr.T("ui.hint.lockpicking_fails"), LogType.Error);
            else if (pd.picklockMethod == PicklockMethod.Uid)
                SceneUIManager.ShowMessage(Tr.T("ui.hint.wrong_code"), LogType.Error);

            if (m_pUseTool)
                m_pUseTool = false;
        }

        private void UseLatchSlider()
        {
            if (m_pSliderLatch == null)
                return;

            // Rounds the slider to its nearest end: 0.49 gives FloorToInt(0.99) = 0 and does
            // nothing, 0.5 gives 1 and tries to unlock.
            if (Mathf.FloorToInt(m_pSliderLatch.value + 0.5f) == 1)
                PickLock();
        }

        private void PickLockWithTool()
        {
            // Setting the flag before the call makes PickLock use the tool slot instead of the key
            // or code.
            m_pUseTool = true;
            PickLock();
        }

        private void SetLatch()
        {
            if (m_pLockData == null || m_pSliderLatch == null)
                return;

            // A locked latch starts at 0 with UseLatchSlider attached and its colliders on. An
            // unlocked one sits at 1 with its colliders off, so it cannot be dragged.
            bool lockedState = m_pLockData.lockedType == LockedType.Locked;

            m_pSliderLatch.value = lockedState ? 0.0f : 1.0f;

            if (lockedState)
                m_pSliderLatch.onChange.Add(new EventDelegate(UseLatchSlider));

            if (m_pSliderLatch.GetComponent<Collider>() != null)
                m_pSliderLatch.GetComponent<Collider>().enabled = lockedState;

            if (    m_pSliderLatch.thumb != null
                 && m_pSliderLatch.thumb.GetComponent<Collider>() != null)
                m_pSliderLatch.thumb.GetComponent<Collider>().enabled = lockedState;
        }

        /// <summary>
        /// Re-applies translated texts; the entity name is taken from the current slots entity when
        /// there is one.
        /// </summary>
        public override void UpdateLang()
        {
            if (m_pLabelEntityName != null && m_pSlotsEntity != null)
                m_pLabelEntityName.text = m_pSlotsEntity.name;

            if (m_pLabelLatch != null)
                m_pLabelLatch.text = Tr.T("string.latch");

            if (m_pLabelLocked != null)
                m_pLabelLocked.text = Tr.T("string.locked");

            if (m_pLabelUnlocked != null)
                m_pLabelUnlocked.text = Tr.T("string.unlocked");

            if (m_pLabelPassword != null)
                m_pLabelPassword.text = Tr.T("string.password");

            if (m_pLabelEnter != null)
                m_pLabelEnter.text = Tr.T("ui.action.enter");

            if (m_pLabelReset != null)
                m_pLabelReset.text = Tr.T("ui.action.reset");

            if (m_pLabelPickLock != null)
                m_pLabelPickLock.text = Tr.T("ui.action.pick_lock");
        }

        // COROUTINES //

        private IEnumerator WaitAndClosePanel()
        {
            // Does nothing if the interaction panel was already closed, and checks again after the
            // 0.5 second wait so it never closes a panel that closed in the meantime.
            if (!UIInteractionPanel.isOpened)
                yield break;

            yield return StartCoroutine(Tools.WaitForRealSeconds(0.5f));

            if (UIInteractionPanel.isOpened)
                UIInteractionPanel.instance.Close();
        }

        // GETTERS / SETTERS //

        public override string panelName { get { return "Lock"; } }
    }
}
