/*
 * Plays a two-second shutdown sequence for the selected mech. The first Process call builds the
 * on-screen text and, for a fresh shutdown, plays a sound. Later calls fade the mech's material,
 * and the last one marks the mech shut down. Process picks the branch, and each player's subclass
 * maps that branch to its next phase through Fall, Complete or Continue.
 */
using Microsoft.DirectX;

namespace EvreRa
{
	public class PlayerShutdown : Phase
	{
		private float timeout = 2.0f;
		private bool setDescription = false;
		public PlayerShutdown() : base() { }
		public override void Init()
		{
			timeout = 2.0f;
			setDescription = false;
			base.Init ();
		}
		public override EPhase Process(ref PhaseInfo Info)
		{
			if (!setDescription)
			{
				setDescription = true;
				Mech mech = (Mech)Objects.instance.GetSelectedMech();
				description = mech.Pilot.Name + "'s " + mech.Template.name;
				// A mech whose AI.Shutdown flag is already set was shut down before this check and
				// stays shut down, so no sound plays.
				if (mech.AI.Shutdown)
				{
					description += " failed to recover";
				}
				else
				{
					description += " shutdown due to overheating!";
					Gui.PlaySound(Gui.ESounds.eShutdown);
				}
			}
			timeout -= Info.Time;
			// The brightness fades from 1 as time runs out. With 1 s left the value is 1 / 2 =
			// 0.5, and from 0.5 s left it is held at 0.25.
			float mod = (timeout / 2.0f);
			if (mod < 0.25f)
			{
				mod = 0.25f;
			}
			// Once the material modifier equals exactly 0.25, it is no longer rewritten.
			if (Info.Current.MaterialMod != 0.25f)
			{
				Info.Current.MaterialMod = mod;
			}
			if (timeout <= 0.0f)
			{
				Mech mech = (Mech)Info.Current;
				timeout = 2.0f;
				setDescription = false;
				// A standing mech that fails the piloting check goes to the fall phase while still
				// selected; that phase deselects it when it ends.
				if (!mech.AI.Fallen && mech.pilotingSkillFails(3))
				{
					mech.AI.Shutdown = true;
					return Fall();
				}
				mech.AI.Shutdown = true;
				Info.Current.SetSelected(false);
				return Complete();
			}
			return Continue();
		}
		protected virtual EPhase Fall()
		{
			return EPhase.eNone;
		}
		protected virtual EPhase Complete()
		{
			return EPhase.eNone;
		}
		protected virtual EPhase Continue()
		{
			return EPhase.eNone;
		}
	}
	public class Player1Shutdown : PlayerShutdown
	{
		public Player1Shutdown() : base() {}
		public override void initForGame()
		{
			player = Player.getPlayer1();
		}
		protected override EPhase Complete()
		{
			return EPhase.ePlayer1ChooseSelectedForHeat;
		}
		protected override EPhase Continue()
		{
			return EPhase.ePlayer1Shutdown;
		}
		protected override EPhase Fall()
		{
			return EPhase.ePlayer1ShutdownFall;
		}
	}
	public class Player2Shutdown : PlayerShutdown
	{
		public Player2Shutdown() : base() {}
		public override void initForGame()
		{
			player = Player.getPlayer2();
		}
		protected override EPhase Complete()
		{
			return EPhase.ePlayer2ChooseSelectedForHeat;
		}
		protected override EPhase Continue()
		{
			return EPhase.ePlayer2Shutdown;
		}
		protected override EPhase Fall()
		{
			return EPhase.ePlayer2ShutdownFall;
		}
	}
}
