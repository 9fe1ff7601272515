/*
 * Animates a melee attack. Over two seconds the attacker lunges toward the target and back along a
 * sine curve while its torso twists, then it holds at its anchor for one second before completing.
 * The end point stops a quarter unit short of the target. If the target moves behind the attacker
 * relative to the lunge direction, the lunge re-aims at the target's current position and stops
 * tracking it.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Waves some arms aobut before damage the enemy!
	/// </summary>
	public class State_MeleeAttackMove : State
	{
		Vector3 anchorPos = Vector3.Empty;
		Vector3 targetPos = Vector3.Empty;
		float originalFacing = 0;

		float time = 2;
		float completeTime = 0;
		
		int target = -1;

		public State_MeleeAttackMove(Object attacker, Object Target)
		{
			anchorPos = attacker.Position;
			targetPos = Target.Position;
			target = Target.ID;

			originalFacing = attacker.GetOrient(Mech.EModelIndex.eTorso);

			// Pulls the end point 0.25 units back toward the attacker along the line between them.
			Vector3 Distance = targetPos - anchorPos;
			Distance.Normalize();
			Distance *= 0.25f;
			targetPos -= Distance;
		}

		public override void Restore(Object owner)
		{
			base.Restore (owner);

			time = 2;
			completeTime = 0;
		}

		public override EState Process(StateInfo Info)
		{
			if (completeTime > 0)
			{
				completeTime -= Info.Time;
				if (completeTime <= 0)
				{
					completeTime = 0;
					return EState.eComplete;
				}
				return EState.eContinue;
			}
			time -= Info.Time;
			Vector3 distance = targetPos - anchorPos;

			Object o = Objects.instance.GetObject(target);
			Vector3 dp;
			float dot;
			if (o != null)
			{
				dp = o.Position - Info.Obj.Position;
				dot = Vector3.Dot(dp, distance);

				if (dot < 0)
				{
					target = -1;
					targetPos = o.Position;
					distance = targetPos - anchorPos;
				}
			}

			// precent runs from 0 to 1 over two seconds; sin(precent * pi) peaks at 1 after one
			// second, so the lunge reaches the end point and returns.
			float precent = 1 - time/2.0f;
			float percentsin = (float)Math.Sin(precent*Math.PI);

			distance *= percentsin;
			Vector3 Dest = anchorPos + distance;
			Info.Obj.Position = Dest;

			// The torso makes one full sine cycle, turning up to 1 each way and ending back at its
			// original facing.
			float m = (float)Math.Sin(precent*Math.PI*2);
			Info.Obj.SetOrient(originalFacing - (1 * m), Mech.EModelIndex.eTorso);

			if (time <= 0)
			{
				Info.Obj.SetOrient(originalFacing, Mech.EModelIndex.eTorso);
				Info.Obj.Position = anchorPos;
				// Starts the one-second hold that is handled at the top of Process.
				completeTime = 1;
			}

			return EState.eContinue;
		}
	}
}
