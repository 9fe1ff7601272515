using System;
using Microsoft.DirectX;

namespace EvreRa
{
	/// <summary>
	/// How the damage of a death from above is dealt out.
	/// </summary>
	public partial class State_DeathFromAbove
	{
		/// <summary>
		/// Deals damage in clusters of 5, each rolled on the named hit table (such as "punchfront")
		/// and recorded in the log like a weapon hit; deathFromAbove marks the clusters for the
		/// replay stats. Nothing is dealt while the log replays, since the log holds the clusters.
		/// </summary>
		private void doDamageCluster(Object attacker, Object target, Vector3 pos, string location, int damage, bool deathFromAbove)
		{
			if (Log.instance.Active)
			{
				return;
			}

			if (attacker != target)
			{
				target.AI.Attacked(attacker.ID);
			}

			// The blow comes the way the attacker faces, as its knockback does.
			Vector3 direction = attacker.GetFacing(Mech.NumberFacings.eForward);

			int left = damage;
			while (left > 0 && !target.Dead)
			{
				int amount = Math.Min(5, left);

				Object.DamageInfo di = new Object.DamageInfo();
				di.direction = direction;
				di.side = location;
				di.actualDamage = amount;

				Log.Damage damageEvent = new Log.Damage();
				damageEvent.obj = target.ID;
				damageEvent.firer = attacker.ID;
				damageEvent.amount = amount;
				damageEvent.position = pos;
				damageEvent.damageInfo = di;
				damageEvent.deathFromAbove = deathFromAbove;
				Log.instance.AddItem(damageEvent);

				// Online, only the host sends the damage and the packet applies it; otherwise it is
				// applied here.
				if (Online.instance.ShouldProcess())
				{
					if (Online.instance.GameType == Online.EType.eHost)
					{
						Network.instance.Send(damageEvent.ConvertToNetworkPacket());
					}
				}
				else
				{
					target.ApplyDamage(amount, pos, di);
				}

				left -= amount;
			}
		}
	}
}
