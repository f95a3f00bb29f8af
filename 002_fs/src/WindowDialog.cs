/*
 * Runs NPC conversations as a single modal window. StartDialog links the window to the NPC and the
 * player, opens it and shows the start block. SetBlock then walks the dialog graph. NPC blocks
 * show text and run their first record's commands, and player blocks become clickable options
 * whose callbacks call SetBlock with their target id. A negative block id ends the dialog, which
 * emits ON_DIALOG_END and closes. Close drops the links and clears the current NPC, dialog and
 * block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Value = fs.Value;

namespace fs
{
    public class WindowDialog : UIWindow
    {
        /// <summary>
        /// Signal ids sent through EmitSignal, each carrying the dialog id as its value.
        /// </summary>
        public const int ON_DIALOG_START =  301;
        public const int ON_DIALOG_END =    302;

        #region Static

        /// <summary>
        /// The one live dialog window. Awake refuses to replace it, and OnDestroy clears it only
        /// when it is this object.
        /// </summary>
        private static WindowDialog s_instance = null;

        #endregion

        #region Variables

        [SerializeField] private UILabel        m_pLblNPCName = null;
        [SerializeField] private UILabel        m_pLblNPCText = null;
        [SerializeField] private UILabel        m_pLblNextArrows = null;

        [SerializeField] private UIButton       m_pBtnNext = null;
        [SerializeField] private UITable        m_pPlayerTextBlock = null;

        [SerializeField] private Button         m_pPrefabSelectionOption = null;

        [SerializeField] private UINavList      m_pNavList;

        private NPC                 m_pCurrentNPC = null;

        /// <summary>
        /// Current dialog definition and shown block. UpdateLang and SetNextBlock read these
        /// between clicks.
        /// </summary>
        private DialogInfo          m_pCurrentDialog = null;
        private DialogBlock         m_pCurrentBlock = null;

        #endregion

        #region Base class methods

        protected override void Awake()
        {
            if (s_instance != null)
            {
                // A second instance logs and returns before base.Awake, so it never registers
                // itself or its Next button.
                Debug.LogError(string.Format("There is already another WindowDialog instance: {0}\nReported by: {1}", Tools.GetFullName(s_instance.transform), Tools.GetFullName(transform)));
                return;
            }

            s_instance = this;

            if (m_pLblNPCName == null)
                Debug.LogError("\"NPC name\" label is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pLblNPCText == null)
                Debug.LogError("\"NPC text\" label is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pLblNextArrows == null)
                Debug.LogError("\"Next Arrows\" label is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pBtnNext == null)
                Debug.LogError("\"Next\" button is not set in inspector!\n" + Tools.GetFullName(transform));
            else
                m_pBtnNext.onClick.Add(new EventDelegate(SetNextBlock));

            if (m_pPlayerTextBlock == null)
                Debug.LogError("\"Player Text Block\" table is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pPrefabSelectionOption == null)
                Debug.LogError("\"Selection Option\" prefab is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pNavList == null)
                Debug.LogError("\"Navigation List\" prefab is not set in inspector!\n" + Tools.GetFullName(transform));

            // Links the input manager to this window. Close keeps this link, unlike the NPC and
            // player links.
            Tools.CreateLink(InputManager.instance, this);

            base.Awake();
        }

        protected override void Update()
        {
            // On a gamepad, confirm advances only while the Next arrows are visible, which is when
            // an NPC line is waiting.
            if (Control.isJoystick && m_pLblNextArrows.gameObject.activeSelf)
            {                
                if (Control.uiConfirm)
                {
                     SetNextBlock();
                     // Clearing the button stops the same press from being read again, such as by
                     // another window.
                     Control.ResetButton("ui_confirm");
                }
            }
        }

        protected override void OnDestroy()
        {
            if (s_instance == this)
                s_instance = null;

            base.OnDestroy();
        }

        #endregion

        #region UIWindow methods

        /// <summary>
        /// Only a game-settings change that includes "language" re-renders the texts.
        /// </summary>
        public override bool OnApplySettings(SettingsType settingsType, Value settings)
        {
            if (settingsType == SettingsType.Game && settings.Contains("language"))
                UpdateLang();

            return base.OnApplySettings(settingsType, settings);
        }

        public override void Open()
        {
            if (m_pOpened)
                return;

            // Modal before base.Open shows the window: isModal cannot change on a visible window.
            ShowModal();

            base.Open();

            UIManager.gamepadHint.Show(Tr.T("control.hint_dialog"));
        }

        /// <summary>
        /// The links StartDialog made are dropped and state cleared before base.Close so a later
        /// StartDialog begins from nothing; the window's own links (UI and input managers) stay.
        /// </summary>
        public override void Close()
        {
            ReleaseLink(m_pCurrentNPC);
            ReleaseLink(Player.instance);

            m_pCurrentNPC = null;
            m_pCurrentDialog = null;
            m_pCurrentBlock = null;

            base.Close();

            UIManager.gamepadHint.HideImmediately();
        }

        /// <summary>
        /// Reloads the dialog definition so its texts come in the new language. It then re-enters
        /// the current block by id, which runs that block's NPC commands again.
        /// </summary>
        public override void UpdateLang()
        {
            if (m_pCurrentNPC == null)
                return;

            m_pLblNPCName.text = m_pCurrentNPC.name;

            m_pCurrentDialog = InfoManager.GetDialogInfo(m_pCurrentNPC.dialogId);
            SetBlock(m_pCurrentBlock.id);
        }

        #endregion

        #region Dialog methods

        /// <summary>
        /// Does nothing for a missing or silent NPC, or when no dialog exists for its dialog id. In
        /// those cases no links are made and the window is not opened.
        /// </summary>
        public void StartDialog(NPC npc)
        {
            if (npc == null || !npc.canTalk)
                return;

            m_pCurrentDialog = InfoManager.GetDialogInfo(npc.dialogId);
            if (m_pCurrentDialog == null)
                return;

            Tools.CreateLink(this, npc);
            Tools.CreateLink(this, Player.instance);

            m_pCurrentNPC = npc;

            if (m_pLblNPCName != null)
                m_pLblNPCName.text = npc.name;

            Open();

            // Gives the option list UI focus so gamepad navigation works from the first block.
            UICamera.selectedObject = m_pNavList.gameObject;

            SetBlock(m_pCurrentDialog.startBlockId);

            EmitSignal(ON_DIALOG_START, new Value(m_pCurrentDialog.id));
        }

        public void EndDialog(int endId)
        {
            if (m_pCurrentDialog != null)
                EmitSignal(ON_DIALOG_END, new Value(m_pCurrentDialog.id));

            Close();
        }

        public void ReleaseFocus()
        {
            UICamera.selectedObject = null;
        }

        public void ReturnFocus()
        {
            if (UICamera.selectedObject == m_pNavList.gameObject)
                m_pNavList.OnSelect(true);
            else
                UICamera.selectedObject = m_pNavList.gameObject;
        }

        /// <summary>
        /// Negative ids mean the end of the dialog. Other ids are looked up, and an unknown or
        /// empty block only logs and leaves the previous block on screen.
        /// </summary>
        private void SetBlock(int id)
        {
            if (m_pCurrentDialog == null)
                return;
            if (id < 0)
            {
                EndDialog(id);
                return;
            }

            m_pCurrentBlock = m_pCurrentDialog.GetBlockById(id);
            if (m_pCurrentBlock == null || m_pCurrentBlock.count < 1)
            {
                Log.Error(string.Format("Dialog block {0} dotsn't exists or empty!", id));
                return;
            }

            if (m_pCurrentBlock.isPlayerOwner)
                SetPlayerBlock(m_pCurrentBlock);
            else
            {
                // Only record 0 of an NPC block is used: its commands, text and next id.
                if (m_pCurrentBlock[0].commandList.Count > 0)
                    QuestTools.ExecuteCommands(m_pCurrentBlock[0].commandList);

                if (m_pLblNPCText != null)
                    m_pLblNPCText.text = m_pCurrentBlock[0].text;

                ClearPlayerBlock();

                int nextBlockId = m_pCurrentBlock[0].nextBlock;
                // When the next block is the player's, its options appear under the NPC line with
                // no Next click. Otherwise the Next button and arrows advance to it.
                if (nextBlockId > 0)
                {
                    DialogBlock nextBlock = m_pCurrentDialog.GetBlockById(nextBlockId);
                    if (nextBlock.isPlayerOwner)
                        SetPlayerBlock(nextBlock);
                    else
                        SetNextButton(true);
                }
                else
                {
                    // With no positive next block, a single "end" option is offered, and clicking
                    // it calls SetBlock with that id.
                    AddPlayersPhrase(Tr.T("ui.action.end"), nextBlockId, null);
                    SetNextButton(false);
                }
            }
        }

        /// <summary>
        /// Advances along record 0's next id. This is refused for a player block with several
        /// options, since only a click can pick one.
        /// </summary>
        private void SetNextBlock()
        {
            if (m_pCurrentBlock == null)
            {
                Log.Error("There is no current dialog block to set next.");
                return;
            }
            if (m_pCurrentBlock.isPlayerOwner && m_pCurrentBlock.count > 1)
            {
                Log.Error("Can't automatically set next dialog block. There are multiple selection variants for player.");
                return;
            }

            SetBlock(m_pCurrentBlock[0].nextBlock);
        }

        private void SetNextButton(bool state)
        {
            if (m_pBtnNext != null)                            
                m_pBtnNext.isEnabled = state;

            NGUITools.SetActive(m_pLblNextArrows.gameObject, state);
            // Hovering the arrows gives gamepad users a target for the confirm press that Update
            // checks.
            if (state)
                UICamera.hoveredObject = m_pLblNextArrows.gameObject;
        }

        /// <summary>
        /// Each record may add zero or one option after the sex and check filters. The Next button
        /// is disabled and focus goes to the first option.
        /// </summary>
        private void SetPlayerBlock(DialogBlock b)
        {
            if (b == null || m_pPlayerTextBlock == null)
                return;

            ClearPlayerBlock();

            for (int i = 0; i < b.count; ++i)
                AddPlayersPhrase(b[i]);

            SetNextButton(false);

            m_pNavList.NavigateOn(0);

            if (m_pPlayerTextBlock != null)
                m_pPlayerTextBlock.Reposition();
        }

        private void ClearPlayerBlock()
        {
            if (m_pPlayerTextBlock == null)
                return;

            m_pNavList.Clear(true);
        }

        /// <summary>
        /// Empty text adds nothing, so a failed check with no fail text leaves no option for that
        /// record. The click closure keeps this option's commands and target id.
        /// </summary>
        private void AddPlayersPhrase(string text, int nextId, List<string> commands)
        {
            if (String.IsNullOrEmpty(text) || m_pPlayerTextBlock == null || m_pPrefabSelectionOption == null)
                return;

            Button b = UITools.AddChild<Button>(m_pPlayerTextBlock.gameObject, m_pPrefabSelectionOption);
            b.name = m_pPlayerTextBlock.transform.childCount.ToString();
            b.label.text = text;

            b.button.onClick.Add(new EventDelegate(delegate()
            {                
                QuestTools.ExecuteCommands(commands);
                SetBlock(nextId);
            }));

            m_pNavList.Add(b.gameObject);
        }

        private void AddPlayersPhrase(DialogRecord r)
        {
            if (r == null)
                return;

            // Records restricted to one sex are skipped unless a player exists with that sex.
            if (r.sex != Sex.None)
                if (Player.instance == null || Player.instance.playerData.sex != r.sex)
                    return;

            // The result of ExecuteCommands on the checks list picks the success or fail variant.
            // An empty checks list always succeeds.
            if (r.checksList.Count == 0 || QuestTools.ExecuteCommands(r.checksList))
                AddPlayersPhrase(r.text, r.nextBlock, r.commandList);
            else
                AddPlayersPhrase(r.failText, r.failNextBlock, r.failCommandList);
        }

        #endregion

        #region Properties

        public NPC  currentNPC      { get { return m_pCurrentNPC; } }

        public static WindowDialog instance { get { return s_instance; } }
        /// <summary>
        /// False when no instance exists, so callers need no null check.
        /// </summary>
        public static bool isOpened         { get { return s_instance != null && s_instance.m_pOpened; } }

        #endregion
    }
}
