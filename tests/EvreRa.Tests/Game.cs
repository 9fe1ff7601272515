using System;
using System.IO;
using System.Windows.Forms;
using EvreRa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreRa.Tests
{
	/// <summary>
	/// The program's own window, driven as a player would: keys and the mouse go in through
	/// Form1's handlers, and each Frame is one turn of its frame loop.
	/// </summary>
	public class TestForm : dx.Form1
	{
		public bool QuitAsked;

		public void Key(Keys key)
		{
			OnKeyDown(new KeyEventArgs(key));
			OnKeyUp(new KeyEventArgs(key));
			Frame();
		}

		public void Type(string text)
		{
			foreach (char c in text)
			{
				OnKeyPress(new KeyPressEventArgs(c));
			}
			Frame();
		}

		/// <summary>Moves to a point given as fractions of the window, then clicks there.</summary>
		public void ClickAt(float fx, float fy, MouseButtons button = MouseButtons.Left)
		{
			int x = (int)(fx * ClientSize.Width), y = (int)(fy * ClientSize.Height);
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
			Frame();
			OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
			OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
			Frame();
		}

		public void RightDrag(float fx, float fy, float tx, float ty)
		{
			MoveTo(fx, fy);
			OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, (int)(fx * ClientSize.Width), (int)(fy * ClientSize.Height), 0));
			MoveTo(tx, ty);
			OnMouseUp(new MouseEventArgs(MouseButtons.Right, 1, (int)(tx * ClientSize.Width), (int)(ty * ClientSize.Height), 0));
		}

		public void Wheel(int delta)
		{
			OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
			Frame();
		}

		public void MoveTo(float fx, float fy)
		{
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, (int)(fx * ClientSize.Width), (int)(fy * ClientSize.Height), 0));
			Frame();
			Frame();
		}

		/// <summary>Quitting would end the test run: the request is noted and refused.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			QuitAsked = true;
			e.Cancel = true;
		}
	}

	public static class Game
	{
		static TestForm form;

		/// <summary>The window, started once for the whole run and brought back to the main menu.</summary>
		public static TestForm Form
		{
			get
			{
				if (form == null)
				{
					string dir = System.IO.Path.GetDirectoryName(typeof(Game).Assembly.Location);
					while (!File.Exists(System.IO.Path.Combine(dir, "Data/Files.xml")))
					{
						dir = System.IO.Path.GetDirectoryName(dir.TrimEnd('/'));
					}
					Environment.CurrentDirectory = dir;
					// The game saves its settings here; the shipped file is put back at the end.
					byte[] options = File.ReadAllBytes("Data/Options/LocalOptions.xml");
					AppDomain.CurrentDomain.ProcessExit += delegate { File.WriteAllBytes(System.IO.Path.Combine(dir, "Data/Options/LocalOptions.xml"), options); };
					form = new TestForm();
					form.Show();
					form.InitGame();
					Assert.True(RunUntil(() => FrontEnd.instance.Active, 50), "main menu not reached");
				}
				return form;
			}
		}

		public static bool RunUntil(Func<bool> done, int frames)
		{
			for (int i = 0; i < frames && !done(); i++)
			{
				Form.Frame();
				Application.DoEvents();
			}
			return done();
		}

		public static Phase.EPhase Phase
		{
			get { return (Phase.EPhase)typeof(App).GetField("currentPhase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Scene.TheApp); }
		}

		/// <summary>From the main menu: the entry at row, then each carousel step (+1 right, 0 stay) selects a mech, then Continue.</summary>
		public static void StartGame(int row, params int[] picks)
		{
			Gui.ScreenTemplate.Text menu = Text("FrontEndUI", "menu");
			Form.ClickAt(menu.position.X + 0.01f, menu.position.Y + menu.size.Y * (row + 0.5f));
			Assert.True(GameSetup.instance.Active);
			ClickPane("GameSetupUI", "400tonsbutton");
			foreach (int step in picks)
			{
				if (step > 0)
				{
					Form.Key(Keys.Right);
					RunUntil(() => false, 30);
				}
				Form.Key(Keys.Enter);
			}
			Gui.ScreenTemplate.Pane next = Pane("GameSetupUI", "continue");
			Form.ClickAt(next.position.X + next.size.X / 2, next.position.Y + next.size.Y / 2);
		}

		/// <summary>A point of the world as fractions of the window, through the game's camera.</summary>
		public static Microsoft.DirectX.Vector2 Screen(Microsoft.DirectX.Vector3 world)
		{
			Microsoft.DirectX.Vector3 v = Microsoft.DirectX.Vector3.TransformCoordinate(world, Camera.MainCamera.CurrentView * Camera.MainCamera.CurrentProjection);
			return new Microsoft.DirectX.Vector2((v.X + 1) / 2, (1 - v.Y) / 2);
		}

		/// <summary>Points the mouse at a world point and lets a frame pick what is under it.</summary>
		public static Microsoft.DirectX.Vector2 Hover(Microsoft.DirectX.Vector3 world)
		{
			Microsoft.DirectX.Vector2 p = Screen(world);
			Form.MoveTo(p.X, p.Y);
			return p;
		}

		/// <summary>Escape in a battle, then a click on the prompt's Yes (row 0) or No (row 1).</summary>
		public static void Quit(int row)
		{
			Form.Key(Keys.Escape);
			Assert.True(QuitGame.instance.Active);
			Gui.ScreenTemplate.Text title = Text("QuitUI", "quittext"), menu = Text("QuitUI", "menu");
			Form.ClickAt(menu.position.X, title.position.Y + title.size.Y + menu.size.Y * (row + 0.5f));
		}

		/// <summary>Leaves a battle, whatever state it is in, for the main menu.</summary>
		public static void BackToMenu()
		{
			Debug.instance.FPSMultiplier = 1;
			dx.Form1.Soak = false;
			if (QuitGame.instance.Active)
				Form.Key(Keys.Escape);
			if (Scene.TheApp.Active)
				Quit(0);
			if (GameSetup.instance.Active)
			{
				Form.Key(Keys.Escape);
				RunUntil(() => FrontEnd.instance.Active, 200);
			}
			Assert.True(FrontEnd.instance.Active);
		}

		/// <summary>Where a template's text is on screen, as fractions of the window.</summary>
		public static Gui.ScreenTemplate.Text Text(string screen, string name)
		{
			Assert.True(Form.Visible);
			return Gui.FindScreenTemplate(screen).getText(name);
		}

		public static Gui.ScreenTemplate.Pane Pane(string screen, string name)
		{
			Assert.True(Form.Visible);
			return Gui.FindScreenTemplate(screen).getPane(name);
		}

		/// <summary>Clicks the middle of a screen's pane, moved right by dx.</summary>
		public static void ClickPane(string screen, string name, float dx = 0)
		{
			Gui.ScreenTemplate.Pane p = Pane(screen, name);
			Form.ClickAt(p.position.X + dx + p.size.X / 2, p.position.Y + p.size.Y / 2);
		}

		public static string Log()
		{
			using (FileStream f = new FileStream("Data/DebugLog.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader r = new StreamReader(f))
				return r.ReadToEnd();
		}
	}
}
