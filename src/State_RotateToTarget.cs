/*
 * Keeps a mech part turning toward another object by ID at half the base speed. The heading is
 * recomputed every frame from the object's position, or from Objects' placeholder position for
 * that ID once the object is gone. The base result is discarded.
 */
using System;
using System.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3DX;

namespace EvreRa
{
	public class State_RotateToTarget : State_RotateToDestination
	{
		int target = -1;

		public State_RotateToTarget(
			Object Obj, Object Dest, Mech.EModelIndex ModelIndex):
			base(Obj, Dest.Position, ModelIndex)
 		{
			target = Dest.ID;
			Speed = 1;
 		}

		public override State.EState Process(StateInfo Info)
		{
			if (target != -1)
			{
				Vector3 pos;

				Object obj = Objects.instance.GetObject(target);
				if (obj != null)
				{
					pos = obj.Position;
				}
				else
				{
					pos = Objects.instance.GetMechPlaceholderPosition(target);
				}

				GetDestination(Info.Obj, pos);

				base.Process(Info);
			}
			return EState.eNotBothered;
		}

	}

}
