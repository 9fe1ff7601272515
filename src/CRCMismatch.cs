/*
 * Shows a one-option message titled by the "synctext" template text; choosing it stops both music
 * tracks, quits the online game and returns to the front end.
 */
namespace EvreRa
{
	/// <summary>
	/// Summary description for CRCMismatch.
	/// </summary>
	public class CRCMismatch : Message
	{
		public static CRCMismatch instance = new CRCMismatch();
		public CRCMismatch()
		{
		}

		public override void Init()
		{
			base.Init ();
			Active = true;
			titleText = "synctext";
			menu.AddItem("Ok", "");
		}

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
