// The engine's part of the game's first scene, pre_load: the objects that scene holds, with
// their inspector fields set as the scene sets them. Scene files are not written; this is the
// scene. It writes no game logic: the managers do the rest when they wake.
using System.Reflection;
using UnityEngine;
using fs;

namespace host
{
	public static class PreLoadScene
	{
		public static GameObject Create()
		{
			// Objects of a scene wake together once the scene is built, so they are built inactive.
			GameObject managers = new GameObject("_Managers");
			managers.SetActive(false);
			Add<LoadManager>(managers, "_Load");
			Add<InfoManager>(managers, "_Info");
			Add<CoreManager>(managers, "_Core");
			Add<InputManager>(managers, "_Input");
			Add<VideoManager>(managers, "_Video");
			AudioManager audio = Add<AudioManager>(managers, "_Audio");
			audio.gameObject.AddComponent<AudioReverbFilter>();
			Add<UIHandler>(managers, "_UIHandler");

			UIManager ui = Add<UIManager>(managers, "_UI");
			GameObject root = ui.gameObject;
			root.AddComponent<UIRoot>();
			root.AddComponent<UIPanel>();
			UICamera camera = Add<UICamera>(root, "Camera");
			camera.gameObject.AddComponent<Camera>();

			FadeEffect fade = Add<FadeEffect>(root, "FadeEffect");
			Set(fade, "m_pFadeScreen", Add<UISprite>(fade.gameObject, "Screen"));
			Set(fade, "m_pContainer", Add<UIWidget>(fade.gameObject, "Container"));
			Set(fade, "m_pPrefabStringContainer", Add<UIWidget>(fade.gameObject, "String"));
			Set(fade, "m_pPrefabLabel", Add<UILabel>(fade.gameObject, "Label"));
			Set(fade, "m_pPrefabTexture", Add<UITexture>(fade.gameObject, "Texture"));

			UILoadingScreen loading = Add<UILoadingScreen>(root, "LoadingScreen");
			Set(loading, "m_pLblLoading", Add<UILabel>(loading.gameObject, "Loading"));
			Set(loading, "m_pLblDots", Add<UILabel>(loading.gameObject, "Dots"));
			Set(loading, "m_pContainer", Add<UIWidget>(loading.gameObject, "Container"));
			Set(loading, "m_pPrefabStringContainer", Add<UIWidget>(loading.gameObject, "String"));
			Set(loading, "m_pPrefabLabel", Add<UILabel>(loading.gameObject, "Label"));
			Set(loading, "m_pPrefabTexture", Add<UITexture>(loading.gameObject, "Texture"));

			UIObjectManager objects = Add<UIObjectManager>(root, "Objects");
			Set(objects, "m_pUIRoot", root.GetComponent<UIRoot>());

			WindowGameOver gameOver = Add<UIWidget>(objects.gameObject, "GameOver").gameObject.AddComponent<WindowGameOver>();
			Set(gameOver, "m_pLblLoad", Add<UILabel>(gameOver.gameObject, "LoadLabel"));
			Set(gameOver, "m_pLblGameOver", Add<UILabel>(gameOver.gameObject, "GameOverLabel"));
			Set(gameOver, "m_pBtnLoad", Add<UIButton>(gameOver.gameObject, "load"));
			Set(gameOver, "m_pBtnGameOver", Add<UIButton>(gameOver.gameObject, "give_up"));

			GamepadHint hint = Add<GamepadHint>(root, "GamepadHint");
			Set(hint, "m_pLabel", Add<UILabel>(hint.gameObject, "Label"));
			Set(hint, "m_pBackground", Add<UISprite>(hint.gameObject, "Background"));
			Set(hint, "m_pTweenPos", hint.gameObject.AddComponent<TweenPosition>());
			Set(hint, "m_pCollider", hint.gameObject.AddComponent<BoxCollider>());

			Set(ui, "m_pFadeEffect", fade);
			Set(ui, "m_pLoadingScreen", loading);
			Set(ui, "m_pGameOverWin", gameOver);
			Set(ui, "m_pUIObjManager", objects);
			Set(ui, "m_pUICamera", camera);
			Set(ui, "m_pGamepadHint", hint);

			// The scene's managers live on through the levels the game loads.
			Object.DontDestroyOnLoad(managers);
			managers.SetActive(true);
			return managers;
		}

		static T Add<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go.AddComponent<T>();
		}

		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}
	}
}
