/*
 * Turns one model part of a mech toward a point at Speed times the template's rotateSpeed per
 * second. GetDestination takes the heading from Atan2 of the X and Z offsets and calls GetAmounts,
 * which picks the shorter way round and the sign of the turn. Process then advances the current
 * angle each frame and completes once the target is reached or passed, clamping to it. Subclasses
 * change Speed and call these helpers again to follow moving targets.
 */
using System;
using System.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3DX;

namespace EvreRa
{
	public class State_RotateToDestination : State
	{
		public float Destination		= 0;
		public float Time		= 2.0f;

		Vector3 dest = Vector3.Empty;
		float Diff 			= 0;
		protected float Speed	= 2;
		float Mul 			= 1;
		float Current		= 0;
		Mech.EModelIndex modelIndex = Mech.EModelIndex.eLeftLeg;

		public State_RotateToDestination(Object Obj, Vector3 Dest, Mech.EModelIndex ModelIndex)
		{
			modelIndex = ModelIndex;
			dest = Dest;
			GetDestination(Obj, Dest);
		}

		public override void Restore(Object owner)
		{
			GetDestination(owner, dest);
		}

		protected void GetAmounts(Object Obj)
		{
			float Cur = MathUtils.NormaliseAngle(Obj.GetOrient(modelIndex));
			Current = Cur;

			// Wraps the difference into -pi..pi by shifting Destination too: current 0.2 and
			// destination 6.0 give 5.8, so they become -0.48 and -0.28.
			Diff = Destination - Cur;
			if (Diff > Math.PI)
			{
				Diff -= (float)(Math.PI * 2.0f);
				Destination -= (float)(Math.PI * 2.0f);
			}
			else if (Diff < -Math.PI)
			{
				Diff += (float)(Math.PI * 2.0f);
				Destination += (float)(Math.PI * 2.0f);
			}

			Mech.MechTemplate mech = ((Mech)Obj).Template;
			if (Diff >= 0)
			{
				Mul = Speed * mech.rotateSpeed;
			}
			else
			{
				Mul = -Speed * mech.rotateSpeed;
			}
		}

		protected void GetDestination(Object Obj, Vector3 Dest)
		{
			Vector3 dp = new Vector3(Dest.X, Dest.Y, Dest.Z);
			dp.Subtract(Obj.Position);

			Destination = MathUtils.NormaliseAngle((float)Math.Atan2(dp.X, dp.Z));
			GetAmounts(Obj);
		}

		public override EState Process(StateInfo Info)
		{
			// A zero time step still returns eContinueAndBlock without rotating.
			if (Info.Time == 0) return EState.eContinueAndBlock;

			Current += Mul * Info.Time;

			// The sign of Diff from GetAmounts decides which side counts as passing the target, so
			// any overshoot is clamped.
			if (Diff >= 0)
			{
				if (Current >= Destination)
				{
					Info.Obj.SetOrient(Destination, modelIndex);
					return EState.eComplete;
				}
			}
			else
			{
				if (Current <= Destination)
				{
					Info.Obj.SetOrient(Destination, modelIndex);
					return EState.eComplete;
				}
			}
			Info.Obj.SetOrient(Current, modelIndex);


			return EState.eContinueAndBlock;
		}
	}
}
