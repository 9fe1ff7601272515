/*
 * Builds the heads-up display for the targeted mech from scratch each frame. Process advances the
 * timers: the on/off pulse, the fading of recent location hits and the one-second heat smoothing
 * window. Render then clears every pane but the first two and rebuilds the rest from the mech's
 * current state. It adds weapon or movement controls for friendly mechs, the damage readout, hit
 * flashes, armour, structure and actuator overlays, and the heat bar with efficiency figures.
 * AddLocationHit feeds hits into a list that ProcessLocationHits decays and RenderLocationHits
 * draws. MechPlaceholder keeps a mech's position and ID in Mech.AllMechs until it is
 * deinitialised.
 */
using System;
using System.Drawing;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;
using Device = Microsoft.DirectX.Direct3D.Device;

namespace EvreRa
{
	/// <summary>
	/// Displays the selected mech's status, weapons and movement controls.
	/// </summary>
	public partial class MechGui : Gui
	{
		// variables to display Mech details
		// mech can be damaged
		private float pulseTime;
		/// <summary>
		/// One slot per Panes value; eMax sizes the array at two.
		/// </summary>
		private Gui.Pane[] mainPanes = new Gui.Pane[(int)Panes.eMax];
		/// <summary>
		/// Holds at most one LocationHit per location name, since AddLocationHit refreshes an
		/// existing entry instead of adding another.
		/// </summary>
		private ArrayList locationHits = new ArrayList(8);

		/// <summary>
		/// Shared instance, built when the type is first initialised, so the constructor's two
		/// panes exist before any Render.
		/// </summary>
		public static MechGui instance = new MechGui();

		// classes
		private class LocationHit
		{
			/// <summary>
			/// Location name; RenderLocationHits passes it as the texture of the hit pane.
			/// </summary>
			public string name;
			/// <summary>
			/// Seconds left to show the hit; ProcessLocationHits counts it down and removes the
			/// entry at zero or below.
			/// </summary>
			public float time;
			/// <summary>
			/// True draws the hit on the armour layer, false on the structure layer.
			/// </summary>
			public bool armor;
		}

		// types
		public enum EHeatDisplayType
		{
			/// <summary>
			/// Heat bar and efficiency panel are not drawn.
			/// </summary>
			eNone,
			/// <summary>
			/// Shows heat moving from PreviousHeat toward Heat by the fraction in heatTime.
			/// </summary>
			eCalculate,
			/// <summary>
			/// Shows current heat plus a smoothed strip at the estimated end-of-turn heat.
			/// </summary>
			eDisplay
		}

		// variables
		private EHeatDisplayType heatDisplayType = EHeatDisplayType.eNone;
		/// <summary>
		/// Half-period of the pulse: pulse flips every 0.25 s, so one full on/off cycle takes 0.5
		/// s.
		/// </summary>
		private float pulseTimeout = 0.25f;

		//right panel
		private float gdotx = 0.0975f;
		/// <summary>
		/// Vertical base for the damage block; RenderDamage starts damagey just below it.
		/// </summary>
		private float gdoty = 0.635f;
		/// <summary>
		/// Row height added to damagey for each row of the damage block.
		/// </summary>
		private float gdoth = 0.024f;

		//heat time - slerp time
		private float heatTime = 0;

		//heat strip being smoothed
		private float localHeat = 0;
		/// <summary>
		/// Target value the heat strip eases toward.
		/// </summary>
		private float destinationHeat = 0;
		/// <summary>
		/// Seconds left in the current easing; Process counts it down from 1 and renderHeat
		/// restarts it when the target changes.
		/// </summary>
		private float localHeatTime = 1.0f;

		//efficiency
		private float lastMoveeff = 0;

		// booleans
		private bool weaponStage = false;
		/// <summary>
		/// Render checks weaponStage first, so movement controls show only when weaponStage is
		/// false.
		/// </summary>
		private bool movementStage = false;
		/// <summary>
		/// Flipped by Process every pulseTimeout seconds.
		/// </summary>
		private bool pulse = false;

		// locations blocked by selected melee weapons
		private Location[] blockingLocation = new Location[2];
		/// <summary>
		/// Number of valid entries at the front of blockingLocation; reset to zero on every
		/// RenderWeapons call.
		/// </summary>
		private int blockingLocations = 0;

		enum Panes
		{
			eArmour,
			eStructure,
			eMax
		}

		/// <summary>
		/// Loads the "MechUI" template through the base Gui and creates the two panes that Render
		/// keeps when it clears the list each frame.
		/// </summary>
		public MechGui() : base("MechUI")
		{
			// create two panes, that will be updated for different Mechs
			mainPanes[(int)Panes.eArmour] = CreatePane("armour");
			mainPanes[(int)Panes.eStructure] = CreatePane("structure");
		}

		/// <summary>
		/// Clears both stages and hides heat, so a later activation starts with no controls or heat
		/// bar until they are set again.
		/// </summary>
		public override void DeInit()
		{
			base.DeInit ();
            Active = false;
			weaponStage = false;
			movementStage = false;
			heatDisplayType = EHeatDisplayType.eNone;
		}

		//for hud effect on damage to locations
		public void AddLocationHit(string location, float time, bool armor)
		{
			// Hits reported while the GUI is inactive are dropped.
			if (Active)
			{
			foreach (LocationHit t in locationHits)
			{
				// A repeat hit on the same location only restarts its timer; the armor flag of the
				// first hit is kept.
				if (t.name == location)
				{
					t.time = time;
					return;
				}
			}

			LocationHit hit = new LocationHit();
			hit.name = location;
			hit.armor = armor;
			hit.time = time;
			locationHits.Add(hit);
			}
		}

		/// <summary>
		/// Adds one red pane per pending hit, brighter the more time is left; the texture is the
		/// hit's location name.
		/// </summary>
		public void RenderLocationHits(Mech mech)
		{
			foreach (LocationHit t in locationHits)
			{
				if (t.armor)
				{
					AddArmourHitPane(t.name, t.time);
				}
				else
				{
					AddStructureHitPane(t.name, t.time);
				}
			}
		}

		/// <summary>
		/// Subtracts the frame time from every hit and drops the expired ones.
		/// </summary>
		public void ProcessLocationHits(float time)
		{
			for (int i = 0; i < locationHits.Count; i++)
			{
				LocationHit t = (LocationHit) locationHits[i];
				t.time -= time;
				if (t.time <= 0)
				{
					locationHits.RemoveAt(i);
					// Steps back after RemoveAt so the entry that slid into slot i is not skipped;
					// with hits [A,B] and A expiring, B moves to index 0 and is still checked.
					i--;
				}
			}
		}

		// process GUI
		public override void Process(float Time)
		{
			if (Active)
			{
				// Everything below runs only while active, so hit timers and the pulse freeze when
				// the GUI is hidden.
				base.Process (Time);
				ProcessLocationHits(Time);
				pulseTime -= Time;
				if (pulseTime <= 0)
				{
					pulseTime = pulseTimeout;
					pulse = !pulse;
				}
				// The guard keeps the countdown from running on past zero once easing has
				// finished, though the last step can leave it slightly negative.
				if (localHeatTime > 0)
				{
					localHeatTime -= Time;
				}
			}
		}

		/// <summary>
		/// Starts a fresh cycle in the off state with a full timeout.
		/// </summary>
		public void ResetPulse()
		{
			pulse = false;
			this.pulseTime = this.pulseTimeout;
		}

		/// <summary>
		/// Restarts the heat interpolation and seeds the smoothed heat with the new target's heat.
		/// The new target must be a Mech, because it is cast without a check.
		/// </summary>
		protected override void TargetSet()
		{
			base.TargetSet ();
			if (this.Target != null)
			{
				heatTime = 0.0f;

				// Cast throws if the new target is not a Mech.
				Mech mech = (Mech)Target;
				localHeat = mech.Heat;
			}
		}

		public bool WeaponStage
		{
			get
			{
				return weaponStage;
			}
			set
			{
				weaponStage = value;
			}
		}

		public EHeatDisplayType HeatDisplayType
		{
			get { return this.heatDisplayType; }
			set { heatDisplayType = value; }
		}

		public bool MovementStage
		{
			get
			{
				return movementStage;
			}
			set
			{
				movementStage = value;
			}
		}

		/// <summary>
		/// Write-only fraction, 0 to 1, used by eCalculate mode to place the shown heat between
		/// previous and current heat.
		/// </summary>
		public float HeatTime
		{
			set { heatTime = value; }
		}
		/// <summary>
		/// Zero or negative health gives a faint grey with alpha 30; any positive value takes its
		/// colour from RenderUtils.getColorPercent.
		/// </summary>
		private int GetColourForPane(float health)
		{
			Color colour = Color.FromArgb(30, 30, 30, 30);
			if (health > 0)
			{
				colour = RenderUtils.instance.getColorPercent(health);
			}
			return (colour.ToArgb());
		}

		/// <summary>
		/// Texture names use the opposite side letter to the location name, so LTorso draws
		/// structureRT.png and RArm draws structureLA.png.
		/// </summary>
		public void AddStructurePanes(Mech mech, Gui gui)
		{
			// do all panes for location
			this.AddStructurePane("Head", "structureH.png", mech, gui);
			this.AddStructurePane("Torso", "structureT.png", mech, gui);
			this.AddStructurePane("LTorso", "structureRT.png", mech, gui);
			this.AddStructurePane("RTorso", "structureLT.png", mech, gui);
			this.AddStructurePane("LLeg", "structureRL.png", mech, gui);
			this.AddStructurePane("RLeg", "structureLL.png", mech, gui);
			this.AddStructurePane("LArm", "structureRA.png", mech, gui);
			this.AddStructurePane("RArm", "structureLA.png", mech, gui);
		}

		/// <summary>
		/// Returns null and adds nothing when the mech has no such location; otherwise adds a
		/// structure pane to the given gui tinted by the structure percentage.
		/// </summary>
		public Gui.Pane AddStructurePane(string location, string texture, Mech mech, Gui gui)
		{
			if (mech.hasLocation(location))
			{
				// get colour based on structure %
				float structure = mech.GetStructurePercentage(location);
				int colour = GetColourForPane(structure);
				Gui.Pane newPane = gui.CreatePane("structure");

				newPane.texture = texture;
				newPane.SetColour(colour);
				return (newPane);
			}
			return (null);
		}

		/// <summary>
		/// Adds a white overlay pane on the structure layer for a missing actuator.
		/// </summary>
		private void AddActuatorPane(string texture)
		{
			// create a new pane, add texture and colour
			Gui.Pane pane = this.CreatePane("structure");
			pane.texture = texture;
			pane.SetColour(System.Drawing.Color.White.ToArgb());
		}

		/// <summary>
		/// Only arms that still have structure get overlays. One pane is added per actuator type
		/// with no items there. For arm "r" with no HandActuator this adds "rhandact.png".
		/// </summary>
		private void AddArmActuatorPanes(Location location, string arm)
		{
			if (location.Structure > 0)
			{
				if (location.NumberOfItems("UpperArmActuator") < 1)
					this.AddActuatorPane(arm + "uarmact.png");
				if (location.NumberOfItems("LowerArmActuator") < 1)
					this.AddActuatorPane(arm + "larmact.png");
				if (location.NumberOfItems("HandActuator") < 1)
					this.AddActuatorPane(arm + "handact.png");
				if (location.NumberOfItems("Shoulder") < 1)
					this.AddActuatorPane(arm + "shoulderact.png");
			}
		}

		/// <summary>
		/// Same rule as for arms, checking the four leg actuator types; leg "l" without a Hip adds
		/// "lhipact.png".
		/// </summary>
		private void AddLegActuatorPanes(Location location, string leg)
		{
			if (location.Structure > 0)
			{
				if (location.NumberOfItems("UpperLegActuator") < 1)
					this.AddActuatorPane(leg + "ulegact.png");
				if (location.NumberOfItems("LowerLegActuator") < 1)
					this.AddActuatorPane(leg + "llegact.png");
				if (location.NumberOfItems("FootActuator") < 1)
					this.AddActuatorPane(leg + "footact.png");
				if (location.NumberOfItems("Hip") < 1)
					this.AddActuatorPane(leg + "hipact.png");
			}
		}

		/// <summary>
		/// Only RArm, LArm, RLeg and LLeg are checked; other locations get no actuator overlays.
		/// </summary>
		private void AddActuatorPanes(Mech mech)
		{
			foreach (Location location in mech.Locations)
			{
				if (location.Name == "RArm")
					this.AddArmActuatorPanes(location, "r");
				else if (location.Name == "LArm")
					this.AddArmActuatorPanes(location, "l");
				else if (location.Name == "RLeg")
					this.AddLegActuatorPanes(location, "r");
				else if (location.Name == "LLeg")
					this.AddLegActuatorPanes(location, "l");
			}
		}

		/// <summary>
		/// Armour layer for the same eight locations, with the same opposite-side texture naming as
		/// the structure layer.
		/// </summary>
		public void AddArmorPanes(Mech mech, Gui gui)
		{
			// do all panes for location
			this.AddArmourPane("Head", "armorH.png", mech, gui);
			this.AddArmourPane("Torso", "armorT.png", mech, gui);
			this.AddArmourPane("RTorso", "armorLT.png", mech, gui);
			this.AddArmourPane("LTorso", "armorRT.png", mech, gui);
			this.AddArmourPane("RArm", "armorLA.png", mech, gui);
			this.AddArmourPane("LArm", "armorRA.png", mech, gui);
			this.AddArmourPane("RLeg", "armorLL.png", mech, gui);
			this.AddArmourPane("LLeg", "armorRL.png", mech, gui);
		}

		/// <summary>
		/// Does nothing when the location is absent; otherwise adds an armour pane tinted by the
		/// armour percentage.
		/// </summary>
		private void AddArmourPane(string location, string texture, Mech mech, Gui gui)
		{
			if (mech.hasLocation(location))
			{
				// get colour based on armour %
				float armour = mech.GetArmourPercentage(location); 
				int colour = GetColourForPane(armour);
				Gui.Pane newPane = gui.CreatePane("armour");

				newPane.texture = texture;
				newPane.SetColour(colour);
			}
		}

		/// <summary>
		/// Red channel is the remaining time scaled so 1 s gives 255 and 0.5 s gives 127.
		/// Color.FromArgb rejects a component outside 0..255, so time must stay within 0 to 1.
		/// </summary>
		private void AddArmourHitPane(string texture, float time)
		{
			int colour = Color.FromArgb( (int)((time/1.0f) * 255.0f), 0, 0).ToArgb();
			Gui.Pane newPane = CreatePane("armour");
			
			newPane.texture = texture;
			newPane.SetColour(colour);
		}

		private void AddStructureHitPane(string texture, float time)
		{
			int colour = Color.FromArgb( (int)((time/1.0f) * 255.0f), 0, 0).ToArgb();
			Gui.Pane newPane = CreatePane("structure");

			newPane.texture = texture;
			newPane.SetColour(colour);
		}

		/// <summary>
		/// Draws the jump, run, walk and stand buttons. An unavailable button is greyed and its
		/// callback forced inactive. An available one is green or red by its callback's active
		/// flag, gets the callback as pane target and is highlighted under the mouse.
		/// </summary>
		private void RenderMovement(Device device, Mech mech)
		{
			Color color = RenderUtils.instance.GreyedOutColour;
			Gui.Pane pane = null;

			// jump movement
			pane = this.CreatePane("moveback");
			Gui.Pane jumpPane = this.CreatePane("jumpback");
			pane = this.CreatePane("jumpbutton");
			// Jumping needs the mech standing and at least one slot holding a JumpJet.
			if (mech.AI.Fallen || mech.GetSlotsContaining("JumpJet") == 0)
			{
				pane.SetColour(color.ToArgb());
				mech.jumpCallback.active = false;
			}
			else
			{
				color = Color.Yellow;
				if (mech.jumpCallback.active)
				{
					pane.SetColour(RenderUtils.instance.goodColour);
				}
				else
				{
					pane.SetColour(RenderUtils.instance.badColour);
				}
				pane.target = mech.jumpCallback;
				if (this.MouseHover(pane))
				{
					this.insertHighlight(pane, "buttonhighlight");
				}
			}
			this.RenderText("jump", color);

			// run movement
			color = Color.Yellow;
			Gui.Pane runPane = this.CreatePane("runback");
			pane = this.CreatePane("runbutton");
			if (mech.AI.Fallen)
			{
				pane.SetColour(RenderUtils.instance.GreyedOutColour.ToArgb());
				mech.runCallback.active = false;
			}
			else
			{
				if (mech.runCallback.active)
				{
					pane.SetColour(RenderUtils.instance.goodColour);
				}
				else
				{
					pane.SetColour(RenderUtils.instance.badColour);
				}
				pane.target = mech.runCallback;
				if (this.MouseHover(pane))
				{
					this.insertHighlight(pane, "buttonhighlight");
				}
			}
			this.RenderText("run", color);

			Gui.Pane walkPane = this.CreatePane("walkback");
			pane = this.CreatePane("walkbutton");
			if (mech.AI.Fallen)
			{
				pane.SetColour(RenderUtils.instance.GreyedOutColour.ToArgb());
				mech.walkCallback.active = false;
			}
			else 
			{
				if (mech.walkCallback.active)
				{
					pane.SetColour(RenderUtils.instance.goodColour);
				}
				else
				{
					pane.SetColour(RenderUtils.instance.badColour);
				}
				pane.target = mech.walkCallback;
				if (this.MouseHover(pane))
				{
					this.insertHighlight(pane, "buttonhighlight");
				}
			}
			this.RenderText("walk", color);

			// stand back movement
			Gui.Pane standPane = this.CreatePane("standback");
			pane = this.CreatePane("standbutton");
			// Standing up is offered only to a fallen mech, the reverse of the other three
			// buttons.
			if (!mech.AI.Fallen)
			{
				color = RenderUtils.instance.GreyedOutColour;
				pane.SetColour(color.ToArgb());
				mech.standupCallback.active = false;
			}
			else
			{
				color = Color.Yellow;
				if (mech.standupCallback.active)
				{
					pane.SetColour(RenderUtils.instance.goodColour);
				}
				else
				{
					pane.SetColour(RenderUtils.instance.badColour);
				}
				pane.target = mech.standupCallback;
				if (this.MouseHover(pane))
				{
					this.insertHighlight(pane, "buttonhighlight");
				}
			}
			this.RenderText("stand", color);
		}

		/// <summary>
		/// Draws the damage readout for engine, gyro, sensors, life support and heat sinks. Before
		/// that it projects the target position through view and projection into viewport pixels.
		/// </summary>
		private void RenderDamage(Device device, Mech mech)
		{
			// calculate screen position
			Matrix viewProjection = Camera.MainCamera.CurrentView;
			viewProjection *= device.Transform.Projection;

			Vector3 pos = Vector3.TransformCoordinate(Target.Position, viewProjection);
			// Maps normalised device X from -1..1 to 0..width; X = 0 lands at width / 2.
			pos.X += 1.0f;
			pos.X /= 2;
			pos.X *= device.Viewport.Width;
			pos.Y += 1.0f;
			pos.Y /= 2;
			pos.Y *= device.Viewport.Height;
			// Flips Y because device coordinates grow upward while viewport rows grow downward.
			pos.Y = device.Viewport.Height - pos.Y;

			// do transforms
			pos.X += 20;
			pos.Y -= 20;

			// Nothing is drawn while the replay statistics screen is active.
			if (!ReplayStatsGui.instance.Active)
			{
				int i;
				Gui.Pane pane = null;

				// damage title etc..
				CreatePane("damageback");
				float damagex = gdotx + 0.005f;
				float damagey = gdoty + 0.001f;
				float currentx = 0.0f;
				float currenty = 1.0f;
				Location head = mech.GetLocation("Head");
				Location torso = mech.GetLocation("Torso");
				int dots;

				// life support  back
				int lifePoints = head.NumberOfItems("LifeSupport");
				RenderText("lifesupport");
				pane = CreatePane("lsdamage");
				if (lifePoints != 2)
					pane.SetColour(RenderUtils.instance.guiRed);
				else
					pane.SetColour(RenderUtils.instance.guiGreen);
				CreatePane("lsback");

				//engine back
				RenderText("engine");
				CreatePane("eback");

				// engine
				int enginePoints = torso.NumberOfItems("Engine") - 3;
				for (i = 0; i < enginePoints; i++)
				{
					pane = CreatePane("edamage");
					// Each box moves right by one pane width per index, so green and red boxes
					// share one row.
					pane.position.X = pane.position.X + (i * pane.size.X);
					pane.SetColour(RenderUtils.instance.guiGreen);
				}

				// draw remaining engine points
				for (; i < 3; i++)
				{
					pane = CreatePane("edamage");
					pane.position.X = pane.position.X + i * pane.size.X;
					pane.SetColour(RenderUtils.instance.guiRed);
				}

				// gyro
				currentx = 0.0f;
				damagey += gdoth;

				// gyro title and back
				RenderText("gyro");
				CreatePane("gback");

				// Gyro items beyond the first two count as intact; the row holds two boxes.
				int gyroPoints = torso.NumberOfItems("Gyro") - 2;
				for (i = 0; i < gyroPoints; i++)
				{
					pane = CreatePane("gdamage");
					pane.position.X = pane.position.X + (i * pane.size.X);
					pane.SetColour(RenderUtils.instance.guiGreen);
				}

				for (; i < 2; i++)
				{
					pane = CreatePane("gdamage");
					pane.position.X = pane.position.X + (i * pane.size.X);
					pane.SetColour(RenderUtils.instance.guiRed);
				}

				// sensors
				currentx = 0.0f;
				damagey += gdoth;

				// sensors title and back
				RenderText("sensors");
				CreatePane("sback");

				// Every Sensors item counts as intact; the row holds two boxes, the rest red.
				dots = head.NumberOfItems("Sensors");
				for (i = 0; i < dots; i++)
				{
					pane = CreatePane("sdamage");
					pane.position.X = pane.position.X + (i * pane.size.X);
					pane.SetColour(RenderUtils.instance.guiGreen);
				}

				for (; i < 2; i++)
				{
					pane = CreatePane("sdamage");
					pane.position.X = pane.position.X + (i * pane.size.X);
					pane.SetColour(RenderUtils.instance.guiRed);
				}

				currentx = pane.size.X * currenty;
				damagey += gdoth;

				// heatsinks
				float finalx = 0.0f;
				float finaly = 0.0f;

				RenderText("heatsinks");
				CreatePane("hsback");
				finalx = damagex + currentx + 0.005f;
				finaly = damagey + 0.002f;
				// Creates the heat sink template pane only to read its position, then removes it
				// from the list so it is not drawn.
				pane = CreatePane("hsdamage");
				panes.RemoveAt(panes.Count - 1);
				int index = 0;
				finalx = pane.position.X;
				finaly = pane.position.Y;

				// heatsink batches
				RenderHeatSinkBatch(ref index, ref finalx, finaly, 
					mech.getHeatSinksUnderwater(), Color.Blue.ToArgb());

				RenderHeatSinkBatch(ref index, ref finalx, finaly, 
					mech.GetHeatSinks() , RenderUtils.instance.guiGreen);

				RenderHeatSinkBatch(ref index, ref finalx, finaly, 
					mech.DefaultHeatSinks, RenderUtils.instance.guiRed);
			}
		}

		/// <summary>
		/// Lists each shown weapon on its own row, moving y by one step per row, and draws the
		/// column headers at the y reached after the last row.
		/// </summary>
		private void RenderWeapons(Device device, Mech mech)
		{
			Gui.ScreenTemplate.Text weaponNameText = GetText("weaponname");
			Gui.ScreenTemplate.Text weaponAmmoText = GetText("weaponammo");
			Gui.ScreenTemplate.Text weaponRangeText = GetText("weaponrange");
			Gui.ScreenTemplate.Text weaponPercText = GetText("weaponperc");

			// draw back
			float y = weaponPercText.position.Y;
			float lineHeight = weaponPercText.size.Y;
			float yChange = lineHeight + 0.005f;
			float backy = -1;

			Gui.Pane pane = null;
			pane = CreatePane("weaponback");
			// Places the backdrop below the first row by the weapon count plus one and a half
			// lines; with lineHeight 0.02 and 3 weapons it sits 0.09 below y.
			pane.position.Y = y - (lineHeight * (mech.Weapons.Count + 1) + (lineHeight * 0.5f));
			pane.size.Y = lineHeight * mech.Weapons.Count + ((yChange) * mech.Weapons.Count);

			// Blocking is rebuilt every frame from the melee weapons selected in this pass.
			blockingLocations = 0;
			// Room for every weapon, so any number of selected melee weapons can be recorded.
			if (blockingLocation.Length < mech.Weapons.Count)
				blockingLocation = new Location[mech.Weapons.Count];
			// draw weapons
			foreach (Weapon weapon in mech.Weapons)
			{
				// check if rendered
				if (this.RenderWeapon(ref backy, ref y, mech, weapon, weaponNameText, weaponAmmoText, weaponRangeText, weaponPercText))
				{
					// Only rendered weapons take a row; melee weapons hidden by RenderWeapon leave
					// no gap.
					y -= yChange;
					backy -= yChange;
				}
			}
			// render title
			Gui.ScreenTemplate.Text weaponNameHeaderText = GetText("weaponnameheader");
			Gui.ScreenTemplate.Text weaponHitHeaderText = GetText("weaponhitheader");
			Gui.ScreenTemplate.Text weaponAmmoHeaderText = GetText("weaponammoheader");
			Gui.ScreenTemplate.Text weaponRangeHeaderText = GetText("weaponrangeheader");

			GraphicsFont.instance.DrawTextScaled(ToFont(weaponNameHeaderText.position.X), ToFont(y), 0, weaponNameHeaderText.size.X, weaponNameHeaderText.size.Y, Color.LightBlue, weaponNameHeaderText.text);
			GraphicsFont.instance.DrawTextScaled(ToFont(weaponHitHeaderText.position.X), ToFont(y), 0, weaponHitHeaderText.size.X, weaponHitHeaderText.size.Y, Color.LightBlue, weaponHitHeaderText.text);
			GraphicsFont.instance.DrawTextScaled(ToFont(weaponRangeHeaderText.position.X), ToFont(y), 0, weaponRangeHeaderText.size.X, weaponRangeHeaderText.size.Y, Color.LightBlue, weaponRangeHeaderText.text);
			GraphicsFont.instance.DrawTextScaled(ToFont(weaponAmmoHeaderText.position.X), ToFont(y), 0, weaponAmmoHeaderText.size.X, weaponAmmoHeaderText.size.Y, Color.LightBlue, weaponAmmoHeaderText.text);
		}

		/// <summary>
		/// Compares Location references, so only the very same location object counts as blocked.
		/// </summary>
		private bool isWeaponBlocked(Location weaponLocation)
		{
			for (int i = 0; i < this.blockingLocations; i++)
			{
				if (weaponLocation == this.blockingLocation[i])
				{
					return (true);
				}
			}
			return (false);
		}

		/// <summary>
		/// Returns false only for a melee weapon while melee is not activated. Every other weapon
		/// is drawn, and as a side effect may be deselected or recorded as blocking.
		/// </summary>
		private bool RenderWeapon(ref float backy, ref float y, Mech mech, Weapon weapon, Gui.ScreenTemplate.Text weaponNameText, Gui.ScreenTemplate.Text weaponAmmoText, Gui.ScreenTemplate.Text weaponRangeText, Gui.ScreenTemplate.Text weaponPercText)
		{
			// check melee not selected
			if (mech.AI.ActivateMelee == false)
				if (weapon.Melee > 0)
					return (false);

			// Finds the location by the item name "Weapon:" plus the weapon reference.
			Location loc = mech.GetLocationContaining("Weapon:" + weapon.Reference);
			// check weapon not blocked
			bool weaponBlocked = false;
			// Melee weapons are never blocked themselves; only non-melee weapons in a location
			// taken by a selected melee weapon are.
			if (weapon.Melee == 0)
				weaponBlocked = this.isWeaponBlocked(loc);

			Color color = Color.Yellow;
			Gui.Pane pane = CreatePane("singleweaponback");
			// -1 marks that no row has been drawn yet, so the first row takes the template's Y.
			if (backy == -1)
				backy = pane.position.Y;
			pane.position.Y = backy;
			// check not within range
			bool weaponOutOfRange = (TargetGui.instance.CurrentRange != 0 && TargetGui.instance.CurrentRange > weapon.LongRange);
			bool weaponInactive = false;
			// A blocked or damaged weapon is greyed and deselected in the same step.
			if (weaponBlocked || !weapon.Intact(mech))
			{
				weaponInactive = true;
				weapon.Selected = false;
				color = Color.FromArgb(40,40,40);
			}
			else if (weapon.NeedsAmmo())
			{
				int ammo = weapon.AmountAmmoLeft(mech);
				if (ammo <= 0)
				{
					weaponInactive = true;
					color = Color.FromArgb(40,40,40);
				}
			}
			// The warning applies only to usable, selected weapons; it replaces the name with the
			// template text in dark orange.
			bool showOutOfRange = (weaponInactive || !weapon.Selected) ? false : weaponOutOfRange;
			if (showOutOfRange)
			{
				GraphicsFont.instance.DrawTextScaled(ToFont(weaponNameText.position.X), ToFont(y), 0, weaponNameText.size.X, weaponNameText.size.Y, Color.DarkOrange, weaponNameText.text);
			}
			else
			{
				GraphicsFont.instance.DrawTextScaled(ToFont(weaponNameText.position.X), ToFont(y), 0, weaponNameText.size.X, weaponNameText.size.Y, color, weapon.DisplayName);
			}
			GraphicsFont.instance.DrawTextScaled(ToFont(weaponRangeText.position.X), ToFont(y), 0, weaponRangeText.size.X, weaponRangeText.size.Y, color, weapon.MinRange.ToString() + "," + weapon.LongRange.ToString());

			// display target percentage
			int percUI = 0;
			Color percColor = RenderUtils.instance.GreyedOutColour;

			if (TargetGui.instance.CurrentRange != 0 &&
				TargetGui.instance.Active &&
				TargetGui.instance.Target != null &&
				!weaponOutOfRange &&
				!weaponInactive)
			{
				// Raw to-hit values of 1000 or more show 0%. Lower values are clamped to 2..12 and
				// turned into a 2D6 percentage, so 1 is read as 2 and 15 as 12.
				percUI = (int)weapon.getToHitValue(mech, (Mech)TargetGui.instance.Target);
				if (percUI < 1000)
				{
					percUI = System.Math.Min(12, System.Math.Max(percUI, 2));
					percUI = Rules.instance.Get2D6Percentages(percUI);
				}
				else
				{
					percUI = 0;
				}

				percColor = RenderUtils.instance.getColorPercent(percUI/100.0f);
			}
			GraphicsFont.instance.DrawTextScaled(ToFont(weaponPercText.position.X), ToFont(y), 0, weaponPercText.size.X, weaponPercText.size.Y, percColor, percUI.ToString() + "%");

			// display ammo left at end
			if (weapon.NeedsAmmo())
			{
				int ammo = weapon.AmountAmmoLeft(mech);
				// Negative ammo counts display as 0.
				GraphicsFont.instance.DrawTextScaled(ToFont(weaponAmmoText.position.X), ToFont(y), 0, weaponAmmoText.size.X, weaponAmmoText.size.Y, color, "" +  System.Math.Max(0,ammo));
			}

			// render heat
			if (!weaponInactive)
			{
				pane = CreatePane("weaponheat");
				pane.position.Y = y;
				// Heat is scaled against 10, giving red 255 and blue 0 at heat 10 or more, or red
				// 127 and blue 127 at heat 5.
				float percHeat = System.Math.Min(weapon.Heat/10.0f, 1.0f);
				// Heat is scaled against 10: heat 10 or more gives red 255 and blue 0, and heat 5
				// gives red 127 and blue 127.
				Color heatColour = Color.FromArgb((int)(percHeat * 255), 0, (int)((1.0f - percHeat) * 255));
				pane.SetColour(heatColour.ToArgb());

				// render activate / deactivate
				pane = CreatePane("weaponactivate");
				pane.position.Y = y;
				if (weapon.Selected)
				{
					pane.SetColour(RenderUtils.instance.goodColour);

					// add melee weapon as blocking
					if (weapon.Melee > 0)
					{
						// The count is reset at the start of RenderWeapons, so blocking only
						// affects weapons drawn after the melee weapon in the list order.
						this.blockingLocation[this.blockingLocations++] = loc;
					}
				}
				else
				{
					pane.SetColour(RenderUtils.instance.badColour);
				}
				pane.target = weapon;
				if (MouseHover(pane))
				{
					this.insertHighlight(pane, "buttonhighlight");
				}
			}
			// weapon rendered
			return (true);
		}

		private Color getEfficiencyColor(float amount)
		{
			return RenderUtils.instance.getColorPercent(amount);
		}

		/// <summary>
		/// Adds the efficiency backdrop and three percentage readouts: movement, attack and
		/// shutdown. The last two are derived from the heat value passed in.
		/// </summary>
		private void renderEfficiencyInfo(Device device, Mech mech, float heat)
		{
			Gui.ScreenTemplate.Text text;
			Gui.Pane pane;

			pane = this.CreatePane("efficiencyback");
			pane = this.CreatePane("moveefficiency");
			pane = this.CreatePane("attackefficiency");
			pane = this.CreatePane("shutdownpercent");

			// movement percentage 
			string eff;
			text = this.GetText("moveefficiencytext");
			float moveEfficiency = 0;
			// During the weapon stage the movement figure stays at the last value computed outside
			// it, kept in lastMoveeff.
			if (this.weaponStage)
			{
				moveEfficiency = this.lastMoveeff;
			}
			else if (mech.AI.Fallen)
			{
				// A fallen mech shows its chance to stand. Piloting skill plus fall modifier is
				// read as a 2D6 target; totals above 12 give 0%.
				moveEfficiency = mech.Pilot.PilotingSkill;
				moveEfficiency += mech.FallModifier;
				if (moveEfficiency <= 12)
				{
					moveEfficiency = Rules.instance.Get2D6Percentages((int) moveEfficiency);
					moveEfficiency /= 100.0f;
				}
				else
				{
					moveEfficiency = 0.0f;
				}
			}
			else
			{
				// Move points used divided by the rate for the current mode; with walk rate 4 and
				// 2 points moved this shows 50%.
				float maxMove = mech.WalkRate;
				if (mech.isJumping())
				{
					maxMove = mech.JumpRate;
				}
				else if (mech.isRunning())
				{
					maxMove = mech.RunRate;
				}
				float moved = mech.GetMovePoints(true);
				moveEfficiency = moved / maxMove;
			}
			eff = "" + (int) (moveEfficiency * 100) + "%";
			this.lastMoveeff = moveEfficiency;

			GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0, text.size.X, text.size.Y, getEfficiencyColor(moveEfficiency), eff);

			// attack percentage
			text = this.GetText("attackefficiencytext");
			// Heat to-hit modifier as a share of the table size, shown inverted; modifier 2 in a
			// 4-entry table shows 50%.
			float attackEfficiency = Rules.instance.GetHeatToHitModifier(heat);
			attackEfficiency /= Rules.instance.HeatToHitModifiers.Count;
			eff = "" + (int) ((1.0f - attackEfficiency) * 100) + "%";
			GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0, text.size.X, text.size.Y, getEfficiencyColor(1.0f - attackEfficiency), eff);

			// shutdown percentage
			text = this.GetText("shutdownpercenttext");
			float shutdownEfficiency = Rules.instance.GetShutdownModifier(heat);

			// Shutdown modifier scaled against 30 and shown inverted; modifier 15 shows 50%.
			shutdownEfficiency /= 30.0f;
			eff = "" + (int) ((1.0f - shutdownEfficiency) * 100) + "%";
			GraphicsFont.instance.DrawTextScaled(ToFont(text.position.X), ToFont(text.position.Y), 0, text.size.X, text.size.Y, getEfficiencyColor(1.0f - shutdownEfficiency), eff);
		}

		/// <summary>
		/// Sine ease-out from localHeat to destinationHeat. With localHeatTime 0.5, progress is 0.5
		/// and sin(pi/4) is about 0.707. Going from 10 to 20 it then returns about 17.07.
		/// </summary>
		private float getLerpedHeat()
		{
			float progress = 1.0f - (this.localHeatTime/1.0f);
			float deltaHeat = this.destinationHeat - this.localHeat;
			return (this.localHeat + deltaHeat * (float) System.Math.Sin(progress * (float) System.Math.PI * 0.5f));
		}

		private void renderHeat(Device device, Mech mech)
		{
			if (heatDisplayType != EHeatDisplayType.eNone)
			{
				float heat = 0;

				if (heatDisplayType == EHeatDisplayType.eCalculate)
				{
					// slerp between previous and current
					float deltaHeat = mech.Heat - mech.PreviousHeat;
					heat = mech.PreviousHeat;
					if (deltaHeat != 0)
					{
						heat += (int)(deltaHeat * heatTime);
					}
				}
				else if (heatDisplayType == EHeatDisplayType.eDisplay)
				{
					heat = mech.Heat;
				}
				
				float finalHeat = heat;
				// 30 heat fills the bar's 0.4 width, so heat 15 gives 0.2. The dark cover moves
				// right and shrinks by that amount, uncovering the heat level.
				heat /= 30.0f;
				heat *= 0.4f; // x width
				Gui.Pane pane;
				pane = this.CreatePane("heatback");
				pane = this.CreatePane("heatcoverend");
				pane = this.CreatePane("heatcover");
				pane.position.X += heat;
				pane.size.X -= heat;
				pane.SetColour(Color.FromArgb(200, 0, 0, 0).ToArgb());

				pane = this.CreatePane("heatgrid");

				if (heatDisplayType == EHeatDisplayType.eDisplay)
				{
					// slerp between current and end
					float finalENDHEAT = mech.Heat + mech.EstimateHeat(true);
					finalENDHEAT--;
					finalENDHEAT = System.Math.Min(finalENDHEAT, 29);

					// new destination heat - set time to 1
					if (finalENDHEAT != this.destinationHeat)
					{
						// A change mid-easing restarts from the currently shown value, so the
						// strip does not jump back to the old start.
						if (this.localHeatTime > 0)
						{
							this.localHeat = this.getLerpedHeat();
						}
						this.destinationHeat = finalENDHEAT;
						this.localHeatTime = 1.0f;
					}

					// use time to deterime where we are
					float showHeat = this.destinationHeat;
					if (this.localHeat != this.destinationHeat)
					{
						// Once the timer runs out the start snaps to the target, ending the
						// easing.
						if (this.localHeatTime <= 0)
						{
							this.localHeat = this.destinationHeat;
						}
						else
						{
							showHeat = this.getLerpedHeat();
						}
					}
					
					// draw heat strip
					if (showHeat > 0)
					{
						showHeat /= 30.0f;
						showHeat *= 0.4f; // x width
						pane = this.CreatePane("heatstrip");
						pane.position.X += showHeat;
					}
				}
				// Passes the unscaled heat, because heat itself has been scaled to bar width by
				// now.
				renderEfficiencyInfo(device, mech, finalHeat);
			}
		}

		public override void Render(Device device)
		{
			if (this.Active)
			{
				// Nothing is drawn after the online game has failed.
				if (Online.instance.gameFailed())
				{
					return;
				}
				base.Render (device);

				// clear old panes
				Mech mech = (Mech)Target;
				// Clans are compared by reference, so the home clan test only passes for the very
				// same clan object. In a multiplayer game every mech counts as friendly and gets
				// its movement or weapon controls.
				bool friendly = (mech.Clan == Scenario.instance.HomeClan) || (Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer);
				// Keeps the first two panes, the armour and structure panes from the constructor,
				// and drops everything added last frame.
				panes.RemoveRange(2, panes.Count - 2);

				// show movement / weapons
				if (friendly)
				{
					// Weapon controls take precedence when both stages are set.
					if (weaponStage)
					{
						this.RenderWeapons(device, mech);
					}
					else if (movementStage)
					{
						this.RenderMovement(device, mech);
					}
				}

				// show mech damage
				if (!mech.Dead)
				{
					// Dead mechs get no damage readout.
					this.RenderDamage(device, mech);
				}

				this.RenderLocationHits(mech);

				// for location panes (armour and structure)
				this.AddStructurePanes(mech, this);
				this.AddActuatorPanes(mech);
				this.AddArmorPanes(mech, this);

				// values
				this.renderHeat(device, mech);
			}
		}
	}

	/// <summary>
	/// Holds the position and ID of the object it is built from and registers itself in
	/// Mech.AllMechs. DeInitialise takes it out of that list again.
	/// </summary>
	public class MechPlaceholder : Object
	{
		int owner = -1;

		public MechPlaceholder(Object mech)
		{
			Position = mech.Position;
			owner = mech.ID;
			AddType(EType.eMechPlaceholder, true);
			Mech.AllMechs.Add(this);
		}

		public override void DeInitialise()
		{
			base.DeInitialise ();
			Mech.AllMechs.Remove(this);
		}

		/// <summary>
		/// ID of the object the placeholder was built from.
		/// </summary>
		public int Owner
		{
			get { return this.owner; }
		}
	}
}
