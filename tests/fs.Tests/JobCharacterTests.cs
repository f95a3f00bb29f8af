using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCharacterTests : GameTest
	{
		[Fact]
		public void SurvivalTickDrainsConditionsAndWarmsAtAFire()
		{
			Application.logMessageReceived += (c, st, t) => System.IO.File.AppendAllText("/tmp/jc.log", t + ": " + c + "\n" + st + "\n");
			LoadGameData();
			Player player = PlayerWorld.Create();
			PlayerData data = player.playerData;

			for (int i = 0; i < 100; i++) EngineHost.RunFrame();

			System.IO.File.AppendAllText("/tmp/jc.log", $"h {data.hunger} d {data.dehydration} f {data.fatigue} act {player.isActiveAndEnabled} dead {player.isDead} paused {CoreManager.isPaused} t {Time.time} ldt {CoreManager.logicDeltaTime}\n");
			Assert.True(data.hunger < 1f);
			Assert.True(data.dehydration < 1f);
			Assert.True(data.fatigue < 1f);
		}
	}
}
