/*
 * Runs the in-game scene as a state machine of Phase objects, stored in a list indexed by
 * Phase.EPhase, together with input routing, per-frame updates and rendering. initForGame builds
 * and prepares the list, and Init enters the primary sync phase. Each Process call runs the
 * current phase and switches to the phase it returns. It then updates networking, chat, the GUIs
 * and every object, using time scaled by the phase. Render draws the 3D scene and picks the object
 * under the mouse for MouseDown to act on, then draws the GUIs.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	public class App : Scene
	{
		
		/// <summary>
		/// One PhaseInfo is reused and passed by ref to each phase; its Time is the unscaled frame
		/// time.
		/// </summary>
		PhaseInfo phaseInfo;

		/// <summary>
		/// True from a KeyDown until the matching KeyUp, so a held key is forwarded only once.
		/// </summary>
		ArrayList keyDown;
		ArrayList phases;
		Object highlighted;

		Vector2 mousePos;
		Vector2 mousePickingPos;

		Phase.EPhase currentPhase;

		public App()
		{
			// One entry per key code; Keys values below 256 are the key codes.
			keyDown = new ArrayList(256);
			for(int i=0;i<256;i++)
			{
				keyDown.Add(false);
			}
			phases = new ArrayList((int)Phase.EPhase.eScenarioComplete + 1);
			phaseInfo = new PhaseInfo();
		}

		/// <summary>
		/// List position is the lookup key: SetPhase, processPhase, Process and Render fetch
		/// phases[(int)phase]. Each entry must therefore sit at the index equal to its EPhase
		/// value, and adding or reordering a phase means keeping this order in step with the enum.
		/// </summary>
		private void createPhases()
		{
			phases.Clear();

			phases.Add(new Sync(Phase.EPhase.ePrimarySync,Phase.EPhase.ePlayer1Start,0,true));
//primary phase
			phases.Add(new Player1Start());
			phases.Add(new Player1ChooseSelected());
			phases.Add(new Player1ChooseDestination());
			phases.Add(new Player1ChooseTarget());
			phases.Add(new Player1Stop());

			phases.Add(new Player2Start());
			phases.Add(new Player2ChooseSelected());
			phases.Add(new Player2ChooseDestination());
			phases.Add(new Player2ChooseTarget());
			phases.Add(new Player2Stop());
			
			
			phases.Add(new Sync(Phase.EPhase.eSecondarySync,Phase.EPhase.eWaitForComplete,1,false));
			phases.Add(new WaitForComplete());
			
			phases.Add(new Replay());
			phases.Add(new ChooseReinforcements());
			phases.Add(new ViewReinforcements());


			phases.Add(new Player1ChooseSelectedForHeat());
			phases.Add(new Player1CalculateHeat());
			phases.Add(new Player1WaitAfterHeat());
			phases.Add(new Player2ChooseSelectedForHeat());
			phases.Add(new Player2CalculateHeat());
			phases.Add(new Player2WaitAfterHeat());

            phases.Add(new Player1AmmoExplosion());
			phases.Add(new Player2AmmoExplosion());

			phases.Add(new Player1Shutdown());
			phases.Add(new Player2Shutdown());
			phases.Add(new Player1ShutdownFall());
			phases.Add(new Player2ShutdownFall());
			phases.Add(new Player1ShutdownRecover());
			phases.Add(new Player2ShutdownRecover());

			phases.Add(new EndOfPhase());
			
			phases.Add(new ScenarioComplete());
		}
		public Vector2 PickPosition
		{
			set
			{
				mousePickingPos = value;
			}
			get
			{
				return mousePickingPos;
			}
		}

		/// <summary>
		/// KeyDown handling for App, sends to menu if it's open
		/// </summary>
		public override bool KeyDown(System.Windows.Forms.Keys key)
		{
			// Chat sees the key first and consumes it when it returns true.
			if(Chat.instance.KeyDown(key))
			{
				return true;
			}

			// Escape opens the quit prompt and makes this scene inactive, so the Active checks in
			// the mouse handlers skip game input.
			if(key == System.Windows.Forms.Keys.Escape)
			{
				Gui.PlaySound(Gui.ESounds.eEnter);
				QuitGame.instance.Init();
				Active = false;
				return true;
			}
			if(key == System.Windows.Forms.Keys.Return)
			{
				Chat.instance.doEditText();
				return true;
			}
			int Pos = (int)key;

			if(key == System.Windows.Forms.Keys.Home)
			{
				new MapLoader().Load("Data/Screens/TargetUI.xml");
			}
			else if(!((bool)keyDown[Pos]))
			{
				// The key is marked as held before forwarding, so keyboard auto-repeat reaches the
				// phase and the players only once per press.
				keyDown[Pos] = true;

				((Phase)phases[(int)currentPhase]).KeyDown(key);
				foreach(Player p in Player.Players)
				{
					p.KeyDown(key);
				}
			}
			
			return false;
			
		}

		/// <summary>
		/// Equivilent of Win32's WM_KEYUP
		/// </summary>
		public override bool KeyUp(System.Windows.Forms.Keys key)
		{
			int Pos = (int)key;
			
			// Clearing the held flag lets the next KeyDown for this key through.
			keyDown[Pos] = false;
			return false;
		}

		public void MouseDown(System.Windows.Forms.MouseEventArgs e)
        {
			FrontEnd.instance.MouseDown(e.X, e.Y);
			// The prompt state is read before QuitGame handles the click, so a click made while
			// the prompt was open is not treated as a game click.
			bool quitPrompt = QuitGame.instance.Active;
			QuitGame.instance.MouseDown(e.X, e.Y);
			GameSetup.instance.MouseDown(e.X, e.Y);
			Online.instance.MouseDown(e.X, e.Y);

			if(Active && !quitPrompt)
			{
				// A click consumed by the mech GUI never reaches selection or camera handling.
				if(MechGui.instance.MouseDown(e.X,e.Y))
				{
					return;
				}
				if(e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					mousePos.X = e.X;
					mousePos.Y = e.Y;
					bRButtonDown = true;
				}
				else if (e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// highlighted is what the last PickObjects call found under the cursor. An
					// object with a clan becomes every player's selection. One without a clan
					// gives the players the cached world intersection and angle as a destination.
					if(highlighted != null)
					{
						if(highlighted.Clan != null)
						{
							foreach(Player p in Player.Players)
							{
								p.SetObject(highlighted);
							}
						}
						else
						{
							foreach(Player p in Player.Players)
							{
								p.SetDestination(World.CachedIntersect,World.CachedDestinationAngle);
							}
						}
					}
				}
				else if (e.Button == System.Windows.Forms.MouseButtons.Middle)
				{
					Camera.MainCamera.Zoom = 0.0f;
				}
			}	
		}
		private bool bRButtonDown;

		public void MouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Right)
				bRButtonDown = false;
		}
		/// <summary>
		/// Each wheel event moves zoom by 0.2, with no limit here: a negative delta adds, so 1.0
		/// becomes 1.2, and a positive one subtracts.
		/// </summary>
		public void MouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			float fDistance = Camera.MainCamera.Zoom;

			if(e.Delta < 0)
				fDistance += 0.2f;
			else
				fDistance -= 0.2f;

			Camera.MainCamera.Zoom = fDistance;
		}

		public void MouseMove(System.Windows.Forms.MouseEventArgs e)
        {
			FrontEnd.instance.MouseMove(e.X,e.Y);
			GameSetup.instance.MouseMove(e.X,e.Y);
			Lobby.instance.MouseMove(e.X,e.Y);
			PickPosition = new Vector2((float)e.X,(float)e.Y);
			if(Active)
			{
				MechGui.instance.MouseMove(e.X,e.Y);
				Chat.instance.MouseMove(e.X,e.Y);

				// Dragging rotates 0.005 per pixel moved since the last event; moving 100 pixels
				// left gives fRotZ 0.5. Storing the new position keeps each step relative.
				if(bRButtonDown)
				{
					float fRotZ = 0.005f * (mousePos.X - e.X);
					float fRotY = 0.005f * (mousePos.Y - e.Y);

					mousePos.X = e.X;
					mousePos.Y = e.Y;

					Camera.MainCamera.SetView(fRotY, fRotZ);
				}
			}
        }
 
		public void Init(RenderInfo Info)
		{

			Dots.Init(Info.device);
			MechGui.instance.Init(Info.device);
			PilotGui.instance.Init(Info.device);
			TargetGui.instance.Init(Info.device);
			MechViewGui.instance.Init(Info.device);

			Lighting.instance.Reset(Info.device);
			GlobalAI.instance.Init();
			ReplayStatsGui.instance.Init(Info.device);
		}
		/// <summary>
		/// SetPhase reads the phase list, so initForGame must have built it first; DeInit empties
		/// it again.
		/// </summary>
		public override void Init()
		{
			Online.instance.OtherPlayerQuit = false;
			SetPhase(Phase.EPhase.ePrimarySync);
			if(!Online.instance.ShouldProcess())
			{
				Rand.Reset();
			}
		}
		public void initForGame()
		{
			createPhases();
			initForPhase();
		}
		public void initForPhase()
		{
			foreach(Phase p in phases)
			{
				p.initForGame();
			}
		}


		public override void DeInit()
		{
			Objects.instance.clearAllLists();
			Dots.dots.Clear();

			phases.Clear();
			Log.instance.DeInit();
			Lighting.instance.Deinit();
			Scenario.instance.Deinit();
			highlighted = null;

			ReplayStatsGui.instance.DeInit();
			MechGui.instance.DeInit();
			Objects.instance.SelectionType.Clear();
			InitiativeGui.instance.Active = false;
			MechViewGui.instance.Active = false;
			Object.RenderSelectedIndexes = false;
			Chat.instance.DeInit();
		}
		private void SetPhase(Phase.EPhase phase)
		{
			Phase p = (Phase)phases[(int)phase];
			p.Init();
			currentPhase= phase;
		}
		private void processPhase(RenderInfo Info)
		{
			phaseInfo.Time = Info.Time;
			Phase p = (Phase)phases[(int)currentPhase];
			// When the other player quits, the ScenarioComplete phase runs in place of the current
			// one while the game has not failed and is not already complete. In any other case the
			// quit flag is cleared.
			if(Online.instance.OtherPlayerQuit)
			{
				if(!Online.instance.gameFailed() && currentPhase != Phase.EPhase.eScenarioComplete )
				{
				p = (Phase)phases[(int)Phase.EPhase.eScenarioComplete];
				}
				else
				{
					Online.instance.OtherPlayerQuit = false;
				}
			}
			Phase.EPhase result = p.Process(ref phaseInfo);
			if(result != currentPhase)
			{
				p.Deinit();
				SetPhase(result);
			}
		}
		public override void Process(RenderInfo Info)
		{
			
			processPhase(Info);
			
			Online.instance.Process();
			Chat.instance.Process(Info);
			// Objects and the log get the frame time scaled by the Time factor of the phase
			// current after the switch; 0.02 with a factor of 0.5 gives objects 0.01. The GUIs,
			// lighting, particles and music use the unscaled time, and the camera uses
			// phaseInfo.Time, which was set before scaling.
			Info.originalTime = Info.Time;
			Info.Time *= ((Phase)phases[(int)currentPhase]).Time();

			MechGui.instance.Process(Info.originalTime);
			MechViewGui.instance.Process(Info.originalTime);
			InitiativeGui.instance.Process(Info.originalTime);
			foreach (Object o in Objects.instance.ObjectList)
			{
				o.Process(Info);
			}
			Lighting.instance.Process(Camera.MainCamera.Position, Info.originalTime);
			Log.instance.Process(Info.Time);
			// Objects waiting in ObjectNewList are appended only after the object loop, because
			// adding to ObjectList during its foreach would throw.
			foreach(Object o in Objects.instance.ObjectNewList)
			{
				Objects.instance.ObjectList.Add(o);
			}
			Objects.instance.ObjectNewList.Clear();
			Dots.Process(Info.originalTime,Camera.MainCamera.Position);
			Bits.Process(Info.originalTime);
			Trail.Process(Info.originalTime);
			RemoveDead();
			Camera.MainCamera.Process(phaseInfo.Time);
			Music.Process(Info.originalTime);
		}

		/// <summary>
		/// Each dead object is deinitialised and then removed. i steps back because RemoveAt shifts
		/// the next object into slot i, which would otherwise be skipped.
		/// </summary>
		private void RemoveDead()
		{
			for(int i=0;i<Objects.instance.ObjectList.Count;i++)
			{
				Object obj = (Object)Objects.instance.ObjectList[i];
				if(obj.Dead)
				{
					obj.DeInitialise();

					Objects.instance.ObjectList.RemoveAt(i);
					i--;
				}
			}
		}
		public override void Render(RenderInfo Info)
		{

			// Opaque objects draw first, then picking, map, bits and the transparent passes. Fog
			// is switched off before the phase overlay, dots and trails, and the GUIs draw after
			// EndScene.
			Info.device.BeginScene();

			
			Skybox.instance.Render(Info.device);

			ModelProcess MP = new ModelProcess();
			MP.Device = Info.device;
			MP.Time = Info.Time;
			
			MP.eyePosition = Camera.MainCamera.Position;
			MP.eyeDirection = Camera.MainCamera.LookVector;
			MP.eyeDirection.Normalize();

			foreach (Object o in Objects.instance.ObjectList)
			{
				o.Render(MP);
			}

			
			PickObjects(Info.device);

			Map.Render(Info.device);
			Bits.Render(Info.device);

			foreach (Object o in Objects.instance.ObjectList)
			{
				o.RenderTransparent(Info);
			}

			Map.TheWorld.RenderWorldTransparent(MP);
      
			Info.device.RenderState.FogEnable = false;

			
			Phase p = (Phase)phases[(int)currentPhase];
			p.Render(Info.device);
     
			Dots.Render(Info.device);
			Trail.Render(Info.device);
	  
			Info.device.EndScene();

			MechGui.instance.Render(Info.device);
			PilotGui.instance.Render(Info.device);
			TargetGui.instance.Render(Info.device);
			ReplayStatsGui.instance.Render(Info.device);
			MechViewGui.instance.Render(Info.device);
			InitiativeGui.instance.Render(Info.device);
			// Draws the text twice at alpha 150: a black copy offset one pixel as a shadow, then
			// yellow. Nothing is shown when TimeTillReinforcements returns float.MaxValue.
			if(p.DisplayReinforcements())
			{
				float time = Scenario.instance.TimeTillReinforcements();
				if(time != float.MaxValue)
				{
					float fStartX = Info.device.Viewport.Width / 2;
					float fStartY = GraphicsFont.instance.FontHeight + 1;

					string str = "time until reinforcements " + time;
					GraphicsFont.instance.DrawText(fStartX + 1, fStartY + 1, Color.FromArgb(150, Color.Black), str );
					GraphicsFont.instance.DrawText(fStartX, fStartY, Color.FromArgb(150, Color.Yellow), str );
				}
			}
			
			Model.drawn = 0;

			Chat.instance.Render(Info);
		}

		private void clearAllPickedObjects()
		{
			TargetGui.instance.Active = false;
			World.instance.SetHighlighted(false,false);
			foreach (Object o in Mech.Mechs)
			{
			    o.SetHighlighted(false,false); 
			}
		}
		private void PickObjects(Microsoft.DirectX.Direct3D.Device device)
		{
			// With no selectable types set, all highlighting is cleared and picking is skipped.
			if(Objects.instance.SelectionType.Count == 0)
			{
		 
				clearAllPickedObjects();
				return;
			}

			Vector3 v = new Vector3();
			// Maps the mouse pixel to -1..1 device coordinates and divides by the projection's
			// scale terms to get a view-space direction at depth 1. Y is negated because screen Y
			// grows downward; x 400 in an 800-wide viewport gives 0.
			v.X = ( ( ( 2.0f * mousePickingPos.X ) / device.Viewport.Width  ) - 1 ) / Camera.MainCamera.CurrentProjection.M11;
			v.Y = -( ( ( 2.0f * mousePickingPos.Y ) / device.Viewport.Height ) - 1 ) / Camera.MainCamera.CurrentProjection.M22;
			v.Z =  1.0f;

			// The inverse view's 3x3 part turns that direction into world space, and its
			// translation row gives the camera position. The ray start is then moved one unit
			// along the ray.
			Matrix m = Matrix.Invert( Camera.MainCamera.CurrentView );
 
			// Transform the screen space pick ray into 3D space
			Vector3 rayDirection = new Vector3();
			rayDirection.X = (v.X*m.M11) + (v.Y*m.M21) + (v.Z*m.M31);
			rayDirection.Y = (v.X*m.M12) + (v.Y*m.M22) + (v.Z*m.M32);
			rayDirection.Z = (v.X*m.M13) + (v.Y*m.M23) + (v.Z*m.M33);
			rayDirection.Normalize();

			Vector3 rayPosition = new Vector3();
			rayPosition.X = m.M41;
			rayPosition.Y = m.M42;
			rayPosition.Z = m.M43;
			rayPosition.Add( rayDirection * 1 );

			//Selection will be the Object selected if one exists
			Object SelectedObject=null;

      Object selectedMech = Objects.instance.GetSelectedMech();

			
			clearAllPickedObjects();
      
			float	fMinDistance = float.MaxValue;

			Object ClosestIntersect=null;
			Object ClosestObject=null;
			highlighted=null;
			if(Objects.instance.SelectionType.Count>0)
			{
				foreach ( Object obj in Objects.instance.ObjectList )
				{
					// Objects in the selected mech's clan are skipped; with no selected mech,
					// every object matching a selection type is tested.
					if(selectedMech==null || selectedMech.Clan!=obj.Clan)
					{
						bool selectable=false;
						foreach(Object.EType type in Objects.instance.SelectionType)
						{
							if(obj.HasType(type))
							{
								selectable=true; break;
							}
						}
						if(selectable)
						{
							if(obj.Intersects(rayPosition, rayDirection, ref SelectedObject))
							{
								// Distance is measured from the camera to the object's position,
								// not to the hit point.
								Vector3 distvector = obj.Position;
								distvector.Subtract(Camera.MainCamera.Position);
								float distance = distvector.Length();

								// A nearer hit wins, and any hit replaces a world hit regardless
								// of distance, so other objects take priority over the ground. The
								// first hit always passes the test against float.MaxValue.
								if(distance < fMinDistance || ClosestIntersect.HasType(Object.EType.eWorld))
								{
									fMinDistance = distance;
									ClosestObject = SelectedObject;
									ClosestIntersect = obj;
								}
							}
						}
					}
				}
			}
			if(ClosestIntersect!=null)
			{
				ClosestIntersect.SetHighlighted(true,true);
				TargetGui.instance.Target=ClosestIntersect;
				TargetGui.instance.Active=true;
			}
			else
				MechGui.instance.ResetPulse();
			// highlighted takes the object that Intersects reported for the winning hit, or null
			// when nothing was hit.
			highlighted = ClosestObject;
		}
	}
}
