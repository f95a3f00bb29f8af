/*
 * Button for a manual topic that builds and refreshes child buttons for its subtopics from a
 * prefab, recursively, and records which topic is selected. Subtopic buttons are kept in a
 * dictionary keyed by the hash of their id. A second Init therefore reuses existing buttons and
 * creates new ones only for unseen ids. Selection is a static slot shared by every instance;
 * clicking a button that has a topic sets it and raises the static OnSelect event.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class UIManualTopic : MonoBehaviour
    {
        #region Delegates

        /// <summary>
        /// Static and raised with no argument on any change of the shared selection; handlers read
        /// selected.
        /// </summary>
        public static event EventDelegate.Callback OnSelect;

        #endregion // Delegates

        #region Fields

        [SerializeField] private UILabel     m_pLabelPlusMinus;  /// Текст с плюсом или минусом для обозначения открытости темы.
        [SerializeField] private UILabel     m_pLabelName;       /// Название темы.
        [SerializeField] private UIGrid      m_pSubtopicsList;   /// Контейнер-список подтем.
        [SerializeField] private UIPlayTween m_pPlayTween;       /// Проигрыватель для анимации открытия/закрытия темы.
        [SerializeField] private UIManualTopic m_pSubtopicPrefab;/// Префаб для подтем.

        private ManualTopic m_pTopic;
        /// <summary>
        /// Keyed by the hash code of each ManualTopic id, and filled only by AddSubTopic.
        /// </summary>
        private Dictionary<int, UIManualTopic> m_pSubTopics = new Dictionary<int, UIManualTopic>();

        #endregion // Fields

        #region MonoBehaviour

        private void OnDestroy()
        {
            // Clears the shared selection without raising OnSelect.
            if (s_selected == this)
                s_selected = null;
        }

        private void OnClick()
        {
            if (m_pTopic != null)
                selected = this;
        }

        #endregion // MonoBehaviour

        #region Methods

        public void UpdateLang()
        {
            // Passes the call down to every child topic button.
            foreach (var subTopic in m_pSubTopics.Values)
                subTopic.UpdateLang();
        }

        public void OnFold()
        {
            if (m_pSubtopicsList != null && m_pLabelPlusMinus != null)
                m_pLabelPlusMinus.text = Tools.EqualFloat(m_pSubtopicsList.transform.localScale.y, 1) ? "-" : "+";
        }

        /// <summary>
        /// Инициализирует дизайн кнопки по имеющейся теме и создает кнопки для дочерних тем.
        /// </summary>
        public void Init(ManualTopic mt)
        {
            if (mt == null)
                return;

            m_pTopic = mt;

            if (m_pLabelName != null)
                m_pLabelName.text = mt.name;

            // An empty dictionary means no buttons have been built yet, so any children already
            // under the list are removed before new ones are created.
            if (m_pSubTopics.Count == 0)
            {
                Tools.DestroyAllChilds(m_pSubtopicsList);

                if (m_pTopic.subtopics.Count > 0)
                {
                    var pTempList = m_pTopic.subtopics;

                    for (int i = 0; i < pTempList.Count; i++)
                        AddSubTopic(pTempList[i]);
                }
                else
                {
                    // A topic without subtopics cannot fold, so its tween is disabled and the
                    // plus/minus label is hidden.
                    if (m_pPlayTween != null)
                        m_pPlayTween.enabled = false;

                    if (m_pLabelPlusMinus != null)
                        NGUITools.SetActive(m_pLabelPlusMinus.gameObject, false);
                }
            }
            else
            {
                UIManualTopic uitopic;

                var pTempList = m_pTopic.subtopics;

                for (int i = 0; i < pTempList.Count; i++)
                {
                    // On later builds, each subtopic is looked up by its id hash, and Init is
                    // re-run on the existing button, which also refreshes that button's own
                    // children.
                    if (m_pSubTopics.TryGetValue(pTempList[i].id.GetHashCode(), out uitopic))
                        uitopic.Init(pTempList[i]);
                    else
                        AddSubTopic(pTempList[i]);
                }
            }
        }

        /// <summary>
        /// Устанавливает текущую кнопку выбранной.
        /// </summary>
        public void SetSelected()
        {
            selected = this;
        }

        /// <summary>
        /// Добавляет новую кнопку-подтему.
        /// </summary>
        /// <param name="mt">Подтема.</param>
        private void AddSubTopic(ManualTopic mt)
        {
            if (m_pSubtopicPrefab == null || m_pSubtopicsList == null || mt == null)
                return;
                
            var gObj = NGUITools.AddChild(m_pSubtopicsList.gameObject, m_pSubtopicPrefab.gameObject);
            // The child count already includes the new object, so the first subtopic is named from
            // 1, passed through UITools.AddZeroes with 2.
            gObj.name = UITools.AddZeroes(m_pSubtopicsList.transform.childCount, 2);

            var topic   = gObj.GetComponent<UIManualTopic>();
            topic.Init(mt);
            // Dictionary.Add throws if two subtopics share an id hash.
            m_pSubTopics.Add(mt.id.GetHashCode(), topic);
        }

        #endregion // Methods

        #region Properties

        public string id
        {
            get { return m_pTopic == null ? string.Empty : m_pTopic.id; }
        }

        public string topicName
        {
            get { return m_pTopic == null ? string.Empty : m_pTopic.name; }
        }

        public string text
        {
            get { return m_pTopic == null ? string.Empty : m_pTopic.text; }
        }

        #endregion // Properties

        #region Static Properties

        private static UIManualTopic s_selected = null;

        public static UIManualTopic selected
        {
            get { return s_selected; }
            private set
            {
                // Selecting the current topic again raises nothing.
                if (s_selected == value)
                    return;

                s_selected = value;

                OnSelect();
            }
        }

        #endregion // static Properties
    }
}
