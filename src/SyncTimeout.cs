using System.Drawing.Text;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Displays a textbox to the user.  They must select continue
	/// onward to return to the menu
	/// </summary>
	public class SyncTimeout : Message
	{
		/// <summary>
		/// A single shared instance is used by callers.
		/// </summary>
		public static SyncTimeout instance = new SyncTimeout();

		public SyncTimeout()
		{
		}

		/// <summary>
		/// The initialiser, Duh!!!
		/// </summary>
		public override void Init()
		{
			base.Init();
			Active = true;

			titleText = "timeouttext";
			menu.AddItem("Ok", "");
		}

		/// <summary>
		/// Any menu choice, and Ok is the only item, stops the music, quits the online game and
		/// returns to the front end.
		/// </summary>
		protected override void MenuKeydown(string str)
		{
			Deinit();
			Music.StopMusic(Music.EType.eAction);
			Music.StopMusic(Music.EType.eAmbient);
			Online.instance.QuitGame();
			Scene.SetActiveScene(Scene.TheApp, FrontEnd.instance);
		}
	}
}
