/*
 * Turns a fire order into a projectile in the world. For multi-missile weapons,
 * calculateNumberOfHits first builds a shuffled hit or miss flag for each shot, and Fire reads the
 * flag for the current shot count. SetupMissile then places the projectile at the firing mech's
 * weapon and aims it at the target, or at a placeholder when there is none. It also pushes misses
 * sideways, overrides damage for punch and kick projectiles, and queues the projectile for the
 * object list. GetMissile picks the projectile class, and subclasses replace it.
 */
using System;
using System.Collections;
using Microsoft.DirectX;

namespace EvreRa
{
	/// <summary>
	/// Summary description for MissileLauncher.
	/// </summary>
	public class MissileLauncher : Weapon
	{
		/// <summary>
		/// Per-shot hit flags for a multi-missile volley, indexed by Shots in Fire; null until
		/// calculateNumberOfHits builds it, and Fire then treats the shot as a hit.
		/// </summary>
		private ArrayList missileHits=null;

		public MissileLauncher()
		{
		}	

		public override void CopyFromOther(Weapon other)
		{
			base.CopyFromOther(other);
			// Copies the list reference, so both launchers share one list; other must be a
			// MissileLauncher or the cast throws.
			missileHits=((MissileLauncher)other).missileHits;
		}
		
		public  override void calculateNumberOfHits()
		{
			if ((storedHit)&&(this.template.multiMissiles))
			{
				missileHits=new System.Collections.ArrayList(template.maxShots);
				int hits= Rand.Int2D6("calculateNumberOfHits1");
				// The 2D6 roll becomes a hit count under the rules; with maxShots 6 and 4 hits the
				// list starts as true, true, true, true, false, false before shuffling.
				hits=Rules.instance.multiMissileHits(hits,template.maxShots);

				int count;
				for (count=0;count<hits;count++)
				{
					missileHits.Add(true);
				}
				for (;count<this.template.maxShots;count++)
				{
					missileHits.Add(false);
				}
				//randomise the list
				for (count=0;count<missileHits.Count;count++)
				{
					// Swaps each slot with a random one, so which shots hit changes while the
					// number of hits stays the same.
					int dest=(int)Rand.Float("calculateNumberOfHits2",0.0f,(float)(missileHits.Count));
					bool temp=(bool)missileHits[dest];
					missileHits[dest]=missileHits[count];
					missileHits[count]=temp;
				}
				
			}
		}
		
		private float getPunchDamage(Mech mech)
		{
			float damage=mech.Weight/10.0f;
			Location location = mech.GetLocationContaining("Weapon:"+this.reference);
			int numArmActuators = location.NumberOfArmActuators();
			if (numArmActuators!= 3)
			{
				// Halves once per arm actuator missing below three: Weight 60 with one actuator
				// gives 6, 3, 1.5, and Math.Round's round-to-even turns that into 2.
				for (int count=0;count<3-numArmActuators;count++)
				{
					damage/=2;
				}
			}
			return (float)System.Math.Round(damage);
		}
		
		private float getKickDamage(Mech mech)
		{
			float damage=mech.Weight/5.0f;
			Location location = mech.GetLocationContaining("Weapon:"+this.reference);
			int numLegActuators = location.NumberOfLegActuators();
			if (numLegActuators!= 3)
			{
				// Same halving as punches, but from Weight/5 and leg actuators: Weight 50 with two
				// actuators gives 10, halved once to 5.
				for (int count=0;count<3-numLegActuators;count++)
				{
					damage/=2;
				}
			}
			return (float)System.Math.Round(damage);
		}
		
		protected void SetupMissile(Missile missile,WeaponInfo Info,bool hitTarget)
		{
			// A non-negative Info.ID is forced onto the missile; otherwise the missile's own ID is
			// written back, so Info carries the ID either way.
			if (Info.ID>=0)
			{
				missile.ID=Info.ID;
			}
			Info.ID=missile.ID;

			Object firer = Objects.instance.GetObject(Info.Owner);
			Object target = Objects.instance.GetObject(Info.Target);
            
			// Get a valid weapon position
			Mech mech=(Mech)firer;
			// The owner is cast to Mech, so only mechs can fire through here.
			Vector3 position = mech.GetWeaponPosition("Weapon:"+Reference);

			Vector3 destination = Vector3.Empty;
			
			// where the missile'll be
			missile.Position = position;
			missile.LastPosition = position;

			// Load actual missile data
			missile.CopyFromTemplate (template.projectile);
			
			if (missile.PunchDamage)
			{
				missile.OverriddenDamage=getPunchDamage((Mech)firer);
			} else if (missile.KickDamage)
			{
				missile.OverriddenDamage=getKickDamage((Mech)firer);
			}

			// Do the random rotation about the local target vector
			float randrot = Rand.Float("randMissileRotation");

			// Generate the random vectors
			Vector3 randvec = new Vector3 (
				Rand.Float("randOffset1"),
				Rand.Float("randOffset1"),
				Rand.Float("randOffset1"));

			// calculate the destination;
			if (target==null)
			{
				// Blind fire
				destination = Objects.instance.GetMechPlaceholderPosition(Info.Target);
				// With no target object the shot heads for the placeholder position and always
				// misses; the rotation and offset rolls above are still drawn.
				missile.Miss = true;
			} else
			{
				destination = target.Position;

				// apply our error vector
				missile.Offset = target.GetRandomTargetPosition (randvec);
			
				// Is the hit true
				bool newhit=storedHit;
				// A hit needs both the stored roll and the per-shot flag passed in from Fire.
				if ((newhit)&&(!hitTarget))
				{
					newhit=false;
				}
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("Hit: hit {0} s {1} h {2}\n",newhit,storedHit,hitTarget);
				}
				// Only one shot of a single-damage volley deals damage: the one where Shots equals
				// maxShots/2, e.g. 2 for a five-shot weapon, since the division is integer.
				if ((template.singleDamage)&&(this.Shots!=template.maxShots/2))
				{
					missile.ZeroDamage=true;
				}
				// Clear the movement if we hit
				if (newhit)
				{
					missile.Hit = true;
				} else
				{
					float scale = 250.0f/1000.0f;

					missile.Miss = true;

					// We calculate where the targetting matrix is going to miss in a semisensible way
					Vector3 dir;
					dir=destination;
					dir-=position;
					dir.Normalize();
					// cross is a horizontal vector at right angles to the line of fire, shortened
					// to 0.25 and spun about that line by randrot turns; randrot 0.5 flips it to
					// the opposite side.
					Matrix rotation = Matrix.RotationAxis(dir,randrot*(float)System.Math.PI*2.0f);
					Vector3 cross = Vector3.Cross(dir, new Vector3(0,1,0));
					cross.Normalize();
					cross*=scale;
					cross=Vector3.TransformCoordinate(cross,rotation);

					// Forcing Y non-negative keeps a miss at or above the aim point, never below
					// it.
					cross.Y=Math.Abs(cross.Y);

					missile.Offset+=cross;
				}
			}

			Vector3 velocity;

			// Velocity points at destination itself, not at destination plus Offset.
			velocity=destination;
			velocity-=position;
			velocity.Normalize();
			velocity*=missile.Speed;
			missile.Velocity = velocity;
			missile.Firer=Info.Owner;
			missile.Target=Info.Target;

			missile.MaxDistance=LongRange;

			missile.Init();
			// Init runs before the missile is queued on ObjectNewList.
			Objects.instance.ObjectNewList.Add(missile);
		}

		protected virtual Missile GetMissile(Weapon weapon)
		{
			// LaserGun overrides this to return a Laser instead.
			if (template.machineGun)
			{
				return new Bullet();
			}
			return new Missile();
		}

		protected  override void Fire(WeaponInfo Info)
		{
			base.Fire (Info);

			bool hit=true;
			if ((template.multiMissiles)&&(this.missileHits!=null))
			{
				// The current shot count picks this shot's flag, so Shots must be a valid index
				// into the list.
				hit = (bool)missileHits[this.Shots];
			} else if (template.singleDamage)
			{
				hit=true;
			}
	
			SetupMissile (GetMissile(this), Info,hit);

		}
	}
}
