/*
 * Drives one skill row of a skills panel: a title, minus and plus buttons, one level mark for each
 * entry in SkillInfo.prices, and a cost label. Init stores the owning UIPanelSkills and the
 * SkillInfo, then builds the marks from the player's current level for that skill. Plus and minus
 * move a tentative selected level, taking the next level's price from the panel's antrazidol total
 * or giving it back. Commit writes the selected level into the Player field matched by skill id,
 * and Reset takes back the tentative levels. The marks use three sprites: obtained, selected and
 * free.
 */
using UnityEngine;

namespace fs
{
    /*
     *  Skill prefab :
     *      -Attach "DarkBlock" sprite (Scale = 30x30)
     *      -Attach as children :
     *          -Title Label (NGUI)          (!) Show full name inside the label using Tr.T( string );
     *          -Previous level skill button (NGUI)          : <
     *          -Container for level marks   (Empty Widget)  : LevelMarksContainer
     *          -Next level skill button     (NGUI)          : >
     *          -Cost Label                  (NGUI)
     */
    [RequireComponent(typeof(UIWidget))]
    public class UISkill : MonoBehaviour
    {
        // Constants
        private const string SPRITE_OBTAINED    = "StatusBar";
        /// <summary>
        /// Marks the levels between the player level and the selected level that are picked but not
        /// yet committed.
        /// </summary>
        private const string SPRITE_SELECTED    = "InfoBlock";
        /// <summary>
        /// Marks levels not reached. Marks below the player level keep the sprite they get from the
        /// prefab.
        /// </summary>
        private const string SPRITE_FREE        = "DarkBlock";

        // Labels
        [SerializeField] private UILabel   m_pLblTitle          = null;

        // Buttons
        [SerializeField] private UIButton  m_pBtnMinus          = null;
        [SerializeField] private UIButton  m_pBtnPlus           = null;

        // Level Marks
        [SerializeField] private UIWidget  m_pMarksContainer    = null; // UIWidget to place marks
        [SerializeField] private UISprite  m_pPrefabLvlMark     = null; // prefab of empty level mark
        [SerializeField] private int       m_pMarksSpacing      = 2;    // pixels of space between level marks  

        // Cost
        [SerializeField] private UILabel   m_pLblCost           = null;

        private UIPanelSkills m_pPanel;
        private SkillInfo m_pInfo;

        private int m_pPlayerLevel      = 0; // player's current level
        /// <summary>
        /// Kept between m_pPlayerLevel and prices.Length by the guards in OnPlusClick and
        /// OnMinusClick.
        /// </summary>
        private int m_pSelectedLevel    = 0; // selected by player

        /// <summary>
        /// One mark per price entry. It is set to null when the SkillInfo has no prices.
        /// </summary>
        private UISprite[] m_pLevels;

        private UIWidget m_pWidget;
        public SkillInfo info   { get { return m_pInfo;     } private set { m_pInfo = value; } }
        public UIWidget widget  { get { if (m_pWidget == null) m_pWidget = GetComponent<UIWidget>(); return m_pWidget; } }

        void Awake()
        {
            // Missing references are only logged. The button handlers are attached only when the
            // buttons are set.
            m_pWidget = GetComponent<UIWidget>();
            if (m_pWidget == null) Debug.LogError("UIWidget component not found on gameObject:\n" + Tools.GetFullName(transform));

            if (m_pLblTitle == null) Debug.LogError("\"Title\" Label is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pBtnMinus == null) Debug.LogError("\"Minus\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
            else m_pBtnMinus.onClick.Add( new EventDelegate(OnMinusClick) );

            if (m_pBtnPlus == null) Debug.LogError("\"Plus\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
            else m_pBtnPlus.onClick.Add( new EventDelegate(OnPlusClick) );

            if (m_pMarksContainer == null) Debug.LogError("Level Marks Container is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pPrefabLvlMark == null) Debug.LogError("\"Level Mark\" Prefab is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pLblCost == null) Debug.LogError("\"Cost\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
        }

        public void Init(UIPanelSkills panel, SkillInfo si)
        {
            // With a null argument the call returns early and the earlier state stays.
            if (panel == null || si == null) return;

            m_pPanel = panel;
            m_pInfo = si;

            RebuildLvlMarks();
            UpdateLang();
        }

        public void Commit()
        {
            // Turns the picked marks into obtained marks, then writes the level. For example, with
            // player level 1 and selected level 3, marks 1 and 2 get the obtained sprite and the
            // Player field becomes 3.
            if (m_pPlayerLevel != m_pSelectedLevel)
            {
                for (int i = m_pPlayerLevel; i < m_pSelectedLevel; i++)
                    m_pLevels[i].spriteName = SPRITE_OBTAINED;
                
                SetPlayerLvl();
            }
            UpdateButtons();
        }

        public void Reset()
        {
            // Only this row's marks and selection change here; the antrazidol spent by OnPlusClick
            // is left as it is.
            if (m_pPlayerLevel != m_pSelectedLevel)
            {
                for (int i = m_pPlayerLevel; i < m_pSelectedLevel; i++)
                    m_pLevels[i].spriteName = SPRITE_FREE;
                
                m_pSelectedLevel = m_pPlayerLevel;
            }
            UpdateButtons();
            UpdateCost();
        }

        public void UpdateLang()
        {
            // The title comes from the translation key "skill." plus the skill id.
            if (m_pLblTitle != null) m_pLblTitle.text = Tr.T("skill." + m_pInfo.id);
        }

        void OnHover(bool over)
        {
            // Hover only acts on entering, and only once Init has set the panel.
            if (!over || m_pPanel == null) return;
            m_pPanel.SetDescription(m_pInfo);
        }

        void RebuildLvlMarks()
        {
            ClearLvlMarks();

            // Without a player the old marks are removed and no new ones are built.
            if (Player.instance == null) return;

            // A skill with no price levels hides its whole row.
            if (m_pInfo == null || m_pInfo.prices.Length == 0)
            {
                m_pLevels = null;
                NGUITools.SetActive(gameObject, false);
                return;
            }
            m_pLevels = new UISprite[m_pInfo.prices.Length];

            GetPlayerLvl();
            // The selection starts at the committed level, so nothing is picked and no cost is
            // owed.
            m_pSelectedLevel = m_pPlayerLevel;
            UpdateButtons();
            
            UpdateCost();

            // Shares the container width among the marks after subtracting the gaps, using integer
            // division. For example, a width of 100, spacing 2 and 4 prices give (100 - 6) / 4 =
            // 23, placing the marks at x = 0, 25, 50 and 75.
            int mark_width = (m_pMarksContainer.width - m_pMarksSpacing * (m_pInfo.prices.Length-1)) / m_pInfo.prices.Length;

            for (int i = 0; i < m_pInfo.prices.Length; i++)
            {
                UISprite mark = UITools.AddChild<UISprite>(m_pMarksContainer.gameObject, m_pPrefabLvlMark);

                mark.width = mark_width;
                mark.name = "Lvl" + (i + 1);
                mark.transform.localPosition = new Vector3((mark_width + m_pMarksSpacing) * i, 0, 0);

                if (m_pPlayerLevel <= i) mark.spriteName = SPRITE_FREE; // obtained lvls were added automaticly with sprite "StatusBar"

                m_pLevels[i] = mark;
            }
        }

        void ClearLvlMarks()
        {
            if (m_pLevels == null || m_pLevels.Length == 0) return;

            for (int i = 0; i < m_pLevels.Length; i++)
            {
                // Object.Destroy takes effect only later in the frame, so the mark is first moved
                // to the root to take it out of the container at once.
                m_pLevels[i].transform.parent = transform.root;
                Object.Destroy(m_pLevels[i].gameObject);
            }
        }

        void GetPlayerLvl()
        {
                 // Maps the skill id to the matching Player field; an unknown id gives level 0.
                 if (m_pInfo.id == "stealth")           m_pPlayerLevel = Player.instance.stealthSkill;
            else if (m_pInfo.id == "strength")          m_pPlayerLevel = Player.instance.strengthSkill;
            else if (m_pInfo.id == "endurance")         m_pPlayerLevel = Player.instance.enduranceSkill;
            else if (m_pInfo.id == "resistance")        m_pPlayerLevel = Player.instance.resistanceSkill;
            else if (m_pInfo.id == "luck")              m_pPlayerLevel = Player.instance.luckSkill;
            else if (m_pInfo.id == "unarmed")           m_pPlayerLevel = Player.instance.unarmedSkill;
            else if (m_pInfo.id == "melee_weapon")      m_pPlayerLevel = Player.instance.meleeWeaponSkill;
            else if (m_pInfo.id == "firearm_weapon")    m_pPlayerLevel = Player.instance.firearmWeaponSkill;
            else if (m_pInfo.id == "tech_weapon")       m_pPlayerLevel = Player.instance.techWeaponSkill;
            else if (m_pInfo.id == "bio_weapon")        m_pPlayerLevel = Player.instance.bioWeaponSkill;
            else if (m_pInfo.id == "explosives")        m_pPlayerLevel = Player.instance.explosivesSkill;
            else if (m_pInfo.id == "armor")             m_pPlayerLevel = Player.instance.armorSkill;
            else if (m_pInfo.id == "intelligence")      m_pPlayerLevel = Player.instance.intelligenceSkill;
            else if (m_pInfo.id == "crafting")          m_pPlayerLevel = Player.instance.craftingSkill;
            else if (m_pInfo.id == "lockpick")          m_pPlayerLevel = Player.instance.picklockSkill;
            else if (m_pInfo.id == "vision")            m_pPlayerLevel = Player.instance.visionSkill;
            else if (m_pInfo.id == "hearing")           m_pPlayerLevel = Player.instance.hearingSkill;
            else if (m_pInfo.id == "gathering")         m_pPlayerLevel = Player.instance.gatheringSkill;
            else if (m_pInfo.id == "building")          m_pPlayerLevel = Player.instance.buildingSkill;
            else m_pPlayerLevel = 0;
        }

        void SetPlayerLvl()
        {
            // The Player fields take a byte, and the cast keeps only the low 8 bits of the level.
            byte lvl = (byte)m_pSelectedLevel;

                 if (m_pInfo.id == "stealth")           Player.instance.stealthSkill = lvl;
            else if (m_pInfo.id == "strength")          Player.instance.strengthSkill = lvl;
            else if (m_pInfo.id == "endurance")         Player.instance.enduranceSkill = lvl;
            else if (m_pInfo.id == "resistance")        Player.instance.resistanceSkill = lvl;
            else if (m_pInfo.id == "luck")              Player.instance.luckSkill = lvl;
            else if (m_pInfo.id == "unarmed")           Player.instance.unarmedSkill = lvl;
            else if (m_pInfo.id == "melee_weapon")      Player.instance.meleeWeaponSkill = lvl;
            else if (m_pInfo.id == "firearm_weapon")    Player.instance.firearmWeaponSkill = lvl;
            else if (m_pInfo.id == "tech_weapon")       Player.instance.techWeaponSkill = lvl;
            else if (m_pInfo.id == "bio_weapon")        Player.instance.bioWeaponSkill = lvl;
            else if (m_pInfo.id == "explosives")        Player.instance.explosivesSkill = lvl;
            else if (m_pInfo.id == "armor")             Player.instance.armorSkill = lvl;
            else if (m_pInfo.id == "intelligence")      Player.instance.intelligenceSkill = lvl;
            else if (m_pInfo.id == "crafting")          Player.instance.craftingSkill = lvl;
            else if (m_pInfo.id == "lockpick")          Player.instance.picklockSkill = lvl;
            else if (m_pInfo.id == "vision")            Player.instance.visionSkill = lvl;
            else if (m_pInfo.id == "hearing")           Player.instance.hearingSkill = lvl;
            else if (m_pInfo.id == "gathering")         Player.instance.gatheringSkill = lvl;
            else if (m_pInfo.id == "building")          Player.instance.buildingSkill = lvl;
            else return;

            // Reached only for a known id. For an unknown id, m_pPlayerLevel keeps its old value.
            m_pPlayerLevel = m_pSelectedLevel;
        }

        public void UpdateButtons()
        {
            if (m_pInfo == null)
            {
                m_pBtnMinus.isEnabled = false;
                m_pBtnPlus.isEnabled = false;
                return;
            }

            // Minus is enabled only above the committed level. Plus needs enough antrazidol for
            // the next price and a level still left; at the top GetCost gives -1, so the length
            // check is what disables plus there.
            m_pBtnMinus.isEnabled = m_pSelectedLevel > m_pPlayerLevel;
            m_pBtnPlus.isEnabled = m_pPanel != null && m_pPanel.antrazidol >= GetCost() && m_pSelectedLevel < m_pInfo.prices.Length;
        }

        void OnPlusClick()
        {
            // The button conditions are checked again here, so a click that arrives after the
            // state changed does nothing.
            if (m_pInfo == null || m_pPanel == null || m_pPanel.antrazidol < GetCost() || m_pSelectedLevel >= m_pInfo.prices.Length) return;

            // For example, with prices {5, 10, 20}, selected level 1 and antrazidol 12, it pays
            // 10, mark 1 gets the selected sprite, the selection becomes 2 and the cost label
            // shows 20.
            m_pPanel.antrazidol -= GetCost();
            if (m_pLevels != null && m_pLevels.Length > m_pSelectedLevel && m_pLevels[m_pSelectedLevel] != null)
                m_pLevels[m_pSelectedLevel].spriteName = SPRITE_SELECTED;
            m_pSelectedLevel++;

            // The buttons are refreshed through the panel because the shared antrazidol total has
            // changed.
            m_pPanel.UpdateButtons();
            UpdateCost();
        }

        void OnMinusClick()
        {
            if (m_pPanel == null || m_pSelectedLevel <= m_pPlayerLevel) return;

            // The selection is lowered first, so GetCost returns the price of the level being
            // given back. Selected level 2 becomes 1 and prices[1] is refunded.
            m_pSelectedLevel--;
            m_pPanel.antrazidol += GetCost();
            if (m_pLevels != null && m_pSelectedLevel >= 0 && m_pLevels.Length > m_pSelectedLevel && m_pLevels[m_pSelectedLevel] != null)
                m_pLevels[m_pSelectedLevel].spriteName = SPRITE_FREE;

            m_pPanel.UpdateButtons();
            UpdateCost();
        }

        void UpdateCost()
        {
            if (m_pLblCost == null || m_pInfo == null || m_pLevels == null) return;

            int cost = GetCost();

            // When every level is selected, GetCost returns -1 and the label is left empty.
            m_pLblCost.text = (cost >= 0) ? cost.ToString() : string.Empty;
        }

        int GetCost()
        {
            // Level n is bought at prices[n], so the selected level itself is the index of the
            // next price.
            return (m_pSelectedLevel < m_pInfo.prices.Length) ? m_pInfo.prices[m_pSelectedLevel] : -1;
        }

    } // !class : UISkill

} // !namespace fs : Falling Skies
