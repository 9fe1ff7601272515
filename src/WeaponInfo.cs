namespace EvreRa
{
	/// <summary>
	/// Summary description for WeaponInfo.
	/// </summary>
	public class WeaponInfo
	{
		/// <summary>
		/// Time is the frame step used by Process. Owner, Target and ID are object ids, with -1
		/// meaning none is set.
		/// </summary>
		public float Time = 0;
		public int Owner = -1;
		public int Target = -1;
		public int ID = -1;
		public WeaponInfo()
		{
		}
	}
}
