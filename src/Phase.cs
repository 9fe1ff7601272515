/*
 * Implements the turn's phases as a state machine. Each Phase subclass's Process is given the
 * frame's PhaseInfo and returns the EPhase to move to, and returning its own value keeps that
 * phase running. A turn runs Player1Start, then Player1 selection, destination and target, looping
 * per mech, then Player1Stop, the same steps for Player2, then Player2Stop into eSecondarySync.
 * After that come eWaitForComplete, eReplay, reinforcements and the heat selection, ending at
 * eEndOfPhase. Player-specific subclasses set the protected player in initForGame, and the base
 * classes use it in Init and Process. All phases share the static gui and mechGuis list.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Direct3D = Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	/// <summary>
	/// Base phase: every hook is a no-op by default, and the default Process result is
	/// ePlayer1ChooseSelected. The Render here draws the shared description backdrop.
	/// </summary>
	public class Phase
	{
		/// <summary>
		/// The per-player entries mirror each other, so the Player1 and Player2 subclasses differ
		/// only in which of these values they return. eNone is what the unoverridden hooks in the
		/// intermediate classes return.
		/// </summary>
		public enum EPhase
		{
			ePrimarySync, // Before movement

			ePlayer1Start,
			ePlayer1ChooseSelected,
			ePlayer1ChooseDestination,
			ePlayer1ChooseTarget,
			ePlayer1Stop,

			ePlayer2Start,
			ePlayer2ChooseSelected,
			ePlayer2ChooseDestination,
			ePlayer2ChooseTarget,
			ePlayer2Stop,

			eSecondarySync, // After movement
			
			eWaitForComplete,
			eReplay,
			eChooseReinforcements,
			eViewReinforcements,

			ePlayer1ChooseSelectedForHeat,
			ePlayer1CalculateHeat,
			ePlayer1WaitAfterHeat,

			ePlayer2ChooseSelectedForHeat,
			ePlayer2CalculateHeat,
			ePlayer2WaitAfterHeat,

			ePlayer1AmmoExplosion,
			ePlayer2AmmoExplosion,
			ePlayer1Shutdown,
			ePlayer2Shutdown,
			ePlayer1ShutdownFall,
			ePlayer2ShutdownFall,
			ePlayer1ShutdownRecover,
			ePlayer2ShutdownRecover,
			eEndOfPhase,
			eScenarioComplete,

			eNone
		}

		/// <summary>
		/// Shared by every phase instance; it is built on the first Render, since that is where a
		/// Device is available.
		/// </summary>
		protected static Gui gui = null;
		/// <summary>
		/// A non-empty value makes Render draw the backdrop pane and this text; empty draws nothing
		/// but still clears panes.
		/// </summary>
		protected string description = "";
		/// <summary>
		/// Filled by Replay.initForGame and toggled as a group by activateMechGuis; the capacity of
		/// 4 matches the four guis added there.
		/// </summary>
		protected static System.Collections.ArrayList mechGuis = new System.Collections.ArrayList( 4 );
		/// <summary>
		/// Null until a subclass's initForGame assigns it. Phases that call into player in Init or
		/// Process depend on initForGame having run first.
		/// </summary>
		protected Player player = null;

		public Phase()
		{
		}

		public virtual Phase.EPhase Process( ref PhaseInfo Info )
		{
			return EPhase.ePlayer1ChooseSelected;
		}

		public virtual void SetDestination( Microsoft.DirectX.Vector3 Position )
		{
		}

		public virtual bool DisplayReinforcements() { return true; }

		/// <summary>
		/// The loop variable shadows the static gui field, so only the guis in mechGuis are
		/// changed; the phase UI gui is not touched.
		/// </summary>
		protected void activateMechGuis( bool active, Object target )
		{
			foreach ( Gui gui in mechGuis )
			{
				gui.Active = active;
				gui.Target = target;
			}
		}

		public virtual void BackUp()
		{
		}
		public virtual void SetObject( Object obj )
		{
		}

		public virtual void Init()
		{
		}

		public virtual void Deinit()
		{
		}

		public virtual void initForGame()
		{
		}

		public virtual void KeyDown( System.Windows.Forms.Keys key )
		{
		}

		/// <summary>
		/// Lazily creates the shared gui on the first call. Each frame it then draws the optional
		/// description over a "back" pane and removes all panes.
		/// </summary>
		public virtual void Render( Microsoft.DirectX.Direct3D.Device device )
		{
			if (gui == null)
			{
				gui = new Gui("PhaseUI");
				gui.Init(device);
				gui.Active = true;
			}
		
			if (description.Length > 0)
			{
				device.EndScene(); // Shame to do this, but we can't render lines whilst rendering x files.
				// The pane is created and rendered between EndScene and BeginScene, and the text
				// is drawn after the scene is reopened.
				gui.CreatePane("back");
				gui.Render( device );
				device.BeginScene();

				Gui.ScreenTemplate.Text text = gui.GetText("description");
				GraphicsFont.instance.DrawTextScaled( gui.ToFont(text.position.X), gui.ToFont(text.position.Y), 0.0f, text.size.X, text.size.Y, text.colour, description );
			}


			// Clearing every frame means panes created by subclasses (Replay adds one per menu
			// row) never pile up across frames.
			gui.RemoveAllPanes();
		}
		public virtual float Time()
		{
			return 0.0f;
		}

		/// <summary>
		/// Runs a piloting check with modifier 0 before standing up. On failure it clears Fallen
		/// and forces a fall, and State_StandUp is told the fall was forced.
		/// </summary>
		protected void issueStandUpState( Mech mech )
		{
			bool forceFall = false;
			if ( mech.pilotingSkillFails( 0 ) )
			{
				mech.AI.Fallen = false;
				mech.forceFall();
				forceFall = true;
			}

			// The mech is marked as not moving and as standing up before the stand-up state is
			// pushed.
			mech.AI.notMovingAtAllThisPhase();
			mech.AI.StandingUpThisPhase = true;
			mech.AI.PushState( new State_StandUp( forceFall ) );
		}

		/// <summary>
		/// Packets are skipped when their owner equals the local game type, because the local side
		/// has already applied its own actions. All other packets go to the other player.
		/// </summary>
		public static void decodeNetworkPacket( Network.Packet packet )
		{
			if (packet.owner == (int)Online.instance.GameType )
				return; // Own object, already dealt with.

			Player.OtherPlayer.decodeNetworkPacket( packet );
		}
	}

	/// <summary>
	/// Network barrier. Init sends an eSync packet carrying the CRC and stage, and Process polls
	/// Online.synced each frame until both sides agree or the timeout runs out. When ShouldProcess
	/// is false, stage stays 0, CRC checking stays off and the description stays empty, and Process
	/// returns Continue at once.
	/// </summary>
	public class Sync : Phase
	{
		/// <summary>
		/// process is returned while waiting and Continue once synced or timed out.
		/// </summary>
		private Phase.EPhase process;
		private Phase.EPhase Continue;
		/// <summary>
		/// Reset to 20 in each Init, so every sync gets the full budget.
		/// </summary>
		private float timeout = 20.0f;
		private int stage = 0;
		private bool crcCheck = false; // default to not crc checking. Should be ok, as we crc check post movement.
		
		public Sync( Phase.EPhase proc, Phase.EPhase cont, int stge, bool crc )
		{
			process = proc;
			Continue = cont;
			if (Online.instance.ShouldProcess())
			{
				crcCheck = crc;
				stage = stge;
				description = "Syncing...";
			}
		}

		public override void Init()
		{
			if (Online.instance.ShouldProcess())
			{
				timeout = 20.0f;

				if (Debug.instance.Desync)
					Debug.instance.AddDesyncLog( "eSync sent st:{0}\n", stage );

				Network.Packet packet = new Network.Packet( Network.Packet.EMessage.eSync );

				packet.addInt( Online.instance.CRC );
				packet.addInt( stage );

				Network.instance.Send(packet);
			}
		}

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			if (Online.instance.ShouldProcess())
			{
				bool bCRCMismatch = false;

				// synced also reports through bCRCMismatch whether the CRCs differed; that value
				// is only acted on below when crcCheck is set.
				if ( !Online.instance.synced( stage, crcCheck, ref bCRCMismatch ) )
				{
					// Counts down by the frame time. Once the accumulated Info.Time passes 20,
					// SyncTimeout is initialised and the phase moves on anyway.
					timeout -= Info.Time;
					if (timeout < 0.0f)
					{
						SyncTimeout.instance.Init();

						// timed out.
						return Continue;
					}
				
					return process;
				}
				// Clears this stage's sync state, so the same stage number can be awaited again
				// next turn.
				Online.instance.resetSync( stage );

				if (crcCheck)
				{
					if (bCRCMismatch)
					{
						CRCMismatch.instance.Init();
					}
				}
			}

			return Continue;
		}
	}

	/// <summary>
	/// Init calls InitStart, then Process polls player.Start with the frame time. Continue is
	/// returned while Start reports false and Complete once it reports true.
	/// </summary>
	public class PlayerStart : Phase
	{
		public override void Init()
		{
			player.InitStart();
		}

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			if (!player.Start( Info.Time ))
			{
				return Continue();
			}

			return Complete();
		}
		/// <summary>
		/// The base versions return eNone, so each concrete subclass has to override both.
		/// </summary>
		protected virtual Phase.EPhase Continue() { return EPhase.eNone; }
		protected virtual Phase.EPhase Complete() { return EPhase.eNone; }
	}

	public class Player1Start : PlayerStart
	{
		public override void initForGame()
		{
			player = Player.getPlayer1();
		}
		
		public override void Init()
		{
			base.Init ();
			// Ambient music is started at the beginning of Player1's start, which is the first
			// player step of a turn.
			Music.StartMusic( Music.EType.eAmbient );
		}

		protected override Phase.EPhase Continue() { return EPhase.ePlayer1Start; }
		protected override Phase.EPhase Complete() { return EPhase.ePlayer1ChooseSelected; }
	}

	public class Player2Start : PlayerStart
	{
		public override void initForGame()
		{
			player = Player.getPlayer2();
		}

		protected override Phase.EPhase Continue() { return EPhase.ePlayer2Start; }
		protected override Phase.EPhase Complete() { return EPhase.ePlayer2ChooseSelected; }
	}

	/// <summary>
	/// Same polling pattern as PlayerStart, using InitStop and player.Stop. Complete receives the
	/// frame time so subclasses can add their own delays.
	/// </summary>
	public class PlayerStop : Phase
	{
		public override void Init()
		{
			player.InitStop();
		}

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			if (!player.Stop( Info.Time ))
			{
				return Continue();
			}

			return Complete( Info.Time );
		}
		protected virtual Phase.EPhase Continue() { return EPhase.eNone; }
		protected virtual Phase.EPhase Complete( float time ) { return EPhase.eNone; }
	}

	public class Player1Stop : PlayerStop
	{
		public override void initForGame()
		{
			player = Player.getPlayer1();
		}

		protected override Phase.EPhase Continue() { return EPhase.ePlayer1Stop; }
		/// <summary>
		/// Player1 finishing stop hands control to Player2Start.
		/// </summary>
		protected override Phase.EPhase Complete( float time ) { return EPhase.ePlayer2Start; }

	}
	/// <summary>
	/// After player2's Stop reports done, it waits one more second of frame time. It then numbers
	/// the mechs for replay and snapshots state before the secondary sync.
	/// </summary>
	public class Player2Stop : PlayerStop
	{
		public override void Init()
		{
			base.Init();
			// Reset on every entry, so each turn gets its own one-second delay.
			timeout = 1;
		}
		public override void initForGame()
		{
			player = Player.getPlayer2();
		}
		protected override Phase.EPhase Continue() { return EPhase.ePlayer2Stop; }
		protected override Phase.EPhase Complete( float time )
		{
			if (timeout > 0)
			{
				timeout -= time;
				return Continue();
			}
						
			// Mechs are put in the list as they are going to be updated. But replays need to be in a set order.
			// We have a secondary list of mechs that we have ordered by their original ID. Each mech will
			// be assigned an index into this list. 
			System.Collections.ArrayList mechs = Replay.getValidMechs( Mech.Mechs );

			// Spaces the indices evenly around 360 with integer division. Example: four mechs get
			// 0, 90, 180 and 270; seven mechs get inc 51 and indices 0 to 306. Replay renders
			// these as colours.
			int index = 0; // index in degrees.
			int inc = 360 / mechs.Count;
			foreach ( Mech mech in mechs )
			{
				mech.SelectedIndex = index;
				index += inc;
			}

			// Stores the log while the object list is swapped for its copy, then puts the live
			// list back. Replay later returns to this point through RestoreList and Log.Restore.
			Objects.instance.CopyList();
			Log.instance.Store();
			Objects.instance.RestoreList();

			// Offline only: Rand is reset here, and Replay calls Rand.Restore before a rerun.
			if (!Online.instance.ShouldProcess())
				Rand.Reset();

			return EPhase.eSecondarySync;
		}
		private float timeout = 1;
	}

	/// <summary>
	/// Walks Mech.Mechs with a persistent cursor. Each call selects the next mech of the player's
	/// clan and returns Continue. When no mech is left, it resets the cursor, hides the mech guis,
	/// clears the camera target and returns Complete.
	/// </summary>
	public class ChooseSelected : Phase
	{
		/// <summary>
		/// Static, so it is shared by every ChooseSelected instance. ChooseTarget sets it to step
		/// back to the mech that was just chosen.
		/// </summary>
		public static bool back = false;

		protected virtual Phase.EPhase Complete() { return EPhase.eNone; }
		protected virtual Phase.EPhase Continue() { return EPhase.eNone; }
		private int currentObject = 0;
		private bool setCameraBehind = true;
		private bool heatPhase = false;

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			if (back)
			{
				// The cursor sits one past the last chosen mech, so stepping back once lands on
				// it. Example: the mech at index 2 was chosen, so the cursor is 3; back moves it
				// to 2, the clan matches, and that mech is selected again for a new destination.
				currentObject--;

				if (Debug.instance.Desync)
					Debug.instance.AddDesyncLog( "back: {0}\n", currentObject );

				// The backwards scan stops at 0 without testing that slot; the forward scan below
				// then checks it.
				if (currentObject < Mech.Mechs.Count)
				{
					while (currentObject > 0)
					{
						Object obj = (Object)Mech.Mechs[currentObject];

						if (obj.Clan == player.Clan)
						{
							break; // we've found player's mech at desired index.
						}
						currentObject--;
					}
				}
				back = false;
			}

			if (currentObject < Mech.Mechs.Count)
			{
				while (currentObject < Mech.Mechs.Count)
				{
					Object obj = (Object)Mech.Mechs[currentObject];

					if (obj.Clan == player.Clan)
					{
						Info.Current = (Object)Mech.Mechs[currentObject];
						Info.Current.SetSelected( true );

						if (Debug.instance.Desync)
							Debug.instance.AddDesyncLog( "selected: {0}\n", Info.Current.ID );

						// The camera is only retargeted when InitSelected returns true. The
						// command view is used for movement selection and the heat view when
						// SetCameraBehind is false.
						if (player.InitSelected( (Mech)Info.Current, heatPhase ))
						{
							if (setCameraBehind)
							{
								Camera.MainCamera.SetTarget( Info.Current, 1.0f, Camera.EViewType.eCommand );
							}
							else
							{
								Camera.MainCamera.SetTarget( Info.Current, 1.0f, Camera.EViewType.eHeat );
							}
						}

						// Advanced before returning, so the next call resumes after this mech
						// rather than reselecting it.
						currentObject++;
						return Continue();
					}
					currentObject++;
				}
			}
			// Reset so the next round starts from the first mech.
			currentObject = 0;
			activateMechGuis( false, null );
			Camera.MainCamera.SetTarget( null, 0.0f, Camera.EViewType.eCommand );
			
			if (Debug.instance.Desync)
				Debug.instance.AddDesyncLog( "complete\n" );

			return Complete();
		}

		/// <summary>
		/// Write-only; passed into InitSelected to tell it whether this is heat selection.
		/// </summary>
		public	bool	HeatPhase	{ set { heatPhase = value; } }
		public	bool	SetCameraBehind
		{
			get { return setCameraBehind; }
			set { setCameraBehind = value; }
		}
	}

	public class Player1ChooseSelected : ChooseSelected
	{
		public Player1ChooseSelected()
		{
			SetCameraBehind = true;
		}
		public override void initForGame()
		{
			player = Player.getPlayer1();
		}
		protected override Phase.EPhase Complete() { return EPhase.ePlayer1Stop; }
		protected override Phase.EPhase Continue()
		{
			// Switches the mech gui into its movement stage before destination choice.
			MechGui.instance.MovementStage = true;
			return EPhase.ePlayer1ChooseDestination;
		}
	}
	public class Player2ChooseSelected : ChooseSelected
	{
		public override void initForGame()
		{
			player = Player.getPlayer2();
		}
		/// <summary>
		/// Player2's last selection marks the switch to resolution: the camera starts capturing
		/// action and the music changes from ambient to action.
		/// </summary>
		protected override Phase.EPhase Complete()
		{
			Camera.MainCamera.CaptureAction = true;
			Music.StopMusic( Music.EType.eAmbient );
			Music.StartMusic( Music.EType.eAction );
			return EPhase.ePlayer2Stop;
		}
		protected override Phase.EPhase Continue() { return EPhase.ePlayer2ChooseDestination; }
	}

	/// <summary>
	/// Each frame, player.ProcessMove runs until the player commits. The chosen destination is then
	/// turned into AI states and map reservations, and the phase returns to target choice or
	/// straight back to selection.
	/// </summary>
	public class ChooseDestination : Phase
	{
		public override void initForGame()
		{
			base.initForGame();
			// Runs after the subclass has assigned player, which is why subclasses call
			// base.initForGame last.
			description = player.ChooseDestinationDescription;
		}
		public override void Init()
		{
			player.InitMove();
		}
		public override void Deinit()
		{
			player.DeinitMove();
		}
		private void MechComplete( Object mech )
		{
			mech.AI.HadTurnThisPhase = true;
		}

		protected virtual Phase.EPhase ReturnSelected() { return EPhase.ePlayer1ChooseSelected; }
		protected virtual Phase.EPhase ReturnTarget() { return EPhase.ePlayer1ChooseTarget; }
		protected virtual Phase.EPhase ReturnDestination() { return EPhase.ePlayer1ChooseDestination; }

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			// A shut-down mech cannot move. It stays in place, is marked done, and goes back to
			// selection, skipping target choice.
			if (Info.Current.AI.Shutdown)
			{
				Info.Current.SetSelected(false); // Turn off the shutdown marker.
				Map.SetMoveLocationToContained( Info.Current.Position, Info.Current.Position, Info.Current );
				MechComplete( Info.Current );
				return ReturnSelected();
			}

			Mech mech = (Mech)Info.Current;

			if (player.ProcessMove( mech, Info.Time ))
			{
				// The move is sent over the network before any local state changes.
				player.addNetworkPacket( mech );

				bool standUp = player.StandingUp( mech );
				bool ddfa = false;

				// Existing AI states are flushed first so the states pushed below start from idle.
				Info.Current.AI.FlushToIdle();
				// A skip only applies when the mech is not standing up. The mech reserves its own
				// cell and goes on to target choice.
				if (player.Skip && !standUp)
				{
					Map.SetMoveLocationToContained( Info.Current.Position, Info.Current.Position, Info.Current );
					mech.AI.MovedThisPhase = 0;
					mech.AI.notMovingAtAllThisPhase();
					player.Skip = false;
				}
				else
				{
					player.Skip = false;
					Vector3 dest = player.Destination;
					dest -= Info.Current.Position;

					Info.Current.AI.MovedThisPhase = player.GetPathLength( mech );

					// The squared-length test treats any offset under 0.1 (about 0.32 units) as no
					// move.
					if (dest.LengthSq() > 0.1f)
					{
						if (player.Jumping( mech ))
						{
							Object obj;

							// Jumping onto a cell that holds another mech becomes a
							// death-from-above attack on that mech's ID; otherwise it is a plain
							// jump.
							if (((obj=Map.GetContainedMech( player.Destination, Info.Current ))) != null)
							{
								ddfa = true;
								Info.Current.AI.PushState( new State_DeathFromAbove( Info.Current, player.Destination, obj.ID ) );
							}
							else
								Info.Current.AI.PushState( new State_Jump( Info.Current, player.Destination ) );
						}
						else
						{
							mech.AI.RunningThisPhase = player.isRunning( mech );
							Info.Current.AI.PushState( new State_Move( Info.Current, player.Destination ) );
						}

						// The leg rotation toward the destination is pushed after whichever
						// movement state was chosen.
						Info.Current.AI.PushState( new State_RotateToDestination( Info.Current, player.Destination, Mech.EModelIndex.eLeftLeg ) );
					}
					else if (!standUp)
					{
						mech.AI.MovedThisPhase = 0;
						mech.AI.notMovingAtAllThisPhase();

						// Only move and we want a custom rotation
						if (player.DestinationAngle != -999.0f)
						{
							Matrix m = Matrix.RotationY( player.DestinationAngle );
							Vector3 newDest = Vector3.TransformCoordinate( new Vector3( 0, 0, 1 ), m );
							newDest += Info.Current.Position;

							Info.Current.AI.PushState( new State_RotateToDestination( Info.Current, newDest, Mech.EModelIndex.eLeftLeg ) );
						}
					}

					// Standing up and death from above both end the mech's turn here, without
					// target choice. The torso is first returned to model rotation 0.
					if (standUp || ddfa)
					{
						Info.Current.AI.PushState( new State_RotateToModel( Info.Current, 0, Mech.EModelIndex.eTorso ) );
						if (standUp)
						{
							issueStandUpState( mech );
							// A mech standing up stays in its own cell, while a death-from-above
							// attack reserves the destination.
							Map.SetMoveLocationToContained( Info.Current.Position, Info.Current.Position, Info.Current );
						}
						else
							Map.SetMoveLocationToContained( player.Destination, Info.Current.Position, Info.Current );
						Info.Current.SetSelected(false);
						MechComplete( Info.Current );
						return ReturnSelected();
					}

					// A normal move reserves the destination cell before target choice.
					Map.SetMoveLocationToContained(player.Destination, Info.Current.Position, Info.Current);
				}
				MechComplete( Info.Current );

				return ReturnTarget();
			}

			// Not committed yet, so the phase repeats next frame.
			return ReturnDestination();
		}
	}

	public class Player1ChooseDestination : ChooseDestination
	{
		public override void initForGame()
		{
			player = Player.getPlayer1();
			base.initForGame();
		}
	}

	public class Player2ChooseDestination : ChooseDestination
	{
		public override void initForGame()
		{
			player = Player.getPlayer2();
			base.initForGame();
		}

		protected override Phase.EPhase ReturnSelected() { return EPhase.ePlayer2ChooseSelected; }
		protected override Phase.EPhase ReturnTarget() { return EPhase.ePlayer2ChooseTarget; }
		protected override Phase.EPhase ReturnDestination() { return EPhase.ePlayer2ChooseDestination; }
	}

	/// <summary>
	/// Polls player.ProcessTarget until committed, then pushes attack and torso-rotation states. A
	/// Back request instead undoes the mech's move and returns to selection with
	/// ChooseSelected.back set.
	/// </summary>
	public class ChooseTarget : Phase
	{
		public override void initForGame()
		{
			base.initForGame();
			description = player.ChooseTargetDescription;
		}

		protected virtual Phase.EPhase ReturnChooseSelected() { return EPhase.ePlayer1ChooseSelected; }
		protected virtual Phase.EPhase ReturnChooseTarget() { return EPhase.ePlayer1ChooseTarget; }

		public override void Init()
		{
			player.InitAttack();
		}
		public override void Deinit()
		{
			player.DeinitAttack();
		}
		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			if ( player.Back )
			{
				player.Back = false;
				ChooseSelected.back = true;
				player.addBackNetworkPacket( (Mech)Info.Current );
				// Removes the mech's map entries and re-marks only its current position, dropping
				// the destination reserved in ChooseDestination.
				Map.RemoveFromMap( Info.Current );
				Map.SetContained( Info.Current.Position, Map.Element.EContained.eMech, Info.Current, true );
				Info.Current.SetSelected(false);
				return ReturnChooseSelected();
			}
			else if (player.ProcessTarget( (Mech)Info.Current ))
			{
				player.addNetworkPacket( (Mech)Info.Current );

				if (player.Target != null)
				{
					// The attack state is only pushed when the mech has active weapons; the torso
					// still turns toward the target either way.
					if (Info.Current.ActiveWeapons.Count > 0)
					{
						Info.Current.AI.FiredThisPhase = true;
						Info.Current.AI.PushState( new State_AttackTarget( Info.Current, player.Target ) );
					}
					Info.Current.AI.PushState( new State_RotateToTarget( Info.Current, player.Target, Mech.EModelIndex.eTorso ) );
				}
				else
				{
					// With no target, FiredThisPhase is cleared and the torso returns to model
					// rotation 0.
					Info.Current.AI.FiredThisPhase = false;
					Info.Current.AI.PushState( new State_RotateToModel( Info.Current, 0, Mech.EModelIndex.eTorso ) );
				}

				Info.Current.SetSelected(false);
				return ReturnChooseSelected();
			}

			return ReturnChooseTarget();
		}
	}

	public class Player1ChooseTarget : ChooseTarget
	{
		public override void initForGame()
		{
			player = Player.getPlayer1();
			base.initForGame();
		}
	}
	public class Player2ChooseTarget : ChooseTarget
	{
		public override void initForGame()
		{
			player = Player.getPlayer2();
			base.initForGame();
		}

		protected override Phase.EPhase ReturnChooseSelected() { return EPhase.ePlayer2ChooseSelected; }
		protected override Phase.EPhase ReturnChooseTarget() { return EPhase.ePlayer2ChooseTarget; }
	}

	/// <summary>
	/// Holds until resolution goes quiet, then moves to eReplay. Online, that quiet state must also
	/// last for waitTimeout seconds without interruption.
	/// </summary>
	public class WaitForComplete : Phase
	{
		private float waitTimer = 0.0f;
		private float waitTimeout = 2.0f;

		void resetTimer()
		{
			waitTimer = waitTimeout;
		}

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			foreach ( Object obj in Objects.instance.ObjectList )
			{
				bool hasAI = obj.AI != null;
				
				// Any AI whose state stack holds other than exactly one state counts as busy, as
				// does any weapon object still in the list. Either one restarts the timer.
				if ( hasAI && obj.AI.States.Count != 1 )
				{
					resetTimer();
					return EPhase.eWaitForComplete;
				}
				else if ( obj.HasType( Object.EType.eWeapon ) )
				{
					resetTimer();
					return EPhase.eWaitForComplete;
				}
			}

			if (!Log.instance.Complete())
			{
				resetTimer();
				return EPhase.eWaitForComplete;
			}

			if (Bits.Active())
			{
				resetTimer();
				return EPhase.eWaitForComplete;
			}

			if (Online.instance.WaitForComplete())
			{
				resetTimer();
				return EPhase.eWaitForComplete;
			}

			// The quiet countdown is only applied when online; offline moves to eReplay as soon as
			// nothing is busy.
			if (Online.instance.ShouldProcess())
			{
				waitTimer -= Info.Time;
				if (waitTimer > 0.0f)
				{
					return EPhase.eWaitForComplete;
				}
			}

			if (Debug.instance.Desync)
				Debug.instance.AddDesyncLog( "to eReplay\n" );

			return EPhase.eReplay;
		}

		public override bool DisplayReinforcements() { return false; }

		public override float Time() { return 1.0f; }

		public override void Init()
		{
			InitiativeGui.instance.Active = true;
			// The wait starts full on entry, and the camera tracks the first object in the list.
			waitTimer = waitTimeout;
			Camera.MainCamera.TrackAction( (Object)Objects.instance.ObjectList[0] );
		}
	}

	/// <summary>
	/// Waits for key input after resolution. Space continues; digits or F-keys rerun the turn
	/// following one mech, and G or F rerun it globally. A rerun restores the snapshot and returns
	/// eWaitForComplete, which leads back here, so the turn can be replayed any number of times.
	/// </summary>
	public class Replay : Phase
	{
		public override void initForGame()
		{
			base.initForGame();
			// Cleared first, so repeated games do not add the guis twice.
			mechGuis.Clear();
			mechGuis.Add( MechViewGui.instance );
			mechGuis.Add( PilotGui.instance );
			mechGuis.Add( ReplayStatsGui.instance);
			mechGuis.Add( MechGui.instance );
		}
		public override void Init()
		{
			base.Init ();
			Object.RenderSelectedIndexes = true;
		}
		public override void Deinit()
		{
			base.Deinit ();
			Object.RenderSelectedIndexes = false;
		}
		private bool replay = false;
		private bool cont = false;
		private bool global = false;
		private int index = -1;
		
		public override void KeyDown( System.Windows.Forms.Keys key )
		{
			// D1 to D9 map to indices 0 to 8 and F1 to F12 to 0 to 11; for example D3 gives 2. A
			// replay is only requested when that index exists in the snapshot list.
			if ((int)key >= (int)Keys.D1 &&
					(int)key <= (int)Keys.D9)
			{
				index = (int)key - (int)Keys.D1;
				if (GetNthMech( index, true ) != null)
					replay = true;
			}
			else if ((int)key >= (int)Keys.F1 &&
					  (int)key <= (int)Keys.F12)
			{
				index = (int)key - (int)Keys.F1;
				if (null != GetNthMech( index, true ))
				{
					replay = true;
				}	
			}
			else
			{
			switch (key)
			{
				case Keys.Space :
					Gui.PlaySound( Gui.ESounds.eClick );
					cont = true;
					break;
				// G and F both request a global replay.
				case Keys.G :
					global = true;
					replay = true;
					break;
				case Keys.F :
					global = true;
					replay = true;
					break;
				}	
			}
		}
		private void Reset()
		{
			replay = false;
			global = false;
			cont = false;
		}

		public override bool DisplayReinforcements() { return false; }

		/// <summary>
		/// In multiplayer every mech is kept; otherwise only home-clan mechs are kept. Order is
		/// preserved, so the position here matches GetNthMech and the numbers drawn in Render.
		/// </summary>
		public static System.Collections.ArrayList getValidMechs( System.Collections.ArrayList original )
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList( original.Count );
			foreach (Object obj in original)
			{
				if (obj.HasType( Object.EType.eMech ))
				{
					bool valid =		Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer ||
										obj.Clan == Scenario.instance.HomeClan;

					if (valid)
					{
						list.Add( obj );
					}
				}
			}
			return list;
		}
		
		public override void Render( Microsoft.DirectX.Direct3D.Device device )
		{
			// Hide on mp.
			if (Online.instance.ShouldProcess())
				return;

			description = "replay. choose one of the following:";

			Gui.ScreenTemplate.Text text = gui.GetText("description");
			// Rows are spaced at 0.8 of the text height. The first option sits 1.5 row heights
			// below the description's position.
			float itemHeight = text.size.Y * 0.8f;
			float height = text.position.Y + itemHeight + itemHeight *0.5f;

			Gui.Pane pane = gui.CreatePane("menuback");
			pane.position.Y = height;
			GraphicsFont.instance.DrawTextScaled( gui.ToFont(text.position.X), gui.ToFont(height), 0.0f, text.size.X, text.size.Y, text.colour, "space: continue" );
			height += itemHeight;

			pane = gui.CreatePane("menuback");
			pane.position.Y = height;
			GraphicsFont.instance.DrawTextScaled( gui.ToFont(text.position.X), gui.ToFont(height), 0.0f, text.size.X, text.size.Y, text.colour, "g: global" );
			height += itemHeight;
			
			System.Collections.ArrayList mechs = getValidMechs( Objects.instance.ObjectListCopy );
			int count = 1;

			foreach (Object mech in mechs)
			{
				Mech.MechTemplate template = ((Mech)mech).Template;
				
				pane = gui.CreatePane("menuback");
				pane.position.Y = height;

				System.Drawing.Color colour;
				if (Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer)
				{
					colour = mech.Clan.Color;
				}
				else
				{
					colour = text.colour;
				}
				System.Drawing.Color indexColour;
				// SelectedIndex is the degree value set in Player2Stop; -1, set after replay
				// completes, falls back to the name colour.
				if (((Mech)mech).SelectedIndex >= 0)
				{
					indexColour = RenderUtils.instance.GetColor( ((Mech)mech).SelectedIndex );
				}
				else
				{
					indexColour = colour;
				}

				pane = gui.CreatePane("replaydot");
				pane.position.Y = height;
				pane.SetColour( indexColour.ToArgb() );

				float xpos = gui.ToFont( text.position.X );
				// Numbers from 10 upward are shifted left by a quarter of the text width to fit
				// the dot.
				if (count > 9)
					xpos -= text.size.X * 0.25f;
				GraphicsFont.instance.DrawTextScaled( xpos, gui.ToFont(height), 0.0f, text.size.X, text.size.Y, System.Drawing.Color.Black, count.ToString() );

				string str = " " + template.name; // put a holding space to give it an italic-esqe outlook 

				GraphicsFont.instance.DrawTextScaled( gui.ToFont(text.position.X)+(text.size.X), gui.ToFont(height), 0.0f, text.size.X, text.size.Y, colour, str );
				count++;
				height += itemHeight;
			}

			base.Render( device );
		}

		/// <summary>
		/// Uses the same filter as getValidMechs over either the snapshot or the live list. KeyDown
		/// checks the snapshot, and Process looks up the live list after RestoreList.
		/// </summary>
		private Object GetNthMech( int index, bool copy )
		{
			System.Collections.ArrayList original = Objects.instance.ObjectList;
			if (copy)
				original = Objects.instance.ObjectListCopy;

			int count = 0;
			foreach (Object obj in original)
			{
				if (obj.HasType( Object.EType.eMech ))
				{
					if (obj.Clan == Scenario.instance.HomeClan ||
						Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer)
					{
						if (count == index)
							return obj;

						count++;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Tears down all replay display state and clears every mech's SelectedIndex, so the next
		/// Render falls back to plain colours.
		/// </summary>
		private void Complete()
		{
			activateMechGuis( false, null );
			InitiativeGui.instance.Active = false;
			MechGui.instance.HeatDisplayType = MechGui.EHeatDisplayType.eDisplay;
			Reset();
			Log.instance.Active = false;
			Camera.MainCamera.SetObjectForReplay( null );
			Camera.MainCamera.TrackAction( null );
			Map.TheWorld.ClearHighlight();
			Camera.MainCamera.CaptureAction = false;
			Camera.MainCamera.NoRotate = true;
			foreach ( Mech mech in Mech.Mechs)
			{
				mech.SelectedIndex = -1;
			}
		}

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			// Online games never replay interactively; they continue at once.
			if (Online.instance.ShouldProcess())
			{
				cont = true;
			}
			
			if (global::dx.Form1.Soak || cont)
			{
				Complete();

				// Reinforcements are only chosen when TimeTillReinforcements returns exactly 1.0f;
				// otherwise it goes straight to heat selection.
				if (Scenario.instance.TimeTillReinforcements() == 1.0f)
				{
					return EPhase.eChooseReinforcements;
				}
				return EPhase.ePlayer1ChooseSelectedForHeat;
			}
			else if (replay)
			{
				activateMechGuis( false, null );
				MechGui.instance.HeatDisplayType = MechGui.EHeatDisplayType.eDisplay;

				// Restores the snapshot list, log and Rand, and clears trails, dots, bits and
				// stats, so the rerun starts from the saved state.
				Objects.instance.RestoreList();

				Log.instance.Active = true;
				Log.instance.Restore();

				Trail.InitPhase();
				Dots.Init();
				Bits.Init();
				
				ReplayStatsGui.instance.ClearItems();

				if (global)
				{
					Camera.MainCamera.SetObjectForReplay( null );
					Camera.MainCamera.CaptureAction = true;
				}
				else
				{
					Object mech = GetNthMech( index, false );
					activateMechGuis( true, mech );
					MechGui.instance.WeaponStage = false;
					MechGui.instance.MovementStage = false;
					MechGui.instance.HeatDisplayType = MechGui.EHeatDisplayType.eNone;
					Camera.MainCamera.TrackAction( null );
					Camera.MainCamera.CaptureAction = false;
					Camera.MainCamera.SetObjectForReplay( mech );
				}

				Reset();
				Rand.Restore();
				return EPhase.eWaitForComplete;
			}

			return EPhase.eReplay;
		}
	}

	/// <summary>
	/// Asks the scenario for a reinforcement position. An Empty vector ends reinforcements;
	/// otherwise the camera is pointed there, a Ship is added at height 3, and the view phase
	/// follows.
	/// </summary>
	public class ChooseReinforcements : Phase
	{
		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			// The base result is ignored; it only runs the default hook.
			base.Process( ref Info );
			Microsoft.DirectX.Vector3 pos = Scenario.instance.GetNextReinforcementPosition(0);

			if (pos == Vector3.Empty)
			{
				Camera.MainCamera.CaptureReinforcement = false;
				return EPhase.ePlayer1ChooseSelectedForHeat;
			}

			Camera.MainCamera.ReinforcementPosition = pos;
			Camera.MainCamera.CaptureReinforcement = true;

			Ship ship = new Ship();

			pos.Y = 3;
			ship.Position = pos;
			Objects.instance.ObjectList.Add( ship );

			return EPhase.eViewReinforcements;
		}
	}

	public class ViewReinforcements : Phase
	{
		/// <summary>
		/// Each reinforcement is shown for 10 seconds. The timer is reset before returning so the
		/// next one gets the full time.
		/// </summary>
		private float timeOut = 10.0f;

		public override Phase.EPhase Process( ref PhaseInfo Info )
		{
			base.Process( ref Info );
			timeOut -= Info.Time;
			if (timeOut <= 0)
			{
				timeOut = 10;
				return EPhase.eChooseReinforcements;
			}
			return EPhase.eViewReinforcements;
		}

		public override bool DisplayReinforcements() { return false; }

		public override float Time() { return 1.0f; }
	}

	/// <summary>
	/// Reuses player1's selection walk with the heat camera. Each selected mech has its heat
	/// calculated and shown before ePlayer1CalculateHeat, and once the last mech is done it moves
	/// to player2's heat selection.
	/// </summary>
	public class Player1ChooseSelectedForHeat : Player1ChooseSelected
	{
		public Player1ChooseSelectedForHeat()
		{
			HeatPhase = true;
			SetCameraBehind = false;
		}
		protected override Phase.EPhase Continue()
		{
			Mech mech = (Mech)Objects.instance.GetSelectedMech();
			mech.CalculateHeat();

			MechGui.instance.HeatDisplayType = MechGui.EHeatDisplayType.eCalculate;

			return EPhase.ePlayer1CalculateHeat;
		}
		/// <summary>
		/// Overrides the inherited ePlayer1Stop, so heat selection never re-enters movement.
		/// </summary>
		protected override Phase.EPhase Complete() { return EPhase.ePlayer2ChooseSelectedForHeat; }
	}
	public class Player2ChooseSelectedForHeat : Player2ChooseSelected
	{
		public Player2ChooseSelectedForHeat()
		{
			HeatPhase = true;
			SetCameraBehind = false;
		}
		protected override Phase.EPhase Continue()
		{

			Mech mech = (Mech)Objects.instance.GetSelectedMech();
			mech.CalculateHeat();

			MechGui.instance.HeatDisplayType = MechGui.EHeatDisplayType.eCalculate;

			return EPhase.ePlayer2CalculateHeat; 
		}
		/// <summary>
		/// Ends the turn and re-enables camera rotation, which Replay.Complete switched off.
		/// </summary>
		protected override Phase.EPhase Complete()
		{
			Camera.MainCamera.NoRotate = false;
			return EPhase.eEndOfPhase;
		}
	}

}
