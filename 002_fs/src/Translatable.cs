/*
 * Applies localized text to UI labels. Translatable is a base with an empty UpdateLang hook, and
 * UITranslator keeps a list of tag and label pairs. UITranslator links itself to the UI manager on
 * Awake. On Start it drops pairs whose label is gone, then fills every remaining label with the
 * translation of its tag. When game settings are applied, it refreshes only if the current
 * language differs from the one it last applied.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace fs
{
    public abstract class Translatable : CoreObject
    {
        public virtual void UpdateLang()
        {
        }
    }

    /// <summary>
    /// Ui translator
    /// </summary>
    [AddComponentMenu("CyroZo/UI/Translator", 18)]
    public sealed class UITranslator : Translatable
    {
        [SerializeField]
        List<TextElement> _textElements = new List<TextElement>();

        /// <summary>
        /// Set by UpdateLang and compared in OnApplySettings, so repeated game-settings
        /// notifications with an unchanged language do no work.
        /// </summary>
        string m_pPreviousLang = string.Empty;

        protected override void Awake()
        {
            base.Awake();

            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Start()
        {
            base.Start();

            ClearEmpty();
            UpdateLang();
        }

        public override bool OnApplySettings(SettingsType settingsType, Value settings) {
            if (settingsType == SettingsType.Game)
            {
                if (m_pPreviousLang != Game.language)
                    UpdateLang();
            }

            // Returns true for every settings type, including the ones it ignores.
            return true;
        }

        /// <summary>
        /// Add ui text
        /// </summary>
        public bool Add(string tag, UILabel ui)
        {
            // A null label or empty tag is rejected. Duplicates are not checked, so the same pair
            // can be added twice and will be translated twice.
            if (ui == null || string.IsNullOrEmpty(tag))
                return false;

            _textElements.Add(new TextElement(tag, ui));

            return true;
        }

        public override void UpdateLang()
        {
            // Without a core manager nothing is translated and m_pPreviousLang keeps its old
            // value, so the next game-settings change will try again.
            if (CoreManager.instance == null)
                return;

            m_pPreviousLang = Game.language;

            for (int i = 0; i < _textElements.Count; i++)
            {
                if (_textElements[i].ui != null)
                {
                    _textElements[i].ui.text = Tr.T(_textElements[i].tag);
                }
            }
        }

        /// <summary>
        /// Clear elements from empty refs
        /// </summary>
        void ClearEmpty()
        {
            if (_textElements.Count == 0)
                return;

            List<TextElement> list = new List<TextElement>(_textElements.Count);

            for (int i = 0; i < _textElements.Count; i++)
            {
                if (_textElements[i].ui != null)
                {
                    list.Add(_textElements[i]);
                }
            }

            _textElements = list;
        }

        #region Properties

        public override int objectType
        {
            get { return Types.UI_TRANSLATOR; }
        }

        #endregion

        #region Nested class

        [System.Serializable]
        public class TextElement
        {
            [SerializeField]
            UILabel _ui;
            [SerializeField]
            string _tag;

            public TextElement(string tag, UILabel ui)
            {
                _tag = tag;
                _ui = ui;
            }

            public UILabel ui
            {
                get { return _ui; }
            }

            public string tag
            {
                get { return _tag; }
            }
        }

        #endregion
    }
}
