// The start: the engine loads the game's first scene, pre_load, and runs frames until the game
// asks to quit. The game's log goes to the console.
using System;
using UnityEngine;

namespace host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Debug.Log("Loading scene pre_load");
			GameObject scene = PreLoadScene.Create();
			foreach (Transform child in scene.transform)
				foreach (MonoBehaviour behaviour in child.GetComponents<MonoBehaviour>())
					Debug.Log("Awake: " + child.name + " (" + behaviour.GetType().Name + ")");
			// A quit asked for during a frame (or while the scene wakes) takes effect after it.
			do
				EngineHost.RunFrame();
			while (!EngineHost.quitRequested);
			Debug.Log("Application.Quit asked for: stopped after frame " + Time.frameCount);
			return 0;
		}
	}
}
