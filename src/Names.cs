using System;
using System.Collections;
using System.Drawing;

namespace EvreRa
{
	public class Names
	{
		public static Names instance = new Names();

		ArrayList		names = new ArrayList(16);

		ArrayList		availableNames = new ArrayList(16);

		public Names()
		{
		}

		public int Size
		{
			get{ return names.Count; }
		}

		/// <summary>
		/// Refills the pool from every registered name and then swaps each slot with a randomly
		/// chosen one. It must be called before reserveName.
		/// </summary>
		public void initForGame()
		{
			availableNames.Clear();
			
			foreach (string name in names)
			{
				availableNames.Add(name);
			}
			
			for (int i=0;i<names.Count;i++)
			{
				//Shuffle the list of names to exchange the order they are distributed.
				Int32	randomIndex = (Int32)Rand.Float("Names", 0.0f, (float)names.Count);
				string	randomName = (string)availableNames[randomIndex];
				availableNames[randomIndex] = availableNames[i];
				availableNames[i] = randomName;
			}
		}

		public void addName(string name)
		{
			names.Add(name);
		}

		/// <summary>
		/// Each name is handed out at most once per game. Calling this on an empty pool throws.
		/// </summary>
		public string reserveName()
		{
			//Returns and removes the selected string randomly selected in InitForGame().
			string result = (string)availableNames[0];
			availableNames.RemoveAt(0);
			return result;
		}
	}
}
