/*
 * Walks an object along the waypoints Path.Route fills from its position to a destination, and
 * provides knockback as a faster variant. Speed is set so the whole route takes getTime() seconds.
 * Each Process call advances through the current segment and tracks percentageMoved within it. It
 * eases the final segment with a sine and places the object with getPositionOfTerrain, which sinks
 * it on water tiles and otherwise interpolates height. State_Knockback moves the object's map
 * entry to the destination at once and never completes early.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	public class State_Move : State
	{
		public float Speed;
		public Vector3 Destination;

		private Path path;
		private ArrayList Steps;

		private int CurrentStep;
		private float CurrentLength;
		float wobblerStart = 0;

		protected float percentageMoved = 0;

		protected float startHeight;
		protected float endHeight;
		protected float currentHeight;

		/// <summary>
		/// The route is walked at a speed that covers it in getTime() seconds, whatever its length.
		/// </summary>
		public State_Move(Object obj, Vector3 dest)
		{
			Destination = dest;
			Steps = new ArrayList(8);
			path = new Path();
			path.Owner = obj;
			path.Route(obj.Position, dest, ref Steps);
			CurrentStep = 0;
			CurrentLength = 0;

			startHeight = obj.Position.Y;
			endHeight = Map.getHeightAt(dest);
			currentHeight = startHeight;

			float length = 0;
			// Sums segment lengths: waypoints (0,0,0), (3,0,4), (3,0,10) give 5 + 6 = 11, so Speed
			// = 11 / 4 = 2.75 per second.
			for (int i = 0; i < Steps.Count - 1; i++)
			{
				Vector3 step = (Vector3)Steps[i + 1];
				step -= (Vector3)Steps[i];
				length += step.Length();
			}
			Speed = length / getTime();
		}

		protected virtual float getTime()
		{
			return 4;
		}

		public override void Exit(StateInfo Info)
		{
			// Clears Moving, which immediateComplete and State_Fall read.
			Info.Obj.AI.Moving = false;
			Info.Obj.debug = Info.Obj.Position;
		}

		public override void Restore(Object owner)
		{
			CurrentLength = 0;
			wobblerStart = 0;
		}

		protected Vector3 getPositionOfTerrain(Object obj, Vector3 position, float time)
		{
			Vector3 Dest = position;

			Map.Element e = Map.GetAt(Dest);

			if (e != null)
			{
				// Check water tiles.
				if (e.HasType(Map.Element.EType.eWater))
				{
					// Within half a unit of the tile centre, Y sinks linearly from 0 to minus half
					// the target height; len 0.25 with target height 2 gives Y = -1 * (1 - 0.5) =
					// -0.5.
					Vector3 tileCentre = e.position;
					Dest.Y = 0;
					Vector3 fromCentre = Dest;
					fromCentre.Subtract(tileCentre);

					float len = fromCentre.Length();
					if (len <= 0.5f)
					{
						Vector3 s = obj.GetUnTransformedTargetPosition();
						float height = s.Y * 0.5f;
						Dest.Y = -height * (1 - len/0.5f);
					}
				}
				else if (time == 0) // Speed hack
				{
					Dest.Y = e.position.Y;
				}
				else
				{

					// Height is interpolated with percentageMoved between the start and end
					// heights.
					float ydiff = endHeight - startHeight;
					currentHeight = startHeight + (ydiff * percentageMoved);
					Dest.Y = currentHeight;
				}
			}

			return Dest;
		}

		protected virtual bool immediateComplete(StateInfo Info)
		{
			// Completes at once when the object has stopped and has fallen this phase.
			if (!Info.Obj.AI.Moving && Info.Obj.AI.FallenThisPhase)
			{
				return true;
			}
			return false;
		}

		public override EState Process(StateInfo Info)
		{
			if (immediateComplete(Info))
			{
				return EState.eComplete;
			}

			Info.Obj.AI.Moving = true;
			// A zero time step leaves the position unchanged but still flags Moving.
			if (Info.Time == 0) return EState.eContinue;

			Vector3 current = Info.Obj.Position;

			// Compares only X and Z, so a height difference alone counts as arrived.
			if (current.X != Destination.X || current.Z != Destination.Z)
			{
				Vector3 step = new Vector3();
				float left = Speed * Info.Time;
				float acc = 0;

				// acc reaches left after one pass, so each call advances CurrentLength by Speed *
				// Info.Time once.
				while (acc < left)
				{
					// Wraps back to the first segment if the index has run past the last one.
					if (CurrentStep >= Steps.Count - 1) CurrentStep = 0;

					step = ((Vector3)Steps[CurrentStep + 1]);
					step -= (Vector3)Steps[CurrentStep];

					acc += Speed * Info.Time;
					CurrentLength += acc;

					float StepLength = step.Length();
					percentageMoved = CurrentLength / StepLength;
					if (Info.Obj.AI.Wobbler != null &&
						Info.Obj.AI.FallenThisPhase)
					{
						// wobblerStart records where the wobble began, so Percent rises from 0
						// there to 1 at the segment end.
						if (wobblerStart == 0) wobblerStart = CurrentLength;
						float wp = (CurrentLength - wobblerStart)/(StepLength - wobblerStart);
						Info.Obj.AI.Wobbler.Percent = wp;
					}

					// At a segment end the object snaps to the next waypoint, or to Destination
					// when that was the last segment.
					if (CurrentLength >= StepLength)
					{
						CurrentLength = 0;
						if ((CurrentStep = CurrentStep + 1) >= Steps.Count - 1)
						{
							// We reached destination
							Info.Obj.Position = getPositionOfTerrain(Info.Obj, Destination, Info.Time);
							return EState.eComplete;
						}
						else
						{
							Info.Obj.Position = getPositionOfTerrain(Info.Obj, ((Vector3)Steps[CurrentStep]), Info.Time);
							return EState.eContinue;
						}
					}
				}

				// The last segment eases out: sin(p * pi / 2) with p = 0.5 covers about 0.71 of
				// the segment.
				if (CurrentStep >= Steps.Count - 2)
				{
					float d = (float)Math.Sin(percentageMoved*Math.PI/2.0f);
					step *= d;
				}
				else
				{
					step *= percentageMoved;
				}

				Vector3 newPosition = (Vector3)Steps[CurrentStep];
				newPosition += step;

				Info.Obj.Position = getPositionOfTerrain(Info.Obj, newPosition, Info.Time);

				return EState.eContinue;
			}

			return EState.eComplete;
		}
	}


	/// <summary>
	/// Movement taken when a mech is knocked back.
	/// Different speed than standard movement.
	/// </summary>
	public class State_Knockback : State_Move
	{
		public State_Knockback(Object Obj, Vector3 Dest):
			base(Obj, Dest)
		{
			// Moves the map occupancy to Dest before the animation starts.
			Map.RemoveFromMap(Obj);
			Map.SetContained(Dest, Map.Element.EContained.eMech, Obj, true);
		}

		protected override float getTime()
		{
			// The route takes 1 second, four times faster than a normal move.
			return 1.0f;
		}

		protected override bool immediateComplete(StateInfo Info)
		{
			// Knockback still runs on a mech that has fallen.
			return false;
		}
	}
}
