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

		/// <summary>The side placed first, then each mech's pilot, of a battle started from the seed.</summary>
		static string StartFrom(int seed)
		{
			Rand.Set(seed);
			Game.StartGame(0, 0);
			Assert.True(Scene.TheApp.Active);
			string start = ((Player)Player.Players[0]).Clan.Name;
			foreach (Mech mech in Mech.Mechs)
				start += " " + mech.Pilot.GunnerySkill + "/" + mech.Pilot.PilotingSkill;
			return start;
		}

		[Fact]
		public void ABattleLeftAfterAHitLeavesTheNextOneAsFromAFreshStart()
		{
			TestForm form = Game.Form;
			try
			{
				string fresh = StartFrom(5);
				// The side that lost the toss takes a hit, and the battle is left before the turn's end.
				((Player)Player.Players[1]).Clan.DamageThisPhase = 10;
				Game.Quit(0);
				Assert.Equal(fresh, StartFrom(5));
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
