using System.Windows.Forms;
using EvreRa;
using Xunit;

namespace EvreRa.Tests
{
	public class BattleTests
	{
		[Fact]
		public void SoakPlaysBothSidesToTheEnd()
		{
			TestForm form = Game.Form;
			dx.Form1.Soak = true;
			Debug.instance.FPSMultiplier = 20;
			try
			{
				Game.StartGame(0, 0, 1);
				Assert.True(Scene.TheApp.Active);
				// Each seat keeps its own side's player type, which names it in the initiative message.
				Assert.Same(Scenario.instance.getHomePlayerType(), Player.getPlayer(Scenario.instance.Player1).PlayerType);
				Assert.False(Player.getPlayer(Scenario.instance.Player2).PlayerType.home);
				Assert.True(Game.RunUntil(() => Game.Phase == Phase.EPhase.eScenarioComplete, 40000), "stuck in " + Game.Phase);
				Game.Quit(0);
				Assert.True(FrontEnd.instance.Active);
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
