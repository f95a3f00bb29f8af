/*
 * Lets the player pick a screen resolution from a dropdown and toggle fullscreen. Each choice is
 * written to PreferencesLayer, and then a confirmation popup with a 15-second countdown opens.
 * Before a resolution change, the current screen size is saved in m_pPreviousResolution.
 * Confirming keeps the new setting, while cancelling or letting the timer run out restores the
 * saved size or flips the checkbox back. m_pFullscreenChanged records whether the pending
 * confirmation is for fullscreen rather than for resolution, and the list is rebuilt whenever
 * UIManager reports a resolution change.
 */
using UnityEngine;
using alrato;
using System.Collections;

namespace fs
{
    public class ResolutionSelector : MonoBehaviour
    {
        [SerializeField]
        public UIPopupList m_pDropDown;

        [SerializeField]
        public UIToggle m_pFullscreenCheckbox;

        [SerializeField]
        private WindowMenuPopup m_pConfirmPrefab;

        /// <summary>
        /// Screen size in effect before the pending change; only width and height are used, and
        /// cancelling writes it back.
        /// </summary>
        private Resolution m_pPreviousResolution = new Resolution();
        private bool m_pFullscreenChanged;

        private void Awake()
        {
            if (m_pDropDown == null)
                m_pDropDown = transform.GetComponent<UIPopupList>();

            if (m_pDropDown == null)
            {
                Debug.LogWarning("\"ResolutionSelector\" component of \"" + transform.GetFullName() + "\" GameObject never used (UIPopupList component not found)");
                Destroy(this);
                return;
            }

            if (m_pFullscreenCheckbox != null)
            {
                // Fullscreen initing
                m_pFullscreenCheckbox.value = PreferencesLayer.fullscreen;
                m_pFullscreenCheckbox.onChange.Add(new EventDelegate(OnChangeFullscreen));
            }
            else
                Debug.LogError("Fullscreen checkbox is not assigned in inspector for " + transform.GetFullName());

            // The list is filled before OnChange is attached, so the selection FillList makes here
            // does not reach the handler.
            FillList();

            if (m_pDropDown != null)
                m_pDropDown.onChange.Add(new EventDelegate(OnChange));

            // Removed again in OnDestroy; the rebuild keeps the selected entry in step with the
            // actual screen size.
            UIManager.instance.ResolutionChanged += OnResolutionChanged;
        }

        private void OnDestroy()
        {
            UIManager.instance.ResolutionChanged -= OnResolutionChanged;
        }

        public void FillList()
        {
            m_pDropDown.items.Clear();
            bool set = false;

            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                Resolution res = Screen.resolutions[i];

                // Modes under 800x600 in either dimension are skipped, so 1024x576 is dropped.
                if (res.width < 800 || res.height < 600)
                    continue;

                // If the current screen size is not itself a listed mode, it is inserted and
                // selected just before the first mode larger in both dimensions. Example: a
                // 1366x768 screen with modes 1280x720 and 1600x900 gives 1280x720, 1366x768,
                // 1600x900, with 1366x768 selected.
                if (!set && res.width > Screen.width && res.height > Screen.height)
                {
                    set = true;
                    m_pDropDown.items.Add(Screen.width + "x" + Screen.height);
                    m_pDropDown.value = m_pDropDown.items[m_pDropDown.items.Count - 1];
                }

                m_pDropDown.items.Add(Screen.resolutions[i].width + "x" + Screen.resolutions[i].height);

                // An exact match selects the entry just added, and set keeps later matches from
                // overriding it. If no entry is selected, the dropdown value is left as it was.
                if (!set && Screen.width == Screen.resolutions[i].width && Screen.height == Screen.resolutions[i].height)
                {
                    set = true;
                    m_pDropDown.value = m_pDropDown.items[m_pDropDown.items.Count - 1];
                }
            }
        }

        private void OnChange()
        {
            // Items have the form FillList writes, so "1280x720" splits into "1280" and "720".
            string[] newResolution = m_pDropDown.value.Split('x');
            Resolution newRes = new Resolution();
            int width, height;

            if (!int.TryParse(newResolution[0], out width) || !int.TryParse(newResolution[1], out height))
            {
                Debug.LogError("Can't parse resolution values");
                return;
            }

            // Picking the size already on screen ends here, so re-selecting the current entry
            // during a FillList rebuild opens no confirmation.
            if (Screen.width != width || Screen.height != height)
            {
                // Saved before the preference is written so that cancelling can restore it.
                m_pPreviousResolution.width = Screen.width;
                m_pPreviousResolution.height = Screen.height;

                newRes.width = width;
                newRes.height = height;
                PreferencesLayer.resolution = newRes;

                // The confirmation coroutine is started only while this component is enabled.
                if (enabled)
                    StartCoroutine("OpenSaveChangesWindow");
            }
        }

        private void OnChangeFullscreen()
        {
            // Returns when the checkbox already agrees with the preference, so a value that only
            // mirrors the stored setting starts nothing.
            if (m_pFullscreenCheckbox == null || m_pFullscreenCheckbox.value == PreferencesLayer.fullscreen)
                return;

            PreferencesLayer.fullscreen = m_pFullscreenCheckbox.value;

            // While a fullscreen confirmation is pending, further toggles update the preference
            // but open no second window.
            if (!m_pFullscreenChanged)
            {
                m_pFullscreenChanged = true;
                FillList();

                if (enabled)
                    StartCoroutine("OpenSaveChangesWindow");
            }
        }

        private void OnResolutionChanged()
        {
            FillList();
        }

        private IEnumerator OpenSaveChangesWindow()
        {
            if (m_pDropDown == null || m_pConfirmPrefab == null)
                yield break;

            // WindowMenuPopup.Close clears its BoolClose handlers after one call, so the handler
            // is added again for every opening.
            m_pConfirmPrefab.BoolClose += CloseSaveChangesWindow;

            // The number shown is the timer rounded up: with 14.2 seconds left the prompt ends in
            // 15.
            float timer = 15f;
            string text = Tr.T("ui.message.want_keep_resolution");

            m_pConfirmPrefab.Open();

            while (m_pConfirmPrefab.isOpened)
            {
                m_pConfirmPrefab.text = text + Mathf.CeilToInt(timer);
                timer -= CoreManager.realDeltaTime;
                yield return null;

                // Closing on timeout happens without OK being pressed, so CloseSaveChangesWindow
                // receives false and reverts.
                if (timer < 0f)
                    m_pConfirmPrefab.Close();
            }
        }

        private void CloseSaveChangesWindow(WindowMenuPopup source, bool save)
        {
            if (save)
            {
                // A confirmed fullscreen change only clears the flag; a confirmed resolution
                // records the current screen size as the new fallback.
                if (m_pFullscreenChanged)
                    m_pFullscreenChanged = false;
                else
                {
                    m_pPreviousResolution.width = Screen.width;
                    m_pPreviousResolution.height = Screen.height;
                }
            }
            else
            {
                if (m_pFullscreenChanged)
                {
                    // The checkbox is flipped before the flag is cleared. If the toggle raises
                    // onChange during this assignment, OnChangeFullscreen writes the restored
                    // preference but, with the flag still set, opens no further confirmation.
                    m_pFullscreenCheckbox.value = !m_pFullscreenCheckbox.value;
                    m_pFullscreenChanged = false;
                }
                else
                {
                    // Writes back the size saved in OnChange.
                    PreferencesLayer.resolution = m_pPreviousResolution;
                }
            }
        }
    }
}
