/*
 * Scene-level singleton that loads serialized A* pathfinding graphs for the current scene and
 * applies walkability changes to them. Awake keeps only the first instance, Prepare calls
 * LoadPath, and UpdatePathArea edits the graphs at runtime through AstarPath.active.
 */
using UnityEngine;
using Pathfinding.Serialization;

namespace fs
{
	[AddComponentMenu ("Northwind Games/Path/Path Manager")]
	public sealed class PathManager : Manager
	{
		public PathManager ()
		{
		}
		
		private static PathManager s_instance = null;
		
		protected override void Awake ()
		{
			// A second instance destroys its GameObject and returns before base.Awake, so the
			// first one stays as instance.
			if (s_instance != null) {
				Log.Error ("A scene can contain only one PathManager!");
				Destroy (this.gameObject);
				return;
			}
			base.Awake ();
			s_instance = this;
		}

		// Use this for initialization
		protected override void Start ()
		{
			base.Start ();
		}

		public void LoadPath ()
		{
			string sceneName;
			// The world's current scene id is preferred when a SceneManager exists; otherwise the
			// loaded scene's name is used.
			if (SceneManager.instance != null && WorldData.instance.currentScene != null) {
				sceneName = WorldData.instance.currentScene.id;
			} else {
				sceneName = Tools.GetSceneName ();
			}
		
			byte[] data = Tools.GetResourcePathData (sceneName);
		
			if (data != null) {
				AstarPath.active.astarData.DeserializeGraphs (data);
				Log.Info ("Path for the scene '" + sceneName + "' loaded.");
			} else {
				Log.Error ("Path for the scene '" + sceneName + "' not loaded!");
			}
		}
	
		public override void Prepare ()
		{
			LoadPath ();
		}
	
		public override void Reset ()
		{
			
		}
		
		public bool UpdatePathArea (UpdatePathData upd)
		{
			AstarPath astar = AstarPath.active;
			
			if (astar == null)
				return false;
			
			var guo = new Pathfinding.GraphUpdateObject (upd.bounds);
			guo.modifyWalkability = true;
			guo.setWalkability = upd.walkability;
			astar.UpdateGraphs (guo);
			
			return true;
		}

		public override int type {
			get {
				return Types.MANAGER_PATH;
			}
		}
		
		public static PathManager instance {
			get {
				return s_instance;
			}
		}
	}
}
