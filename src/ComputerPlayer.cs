/*
 * Drives computer-controlled mechs through each phase as timed steps. Start and Stop each wait two
 * seconds of accumulated frame time before reporting they are done. ProcessMove returns false
 * until a pre-move delay runs down, then picks a target and destination in a single frame, then
 * waits a post-move delay before returning true. InitStart runs the global AI pass and InitMove
 * resets the move timers. The target chosen during ProcessMove is stored and later handed to the
 * mech by ProcessTarget, so movement must be processed before targeting.
 */
namespace EvreRa
{
	using System.Collections;
	using Microsoft.DirectX;

	/// <summary>
	/// Summary description for ComputerPlayer.
	/// </summary>
	public class ComputerPlayer : Player
	{
		public override bool StandingUp(Mech mech)
		{
			// Only tries to stand if another point of heat stays below the maximum and the fall
			// modifier plus piloting skill is under 12. Then it stands whenever the mech is the
			// scenario target, otherwise with a 75 percent chance.
			if (mech.AI.Fallen && mech.Heat + 1 < mech.MaxPossibleHeat && mech.FallModifier + mech.Pilot.PilotingSkill < 12)
			{
				if (mech.TheTarget || Rand.Float("tryingToStand") < 0.75F)
				{
					return true;
				}
			}
			return false;
		}

		public override bool Jumping(Mech mech)
		{
			return mech.AI.JumpingThisPhase;
		}

		private float preMoveTime = 0;
		private float postMoveTime = 0;
		/// <summary>
		/// Seconds waited both before and after a move is chosen, so each mech's move takes about
		/// 1.4 seconds in total.
		/// </summary>
		private float moveTime = 0.7F;
		private float globalWaitTime = 2.0F;
		public ComputerPlayer(Clan clan, Scenario.PlayerType type) : base(clan, type)
		{
		}

		public override void InitStart()
		{
			Camera.MainCamera.CaptureAction = true;
			GlobalAI.instance.Process();			
			globalWaitTime = 2.0F;
		}

		/// <summary>
		/// Counts the wait down by the elapsed frame time. Once it runs out, it is clamped to zero,
		/// so later calls also return true until InitStart or InitStop set it to two seconds again.
		/// </summary>
		public override bool Start(float time)
		{
			if (globalWaitTime > 0)
			{
				globalWaitTime -= time;
				return false;
			}
			globalWaitTime = 0;
			return true;
		}

		public override void InitStop()
		{
			globalWaitTime = 2.0F;
		}

		public override bool Stop(float time)
		{
			if (globalWaitTime > 0)
			{
				globalWaitTime -= time;
				return false;
			}
			globalWaitTime = 0;
			return true;
		}

		#region chooseMove
		public override void InitMove()
		{
			preMoveTime = moveTime;
			postMoveTime = 0;
		}

		/// <summary>
		/// The timers pick the stage: the pre-move countdown comes first, then one frame that
		/// chooses the move, then the post-move countdown, whose expiry returns true.
		/// </summary>
		public override bool ProcessMove(Mech mech, float time)
		{
			if (preMoveTime > 0)
			{
				preMoveTime -= time;
				return false;
			}
			else if (postMoveTime > 0)
			{
				postMoveTime -= time;
				if (postMoveTime <= 0)
				{
					return true;
				}
				return false;
			}
			else
			{
				// Find best cell
				target = GlobalAI.instance.chooseBestTargetAndWeapons(mech);

				// With no target, or with a fallen mech, the mech stays on its current position.
				if (target == null)
				{
					destination = mech.Position;
				}
				else if (mech.AI.Fallen)
				{
					destination = mech.Position;
				}
				else if (mech.AI.DFAThisPhase)
				{
					// For a DFA the destination is the target's own position, and the mech is
					// flagged as jumping, which Jumping then reports.
					destination = ((Mech)target).Position;
					if (Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("JumpingThisPhase 1 true\n");
					}
					mech.AI.JumpingThisPhase = true;
				}
				else
				{
					// Create the list of possible cells
					destination = mech.Position;
					// Gathers every map cell the mech may move to as (x, 0, y) vectors; the
					// capacity covers the whole map.
					ArrayList possibleCells = new ArrayList(Map.Length * Map.Width);
					for (int y = 0; y < Map.Length; y++)
					{
						for (int x = 0; x < Map.Width; x++)
						{
							if (Map.OkForMove(x, y, mech))
							{
								possibleCells.Add(new Vector3(x, 0, y));
							}
						}
					}

					destination = GlobalAI.instance.chooseBestCell(possibleCells, mech, target);

					Vector3 destinationHexagons = Map.convertToHexagons(destination);
					float actualDistance = MathUtils.Distance2D(destinationHexagons, mech.Position);
					// A distance above half a cell, in hexagon coordinates, means the AI wanted to
					// leave its current cell.
					bool wantsToMove = actualDistance > 0.5F;
					GlobalAI.instance.chooseMoveMode(mech, destinationHexagons, target);

					Vector3 lastcell = Vector3.Empty;

					Vector3 destinationCell = Vector3.Empty;

					// calculatePath returns the cell the path reaches and a last cell through ref
					// parameters, and the destination is replaced by that reached cell.
					mech.calculatePath((int)destination.X, (int)destination.Z, ref destinationCell, ref lastcell);
					destination = destinationCell;

					destination = Map.convertToHexagons(destination);

					actualDistance = MathUtils.Distance2D(destination, mech.Position);

					// If the path ends where the mech already stands although it wanted to move,
					// the mech instead turns towards lastcell within its move points; otherwise
					// the angle is set to -999.
					if (actualDistance < 0.5F && wantsToMove)
					{
						lastcell = Map.convertToHexagons(lastcell);
						destinationAngle = MathUtils.AngleToRotateTo(mech, lastcell, (int)mech.GetMovePoints(false));
					}
					else
					{
						destinationAngle = -999;
					}
				}

				// Every branch reserves the destination on the map for this mech, records the path
				// length as this phase's movement and starts the post-move delay; this frame still
				// returns false.
				Map.SetContained(destination, Map.Element.EContained.eResevedMech, mech, true);
				mech.AI.MovedThisPhase = mech.LastPathLength();
				postMoveTime = moveTime;
				return false;
			}
		}
		#endregion

		#region chooseTarget
		/// <summary>
		/// The computer takes selection only in the heat phase. Outside it, &amp;&amp; skips the
		/// base call, so no mech panels are shown and false is returned.
		/// </summary>
		public override bool InitSelected(Mech mech, bool heatPhase)
		{
			return heatPhase && base.InitSelected (mech, heatPhase);
		}

		/// <summary>
		/// Hands the target chosen in ProcessMove, which may be null, to the mech's AI.
		/// </summary>
		public override bool ProcessTarget(Mech mech)
		{
			mech.AI.Target = target;
			return true;
		}
		#endregion		
	}
}
