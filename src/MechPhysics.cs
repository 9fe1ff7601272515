using System;

namespace EvreRa
{
	/// <summary>
	/// Rule numbers for how mechs stay on their feet.
	/// </summary>
	public class MechPhysics
	{
		/// <summary>
		/// Modifiers added to the piloting skill target by Mech.pilotingSkillFails, so a larger
		/// number makes a fall more likely. A death from above that connects costs the attacker
		/// +4 and the mech landed on +2; an attacker that misses falls without a roll.
		/// </summary>
		public class eFail
		{
			public const int eDFAAttacker = 4;
			public const int eDFAVictim = 2;
		}
	}
}
