/*
 * Holds one mech's pilot data, and PilotGui displays it. A new pilot reserves a name, takes the
 * average skills and starts with 6 health. Its portrait is chosen by the mech's position among its
 * clan's mechs in Mech.Mechs, wrapping around the clan's image list. A copy constructor clones
 * another pilot. getCRC contributes health and skills to the round checksum. PilotGui builds six
 * health pips and, each frame, colours them green up to the pilot's health and red after that.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
  public class Pilot
	{
    /// <summary>
    /// These averages are the baseline that PilotGui compares against when colouring skill numbers.
    /// </summary>
    static public int AverageGunnerySkill = 4;
    static public int AveragePilotingSkill = 5;
    
    private string name = "";
    private string image = "";
    private int gunnerySkill = 0;
    private int pilotingSkill = 0;
    private int health = 0;

    public Pilot(Mech mech)
    {
      name = Names.instance.reserveName();
      gunnerySkill = AverageGunnerySkill;
      pilotingSkill = AveragePilotingSkill;
      health = 6;
      // figure out the image
      // count number of mechs of this clan first (so that we have different images for clans of mixed size)
      int j = 0;
      // j counts same-clan mechs listed before this one. If the mech is not in the list, j ends as
      // the total number of same-clan mechs.
      foreach(Mech m in Mech.Mechs)
      {
        if (m.Clan == mech.Clan)
        {
          if (m == mech)
            break;
          j++;
        }
      }
      // Wraps the index around the clan's images; for example, the third mech of a clan with two
      // images gets j = 2, which gives image 0.
      image = (string)mech.Clan.Images[j%mech.Clan.Images.Count];
    }
    public Pilot(Pilot other)
    {
      name = other.Name;
      image = other.image;
      gunnerySkill = other.gunnerySkill;
      pilotingSkill = other.PilotingSkill;
      health = other.health;
    }

    /// <summary>
    /// A plain sum, so the default pilot gives 6 + 4 + 5 = 15. The name is logged but not summed.
    /// </summary>
    public int getCRC()
    {
      int crc = 0;
      crc += health;
      crc += gunnerySkill;
      crc += pilotingSkill;
      
      if (Debug.instance.Desync)
      {
        Debug.instance.AddDesyncLog("{0} h:{1} gs:{2} ps{3} crc:{4}\n",
            Name,
            health,
            gunnerySkill,
            pilotingSkill,
            crc);
      }

      return crc;
    }
    
    public string Name
    {
      get
      {
        return name;
      }
    }
    public string Image
    {
      get
      {
        return image;
      }
    }
    public int GunnerySkill
    {
      get
      {
        return gunnerySkill;
      }
      set
      {
        gunnerySkill = value;
      }
    }
    public int PilotingSkill
    {
      get
      {
        return pilotingSkill;
      }
      set
      {
        pilotingSkill = value;
      }
    }
    public int Health
    {
      get
      {
        return health;
      }
    }
      
    /// <summary>
    /// There is no lower bound, so health can go negative; callers test for health &lt;= 0.
    /// </summary>
    public void applyDamage(int amount)
    {
      health -= amount;
    }
  };
  
  public class PilotGui : Gui
  {
    public static PilotGui instance = new PilotGui();

    private Pane[] healthPanes = null;
    private Pane picture = null;
    
    public PilotGui() : base("PilotUI")
    {
    }

    public override void Init(Microsoft.DirectX.Direct3D.Device device)
    {
      base.Init(device);
      
      CreatePane("back");
      picture = CreatePane("picture");
      float xPos = 0.0f;
      // Six pips, matching the starting health of 6.
      healthPanes = new Pane[6];
      for (int i = 0; i < 6; i++)
      {
        Pane p = CreatePane("health");
        // adjust position a little
        p.position.X += xPos;
        healthPanes[i] = p;
        // Each pip is shifted by 1.1 pip widths from the previous one, leaving a 10% gap.
        xPos += (p.size.X * 1.1f);
      }
    }
    
    protected override void TargetSet()
    {
      base.TargetSet();
      
      if (Target != null)
      {
        Pilot pilot = ((Mech)Target).Pilot;
        
        // The portrait is swapped only when the target changes, not every frame.
        picture.texture = pilot.Image;
      }
    }
    
    public override void Render(Microsoft.DirectX.Direct3D.Device device)
    {
      base.Render(device);
      
      if (Active)
      {
        // print text
        Pilot pilot = ((Mech)Target).Pilot;
        ScreenTemplate.Text text = GetText("name");
        GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0.0f, text.size.X, text.size.Y, text.colour,
        pilot.Name);
        
        text = GetText("gunnery");
        GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0.0f, text.size.X, text.size.Y, text.colour,
        text.text);
        text = GetText("gunnerytext");
        Color c = text.colour;
        // Only with random pilots does a skill above average use replayBadColour and one below
        // average use replayGoodColour; an average skill keeps the template colour.
        if (GameSetup.instance.HasRandomPilots)
        {
          if (pilot.GunnerySkill > Pilot.AverageGunnerySkill)
            c = RenderUtils.instance.replayBadColour;
          else if (pilot.GunnerySkill < Pilot.AverageGunnerySkill)
            c = RenderUtils.instance.replayGoodColour;
        }
        GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0.0f, text.size.X, text.size.Y, c,
        ""+pilot.GunnerySkill);
        
        text = GetText("piloting");
        GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0.0f, text.size.X, text.size.Y, text.colour,
        text.text);
        text = GetText("pilotingtext");
        c = text.colour;
        if (GameSetup.instance.HasRandomPilots)
        {
          if (pilot.PilotingSkill > Pilot.AveragePilotingSkill)
            c = RenderUtils.instance.replayBadColour;
          else if (pilot.PilotingSkill < Pilot.AveragePilotingSkill)
            c = RenderUtils.instance.replayGoodColour;
        }
        GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0.0f, text.size.X, text.size.Y, c,
        ""+pilot.PilotingSkill);
    
        // i carries over between the two loops; for example, health 4 paints pips 0 to 3 green and
        // pips 4 and 5 red. Health at or below 0 paints all six red.
        int i = 0;
        for (; i < pilot.Health; i++)
        {
          healthPanes[i].SetColour(RenderUtils.instance.guiGreen);
        }
        for (; i < 6; i++)
        {
          healthPanes[i].SetColour(RenderUtils.instance.guiRed);
        }
      }
    }
  }
}
