using System;
using System.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3DX;

namespace EvreRa
{
	public class State_RotateToModel : State_RotateToDestination
	{
		int followedModel = -1;

		public State_RotateToModel(
			Object Obj, int FollowedModel, Mech.EModelIndex ModelIndex):
		base(Obj, Vector3.Empty, ModelIndex)
		{
			followedModel = FollowedModel;
			Speed = 2;
		}

		public override State.EState Process(StateInfo Info)
		{
			if (followedModel != -1)
			{
				// Each frame this follows the current orientation of model index followedModel.
				// GetAmounts rewraps it. The base result is discarded and eNotBothered is always
				// returned.
				Destination = Info.Obj.GetOrient(followedModel);
				GetAmounts(Info.Obj);

				base.Process(Info);
			}
			return EState.eNotBothered;
		}

	}

}
