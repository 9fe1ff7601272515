using Microsoft.DirectX;

namespace EvreRa
{
	/// <summary>
	/// Summary description for LaserGun.
	/// </summary>
	public class LaserGun : MissileLauncher
	{
		public LaserGun()
		{
		}
		/// <summary>
		/// Lasers are built with the weapon reference so the beam can start from that weapon's
		/// mount.
		/// </summary>
		protected override Missile GetMissile(Weapon weapon)
		{
			return new Laser("Weapon:"+weapon.Reference);
		}
	}
}
