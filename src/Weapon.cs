/*
 * A weapon instance built from a named template that fires in bursts. SetActive arms it with a
 * full burst and a random delay. Process counts the delay down, then, while the owner's torso
 * faces the target and the template timeout has passed, logs a fire event. Fire plays the sound
 * and spends a shot; when the burst runs out it deactivates the weapon, counts one burst against
 * ammo and rolls a new delay. To-hit adds range bands and owner and target modifiers, then
 * compares the sum with a stored 2d6 roll.
 */
using System;

using System.Collections;

using Microsoft.DirectX;

namespace EvreRa
{
	/// <summary>
	/// Summary description for Weapon.
	/// </summary>
	public class Weapon : Gui.GuiCallback
	{
		public static ArrayList templates = new ArrayList(12);

		public class WeaponTemplate
		{
			public string name;
			public string displayName;
			public string projectile;
			public string soundName;

			public float timeout = 0;
			public int maxShots = 0;

			public float minRange = 0;
			public float shortRange = 0;
			public float mediumRange = 0;
			public float longRange = 0;

			public float heat = 0;
			public float firingDelay = 0;
			public int slots = 0;
			public int ammoShots = 0;
			/// <summary>
			/// A value above zero means the weapon needs no ammo.
			/// </summary>
			public int melee = 0;

			public bool laser = false;
			public bool machineGun =false;
			public bool singleDamage = false;
			public bool multiMissiles = false;
		}

		protected WeaponTemplate template = null;
		protected Sound sound = null;

		protected string reference = "";
		protected float currentDelay = 1;
		protected float CurrentTime = 0;

		protected int Shots = 0;
		/// <summary>
		/// This counts shots sent over the network while hosting, separately from Shots.
		/// </summary>
		protected int NetShots = 0;
		/// <summary>
		/// This counts finished bursts; AmountAmmoLeft subtracts it, so one ammo shot pays for a
		/// whole burst.
		/// </summary>
		protected int fired = 0;

		/// <summary>
		/// This stays -1 until calculateRands runs.
		/// </summary>
		protected int storedRand = -1;
		protected bool Active = false;

		protected bool selected = false;

		protected bool storedHit = false;

		public Weapon()
		{
		}

		/// <summary>
		/// The sound, CurrentTime and Active are not copied; the template reference is shared.
		/// </summary>
		public virtual void CopyFromOther(Weapon other)
		{
			currentDelay = other.currentDelay;
			Shots = other.Shots;
			NetShots = other.NetShots;
			fired = other.fired;

			storedRand = other.storedRand;
			reference = other.Reference;
			selected = other.selected;

			template = other.template;
			storedHit = other.storedHit;
		}

		/// <summary>
		/// The first template with a matching name wins. Laser templates make a LaserGun and all
		/// others a MissileLauncher. If no name matches, null is returned.
		/// </summary>
		public static Weapon CreateWeapon(string name)
		{
			foreach(WeaponTemplate template in templates)
			{
				if(template.name == name)
				{
					Weapon weapon = null;
					if( template.laser == true)
					{
						weapon = new LaserGun();
					}
					else
					{
						weapon = new MissileLauncher();
					}

					weapon.template = template;

					if(template.soundName != null && template.soundName.Length>0)
					{
						// Each weapon owns its own Sound, which DeInit disposes.
						weapon.sound = new Sound( ("Data/Audio/" + template.soundName) );
					}
					return weapon;
				}
			}
			return null;
		}

		public void DeInit()
		{
			if(sound!=null)
			{
				sound.Dispose();
				sound = null;
			}
		}

		public void publicfire(WeaponInfo Info)
		{
			Fire(Info);
		}

		public WeaponTemplate Template
		{
			get
			{
				return template;
			}
		}


		protected virtual void Fire(WeaponInfo Info)
		{
			Object owner = Objects.instance.GetObject(Info.Owner);
			if(sound != null)
			{
				bool shoot = true;
				// With a zero timeout, the sound plays only on the first shot of a burst, while
				// Shots still equals MaxShots.
				if(template.timeout == 0 && Shots!= MaxShots)
				{
					shoot = false;
				}

				if(shoot)
				{
					Sound.Info soundInfo = new Sound.Info();
					sound.SetPitch(0.9f + (Rand.FluffFloat() * 0.2f) );
			
					sound.SetPosition(owner.Position);
					sound.Play(soundInfo);
				}
			}

			CurrentTime = 0;
			Shots--;

			if(Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("fire: {0} {1} {2}\n", 
					Info.Owner, Reference, Shots);
			}

			// When the burst is spent, the weapon deactivates, counts one burst against ammo and
			// rolls a fresh delay.
			if(Shots<=0)
			{
				SetActive ( false, (Mech)owner );	
				fired++;
				setDelay();
			}
		}

		public string Projectile
		{
			get
			{
				return template.projectile;
			}
		}

		public int MaxShots
		{
			get
			{
				return template.maxShots;
			}
		}

		public float Heat
		{
			get
			{
				return template.heat;
			}
		}

		public int Melee
		{
			get
			{
				return template.melee;
			}
		}

		public string Name
		{
			get
			{
				return template.name;
			}
		}

		public string DisplayName
		{
			get
			{
				return template.displayName;
			}
		}

		public string Reference
		{
			get
			{
				return reference;
			}
			set
			{
				reference = value;
			}
		}

		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				selected = value;
			}
		}

		public bool StoredHit
		{
			get
			{
				return storedHit;
			}
			set
			{
				storedHit = value;
			}
		}

		public float MinRange
		{
			get
			{
				return template.minRange;
			}
		}
		public float ShortRange
		{
			get
			{
				return template.shortRange;
			}
		}

		public float MediumRange
		{
			get
			{
				return template.mediumRange;
			}
		}

		public float LongRange
		{
			get
			{
				return template.longRange;
			}
		}


		public override void Toggle()
		{
			Selected= !Selected;
		}

		public bool NeedsAmmo()
		{
			if(template.laser)
			{
				return false;
			}
			if(template.melee > 0)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// For example, with MinRange 3 a range of 1 adds 2. Ranges up to short add 0, medium adds
		/// 2 and long adds 4, and anything beyond long adds 12. A range equal to MinRange adds 0.
		/// </summary>
		public int getWeaponToHitModifier(float range)
		{
			int weaponMod = 0;

			if(range<= MinRange)
			{
				weaponMod += (int) (MinRange - range);
			}
			else if(range<= ShortRange)
			{
				// ADD NOTHING
			}
			else if(range <= MediumRange)
			{
				weaponMod += 2;
			}
			else if(range <= LongRange)
			{
				weaponMod += 4;
			}
			else 
			{
				weaponMod += 12;
			}

			return weaponMod;
		}

		/// <summary>
		/// This is the total the stored 2d6 roll must meet or beat, so a higher value is harder to
		/// hit; a 9 against an 8 hits.
		/// </summary>
		public float getToHitValue(Mech owner, Mech target)
		{
			float range = MathUtils.WeaponDistance(owner.Position, target.Position);

			float roll = 0.0f;

			roll += owner.getAttackerToHitModifier("Weapon:" + reference);
			roll += target.getTargetToHitModifier(range);
			roll += owner.getNumberOfTreesToTarget(target);
			roll += getWeaponToHitModifier(range);	
			return roll;
		}

		/// <summary>
		/// This must run before calculateHitTarget, or the comparison uses -1.
		/// </summary>
		public void calculateRands()
		{
			storedRand = Rand.Int2D6("calculateRands");
		}

		public void calculateHitTarget(Object owner, Object target)
		{
			float roll = getToHitValue((Mech)owner, (Mech)target);

			if(storedRand >= roll)
			{
				storedHit = true;
				// This is empty in the base class; subclasses override it to work out hits after a
				// successful roll.
				calculateNumberOfHits();
			}
			else
			{
				storedHit = false;
			}
		}


		public bool Intact(Mech mech)
		{
			int n = mech.GetSlotsContaining("Weapon:" + Reference);

			// The weapon counts as intact only while at least as many slots hold its reference as
			// the template needs.
			if (n < template.slots)
			{
				return false;
			}

			return true;
		}

		public int AmountAmmoLeft(Mech owner)
		{
			int totalAVailable = owner.GetSlotsContaining("Ammo:" + Reference);
			// Two ammo slots of 10 shots with 5 bursts fired leaves 15; the result never drops
			// below 0.
			return Math.Max(0, totalAVailable * template.ammoShots - fired);
		}

		
		public bool HasAmmo( Mech owner )
		{
			if (!NeedsAmmo())
			{
				return true;
			}
			return AmountAmmoLeft(owner) > 0;
		}

		public bool validForUse(Mech owner)
		{
			return HasAmmo(owner) && Intact(owner);
		}

		void setDelay()
		{
			// The delay is the base firing delay plus half of it scaled by a random float.
			currentDelay = template.firingDelay + (Rand.Float("FiringDelay") * (template.firingDelay * 0.5f));
		}

		public virtual void calculateNumberOfHits()
		{

		}

		public void SetActive(bool active, Mech owner)
		{
			// Arming happens only on the change from inactive; with no ammo it returns early and
			// stays inactive, while deactivating always goes through.
			if(!Active)
			{
				if (active)
				{
					// no ammo
					if (!HasAmmo( owner ))
					{
						return;
					}
					if(Debug.instance.Desync)
						Debug.instance.AddDesyncLog("wp:{0} {1} active\n", reference, owner.ID);

					Shots = MaxShots;
					NetShots = MaxShots;
					CurrentTime = 0f;
					setDelay();
				}
			}
			Active = active;
		}

		public bool IsActive()
		{
			return Active;
		}

		public virtual bool Process(WeaponInfo Info)
		{
			if(Active)
			{
				// The frame on which the delay reaches zero still returns without firing, so
				// firing begins on the next call.
				if(currentDelay>0)
				{
					currentDelay -= Info.Time;

					if(currentDelay<0)
					{
						currentDelay = 0;
					}
					return Active;
				}

				// While the log is active the weapon makes no progress, and CurrentTime is not
				// advanced.
				if(Log.instance.Active)
				{
					return Active;
				}
				CurrentTime += Info.Time;
				Object target = Objects.instance.GetObject(Info.Target);
				Object owner = Objects.instance.GetObject(Info.Owner);

				Vector3 forward = owner.GetFacing(Mech.EModelIndex.eTorso);
				Vector3 relPos = Vector3.Empty;

				if(target == null)
				{
					// Without a live target object, the target's placeholder position is used for
					// aiming.
					relPos = Objects.instance.GetMechPlaceholderPosition(Info.Target);
				}
				else
				{
					relPos = target.Position;
				}

				relPos -= owner.Position;
				relPos.Y = 0;
				relPos.Normalize();

				float facingDot = Vector3.Dot(relPos, forward);

				// A dot above 0.98 means the torso points within about 11.5 degrees of the target.
				if(facingDot >0.98f)
				{
					if(CurrentTime > template.timeout)
					{
						Log.Fire fire = new Log.Fire();
						fire.weapon = Reference;
						fire.obj = Info.Owner;
						fire.id = Info.ID;

						bool hosting =false;

						// When ShouldProcess is true, Fire is not called here. A host sends the
						// event as a packet and counts down NetShots, stopping once they run out;
						// otherwise Fire runs locally at once.
						if(Online.instance.ShouldProcess() == true)
						{
							hosting = Online.instance.ActivelyHosting();
							if(NetShots <= 0)
							{
								return Active;
							}
						}
						else
						{
							Fire(Info);
						}

						fire.info = Info;
						Log.instance.AddItem ( fire );

						if(hosting)
						{
							Network.instance.Send ( fire.ConvertToNetworkPacket() );
							NetShots--;
						}
					}
				}
			}
			return Active;
		}
	}
}
