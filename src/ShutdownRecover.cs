/*
 * Plays a two-second recovery for the selected mech, raising its material brightness, then clears
 * the mech's shutdown flag and deselects it. Each player's subclass maps Complete and Continue to
 * its own phases.
 */
using System;
using Microsoft.DirectX;

namespace EvreRa
{
	public class ShutdownRecover : Phase
	{
		private float timeout = 2.0f;
		public override void Init()
		{
			base.Init ();
			timeout = 2.0f;
			Mech mech = (Mech)Objects.instance.GetSelectedMech();
			description = "shutdown recovery successful for " + mech.Pilot.Name +
				"'s " + mech.Template.name;
		}
		protected virtual EPhase Complete()
		{
			return EPhase.eNone;
		}
		protected virtual EPhase Continue()
		{
			return EPhase.eNone;
		}
		public override EPhase Process(ref PhaseInfo Info)
		{
			timeout -= Info.Time;
			base.Process (ref Info);
			// Brightness rises as time passes. With 2 s left the value 0 is raised to 0.25, with
			// 0.5 s left it is 1 − 0.25 = 0.75, and full brightness is set once the timer expires.
			float mod = 1.0f - (timeout / 2.0f);
			if (mod < 0.25f)
			{
				mod = 0.25f;
			}
			Info.Current.MaterialMod = mod;
			if (timeout <= 0.0f)
			{
				timeout = 2.0f;
				Object obj = Objects.instance.GetSelectedMech();
				obj.AI.Shutdown = false;
				obj.MaterialMod = 1.0f;
				Info.Current.SetSelected(false);
				return Complete();
			}
			return Continue();
		}
	}
	public class Player1ShutdownRecover : ShutdownRecover
	{
		protected override EPhase Complete()
		{
			return EPhase.ePlayer1ChooseSelectedForHeat;
		}
		protected override EPhase Continue()
		{
			return EPhase.ePlayer1ShutdownRecover;
		}
	}
	public class Player2ShutdownRecover : ShutdownRecover
	{
		protected override EPhase Complete()
		{
			return EPhase.ePlayer2ChooseSelectedForHeat;
		}
		protected override EPhase Continue()
		{
			return EPhase.ePlayer2ShutdownRecover;
		}
	}
}
