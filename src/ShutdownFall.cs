/*
 * Makes the selected mech fall after a failed piloting check, waits until the fall has played out,
 * then holds for one more second before deselecting it. Each player's subclass maps Continue and
 * Complete to its own phases.
 */
using System;

namespace EvreRa
{
	public class ShutdownFall : Phase
	{
		private float timeout = 0.0f;
		private bool fallen = false;
		public override void Init()
		{
			base.Init ();
			Mech  mech = (Mech)Objects.instance.GetSelectedMech();
			description = mech.Pilot.Name + " fails piloting skill, " + mech.Template.name + " falls";
		}
		public override EPhase Process(ref PhaseInfo Info)
		{
			// A timeout of 0 means the fall is still playing; a positive timeout is the closing
			// delay.
			if (timeout > 0.0f)
			{
				timeout -= Info.Time;
				if (timeout < 0.0f)
				{
					timeout = 0.0f;
					fallen = false;
					Info.Current.SetSelected(false);
					return Complete();
				}
			}
			else
			{
				Mech mech = (Mech)Objects.instance.GetSelectedMech();
				if (!fallen)
				{
					// The fallen flag makes forceRandomFall run only once, and it is reset when
					// the phase completes.
					mech.forceRandomFall();
					fallen= true;
				}
				// The fall counts as finished when the mech is gone, dead, or down to one AI
				// state. A missing or dead mech also sets ChooseSelected.back.
				if (mech == null || mech.Dead || mech.AI.States.Count <= 1)
				{
					if (mech == null || mech.Dead)
					{
						ChooseSelected.back = true;
					}
					timeout = 1.0f;
				}
			}
			return Continue();
		}
		public override float Time()
		{
			return 1.0f;
		}
		protected virtual EPhase Continue()
		{
			return EPhase.eNone;
		}
		protected virtual EPhase Complete()
		{
			return EPhase.eNone;
		}
	}
	public class Player1ShutdownFall : ShutdownFall
	{
		protected override EPhase Continue()
		{
			return EPhase.ePlayer1ShutdownFall;
		}
		protected override EPhase Complete()
		{
			return EPhase.ePlayer1ChooseSelectedForHeat;
		}
	}
	public class Player2ShutdownFall : ShutdownFall
	{
		protected override EPhase Continue()
		{
			return EPhase.ePlayer2ShutdownFall;
		}
		protected override EPhase Complete()
		{
			return EPhase.ePlayer2ChooseSelectedForHeat;
		}
	}
}
