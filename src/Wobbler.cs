using System;
using Microsoft.DirectX;


namespace EvreRa
{
	/// <summary>
	/// Drives a sine sway of every model of an owner; it does nothing until active is set.
	/// </summary>
	public class Wobbler
	{
		private Vector3 angle = Vector3.Empty;
		private Vector3 speeds = Vector3.Empty;
		private Vector3 amounts = Vector3.Empty;
		private float percent = 0.0f;
		private bool active = false;


		public Wobbler()
		{
		}


		/// <summary>
		/// Starts a new sway with random speeds and swings from the fluff random source, so it
		/// never touches the synced rolls. Nothing moves until Percent is raised above zero.
		/// </summary>
		public void addWobble()
		{
			active = true;
			percent = 0.0f;
			angle = Vector3.Empty;

			// Radians per second, advanced once per model.
			speeds.X = 2.0f + Rand.FluffFloat() * 2.0f;
			speeds.Y = 1.0f + Rand.FluffFloat() * 1.0f;
			speeds.Z = 2.0f + Rand.FluffFloat() * 2.0f;

			// Swings of up to about 9 degrees about X and Z, and 4 about Y.
			amounts.X = 0.08f + Rand.FluffFloat() * 0.08f;
			amounts.Y = 0.03f + Rand.FluffFloat() * 0.04f;
			amounts.Z = 0.08f + Rand.FluffFloat() * 0.08f;
		}

		public void removeWobble(Object owner)
		{
			active = false;
			foreach (Model model in owner.ModelList)
			{
				model.m_bPostRotate = false;
			}
		}

		public float Percent
		{
			set
			{
				percent = value;
			}
		}


		public void Process(Object owner, float time)
		{
			if (!active)
			{
				return;
			}
			foreach (Model model in owner.ModelList)
			{
				// The angle advances once per model, so an owner with several models sways faster
				// and each model gets a different phase.
				this.angle.X += this.speeds.X * time;
				this.angle.Y += this.speeds.Y * time;
				this.angle.Z += this.speeds.Z * time;

				model.m_bPostRotate = true;
				// Percent scales the swing amplitude; zero keeps the rotation at zero while still
				// marking models as post-rotated.
				model.m_PostRotation.X = percent * amounts.X * (float)Math.Sin(this.angle.X);
				model.m_PostRotation.Y = percent * amounts.Y * (float)Math.Sin(this.angle.Y);
				model.m_PostRotation.Z = percent * amounts.Z * (float)Math.Sin(this.angle.Z);
			}
		}
	}

}
