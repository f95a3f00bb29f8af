/*
 * Builds one journal entry: a name label and a container of stacked paragraphs and images cut from
 * the entry's text. Init clears the container, splits the text at the tag positions reported by
 * StringTools.ReplaceTags, and lays the pieces out top-down through AddParagraph and AddImage.
 * Both helpers share m_pYCursor as the running height. OnFold shows "+" or "-" depending on the
 * container's alpha.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class UIJournalRecord : MonoBehaviour
    {
        #region Fields

        [SerializeField] private UILabel        m_pLblName;             /// Текст с названием темы.
        [SerializeField] private UILabel        m_pLabelPlusMinus;      /// Текст с плюсом или минусом для обозначения открытости темы.
        [SerializeField] private UIWidget       m_pTextContainer;       /// Контейнер для параграфов с текстом для темы.
        [SerializeField] private UILabel        m_pPrefabText;          /// Префаб параграфа.
        [SerializeField] private UITexture      m_pPrefabImage;         /// Префаб для картинок.
        [SerializeField] private int            m_pPadding = 20;        /// Расстояние между абзацами и картинками.
        /// <summary>
        /// Running height in pixels of the laid-out content. Each new child is placed at minus this
        /// value and then adds its own height to it.
        /// </summary>
        private int m_pYCursor;

        #endregion // Fields

        #region Methods

        public void OnFold()
        {
            if (m_pTextContainer != null && m_pLabelPlusMinus != null)
                m_pLabelPlusMinus.text = m_pTextContainer.alpha == 0 ? "+" : "-";
        }

        /// <summary>
        /// Устанавливает текстовое содержимое записи.
        /// </summary>
        /// <param name="name">Название параграфа в дневнике.</param>
        /// <param name="text">Текст с вставками.</param>
        public void Init(string name, string text)
        {
            // Any missing inspector reference, or an empty name, leaves the record unchanged.
            if (m_pLblName == null || m_pTextContainer == null || m_pPrefabText == null || m_pPrefabImage == null || string.IsNullOrEmpty(name))
                return;

            m_pLblName.text = name;
            Tools.DestroyAllChilds(m_pTextContainer);
            m_pYCursor = 0;

            if (string.IsNullOrEmpty(text))
            {
                m_pTextContainer.height = 0;
                return;
            }

            var Substitutes = new List<Pair<string, int>>();
            // Each substitute's first value is used as a texture path, and its second as a
            // character offset into the returned text where that image goes.
            text            = StringTools.ReplaceTags(text, out Substitutes);

            int sStart = 0;

            for (int i = 0; i < Substitutes.Count; i++)
            {
                var s = Substitutes[i];

                // Text before the offset becomes a paragraph. Equal offsets add consecutive images
                // with no empty paragraph between them.
                if (s.second > sStart)
                    AddParagraph(text.Substring(sStart, s.second - sStart));

                AddImage(s.first);

                sStart = s.second;
            }

            if (sStart < text.Length)
                AddParagraph(text.Substring(sStart));

            // For example, a 40-pixel paragraph followed by a 100-pixel image with padding 20
            // gives positions 0 and -60 and a container height of 160.
            m_pTextContainer.height = m_pYCursor;
        }

        /// <summary>
        /// Добавляет новый параграф.
        /// </summary>
        /// <param name="text">Текст параграфа.</param>
        private void AddParagraph(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var uTxt = UITools.AddChild<UILabel>(m_pTextContainer.gameObject, m_pPrefabText);

            if (uTxt == null)
                return;

            // Padding goes only between items, never above the first one.
            if (m_pYCursor != 0)
                m_pYCursor += m_pPadding;

            uTxt.name              = m_pYCursor + "_label";
            uTxt.text              = text;
            uTxt.transform.localPosition = new Vector3(0, -m_pYCursor, 0);
            m_pYCursor += uTxt.height;
        }

        /// <summary>
        /// Добавляет картинку.
        /// </summary>
        /// <param name="tPath">Путь к текстуре.</param>
        private void AddImage(string tPath)
        {
            if (string.IsNullOrEmpty(tPath))
                return;

            // A path that loads no texture is skipped and takes no vertical space.
            var tTexture = Resources.Load(tPath) as Texture;

            if (tTexture == null)
                return;

            var uTx = UITools.AddChild<UITexture>(m_pTextContainer.gameObject, m_pPrefabImage);

            if (uTx == null)
                return;

            if (m_pYCursor != 0)
                m_pYCursor += m_pPadding;

            uTx.name              = m_pYCursor + "_texture";
            // The image widget takes the texture's own pixel size.
            uTx.width             = tTexture.width;
            uTx.height            = tTexture.height;
            uTx.mainTexture       = tTexture;
            uTx.transform.localPosition = new Vector3(0, -m_pYCursor, 0);
            m_pYCursor += uTx.height;
        }

        #endregion // Methods
    }
}
