/*
 * Button for one building on the craft panel that shows the construction's name and tracks which
 * building is selected. Selection is one static slot shared by all instances, and a click writes
 * to it. The setter re-enables the buttons of the previously selected object, disables those of
 * the new one, and then raises the static SelectionChanged event. Init must run before UpdateLang,
 * because the label text comes from the stored ConstructionInfo.
 */
using UnityEngine;

namespace fs
{
    /// <summary>
    /// Скрипт для кнопок со строениями на панели крафта.
    /// </summary>
    public class UIBuilding : MonoBehaviour, System.IComparable<UIBuilding>
    {
        #region Delegates

        /// <summary>
        /// Static, so subscribers hear about a change on any building button. It is raised only
        /// through OnSelectionChange.
        /// </summary>
        public static event EventDelegate.Callback SelectionChanged;

        #endregion // Delegates

        #region Fields

        [SerializeField] private UIButton m_pButton;    /// Компонент кнопки.
        [SerializeField] private UILabel  m_pLabelName; /// Текст с названием строения.

        private ConstructionInfo m_pConstructionInfo;

        #endregion // Fields

        #region MonoBehaviour

        private void Start()
        {
            if (m_pButton == null)
                Debug.LogError("UIButton component is not set in inspector!\n" + Tools.GetFullName(transform));
        }

        private void OnDestroy()
        {
            // Clears the shared selection when the selected button is destroyed, without raising
            // SelectionChanged.
            if (s_selected == this)
                s_selected = null;
        }

        /// <summary>
        /// NGUI click message. Assigning the already selected button again is ignored by the
        /// setter.
        /// </summary>
        private void OnClick()
        {
            selected = this;
        }
        #endregion // MonoBehaviour

        #region IComparable

        public int CompareTo(UIBuilding other)
        {
            if (other == null || other.m_pLabelName == null)
                return 1;

            if (m_pLabelName == null)
                return -1;

            return m_pLabelName.text.CompareTo(other.m_pLabelName.text);
        }

        #endregion // IComparable

        #region Methods

        /// <summary>
        /// Устанавливает компоненты по данным о строении.
        /// </summary>
        public bool Init(ConstructionInfo info)
        {
            if (info == null)
                return false;

            m_pConstructionInfo = info;
            // Renames the game object after the construction id passed through UITools.AddZeroes
            // with a width of 3.
            name = UITools.AddZeroes(info.id, 3);
            UpdateLang();
            return true;
        }

        public void UpdateLang()
        {
            if (m_pLabelName != null)
                m_pLabelName.text = m_pConstructionInfo.name;
        }

        public override string ToString()
        {
            return "UIBuilding: " + (constructionInfo == null ? "witout ConstructionInfo" : constructionInfo.name);
        }

        #endregion // Methods

        #region Properties

        public ConstructionInfo constructionInfo
        {
            get { return m_pConstructionInfo; }
        }

        public UIButton button
        {
            get { return m_pButton; }
        }

        #endregion // Properties

        #region Static Properties

        private static UIBuilding s_selected = null;

        public static UIBuilding selected
        {
            get { return s_selected; }
            set
            {
                // Reselecting the current button does nothing and raises no event.
                if (s_selected == value)
                    return;

                if (s_selected != null)
                    UITools.SetAllButtonsState(s_selected.gameObject, true);

                s_selected = value;

                if (s_selected != null)
                    UITools.SetAllButtonsState(s_selected.gameObject, false);

                OnSelectionChange();
            }
        }

        #endregion // Static Properties

        #region Static Methods

        private static void OnSelectionChange()
        {
            if (SelectionChanged != null)
                SelectionChanged();
        }

        #endregion // static Methods
    }
}
