/*
 * Runs the multiplayer lobby: it lists online games, lets the player host or join one, and edits
 * the player and game names. Small Gui callback classes route pane clicks back to the singleton
 * instance. Process polls Online each frame and drives delayed host/unhost requests, a join
 * timeout and a periodic list refresh. Render rebuilds every pane each frame from availableGames
 * and re-attaches the callbacks. Name edits arrive through KeyPress and KeyDown and are written to
 * Options when editing ends.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	public class Lobby : Scene
	{
		/// <summary>
		/// Singleton that the nested callback classes call back into.
		/// </summary>
		public static Lobby		instance = new Lobby();
		private ArrayList		availableGames = new ArrayList(8);
		/// <summary>
		/// Games whose join attempt timed out; validGame matches entries by name and ip, so such
		/// games stay listed but are greyed and unclickable.
		/// </summary>
		private ArrayList		invalidGames = new ArrayList(8);

		public class AvailableGame
		{
			public string			name;
			public string			ip;
			public string			version;
			public string			hostname;
			public string			port;
			public SelectGame		selectGame = null;

			public AvailableGame(int index)
			{
				// The callback keeps only the row index; joinGame looks the game up by that index
				// at click time, so it acts on whatever entry holds that slot then.
				selectGame = new SelectGame(index);
			}
		}

		public class SelectGame : Gui.GuiCallback
		{
			private int	index = -1;

			public SelectGame(int gameIndex)
			{
				index = gameIndex;
			}
			public override void Toggle()
			{
				base.Toggle();
				Lobby.instance.joinGame(index);
			}
		}
		private class Host : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle();
				Lobby.instance.hostGame();
			}
		}
		private class EditGameName : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle();
				Lobby.instance.startEditGameName();
			}
		}
		private class EditPlayerName : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle();
				Lobby.instance.startEditPlayerName();
			}
		}

		public ArrayList AvailableGames
		{
			get
			{
				return availableGames;
			}
			set
			{
				availableGames = value;
			}
		}

		private EditGameName		editGameName = new EditGameName();
		private EditPlayerName		editPlayerName = new EditPlayerName();
		private Host				host = new Host();
		private Gui					gui = null;
		private TextUtils.Blinker	blinker = new TextUtils.Blinker();
		private AvailableGame		currentGame = null;
		
			/// <summary>
			/// Status line drawn at the bottom of the screen; an empty string hides it.
			/// </summary>
			private string descString = "";
		private string gameName = "GameName";
		private string playerName = "UserName";
		/// <summary>
		/// processHost and processUnhost are 0 when idle. A request sets one to 1, and Process
		/// counts it up: 1 to 2 on the next call and 2 to 3 on the one after, where it exceeds 2
		/// and the action runs.
		/// </summary>
		private int processHost = 0;
		private int processUnhost = 0;
		/// <summary>
		/// Seconds left until the next refreshGames call, counted down by Process and reset to
		/// lookForGamesTimeout.
		/// </summary>
		private float lookForGamesTime = 0.0f;
		private float lookForGamesTimeout = 4.0f;
		/// <summary>
		/// Seconds left on a pending join; nonzero also blocks further joinGame calls.
		/// </summary>
		private float joinGameTimeout = 0.0f;

		private bool editingGameName = false;
		private bool editingPlayerName = false;

		public Lobby()
			{

			}
		public override void Init()
		{
			base.Init();
			Active = true;
				gui = new Gui("LobbyUI");
			gui.Active = true;
			playerName = Options.instance.UserName;
			gameName = Options.instance.GameName;
			// Starts the refresh countdown at the full timeout because prepareLobby below already
			// refreshes the list.
			lookForGamesTime = lookForGamesTimeout;

			prepareLobby();
		}
		private void prepareLobby()
		{
			Online.instance.Init();
			Online.instance.deleteMyGames();
			Online.instance.refreshGames();
			descString = "Select game from list or click HostGame";
		}
		public override void DeInit()
		{
			base.DeInit();
			// Cleared so that joinGame, which refuses while this is nonzero, works again after the
			// next Init.
			joinGameTimeout = 0.0f;
			gui.DeInit();
		}
		public void MouseMove(int x, int y)
		{
			if (Active)
			{
				gui.MouseMove(x, y);
			}
		}
		public void MouseDown(int x, int y)
		{
			if (Active)
			{
				// Any click ends name editing and saves the names before the Gui dispatches the
				// click. A click on an edit box therefore restarts editing through its callback
				// after this reset.
				editingGameName = false;
				editingPlayerName = false;
				SaveOptions();
				gui.MouseDown(x, y);
			}
		}
		public override void Process(RenderInfo Info)
		{
			base.Process(Info);
			Online.instance.Process();
			gui.Process(Info.Time);

			if (editingGameName || editingPlayerName)
			{
				blinker.Process(Info.Time);
			}
			// A pending unhost takes priority over a pending host. While either is pending, the
			// join timeout and the periodic refresh do not count down.
			if (processUnhost > 0)
			{
				processUnhost++;
				if (processUnhost > 2)
				{
					processUnhost = 0;
					unHostGame();
				}
			}
			else if (processHost > 0)
			{
				processHost++;
				if (processHost > 2)
				{
					processHost = 0;
					// If createHost fails, the status stays "Hosting game..." and nothing else
					// changes.
					if (Online.instance.createHost(gameName))
					{
						Online.instance.refreshGames();
						descString = "Waiting for players to join...";
					}
				}
			}
			else
			{
				if (joinGameTimeout > 0.0f)
				{
					joinGameTimeout -= Info.Time;
					// For example, with the 10 seconds set by joinGame, the timeout expires after
					// 10 seconds of frame time. The game is then marked invalid and the lobby is
					// reset.
					if (joinGameTimeout <= 0.0f)
					{
						joinGameTimeout = 0.0f;
						invalidGames.Add(currentGame);
						prepareLobby();
					}
				}

				lookForGamesTime -= Info.Time;
				if (lookForGamesTime < 0)
				{
					lookForGamesTime = lookForGamesTimeout;
					Online.instance.refreshGames();
				}
			}
		}
		private void RenderEditBox(string txt, string paneName, string textName, Gui.GuiCallback callback, bool on)
		{
			// Shown with a "> " prefix, plus a "|" caret while this box is being edited and the
			// blinker is in its on phase.
			string text = "> "+txt;
			Gui.Pane editBack = gui.CreatePane(paneName);
			// Clicking the box pane fires the callback, which starts editing this field.
			editBack.target = callback;
			if (on)
			{
				if (blinker.blinkOn)
				{
					text += "|";
				}
			}

			Gui.ScreenTemplate.Text editText = gui.GetText(textName);
			GraphicsFont.instance.DrawTextScaled(gui.ToFont(editText.position.X), gui.ToFont(editText.position.Y), 0.0f, editText.size.X, editText.size.Y, editText.colour, text);
		}
		
		/// <summary>
		/// A game is joinable only if its version string equals this build's version and no
		/// invalidGames entry has the same name and ip.
		/// </summary>
		private bool validGame(AvailableGame game)
		{
			if (game.version != dx.Form1.Version)
			{
				return false;
			}
			foreach (AvailableGame invalid in invalidGames)
			{
				if (invalid.name == game.name && invalid.ip == game.ip)
				{
					return false;
				}
			}
			return true;
		}
		public override void Render(RenderInfo Info)
		{
			// While hosting, the name edit boxes and the host button are left out.
			bool host = (Online.instance.GameType == Online.EType.eHost);
			// Panes are rebuilt every frame, so click targets exist only for what the current
			// frame draws.
			gui.RemoveAllPanes();

			gui.CreatePane("back");
			gui.CreatePane("title");

			if (!host)
			{
				gui.RenderText("gamenamelabel");
				gui.RenderText("playernamelabel");
				gui.RenderText("hosttext");
				RenderEditBox(gameName, "gamename", "gamenametext", editGameName, editingGameName);
				RenderEditBox(playerName, "playername", "playernametext", editPlayerName, editingPlayerName);
			}

			Gui.ScreenTemplate.Text gametext = gui.GetText("gametext");
			float pos = 0.0f;
			float y = 0.0f;
			// Exactly eight rows are laid out. Rows past availableGames.Count get an empty backing
			// pane, and games beyond the eighth are not shown.
			for (int i=0;i<8;i++)
			{
				AvailableGame game = null;
				if (i < availableGames.Count)
				{
					game = (AvailableGame)availableGames[i];
				}
				
				Gui.Pane gameback = gui.CreatePane("gameback");
				// The first row takes its pane and text positions from the templates, and each
				// later row is moved down by the pane height.
				if (pos == 0.0f)
				{
					pos = gameback.position.Y;
					y = gametext.position.Y;
				}
				gameback.position.Y = pos;
				if (game != null)
				{
					System.Drawing.Color c = gametext.colour;
					// While hosting, the host's own local games are drawn green. Joinable games
					// get the select callback; others are drawn grey with no target.
					if (host && Online.instance.isLocalIP(game.ip))
					{
						c = System.Drawing.Color.Green;
					}
					else if (validGame(game))
					{
						gameback.target = game.selectGame;
					}
					else
					{
						c = System.Drawing.Color.FromArgb(70, 70, 70);
					}
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(gametext.position.X), gui.ToFont(y), 0.0f, gametext.size.X, gametext.size.Y, c, game.name);
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(gametext.position.X + 0.2f), gui.ToFont(y), 0.0f, gametext.size.X, gametext.size.Y, c, game.version);
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(gametext.position.X + 0.4f), gui.ToFont(y), 0.0f, gametext.size.X, gametext.size.Y, c, game.hostname);
					string internet = "(L)";
					// "(L)" is shown when the port equals Online.NullPort and "(R)" otherwise.
					if (game.port != Online.NullPort)
					{
						internet = "(R)";
					}
					GraphicsFont.instance.DrawTextScaled(gui.ToFont(gametext.position.X + 0.6f), gui.ToFont(y), 0.0f, gametext.size.X, gametext.size.Y, c, internet);
				}
				pos += gameback.size.Y;
				y += (gameback.size.Y);
			}

			Gui.Pane hostback = null;
			if (!host)
			{
				hostback = gui.CreatePane("host");
				hostback.target = this.host;
				if (gui.MouseHover(hostback))
				{
					gui.insertHighlight(hostback, "hosthighlight");
				}
			}
			if (descString != "")
			{
				Gui.ScreenTemplate.Text desctext = gui.GetText("desc");
				GraphicsFont.instance.DrawTextScaled(gui.ToFont(desctext.position.X), gui.ToFont(desctext.position.Y), 0.0f, desctext.size.X, desctext.size.Y, desctext.colour, descString);
			}
			gui.Render(Info.device);
		}

		private void SaveOptions()
		{
			Options.instance.UserName = playerName;
			Options.instance.GameName = gameName;
			Options.instance.Save();
		}

		public void KeyPress(int data)
		{
			if (editingGameName || editingPlayerName)
			{
				if (TextUtils.instance.validKey(data))
				{
					if (editingGameName)
					{
						TextUtils.processKey(data, ref gameName);
					}
					else if (editingPlayerName)
					{
						TextUtils.processKey(data, ref playerName);
					}
				}
			}
		}

		/// <summary>
		/// Escape while hosting starts a delayed unhost; otherwise it leaves Online and returns to
		/// the front end. Home reloads the screen definitions. Enter ends editing and saves the
		/// names.
		/// </summary>
		public override bool KeyDown(System.Windows.Forms.Keys key)
		{
			if (key == System.Windows.Forms.Keys.Escape)
			{
				if (Online.instance.GameType == Online.EType.eHost)
				{
					descString = "Unhosting game...";
					processUnhost = 1;
				}
				else
				{
					Online.instance.DeInit();
					FrontEnd.instance.PlayMusic = false;
					Scene.SetActiveScene(this, FrontEnd.instance);
				}
				return true;
			}
			if (key == System.Windows.Forms.Keys.Home)
			{
				new MapLoader().Load("Data/Screens.xml");
				return true;
			}
			if (editingGameName || editingPlayerName)
			{
				if (key == System.Windows.Forms.Keys.Enter)
				{
					editingGameName = false;
					editingPlayerName = false;
					SaveOptions();
				}
				else if (TextUtils.validKey(key))
				{
					if (editingGameName)
					{
						TextUtils.processKey(key, ref gameName);
					}
					else if (editingPlayerName)
					{
						TextUtils.processKey(key, ref playerName);
					}
				}
			}

			return base.KeyDown(key);
		}

		public void startEditGameName()
		{
			editingGameName = true;
			blinker.Init();
		}
		public void startEditPlayerName()
		{
			editingPlayerName = true;
			blinker.Init();
		}
		private void unHostGame()
		{
			Online.instance.DeInit();
			prepareLobby();
		}
		public void hostGame()
		{
			descString = "Hosting game...";
			processHost = 1;
		}
		/// <summary>
		/// Ignored while hosting or while a join is pending, and for an index past the list. On
		/// success it starts a 10-second timeout. On failure the status stays "Joining game..." and
		/// no timeout is set.
		/// </summary>
		public void joinGame(int index)
		{
			if (Online.instance.GameType == Online.EType.eHost)
			{
				return;
			}
			if (joinGameTimeout != 0.0f)
			{
				return;
			}
			if (index < availableGames.Count)
			{
				AvailableGame game = (AvailableGame)availableGames[index];
				descString = "Joining game...";
				if (Online.instance.joinGame(game.ip, game.port))
				{
					currentGame = game;
					joinGameTimeout = 10.0f;
				}
			}
		}
	}
}
