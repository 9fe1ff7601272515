/*
 * Plays one human turn of a single-player battle through the shared test window. The test waits
 * for the human's move phase, then hovers hexes near the selected mech until the map pick confirms
 * one, and clicks it. It then toggles each ranged weapon, clicks a living enemy, and checks that
 * the mech moved and logged a shot. Next it replays the turn with G, compares a field snapshot
 * from before and after, and presses Space towards the next turn. ControlTests also uses
 * HumanPhase and HoverReachableHex.
 */
using System.Windows.Forms;
using EvreRa;
using Microsoft.DirectX;
using Xunit;

namespace EvreRa.Tests
{
	public class HumanTurnTests
	{
		/// <summary>
		/// Gives the first HumanPlayer in Player.Players, or null if there is none, so HumanPhase
		/// needs a battle that has a human seat.
		/// </summary>
		static Player Human()
		{
			foreach (Player p in Player.Players)
				if (p is HumanPlayer)
					return p;
			return null;
		}

		/// <summary>Where every mech stands and how much armour and structure it has.</summary>
		static string Field()
		{
			string s = "";
			foreach (Mech m in Mech.Mechs)
			{
				// Positions are cut to two decimals, so 3.004 and 3.001 both read 3.00 and such
				// drift passes the replay comparison.
				s += m.ID + " " + m.Position.X.ToString("0.00") + "," + m.Position.Z.ToString("0.00") + " " + m.Dead;
				foreach (Location l in m.Locations)
					s += " " + l.Armour + "/" + l.Structure;
				s += "\n";
			}
			return s;
		}

		internal static bool HumanPhase(Phase.EPhase a, Phase.EPhase b)
		{
			Object mech = Objects.instance.GetSelectedMech();
			// Either seat's variant of the phase counts, but only while the selected mech is the
			// human's, so AI moves in the same phase are ignored.
			return (Game.Phase == a || Game.Phase == b) && mech != null && mech.Clan == Human().Clan;
		}

		/// <summary>Leaves the mouse on a hex near the start that the selected mech can reach and the camera shows.</summary>
		internal static Vector3 HoverReachableHex(Vector3 start)
		{
			// RunUntil with a test that is never true always runs its full count, here 60 frames,
			// before screen points are sampled.
			Game.RunUntil(() => false, 60);
			Vector3 grid = Map.convertFromHexagons(start);
			Vector3 dest = Vector3.Empty;
			bool found = false;
			string tried = "";
			// Offsets run from -2 to 2 on X and Z in grid units, and both loop tests stop at the
			// first hit, so dest keeps the hex that was found.
			for (int dx = -2; dx <= 2 && !found; dx++)
				for (int dz = -2; dz <= 2 && !found; dz++)
				{
					dest = Map.convertToHexagons(new Vector3(grid.X + dx, 0, grid.Z + dz));
					Vector2 s = Game.Screen(dest);
					// This skips the mech's own hex and any hex within 5% of an edge; for example,
					// a screen X of 0.97 is skipped.
					if ((dx == 0 && dz == 0) || s.X < 0.05f || s.X > 0.95f || s.Y < 0.05f || s.Y > 0.95f)
						continue;
					Game.Hover(dest);
					// The hex counts only if the pick is valid and lands on dest exactly in X and
					// Z, which rejects a pick that falls on a neighbouring hex.
					found = MapSelection.instance.Valid && World.CachedIntersect.X == dest.X && World.CachedIntersect.Z == dest.Z;
					tried += "\n" + dest + " s " + s.X + "," + s.Y + " valid " + MapSelection.instance.Valid + " cached " + World.CachedIntersect;
				}
			Assert.True(found, "no valid hex near " + grid + tried + " cam " + Camera.MainCamera.Position);
			return dest;
		}

		[Fact]
		public void HumanMovesByClickAndAttacksAnEnemy()
		{
			TestForm form = Game.Form;
			Debug.instance.FPSMultiplier = 10;
			try
			{
				Game.StartGame(0, 0);
				Assert.True(Game.RunUntil(() => HumanPhase(Phase.EPhase.ePlayer1ChooseDestination, Phase.EPhase.ePlayer2ChooseDestination), 3000), "no move for the human, " + Game.Phase);
				Mech mech = (Mech)Objects.instance.GetSelectedMech();
				Vector3 start = mech.Position;

				Vector3 dest = HoverReachableHex(start);
				Vector2 p = Game.Screen(dest);
				form.ClickAt(p.X, p.Y);
				Assert.True(Game.RunUntil(() => HumanPhase(Phase.EPhase.ePlayer1ChooseTarget, Phase.EPhase.ePlayer2ChooseTarget), 3000), "no attack for the human, " + Game.Phase + " valid " + MapSelection.instance.Valid + " at " + p.X + "," + p.Y + " dest " + dest + " cached " + World.CachedIntersect + " mech " + start);

				// Every weapon toggled on in MechGui, then an enemy clicked.
				Gui.ScreenTemplate.Text row = Game.Text("MechUI", "weaponperc");
				Gui.ScreenTemplate.Pane toggle = Game.Pane("MechUI", "weaponactivate");
				float y = row.position.Y;
				foreach (Weapon w in mech.Weapons)
				{
					// Melee weapons are not clicked and do not move y, so the toggle rows are
					// stepped through for ranged weapons only.
					if (w.Melee > 0)
						continue;
					form.ClickAt(toggle.position.X + toggle.size.X / 2, y + toggle.size.Y / 2);
					Assert.True(w.Selected, w.Name + " not toggled");
					// Each next toggle is clicked one text row plus 0.005 of the window higher up.
					y -= row.size.Y + 0.005f;
				}
				// After this loop, enemy holds the last living mech of another clan in Mech.Mechs.
				Object enemy = null;
				foreach (Object o in Mech.Mechs)
					if (o.Clan != mech.Clan && !o.Dead)
						enemy = o;
				Vector2 e = Game.Hover(enemy.GetTargetPosition());
				form.ClickAt(e.X, e.Y);
				Assert.True(enemy == mech.AI.Target, "enemy at " + enemy.Position + " screen " + e.X + "," + e.Y + " cam " + Camera.MainCamera.Position);

				int id = mech.ID;
				Assert.True(Game.RunUntil(() => Objects.instance.GetObject(id).Position.X != start.X || Objects.instance.GetObject(id).Position.Z != start.Z, 3000), "no move, " + Game.Phase);
				Assert.True(Game.RunUntil(() => Game.Phase == Phase.EPhase.eReplay, 5000), "no replay, " + Game.Phase);
				bool fired = false;
				// This scans the whole log for a Fire item that carries the mech's ID.
				foreach (Log.Item item in Log.instance.Items)
					fired |= item is Log.Fire && item.obj == id;
				Assert.True(fired);

				// A replay of the whole field plays the turn again to the same result.
				string before = Field();
				form.Key(Keys.G);
				Assert.Equal(Phase.EPhase.eWaitForComplete, Game.Phase);
				Assert.True(Game.RunUntil(() => Game.Phase == Phase.EPhase.eReplay, 5000), "replay did not end, " + Game.Phase);
				Assert.Equal(before, Field());

				// Space goes on through the heat phases to the next turn.
				form.Key(Keys.Space);
				// The end of the scenario is accepted too, because this turn may finish the
				// battle.
				Assert.True(Game.RunUntil(() => HumanPhase(Phase.EPhase.ePlayer1ChooseDestination, Phase.EPhase.ePlayer2ChooseDestination) || Game.Phase == Phase.EPhase.eScenarioComplete, 5000), "no next turn, " + Game.Phase);
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
