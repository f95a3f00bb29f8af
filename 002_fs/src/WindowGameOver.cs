/*
 * Shows the game-over screen, which fades in and offers two choices. One reloads the default
 * profile into a new game scene. The other deletes that profile and returns to the main scene.
 * Open(time) starts the fade and puts the gamepad hover on the load button. Update lets a gamepad
 * switch between the two buttons and press the hovered one.
 */
using System.Collections;
using UnityEngine;

namespace fs
{
    public class WindowGameOver : UIWindow
    {
        [SerializeField] UILabel m_pLblLoad = null;
        [SerializeField] UILabel m_pLblGameOver = null;

        [SerializeField] UIButton m_pBtnLoad = null;
        [SerializeField] UIButton m_pBtnGameOver = null;

        /// <summary>
        /// Guard and duration for the Fading coroutine. A second start during a fade exits at once.
        /// </summary>
        private bool  m_pIsFading = false;
        private float m_pFadeTime = 0;

        /*Methods*/

        /* Base Class Methods */

        protected override void Awake()
        {
            if (m_pLblLoad == null)
                Debug.LogError("\"Load last save\" label is not set in inspector!\n" + Tools.GetFullName(transform));
            if (m_pLblGameOver == null)
                Debug.LogError("\"Game over\" label is not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pBtnLoad == null)
                Debug.LogError("\"Load last save\" UIButton is not set in inspector!\n" + Tools.GetFullName(transform));
            else
                m_pBtnLoad.onClick.Add(new EventDelegate(LoadLastSave));

            if (m_pBtnGameOver == null)
                Debug.LogError("\"Game over\" UIButton is not set in inspector!\n" + Tools.GetFullName(transform));
            else
                m_pBtnGameOver.onClick.Add(new EventDelegate(GameOver));

            base.Awake();
        }

        protected override void Update()
        {
            if (!Control.isJoystick)
                return;

            // With exactly two buttons, up and down both toggle hover between them. If neither is
            // hovered, hover goes to load.
            if (Control.uiUp || Control.uiDown)
            {
                if (UICamera.hoveredObject == m_pBtnLoad.gameObject)
                    UICamera.hoveredObject = m_pBtnGameOver.gameObject;
                else
                    UICamera.hoveredObject = m_pBtnLoad.gameObject;
            }

            // Confirm sends a click to the hovered object, just as a mouse click would.
            if (Control.uiConfirm)
                UICamera.Notify(UICamera.hoveredObject, "OnClick", null);
        }

        public override void UpdateLang()
        {
             if (m_pLblLoad != null)
                 m_pLblLoad.text = Tr.T("string.load_last_save");
             if (m_pLblGameOver != null)
                 m_pLblGameOver.text = Tr.T("string.game_over");
        }

        /// <summary>
        /// Time is the fade-in length in seconds. A value of zero or less skips the loop and shows
        /// the window fully at once.
        /// </summary>
        public void Open(float time)
        {
            Open();

            m_pFadeTime = time;
            StartCoroutine("Fading");

            UICamera.hoveredObject = m_pBtnLoad.gameObject;
        }

        /* Button's events */

        private void LoadLastSave()
        {
            // The scene is reset, the player despawned and the window closed before the profile
            // check. A missing profile therefore leaves the game with no window and no load.
            UILUCH.instance.Reset();

            if (Player.instance != null)
                Player.instance.Despawn();

            Close();

            if (!PlayerProfile.Exists(PlayerProfile.C_DEFAULT_PROFILE_ID))
            {
                Log.Error("Default player profile don't exists, loading should not be called, \"Load Last Save\" button must be disabled!");
                return;
            }

            PlayerProfile profile = PlayerProfile.Load(PlayerProfile.C_DEFAULT_PROFILE_ID, Value.invalid);
            ValueDictionary sceneParams = new ValueDictionary();
            // These scene parameters tell StartGame to continue from the loaded profile instead of
            // starting a new game.
            sceneParams["new_game"] = false;
            sceneParams["profile"]  = new Value(profile);

            UIHandler.instance.StartGame(sceneParams);
        }

        private void GameOver()
        {
            Close();

            UIManager.instance.fadeEffect.ClearText();
            UIManager.instance.ActivateFade(false, 0.25f);

            // The default profile is deleted before the main scene loads, so the load option has
            // no save to use afterwards.
            PlayerProfile.Remove(PlayerProfile.C_DEFAULT_PROFILE_ID);
            LoadManager.instance.StartLoadMainScene();
        }

        /// <summary>
        /// Linear fade-in from 0 to 1 using real delta time, so it runs even while the game is
        /// paused. With a 2 s fade, the alpha is 0.25 after 0.5 s.
        /// </summary>
        private IEnumerator Fading()
        {
            if (m_pIsFading)
                yield break;
            m_pIsFading = true;

            float timePassed = CoreManager.realDeltaTime;
            while (timePassed < m_pFadeTime)
            {
                m_pWidget.alpha = Mathf.Lerp(0, 1, timePassed / m_pFadeTime);

                yield return null;
                timePassed += CoreManager.realDeltaTime;
            }

            m_pWidget.alpha = 1;
            m_pIsFading = false;
        }
    }
}
