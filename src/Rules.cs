/*
 * Holds the game's lookup tables as lists of small record objects, and answers queries by scanning
 * a list in order. Heat tables map a heat level to a modifier, and the piloting, roll-percentage
 * and missile tables map a key to a value. A lookup returns 0 when no entry matches. One shared
 * instance is created at startup, and its lists can be replaced through the setters.
 */
using System.Collections;
using System.Windows.Forms;

namespace EvreRa
{
	public class Rules
	{
		public static Rules instance = new Rules();

		private ArrayList heatToHitModifiers = new ArrayList(4);
		public ArrayList HeatToHitModifiers
		{
			set { heatToHitModifiers = value; }
			get { return heatToHitModifiers; }
		}
		private ArrayList heatMovementModifiers = new ArrayList(5);
		public ArrayList HeatMovementModifiers
		{
			set { heatMovementModifiers = value; }
			get { return heatMovementModifiers; }
		}
		private ArrayList heatShutdownModifiers = new ArrayList(5);
		public ArrayList HeatShutdownModifiers
		{
			set { heatShutdownModifiers = value; }
			get { return heatShutdownModifiers; }
		}
		private ArrayList heatAmmoExplodeModifiers = new ArrayList(3);
		public ArrayList HeatAmmoExplodeModifiers
		{
			set { heatAmmoExplodeModifiers = value; }
			get { return heatAmmoExplodeModifiers; }
		}
		private ArrayList pilotingModifiers = new ArrayList(4);
		public ArrayList PilotingModifiers
		{
			set { pilotingModifiers = value; }
			get { return pilotingModifiers; }
		}
		private ArrayList d6Percentages = new ArrayList(11);
		public ArrayList D6Percentages
		{
			set { d6Percentages = value; }
			get { return d6Percentages; }
		}
		private ArrayList missileHitTable = new ArrayList(7);
		public ArrayList MissileHitTable
		{
			set { missileHitTable = value; }
			get { return missileHitTable; }
		}
		private ArrayList randomPilotingSkills = new ArrayList(6);
		public ArrayList RandomPilotingSkills
		{
			set { randomPilotingSkills = value; }
			get { return randomPilotingSkills; }
		}
		private ArrayList randomGunnerySkills = new ArrayList(6);
		public ArrayList RandomGunnerySkills
		{
			set { randomGunnerySkills = value; }
			get { return randomGunnerySkills; }
		}
		public class HeatModifier
		{
			public float heat;
			public float modifier;
		}
		public class PilotingModifier
		{
			public string item;
			public int modifier;
		}
		public class MissileHits
		{
			public int missileCount;
			public ArrayList hits = new ArrayList(12);
		}
		public class D6Percentage
		{
			public int roll;
			public int percent;
		}
		public Rules()
		{
		}
		/// <summary>
		/// Returns the modifier of the first entry whose item string matches exactly, or 0 when no
		/// entry matches.
		/// </summary>
		public int GetPilotingSkillModifier(string item)
		{
			foreach (PilotingModifier mod in pilotingModifiers)
			{
				if (item == mod.item)
				{
					return mod.modifier;
				}
			}
			return 0;
		}
		public int Get2D6Percentages(int val)
		{
			foreach (D6Percentage mod in d6Percentages)
			{
				if (mod.roll == val)
				{
					return mod.percent;
				}
			}
			return 0;
		}
		/// <summary>
		/// Works like Get2D6Percentages, but over whichever list of D6Percentage records the caller
		/// passes in, such as the random skill tables.
		/// </summary>
		public int GetSkill(int val, ArrayList list)
		{
			foreach (D6Percentage mod in list)
			{
				if (mod.roll == val)
				{
					return mod.percent;
				}
			}
			return 0;
		}
		/// <summary>
		/// Returns the modifier of the first entry whose threshold the heat meets or exceeds, so
		/// the first match wins. Entries must therefore run from the highest threshold down. For
		/// example, with thresholds 15 then 5, a heat of 17 gets the first modifier, 8 gets the
		/// second, and 3 gets 0.
		/// </summary>
		private float GetModifier(float heat, ArrayList modifiers)
		{
			foreach (HeatModifier mod in modifiers)
			{
				if (heat >= mod.heat)
				{
					return mod.modifier;
				}
			}
			return 0.0f;
		}
		public float GetHeatToHitModifier(float heat)
		{
			return GetModifier(heat, heatToHitModifiers);
		}
		public float GetMovementModifier(float heat)
		{
			return GetModifier(heat, heatMovementModifiers);
		}
		public float GetShutdownModifier(float heat)
		{
			return GetModifier(heat, heatShutdownModifiers);
		}
		public float GetAmmoExplodeModifier(float heat)
		{
			return GetModifier(heat, heatAmmoExplodeModifiers);
		}
		/// <summary>
		/// Tests only the to-hit, movement and shutdown tables; the ammo-explosion table is not
		/// consulted.
		/// </summary>
		public bool anyModifiersActive(float heat)
		{
			if (GetHeatToHitModifier(heat) != 0.0f)
			{
				return true;
			}
			if (GetMovementModifier(heat) != 0.0f)
			{
				return true;
			}
			if (GetShutdownModifier(heat) != 0.0f)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The hits list is indexed from a roll of 2. For a row with a missileCount of 6, a roll of
		/// 7 reads hits[5]. A missile count with no row gives 0.
		/// </summary>
		public int multiMissileHits(int roll, int missiles)
		{
			foreach (MissileHits mod in missileHitTable)
			{
				if (mod.missileCount == missiles)
				{
					return (int)mod.hits[roll-2];
				}
			}
			return 0;
		}
	}
}
