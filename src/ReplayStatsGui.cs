/*
 * ReplayPlayer replays recorded moves and targets. Its lists are filled by addDestination and
 * addTarget, and it steps forward one entry after each attack. ReplayStatsGui collects combat
 * events for the mech it targets and draws them as lines of text. The AddStat overloads merge
 * differently: one removes duplicates, two accumulate amounts and one always appends. Render
 * rebuilds the text each frame in insertion order, colouring each line good or bad.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class ReplayPlayer : Player
  {
    private ArrayList destinations = new ArrayList(32);
    private ArrayList angles = new ArrayList(32);
    private ArrayList targets = new ArrayList(32);
    /// <summary>
    /// One index serves both destinations and targets. It advances only in DeinitAttack, so a move
    /// and its attack read the same entry.
    /// </summary>
    int currentIndex = 0;
    
    public ReplayPlayer(Clan cln, Scenario.PlayerType type) : base(cln, type)
    {
    }
    
    public void addDestination(Vector3 pos, float angle)
    {
      destinations.Add(pos);
      angles.Add(angle);
    }
    public override bool ProcessMove(Mech mech, float time)
    {
      // Returns the recorded destination at the current index rather than computing a move.
      destination = (Vector3)destinations[currentIndex];
      return true;
    }
    public void addTarget(int target)
    {
      targets.Add(target);
    }
    public override bool ProcessTarget(Mech mech)
    {
      // Stored object IDs are resolved back to objects only when targeting.
      target = Objects.instance.GetObject((int)targets[currentIndex]);
      return true;
    }
    
    public override void DeinitAttack()
    {
      base.DeinitAttack();
      currentIndex++;
    }
  };

  public class ReplayStatsGui : Gui
  {
    public static ReplayStatsGui instance = new ReplayStatsGui();
    public enum EType
    {
      eDamage,
      eDFADamage,
      eCriticalDamage,
      eHit,
      eDFAHit,
      eDamaged,
      eBlownOff,
      ePilotFallDamage,
      eFallDamage,
      eDead,
      eRedText,
      eExplodes,
    }
    
    /// <summary>
    /// data[0] usually holds the part or message text, and data[1] holds a pilot name or a related
    /// part name.
    /// </summary>
    private class Info
    {
      public EType type;
      public int ID;
      public float amount;
      public string[] data = new string[2];
    };
    
    private ArrayList items = new ArrayList(32);
    
    public ReplayStatsGui()
    {
    }
    
    protected override void TargetSet()
    {
      // The panel is active exactly while it has a target.
      Active = Target != null;
    }

    /// <summary>
    /// Reads the static instance's target; with no target, every stat is dropped.
    /// </summary>
    private bool isValid(int owner)
    {
      if (instance.Target != null)
      {
        if (owner == instance.Target.ID)
        {
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Removes duplicates by type and data[0]. An eBlownOff also removes entries whose data[1]
    /// equals data, so a part recorded by the two-string overload disappears once it reads
    /// "destroyed".
    /// </summary>
    public void AddStat(int owner, EType type, string data)
    {
      if (!isValid(owner))
        return;
      
      for (int i = 0; i < items.Count; i++)
      {
        Info info = (Info)items[i];
        // special case. when a part on a mech is destroyed, remove its damaged text
        if (type == EType.eBlownOff && info.data[1] == data)
        {
          items.RemoveAt(i);
          // Steps back so the element shifted into slot i is not skipped.
          i--;
        }
        else if (info.type == type && info.data[0] == data)
        {
          return;
        }
      }
        
      // if not found, add
      Info newInfo = new Info();
      newInfo.type = type;
      newInfo.data[0] = data;
      items.Add(newInfo);
    }
    /// <summary>
    /// Never merged, so the same pair can appear more than once.
    /// </summary>
    public void AddStat(int owner, EType type, string data1, string data2)
    {
      if (!isValid(owner))
        return;

      // can have multiples of these
      Info newInfo = new Info();
      newInfo.type = type;
      newInfo.data[0] = data1;
      newInfo.data[1] = data2;
      items.Add(newInfo);
    }
    
    /// <summary>
    /// Sums amounts for a matching type and data[0] without rounding.
    /// </summary>
    public void AddStat(int owner, EType type, string data, float amount)
    {
      if (!isValid(owner))
        return;

      foreach (Info info in items)
      {
        if (info.type == type && info.data[0] == data)
        {
          info.amount += amount;
          return;
        }
      }
        
      // if not found, add
      Info newInfo = new Info();
      newInfo.type = type;
      newInfo.data[0] = data;
      newInfo.amount = amount;
      items.Add(newInfo);
    }
    
    /// <summary>
    /// Merges by type and mech ID, rounding the running total to one decimal; for example, 2.14 +
    /// 1.0 is stored as 3.1. The first amount is stored unrounded.
    /// </summary>
    public void AddStat(int owner, EType type, int id, float amount)
    {
      if (!isValid(owner))
        return;

      // first scan to see if piece exists already
      foreach (Info info in items)
      {
        if (info.type == type && info.ID == id)
        {
          info.amount = (float)Math.Round(info.amount+amount, 1);
          return;
        }
      }

      // if not found, add
      Info newInfo = new Info();
      newInfo.amount = amount;
      newInfo.type = type;
      newInfo.ID = id;

      // Names are captured when the entry is created. If the ID no longer resolves, placeholder
      // text is stored and getPilotAndType prints "destroyed mech".
      Object o = Objects.instance.GetObject(id);
      if (o != null)
      {
        Mech mech = (Mech)o;
        Mech.MechTemplate template = mech.Template;
        newInfo.data[0] = template.name;
        newInfo.data[1] = mech.Pilot.Name;
      }
      else
      { // if this person blows themselves up? for instance?
        newInfo.data[0] = "destroyed mech";
        newInfo.data[1] = "";
      }
      items.Add(newInfo);
    }
    
    public void ClearItems()
    {
      items.Clear();
    }
    
    public override void DeInit()
    {
      base.DeInit();
      items.Clear();
    }
    
    private string getPilotAndType(Info item)
    {
      string s;
      if (item.data[1] != "")
      {
        s = item.data[1]+"'s "+item.data[0];
      }
      else
      {
        s = "destroyed mech";
      }
      return s;
    }
    
    public override void Render(Microsoft.DirectX.Direct3D.Device device)
    {
      if (Active)
      {
        // Panes are cleared each frame before base.Render, so only this text is drawn.
        panes.Clear();
        
        // Lines start near the left edge and move down 0.052 each.
        float xPos = -0.95f;
        float yPos = 0.4f;
        float yOff = 0.052f;

        bool dead = false;

        foreach (Info item in items)
        {
          string s = "";
          Color c = RenderUtils.instance.replayBadColour;

          // Truncates toward zero to one decimal; for example, 3.78 shows as 3.7.
          float rounded = (int)(item.amount*10.0f);
          rounded /= 10.0f;
          
          switch (item.type)
          {
            case EType.eHit:
              {
                string pilotAndType = getPilotAndType(item);
                // When the target is missing or dead, only the first eHit or eDFAHit in list order
                // is shown as the killing blow. The dead flag is shared by both types.
                if (((Target == null) || Target.Dead) && !dead)
                {
                  s = "killed by "+ pilotAndType;
                  dead = true;
                }
                else
                {
                  s = "hit by " +pilotAndType+ " for " +rounded;
                }
              }
              break;
            case EType.eDFAHit:
              {
                string pilotAndType = getPilotAndType(item);
                if (((Target == null) || Target.Dead) && !dead)
                {
                  s = "stomped to death by "+ pilotAndType;
                  dead = true;
                }
                else
                {
                  s = "stomped by " +pilotAndType+ " for " +rounded;
                }
              }
              break;
            case EType.eDamage:
              {
                string pilotAndType = getPilotAndType(item);
                c = RenderUtils.instance.replayGoodColour;
                s = "hit " +pilotAndType+ " for " +rounded;
              }
              break;
            case EType.eDFADamage:
              {
                string pilotAndType = getPilotAndType(item);
                c = RenderUtils.instance.replayGoodColour;
                s = "stomped on " +pilotAndType+ " for " +rounded;
              }
              break;
            case EType.eCriticalDamage:
              c = RenderUtils.instance.replayGoodColour;
              s = "critical hit on "+ item.data[0] + "!";
              break;
            case EType.eDamaged:
              s = item.data[0]+" damaged";
              break;
            case EType.eExplodes:
              s = item.data[0]+" hit, explodes!";
              break;
            case EType.eBlownOff:
              s = item.data[0]+" destroyed";
              break;
            case EType.eRedText:
              s = item.data[0];
              break;
            case EType.eDead:
              c = RenderUtils.instance.replayGoodColour;
              s = item.data[0];
              break;
            case EType.ePilotFallDamage:
              s = item.data[0]+" takes damage from fall";
              break;
            case EType.eFallDamage:
              // Prints the raw amount, not the truncated value.
              s = item.data[0]+" takes "+item.amount+" from fall";
              break;
          }
          
          GraphicsFont.instance.DrawTextScaled(xPos, yPos, 0.0f, 0.04f, 0.04f,
              c, 
              s);

          yPos -= yOff;
        }

        base.Render(device);
      }
    }

  }
}
