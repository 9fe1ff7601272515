/*
 * Plays a timed ammo explosion in one location of a mech. For three seconds of accumulated frame
 * time it fires explosion effects at the torso at random intervals, then applies the stored damage
 * once and completes. It ends early, with no damage, if the mech is already dead or the named
 * location is not found.
 */
using System;

namespace EvreRa
{
	/// <summary>
	/// Manages an ammo explosion in a mech location
	/// </summary>
	public class State_AmmoExplode : State
	{
		string location = null;
		float totalDamage = 0;
		float totalTimeout = 3;
		/// <summary>
		/// Starts at zero, so the first processed frame fires an effect at once.
		/// </summary>
		float damageTimeout = 0;

		public State_AmmoExplode(String loc, float damage)
		{
			location = loc;
			totalDamage = damage;
		}

		private void doDamage(Mech mech, Location loc)
		{
			loc.ApplyDamage(totalDamage, mech, false);
			mech.explodeAmmo(false, mech.getTorsoPosition());
			// IsDead reflects the damage just applied, so Die runs in the same frame as a lethal
			// blast.
			if (mech.IsDead())
			{
				mech.Die();
			}
		}

		public override EState Process(StateInfo Info)
		{
			base.Process (Info);
			Mech mech = (Mech)Info.Obj;

			if (mech.Dead)
			{
				return EState.eComplete;
			}

			Location loc = mech.GetLocation(location);
			if (loc == null)
			{
				return EState.eComplete;
			}

			totalTimeout -= Info.Time;
			if (totalTimeout <= 0)
			{
				doDamage(mech, loc);
				return EState.eComplete;
			}

			damageTimeout -= Info.Time;
			if (damageTimeout <= 0)
			{
				// Next effect is due 0.10 s plus 0.4 times FluffFloat's result; a result of 0.5
				// gives 0.30 s.
				damageTimeout = 0.10f + (Rand.FluffFloat() * 0.4f);
				GlobalExplosion.instance.AmmoExplosion(mech.getTorsoPosition());
			}

			return EState.eContinue;
		}
	}
}
