/*
 * Fills a dropdown with the native names of the languages from InfoManager.availableLanguages and
 * selects the entry whose id matches Game.language. When the player picks another entry,
 * Game.language is set to that entry's id and Game.Apply is called. The component removes itself
 * in Awake when no UIPopupList is assigned or found on the same object.
 */
using UnityEngine;
using alrato;
using System.Collections;
using System.Collections.Generic;
using alrato;

namespace fs
{
    public class UILangSelector : MonoBehaviour
    {
        [SerializeField]
        public UIPopupList m_pDropDown;

        [SerializeField]
        private WindowMenuPopup m_pConfirmPrefab;

        private Dictionary<string, LangInfo> m_pAvailableLangs;
        private string m_pPreviousLang = string.Empty;


        private void Awake()
        {
            if (m_pDropDown == null)
                m_pDropDown = transform.GetComponent<UIPopupList>();

            if (m_pDropDown == null)
            {
                Debug.LogWarning("\"UILangSelector\" component of \"" + transform.GetFullName() + "\" GameObject never used (UIPopupList component not found)");
                Destroy(this);
                return;
            }
        }

        private void Start()
        {
            // FillList reads this dictionary, so it has to be loaded first; the change handler is
            // attached only after the list is filled.
            m_pAvailableLangs = InfoManager.availableLanguages;
            FillList();

            if (m_pDropDown != null)
                m_pDropDown.onChange.Add(new EventDelegate(OnChange));
        }

        public void FillList()
        {
            m_pDropDown.items.Clear();
            bool set = false;

            foreach (var item in m_pAvailableLangs.Values)
            {
                m_pDropDown.items.Add(item.nativeName);

                // Only the first language with the current id is selected; if none matches, the
                // dropdown value is not changed here.
                if (!set && Game.language == item.id)
                {
                    set = true;
                    m_pDropDown.value = m_pDropDown.items[m_pDropDown.items.Count - 1];
                }
            }
        }

        private void OnChange()
        {
            // Matches by native name, so the first language with that name wins, and a value
            // matching none changes nothing.
            foreach (var item in m_pAvailableLangs.Values)
            {
                if (item.nativeName == m_pDropDown.value)
                {
                    Game.language = item.id;
                    Game.Apply();
                    break;
                }
            }
        }

        private IEnumerator OpenSaveChangesWindow()
        {
            if (m_pDropDown == null || m_pConfirmPrefab == null)
                yield break;

            m_pConfirmPrefab.BoolClose += CloseSaveChangesWindow;

            float timer = 15f;
            string text = Tr.T("ui.message.want_keep_language");

            m_pConfirmPrefab.Open();

            while (m_pConfirmPrefab.isOpened)
            {
                m_pConfirmPrefab.text = text + Mathf.CeilToInt(timer);
                timer -= CoreManager.realDeltaTime;
                yield return null;

                if (timer < 0f)
                    m_pConfirmPrefab.Close();
            }
        }

        private void CloseSaveChangesWindow(WindowMenuPopup source, bool save)
        {
            if (save)
                m_pPreviousLang = PreferencesLayer.language;
            else
                PreferencesLayer.language = m_pPreviousLang;
        }
    }
}
