/*
 * Fires an attacker's weapons at one target object, tracked by ID. Weapon random values are rolled
 * at construction. Hits are computed only after the target has had its turn this phase, so every
 * Process call retries that step. The state completes when ProcessWeapons returns false.
 */
using System;

namespace EvreRa
{
	/// <summary>
	/// Fires weapons at a target, calculating hits once the target has had its turn
	/// </summary>
	public class State_AttackTarget : State
	{
		int target = -1;
		bool calculatedHits = false;

		public State_AttackTarget(Object attacker, Object Target)
		{
			target = Target.ID;

			attacker.CalculateWeaponRands();
			tryForCalculateWeaponHits(attacker);

			attacker.ActivateWeapons(true, target);
		}

		/// <summary>
		/// Runs CalculateWeaponHits at most once; if the target no longer exists, hits are marked
		/// done without being computed.
		/// </summary>
		private void tryForCalculateWeaponHits(Object owner)
		{
			if (!calculatedHits)
			{
				Object o = Objects.instance.GetObject(target);
				if (o == null)
				{
					calculatedHits = true;
					return;
				}
				if (o.AI.HadTurnThisPhase)
				{
					owner.CalculateWeaponHits(o);
					calculatedHits = true;
				}
			}
		}

		public override void Restore(Object owner)
		{
			owner.ActivateWeapons(true, target);
		}

		public override EState Process(StateInfo Info)
		{
			tryForCalculateWeaponHits(Info.Obj);

			WeaponInfo wi = new WeaponInfo();
			wi.Time = Info.Time;
			wi.Owner = Info.Obj.ID;
			wi.Target = target;
			if (!Info.Obj.ProcessWeapons(wi))
			{
				return EState.eComplete;
			}
			return EState.eContinue;
		}

	}
}
