/*
 * Supplies three random streams. Rnd and clientRnd share one seed and drive game results. fluffRnd
 * is seeded once from the clock and never reset. Reset picks a new seed from the clock and, when
 * hosting, sends it to the peer; Set adopts a given seed. Both Reset and Set rebuild Rnd and
 * clientRnd from it, and Restore rewinds them to the start of that seed. useClient chooses which
 * stream answers, and every draw can be logged with a tag for desync comparison.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace EvreRa
{
  public class Rand
  {
    /// <summary>
    /// Each stream is seeded from the clock's ticks cast to int.
    /// </summary>
    static public System.Random fluffRnd = new System.Random((int)System.DateTime.Now.Ticks);
    static public System.Random Rnd = new System.Random((int)System.DateTime.Now.Ticks);
    static public System.Random clientRnd = new System.Random((int)System.DateTime.Now.Ticks);
    static private int seed;
    static public bool useClient = false;
    
    public Rand()
    {
    }
    
    static public void Reset()
    {
      seed = (int)System.DateTime.Now.Ticks;
      // Both streams start from the same seed, so they produce identical sequences until draws
      // diverge.
      Rnd = new System.Random(seed);
      clientRnd = new System.Random(seed);
      if (Debug.instance.Desync)
        System.Console.Out.Write("reset {0}\n", seed);

      if (Online.instance.ActivelyHosting())
      {
        if (Debug.instance.Desync)
          System.Console.Out.Write("sending seed packet {0}\n", seed);
        
        Network.Packet p = new Network.Packet(Network.Packet.EMessage.eRandomSeed);
        p.addInt(seed);
        Network.instance.Send(p);
      }
    }
    /// <summary>
    /// Rebuilding from the stored seed replays the sequence from its first value.
    /// </summary>
    static public void Restore()
    {
      Rnd = new System.Random(seed);
      clientRnd = new System.Random(seed);
      if (Debug.instance.Desync)
        System.Console.Out.Write("restore\n");
    }
    
    static public void Set(int sd)
    {
      seed = sd;
      if (Debug.instance.Desync)
        System.Console.Out.Write("set {0}\n", seed);

      Restore();
    }

    static public float Float(string debug)
    {
      float ret = 0.0f;
      
      if (useClient)
      {
        ret = (float)(clientRnd.NextDouble());
        if (Debug.instance.Desync)
          Debug.instance.AddDesyncLog("cf '{0}' {1}\n", debug, ret);
      }
      else
      {
        ret = (float)(Rnd.NextDouble());
        if (Debug.instance.Desync)
          Debug.instance.AddDesyncLog("f '{0}' {1}\n", debug, ret);
      }
      return ret;
    }
    
    /// <summary>
    /// Scales a [0, 1) draw into [min, max) and logs the scaled value.
    /// </summary>
    static public float Float(string debug, float min, float max)
    {
      float range = max - min;

      float ret = 0.0f;

      if (useClient)
      {
        ret = (float)(clientRnd.NextDouble());
      }
      else
      {
        ret = (float)(Rnd.NextDouble());
      }          
      ret *= range;
      ret += min;

      if (useClient)
      {
        if (Debug.instance.Desync)
          Debug.instance.AddDesyncLog("cf '{0}' {1}\n", debug, ret); 
      }
      else
      {
        if (Debug.instance.Desync)
          Debug.instance.AddDesyncLog("f '{0}' {1}\n", debug, ret);
      }
      return ret;
    }
    static public int Int1D6(string debug)
    {
      // Truncating [1, 6.9999) gives 1 to 6; for example, a draw of 0.5 gives 1 + 0.5 × 5.9999 ≈
      // 3.99995, which becomes 3.
      return (int)Rand.Float(debug, 1.0f, 6.9999f);
    }
    static public int Int2D6(string debug)
    {
      // Two separate draws, tagged d1 and d2, so each die appears in the desync log.
      int a = Int1D6(debug+"d1");
      int b = Int1D6(debug+"d2");
      return a+b;
    }
    
    static public float FluffFloat()
    {
      return (float)(fluffRnd.NextDouble());
    }
  };
}
