/*
 * Shows a paused, scrollable hint looked up by id, made of a caption and a body. The body is split
 * at image tags into text labels and textures, stacked down a container. A running Y cursor places
 * each piece and sets the container height, and the scroll view is then reset. UpdateLang
 * re-labels the window and rebuilds the last hint in the new language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public class WindowHint : UIWindow
    {
        /*Variables*/

        [SerializeField] private UILabel m_pPrefabText = null;
        [SerializeField] private UITexture m_pPrefabImage = null;
        [SerializeField] private UILabel m_pLabelHint = null;
        [SerializeField] private UILabel m_pLabelCaption = null;
        [SerializeField] private UILabel m_pLabelClose = null;

        [SerializeField] private UIScrollView m_pScrollView = null;
        private UIPanel m_pScrollPanel = null;

        [SerializeField] private UIWidget m_pContainer = null;

        [SerializeField] private int m_pPadding = 20;

        /// <summary>
        /// Height in pixels used so far in the container. Each new piece is placed at minus this
        /// value.
        /// </summary>
        private int m_pYCursor = 0;

        /// <summary>
        /// Remembered even when the lookup fails, so a language change retries the same id.
        /// </summary>
        private String m_pLastHintID = String.Empty;

        /*METHODS*/

        protected override void Awake()
        {
            if (m_pPrefabText == null)
                Debug.LogError("\"Text\" Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pPrefabImage == null)
                Debug.LogError("\"Image\" Prefab is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pLabelHint == null)
                Debug.LogError("\"HINT\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pLabelCaption == null)
                Debug.LogError("\"Caption\" Label is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pLabelClose == null)
                Debug.LogError("\"Close\" Label is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pScrollView == null)
                Debug.LogError("ScrollView is not set in inspector!\n" + Tools.GetFullName(transform));
            else
                m_pScrollPanel = m_pScrollView.GetComponent<UIPanel>();

            if (m_pContainer == null)
                Debug.LogError("\"Container\" Widget is not set in inspector!\n" + Tools.GetFullName(transform));

            base.Awake();

            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Update()
        {
            // Pauses the game every frame while the window updates, so a resume from elsewhere is
            // undone on the next frame.
            if (!CoreManager.isPaused)
                CoreManager.Pause();

            base.Update();
        }

        public bool ShowHint(String hintID)
        {
            if (String.IsNullOrEmpty(hintID))
                return false;

            m_pLastHintID = hintID;

            String text = InfoManager.GetHint(m_pLastHintID);
            if (String.IsNullOrEmpty(text))
                return false;

            // The caption is looked up under the id plus "_NAME". Without it, the two-string
            // overload returns false and nothing is shown.
            return ShowHint(InfoManager.GetHint(m_pLastHintID + "_NAME"), text);
        }

        public bool ShowHint(String caption, String hintText)
        {
            if (String.IsNullOrEmpty(caption) ||
                m_pContainer == null ||
                m_pScrollView == null || m_pPrefabText == null || m_pPrefabImage == null || m_pContainer == null)
                return false;

            if (!isOpened)
                Open();

            List<Pair<String, int>> l = new List<Pair<String, int>>();

            if (m_pLabelCaption != null)
            {
                // Tags in the caption are stripped. The image list from the caption is discarded,
                // because the body call below overwrites it.
                caption = StringTools.ReplaceTags(caption, out l);
                m_pLabelCaption.text = caption;
            }

            Tools.DestroyAllChilds(m_pContainer);
            m_pYCursor = 0;

            // ReplaceTags returns the text without tags and a list of image paths with their
            // character positions. Text before each position becomes a paragraph, then the image
            // follows. Two images at the same position produce no empty paragraph between them.
            hintText = StringTools.ReplaceTags(hintText, out l);
            int lastTag = 0;
            for(int i = 0; i < l.Count; ++i)
            {
                Pair<String, int> p = l[i];
                if (p.second > lastTag)
                    AddParagraph(hintText.Substring(lastTag, p.second - lastTag));
                AddImage(p.first);
                lastTag = p.second;
            }
            if (lastTag < hintText.Length)
                AddParagraph(hintText.Substring(lastTag));

            m_pContainer.height = m_pYCursor;

            // The container's collider is active only when the content is taller than the visible
            // panel.
            m_pContainer.GetComponent<Collider>().enabled = (m_pContainer.height > m_pScrollPanel.height);

            m_pScrollView.ResetPosition();

            return true;
        }

        private void AddParagraph(String text)
        {
            if (String.IsNullOrEmpty(text))
                return;

            UILabel p = UITools.AddChild<UILabel>(m_pContainer.gameObject, m_pPrefabText);
            if (p == null)
                return;

            // Padding goes only between pieces. With padding 20, a 40 px label at 0 and a 100 px
            // image at 60 leave the cursor at 160.
            if (m_pYCursor != 0)
                m_pYCursor += m_pPadding;

            p.name = m_pYCursor + "_label";
            p.text = text;
            p.transform.localPosition = new Vector3(0, -m_pYCursor, 0);

            m_pYCursor += p.height;
        }

        private void AddImage(String tPath)
        {
            if (String.IsNullOrEmpty(tPath))
                return;

            // The path is loaded from Resources. A missing or non-texture asset is skipped with no
            // gap.
            Texture t = Resources.Load(tPath) as Texture;
            if (t == null)
                return;

            UITexture r = UITools.AddChild<UITexture>(m_pContainer.gameObject, m_pPrefabImage);
            if (r == null)
                return;

            if (m_pYCursor != 0)
                m_pYCursor += m_pPadding;

            r.name = m_pYCursor + "_texture";
            // The image is shown at the texture's own pixel size.
            r.width = t.width;
            r.height = t.height;
            r.mainTexture = t;
            r.transform.localPosition = new Vector3(0, -m_pYCursor, 0);

            m_pYCursor += r.height;
        }

        public override void UpdateLang()
        {
            if (m_pLabelHint != null)
                m_pLabelHint.text = Tr.T("ui.hint.hint");

            if (m_pLabelClose != null)
                m_pLabelClose.text = Tr.T("ui.hint.close");

            // Rebuilds the open hint so its caption and body use the new language.
            if (!m_pLastHintID.IsEmpty())
                ShowHint(m_pLastHintID);
        }
    }
}
