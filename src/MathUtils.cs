/*
 * Static vector helpers for movement on a flat board. They round vectors, measure distance on the
 * ground plane, and truncate that distance to one decimal for weapon range. They also turn a mech
 * toward a point in whole 60-degree steps limited by its move points, and wrap angles into the
 * range 0 to 2π.
 */
using System;
using Microsoft.DirectX;

namespace EvreRa
{
	/// <summary>
	/// Summary description for MathUtils.
	/// </summary>
	public class MathUtils
	{
		public static Vector3 Gravity;

		public MathUtils()
		{
		}
		
		/// <summary>
		/// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4; Vec is
		/// a struct parameter, so the caller's vector is unchanged.
		/// </summary>
		public static Vector3 Round(Vector3 Vec)
		{
			Vec.X = (float) Math.Round(Vec.X);
			Vec.Y = (float) Math.Round(Vec.Y);
			Vec.Z = (float) Math.Round(Vec.Z);
			return Vec;
		}

		public static float Distance2D( Vector3 P1, Vector3 P2)
		{
			Vector3 relative = P2;
			relative -= P1;
			// Zeroing Y removes any height difference, so only ground distance counts.
			relative.Y = 0;
			return relative.Length();
		}

		public static float WeaponDistance( Vector3 P1, Vector3 P2)
		{	
			Vector3 relative = P2;
			relative -= P1;
			relative.Y = 0;
			float value = relative.Length();

			// The cast truncates instead of rounding, so 3.87 becomes 38 and then 3.8.
			int intapprox = (int)(value * 10.0f);
			value = intapprox;
			value /= 10.0f;
			
			return value;
		}

		public static float AngleToRotateTo(Mech mech, Vector3 P2, int movePoints)
		{
			// This is π/3 radians, one 60-degree facing step.
			float angleToTurn = 1.0471976f;
			Vector3 relative = P2;
			relative -= mech.Position;
			relative.Y = 0.0f;
			relative.Normalize();

			int spaces = 0;
			Vector3 forward = mech.GetFacing(Mech.NumberFacings.eForward);
			float angle = (float) Math.Acos( Vector3.Dot( forward, relative ) );

			// Acos of the dot product gives an unsigned angle from 0 to π. For example, 100
			// degrees divided by 60 is 1.67, which rounds to 2 steps.
			spaces = (int) Math.Round(angle / angleToTurn);

			float newRotation = 0.0f;
			newRotation = (float)Math.Atan2(forward.X, forward.Z);
			
			Vector3 right = mech.GetRight(Mech.NumberFacings.eForward);

			// The sign of the dot with the right vector picks the turn side; a result of exactly
			// zero falls into the positive branch.
			float Direction = Vector3.Dot( right, relative);

			// Move points cap the steps, so 2 needed steps with 1 point turns only 60 degrees; the
			// result is not wrapped, and NormaliseAngle can do that.
			int spacesUsed = Math.Min(movePoints, spaces);

			if(Direction < 0)
			{
				newRotation -= ((float)spacesUsed) * angleToTurn;
			}
			else
			{
				newRotation += ((float)spacesUsed) * angleToTurn;
			}

			return newRotation;
		}

		static public float NormaliseAngle( float Angle )
		{
			float TWOPI = ((float)Math.PI) * 2.0f;

			// The test is strictly greater, so exactly 2π stays 2π; very large inputs take one
			// loop pass per turn.
			while(Angle > TWOPI)
			{
				Angle -= TWOPI;
			}

			while(Angle < 0 )
			{
				Angle += TWOPI;
			}

			return Angle;
		}
	}
}
