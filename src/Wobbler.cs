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
