/*
 * Closes a round. Init asks the scenario whether it has finished. If it has not, Init recalculates
 * player order, announces initiative and sets a two-second pause. In both cases Init sums the
 * mechs' checksums into Online.instance.CRC for desync checking. After the pause, Process ends the
 * phase on every mech and clears placeholders unless the scenario is over. It then goes either to
 * eScenarioComplete or, after a random reset and global end-of-phase work, to ePrimarySync.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class EndOfPhase : Phase
  {
    private float timer = 2.0f;
    private bool scenarioFinished = false;
    
    public override void Init()
    {
      scenarioFinished = Scenario.instance.Finished(false);
      if (scenarioFinished)
      {
        // A zero timer means Process skips the pause on its first call.
        timer = 0.0f;
      }
      else
      {
        timer = 2.0f;
        Scenario.instance.CalculatePlayerOrder();

        string playerOne = Player.getPlayer1().PlayerType.name+" player";      
        string playerTwo = Player.getPlayer2().PlayerType.name+" player";
        description = playerTwo+" wins the initiative, "+playerOne+" goes first";
      }
      
      // calculate checksum, for desync checking
      Online.instance.CRC = 0;
      // no guarentee that this won't change between calls
      foreach (Object o in Mech.AllMechs)
      {
        // Only eMech objects add to the checksum, and it is a plain sum, so visiting order does
        // not change it.
        if (o.HasType(Object.EType.eMech))
        {
          Mech m = (Mech)o;
          Online.instance.CRC += m.getCRC();
        }
      }
      if (Debug.instance.Desync)
      {
        Debug.instance.AddDesyncLog("crc={0}\n", Online.instance.CRC);
        Debug.instance.WriteDesyncLog();
      }
      
      base.Init();
    }

    public override EPhase Process(ref PhaseInfo Info)
    {
      // The phase returns itself until the pause has run out.
      if (timer > 0.0f)
      {
        timer -= Info.Time;
        return EPhase.eEndOfPhase;
      }
      
      // do what needs to be done
      foreach (Object o in Mech.AllMechs)
      {
        if (o.HasType(Object.EType.eMech))
        {
          Mech m = (Mech)o;
          m.EndOfPhase();
        }
        else if (!scenarioFinished && o.HasType(Object.EType.eMechPlaceholder))
        {
          // Placeholders are left alone when the scenario is finished.
          o.Dead = true;
        }
      }
      
      // force garbage collect - probably unnecessary
      System.GC.Collect();
      
      if (scenarioFinished)
      {
        // Hands camera control to the scenario-complete screen.
        Camera.MainCamera.CaptureAction = true;
        return EPhase.eScenarioComplete;
      }
      
      Music.StopMusic(Music.EType.eAction);
      
      if (!Online.instance.ShouldProcess())
      {
        // reset seed at beginning of every round to keep things in sync.
        Rand.Reset();
      }
      
      // do global AI end of phase stuff
      GlobalAI.instance.EndOfPhase();
      Scenario.instance.EndOfPhase();
      // Continues to the sync phase that begins the next round.
      return EPhase.ePrimarySync;
    }
  };
}
