using System;
using System.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3DX;

namespace EvreRa
{
	public class State_RotateToModel : State_RotateToDestination
	{
		int target = -1;

		public State_RotateToModel(
			Object Obj, int Dest, Mech.EModelIndex ModelIndex):
		base(Obj, Vector3.Empty, ModelIndex)
		{
			target = Dest;
			Speed = 2;
		}

		public override State.EState Process(StateInfo Info)
		{
			if (target != -1)
			{
				// Each frame this follows the current orientation of model index target.
				// GetAmounts rewraps it. The base result is discarded and eNotBothered is always
				// returned.
				Destination = Info.Obj.GetOrient(target);
				GetAmounts(Info.Obj);

				base.Process(Info);
			}
			return EState.eNotBothered;
		}

	}

}
