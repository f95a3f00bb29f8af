using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class StartTests : GameTest
	{
		[Fact]
		public void PreLoadWakesTheManagersBeginsTheMainSceneAndStopsAtTheLicenceCheck()
		{
			host.PreLoadScene.Create();
			EngineHost.RunFrame();
			// No Steam library ships: InfoManager's licence check asks the application to quit.
			Assert.True(EngineHost.quitRequested);
			// The load's coroutine waits one frame before it shows the loading screen.
			EngineHost.RunFrame();

			Assert.NotNull(InfoManager.instance);
			Assert.NotNull(UIManager.instance);
			Assert.NotNull(CoreManager.instance);
			Assert.NotNull(InputManager.instance);
			Assert.NotNull(VideoManager.instance);
			Assert.True(LoadManager.instance.isLoading);
			Assert.True(UILoadingScreen.instance.gameObject.activeSelf);
		}
	}
}
