/*
 * Animates a mech toppling over and applies fall damage once. The pilot save and one 1D6/2D6
 * location pair per damage cluster are rolled in the constructor and cached, so the outcome is
 * fixed up front. Process accelerates an angle from 1 toward 0 and feeds 1 - angle to TheFaller.
 * The first ground contact applies damage and the angle rebounds with damped force; after the
 * third contact the mech is marked Fallen and the state completes. Exit removes any wobble effect.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Wont move as such, but it will rotate model to horizontal over time
	/// </summary>
	public class State_Fall : State
	{
		float angle = 1.0f;
		float force = 0;
		float forceAcc = 0;
		int pilotsave = 0; // Cached pilot skill roll
		int bounces = 0;

		bool completedFall = false;

		ArrayList locationrolls1d = new ArrayList(4);
		ArrayList locationrolls2d = new ArrayList(4);

		public State_Fall(Mech mech)
		{
			if (Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("fall added to {0}\n", mech.ID);
			}

			pilotsave = Rand.Int2D6("fall damage");
			forceAcc = Rand.Float("fallAcc", 0.02f, 0.04f);

			// Sizes the cached rolls to cover the clusters in doDamage: a 100-ton mech gets
			// (int)((10 + 1) / 5) + 1 = 3 slots for its two 5-point clusters.
			int numSlots = (int)((mech.Weight/10f + 1)/5);
			numSlots += 1;

			for (int i = 0; i < numSlots; i++)
			{
				locationrolls1d.Add(Rand.Int1D6("falllocation1d" + i));
				locationrolls2d.Add(Rand.Int2D6("falllocation2d" + i));
			}
		}

		public override void Restore(Object owner)
		{
			base.Restore(owner);
			bounces = 0;
			force = 0;
			angle = 1.0f;
			completedFall = false;
		}

		public override EState Process(StateInfo Info)
		{
			if (completedFall) return EState.eComplete;

			// Ends at once if the fall flag for this phase has been cleared.
			if (Info.Obj.AI.FallenThisPhase == false) return EState.eComplete;

			// Waits while the mech is still moving, so the topple starts only after movement
			// stops.
			if (Info.Obj.AI.Moving) return EState.eContinue;

			force += forceAcc * Info.Time;
			angle -= force;

			if (angle <= 0)
			{
				angle = 0;
				// Reverses and damps the force so the model rebounds: a force of 0.1 becomes
				// -0.03, which lifts the angle until forceAcc pulls it down again.
				force *= -0.3f;

				if (bounces == 0) doDamage(Info);

				bounces++;
			}
			if (bounces == 0)
			{
				// The wobble tracks only the first descent.
				if (Info.Obj.AI.Wobbler != null)
				{
					Info.Obj.AI.Wobbler.Percent = angle;
				}
			}

			Info.Obj.AI.TheFaller.Update(Info.Obj, 1 - angle);

			if (bounces > 2)
			{
				bounces = 0;
				force = 0;
				angle = 1;
				completedFall = true;
				Info.Obj.AI.Fallen = true;
				Info.Obj.AI.TheFaller.Update(Info.Obj, 1);
				return EState.eComplete;
			}

			return EState.eContinue;
		}

		private void doDamage(StateInfo Info)
		{
			Mech mech = (Mech)Info.Obj;

			// Pilot takes 1 damage
			if (Log.instance.Active == false &&
				pilotsave < mech.Pilot.PilotingSkill)
			{
				// Damage is generated only while the log is inactive and is always logged. When
				// online processing applies, only the host sends the packet and nothing is applied
				// here; otherwise the damage is applied directly.
				Log.DamagePilot d = new Log.DamagePilot();
				d.obj = mech.ID;
				Log.instance.AddItem(d);

				if (Online.instance.ShouldProcess())
				{
					if (Online.instance.GameType == Online.EType.eHost)
					{
						Network.instance.Send(d.ConvertToNetworkPacket());
					}
				}
				else
				{
					mech.Pilot.applyDamage(1);
				}
			}

			// tonnage/10 is applied as damage to random locations, in clusters of 5
			int slot = 0;
			// A 75-ton mech takes ceil(7.5) = 8 damage as clusters of 5 then 3, each using the
			// next cached roll slot; the loop stops early if the mech dies.
			float damage = (float)Math.Ceiling(mech.Weight/10f);
			while (damage > 0 && !mech.Dead)
			{
				float this_damage = Math.Min(5, damage);

				if (Log.instance.Active == false)
				{
					HitLocations.Info info = new HitLocations.Info();
					info.name = "front";
					info.roll1d = (int)locationrolls1d[slot];
					info.roll2d = (int)locationrolls2d[slot];


					string LocationName = HitLocations.instance.GetLocation(ref info);

					Log.FallDamage d = new Log.FallDamage();
					d.obj = mech.ID;
					d.amount = this_damage;
					d.locationName = LocationName;
					d.critical = info.critical;
					Log.instance.AddItem(d);

					if (Online.instance.ShouldProcess())
					{
						if (Online.instance.GameType == Online.EType.eHost)
						{
							Network.instance.Send(d.ConvertToNetworkPacket());
						}
					}
					else
					{
						mech.ApplyFallDamage(LocationName, this_damage, info.critical);
					}
				}

				damage = damage - 5;

				slot++;
			}
		}

		public override void Exit(StateInfo Info)
		{
			if (Info.Obj.AI.Wobbler != null)
			{
				Info.Obj.AI.Wobbler.removeWobble(Info.Obj);
				Info.Obj.AI.Wobbler = null;
			}

			base.Exit (Info);
		}
	}

}
