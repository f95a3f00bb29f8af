/*
 * Shows a promo trailer for one randomly picked entry of a configured game list, with a localized
 * caption and the developer's name, and opens that game's Steam store page in the overlay when
 * clicked. Awake checks the serialized references and disables the component if any are missing.
 * Otherwise it copies the Steam initialized flag. Start picks the game, loads its movie from
 * Resources, plays it on the screen mesh and fills the labels. OnDestroy unloads the movie.
 */
using UnityEngine;
using Steamworks;

namespace fs
{
    public class CrossPromoTrailerManager : Translatable
    {
        /// <summary>
        /// Needs at least one entry, since the random pick indexes into it without a bounds check
        /// of its own.
        /// </summary>
        [SerializeField] CrossPromoGame[] crossPromoGames;
        [SerializeField] UILabel labelIndieShowcase;
        [SerializeField] MeshRenderer screenMeshRenderer;
        [SerializeField] UILabel labelDeveloperName;

        /// <summary>
        /// Kept after loading so OnDestroy can unload the same asset.
        /// </summary>
        MovieTexture movieTexture;

        /// <summary>
        /// Set once in Start; Click and UpdateLang both read it afterwards.
        /// </summary>
        CrossPromoGame currentGameChosenForVideoPlayer;

        /// <summary>
        /// A snapshot taken in Awake; it does not follow later changes to
        /// SteamworksManager.Initialized.
        /// </summary>
        public static bool steamAPIInitialized = false; //use this anywhere to determine if Steam is hooked up or not.

        public override int objectType {
            get {
                return Types.UI_COMPONENT;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // When references are missing, the component is already disabled here, so the Steam
            // flag is not copied.
            if(CheckReferences() == false)
                return;

            InitializeTheSteamAPI();
        }

        protected override void Start()
        {
            base.Start();

            // Must come before UpdateLang, which reads the chosen game's developer name.
            LoadAndPlayRandomTrailerVideo();
            UpdateLang();

            Tools.CreateLink (UIManager.instance, this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            UnloadTrailerVideoFromMemory();
        }

        public void Click()
        {
            Debug.Log("Clicked on trailer " + currentGameChosenForVideoPlayer.videoFileName);
            // The same int serves as both resource name and store app ID: a value of 12345 loads
            // the resource "12345" and opens the store for app 12345.
            AttemptToOpenAppStorePage((uint)currentGameChosenForVideoPlayer.videoFileName);
        }

        public override void UpdateLang()
        {
            labelIndieShowcase.text = Tr.T("ui.main.indie_showcase");

            // With an empty developer name, the label keeps whatever text it already had.
            if(currentGameChosenForVideoPlayer.developerName != string.Empty)
            {
                labelDeveloperName.text = Tr.T("ui.main.game_by") + currentGameChosenForVideoPlayer.developerName;
            }
        }

        private bool CheckReferences()
        {
            bool check = true;

            // Each check only clears the flag and logs, without returning early, so one run
            // reports every missing reference.
            if(crossPromoGames.Length == 0)
            {
                check = false;
                Debug.LogWarning("YOU NEED AT LEAST ONE CROSSPROMOGAME FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
                Debug.Log("YOU NEED AT LEAST ONE CROSSPROMOGAME FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
            }

            if(screenMeshRenderer == null)
            {
                check = false;
                Debug.LogWarning("YOU NEED TO DRAG AND DROP A MESHRENDERER INTO THE TRAILERSCREENMESH VARIABLE SLOT FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
                Debug.Log("YOU NEED TO DRAG AND DROP A MESHRENDERER INTO THE TRAILERSCREENMESH VARIABLE SLOT FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
            }

            if(labelIndieShowcase == null)
            {
                check = false;
                Debug.LogWarning("YOU NEED TO DRAG AND DROP A MESHRENDERER INTO THE BACKGROUNDMESHRENDERER VARIABLE SLOT FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
                Debug.Log("YOU NEED TO DRAG AND DROP A MESHRENDERER INTO THE BACKGROUNDMESHRENDERER VARIABLE SLOT FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
            }

            if(labelDeveloperName == null)
            {
                check = false;
                Debug.LogWarning("YOU NEED TO DRAG AND DROP A UILABEL INTO THE DeveloperName VARIABLE SLOT FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
                Debug.Log("YOU NEED TO DRAG AND DROP A MESHRENDERER INTO THE BACKGROUNDMESHRENDERER VARIABLE SLOT FOR THE PROMO TRAILER TO WORK. PAUSING.", this);
            }

            if(check == false)
            {
                // A disabled component gets no further Update calls, and Start is not called while
                // it stays disabled.
                this.enabled = false; //So that we don't spam the user with errors.
                return false;
            }

            return true;
        }

        private void LoadAndPlayRandomTrailerVideo()
        {
            currentGameChosenForVideoPlayer = ChooseRandomGameToDisplayOnVideoPlayer();

            Debug.Log("Attempting to play cross promo trailer " + currentGameChosenForVideoPlayer.videoFileName);
            // The int is turned into its decimal string for the path; a missing asset yields null.
            movieTexture = Resources.Load<MovieTexture>(currentGameChosenForVideoPlayer.videoFileName.ToString());

            if(movieTexture != null)
            {
                // Renderer.material gives this renderer its own material instance, so the texture
                // change does not touch the shared material.
                screenMeshRenderer.material.mainTexture = movieTexture;
                movieTexture.Play();
            }
                
            else
            {
                Debug.LogWarning("YOU HAVE AN EMPTY SLOT IN YOUR MOVIEFILENAMES ARRAY OR THE FILE DOESN'T EXIST.");
                Debug.Log("YOU HAVE AN EMPTY SLOT IN YOUR MOVIEFILENAMES ARRAY OR THE FILE DOESN'T EXIST.");
            }

            if(currentGameChosenForVideoPlayer.developerName != string.Empty)
            {
                labelDeveloperName.text = Tr.T("ui.main.game_by") + currentGameChosenForVideoPlayer.developerName;
            }
            
        }

        private void UnloadTrailerVideoFromMemory()
        {            
            if(movieTexture != null)
            {
                // Only runs when a movie was loaded, which avoids calling UnloadAsset with null.
                Resources.UnloadAsset(movieTexture);
            }
        }

        private CrossPromoGame ChooseRandomGameToDisplayOnVideoPlayer()
        {
            // The integer Random.Range excludes its upper bound, so with three games the index is
            // 0, 1 or 2.
            return crossPromoGames[ Random.Range(0, crossPromoGames.Length) ];
        }

        private void InitializeTheSteamAPI()
        {
            steamAPIInitialized = SteamworksManager.Initialized;
        }

        private void AttemptToOpenAppStorePage(uint appID)
        {
            // Without Steam, a click only logs and opens nothing.
            if(steamAPIInitialized)
            {
                Debug.Log("Opening store for app id" + currentGameChosenForVideoPlayer.videoFileName);
                SteamFriends.ActivateGameOverlayToStore((AppId_t)appID, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
            }
        }

        [System.Serializable]
        private struct CrossPromoGame
        {
            /// <summary>
            /// Holds an int and not a file name, because the same value is also cast to a Steam
            /// AppId_t.
            /// </summary>
            public int videoFileName;
            public string developerName;
        }
    }

}
