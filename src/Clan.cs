/*
 * Holds each clan's name, colour, id, image list and per-phase damage tally, and keeps a static
 * registry of clans that can be searched by name or sampled at random.
 */
namespace EvreRa
{
	using System;
	using System.Collections;
	using System.Drawing;

	/// <summary>
	/// Summary description for Clan.
	/// </summary>
	public class Clan
	{
		private static ArrayList clans = new ArrayList(2);
		private ArrayList images = new ArrayList(6);
		private string name = "";
		private Color color = Color.White;
		private int id = 0;
		private float damageThisPhase = 0;
		
		public static void addClan(Clan clan)
		{
			clans.Add(clan);
		}

		/// <summary>
		/// Returns the first registered clan whose name matches exactly, or null when none does.
		/// </summary>
		public static Clan getClan(string name)
		{
			foreach (Clan clan in clans)
			{
				if (clan.name == name)
				{
					return clan;
				}
			}
			return null;
		}

		public static Clan getRandomClan()
		{
			int idx = 0;
			// The draw is repeated whenever the scaled value reaches the clan count. For example,
			// with two clans a draw of 0.6 gives index 1, while a draw of 1.0 would give index 2
			// and is redrawn.
			do
			{
				idx = (int)(Rand.Float("rt") * clans.Count);
			} while(idx >= clans.Count);
			return (Clan)clans[idx];
		}

		public int Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public ArrayList Images
		{
			get
			{
				return images;
			}
			set
			{
				images = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public float DamageThisPhase
		{
			get
			{
				return damageThisPhase;
			}
			set
			{
				damageThisPhase = value;
			}
		}

	}
}
