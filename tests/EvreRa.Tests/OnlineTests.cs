extern alias lobby;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvreRa;
using Microsoft.DirectX;
using Xunit;
using LobbyServer = lobby::EvreRa.Lobby.LobbyServer;

namespace EvreRa.Tests
{
	public class OnlineTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>The lobby service stand-in on a free port, reached as the program's web proxy.</summary>
		static LobbyServer StartLobby()
		{
			LobbyServer lobby = new LobbyServer();
			lobby.Start(0);
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", lobby.Port);
			return lobby;
		}

		static void EnterLobby()
		{
			Gui.ScreenTemplate.Text menu = Game.Text("FrontEndUI", "menu");
			Game.Form.ClickAt(menu.position.X + 0.01f, menu.position.Y + menu.size.Y * 2.5f);
			Assert.True(Lobby.instance.Active);
		}

		/// <summary>Escape unhosts a hosted game first, then leaves for the menu.</summary>
		static void LeaveLobby()
		{
			for (int i = 0; i < 5 && Lobby.instance.Active; i++)
			{
				Game.Form.Key(Keys.Escape);
				Game.RunUntil(() => Online.instance.GameType != Online.EType.eHost, 20);
			}
		}

		/// <summary>The next packet of that kind the joiner got from the host.</summary>
		static Network.Packet Received(Network joiner, Network.Packet.EMessage message)
		{
			Network.Packet found = null;
			Game.RunUntil(() =>
			{
				lock (Online.instance)
					foreach (Network.Packet p in joiner.NewPackets)
						if (p.message == message && p.owner == (int)Online.EType.eHost)
						{
							joiner.NewPackets.Remove(p);
							found = p;
							break;
						}
				return found != null;
			}, 200);
			Assert.True(found != null, "no " + message + " from the host");
			found.StartDecode();
			return found;
		}

		static ArrayList ChatLines()
		{
			ArrayList lines = new ArrayList();
			foreach (object item in (ArrayList)typeof(Chat).GetField("chatText", Private).GetValue(Chat.instance))
				lines.Add(item.GetType().GetField("str").GetValue(item));
			return lines;
		}

		[Fact]
		public void AJoinerPlaysTheHostThroughTheNetworkPump()
		{
			TestForm form = Game.Form;
			LobbyServer lobby = StartLobby();
			// The other copy, joining the listed game as Lobby.joinGame does.
			Network joiner = new Network();
			try
			{
				// What earlier battles left, a last CRC and numbered objects; the joiner has played none.
				Online.instance.CRC = 1234;
				new Object();
				EnterLobby();
				Game.ClickPane("LobbyUI", "host");
				Assert.True(Game.RunUntil(() => Lobby.instance.AvailableGames.Count > 0, 50), "game not listed");
				Assert.True(Online.instance.ActivelyHosting());
				Lobby.AvailableGame game = (Lobby.AvailableGame)Lobby.instance.AvailableGames[0];
				Assert.True(joiner.Init(false, game.ip, game.port));
				Assert.True(Game.RunUntil(() => GameSetup.instance.Active, 200), "no setup on the host");

				// The host's settings reach the joiner, and the joiner's chat line the host's chat.
				Assert.Equal(Options.instance.Tons, Received(joiner, Network.Packet.EMessage.eTons).getInt());
				Received(joiner, Network.Packet.EMessage.eModCheck);
				joiner.SendChatMessage("hello host", new Vector3(1, 0, 0));
				Assert.True(Game.RunUntil(() => ChatLines().Contains("hello host"), 100), "chat line not shown");

				// Both teams exchanged start the battle, whose first sync waits for the joiner's.
				form.Key(Keys.Enter);
				Game.ClickPane("GameSetupUI", "continue");
				Network.Packet team = Received(joiner, Network.Packet.EMessage.eTeam);
				team.getInt();
				Network.Packet mine = new Network.Packet(Network.Packet.EMessage.eTeam);
				mine.owner = (int)Online.EType.eJoin;
				mine.addInt(1);
				mine.addString(team.getString());
				mine.addInt(4);
				joiner.Send(mine);
				Assert.True(Game.RunUntil(() => Scene.TheApp.Active, 200), "no battle");
				// Packets name objects by number, so mechs are numbered as in a fresh copy, next after the world.
				Assert.IsType<Mech>(Objects.instance.GetObject(World.instance.ID + 1));
				Network.Packet sync = Received(joiner, Network.Packet.EMessage.eSync);
				Network.Packet reply = new Network.Packet(Network.Packet.EMessage.eSync);
				reply.owner = (int)Online.EType.eJoin;
				// A fresh joiner's first sync carries 0, and so must the host's.
				Assert.Equal(0, sync.getInt());
				reply.addInt(0);
				reply.addInt(sync.getInt());
				Game.RunUntil(() => false, 20);
				Assert.Equal(Phase.EPhase.ePrimarySync, Game.Phase);
				joiner.Send(reply);
				Assert.True(Game.RunUntil(() => Game.Phase != Phase.EPhase.ePrimarySync, 100), "sync stalled");
				Assert.False(CRCMismatch.instance.Active);

				// A fall's damage sent from a copy whose decimals take a comma lands whole.
				Location arm = ((Mech)Objects.instance.GetObject(World.instance.ID + 1)).GetLocation("LArm");
				float armour = arm.Armour;
				Log.FallDamage fall = new Log.FallDamage();
				fall.obj = World.instance.ID + 1;
				fall.locationName = "LArm";
				fall.amount = 2.5f;
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Network.Packet fallen = fall.ConvertToNetworkPacket();
				Thread.CurrentThread.CurrentCulture = culture;
				fallen.owner = (int)Online.EType.eJoin;
				joiner.Send(fallen);
				Assert.True(Game.RunUntil(() => arm.Armour != armour, 100), "no fall damage");
				Assert.Equal(armour - 2.5f, arm.Armour);

				// The joiner going away ends the host's battle.
				joiner.Deinit();
				Assert.True(Game.RunUntil(() => Game.Phase == Phase.EPhase.eScenarioComplete, 200), "quit not seen, " + Game.Phase);
				Phase complete = (Phase)((ArrayList)typeof(App).GetField("phases", Private).GetValue(Scene.TheApp))[(int)Phase.EPhase.eScenarioComplete];
				Assert.StartsWith("Other player quit! you Win!", (string)typeof(Phase).GetField("description", Private).GetValue(complete));
			}
			finally
			{
				joiner.Deinit();
				LeaveLobby();
				Game.BackToMenu();
				lobby.Stop();
			}
		}

		[Fact]
		public void TheLobbyListsTheGamesOfTheService()
		{
			TestForm form = Game.Form;
			LobbyServer lobby = StartLobby();
			try
			{
				EnterLobby();
				Assert.Empty(Lobby.instance.AvailableGames);
				// Games other copies list show at the next refresh, four seconds on.
				lobby.Answer("WriteOnlineGame.php", "data=Other battle\n127.0.0.7\n0.9\nSomeone\n0000\n", "127.0.0.7");
				lobby.Answer("WriteOnlineGame.php", "data=Second battle\n127.0.0.2\n" + dx.Form1.Version + "\nAnother\n0000\n", "127.0.0.2");
				Debug.instance.FPSMultiplier = 10;
				Assert.True(Game.RunUntil(() => Lobby.instance.AvailableGames.Count == 2, 500), "no refresh");
				Lobby.AvailableGame game = (Lobby.AvailableGame)Lobby.instance.AvailableGames[0];
				Assert.Equal("Other battle", game.name);
				Assert.Equal("127.0.0.7", game.ip);
				Assert.Equal("0.9", game.version);
				Assert.Equal("Someone", game.hostname);
				Assert.Equal(Online.NullPort, game.port);

				// Another version's row is greyed and does nothing; a click on the next row joins its game.
				Gui.ScreenTemplate.Pane row = Game.Pane("LobbyUI", "gameback");
				form.ClickAt(0.5f, row.position.Y + row.size.Y * 0.5f);
				Assert.Null(typeof(Lobby).GetField("currentGame", Private).GetValue(Lobby.instance));
				form.ClickAt(0.5f, row.position.Y + row.size.Y * 1.5f);
				Assert.Same(Lobby.instance.AvailableGames[1], typeof(Lobby).GetField("currentGame", Private).GetValue(Lobby.instance));
			}
			finally
			{
				Debug.instance.FPSMultiplier = 1;
				LeaveLobby();
				lobby.Stop();
			}
		}
	}
}
