/*
 * Keeps a missile as a two-point segment whose head is the current position and whose tail sits
 * missileTemplate.length behind it, along the path just flown.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	public class Bullet : Missile
	{
		protected Vector3[] points = new Vector3[2];
		Vector3 LastGoodPos = Vector3.Empty;

		public Bullet()
		{
			models.Clear();
		}

		public override Missile Clone()
		{
			return new Bullet();
		}

		protected void NormaliseLength()
		{
			Vector3 dir = points[0];
			dir -= points[1];
			dir.Normalize();
			dir *= missileTemplate.length;

			points[0] = points[1] + dir;
		}
		
		public override void Process(RenderInfo Info)
		{
			base.Process (Info);

			// A missile that has not moved reuses the last tail it had, so the segment keeps its
			// direction.
			if (LastPos != Position || LastGoodPos == Vector3.Empty)
			{
				LastGoodPos = LastPos;
				points[0] = LastPos;
			}
			else
			{
				points[0] = LastGoodPos;
			}
			points[1] = Position;
			NormaliseLength();
		}
	}
}
