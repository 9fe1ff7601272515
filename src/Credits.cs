/*
 * Shows the credits screen. Init builds a gui from the "CreditsUI" template with its back and
 * title panes, Render draws each named credit text from that template followed by the panes, and
 * Escape returns to the front end.
 */
namespace EvreRa
{
	/// <summary>
	/// Summary description for Credits.
	/// </summary>
	public class Credits : Scene
	{
		public static Credits instance = new Credits();

		private Gui gui = null;

		public Credits()
		{
		}

		public override void Init()
		{
			base.Init ();
			Active = true;
			gui = new Gui("CreditsUI");
			gui.AddPane(gui.CreatePane("back"));
			gui.AddPane(gui.CreatePane("title"));
			gui.Active = true;
		}

		public override bool KeyDown(System.Windows.Forms.Keys key)
		{
			// Only Escape is handled; every other key returns false so it is left to other
			// handlers.
			if (key == System.Windows.Forms.Keys.Escape)
			{
				FrontEnd.instance.PlayMusic = false;
				Scene.SetActiveScene(this, FrontEnd.instance);			
				return true;
			}
			return false;
		}

		public override void Render(RenderInfo Info)
		{
			gui.RenderText("programmingtitle");
			gui.RenderText("programming");

			gui.RenderText("musictitle");
			gui.RenderText("music");

			gui.RenderText("musicgametitle");
			gui.RenderText("musicgame");

			gui.RenderText("avatarstitle");
			gui.RenderText("avatars");

			gui.RenderText("end");
			gui.RenderText("email");

			gui.Render(Info.device);
		}
	}
}
