/*
 * Raises a fallen mech back upright by accelerating an angle from 0 to 1 and feeding 1 - angle to
 * TheFaller, clearing Fallen as soon as it runs. Exit runs its work once: if the mech did not fall
 * this phase it restores the model transforms and the walk callback. It then disables the stand-up
 * callback and, when flipAngle was given, reverses the fall angle and posts a failure message.
 */
using System;
using Microsoft.DirectX;

namespace EvreRa
{
	/// <summary>
	/// Another none moving one!!
	/// </summary>
	public class State_StandUp : State
	{
		float angle = 0;
		float force = 0;

		bool flipFallAngle = false;
		bool complete = false;

		public State_StandUp(bool flipAngle)
		{
			flipFallAngle = flipAngle;
		}

		public override EState Process(StateInfo Info)
		{
			if (complete) return EState.eComplete;

			if (angle == 1) return EState.eComplete;

			Info.Obj.AI.Fallen = false;

			// Force grows by 0.05 per second, so the angle accelerates as it rises.
			force += 0.05f * Info.Time;
			angle += force;

			if (angle >= 1)
			{
				angle = 1;
				Info.Obj.AI.TheFaller.Update(Info.Obj, 1);
				return EState.eComplete;
			}

			Info.Obj.AI.TheFaller.Update(Info.Obj, 1 - angle);

			return EState.eContinueAndBlock;
		}

		public override void Restore(Object owner)
		{
			angle = 0;
			force = 0;
			complete = false;
			base.Restore(owner);
		}

		public override void Exit(StateInfo Info)
		{
			// complete makes these side effects run only once, even if Exit is called again.
			if (!complete)
			{
				complete = true;
				Mech mech = (Mech)Info.Obj;

				if (Info.Obj.AI.FallenThisPhase == false)
				{
					// Model isnt fallen, but it needs to be restored.
					foreach (Model m in Info.Obj.ModelList)
					{
						m.m_bPostWorld = false;
						m.PostWorld = Matrix.Identity;
					}

					mech.walkCallback.active = true;
				}

				mech.standupCallback.active = false;

				if (flipFallAngle)
				{
					Info.Obj.AI.TheFaller.Angle *= -1;
					ReplayStatsGui.instance.AddStat(Info.Obj.ID, ReplayStatsGui.EType.eRedText, mech.Pilot.Name + " fails to stand");
				}

				base.Exit (Info);
			}
		}
	}
}
