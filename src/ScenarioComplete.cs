/*
 * The final phase of a scenario. Init builds the result message: a win when the other player quit,
 * "you win" or "you lose" in single player, or the winning side's player type otherwise. It also
 * resets packet IDs and switches to title music. Process always returns eScenarioComplete, so this
 * phase never moves on by itself. Time reports a fixed 1.0.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class ScenarioComplete : Phase
  {
    public ScenarioComplete() : base()
    {
    }

    public override void Init()
    {
      base.Init();

      if (Online.instance.OtherPlayerQuit)
      {
        // The flag is cleared once read, so the quit is reported only this once.
        Online.instance.OtherPlayerQuit = false;
        description = "Other player quit! you Win! press ESC to quit.";
      }
      else
      {
        // Single player reports from the local side's view. Otherwise the winning side's player type
        // is named.
        if (Scenario.instance.GameType == Scenario.EGameType.eSinglePlayer)
          description = "scenario complete! you "+Scenario.instance.Win+"! press ESC to quit.";
        else
        {
          string s = "";
          // A Win of "win" names the home side; any other value names the other side.
          if (Scenario.instance.Win == "win")
          {
            s = Scenario.instance.getHomePlayerType().name;
          }
          else
          {
            s = Scenario.instance.getOtherPlayerType().name;
          }
          description = "scenario complete! "+s+" Player wins! press ESC to quit.";
        }
      }
      
      // reset all IDs to 0
      Network.Packet.resetID();
      
      // change music

      Music.StopMusic(Music.EType.eAction);
      Music.StartMusic(Music.EType.eTitle);
      // The title music is started here, and this flag is set on the front end so it does not
      // start music again.
      FrontEnd.instance.PlayMusic = false;
    }

    /// <summary>
    /// Returns itself forever; leaving happens elsewhere, such as through the ESC quit prompt.
    /// </summary>
    public override EPhase Process(ref PhaseInfo Info)
    {
      return EPhase.eScenarioComplete;
    }
      
    public override float Time()
    {
      return 1.0f;
    }
  };
}
