/*
 * Holds the decision and turn-tracking state for one game object. This covers a stack of State
 * objects that Process runs on each update, per-phase flags and counters that callers set through
 * properties and EndOfPhase clears, a short-lived list of recent attackers, and the target kept as
 * an object ID. Process walks the stack from the top down, delays any push made during that walk
 * until it ends, and pops back to the bottom state once every state reports inactive. getCRC folds
 * part of the flags into a checksum, and CopyFromOther copies this state from another AI.
 */
using System;

namespace EvreRa
{
	public class AI
	{
		/// <summary>
		/// The bottom entry is the idle state pushed by the constructor; FlushToIdle and Process
		/// pop down to it but never remove it.
		/// </summary>
		private System.Collections.Stack states = new System.Collections.Stack(16);
		/// <summary>
		/// Holds AttackedBy entries, one per attacker ID; each entry expires after a fixed number
		/// of EndOfPhase calls.
		/// </summary>
		private System.Collections.ArrayList attacked = new System.Collections.ArrayList(12);
		/// <summary>
		/// Tilts every model of a mech about the Angle axis in proportion to percent, by writing a
		/// rotation into each model's post-world matrix.
		/// </summary>
		public class Faller
		{
		  	public void DeInit()
			{
			}
			public Microsoft.DirectX.Vector3 Angle
			{
				set
				{
					angle = value;
				}
				get
				{
					return angle;
				}
			}
			public void Update(Object mech, float percent)
			{
				// The rotation is percent * PI * scale radians: percent 1 gives 0.4*PI (72
				// degrees) on land and 0.3*PI (54 degrees) when standing in water.
				float scale = 0.4f;
				if ( ((Mech)mech).standingInWater() )
				{
					scale = 0.3f;
				}
			   foreach(Model model in mech.ModelList)
			   {
					model.m_bPostWorld =  true;
					model.PostWorld = Microsoft.DirectX.Matrix.RotationAxis(angle,percent * (float)Math.PI * scale);
				}
			}
			private Microsoft.DirectX.Vector3 angle = Microsoft.DirectX.Vector3.Empty;
		};
		private AI.Faller faller = new AI.Faller();
		private Wobbler wobbler = null;
		/// <summary>
		/// Single slot for a state pushed while Process is walking the stack; a second push in the
		/// same pass replaces the first.
		/// </summary>
		private State stateForAdding = null;
		private string deadString = "";
		private float movedThisPhase = 0;
		private float damageThisPhase = 0;
		private int fallModifierThisPhase = 0;
		/// <summary>
		/// ID of the target, -1 for none; it is resolved through Objects on each Target read rather
		/// than kept as a reference.
		/// </summary>
		private int target = -1;

		private bool firedThisPhase = false;
		private bool jumpingThisPhase = false;
		private bool runningThisPhase = false;
		private bool fallenThisPhase = false;
		private bool standingUpThisPhase = false;
		private bool hadTurnThisPhase = false;
		private bool dFAVictimThisPhase = false;
		private bool dFAThisPhase = false;
		private bool meleeThisPhase = false;
		private bool suicide = false;
		private bool moving = false;
		private bool fallen = false;
		private bool shutdown = false;
		private bool hitWhenStanding = false;
		private bool savedAgainstDamageThisPhase = false;
		private bool inProcess = false;
		private bool activateMelee = false;

		public AI()
		{
			State_Idle idleState = new State_Idle();
			states.Push(idleState);
		}
		public System.Collections.Stack States
		{
			get
			{
				return states;
			}
		}
		/// <summary>
		/// Adds the whole-number part of movedThisPhase to one point for each of eight flags that
		/// is set; moved 3.7 with fired and fallen set gives 3 + 1 + 1 = 5. As a plain sum,
		/// different flag sets with the same count match, and fields such as jumping or running
		/// take no part. Each step is logged when desync debugging is on.
		/// </summary>
		public int getCRC()
		{
			int ret = 0;
			ret += (int)movedThisPhase;
			if(firedThisPhase)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 1: {0}\n",ret);
				}
			}
			if(hadTurnThisPhase)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 6: {0}\n",ret);
				}
			}
			if(dFAVictimThisPhase)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 7: {0}\n",ret);
				}
			}
			if(dFAThisPhase)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 8: {0}\n",ret);
				}
			}
			if(meleeThisPhase)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 8.5: {0}\n",ret);
				}
			}
			if(hitWhenStanding)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 9: {0}\n",ret);
				}
			}
			if(shutdown)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 10: {0}\n",ret);
				}
			}
			if(fallen)
			{
				ret +=1;
				if(Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("ai 11: {0}\n",ret);
				}
			}
			return ret;
		}
		/// <summary>
		/// Clears jumping, running and standing-up only; movedThisPhase and the other flags stay as
		/// they are.
		/// </summary>
		public void notMovingAtAllThisPhase()
		{
			JumpingThisPhase = false;
			RunningThisPhase = false;
			StandingUpThisPhase = false;
		}
		public bool FiredThisPhase
		{
			set
			{
				firedThisPhase = value;
			}
			get
			{
				return firedThisPhase;
			}
		}
		public bool StandingUpThisPhase
		{
			set
			{
				standingUpThisPhase = value;
			}
			get
			{
				return standingUpThisPhase;
			}
		}
		public bool HadTurnThisPhase
		{
			set
			{
				hadTurnThisPhase = value;
			}
			get
			{
				return hadTurnThisPhase;
			}
		}
		public bool DFAVictimThisPhase
		{
			set
			{
				dFAVictimThisPhase = value;
			}
			get
			{
				return dFAVictimThisPhase;
			}
		}
		public bool DFAThisPhase
		{
			set
			{
				dFAThisPhase = value;
			}
			get
			{
				return dFAThisPhase;
			}
		}
		public bool MeleeThisPhase
		{
			set
			{
				meleeThisPhase = value;
			}
			get
			{
				return meleeThisPhase;
			}
		}
		public float MovedThisPhase
		{
			set
			{
				movedThisPhase = value;
			}
			get
			{
				return movedThisPhase;
			}
		}
		public bool JumpingThisPhase
		{
			set
			{
				jumpingThisPhase = value;
			}
			get
			{
				return jumpingThisPhase;
			}
		}
		public bool RunningThisPhase
		{
			set
			{
				runningThisPhase = value;
			}
			get
			{
				return runningThisPhase;
			}
		}
		public bool FallenThisPhase
		{
			set
			{
				fallenThisPhase = value;
			}
			get
			{
				return fallenThisPhase;
			}
		}
		public bool Shutdown
		{
			set
			{
				shutdown = value;
			}
			get
			{
				return shutdown;
			}
		}
		public float DamageThisPhase
		{
			set
			{
				damageThisPhase = value;
			}
			get
			{
				return damageThisPhase;
			}
		}
		public int FallModifierThisPhase
		{
			set
			{
				fallModifierThisPhase = value;
			}
			get
			{
				return fallModifierThisPhase;
			}
		}
		public bool Moving
		{
			set
			{
				moving = value;
			}
			get
			{
				return moving;
			}
		}
		public bool Fallen
		{
			set
			{
				fallen = value;
			}
			get
			{
				return fallen;
			}
		}
		public bool HitWhenStanding
		{
			set
			{
				hitWhenStanding = value;
			}
			get
			{
				return hitWhenStanding;
			}
		}
		public bool ActivateMelee
		{
			set
			{
				activateMelee = value;
			}
			get
			{
				return activateMelee;
			}
		}
		public bool SavedAgainstDamageThisPhase
		{
			set
			{
				savedAgainstDamageThisPhase = value;
			}
			get
			{
				return savedAgainstDamageThisPhase;
			}
		}
		/// <summary>
		/// Pushing onto the Stack while Process enumerates it would make the enumerator throw, so
		/// during a pass the state is parked and pushed once the pass ends.
		/// </summary>
		public void PushState(State state)
		{
			if(inProcess)
			{
				stateForAdding = state;
				return;
			}
			states.Push(state);
		}
		public Faller TheFaller
		{
			get
			{
				return faller;
			}
		}
		public Wobbler Wobbler
		{
			set
			{
				wobbler = value;
			}
			get
			{
				return wobbler;
			}
		}
		public void Restore(Object owner)
		{
			foreach(State state in states)
			{
				state.Restore(owner);
			}
		}
		/// <summary>
		/// Clears this stack, restores the other AI's states against owner, then takes a shallow
		/// clone of its stack, so both AIs hold the same State objects. The attacked list is
		/// assigned by reference and is shared as well. The wobbler, dead string, inProcess and
		/// stateForAdding are not copied.
		/// </summary>
		public void CopyFromOther(Object owner, AI other)
		{
			states.Clear();
			other.Restore(owner);
			states = (System.Collections.Stack)other.states.Clone();
			target = other.target;
			attacked = other.attacked;
			movedThisPhase = other.movedThisPhase;
			firedThisPhase = other.firedThisPhase;
			jumpingThisPhase = other.jumpingThisPhase;
			runningThisPhase = other.runningThisPhase;
			fallenThisPhase = other.fallenThisPhase;
			standingUpThisPhase = other.standingUpThisPhase;
			hadTurnThisPhase = other.hadTurnThisPhase;
			dFAVictimThisPhase = other.dFAVictimThisPhase;
			dFAThisPhase = other.dFAThisPhase;
			meleeThisPhase = other.meleeThisPhase;
			suicide = other.suicide;
			moving = other.moving;
			fallen = other.fallen;
			shutdown = other.shutdown;
			hitWhenStanding = other.hitWhenStanding;
			savedAgainstDamageThisPhase = other.savedAgainstDamageThisPhase;
			damageThisPhase = other.damageThisPhase;
			fallModifierThisPhase = other.fallModifierThisPhase;
			faller.Angle = other.faller.Angle;
			activateMelee = other.activateMelee;
			if(Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("JumpingThisPhase 4 {0}\n",jumpingThisPhase);
			}
		}
		/// <summary>
		/// Setting null stores -1; reading returns whatever Objects.GetObject gives for the stored
		/// ID.
		/// </summary>
		public Object Target
		{
			set
			{
				if(value != null)
				{
					target = value.ID;
				}
				else
				{
					target = -1;
				}
			}
			get
			{
				return Objects.instance.GetObject(target);
			}
		}
		public string DeadString
		{
			set
			{
				deadString = value;
			}
			get
			{
				return deadString;
			}
		}
		public bool WasAttacked()
		{
			return attacked.Count > 0;
		}
		public bool WasAttackedBy(int other)
		{
			foreach(AttackedBy a in attacked)
			{
				if(a.other == other)
				{
					return true;
				}
			}
			return false;
		}
		private class AttackedBy
		{
			public static int timeoutPhases = 4;
			public int other;
			public int timeout;
		}
		/// <summary>
		/// A repeat attacker gets its timeout reset to the full count instead of a second entry; an
		/// entry at 1 goes back to 4.
		/// </summary>
		public void Attacked(int other)
		{
			foreach(AttackedBy a in attacked)
			{
				if(a.other == other)
				{
					a.timeout = AttackedBy.timeoutPhases;
					return;
				}
			}
			AttackedBy ab = new AttackedBy();
			ab.other = other;
			ab.timeout = AttackedBy.timeoutPhases;
			attacked.Add(ab);
		}
		public void FlushToIdle()
		{
			while(states.Count > 1)
			{
				states.Pop();
			}
		}
		public float IdealRangeForAttack(Object Obj)
		{
			return Obj.GetIdealRange();
		}
		public void Render(StateInfo Info)
		{
			foreach(State s in states)
			{
				s.Render(Info);
			}
		}
		/// <summary>
		/// Resets the per-phase flags, the counters and the target; fallen, shutdown, moving,
		/// suicide, the dead string and the state stack carry over. Each attacker entry loses one,
		/// so an attacker recorded during a phase is still reported after three calls and is
		/// dropped on the fourth.
		/// </summary>
		public void EndOfPhase()
		{
			damageThisPhase = 0;
			fallModifierThisPhase = 0;
			hitWhenStanding = false;
			savedAgainstDamageThisPhase = false;
			fallenThisPhase = false;
			runningThisPhase = false;
			jumpingThisPhase = false;
			movedThisPhase = 0;
			standingUpThisPhase = false;
			hadTurnThisPhase = false;
			dFAVictimThisPhase = false;
			dFAThisPhase = false;
			meleeThisPhase = false;
			firedThisPhase = false;
			target = -1;
			activateMelee = false;

			// Every expired entry is removed; the loop runs over a copy, because changing the list
			// during foreach would throw.
			foreach(AttackedBy a in attacked.ToArray())
			{
				a.timeout--;
				if(a.timeout <= 0)
				{
					attacked.Remove(a);
				}
			}
		}
		/// <summary>
		/// Marks a mech for self-destruction when it is not the scenario target, has no usable
		/// weapon and no jump jets, and its Weight is above zero. The suicide flag is never cleared
		/// in this class.
		/// </summary>
		private void ContemplateSuicide(Object obj)
		{
			if(obj.HasType(Object.EType.eMech))
			{
				Mech mech = (Mech)obj;
				if(mech.TheTarget)
				{
					return;
				}
				if(mech.hasAnyValidWeapons())
				{
					return;
				}
				if(mech.GetSlotsContaining("JumpJet") > 0)
				{
					return;
				}
				if(mech.Weight > 0)
				{
					suicide = true;
				}
			}
		}
		/// <summary>
		/// Objects outside the home clan are first checked for self-destruction; once suicide is
		/// set, the mech dies and no state runs.
		/// </summary>
		public void Process(StateInfo Info)
		{
			if(Info.Obj.Clan != Scenario.instance.HomeClan)
			{
				ContemplateSuicide(Info.Obj);
				if(suicide)
				{
					((Mech)Info.Obj).Die();
					return;
				}
			}
			int InactiveCount = 0;
			inProcess = true;
			// Stack enumeration goes from the most recently pushed state down to idle.
			// eContinueAndBlock stops the pass, so states beneath it neither run nor count as
			// inactive. eComplete calls Exit but leaves the state on the stack.
			foreach(State s in states)
			{
				State.EState finish = s.Process(Info);
				if(finish == State.EState.eContinueAndBlock)
				{
					break;
				}
				if(finish == State.EState.eComplete)
				{
					s.Exit(Info);
					InactiveCount++;
				}
				else if(finish == State.EState.eNotBothered)
				{
					InactiveCount++;
				}
			}
			inProcess = false;
			if(stateForAdding != null)
			{
				PushState(stateForAdding);
				stateForAdding = null;
			}
			// The stack collapses only when every state reported complete or not bothered. A
			// deferred push raises Count by one and prevents the collapse: two inactive states
			// plus one deferred push gives 2 against 3.
			if(InactiveCount == states.Count)
			{
				while(states.Count > 1)
				{
					states.Pop();
				}
			}
			if(wobbler != null)
			{
				wobbler.Process(Info.Obj,Info.Time);
			}
		}
	}
}
