using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EvreRa;
using Xunit;

namespace EvreRa.Tests
{
	public class MenuTests
	{
		[Fact]
		public void StartLoadsEveryFileAndShowsTheMenu()
		{
			TestForm form = Game.Form;
			Assert.True(FrontEnd.instance.Active);
			string log = Game.Log();
			Assert.NotEmpty(Loading.FileList);
			foreach (Loading.File f in Loading.FileList)
			{
				Assert.Contains("loading file " + f.name, log);
			}
			Assert.Contains("loading complete", log);
			Assert.DoesNotContain("ERROR", log);

			// Data files read the same where decimals take a comma.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.True(new MapLoader().Load("Data/Screens/TargetUI.xml"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(0.45f, Game.Pane("TargetUI", "targetback").position.X, 3);

			// A file may start with an XML declaration.
			string file = System.IO.Path.GetTempFileName();
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Map/>\n");
			Assert.True(new MapLoader().Load(file));
			File.Delete(file);
		}

		[Fact]
		public void EntriesLeadToTheirScreensByKeyAndMouse()
		{
			TestForm form = Game.Form;
			Gui.ScreenTemplate.Text menu = Game.Text("FrontEndUI", "menu");

			form.MoveTo(menu.position.X, menu.position.Y + menu.size.Y * 0.5f);
			form.Key(Keys.Down);
			form.Key(Keys.Down);
			form.Key(Keys.Down);
			form.Key(Keys.Enter);
			Assert.True(Credits.instance.Active);
			Assert.False(FrontEnd.instance.Active);
			form.Key(Keys.Escape);
			Assert.True(FrontEnd.instance.Active);

			// Hovering the first row picks it, and a click there starts single-player setup.
			form.ClickAt(menu.position.X + 0.01f, menu.position.Y + menu.size.Y * 0.5f);
			Assert.True(GameSetup.instance.Active);
			Assert.Equal(Scenario.EGameType.eSinglePlayer, Scenario.instance.GameType);
			form.Key(Keys.Escape);
			Game.RunUntil(() => FrontEnd.instance.Active, 200);
			Assert.True(FrontEnd.instance.Active);

			// Up from the first entry wraps round to Quit, which asks the window to close.
			form.Key(Keys.Up);
			form.Key(Keys.Enter);
			Assert.True(form.QuitAsked);
			FrontEnd.instance.Init();
			FrontEnd.instance.Active = true;
		}
	}
}
