/*
 * Right-side journal panel with one toggle tab per entry of m_pCategoriesList and a content table
 * that lists either quests or notes. Awake reports unset inspector references, links the panel to
 * UIManager and calls Init. Init creates the tabs in a shared toggle group, maps each toggle to
 * its category and selects the first one. Every tab change, slot update and language change goes
 * through OnChangePage, which clears the table and rebuilds it for the active tab's category.
 */
using UnityEngine;
using System;

namespace fs
{
    public class UIPanelJournal : UILUCHPanel
    {
        /// <summary>
        /// Horizontal gap between tabs, and the NGUI toggle group id shared by all category tabs so
        /// that they act as one exclusive choice.
        /// </summary>
        const int UITOGGLE_GROUP_PADDING = 10;
        const int UITOGGLE_GROUP_INDEX = 11;

        [SerializeField] private UIWidget m_pCategoriesContainer;
        [SerializeField] private UIToggle m_pPrefabBtnCategory;
        [SerializeField] private UITable m_pContentContainer;
        [SerializeField] private UIJournalRecord m_pPrefabJournalRecord;
        [SerializeField] private UIQuestRecord m_pPrefabQuestRecord;
        [SerializeField] private UITranslator m_pTranslator;

        /// <summary>
        /// Category keys. Each key selects a builder in OnChangePage and also forms the translation
        /// key "string." + key for its tab label.
        /// </summary>
        string[] m_pCategoriesList = new string[] {"quests", "notes"};
        System.Collections.Generic.Dictionary<UIToggle, string> m_pCategories = new System.Collections.Generic.Dictionary<UIToggle, string>();

        protected override void Awake()
        {
            base.Awake();

            if (m_pCategoriesContainer == null) Debug.LogError("Categories container is not set in inspector!\n" + transform.GetFullName());
            if (m_pPrefabBtnCategory == null) Debug.LogError("\"Category\" button prefab is not set in inspector!\n" + transform.GetFullName());
            if (m_pContentContainer == null) Debug.LogError("Content container is not set in inspector!\n" + transform.GetFullName());
            if (m_pPrefabJournalRecord == null) Debug.LogError("\"Journal Record\" prefab is not set in inspector!\n" + transform.GetFullName());
            if (m_pTranslator == null) Debug.LogError("\"UITranslator\" is not set in inspector!\n" + transform.GetFullName());
            Tools.CreateLink(UIManager.instance, this);
            Init();
        }

        public override void UpdateSlotsInfo()
        {
            OnChangePage();
        }

        public override void UpdateLang()
        {
            OnChangePage();
        }

        void Init()
        {
            if (m_pPrefabBtnCategory == null || m_pCategoriesContainer == null)
                return;

            // Clears the toggle-to-category map before filling it again.
            m_pCategories.Clear();
            for (int i = 0; i < m_pCategoriesList.Length; i++)
            {
                var toggle = UITools.AddChild<UIToggle>(m_pCategoriesContainer.gameObject, m_pPrefabBtnCategory);
                toggle.name = "cat_" + i;
                toggle.group = UITOGGLE_GROUP_INDEX;
                var size = toggle.GetComponent<UIWidget>();
                // Each tab is placed one width plus padding after the previous one, shifted left
                // by ((width + padding) * (count - 1) - padding) / 2. With width 100, padding 10
                // and two tabs, the tabs land at x = -50 and x = 60.
                toggle.transform.localPosition = new Vector3(i * (size.width + UITOGGLE_GROUP_PADDING) - ((size.width + UITOGGLE_GROUP_PADDING) * (m_pCategoriesList.Length - 1) - UITOGGLE_GROUP_PADDING) / 2f, 0, 0);
                // OnChangePage looks up the active toggle of the group itself instead of using the
                // toggle that fired.
                toggle.onChange.Add(new EventDelegate(OnChangePage));
                m_pCategories.Add(toggle, m_pCategoriesList[i]);

                // Selecting the first tab gives the group an active toggle, so OnChangePage has a
                // category to build from the start.
                if (i == 0)
                    toggle.value = true;

                var button = toggle.GetComponent<Button>();
                if (button != null && m_pTranslator != null)
                {
                    // Registers the tab's label with the translator under "string.<category>"; the
                    // UpdateLang call after the loop fills all labels at once.
                    m_pTranslator.Add("string." + m_pCategoriesList[i], button.label);
                }
            }
            if (m_pTranslator != null)
                m_pTranslator.UpdateLang();
        }

        void OnChangePage()
        {
            // Nothing is rebuilt when no tab of the group is active or the active toggle is not
            // one of this panel's tabs.
            var current = UIToggle.GetActiveToggle(UITOGGLE_GROUP_INDEX);
            if (current == null)
                return;

            var cat = m_pCategories.TryGetValue(current);
            if (string.IsNullOrEmpty(cat))
                return;
            
            // The table is emptied before building, so each rebuild shows only the current
            // category; Reposition then lays out the new rows.
            m_pContentContainer.DestroyAllChilds();
            switch (cat)
            {
                case "quests":
                    BuildQuestsLog();
                    break;
                case "notes":
                    BuildNotesLog();
                    break;
                default:
                    return;    
            }
            m_pContentContainer.Reposition();
        }

        void BuildNotesLog()
        {
            if (m_pContentContainer == null || m_pPrefabJournalRecord == null)
                return;

            var notes = WorldData.instance.GetNotes();
            // Notes are sorted by their own ordering. Each id is resolved through InfoManager, and
            // an id without a note is logged and skipped.
            notes.Sort();
            for (int i = 0; i < notes.Count; i++)
            {
                var note = InfoManager.GetNote(notes[i].id);
                if (note == null)
                {
                    Debug.LogError(string.Format("Note with id '{0}' not found!", notes[i].id));
                    continue;
                }
                var record = UITools.AddChild<UIJournalRecord>(m_pContentContainer.gameObject, m_pPrefabJournalRecord);
                record.Init(note.name, note.text);
                // Rows are named from the loop index through UITools.AddZeroes(i, 4), so each name
                // follows the row's position in the notes list. A skipped note leaves a gap in the
                // numbering.
                record.name = UITools.AddZeroes(i, 4);
            }
        }

        void BuildQuestsLog()
        {
            if (m_pContentContainer == null || m_pPrefabQuestRecord == null || QuestManager.instance == null)
                return;

            // Active quests are listed first, followed by the finished quests.
            var quests = QuestManager.instance.activeQuests;
            quests.AddRange(QuestManager.instance.finishedQuests);
            for (int i = 0; i < quests.Count; i++)
            {
                var record = UITools.AddChild<UIQuestRecord>(m_pContentContainer.gameObject, m_pPrefabQuestRecord);
                record.Init(quests[i]);
                record.name = UITools.AddZeroes(i, 4);
            }
        }

        public override PanelSide side { get { return PanelSide.Right; } }
        public override bool oneSidePanel { get { return true; } }
        public override string panelName { get { return "Journal"; } }
    }
}
