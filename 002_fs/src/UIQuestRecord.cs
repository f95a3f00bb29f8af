/*
 * Builds one quest entry in the journal: a name label, a background tint, and a container holding
 * each objective's text split into paragraphs and images. Init colours the record by whether the
 * quest is finished, clears the container, and calls AddBlock for every objective. All blocks
 * stack through AddParagraph and AddImage on the shared m_pYCursor, and the final cursor value
 * becomes the container height. OnFold reports "+" or "-" from the container's alpha.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class UIQuestRecord : MonoBehaviour
    {
        #region Fields

        [SerializeField] private UILabel    m_pLblName;             /// Текст с названием квеста.
        [SerializeField] private UILabel    m_pLabelPlusMinus;      /// Текст с плюсом или минусом для обозначения открытости цели.
        [SerializeField] private UIWidget   m_pTextContainer;       /// Контейнер для параграфов с текстом для цели.
        [SerializeField] private UILabel    m_pPrefabText;          /// Префаб параграфа.
        [SerializeField] private UITexture  m_pPrefabImage;         /// Префаб для картинок.
        [SerializeField] private int        m_pPadding = 20;        /// Расстояние между абзацами и картинками.

        /// <summary>
        /// Background tint for a quest that is still running; m_pColorFinished greys it out once
        /// the quest is finished.
        /// </summary>
        private Color    m_pColorActive     = new Color(129 / 255.0f, 182 / 255.0f, 107 / 255.0f);
        private Color    m_pColorFinished   = new Color(0.2f, 0.2f, 0.2f);

        /// <summary>
        /// Running height in pixels of everything laid out so far, reset to 0 by Init.
        /// </summary>
        private int      m_pYCursor;
        private UISprite m_pBackground;

        #endregion // Fields

        #region Methods

        public void OnFold()
        {
            if (m_pTextContainer != null && m_pLabelPlusMinus != null)
                m_pLabelPlusMinus.text = m_pTextContainer.alpha == 0 ? "+" : "-";
        }

        /// <summary>
        /// Устанавливает текстовое содержимое квеста и его целей.
        /// </summary>
        public void Init(Quest q)
        {
            // Any missing inspector reference, or a null quest, leaves the record as it was.
            if (m_pLblName == null || m_pTextContainer == null || m_pPrefabText == null || m_pPrefabImage == null || q == null)
                return;

            if (m_pBackground == null)
                m_pBackground = GetComponent<UISprite>();

            if(m_pBackground != null)
                m_pBackground.color = q.isFinished ? m_pColorFinished : m_pColorActive;

            m_pLblName.text  = q.name;
            // Finished quests show a light grey name, and active ones show a black name.
            m_pLblName.color = q.isFinished ? new Color(0.7f, 0.7f, 0.7f) : Color.black;

            Tools.DestroyAllChilds(m_pTextContainer);
            m_pYCursor = 0;

            // A quest with no objectives collapses the container to zero height.
            if (q.count == 0)
            {
                m_pTextContainer.height = 0;
                return;
            }

            for (int i = 0; i < q.count; i++)
                AddBlock(q[i]);

            // Padding is also added between items from different blocks, so blocks are spaced the
            // same way as paragraphs.
            m_pTextContainer.height = m_pYCursor;
        }
        /// <summary>
        /// Добавляет блок с информацией о цели.
        /// </summary>
        private void AddBlock(ObjectiveBlock b)
        {
            if (b == null)
                return;

            List<Pair<string, int>> Substitutes;
            // A block shows its success text only when it is both finished and successful;
            // otherwise it shows its description.
            string text = StringTools.ReplaceTags(b.isFinished && b.isSuccessful ? b.successText : b.description, out Substitutes);
            int sStart = 0;

            for (int i = 0; i < Substitutes.Count; i++)
            {
                var s = Substitutes[i];

                if (s.second > sStart)
                {
                    var l = AddParagraph(text.Substring(sStart, s.second - sStart));

                    // Paragraphs of any block not marked successful are greyed, including
                    // objectives still in progress.
                    if (!b.isSuccessful)
                        l.color = new Color(0.7f, 0.7f, 0.7f);
                }

                // Text up to each offset reported by ReplaceTags becomes a paragraph, and the
                // image at that texture path follows it.
                AddImage(s.first);

                sStart = s.second;
            }

            if (sStart < text.Length)
            {
                var l = AddParagraph(text.Substring(sStart));

                if (!b.isSuccessful)
                    l.color = new Color(0.7f, 0.7f, 0.7f);
            }
        }

        /// <summary>
        /// Добавляет новый параграф.
        /// </summary>
        /// <param name="text">Текст параграфа.</param>
        /// <returns>null - если не удалось создать лейбл, UILabel - обновленный лейбл.</returns>
        private UILabel AddParagraph(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            var uTxt = UITools.AddChild<UILabel>(m_pTextContainer.gameObject, m_pPrefabText);

            if (uTxt == null)
                return null;

            // No padding is added above the very first item in the container.
            if (m_pYCursor != 0)
                m_pYCursor += m_pPadding;

            uTxt.name              = m_pYCursor + "_label";
            uTxt.text              = text;
            uTxt.transform.localPosition = new Vector3(0, -m_pYCursor, 0);
            m_pYCursor += uTxt.height;

            return uTxt;
        }

        /// <summary>
        /// Добавляет картинку.
        /// </summary>
        /// <param name="tPath">Путь к текстуре.</param>
        private void AddImage(string tPath)
        {
            if (string.IsNullOrEmpty(tPath))
                return;

            // A path that loads no texture adds nothing and leaves the cursor unchanged.
            var tTexture = Resources.Load(tPath) as Texture;

            if (tTexture == null)
                return;

            var uTx = UITools.AddChild<UITexture>(m_pTextContainer.gameObject, m_pPrefabImage);

            if (uTx == null)
                return;

            if (m_pYCursor != 0)
                m_pYCursor += m_pPadding;

            uTx.name              = m_pYCursor + "_texture";
            uTx.width             = tTexture.width;
            uTx.height            = tTexture.height;
            uTx.mainTexture       = tTexture;
            uTx.transform.localPosition = new Vector3(0, -m_pYCursor, 0);
            // For example, a 30-pixel label followed by a 64-pixel image with padding 20 ends the
            // cursor at 114.
            m_pYCursor += uTx.height;
        }

        #endregion // Methods
    }
}
