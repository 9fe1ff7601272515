using System.Windows.Forms;
using EvreRa;
using Xunit;

namespace EvreRa.Tests
{
	public class ControlTests
	{
		[Fact]
		public void HotSeatGivesBothSeatsToPeopleAndPlaysATurn()
		{
			TestForm form = Game.Form;
			try
			{
				// Player 1 passes on while the carousel still turns; player 2 can still select.
				Game.StartGame(1);
				form.Key(Keys.Enter);
				form.Key(Keys.Right);
				Game.ClickPane("GameSetupUI", "continue");
				form.Key(Keys.Enter);
				Game.ClickPane("GameSetupUI", "continue");
				Debug.instance.FPSMultiplier = 10;
				Assert.True(Scene.TheApp.Active);
				Assert.Equal(2, Player.Players.Count);
				foreach (Player p in Player.Players)
					Assert.IsType<HumanPlayer>(p);

				// Each person skips their moves and attacks with Space, and the turn plays out.
				Assert.True(Game.RunUntil(() =>
				{
					form.Key(Keys.Space);
					return Game.Phase >= Phase.EPhase.eReplay;
				}, 400), "no replay, " + Game.Phase);
			}
			finally
			{
				Game.BackToMenu();
			}
		}

		[Fact]
		public void QuitPromptNoResumesAndCameraFollowsTheMouse()
		{
			TestForm form = Game.Form;
			try
			{
				Debug.instance.FPSMultiplier = 10;
				Game.StartGame(0, 0);
				Assert.True(Game.RunUntil(() => HumanTurnTests.HumanPhase(Phase.EPhase.ePlayer1ChooseDestination, Phase.EPhase.ePlayer2ChooseDestination), 3000), "no move for the human, " + Game.Phase);
				Phase.EPhase choosing = Game.Phase;
				HumanTurnTests.HoverReachableHex(Objects.instance.GetSelectedMech().Position);

				// Escape, then No, goes back to the battle, and the click on No gives no order.
				Game.Quit(1);
				Assert.False(QuitGame.instance.Active);
				Assert.True(Scene.TheApp.Active);
				Game.RunUntil(() => false, 30);
				Assert.Equal(choosing, Game.Phase);
				Debug.instance.FPSMultiplier = 1;

				// Right-drag turns the view, the wheel zooms out, the middle button resets the zoom.
				Microsoft.DirectX.Matrix view = Camera.MainCamera.CurrentView;
				form.RightDrag(0.5f, 0.5f, 0.7f, 0.45f);
				Assert.NotEqual(view, Camera.MainCamera.CurrentView);
				form.Wheel(-120);
				Assert.Equal(0.2f, Camera.MainCamera.Zoom, 3);
				form.ClickAt(0.5f, 0.5f, MouseButtons.Middle);
				Assert.Equal(0f, Camera.MainCamera.Zoom);

				// Home reloads the target screen's layout from its file.
				Gui.ScreenTemplate.Pane back = Game.Pane("TargetUI", "targetback");
				back.position = new Microsoft.DirectX.Vector2(0, 0);
				form.Key(Keys.Home);
				Assert.Equal(0.45f, back.position.X, 3);
				Assert.DoesNotContain("ERROR", Game.Log());
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
