/*
 * Each frame, anchors a bullet segment at the firing Mech's named weapon point and aims it at the
 * laser's position.
 */
using System;
using Microsoft.DirectX;

namespace EvreRa
{
	public class Laser : Bullet
	{
		private Vector3 initialPosition = Vector3.Empty;
		string weapon = "";

		public Laser(string weap) : base()
		{
			models.Clear();
			weapon = weap;
		}

		public override Missile Clone()
		{
			return new Laser(weapon);
		}

		public override void Init()
		{
			base.Init();
			initialPosition = Position;
		}

		public override void Process(RenderInfo Info)
		{
			base.Process (Info);

			// If the firer is gone, the last start point is kept; a weapon point of Vector3.Empty
			// falls back to the firer's position.
			Object firerObject = Objects.instance.GetObject(Firer);
			if (firerObject != null)
			{
				initialPosition = ((Mech)firerObject).GetWeaponPosition(weapon);
				if (initialPosition == Vector3.Empty)
				{
					initialPosition = firerObject.Position;
				}
			}

			points[0] = initialPosition;
			points[1] = Position;
			NormaliseLength();
		}
	}
}
