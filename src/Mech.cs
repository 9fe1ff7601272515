/*
 * Represents one battle mech: a shared template, its own copies of armour and structure locations,
 * heat, a pilot and a movement mode. CopyFromTemplate builds the models and copies locations from
 * "Generic" and then from the named template. initForGame rolls the heat ceiling and registers the
 * mech. The four GUI callbacks pick one movement mode at a time and mirror it into AI flags, which
 * GetMovePoints, EstimateHeat and the to-hit modifiers then read. Damage runs through ApplyDamage
 * into location damage, fall checks and the death check, and EndOfPhase recomputes status, fall
 * modifier and heat ceiling and clears the per-phase weapon and path state.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.DirectX; 
using Microsoft.DirectX.PrivateImplementationDetails;

namespace EvreRa
{
	/// <summary>
	/// Mech
	/// </summary>
	public class Mech : GameObject
	{
		#region public

		#region static

		/// <summary>
		/// Ordered from worst to best; EndOfPhase sets it from damage, and calculateMaxPossibleHeat
		/// picks its random range from it.
		/// </summary>
		public enum EStatus
		{
			eLastLegs,
			eUnhealthy,
			eHealthy
		};

		/// <summary>
		/// Indexes into ModelList; eTorso (2) is the body model used by Die and getTorsoPosition.
		/// </summary>
		public enum EModelIndex
		{
			eLeftLeg,
			eRightLeg,
			eTorso,
		};

		public class NumberFacings
		{
			/// <summary>
			/// Equals eLeftLeg, i.e. 0, and is passed to GetFacing when a path is planned.
			/// </summary>
			public const int eForward = (int)EModelIndex.eLeftLeg;
		}
		#endregion

		/// <summary>
		/// Template-side description of one model; CopyFromTemplate turns each entry into a Model,
		/// and linked stays -1 unless the template sets it.
		/// </summary>
		public class ModelContainer
		{
			public string		name;
			public Vector3		offset;
			public Vector3		scale;
			public int			linked = -1;

		}

		#region public
		public MechTemplate Template
		{
			get 
			{ 
				return template;
			}
			set
			{
				template = value;
			}
		}

		/// <summary>
		/// Definition shared by every mech built from it; instances keep a reference to it rather
		/// than a copy, so writes through Mech.Weight change it for all of them.
		/// </summary>
		public class MechTemplate
		{
			public class WeaponContainer
			{
				public string		name;
				public string		reference;
			}
	
			public float walkRate = 0;
			public float runRate = 0;
			public float jumpRate = 0;
			public float weight = 0;
			public float rotateSpeed = 1.5f;	// Radians per second.
			public bool theTarget = false;
			public string mod = "";
			public string name = "";
			public string skeleton = "";
			public string picture = "";
			public string texture = "";
			/// <summary>
			/// Holds WeaponContainer entries, each becoming a Weapon with the given reference in
			/// CopyLocationsFromTemplate.
			/// </summary>
			public ArrayList weapons = new ArrayList(1);
			public ArrayList models = new ArrayList(1);
			/// <summary>
			/// Location objects whose Structure and Armour act as the full values for
			/// GetStructurePercentage and GetArmourPercentage.
			/// </summary>
			public ArrayList locations = new ArrayList(8);

			/// <summary>
			/// Linear search by exact name over this template's locations only.
			/// </summary>
			public bool hasLocation(string name)
			{
				foreach (Location loc in locations)
				{
					if (loc.Name == name)
					{
						return true;
					}
				}
				return false;
			}

		};
		/// <summary>
		/// Kept sorted by ascending weight by insertMechTemplate; GetTemplate looks templates up by
		/// name.
		/// </summary>
		public static ArrayList templates = new ArrayList(12);


		#endregion

		#region Callbacks

		#region generic
		/// <summary>
		/// Base for the movement toggles; holds the mech whose move mode a toggle changes.
		/// </summary>
		public class MechCallback : Gui.GuiCallback
		{
			protected Mech 			mech = null;

			public MechCallback(Mech m)
			{
				mech = m;
			}
		};
		#endregion

		#region jump

		public class JumpCallback : MechCallback
		{
			public JumpCallback(Mech m) : base(m)
			{
			}

			/// <summary>
			/// base.Toggle runs first and then the mech is told, but doJump ignores the flag and
			/// always selects jumping.
			/// </summary>
			public override void Toggle()
			{
				base.Toggle();

				mech.doJump(active);
			}
		};

		public JumpCallback		jumpCallback = null;

		#endregion

		#region run

		public class RunCallback : MechCallback
		{
			public RunCallback(Mech m) : base(m)
			{
			}

			public override void Toggle()
			{
				base.Toggle();

				mech.doRun(active);
			}
		};

		public RunCallback		runCallback = null;

		#endregion

		#region walk

		public class WalkCallback : MechCallback
		{
			public WalkCallback(Mech m) : base(m)
			{
			}

			public override void Toggle()
			{
				base.Toggle();

				mech.doWalk(active);
			}
		};

		public WalkCallback		walkCallback = null;

		#endregion

		#region standup
		public class StandupCallback : MechCallback
		{
			public StandupCallback(Mech m) : base(m)
			{
			}

			public override void Toggle()
			{
				base.Toggle();

				mech.doStandup(active);
			}
		};

		public StandupCallback	standupCallback = null;
		#endregion

		#endregion

		/// <summary>
		/// The callbacks have to exist before walkCallback.Toggle runs, because doWalk clears all
		/// four through allMovesToFalse; the toggle leaves walking as the starting mode.
		/// </summary>
		public Mech()
		{
			AddType(EType.eMech, true);
			AddType(EType.eShootingTarget, true);

			Collides = true;

			Ai = new AI();

			jumpCallback = new JumpCallback(this);
			runCallback = new RunCallback(this);
			walkCallback = new WalkCallback(this);
			standupCallback = new StandupCallback(this);

			// Toggle walking.
			walkCallback.Toggle();

		}

		/// <summary>
		/// Inserts before the first template that is strictly heavier, so equal weights keep their
		/// insertion order: with weights 20, 35, 35, 50 a new 35 goes in at index 3, before the 50.
		/// </summary>
		public static void insertMechTemplate(MechTemplate template)
		{
			int i = 0;
			foreach(MechTemplate mech in templates)
			{
				if (mech.weight > template.weight)
				{
					break;
				}
				i ++;
			}
			templates.Insert(i, template);
		}

		/// <summary>
		/// Adds up pilot CRC, integer-truncated heat, AI.getCRC() and the truncated armour and
		/// structure of every location. Being a plain sum, location order doesn't matter: heat 12.7
		/// adds 12, and armour 9.9 adds 9. With Debug desync logging on, each running total is
		/// logged.
		/// </summary>
		public int getCRC()
		{
			int crc = 0;


			crc += pilot.getCRC();
			crc += (int)heat;

			if (Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("{0} id:{1} h:{2} crc{3}\n", template.name, ID, heat, crc);
			}

			crc += AI.getCRC();
			if (Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("{0} ai:{1} \n", template.name, crc);
			}

			foreach (Location loc in Locations)
			{
				crc += (int)loc.Armour;
				crc += (int)loc.Structure;
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("{0} a:{1} s{2} crc{3}\n", loc.Name, loc.Armour, loc.Structure, crc);
				}
			}

			return crc;
		}


		#region moves
		/// <summary>
		/// Clears every toggle and the AI jump, run and stand-up flags; walking has no AI flag, so
		/// the mech counts as walking whenever none of those is set.
		/// </summary>
		private void allMovesToFalse(bool active)
		{
			jumpCallback.active = false;
			runCallback.active = false;
			walkCallback.active = false;
			standupCallback.active = false;

			AI.JumpingThisPhase = false;
			AI.RunningThisPhase = false;
			AI.StandingUpThisPhase = false;
		}

		/// <summary>
		/// Copies the UI toggles into the AI flags used by isRunning and isJumping and by the heat
		/// and to-hit code.
		/// </summary>
		public void setMoveModeFromUI()
		{
			AI.JumpingThisPhase = jumpCallback.active;
			AI.RunningThisPhase = runCallback.active;
			AI.StandingUpThisPhase = standupCallback.active;
		}

		/// <summary>
		/// Jump, run and walk all turn their own mode on whatever the flag says; only doStandup
		/// honours it.
		/// </summary>
		public void doJump(bool active)
		{
			allMovesToFalse(active);
			jumpCallback.active = true;
							
			AI.JumpingThisPhase = true;
		}

		public void doRun(bool active)
		{
			allMovesToFalse(active);
			runCallback.active = true;
			AI.RunningThisPhase = true;
		}

		/// <summary>
		/// Leaves every AI flag false, so GetMovePoints falls through to WalkRate via
		/// walkCallback.active.
		/// </summary>
		public void doWalk(bool active)
		{
			allMovesToFalse(active);
			walkCallback.active = true;
		}

		/// <summary>
		/// With active false every mode ends up off, so GetMovePoints adds neither run nor walk
		/// rate and returns its minimum.
		/// </summary>
		public void doStandup(bool active)
		{
			allMovesToFalse(active);
			standupCallback.active = active;
			AI.StandingUpThisPhase = active;
		}
		#endregion

		
		/// <summary>
		/// Counts exact item matches in locations with Structure above 0, skipping names in
		/// ignoreLocations. With two JumpJet slots in LLeg and two in the torso, ignoring the legs
		/// gives 2.
		/// </summary>
		public int GetSlotsContaining(string reference, ArrayList ignoreLocations)
		{
			int num = 0;
			foreach (Location loc in locations)
			{
				if (loc.Structure > 0 && !ignoreLocations.Contains(loc.Name))
				{			
					foreach(string s in loc.Items)
					{
						if (s == reference)
						{
							num ++;
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Destroyed locations (Structure at or below 0) add nothing, so damage lowers counts such
		/// as Gyro, Hip and JumpJet.
		/// </summary>
		public int GetSlotsContaining(string reference)
		{
			int num = 0;
			foreach (Location loc in locations)
			{
				if (loc.Structure > 0)
				{			
					foreach(string s in loc.Items)
					{
						if (s == reference)
						{
							num ++;
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Returns the first location with that name, or null; GetNumberOfLegs, IsDead, ApplyDamage
		/// and getAttackerToHitModifier use the result without a null check.
		/// </summary>
		public Location GetLocation(string name)
		{
			foreach (Location loc in locations)
			{
				if (loc.Name == name)
				{
					return loc;
				}
			}
			return null;
		}
		/// <summary>
		/// The item has the form "Ammo:&lt;weapon reference&gt;"; bits[1] is matched against each
		/// weapon's Reference. Damage is ammo left × projectile damage × MaxShots, with shots taken
		/// as 1 for singleDamage weapons: 10 rounds, damage 2 and 5 shots give 100, or 20 if
		/// singleDamage. Returns 0 when no weapon matches.
		/// </summary>
		public float CalculateDamageFromAmmo(string item)
		{
			string[] bits = item.Split(':');
			foreach(Weapon w in weapons)
			{
				if (w.Reference == bits[1])
				{
					float bullets = w.MaxShots;
					if (w.Template.singleDamage)
					{
						bullets = 1;
					}
					return w.AmountAmmoLeft(this)*(Missile.Damage(w.Projectile)*bullets);					
				}
			}
			return 0;
		}

		public bool willAmmoExplode()
		{
			// When the heat target is 0 or less no dice are rolled, so the random sequence
			// advances only when a check is really made.
			int ammoExpolodeTarget = (int)Rules.instance.GetAmmoExplodeModifier(heat);
			if (ammoExpolodeTarget > 0)
			{
				int roll = Rand.Int2D6("willAmmoExplode");
				// Strictly below: with target 8, a roll of 7 explodes and 8 doesn't.
				if (roll < ammoExpolodeTarget)
				{
					return true;
				}
			}
			return false;
		}

		public bool willShutdown()
		{
			// Same pattern as willAmmoExplode: roll 2d6 only for a positive target, and shut down
			// on a roll below it.
			int shutdownTarget = (int)Rules.instance.GetShutdownModifier(heat);

			if (shutdownTarget > 0)
			{
				int roll = Rand.Int2D6("willShutdown");
				if (roll < shutdownTarget)
				{
					return true;
				}
			}
			return false;
		}

		public bool hasAnyValidWeapons()
		{
			// At least one Sensors slot in a surviving location is needed before any weapon
			// counts; then the first intact weapon with ammo is enough.
			if (GetSlotsContaining("Sensors") > 0)
			{
				foreach (Weapon weap in Weapons)
				{
					if (weap.Intact(this) && weap.HasAmmo(this))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Picks the location holding the ammo slot with the most potential damage. Ties keep the
		/// first one found, and if every slot scores 0 no explode state is pushed.
		/// </summary>
		public void DestroyHighestAmmo()
		{
			Location choice = null;
			float highest = 0;
			foreach (Location loc in locations)
			{
				foreach(string s in loc.Items)
				{				
					if (s.StartsWith("Ammo:"))
					{					
						float dam = CalculateDamageFromAmmo(s);
						if (dam > highest)
						{
							highest = dam;
							choice = loc;						
						}
					}
				}
			}
			if (choice != null)
			{
				AI.PushState(new State_AmmoExplode(choice.Name, highest));
			}
			// The explosion effect plays whenever the mech is alive, even when no ammo slot was
			// chosen.
			if (!Dead)
			{
				GlobalExplosion.instance.AmmoExplosion(position);
			}
		}

		public void explodeAmmo(bool fx, Vector3 pos)
		{
			// Every ammo explosion costs the pilot 2 damage; fx only controls whether the effect
			// is shown at pos.
			pilot.applyDamage(2);
			if (fx)
			{
				GlobalExplosion.instance.AmmoExplosion(pos);
			}
		}

		/// <summary>
		/// Unlike GetSlotsContaining, destroyed locations are searched too.
		/// </summary>
		public Location GetLocationContaining(string reference)
		{
			foreach (Location loc in locations)
			{
				foreach (string s in loc.Items)
				{
					if (s == reference)
					{					
						return loc;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A firing bone is tried first, put into world space through the linked model. If the bone
		/// is missing or the lookup returns Vector3.Empty, the linked model's bounds centre is
		/// used. Y below ground is lifted to 0.1, and a reference found in no location falls back
		/// to the target position.
		/// </summary>
		public Vector3 GetWeaponPosition(string reference)
		{
			Vector3 weaponPosition = Vector3.Empty;
			Location loc = GetLocationContaining(reference);
			if (loc != null)
			{
				bool foundBone = false;
				if (template.skeleton != "" && loc.FiringBone != "")
				{
					weaponPosition = Meshes.getBonePosition(template.skeleton, loc.FiringBone);
					// A bone lying exactly at the origin is indistinguishable from not found and
					// takes the bounds fallback.
					if (weaponPosition != Vector3.Empty)
					{
						foundBone = true;
						// This branch indexes ModelList with loc.LinkedTo without the >= 0 test
						// used below, so locations with a firing bone need a linked model.
						Model linkTo = (Model)ModelList[loc.LinkedTo];
						weaponPosition = Vector3.TransformCoordinate(weaponPosition, linkTo.World);
					}
				}
				if (!foundBone && loc.LinkedTo >= 0)
				{
					Model model = (Model)ModelList[loc.LinkedTo];
					Bounds bounds = Meshes.GetBounds(model.meshName);
					Vector3 centre = bounds.CentrePos();
					weaponPosition = Vector3.TransformCoordinate(centre, model.World);
				}
				if (weaponPosition.Y < 0)
				{
					weaponPosition.Y = 0.1f;
				}
				return weaponPosition;
			}

			return GetTargetPosition();
		}

		/// <summary>
		/// Returns current structure over the template's structure for that name, so 1 means
		/// undamaged. Returns 0 when the mech's template has no such location, which IsDead reads
		/// as destroyed.
		/// </summary>
		public float GetStructurePercentage(string name)
		{
			foreach (Location loc in template.locations)
			{
				if (loc.Name == name)
				{
					Location location = GetLocation(name);
					return location.Structure / loc.Structure;
				}
			}
			return 0;
		}

		/// <summary>
		/// Same as GetStructurePercentage but for armour; EndOfPhase compares the result with 0.25
		/// and 1.
		/// </summary>
		public float GetArmourPercentage(string name)
		{
			foreach (Location loc in template.locations)
			{
				if (loc.Name == name)
				{
					Location location = GetLocation(name);
					return location.Armour / loc.Armour;
				}
			}

			return 0;
		}

		public bool hasLocation(string name)
		{
			return template.hasLocation(name);
		}

		/// <summary>
		/// The heat ceiling is rolled from the current status, then Initialise adds the mech to the
		/// static lists and loads its sounds.
		/// </summary>
		public void initForGame()
		{
			calculateMaxPossibleHeat();
			Initialise();
		}

		/// <summary>
		/// If Rand.Float returns values in [0,1), healthy gives 5–9, unhealthy 8–14 and last legs
		/// 10–19. Each case has its own Rand label, and EndOfPhase re-rolls the ceiling every
		/// phase.
		/// </summary>
		private void calculateMaxPossibleHeat()
		{			
			switch (Status)
			{
				case EStatus.eHealthy:
					maxPossibleHeat = 5 + (int)(5 * Rand.Float("GetMaxPossibleHeat1"));
					break;
				case EStatus.eUnhealthy:
					maxPossibleHeat = 8 + (int)(7 * Rand.Float("GetMaxPossibleHeat2")); 
					break;
				default:
					maxPossibleHeat = 10 + (int)(10 * Rand.Float("GetMaxPossibleHeat3"));
					break;
			}
		}

		public float MaxPossibleHeat
		{
			get
			{
				return maxPossibleHeat;
			}
		}
		public ArrayList Locations
		{
			get
			{
				return locations;
			}
			set
			{
				locations = value;
			}
		}
		public bool TheTarget
		{
			get
			{
				return theTarget;
			}
			set
			{
				theTarget = value;
			}
		}

		public int DefaultHeatSinks
		{
			get
			{
				return defaultHeatSinks;
			}
			set
			{
				defaultHeatSinks = value;
			}
		}

		public float Heat
		{
			get
			{
				return heat;
			}
			set
			{
				heat = value;
			}
		}
		public float WeaponHeat
		{
			get
			{
				return weaponHeat;
			}
			set
			{
				weaponHeat = value;
			}
		}

		public float Weight
		{
			get
			{
				return template.weight;
			}
			set
			{
				// Writes into the shared template, changing the weight for every mech that uses
				// it.
				template.weight = value;
			}
		}

		public override float WalkRate
		{
			get
			{
				return template.walkRate;
			}
		}
		public override float RunRate
		{
			get
			{
				return template.runRate;
			}
		}
		public float JumpRate
		{
			get
			{
				return template.jumpRate;
			}
		}

		public int FallModifier
		{
			get
			{
				return fallModifier;
			}
			set
			{
				fallModifier = value;
			}
		}

		public Pilot Pilot
		{
			get
			{
				return pilot;
			}
		}

		#region path
		/// <summary>
		/// Always clears the list. A start-to-end line-of-sight cost of 1000 or more marks the
		/// route as a jump, and then every path point is added in hex coordinates; otherwise only
		/// start and end are. path.path must hold at least one point.
		/// </summary>
		public void fillOutFromPath(ref ArrayList list)
		{
			list.Clear();			
			if (path != null)
			{
				bool jumping = false;
				Vector3 start = Map.convertToHexagons((Vector3)path.path[0]);
				Vector3 end = Map.convertToHexagons((Vector3)path.path[path.path.Count-1]);
				if (Map.getLOSCost(start, end) >= 1000)
				{
					jumping = true;
				}

				if (jumping)
				{
					foreach (Vector3 pos in path.path) 
					{
						list.Add(Map.convertToHexagons(pos));                        
					}
				}
				else
				{
					list.Add(start);
					list.Add(end);
				}
			}
		}

		/// <summary>
		/// Counts steps rather than points: a path of 4 points gives 3.
		/// </summary>
		public int LastPathLength()
		{
			if (path != null)
			{
				return path.path.Count-1;
			}
			return 0;
		}
		#endregion

		public float PreviousHeat
		{
			get
			{
				return previousHeat;
			}
			set
			{
				previousHeat = value;
			}
		}

		public static MechTemplate GetTemplate(string name)
		{
			foreach(MechTemplate mech in templates)
			{
				if (mech.name == name)
				{
					return mech;
				}
			}
			return null;
		}

		#region private functions
		/// <summary>
		/// index ends as the position in templates, or templates.Count when the name is absent.
		/// </summary>
		private MechTemplate GetTemplate(string name, ref int index)
		{
			index = 0;
			foreach(MechTemplate mech in templates)
			{
				if (mech.name == name)
				{
					return mech;
				}
				index++;
			}
			return null;
		}

		/// <summary>
		/// Adds one Weapon per template weapon entry. A location of the same name that already
		/// exists has its Structure and Armour reset from this template; otherwise a new Location
		/// sharing the template's Location template is added. Items are always appended, so a
		/// location listed by both "Generic" and the named template holds both sets. The name must
		/// exist, or mTemplate is null.
		/// </summary>
		private void CopyLocationsFromTemplate(string name)
		{		
			int templateNum = -1;
			MechTemplate mTemplate = GetTemplate(name, ref templateNum);		
			foreach(MechTemplate.WeaponContainer weapInfo in mTemplate.weapons)
			{			
				Weapon weapon = Weapon.CreateWeapon(weapInfo.name);
				weapon.Reference = weapInfo.reference;
				Weapons.Add(weapon);
			}
		
			foreach(Location location in mTemplate.locations)
			{
				Location newLoc = this.GetLocation(location.Name);
				if (newLoc == null)
				{					
					newLoc = new Location();
					newLoc.template = location.template;
					locations.Add(newLoc);					
				}
				else
				{
					newLoc.Structure = location.Structure;
					newLoc.Armour = location.Armour;
				}
				foreach (string s in location.Items)
				{
					newLoc.Items.Add(s);
				}						
			}
		}
		#endregion

		public void CopyFromTemplate(string name)
		{
			// Initialise...
			int templateNum = -1;
			// The index from the lookup isn't used afterwards; the template is only looked up by
			// name here.
			MechTemplate mTemplate = GetTemplate(name, ref templateNum);		
			template = mTemplate;
			foreach(ModelContainer modelContainer in mTemplate.models)
			{				
				Model model = new Model(-1, modelContainer.name);
				model.offset = modelContainer.offset;
				// The offset flag is set only when the offset is non-zero; every model gets the
				// template's single texture.
				model.m_bOffset = (model.offset.LengthSq() > 0);
				model.scale = modelContainer.scale;
				model.linked = modelContainer.linked;
				model.texture = mTemplate.texture;
				models.Add(model);
			}			
			// "Generic" goes first so the named template's structure and armour override it for
			// shared locations.
			CopyLocationsFromTemplate("Generic");
			CopyLocationsFromTemplate(name);

			// Heat sinks are counted only after both location copies, so equipment from both is
			// included.
			DefaultHeatSinks = GetHeatSinks();

			CalculateRangeType();
		}

		public void createPilot()
		{
			pilot = new Pilot(this);

			// Skills are rolled when the scenario picks mechs at random, or when it uses selected
			// mechs with random pilots enabled; otherwise the Pilot keeps whatever skills its
			// constructor gives it.
			if (Scenario.instance.ChoiceType == Scenario.EChoiceType.eRandom || 
				(GameSetup.instance.HasRandomPilots && Scenario.instance.ChoiceType == Scenario.EChoiceType.eSelected))			
			{
				// A 1d6 roll is mapped through the rules' skill table, with separate Rand labels
				// for piloting and gunnery.
				pilot.PilotingSkill = Rules.instance.GetSkill(Rand.Int1D6("pilotSkill"), Rules.instance.RandomPilotingSkills);
				pilot.GunnerySkill = Rules.instance.GetSkill(Rand.Int1D6("gunSkill"), Rules.instance.RandomGunnerySkills);
			}
		}

		#region saving
		/// <summary>
		/// Locations and pilot are rebuilt as new objects, while template is shared by reference.
		/// path isn't copied, and base.CopyFrom runs last.
		/// </summary>
		public override void CopyFrom(Object other)
		{	
			Mech newMech = (Mech)other;	

			locations.Clear();
			foreach(Location loc in newMech.locations)
			{			
				Location write = new Location();
				write.CopyFrom(loc);
				locations.Add(write);					
			}

			template = newMech.template;

			previousHeat = newMech.previousHeat; 
			heat = newMech.Heat; 
			weaponHeat = newMech.weaponHeat;
			theTarget = newMech.TheTarget;
			status = newMech.status;

			jumpCallback.active		= newMech.jumpCallback.active;
			runCallback.active		= newMech.runCallback.active;
			walkCallback.active		= newMech.walkCallback.active;
			standupCallback.active	= newMech.standupCallback.active;
			
			defaultHeatSinks = newMech.defaultHeatSinks;
			fallModifier = newMech.fallModifier;
			maxPossibleHeat = newMech.maxPossibleHeat;
			pilot = new Pilot(newMech.pilot);

			base.CopyFrom(other);
		}
		#endregion

		public EStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}
		#region Engine
		
		/// <summary>
		/// Both "RLeg" and "LLeg" must exist; the result is 0, 1 or 2 depending on which still have
		/// structure.
		/// </summary>
		public int GetNumberOfLegs()
		{
			int numberOfLegs = 0;
			if (GetLocation("RLeg").Structure > 0)
			{
				numberOfLegs ++;
			}
			if (GetLocation("LLeg").Structure > 0)
			{
				numberOfLegs ++;
			}
			return numberOfLegs;
		}
		/// <summary>
		/// One move point per working JumpJet slot. In water the leg jets are ignored, so 4 jets
		/// with 2 in the legs give 2.
		/// </summary>
		public float GetJumpingMovePoints()
		{
			float jumpingMove = 0;
			if (standingInWater())
			{
				ArrayList ignoreLocations = new ArrayList(2);
				ignoreLocations.Add("LLeg");
				ignoreLocations.Add("RLeg");
				jumpingMove = GetSlotsContaining("JumpJet", ignoreLocations);
			}
			else
			{
				jumpingMove = GetSlotsContaining("JumpJet");
			}
			return jumpingMove;							
		}

		/// <summary>
		/// RunningThisPhase is forced on just for the GetMovePoints call and then restored, so the
		/// best walking figure is the run rate; the result is the larger of that and the jump
		/// points.
		/// </summary>
		public float getMaxMovePoints()
		{
			float jumpingMove = GetJumpingMovePoints();

			bool prevRun = AI.RunningThisPhase;
			AI.RunningThisPhase = true;
			float normalMove = GetMovePoints(false);
			AI.RunningThisPhase = prevRun;

			return System.Math.Max(jumpingMove, normalMove);
		}

		/// <summary>
		/// With ui true, toggles set in the GUI but not yet copied to the AI also count as jumping
		/// or running.
		/// </summary>
		public float GetMovePoints(bool ui)
		{
			float movePoints = 0;
			bool jumping = isJumping();
			if (ui)
			{
				if (jumping == false)
				{
					jumping = jumpCallback.active;
				}
			}
			float minimum = 1;
			// Fewer than 3 working Gyro slots stop all movement, and the floor drops to 0.
			if (GetSlotsContaining("Gyro") < 3)
			{
				minimum = 0;
				movePoints = 0;
			}
			else if (jumping)
			{
				movePoints += GetJumpingMovePoints();
			}
			else if (GetNumberOfLegs() < 2)
			{
				minimum = 1;
				movePoints = 1;    					
			}
			else
			{
				bool running = isRunning();
				if (ui)
				{
					if (running == false)
					{
						running = runCallback.active;
					}
				}
				// Engine.
				if (running)
				{
					// Run rate 6 with one missing actuator in one leg gives 5; a heat modifier of
					// 2 then leaves 3.
					movePoints += RunRate;   					
				}
				else if (walkCallback.active)
				{
					movePoints += WalkRate;    					
				}
				movePoints = getLegMoveDetractions(movePoints);				
			}
			movePoints -= Rules.instance.GetMovementModifier(heat);
			
			// Check if we have fallen.
			if (AI.Fallen)
			{
				minimum = 0;
				movePoints = 0;
			}

			return System.Math.Max(minimum, movePoints);
		}

		public bool calculatePath(int x, int z, ref Vector3 newPos, ref Vector3 desired)
		{
			// Builds the target as (x, 0, z) and passes it on unconverted, whereas the Vector3
			// overload converts its argument from hexagons first.
			return this.internalCalculatePath(new Vector3(x, 0, z), ref newPos, ref desired);
		}

		public bool calculatePath(Vector3 pos, ref Vector3 newPos, ref Vector3 desired)
		{
			pos = Map.convertFromHexagons(pos);
			return this.internalCalculatePath(pos, ref newPos, ref desired);
		}

		/// <summary>
		/// Stores a new FloodFillPath in path, which fillOutFromPath and LastPathLength read until
		/// EndOfPhase clears it. The 3D facing's X and Z become the 2D direction, and move points
		/// are truncated to int. newPos and desired are written whether or not a path was found.
		/// </summary>
		private bool internalCalculatePath(Vector3 pos, ref Vector3 newPos, ref Vector3 desired)
		{
			path = new FloodFillPath();
			Vector3 direction = GetFacing(NumberFacings.eForward);				
			FloodFillPath.Info pathInfo = new FloodFillPath.Info();
			pathInfo.obj = this;
			pathInfo.start = Map.convertFromHexagons(this.position);
			pathInfo.end = pos;
			pathInfo.width = Map.Width;
			pathInfo.depth = Map.Length;
			pathInfo.maxMove = (int)GetMovePoints(false);					
			pathInfo.direction.X = direction.X;
			pathInfo.direction.Y = direction.Z;
			pathInfo.jumping = isJumping();
			bool found = path.getPath(pathInfo);
			newPos = path.getDestination();
			desired = path.desiredLocation;
			return found;
		}

		#endregion

		public int GetHeatSinks()
		{
			int numberOfHeatSinks = 0;

			// Find slots - count unique items and if they are equipment then they count.
			foreach(Location loc in Locations)
			{			
				// Each location reports its own count; destroyed locations are included in the
				// loop.
				numberOfHeatSinks += loc.HeatSinks();
			}

			return numberOfHeatSinks;
		}

		/// <summary>
		/// In water the leg heat sinks are counted again, capped at 6: legs with 4 sinks each give
		/// 6. EstimateHeat subtracts this on top of GetHeatSinks.
		/// </summary>
		public int getHeatSinksUnderwater()
		{
			int underwaterHeatsinks = 0;
			if (standingInWater())
			{
				Location leftLeg = GetLocation("LLeg");
				if (leftLeg != null)
				{
					underwaterHeatsinks += leftLeg.HeatSinks();
				}
				Location rightLeg = GetLocation("RLeg");
				if (rightLeg != null)
				{
					underwaterHeatsinks += rightLeg.HeatSinks();
				}
				underwaterHeatsinks = System.Math.Min(6, underwaterHeatsinks);
			}
			return underwaterHeatsinks;
		}

		#region move label
		public bool isRunning()
		{
			return AI.RunningThisPhase;
		}

		public bool isJumping()
		{
			return AI.JumpingThisPhase;
		}
		#endregion

		/// <summary>
		/// Needs jump jets, an upright mech, an enemy target that isn't already a DFA victim this
		/// phase, and horizontal distance within jump points (jump 4, distance 3.5 passes). With
		/// first initiative the target must not have moved yet; otherwise it must be shut down or
		/// fallen.
		/// </summary>
		public bool canDoDeathFromAbove(Object target)
		{
			float jumpPoints = GetJumpingMovePoints();
			if (jumpPoints > 0)
			{
				if (AI.Fallen || AI.FallenThisPhase)
				{
					return false;
				}
				if (target.Clan == Clan)
				{
					return false;
				}
				if (target.AI.DFAVictimThisPhase)
				{
					return false;
				}
				Vector3 pos = target.Position;
				pos -= Position;
				pos.Y = 0;
				
				float dist = pos.Length();
				if (dist > jumpPoints)
				{
					return false;
				}					
				Player player = Player.getPlayer(Clan);
				// Move mode...
				if (player.Initiative == Player.EInitiative.eFirst)
				{
					// We can't kick this guy, because he has already moved.
					if (target.AI.MovedThisPhase == 0)
					{
						return true;
					}
				}
				else
				{
					if (target.AI.Shutdown)
					{
						return true;
					}
					if (target.AI.Fallen)
					{
						return true;
					}					
				}
			}
			return false;
		}

		/// <summary>
		/// Counts Engine items in "Torso", or 0 when that location is missing.
		/// </summary>
		private int engineSlots()
		{
			int ret = 0;
			Location torso = GetLocation("Torso");
			if (torso != null)
			{
				ret = torso.NumberOfItems("Engine");
			}
			return ret;
		}

		/// <summary>
		/// Debug.instance.Check is set only around this EstimateHeat call, so the step-by-step
		/// desync logs appear for real heat updates and not for UI previews. The result is clamped
		/// to 0..30.
		/// </summary>
		public void CalculateHeat()
		{		
			if (Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("CalculateHeat: {0}\n", ID);
			}
			previousHeat = heat;
			Debug.instance.Check = true;
			heat += EstimateHeat(false);
			Debug.instance.Check = false;
			heat = System.Math.Max(0, heat);
			heat = System.Math.Min(30, heat);
		}

		/// <summary>
		/// Movement heat applies only if the mech moved; weapon heat comes from fired weapons, or
		/// for a preview from selected intact weapons with ammo. Engine damage adds heat, then all
		/// heat sinks and the extra underwater leg sinks are subtracted. Jumping 5 hexes, firing
		/// two weapons of heat 3 with a full engine and 10 sinks gives 5 + 6 − 10 = 1. The result
		/// can be negative.
		/// </summary>
		public float EstimateHeat(bool useSelectedWeapons)
		{
			float heat = 0;

			if (AI.MovedThisPhase > 0)
			{
				if (isJumping())
				{
					// Jumping costs at least 3 heat, or the moved distance rounded: moving 5 costs
					// 5, moving 2 costs 3.
					heat += (float)System.Math.Round(System.Math.Max(3, AI.MovedThisPhase));
					if (Debug.instance.Check && Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("heat: 1 {0} ai:{1} hr:{2}\n", heat, AI.JumpingThisPhase, jumpCallback.active);
					}
				}
				else if (isRunning())
				{                                   
					heat += 2;
					if (Debug.instance.Check && Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("heat: 2 {0}\n", heat);
					}
				}
				else
				{
					heat += 1;
					if (Debug.instance.Check && Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("heat: 3 {0}\n", heat);
					}
				}
			}
			if (AI.StandingUpThisPhase)
			{
				heat += 1;
				if (Debug.instance.Check && Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("heat: 4 {0}\n", heat);
				}
			}
			// When the mech has fired, only the active weapons count and the selection is ignored.
			if (AI.FiredThisPhase)
			{
				foreach (Weapon weapon in ActiveWeapons)
				{
					heat += weapon.Heat;
					if (Debug.instance.Check && Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("heat: 5 {0} {1}\n", heat, weapon.Name);
					}
				}
			}
			else if (useSelectedWeapons)
			{
				foreach (Weapon weapon in Weapons)
				{
					if (weapon.Selected)
					{
						if (weapon.Intact(this) && weapon.HasAmmo(this))
						{
							heat += weapon.Heat;
							if (Debug.instance.Check && Debug.instance.Desync)
							{
								Debug.instance.AddDesyncLog("heat: 6 {0} {1}\n", heat, weapon.Name);
							}
						}
					}
				}
			}
						
			int engine = engineSlots();
			// 5 engine slots add 5 and 4 add 10; fewer than 4 add nothing here, since IsDead
			// already treats 3 or fewer as dead.
			if (engine < 6)
			{
				if (engine == 5)
				{
					heat += 5;
					if (Debug.instance.Check && Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("heat: 7 {0}\n", heat);
					}
				}
				else if (engine == 4)
				{
					heat += 10;
					if (Debug.instance.Check && Debug.instance.Desync)
					{
						Debug.instance.AddDesyncLog("heat: 8 {0}\n", heat);
					}
				}
			}

			heat -= GetHeatSinks();	// Each heat sink subtracts 1 heat.
			if (Debug.instance.Check && Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("heat: 9 {0}\n", heat);
			}

			int underwaterHeatsinks = getHeatSinksUnderwater();
			heat -= underwaterHeatsinks;
			if (Debug.instance.Check && Debug.instance.Desync)
			{
				Debug.instance.AddDesyncLog("heat: 10 {0}\n", heat);
			}

			return heat;
		}


		#region Destruction
		/// <summary>
		/// Checks run in a fixed order and the first match names the cause in AI.DeadString.
		/// "Torso" and "Head" must exist, because engine and cockpit counts are read from them
		/// directly.
		/// </summary>
		public bool IsDead()
		{
			bool isDead = false;
			Location body = GetLocation("Torso");
			Location head = GetLocation("Head");

			string reason = pilot.Name + "'s " + template.name + " killed: ";

			if (GetStructurePercentage("Head") <= 0)
			{						
				reason += "head destroyed";
				isDead = true;					
			}
			else if (GetStructurePercentage("Torso") <= 0)
			{
				reason += "torso destroyed";
				isDead = true;					
			}
			else if (GetStructurePercentage("LLeg") <= 0 && GetStructurePercentage("RLeg") <= 0)
			{
				reason += "both legs destroyed";
				isDead = true;				
			}
			else if (body.NumberOfItems("Engine") <= 3)
			{
				// (In battletech the mech actually ejects - so it may not count as a proper kill)
				reason += "engine destroyed";
				isDead = true;				
			}
			else if (head.NumberOfItems("Cockpit") < 1)
			{
				reason += "cockpit destroyed";
				isDead = true;				
			}
			else if (pilot.Health <= 0)
			{
				reason += "pilot dead";
				isDead = true;	
			}

			if (isDead)
			{	
				AI.DeadString = reason;
			}
			return isDead;
		}

		public override void Initialise()
		{
			// Adds to both static lists with no duplicate check, so calling it twice registers the
			// mech twice.
			Mechs.Add(this);
            AllMechs.Add(this);
			explosions = new Sound[3];
			explosions[0] = new Sound("Data/Audio/hit1.wav");
			explosions[1] = new Sound("Data/Audio/hit2.wav");
			explosions[2] = new Sound("Data/Audio/finalex1.wav");
		}

		public override void DeInitialise()
		{
			// Undoes Initialise's list entries and clears the mech's reserved map cell before the
			// base cleanup.
			Map.RemoveFromMap(this, Map.Element.EContained.eResevedMech);
			Mechs.Remove(this);
            AllMechs.Remove(this);
			base.DeInitialise();
		}

		/// <summary>
		/// Finds the model through loc.Mesh and throws debris from its world-space bounds centre in
		/// three bursts, with size floored at 0.2. It then records a blown-off stat and hides the
		/// model rather than removing it.
		/// </summary>
		public void LoseChunk(Location loc)
		{
			Model model = (Model)ModelList[loc.Mesh];			
			Bounds bounds = Meshes.GetBounds(model.meshName);
			Vector3 centre = bounds.CentrePos();
			centre = Vector3.TransformCoordinate(centre, model.World);
			float size = bounds.Size();
			// Minimum size...
			size = System.Math.Max(0.2f, size);
			Bits.BitExplosion(centre, 3, 0.2f*size, 1, model.material);
			Bits.BitExplosion(centre, 10, 0.1f*size, 1, model.material);
			Bits.BitExplosion(centre, 5, 0.1f*size, 2, model.material);
			GlobalExplosion.instance.LoseChunk(centre);
			ReplayStatsGui.instance.AddStat(ID, ReplayStatsGui.EType.eBlownOff, loc.DisplayName);
			model.m_bHidden = true;
		}

		/// <summary>
		/// Effects centre on the torso model. A fallen mech throws debris with multiplier 2 instead
		/// of 1.5, and the clan is charged deathCost. Dead is set after map removal, and a
		/// MechPlaceholder is queued; the mech stays in the Mechs lists.
		/// </summary>
		public void Die()
		{
			Model body = (Model)ModelList[(int)EModelIndex.eTorso];
			Bounds bounds = Meshes.GetBounds(body.meshName);
			Vector3 centre = bounds.CentrePos();
			centre = Vector3.TransformCoordinate(centre, body.World);
			float size = bounds.Size();
			// Minimum size...
			size = System.Math.Max(0.2f, size);			
			float multiplier = 1.5f;
			if (AI.Fallen)
			{
				multiplier = 2;
			}
			GlobalExplosion.instance.MechExplosion(centre);
			Bits.BitExplosion(centre, 8, 0.2f*size, multiplier, body.material);
			Bits.BitExplosion(centre, 8, 0.1f*size, multiplier, body.material);
			Bits.BitExplosion(centre, 12, 0.05f*size, 2, body.material);

			// Penalize this.
			Clan.DamageThisPhase += GlobalAI.instance.deathCost;
			Map.RemoveFromMap(this);
			Dead = true;
			MechPlaceholder placeholder = new MechPlaceholder(this);
			Objects.instance.ObjectNewList.Add(placeholder);
		}

		// Usually call from getMovePoints functions.
		#region legs
		private float getLegMoveDetractions(Location loc, float original)
		{
			// Check to see if the leg is destroyed..
			if (loc != null)
			{
				#region Legs...
				// With exactly one hip, each leg actuator missing out of 3 costs a point (6 with 2
				// actuators gives 5). Any other hip count halves the points, and a null leg leaves
				// them unchanged.
				int numHips = loc.NumberOfItems("Hip");
				if (numHips == 1)
				{
					// Each missing actuator costs one movement point
					int numActuators = loc.NumberOfLegActuators();
					return original - (3 - numActuators);
				}
				else
				{
					// Hip damaged incurs another half (rounded down) penalty..
					return original / 2;
				}
				#endregion
			}
			return original;
		}

		private float getLegMoveDetractions(float original)
		{
			// If no working location has a hip, movement is 0. Otherwise the left leg and then the
			// right leg are applied in turn: 6 minus one point for the left gives 5, and a lost
			// right hip halves that to 2.5 with no rounding.
			int numHips = GetSlotsContaining("Hip");
			if (numHips <= 0)
			{
				// No legs, no movement!
				return 0;
			}

			original = getLegMoveDetractions(GetLocation("LLeg"), original);
			original = getLegMoveDetractions(GetLocation("RLeg"), original);
			return original;
		}

		private int getNumberOfLegActuators()
		{
			// Counts the three leg actuator kinds across all working locations, 6 for two intact
			// legs.
			int ret = GetSlotsContaining("UpperLegActuator");					
			ret += GetSlotsContaining("LowerLegActuator");	
			ret += GetSlotsContaining("FootActuator");
										
			return ret;
		}

		/// <summary>
		/// Recomputed from scratch in EndOfPhase. With both legs, each missing actuator adds 1 and
		/// each missing hip 2; with fewer legs a flat 5 is added. Two or fewer gyros add 12 and
		/// three add 3. Both legs, 5 actuators, 2 hips and 4 gyros give 1.
		/// </summary>
		private void calculateFallModifier()
		{
			fallModifier = 0;

			int numLegs = 0;
			// Check the legs..
			foreach (Location loc in locations)
			{
				if (loc.Structure > 0)
				{
					if (loc.Name == "LLeg" || loc.Name == "RLeg")
					{
						numLegs ++;
					}
				}
			}
				
			if (numLegs == 2)
			{
				#region Legs...
				int numActuators = getNumberOfLegActuators();
				fallModifier += 6 - numActuators;

				int numHips = GetSlotsContaining("Hip");		
				fallModifier += 2 * (2 - numHips);
				#endregion
			}
			else
			{
				fallModifier += 5;				
			}
				
			int numGyros = GetSlotsContaining("Gyro");
			
			if (numGyros <= 2)
			{
				// Can't stand up if you've damaged your gyros.
				fallModifier += 12;
			}				
			else if (numGyros == 3)
			{
				fallModifier += 3;				
			}
		}

		public bool pilotingSkillFails(int fallModifierThisPhase)
		{
			// The dice are rolled before the shutdown check so the random sequence is the same
			// either way.
			int dice = Rand.Int2D6("doesFall");
			if (AI.Shutdown)		// Auto fail...
			{
				return true;
			}
			int skill = pilot.PilotingSkill;
			skill += fallModifierThisPhase;
			skill += fallModifier;
			// Fails when 2d6 is below skill plus both modifiers: skill 5 with modifiers 1 and 1
			// makes 7, so a 6 fails.
			if (dice < skill)
			{
				return true;
			}
			return false;
		}
		private bool falls(Location locationHit)
		{
			// A leg whose structure is exactly 0 falls at once, without a roll and before the
			// phase modifier is read and reset.
			if (locationHit.Structure == 0)
			{
				// Falls on a failed roll if a leg destroyed..
				if (locationHit.Name == "LLeg" || locationHit.Name == "RLeg")
				{
					return true;
				}
			}
			
			int fallModifierThisPhase = AI.FallModifierThisPhase;
			// The phase modifier is consumed here, so a later hit in the same phase rolls without
			// it unless it is raised again.
			AI.FallModifierThisPhase = 0;			
			// Falls on a failed roll if more than 20 damage was taken this phase..
			if (AI.DamageThisPhase > 20)
			{
				// The over-20-damage roll happens once per phase; after it, only a positive phase
				// modifier can cause another roll.
				if (AI.SavedAgainstDamageThisPhase == false)
				{
					AI.SavedAgainstDamageThisPhase = true;
					if (pilotingSkillFails(fallModifierThisPhase))
					{
						return true;
					}
				}
			}
			
			// Can't fall if we haven't taken damage (otherwise you'd fall at the start of the round..)
			if (fallModifierThisPhase > 0)
			{
				if (pilotingSkillFails(fallModifierThisPhase))
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		public override bool standingInWater()
		{
			// Only the map element at the mech's position is checked; no element means not in
			// water.
			Map.Element el = Map.GetAt(Position);
			if (el != null)
			{
				if (el.HasType(Map.Element.EType.eWater))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The water prefix replaces any table override. facingDot is the absolute dot product of
		/// the facing and the hit direction, not an angle. Below 0.5 it picks left or right from
		/// the sign of the cross product, and anything else is front.
		/// </summary>
		public string getSide(float facingDot, Vector3 facing, Vector3 direction, string tableOverride)
		{
			// With facing (0,0,1), Cross with up gives (-1,0,0), so a direction of (1,0,0) dots to
			// -1 and yields "left"; in water with facingDot 0.8 the result is "punchfront".
			string side = "";			
			if (standingInWater())
			{
				side = "punch";
			}
			else if (tableOverride != "")
			{
				side = tableOverride;
			}
			
			if (facingDot < 0.5f)
			{
				Vector3 perp = Vector3.Cross(facing, new Vector3(0, 1, 0));
				float value = Vector3.Dot(direction, perp);
				if (value < 0)
				{
					side += "left";
				}
				else
				{
					side += "right";
				}
			}
			else
			{
				side += "front";
			}
			return side;
		}

		public void doDeadCheckAfterDamage()
		{
			if (IsDead())
			{
				// Die runs once per call when IsDead is true; the caller decides when to check.
				Die();
			}
			else
			{
				// Check for active weapons that have been destroyed...
				for (int i = 0; i < ActiveWeapons.Count; i++)
				{
					Weapon weapon = (Weapon)ActiveWeapons[i];					
					if (weapon.Intact(this) == false)
					{
						ActiveWeapons.RemoveAt(i);						
						// Stepping back after RemoveAt keeps the next weapon from being skipped
						// when the list shifts down.
						i--;
					}
				}
			}
		}

		private void damageApplied(float amount)
		{
			// Give the player a damage bonus..
			Clan.DamageThisPhase += amount * GlobalAI.instance.damageMultiplierCost;

			doDeadCheckAfterDamage();
			
		}

		public void ApplyFallDamage(string locationName, float amount, bool critical)
		{
			// The location must exist. Only the clan score is touched, not AI.DamageThisPhase, so
			// fall damage never triggers further fall checks.
			Location loc = GetLocation(locationName);
			loc.ApplyDamage(amount, this, critical);			

			GlobalExplosion.instance.MechHitGround(getTorsoPosition(), 1);

			dodamageSound(amount, position);
			damageApplied(amount);
		}

		private bool canFall()
		{
			if (AI.Fallen)
			{
				return false;
			}
			if (AI.FallenThisPhase)
			{
				return false;
			}
			return true;
		}

		public override void ApplyDamage(float amount, Vector3 position, Object.DamageInfo damageInfo)
		{			
			// Zero actual damage skips everything, including the hit location rolls, so the random
			// sequence advances only for real hits.
			if (damageInfo.actualDamage > 0)
			{
				HitLocations.Info info = new HitLocations.Info();
				info.name = damageInfo.side;
				// Both rolls are always drawn; the hit table picks the location from the side and
				// decides whether a critical applies.
				info.roll1d = Rand.Int1D6("mech ApplyDamage1");
				info.roll2d = Rand.Int2D6("mech ApplyDamage2");				
				string locationName = HitLocations.instance.GetLocation(ref info);
				Location loc = GetLocation(locationName);
				
				loc.ApplyDamage(amount, this, info.critical);

				damageApplied(amount);

				// The check runs before this hit is added, so it flags only the first damage taken
				// while standing up.
				if (AI.DamageThisPhase == 0 && AI.StandingUpThisPhase)
				{
					AI.HitWhenStanding = true;
				}
				
				AI.DamageThisPhase += amount;				
				if (canFall())
				{				
					if (falls(loc))
					{
						forceFall();						
						// The fall direction is perpendicular to the hit direction in the ground
						// plane.
						AI.TheFaller.Angle = Vector3.Cross(new Vector3(0, 1, 0), damageInfo.direction);
					}
				}

				// Add sound.				
				base.ApplyDamage(amount, position, damageInfo);
			}
		}

		public void forceRandomFall()
		{
			// The two direction rolls happen only when the mech can fall.
			if (canFall())
			{
				// Some random direction..
				Vector3 dir = new Vector3(Rand.Float("ShutdownFall1"), 0, Rand.Float("ShutdownFall12"));
				dir.Normalize();
				AI.TheFaller.Angle = dir;
				forceFall();
			}
		}

		// Used for the fall animation...
		public void forceFall()
		{
			// Only the UI toggles are cleared here; the AI move flags keep their values for the
			// rest of the phase.
			if (canFall())
			{
				AI.FallenThisPhase = true;
				AI.Wobbler = new Wobbler();
				AI.Wobbler.addWobble();
				AI.PushState(new State_Fall(this));
				walkCallback.active = false;
				runCallback.active = false;
				standupCallback.active = false;
				jumpCallback.active = false;			
			}
		}
		public Vector3 getTorsoPosition()
		{
			// The target point in model space is carried into world space through the torso model.
			Vector3 pos = GetUnTransformedTargetPosition();
			Model model = (Model)ModelList[(int)Mech.EModelIndex.eTorso];
			return Vector3.TransformCoordinate(pos, model.World);
		}

		/// <summary>
		/// Re-registers the mech in its current map cell, runs the AI phase end, and flags melee
		/// when any enemy mech is within 1.5 horizontally. It then recomputes fall modifier, jump
		/// ability, status, range type and heat ceiling, and clears active weapons, weapon heat and
		/// the planned path. The ceiling is rolled after status so it uses the new status.
		/// </summary>
		public void EndOfPhase()
		{
			Map.RemoveFromMap(this);
			Map.SetContained(Position, Map.Element.EContained.eMech, this, true);
			AI.EndOfPhase();	

						
			// Check to kick.
			foreach(Mech mech in Mech.Mechs)
			{
				if (mech.Clan == Clan)
				{
					continue;
				}
				Vector3 dir = mech.Position;
				dir -= Position;
				dir.Y = 0;
				float dist = dir.Length();
				if (dist <= 1.5f)
				{
					AI.ActivateMelee = true;
					break;
				}
			}


			calculateFallModifier();

			// No jump jets left, no jumping.
			if (GetSlotsContaining("JumpJet") == 0)
			{
				if (Debug.instance.Desync)
				{
					Debug.instance.AddDesyncLog("JumpingThisPhase 2 false\n");
				}
				AI.JumpingThisPhase = false;
				jumpCallback.active = false;
			}

			// Check the engine and set the status of the mech.
			int engine = engineSlots();

			// Check the status of the mech based on armour and structure
			int numLocationsStructure0To25 = 0;
			int numLocationsArmour0To25 = 0;

			// A location under a quarter structure isn't also counted for armour, so each location
			// adds to at most one tally.
			foreach (Location loc in locations)
			{
				if (GetStructurePercentage(loc.Name) < 0.25f)
				{
					numLocationsStructure0To25 ++;
				}
				else
				if (GetArmourPercentage(loc.Name) < 0.25f)
				{
					numLocationsArmour0To25 ++;
				}
			}

			// Head armour and structure.
			bool headDamaged = GetStructurePercentage("Head") < 1 || GetArmourPercentage("Head") < 1;
			// Four or fewer engine slots, two badly damaged locations or pilot health of 1 or less
			// mean last legs; any head damage alone only makes the mech unhealthy.
			if (engine <= 4 || numLocationsStructure0To25 >= 2 || pilot.Health <= 1)
			{		
				status = EStatus.eLastLegs;
			}
			else if (engine < 6 || headDamaged || numLocationsArmour0To25 >= 2 || pilot.Health <= 3)
			{
				status = EStatus.eUnhealthy;
			}
			else
			{
				status = EStatus.eHealthy;
			}
			
			CalculateRangeType();
			calculateMaxPossibleHeat();
			
			ActiveWeapons.Clear();
			weaponHeat = 0;
			path = null;
		}

		// Mech-mech 2d6 roll modifiers, returns amount to add to enemy 2d6 roll to hit.
		public float getAttackerToHitModifier(string weaponReference)
		{	
			// Starts from gunnery and adds movement (+3 jump, +2 run, +1 walk), sensor damage (+2
			// for one left, +12 for none), heat, +1 in water and +2 when fallen. Arm weapons add 4
			// without a shoulder, otherwise 3 minus working arm actuators. Gunnery 4 after
			// walking, with intact sensors, no heat penalty and one arm actuator lost, gives 6.
			// "Head" must exist.
			float modifier = pilot.GunnerySkill;

			if (AI.MovedThisPhase > 0)
			{
				if (isJumping())
				{
					modifier += 3;
				}
				else if (isRunning())
				{
					modifier += 2;
				}
				else
				{
					modifier += 1;
				}
			}
				
			Location head = GetLocation("Head");
			int numSensors = head.NumberOfItems("Sensors");
			if (numSensors == 1)
			{
				modifier += 2;
			}
			else if (numSensors == 0)
			{						
				modifier += 12;
			}

			modifier += Rules.instance.GetHeatToHitModifier(Heat);

			if (standingInWater())
			{
				modifier ++;
			}
			if (AI.Fallen)
			{
				modifier += 2;
			}

			Location loc = GetLocationContaining(weaponReference);
			if (loc != null)
			{
				if (loc.Name == "RArm" || loc.Name == "LArm")
				{
					if (loc.NumberOfItems("Shoulder") == 0)
					{
						modifier += 4;
					}
					else
					{
						float numActuators = loc.NumberOfArmActuators();
						modifier += 3-numActuators;
					}
				}
			}
			return modifier;
		}

		public float getTargetToHitModifier(float range)
		{
			float modifier = 0;

			// Distance moved gives 3–4 +1, 5–6 +2, 7–9 +3 and 10+ +4, and jumping adds 1 more, so
			// a 6-hex jump gives 3.
			if (AI.MovedThisPhase > 0)
			{
				if (AI.MovedThisPhase >= 10)
				{
					modifier += 4;
				}
				else if (AI.MovedThisPhase >= 7)
				{
					modifier += 3;
				}
				else if (AI.MovedThisPhase >= 5)
				{
					modifier += 2;
				}
				else if (AI.MovedThisPhase >= 3)
				{
					modifier += 1;
				}

				if (isJumping())
				{
					modifier += 1;
				}
			}
			if (AI.Shutdown)
			{
				modifier -= 4;
			}
			if (standingInWater())
			{
				modifier -= 1;
			}
			// A mech that fell in an earlier phase is easier to hit at range below 2 (−2) and
			// harder further out (+1); falling this phase changes nothing.
			if (AI.Fallen)
			{
				if (!AI.FallenThisPhase)
				{
					if (range < 2)
					{
						modifier -= 2;
					}
					else
					{					
						modifier += 1;
					}
			}
			}
			return modifier;
		}

		public void renderShadow(ModelProcess process)
		{			
			// Each model is drawn flattened in the shadow material at ground height, or at the
			// higher of ground and mech height when not jumping. Its render state is then put
			// back, with postScale.Y reset to 1.
			Map.Element el = Map.GetAt(position);
			Microsoft.DirectX.Vector3 bias = new Microsoft.DirectX.Vector3(-0.1f, 0.0f, 0.3f);
			float height = Map.getHeightAt(Position);
			int index = 0;
			foreach (Model model in models)
			{
				if (el != null)
				{
					if (el.HasType(Map.Element.EType.eWater))
					{
						// In water the first two models, the legs by EModelIndex, are skipped;
						// index only advances on this water path.
						if (index++ <= 1)
						{
							continue;
						}
					}
				}

				Microsoft.DirectX.Direct3D.Material material = model.material;
				string tex = model.texture;
				Vector3 oldPos = model.position;
				Vector3 oldPostRot = model.m_PostRotation;
				int oldIndex = model.highlightIndex;
				bool oldPostRotate = model.m_bPostRotate;
				bool oldHighlight = model.m_bHighlighted;
				model.highlightIndex = 0;
				model.m_bHighlighted = false;
				model.m_bPostRotate = true;				
				model.m_PostRotation = bias;
				model.postScale.Y = 0.001f;
				model.material = RenderUtils.instance.ShadowMaterial;
				model.texture = "";			
				if (isJumping())
				{
					model.position.Y = height;
				}
				else
				{
					model.position.Y = System.Math.Max(height, Position.Y);
				}
				model.position.Y += (float)RenderUtils.instance.BiasOffsets[(int)RenderUtils.ERenderBias.eMechShadow];
				
				model.Render(process);

				model.highlightIndex = oldIndex;
				model.m_bHighlighted = oldHighlight;
				model.m_bPostRotate = oldPostRotate;
				model.m_PostRotation = oldPostRot;
				model.postScale.Y = 1;
				model.material = material;
				model.texture = tex;
				model.position = oldPos;		
			}
		}
		#endregion

		#endregion

		#region protected
		#endregion

		#region private
		/// <summary>
		/// Both lists are filled in Initialise and emptied in DeInitialise; EndOfPhase scans Mechs
		/// for nearby enemies.
		/// </summary>
		public static ArrayList Mechs = new ArrayList(12);
        public static ArrayList AllMechs = new ArrayList(12);

		/// <summary>
		/// Shared with every mech built from the same template and with copies made by CopyFrom.
		/// </summary>
		private MechTemplate template = null;
        private ArrayList	locations = new ArrayList(8);	// Locations...
		private Pilot pilot = null;
		/// <summary>
		/// Set by internalCalculatePath and cleared in EndOfPhase.
		/// </summary>
		private FloodFillPath path = null;					// We don't save because it is derived from the movement.

		private EStatus	status = EStatus.eHealthy;

		private int defaultHeatSinks = 0;
		/// <summary>
		/// Added to piloting skill in pilotingSkillFails; rebuilt each EndOfPhase by
		/// calculateFallModifier.
		/// </summary>
		private int fallModifier = 0;

		// Heat.		
		private float previousHeat = 0;		
		/// <summary>
		/// Kept within 0..30 by CalculateHeat; the Heat setter itself doesn't clamp.
		/// </summary>
		private float heat = 0;        
		private float weaponHeat = 0;
		/// <summary>
		/// Rolled by calculateMaxPossibleHeat at game start and again each phase.
		/// </summary>
		private float maxPossibleHeat = 0;
		
		private bool theTarget = false;

		#endregion
	}
}
