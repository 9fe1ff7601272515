/*
 * Runs the title screen. Init builds the GUI panes and the five menu entries and may start the
 * title music. Each frame, Process lays the menu out under the "menu" text template and hands it
 * the pointer once the pointer has moved. Render then draws the highlight bar, the entries and the
 * current entry's description. Keys and clicks both end in Choose, which leaves for the scene that
 * the entry's index names.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Main menu. Entries are picked with Up/Down and Enter or Space, or by hovering and clicking.
	/// </summary>
	public class FrontEnd : Scene
	{
		public static FrontEnd instance = new FrontEnd();

		private Gui gui = null;
		private Gui.Pane highlight = null;
		private Menu menu = new Menu();
		private bool playMusic = true;
		/// <summary>
		/// Last pointer position in client pixels; the -1 start is never read, because mouseMoved
		/// stays false until the first move.
		/// </summary>
		private int mouseX = -1;
		private int mouseY = -1;
		private bool mouseMoved = false;

		public FrontEnd()
		{
		}

		/// <summary>
		/// False keeps the title music that is already playing; the next showing starts it again.
		/// </summary>
		public bool PlayMusic
		{
			set { playMusic = value; }
		}

		public override void Init()
		{
			base.Init();
			Active = true;
			gui = new Gui("FrontEndUI");
			gui.CreatePane("back");
			gui.CreatePane("title");
			highlight = gui.CreatePane("menuhighlight");
			gui.Active = true;
			menu.Deinit();
			// The order of these entries fixes the indices Choose switches on, from 0 for Single
			// Player to 4 for Quit, so adding or reordering entries means changing Choose too.
			menu.AddItem("Single Player", "Choose a team and fight the computer.");
			menu.AddItem("Two Players", "Two players take turns on this machine, each with a team.");
			menu.AddItem("Online", "Host or join a game against a player over the network.");
			menu.AddItem("Credits", "Who made the game.");
			menu.AddItem("Quit", "Leave the game.");
			if (playMusic)
			{
				Music.StartMusic(Music.EType.eTitle);
			}
			playMusic = true;
		}

		public override void DeInit()
		{
			base.DeInit();
			gui.DeInit();
			menu.Deinit();
		}

		public void MouseMove(int x, int y)
		{
			mouseX = x;
			mouseY = y;
			mouseMoved = true;
		}

		public void MouseDown(int x, int y)
		{
			// A click is ignored unless menu.MouseActive() is true; the entry chosen is menu.Index
			// as the last Process left it.
			if (Active && menu.MouseActive())
			{
				Choose(menu.Index);
			}
		}

		public override bool KeyDown(Keys key)
		{
			// The menu gets the key first; any key either the menu or Enter/Space takes returns
			// true, which stops Form1.OnKeyDown from passing it to later scenes.
			if (menu.KeyDown(key))
			{
				return true;
			}
			if (key == Keys.Enter || key == Keys.Space)
			{
				Choose(menu.Index);
				return true;
			}
			return false;
		}

		private void Choose(int index)
		{
			Gui.PlaySound(Gui.ESounds.eEnter);
			switch (index)
			{
				case 0:
					Scenario.instance.GameType = Scenario.EGameType.eSinglePlayer;
					Scene.SetActiveScene(this, GameSetup.instance);
					break;
				case 1:
					Scenario.instance.GameType = Scenario.EGameType.eMultiPlayer;
					Scene.SetActiveScene(this, GameSetup.instance);
					break;
				// Online is multiplayer like Two Players but goes to the Lobby rather than
				// straight to GameSetup.
				case 2:
					Scenario.instance.GameType = Scenario.EGameType.eMultiPlayer;
					Scene.SetActiveScene(this, Lobby.instance);
					break;
				case 3:
					Scene.SetActiveScene(this, Credits.instance);
					break;
				case 4:
					// Application.Exit closes the form, so Form1's loop ends and DeInitGame runs.
					Scene.SetActiveScene(this, null);
					Application.Exit();
					break;
			}
		}

		/// <summary>
		/// The mouse is tested only after it moves, so a still pointer does not undo a key choice.
		/// </summary>
		public override void Process(RenderInfo Info)
		{
			Gui.ScreenTemplate.Text text = gui.GetText("menu");
			// The top Y and row height come from the template again every frame; Render uses the
			// same two values, so the rows tested and the rows drawn agree.
			menu.Init(text.position.Y, text.size.Y);
			if (mouseMoved)
			{
				mouseMoved = false;
				// The pointer goes in as a 0..1 fraction of the viewport, so x 512 on a 1024-wide
				// viewport gives 0.5.
				menu.Process((float)mouseX / Info.device.Viewport.Width, (float)mouseY / Info.device.Viewport.Height);
			}
			Music.Process(Info.Time);
		}

		public override void Render(RenderInfo Info)
		{
			Info.device.BeginScene();
			Gui.ScreenTemplate.Text text = gui.GetText("menu");
			// The bar drops one row height per index, so a top of 0.4 with rows of 0.05 puts entry
			// 2 at 0.5.
			highlight.position.Y = text.position.Y + text.size.Y * menu.Index;
			gui.Render(Info.device);
			float y = text.position.Y;
			for (int i = 0; i < menu.Size; i++)
			{
				System.Drawing.Color colour = i == menu.Index ? System.Drawing.Color.Yellow : text.colour;
				// This only queues the text in TextList, and Form1.Frame draws that queue after
				// every scene has rendered, so the words land over the GUI panes.
				GraphicsFont.instance.DrawTextScaled(gui.ToFont(text.position.X), gui.ToFont(y), 0, text.size.X, text.size.Y, colour, menu.Name(i));
				y += text.size.Y;
			}
			text = gui.GetText("description");
			GraphicsFont.instance.DrawTextScaled(gui.ToFont(text.position.X), gui.ToFont(text.position.Y), 0, text.size.X, text.size.Y, text.colour, menu.Description(menu.Index));
			Info.device.EndScene();
		}
	}
}
