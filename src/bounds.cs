/*
 * Axis-aligned box held as its min and max corners. Size gives the length of the diagonal, and
 * CentrePos gives the midpoint of the two corners.
 */
namespace EvreRa
{
	/// <summary>
	/// Summary description for bounds.
	/// </summary>
	public class Bounds
	{
		Microsoft.DirectX.Vector3	min;
		Microsoft.DirectX.Vector3	max;

		public Bounds( Microsoft.DirectX.Vector3 mn, Microsoft.DirectX.Vector3 mx )
		{
			min = mn;
			max = mx;
		}

		public float Size()
		{
			Microsoft.DirectX.Vector3	diff = max;
			diff-= min;

			return diff.Length();
		}

		public Microsoft.DirectX.Vector3 CentrePos()
		{
			Microsoft.DirectX.Vector3	diff = max;
			diff-= min;
			diff*=0.5f;

			diff+=min;

			return diff;
		}

		/// <summary>
		/// Each randOffset component is a fraction along that axis from min to max; with min.X 2,
		/// max.X 6 and fraction 0.25 the result X is 3.
		/// </summary>
		public Microsoft.DirectX.Vector3 RandomInternalPos( Microsoft.DirectX.Matrix world, Microsoft.DirectX.Vector3 randOffset )
		{
			Microsoft.DirectX.Vector3		diff = max;
			diff-= min;

			diff.X*= randOffset.X;
			diff.Y*= randOffset.Y;
			diff.Z*= randOffset.Z;

			diff	+= min;

			return diff;
		}
	}
}
