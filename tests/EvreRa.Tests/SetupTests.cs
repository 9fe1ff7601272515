using System.Windows.Forms;
using System.Xml;
using EvreRa;
using Xunit;

namespace EvreRa.Tests
{
	public class SetupTests
	{
		[Fact]
		public void TeamOverTheCapIsRefusedUntilAMechIsDropped()
		{
			TestForm form = Game.Form;
			try
			{
				Gui.ScreenTemplate.Text menu = Game.Text("FrontEndUI", "menu");
				form.ClickAt(menu.position.X, menu.position.Y + menu.size.Y * 0.5f);
				Assert.True(GameSetup.instance.Active);
				Game.ClickPane("GameSetupUI", "100tonsbutton");
				// One click flips the setting read from the options.
				bool randomPilots = !GameSetup.instance.HasRandomPilots;
				Game.ClickPane("GameSetupUI", "randompilotbutton");
				Assert.Equal(randomPilots, GameSetup.instance.HasRandomPilots);
				Game.ClickPane("GameSetupUI", "desertbutton");
				// A pack toggled while the carousel turns rebuilds it, and it still turns and selects.
				form.Key(Keys.Right);
				Game.ClickPane("GameSetupUI", "modbutton");

				// Enough of the first mech to go over 100 tons.
				Mech.MechTemplate first = (Mech.MechTemplate)GameSetup.instance.getValidMechTemplates()[0];
				int count = (int)(100 / first.weight) + 1;
				for (int i = 0; i < count; i++)
					form.Key(Keys.Enter);
				Game.ClickPane("GameSetupUI", "continue");
				Assert.True(GameSetup.instance.Active);

				// Clicking the last chosen mech drops it, and the team now fits.
				float slot = Game.Pane("GameSetupUI", "selectedback").size.X;
				Game.ClickPane("GameSetupUI", "selectedback", slot * (count - 1));
				Game.ClickPane("GameSetupUI", "continue");
				Assert.True(Scene.TheApp.Active);
				int mine = 0;
				foreach (Mech m in Mech.Mechs)
					if (m.Clan == Scenario.instance.Player1)
					{
						Assert.Equal(first, m.Template);
						mine++;
					}
				Assert.Equal(count - 1, mine);

				// The choices were saved on leaving setup, and the next start reads them back.
				XmlDocument doc = new XmlDocument();
				doc.Load("Data/Options/LocalOptions.xml");
				Assert.Equal("100", doc.GetElementsByTagName("Tons")[0].Attributes["value"].Value);
				Assert.Equal("Desert", doc.GetElementsByTagName("WorldType")[0].Attributes["value"].Value);
				Options.instance.Tons = 400;
				Options.instance.WorldType = "Normal";
				new MapLoader().Load("Data/Options/LocalOptions.xml");
				Assert.Equal(100, Options.instance.Tons);
				Assert.Equal("Desert", Options.instance.WorldType);
				Assert.Equal(randomPilots, Options.instance.RandomPilots);
			}
			finally
			{
				Game.BackToMenu();
			}
		}
	}
}
