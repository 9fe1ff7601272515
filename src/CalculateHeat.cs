/*
 * Runs the heat step for the selected mech as a timed phase. Init sets a countdown and a
 * description. Process counts the timer down each frame and fills the heat bar in MechGui. When
 * the timer expires it checks, in order, for an ammo explosion, a new shutdown and recovery from
 * an existing shutdown. Each outcome maps to the next phase through virtual hooks: the base hooks
 * return eNone and the per-player subclasses return their own EPhase values. WaitAfterHeat then
 * applies heat damage to the pilot and pauses briefly before handing back to heat selection.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class CalculateHeat : Phase
  {
    /// <summary>
    /// Starting value only; Init replaces it from the mech's heat whenever a mech is selected.
    /// </summary>
    private float timeout = 2.0f; 
      
    public override void Init()
    {
      base.Init();
                  
      Mech mech = (Mech)Objects.instance.GetSelectedMech();
      if (mech != null)
      {
        // With no selected mech, the countdown and description keep whatever they held before.
        timeout = getTimeout(mech);
                
        Mech.MechTemplate mechTemplate = mech.Template;

        // Only the text differs here; Process later sends a mech that is still shut down to
        // Recover.
        if (mech.AI.Shutdown)
        {
          description = "attempting shutdown recovery for "+mech.Pilot.Name+"'s "+mechTemplate.name;
        }
        else
        {
          description = "calculating heat for "+mech.Pilot.Name+"'s "+mechTemplate.name;
        }
      }
    }

    /// <summary>
    /// A mech carrying heat gets 2.0 seconds and a cold mech gets 1.5, so the bar fills faster when
    /// there is nothing to show.
    /// </summary>
    private float getTimeout(Mech mech)
    {
      if (mech.Heat > 0)
        return 2.0f;
      return 1.5f;
    }

    public override EPhase Process(ref PhaseInfo Info)
    {
      timeout -= Info.Time;
      Mech mech = (Mech)Info.Current;
      // t is recomputed from the current heat every frame, so the bar ratio below uses the latest
      // value rather than the one chosen in Init.
      float t = getTimeout(mech);
      if (timeout <= 0)
      {
        bool explode = false;
        bool shutdown = false;
        // An ammo explosion takes priority, and willShutdown is consulted only when no explosion
        // is coming.
        if (mech.willAmmoExplode())
        {
          explode = true;
        }
        else if (mech.willShutdown())
        {
          shutdown = true;
        }
        
        // The bar is forced full on the expiry frame, whatever branch follows.
        MechGui.instance.HeatTime = 1.0f;
        // The countdown is re-armed before returning, so the next run starts full even if Init
        // finds no mech.
        timeout = t;
        
        if (explode)
        {
          return Explode();
        }
        else if (shutdown)
        {
          return Shutdown();
        }
        else if (mech.AI.Shutdown)
        {
          // Reached only when there is no explosion and no new shutdown while the mech is already
          // shut down.
          return Recover();
        }

        // End of phase
        return Complete();
      }
      
      // The bar shows the elapsed fraction; for example, t = 2.0 with 0.5 seconds left gives 1 -
      // 0.25 = 0.75.
      MechGui.instance.HeatTime = 1.0f-(timeout/t);
      return Continue();
    }
    
    /// <summary>
    /// These hooks pick the next phase for each outcome, and the player subclasses override all
    /// five.
    /// </summary>
    protected virtual EPhase Explode()
    {
      return EPhase.eNone;
    }
    protected virtual EPhase Shutdown()
    {
      return EPhase.eNone;
    }
    protected virtual EPhase Recover()
    {
      return EPhase.eNone;
    }
    protected virtual EPhase Complete()
    {
      return EPhase.eNone;
    }
    protected virtual EPhase Continue()
    {
      return EPhase.eNone;
    }
  };
  /// <summary>
  /// Maps heat outcomes to player 1's phases; Continue returns this same phase so the countdown
  /// keeps running.
  /// </summary>
  public class Player1CalculateHeat : CalculateHeat
  {    
    protected override EPhase Explode()
    {
      return EPhase.ePlayer1AmmoExplosion;
    }
    protected override EPhase Shutdown()
    {
      return EPhase.ePlayer1Shutdown;
    }
    protected override EPhase Recover()
    {
      return EPhase.ePlayer1ShutdownRecover;
    }
    protected override EPhase Complete()
    {
      return EPhase.ePlayer1WaitAfterHeat;
    }
    protected override EPhase Continue()
    {
      return EPhase.ePlayer1CalculateHeat;
    }
  };
  
  public class WaitAfterHeat : Phase
  {
    private float timer = 0.0f;

    public override void Init()
    {
      base.Init();
      description = "";
      Mech mech = (Mech)Objects.instance.GetSelectedMech();
      if (mech == null)
      {
        timer = 0.0f;
        return;
      }

      // Below 15 heat, no damage is checked at all.
      if (mech.Heat >= 15.0f)
      {
        Location head = mech.GetLocation("Head");
        int numLifeSupport = head.NumberOfItems("LifeSupport");
        // those with two life supports are spared
        if (numLifeSupport != 2)
        {
          // Heat above 25 deals 12 damage, and 15 through 25 inclusive deals 1; for example, heat
          // 25 deals 1 and heat 25.5 deals 12. From the starting health of 6, the 12-point hit
          // takes a pilot to zero or below.
          if (mech.Heat > 25.0f)
          {
            mech.Pilot.applyDamage(12);
            description = mech.Pilot.Name+" suffers extreme damage from heat";
          }
          else if (mech.Heat >= 15.0f)
          {
            mech.Pilot.applyDamage(1);
            description = mech.Pilot.Name+" suffers damage from heat";
          }
          
          // Checked only inside the damage branch, so a pilot can die here only on a turn when
          // heat damage was applied.
          if (mech.Pilot.Health <= 0)
          {
            description = mech.Pilot.Name+" dies from heat";
            mech.Die();
            ChooseSelected.back = true;
          }
        }
      }
      
      // The pause is 1.5 seconds after a hot turn and 0.1 seconds when the mech has no heat.
      if (mech.Heat > 0)
        timer = 1.5f;
      else
        timer = 0.1f;
    }

    public override EPhase Process(ref PhaseInfo Info)
    {
      timer -= Info.Time;
      if (timer <= 0.0f)
      {
        // The mech is deselected before moving on, so the next heat selection does not pick it
        // again as current.
        Info.Current.SetSelected(false);
        return Complete();
      }
      
      return Continue();
    }
    protected virtual EPhase Continue()
    {
      return EPhase.eNone;
    }
    protected virtual EPhase Complete()
    {
      return EPhase.eNone;
    }
  };
  /// <summary>
  /// Player 1 waits in this phase, then returns to choosing the next mech for heat.
  /// </summary>
  public class Player1WaitAfterHeat : WaitAfterHeat
  {    
    protected override EPhase Continue()
    {
      return EPhase.ePlayer1WaitAfterHeat;
    }
    protected override EPhase Complete()
    {
      return EPhase.ePlayer1ChooseSelectedForHeat;
    }
  };
  /// <summary>
  /// Player 2's counterpart to the player 1 wait phase.
  /// </summary>
  public class Player2WaitAfterHeat : WaitAfterHeat
  {    
    protected override EPhase Continue()
    {
      return EPhase.ePlayer2WaitAfterHeat;
    }
    protected override EPhase Complete()
    {
      return EPhase.ePlayer2ChooseSelectedForHeat;
    }
  };
  /// <summary>
  /// Maps heat outcomes to player 2's phases, mirroring the player 1 subclass.
  /// </summary>
  public class Player2CalculateHeat : CalculateHeat
  {    
    protected override EPhase Explode()
    {
      return EPhase.ePlayer2AmmoExplosion;
    }
    protected override EPhase Shutdown()
    {
      return EPhase.ePlayer2Shutdown;
    }
    protected override EPhase Recover()
    {
      return EPhase.ePlayer2ShutdownRecover;
    }
    protected override EPhase Complete()
    {
      return EPhase.ePlayer2WaitAfterHeat;
    }
    protected override EPhase Continue()
    {
      return EPhase.ePlayer2CalculateHeat;
    }
  };
}
