using System;
using System.Collections;

namespace EvreRa
{
	/// <summary>
	/// Teams picked by the computer for random battles.
	/// </summary>
	public partial class Scenario
	{
		/// <summary>
		/// Draws up to six mechs from the packs in use while their weight fits the scenario's
		/// tonnage, then places them like a chosen team, under a player type of its side. The draws
		/// use the synced rolls, so both sides of an online game build the same team.
		/// </summary>
		private void createRandomTeam(bool home)
		{
			randomisePlayerTypeIndex(home);
			ArrayList available = GameSetup.instance.getValidMechTemplates();
			ArrayList team = new ArrayList(6);
			float tons = 0;
			while (team.Count < 6 && available.Count > 0)
			{
				int selected = (int)(Rand.Float("randomTons1") * available.Count);
				if (selected < available.Count)
				{
					Mech.MechTemplate template = (Mech.MechTemplate)available[selected];
					if (tons + template.weight <= current.randomTons)
					{
						team.Add(template);
						tons += template.weight;
					}
					else
					{
						// The total only grows, so a mech too heavy now never fits later.
						available.RemoveAt(selected);
					}
				}
			}
			if (home)
			{
				loadChoice(team, current.homeClan, true);
			}
			else
			{
				loadChoice(team, current.otherClan, false);
			}
		}
	}
}
