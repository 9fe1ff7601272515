/*
 * Plays out an ammo explosion in two timed stages. After 1 second, the mech's highest ammo is
 * destroyed. After a further 6 seconds, the mech is deselected and ChooseSelected.back is set if
 * the mech died. The timers are then re-armed and the phase hands back to heat selection for that
 * player. Time reports a fixed 1.0.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class PlayerAmmoExplosion : Phase
  {
    private float preTimeout = 0;
    private float postTimeout = 0;
      
    public PlayerAmmoExplosion() : base()
    {
      description = "ammo explodes!";
    }
      
    public override float Time()
    {
      return 1.0f;
    }
    
    public override void Init()
    {
      preTimeout = 1.0f;
      // Destruction happens at the end of the first stage, and the mech stays selected during the
      // second.
      postTimeout = 6.0f;
    }

    public override EPhase Process(ref PhaseInfo Info)
    {
      Mech mech = (Mech)Info.Current;
      
      if (preTimeout > 0.0f)
      {
        preTimeout -= Info.Time;
        if (preTimeout <= 0.0f)
        {
          // Runs once, on the frame the first timer crosses zero.
          mech.DestroyHighestAmmo();
        }
      }
      else if (postTimeout > 0.0f)
      {
        postTimeout -= Info.Time;
        if (postTimeout <= 0.0f)
        {
          mech.SetSelected(false);
          if (mech.Dead)
            ChooseSelected.back = true;
          // Resets both timers so the next explosion again takes the full 1 + 6 seconds.
          Init();
          return Complete();
        }
      }
      return Continue();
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
  public class Player1AmmoExplosion : PlayerAmmoExplosion
  {
    protected override EPhase Complete()
    {
      return EPhase.ePlayer1ChooseSelectedForHeat;
    }
    protected override EPhase Continue()
    {
      return EPhase.ePlayer1AmmoExplosion;
    }
  };

  public class Player2AmmoExplosion : PlayerAmmoExplosion
  {
    protected override EPhase Complete()
    {
      return EPhase.ePlayer2ChooseSelectedForHeat;
    }
    protected override EPhase Continue()
    {
      return EPhase.ePlayer2AmmoExplosion;
    }
  };
}
