/*
 * Animates a ship that sinks or rises at a speed set by up. On the ground it counts down its
 * timeout, then calls Scenario.Finished with the new-object flag and lifts off. While airborne it
 * spins, and it dies above a height of 4. After the base update, each flame effect is moved to its
 * local offset transformed by the model's world matrix.
 */
using System;

namespace EvreRa
{
	public class Ship : Object
	{
		private float up = 0.0f;
		private float timeout = 0.0f;
		private float rot = 0.0f;
		private ParticleSystem[] flames;
		private Microsoft.DirectX.Vector3[] positions;
		public Ship() : base() { }
		public override void Process(RenderInfo Info)
		{
			position.Y += up * Info.Time;
			Model m = (Model)ModelList[0];
			if (Position.Y <= 0.0f)
			{
				position.Y = 0.0f;
				timeout -= Info.Time;
				if (timeout <= 0.0f)
				{
					Scenario.instance.Finished(true);
					position.Y = 0.1f;
					up = 1.0f;
				}
			}
			else
			{
				rot += Info.Time * 0.2f;
				m.m_PreRotation.Y = rot;
				m.m_bPreRotate = true;
				if (Position.Y > 4.0f)
				{
					Dead = true;
				}
			}
			// The base update runs before the flames are placed, so they follow this frame's world
			// matrix. The positions array is read in step with flames, one entry per particle
			// system.
			base.Process (Info);

			int i = 0;
			foreach (ParticleSystem system in flames)
			{
				Microsoft.DirectX.Vector3 p = 
					Microsoft.DirectX.Vector3.TransformCoordinate(positions[i], m.World);
				system.Process(Info.Time, p);
				++i;
			}
		}
	}
}
