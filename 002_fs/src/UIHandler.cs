using UnityEngine;

namespace fs
{
	public class UIHandler: Handler
	{
		//static link object
		private static UIHandler s_instance = null; //link object

		/// <summary>
		/// A later duplicate removes only this component and skips base.Awake, keeping the first
		/// instance.
		/// </summary>
		protected override void Awake()
		{
			//so second object cannot overwrite static reference
			if (s_instance != null)
			{
				Destroy(this);
				return;
			}

			//store reference to static link
			s_instance = this;
			
			//execute default callback
			base.Awake();
		}

		//on Start
		public void StartGame(ValueDictionary data)
		{
			// Without a profile nothing is activated and no scene loads.
			PlayerProfile profile = data["profile"].ToObject() as PlayerProfile;
			if (profile == null)
				return;
			PlayerProfile.Activate(profile);
			
			bool newGame = data["new_game"].ToBool();
			// The intro scene plays only for a new game while skipIntro is false; otherwise the
			// world map loads directly.
			if (newGame && !Game.skipIntro)
			{
				LoadManager.instance.StartLoadIntroScene();
			}
			else
			{
				LoadWorldMap();
			}
		}
		
		public void LoadWorldMap()
		{
			//check player's profile
			if (PlayerProfile.instance == null)
			{
				Debug.LogError("There is no activated PlayerProfile");
				return;
			}
			
			//get world data
			WorldData worldData = WorldData.instance;
			
			//get loaded data
			ValueDictionary loadedPos = PlayerProfile.instance.data.loadedPlayerPosition;
			string entry = (string) loadedPos["player_position_entry"];
			string level;
			
			//by default scene saved in save file
			EntryPointInfo enterInfo = worldData.GetEntryPoint(entry);
			if (enterInfo != null)
			{
				level = enterInfo.scene;
			}
			else
			{
				level = (string) loadedPos["player_position_scene"];
			}
			
			//get scene to be loaded (the same scene or getting by entry id)
			WorldMapElementData scene = worldData.GetMapElement(level);
			// Loading stops after the error is logged when there is no scene.
			if (scene == null)
			{
				Log.Error("Can't load a scene!");
				return;
			}
			
			//prepare data for load
			LoadSceneData data = new LoadSceneData();
			data.scene = scene;
			
			if (enterInfo != null)
			{
				// The destination is the entry's outEntry, not the saved entry itself.
				data.entry = worldData.GetEntryPoint(enterInfo.outEntry);
			}
			else
			{
				data.entry = null;
			}
			
			data.firstLoad = true;
			LoadManager.instance.StartLoadWorldScene(data);
		}

		//find UIHandler instance (returns null if not exist)
		public static UIHandler instance
		{
			get { return s_instance; }
		}

		//return type
		public override int type
		{
			get { return Types.HANDLER_UI; }
		}
	}
}
