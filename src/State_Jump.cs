/*
 * Extends ground movement into a jump arc and a death-from-above attack. State_Jump lets the base
 * class advance the route, then replaces the height with a lerp between the start and end terrain
 * heights plus a sine hump peaking one unit at mid-jump. It also drives a jump-jet particle system
 * and, on landing, may trigger a random fall decided by a piloting roll at construction.
 * State_DeathFromAbove overrides processJump to play a sound past the halfway point. Once the
 * jumper drops below the victim's target height, it damages and knocks back the victim and damages
 * itself, once, before the landing fall check runs.
 */
using System;
using System.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3DX;

namespace EvreRa
{
	public class State_Jump : State_Move
	{
		private ParticleSystem flame = null;
		private Vector3 start = Vector3.Empty;
		private Vector3 end = Vector3.Empty;
		bool doneFall = false;

		protected bool willFall = false;

		public State_Jump(Object Obj, Vector3 Dest):
			base (Obj, Dest)
		{
			// Passing time 0 takes the tile height on non-water tiles instead of the interpolated
			// height.
			start = getPositionOfTerrain(Obj, Obj.Position, 0);
			end = getPositionOfTerrain(Obj, Dest, 0);


			Mech mech = (Mech)Obj;

			mech.AI.JumpingThisPhase = true;

			// The landing fall is rolled only when the mech has a positive fall modifier.
			if (mech.FallModifier > 0)
			{
				willFall = mech.pilotingSkillFails(0);
			}
		}

		private void createFlame()
		{
			flame = new ParticleSystem("JumpJet");
		}

		virtual protected void processJump(StateInfo Info, Vector3 currentPos, float percentage)
		{
			if (percentage == 1.0f &&
				willFall &&
				!doneFall)
			{
				// We wont do damage yet, we want ->updatepos to do the old map
				// setcontained deal first.
				Mech mech = (Mech)Info.Obj;

				// The fall is logged; a host broadcasts it, and when ShouldProcess is false the
				// random fall is applied locally. doneFall limits this to one landing.
				Log.Fall f = new Log.Fall();
				f.obj = mech.ID;
				f.random = true;
				Log.instance.AddItem(f);

				if (Online.instance.ShouldProcess())
				{
					if (Online.instance.GameType == Online.EType.eHost)
					{
						Network.instance.Send(f.ConvertToNetworkPacket());
					}
				}
				else
				{
					mech.forceRandomFall();
				}

				doneFall = true;
			}
		}

		public override EState Process(StateInfo Info)
		{
			EState Ret = EState.eNotBothered;

			Ret = base.Process(Info);
			Vector3 Position = Info.Obj.Position;

			if (Ret == EState.eComplete)
			{
				// On completion the height snaps to the landing terrain, and percentage 1 is
				// passed so the landing logic in processJump runs.
				Position.Y = end.Y;
				flame = null;
				processJump(Info, Position,1);
			}
			else
			{
				// At percentageMoved 0.5 the height is the midpoint of the start and end heights
				// plus sin(pi/2) = 1 unit.
				Position.Y = Vector3.Lerp(start,end,percentageMoved).Y;
				Position.Y += (float)Math.Sin(percentageMoved * Math.PI);

				if (flame == null) createFlame();
				processJump(Info, Position, percentageMoved);
			}

			Info.Obj.Position = Position;

			if (flame != null)
			{
				Mech mech = (Mech)Info.Obj;
				Vector3 tp = mech.GetUnTransformedTargetPosition();

				// The flame is emitted from half the model's untransformed target height, offset
				// to the current position.
				tp.Y = tp.Y * 0.5f;

				tp += Position;

				flame.Process(Info.Time, tp);
			}

			return Ret;
		}
	}


	/// <summary>
	/// Info on movement when jmeping at an enemy mech!
	/// </summary>
	public partial class State_DeathFromAbove : State_Jump
	{
		Sound sound = null;

		int jumpingTarget = -1;
		float jumpingDamageHeight = 0;
		bool doneJumpingDamage = false;
		bool doneAudio = false;
		/// <summary>
		/// Defaults to true, so with no valid target the attack counts as successful.
		/// </summary>
		bool successful = true;
		bool targetFalls = false;
		bool attackerFalls = false;

		public State_DeathFromAbove(Object Obj, Vector3 Dest, int DFATarget) :
			base(Obj, Dest)
		{
			jumpingTarget = DFATarget;
			Mech mech = (Mech)Obj;
			mech.AI.DFAThisPhase = true;

			// Choose to pass or fail this skill
			attackerFalls = mech.pilotingSkillFails(MechPhysics.eFail.eDFAAttacker);

			// Determine effect on enemy mech if it is over jumping target
			if (jumpingTarget >= 0)
			{
				Object o = Objects.instance.GetObject(jumpingTarget);
				if (o != null)
				{
					Obj.AI.Target = o;
					o.AI.DFAVictimThisPhase = true;
					Vector3 pos = o.GetTargetPosition();
					jumpingDamageHeight = pos.Y;

					// A 2D6 roll of 5 or more makes the attack land; the victim's fall roll is
					// made here too, so both results are fixed before the animation.
					successful = (Rand.Int2D6("DFA_roll") >= 5);
					targetFalls = ((Mech)o).pilotingSkillFails(MechPhysics.eFail.eDFAVictim);
				}
			}
		}

		public override void Exit(StateInfo Info)
		{
			base.Exit(Info);
			stopAudio();
		}

		public override void Restore(Object owner)
		{
			base.Restore(owner);
			stopAudio();
			doneJumpingDamage = false;
			doneAudio = false;
		}

		private void stopAudio()
		{
			if (sound != null)
			{
				sound.Stop();
				sound.Dispose();
				sound = null;
			}
		}

		protected override void processJump(StateInfo Info, Vector3 currentPos, float percentage)
		{
			// At half the 'animation' the sound starts to play.
			if (percentage > 0.5f &&
				!doneAudio)
			{
				doneAudio = true;
				Object obj = Objects.instance.GetObject(jumpingTarget);
				if (obj != null)
				{
					sound = new Sound("Data/Audio/dfa.wav");
					sound.SetPosition(Info.Obj.Position);
					sound.Play(new Sound.Info());
				}
			}

			// A hit can land from the halfway point onward, a miss only at touchdown; either way
			// only once the attacker is below the victim's target height.
			if ((successful && percentage > 0.5f) ||
				(percentage == 1.0f))
			{
				if (currentPos.Y < jumpingDamageHeight)
				{
					doDeathFromAbove(Info);
				}
			}

			if (sound != null)
			{
				sound.SetPosition(Info.Obj.Position);
			}

			base.processJump(Info, currentPos, percentage);
		}

		private void doDamageToTarget(StateInfo Info, Mech target)
		{
			if (successful)
			{
				// A 65-ton attacker gives 65 / 10 = 6 in integer math, times 3 = 18 damage to the
				// victim.
				int damage = (int)((Mech)Info.Obj).Template.weight;

				damage /= 10;
				damage *= 3;

				doDamageCluster(Info.Obj, target, target.GetTargetPosition(), "punchfront", damage, true);
			}

			if (target.Dead == false)
			{
				// The victim is knocked back along the attacker's forward facing whether or not
				// the attack hit.
				Vector3 pos = Map.GetKnockbackLocation(target, Info.Obj.GetFacing(Mech.NumberFacings.eForward));

				target.AI.PushState(new State_Knockback(target, pos));

				if (successful &&
					!target.AI.Fallen &&
					targetFalls &&
					!Log.instance.Active)
				{
					Vector3 dir = pos;
					dir -= target.Position;
					dir.Normalize();

					// Tips the victim about the axis perpendicular to both up and the push
					// direction.
					target.AI.TheFaller.Angle = Vector3.Cross(new Vector3(0, 1, 0), dir);

					Log.Fall f = new Log.Fall();
					f.obj = target.ID;
					f.direction = dir;
					Log.instance.AddItem(f);

					if (Online.instance.ShouldProcess())
					{
						if (Online.instance.GameType == Online.EType.eHost)
						{
							Network.instance.Send(f.ConvertToNetworkPacket());
							return;
						}
					}
					else
					{
						target.forceFall();
					}
				}
			}
		}

		private void doDamageToAttacker(StateInfo Info)
		{
			Mech mech = (Mech)Info.Obj;

			// A 60-ton attacker takes 6 damage on a hit and 18 on a miss.
			float modifier = mech.Template.weight / 10;

			if (!successful) modifier *= 3.0f;

			int damage = (int)(Math.Ceiling(modifier));

			doDamageCluster(Info.Obj, Info.Obj, Info.Obj.Position, "kickfront", damage, false);

			// Fall modifier check happens after damage is done.
			if (willFall == false &&
				(!successful ||
				 attackerFalls))
			{
				// Damage is dealt before base processJump runs, so setting willFall here makes the
				// attacker fall when the jump lands.
				willFall = true;
			}
		}

		private void doDeathFromAbove(StateInfo Info)
		{
			if (!doneJumpingDamage)
			{
				Object target = Objects.instance.GetObject(jumpingTarget);

				if (target != null)
				{
					stopAudio();

					doDamageToTarget(Info, (Mech)target);
					doDamageToAttacker(Info);

				}

				// Marked done even when the target has vanished, so damage is tried only once.
				doneJumpingDamage = true;
			}
		}
	}
}
