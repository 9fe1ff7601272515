/*
 * Base class for one side of a game. It keeps a static player list, whose entries 0 and 1 are
 * players one and two, plus static slots for the local and the other player. Each player holds a
 * clan, a scenario player type, an initiative, and the target, destination and angle chosen for
 * its current mech. Its virtual hooks make up the phase steps: the bool methods report whether a
 * step is finished or allowed. By default Start and Stop finish at once, while ProcessMove,
 * ProcessTarget and StandingUp return false.
 */
namespace EvreRa
{
	using System;
	using System.Collections;
	using Microsoft.DirectX;

	/// <summary>
	/// Summary description for Player.
	/// </summary>
	public class Player
	{
		public static ArrayList Players = new ArrayList(2);

		/// <summary>
		/// Requires at least one registered player; getPlayer2 requires two.
		/// </summary>
		public static Player getPlayer1()
		{
			return (Player)Player.Players[0];
		}

		public static Player getPlayer2()
		{
			return (Player)Player.Players[1];
		}

		/// <summary>
		/// Compares clans by reference and returns the first player with that clan, or null.
		/// </summary>
		public static Player getPlayer(Clan clan)
		{
			foreach(Player player in Player.Players)
			{
				if (clan == player.Clan)
				{
					return player;
				}
			}
			return null;
		}

		private static Player localPlayer = null;
		public static Player LocalPlayer
		{
			get
			{
				return localPlayer;
			}
			set
			{
				localPlayer = value;
			}
		}

		private static Player otherPlayer = null;
		public static Player OtherPlayer
		{
			get
			{
				return otherPlayer;
			}
			set
			{
				otherPlayer = value;
			}
		}
		private Clan clan = null;
		private Scenario.PlayerType playerType = null;

		public enum EInitiative
		{
			eFirst,
			eSecond
		};
		private Player.EInitiative initiative = Player.EInitiative.eFirst;

		/// <summary>
		/// Filled in by subclasses while choosing a move and a target, and exposed read-only below.
		/// </summary>
		protected Object target = null;
		protected Vector3 destination = Vector3.Empty;
		protected float destinationAngle = 0;
		protected bool skip = false;
		protected bool back = false;
		
		public Player(Clan cln, Scenario.PlayerType type)
		{
			clan = cln;
			playerType = type;
		}

		public EInitiative Initiative
		{
			set
			{
				initiative = value;
			}
			get
			{
				return initiative;
			}
		}

		public virtual void addNetworkPacket(Mech mech)
		{
		}

		public virtual void addBackNetworkPacket(Mech mech)
		{
		}

		public virtual void decodeNetworkPacket(Network.Packet packet)
		{
		}

		public virtual void KeyDown(System.Windows.Forms.Keys key)
		{
		}

		public virtual void SetDestination(Vector3 Position, float Angle)
		{
		}

		public virtual void SetObject(Object obj)
		{
		}

		public virtual void InitStart()
		{
		}

		public virtual bool Start(float time)
		{
			return true;
		}

		public virtual void InitStop()
		{
		}

		public virtual bool Stop(float time)
		{
			return true;
		}

		public virtual bool StandingUp(Mech mech)
		{
			return false;
		}

		public virtual bool Jumping(Mech mech)
		{
			return false;
		}

		public virtual bool isRunning(Mech mech)
		{
			return false;
		}

		#region chooseMove
		public virtual bool ProcessMove(Mech mech, float time)
		{
			return false;
		}

		/// <summary>
		/// Defaults to the mech's last path length, the same value ComputerPlayer records in
		/// MovedThisPhase.
		/// </summary>
		public virtual float GetPathLength(Mech mech)
		{
			return mech.LastPathLength();
		}
		#endregion

		#region chooseTarget
		public virtual bool ProcessTarget(Mech mech)
		{
			return false;
		}
		#endregion

		/// <summary>
		/// Shows the mech view, mech and pilot panels for this mech, with heat in eDisplay mode,
		/// and returns true. ComputerPlayer allows this only in the heat phase.
		/// </summary>
		public virtual bool InitSelected(Mech mech, bool heatPhase)
		{
			MechViewGui.instance.Active = true;
			MechViewGui.instance.Target = mech;

			MechGui.instance.Active = true;
			MechGui.instance.Target = mech;
			MechGui.instance.HeatDisplayType = MechGui.EHeatDisplayType.eDisplay;

			PilotGui.instance.Active = true;
			PilotGui.instance.Target = mech;

			return true;
		}

		public virtual void DeinitSelected()
		{
		}

		public virtual void InitMove()
		{
		}

		public virtual void DeinitMove()
		{
		}

		public virtual void InitAttack()
		{
		}

		public virtual void DeinitAttack()
		{
		}

		public Clan Clan
		{
			get
			{
				return clan;
			}
			set
			{
				clan = value;
			}
		}

		public Scenario.PlayerType PlayerType
		{
			get
			{
				return playerType;
			}
			set
			{
				playerType = value;
			}
		}

		public bool Skip
		{
			get
			{
				return skip;
			}
			set
			{
				skip = value;
			}
		}

		public bool Back
		{
			get
			{
				return back;
			}
			set
			{
				back = value;
			}
		}

		public Vector3 Destination
		{
			get
			{
				return destination;
			}
		}

		public float DestinationAngle
		{
			get
			{
				return destinationAngle;
			}
		}

		public Object Target
		{
			get
			{
				return target;
			}
		}

		public virtual string ChooseDestinationDescription
		{
			get
			{
				return "";
			}			
		}

		public virtual string ChooseTargetDescription
		{
			get
			{
				return "";
			}			
		}
	}
}
