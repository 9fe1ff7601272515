/*
 * Sets up and runs a battle from a named scenario container. InitFrom builds the map, creates or
 * loads the mechs, creates the players and pilots, and resets time and the victory flags. Finished
 * is then called each turn to test the end conditions, advance time and bring in the mechs whose
 * timeout matches the new time. Random scenarios, where randomTons is non-zero, build a map sized
 * from the tonnage and fill both teams at run time. The player types set the colour of each side's
 * mechs.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace EvreRa
{
	public partial class Scenario
	{
		public static Scenario instance = new Scenario();
		public class WorldType
		{
			public string name;
			public Color baseColor;
			public float lightWoodsDensity;
			public float heavyWoodsDensity;
			public float waterDensity;
			public bool randomPick;
		}
		public class PlayerType
		{
			public string name;
			public Vector3 color;
			public bool home;
		}
		public class Item
		{
			public string type = "";
			public Vector3 position = Vector3.Empty;
			public string clan = "";
			public float angle = 0.0f;
			public float timeout = 0.0f;
			public int id = -1;
			public bool theTarget = false;
		}
		public class Container
		{
			public ArrayList items = new ArrayList(32); 
			public string name = "";
			public string description = "";
			public string map = "";
			public string homeClan = "";
			public string otherClan = "";
			public string worldType = "";
			public float time = 0.0f;
			public int randomTons = 0;
		}
		private ArrayList items = new ArrayList(32);
		public ArrayList Items
		{
			set { items = value; }
			get { return items; }
		}
		private ArrayList player1Choice=new ArrayList(6);
		public ArrayList Player1Choice
		{
			set { player1Choice = value; }
			get { return player1Choice; }
		}
		private ArrayList player2Choice=new ArrayList(6);
		public ArrayList Player2Choice
		{
			set { player2Choice = value; }
			get { return player2Choice; }
		}
		private ArrayList worldTypes = new ArrayList(8);
		public ArrayList WorldTypes
		{
			set { worldTypes = value; }
			get { return worldTypes; }
		}
		private ArrayList playerTypes = new ArrayList(8);
		public ArrayList PlayerTypes
		{
			set { playerTypes = value; }
			get { return playerTypes; }
		}
		private Container current = null;
		private WorldType currentWorldType = null;
		public string Win
		{
			// Gives "win" or "lose" from the win field that Finished sets.
			get { if (win) { return "win"; } return "lose"; }
		}
		private Clan homeClan = null;
		public Clan HomeClan
		{
			set { homeClan = value; }
			get { return homeClan; }
		}
		public WorldType CurrentWorldType
		{
			set { currentWorldType = value; }
			get { return currentWorldType; }
		}
		private float time = 0.0f;
		public float Time
		{
			set { time = value; }
			get { return time; }
		}
		public Clan Player1 
		{
			// Resolves the clan through Clan.getClan on every read, so current must already be set
			// by InitFrom.
			get { return Clan.getClan(current.homeClan); }
		}
		public enum EGameType
		{
			eSinglePlayer,
			eMultiPlayer,
			eCampaign
		}
		private EGameType gameType = EGameType.eSinglePlayer;
		public EGameType GameType
		{
			set { gameType = value; }
			get { return gameType; }
		}
		public enum EChoiceType
		{
			eRandom,
			eSelected
		}
		private EChoiceType choiceType = EChoiceType.eRandom;
		public EChoiceType ChoiceType
		{
			set { choiceType = value; }
			get { return choiceType; }
		}
		/// <summary>
		/// A random scenario keeps its opponent in otherClan. Otherwise the first item whose clan
		/// differs from the home clan names the opponent, and the result is null when every item
		/// belongs to the home clan.
		/// </summary>
		public Clan Player2 
		{
			get
			{
				if (current.randomTons != 0)
				{
					return Clan.getClan(current.otherClan);
				}
				foreach (Item itm in current.items)
				{
					if (itm.clan != current.homeClan)
					{
						return Clan.getClan(itm.clan);
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the smallest time left until a scheduled item arrives, or float.MaxValue when
		/// none is pending. At time 3, items due at 5 and 8 give 2. Items with a timeout of 0 are
		/// part of the starting force and are skipped.
		/// </summary>
		public float TimeTillReinforcements()
		{
			float reinforce = float.MaxValue;
			foreach (Item itm in current.items)
			{
				if (itm.timeout > 0.0f && time < itm.timeout)
				{
					if ((itm.timeout - time) < reinforce)
					{
						reinforce = itm.timeout - time;
					}
				}
			}
			return reinforce;
		}
		/// <summary>
		/// Counts only items due exactly one time step from now and returns the position of the
		/// index-th such item. When fewer items match, it returns Vector3.Empty.
		/// </summary>
		public Vector3 GetNextReinforcementPosition(int index)
		{
			int currentIndex = 0;
			foreach (Item itm in current.items)
			{
				if (itm.timeout == time + 1.0f)
				{
					if (currentIndex == index)
					{
						return itm.position;
					}
					else
					{
						++currentIndex;
					}
				}
			}
			return Vector3.Empty;
		}
		private Container GetContainer(string name)
		{
			foreach (Container cont in items)
			{
				if (cont.name == name)
				{
					return cont;
				}
			}
			return null;
		}
		private void createRandomMap()
		{
			if (currentWorldType == null)
			{
				currentWorldType = getWorldType("Random");
			}
			// Map size grows with the tonnage. A randomTons of 450 gives tons = 10, so the width
			// is 10 plus a draw between 7.5 and 10, and the length is 8 plus a draw between 2.5
			// and 10.
			float tons = current.randomTons / 45.0f;
			int width = 10 + (int)Rand.Float("randomMapSize1",tons * 0.75f, tons);
			int length = 8 + (int)Rand.Float("randomMapSize1",tons * 0.25f, tons);
			Map.Init(length, width);
		}
		private int homePlayerIndex = 0;
		public int HomePlayerIndex
		{
			set { homePlayerIndex = value; }
		}
		private int otherPlayerIndex = 0;
		public int OtherPlayerIndex
		{
			set { otherPlayerIndex = value; }
		}
		public PlayerType getHomePlayerType()
		{
			return (PlayerType)playerTypes[homePlayerIndex];
		}
		public PlayerType getOtherPlayerType()
		{
			return (PlayerType)playerTypes[otherPlayerIndex];
		}
		public void randomisePlayerTypeIndex(bool home)
		{
			ArrayList listOfIndex = new ArrayList(playerTypes.Count);
			int index = 0;
			foreach (PlayerType player in playerTypes)
			{
				if (player.home == home)
				{
					listOfIndex.Add(index);
				}
				++ index;
			}
			// Maps a draw onto the matching indices by rounding. With three matching player types,
			// r × 2 rounds to 0, 1 or 2.
			int i = (int)Math.Round(Rand.Float("randomplayer") * (listOfIndex.Count - 1));
			if (home)
			{
				homePlayerIndex = (int)listOfIndex[i];
			}
			else
			{
				otherPlayerIndex = (int)listOfIndex[i];
			}
		}
		public Vector3 getHomeColor()
		{
			return getHomePlayerType().color;
		}
		public Vector3 getOtherColor()
		{
			return getOtherPlayerType().color;
		}
		/// <summary>
		/// Places the chosen templates in a row, centred on the map width. For example, a width of
		/// 20 and 4 templates give columns 8 to 11. Templates are placed in random order, and each
		/// is removed from the list passed in, which leaves that list empty. The map must be
		/// initialised first, because Map.Width and Map.Length are read here.
		/// </summary>
		private void loadChoice(ArrayList templates, string clan, bool home)
		{
			int row = 0;
			if (!home)
			{
				// Home mechs start on the first row and the other side on the last, with the angle
				// set so the two sides face each other.
				row = Map.Length - 1;
			}
			int col = (Map.Width / 2) - (templates.Count / 2);
			while (templates.Count > 0)
			{
				int selected = (int)(Rand.Float("randomTons2") * templates.Count);
				// A draw of exactly 1.0 gives an index equal to the count, so that pass places
				// nothing and the loop draws again.
				if (selected < templates.Count)
				{
					Mech.MechTemplate template = (Mech.MechTemplate)templates[selected];
					Item item = new Item();
					item.type = template.name;
					item.clan = clan;
					item.position.X = col;
					item.position.Y = 0;
					item.position.Z = row;
					if (home)
					{
						item.angle = 0.0f;
					}
					else
					{
						item.angle = (float)Math.PI;
					}
					current.items.Add(item);
					templates.RemoveAt(selected);
					++col;
				}
			}
		}
		private string setupOtherClan()
		{
			// Draws clans until one differs from the home clan, and stores it as the opponent.
			do 
			{
				Clan clan = Clan.getRandomClan();
				current.otherClan = clan.Name;
			} while (current.otherClan == current.homeClan);
			return current.otherClan;
		}
		private WorldType getWorldType(string name)
		{
			if (name == "Random")
			{
				ArrayList worlds = new ArrayList(worldTypes.Count);
				foreach (WorldType type in worldTypes)
				{
					if (type.randomPick)
					{
						worlds.Add(type);
					}
				}
				// Scales the draw by count + 1 and then wraps it. With 3 candidates and a draw of
				// 0.9, 3.6 truncates to 3, which wraps to index 0.
				int index = (int)((worlds.Count + 1) * Rand.Float("randomWorldType"));
				index %= worlds.Count;
				return (WorldType)worlds[index];
			}
			foreach (WorldType type in worldTypes)
			{
				if (type.name == name)
				{
					return type;
				}
			}
			// A name that matches no world type falls back to the first world type.
			return (WorldType)worldTypes[0];
		}
		private void LoadWorld()
		{
			if (current.randomTons > 0)
			{
				createRandomMap();
			}
			else
			{
				Map.Init(current.map);
			}
			World.instance.Initialise();
			Objects.instance.ObjectList.Add(World.instance);
		}
		public Material getPlayerColor(int index)
		{
			PlayerType playerType = (PlayerType)instance.PlayerTypes[index];
			return getPlayerColor(playerType);
		}
		private Material getPlayerColor(PlayerType playerType)
		{
			// Builds a full-strength diffuse colour and a dimmer ambient colour from the 0-to-1
			// components. A colour of (1, 0.5, 0) gives a diffuse of (255, 127, 0) and an ambient
			// of (100, 50, 0). The components must stay within 0 to 1, because Color.FromArgb
			// rejects values above 255.
			Color light = Color.FromArgb((int)(playerType.color.X * 255.0f),
				(int)(playerType.color.Y * 255.0f),
				(int)(playerType.color.Z * 255.0f));
			Color dark = Color.FromArgb((int)(playerType.color.X * 100.0f),
				(int)(playerType.color.Y * 100.0f),
				(int)(playerType.color.Z * 100.0f));
			
			return new Material() 
			{
				Diffuse = light,
				Ambient = dark,
			};
		}
		/// <summary>
		/// Builds a mech from the item's template, turns its legs and torso to the item's angle,
		/// and places it on the hex map at ground height. It colours every model with its side's
		/// player type. The mech goes into either the new-object list or the live list, and is then
		/// registered in its map cell. An item marked as the target switches on the target victory
		/// rule for that item's clan.
		/// </summary>
		public Mech LoadObject(Item item, bool newObj)
		{
			Mech obj = new Mech();
			obj.CopyFromTemplate(item.type);
			obj.TheTarget = item.theTarget;
			obj.Clan = Clan.getClan(item.clan);
			obj.SetOrient(item.angle, Mech.EModelIndex.eLeftLeg);
			obj.SetOrient(item.angle, Mech.EModelIndex.eRightLeg);
			obj.SetOrient(item.angle, Mech.EModelIndex.eTorso);
			PlayerType playerType = getHomePlayerType();
			if (item.clan != current.homeClan)
			{
				playerType = getOtherPlayerType();
			}
			Vector3 pos = Map.convertToHexagons(item.position);
			pos.Y = Map.getHeightAt(pos);
			obj.Position = pos;
			obj.initForGame();
			Material mat = getPlayerColor(playerType);
			foreach (Model model in obj.ModelList)
			{
				model.material = mat;
				model.useMaterial = true;
			}
			obj.Clan.Color = mat.Diffuse;
			if (newObj)
			{
				Objects.instance.ObjectNewList.Add(obj);
			}
			else
			{
				Objects.instance.ObjectList.Add(obj);
			}
			Map.SetContained(obj.Position, Map.Element.EContained.eMech, obj, true);
			if (item.theTarget)
			{
				target = true;
				targetClan = Clan.getClan(item.clan);
			}
			return obj;
		}
		public void InitForFullReplay()
		{
		}
		/// <summary>
		/// Loads only the items whose timeout equals t. A replay restores each saved ID onto the
		/// new object; otherwise the new object's ID is written back into the item for later
		/// replays.
		/// </summary>
		private void LoadObjects(float t, bool newObj, bool replay)
		{
			foreach (Item item in current.items)
			{
				if (item.timeout == t)
				{
					Object obj = LoadObject(item, newObj);
					if (replay)
					{
						obj.ID = item.id;
					}
					else
					{
						item.id = obj.ID;
					}
				}
			}
		}
		private void CreatePilots()
		{
			foreach (Mech mech in Mech.Mechs)
			{
				mech.createPilot();
			}
		}
		private void InitPlayers()
		{
			// Player list entry 0 controls Player2's clan and entry 1 controls Player1's clan. In
			// single-player, the computer takes Player2 and the human takes Player1. In an online
			// game, the host plays Player1 locally and the other machine's player is remote. In
			// Soak mode, the second entry becomes a computer player that controls Player1's clan.
			Player.Players.Clear();
			Player player1 = null;
			Player player2 = null;
			PlayerType playerType1 = getHomePlayerType(); 
			PlayerType playerType2 = getOtherPlayerType(); 
			switch (gameType)
			{
				case EGameType.eSinglePlayer:
					player1 = new ComputerPlayer(Player2, playerType2);
					player2 = new HumanPlayer(Player1, playerType1);
					break;
				case EGameType.eMultiPlayer:
					if (Online.instance.ShouldProcess())
					{
						if (Online.instance.GameType == Online.EType.eHost)
						{
							player1 = new HumanPlayer(Player1, playerType1);
							player2 = new OnlinePlayer(Player2, playerType2);
							Player.LocalPlayer = player1;
							Player.OtherPlayer = player2;
						}
						else
						{
							player1 = new OnlinePlayer(Player1, playerType1);
							player2 = new HumanPlayer(Player2, playerType2);
							Player.LocalPlayer = player2;
							Player.OtherPlayer = player1;
						}
					}
					else
					{
						player1 = new HumanPlayer(Player1, playerType1);
						player2 = new HumanPlayer(Player2, playerType2);
					}
					break;
			}
			if (dx.Form1.Soak)
			{
				player2 = new ComputerPlayer(Player1, playerType1);
			}
			Player.Players.Add(player1);
			Player.Players.Add(player2);
			// Player order also depends on DamageThisPhase, which a battle left part-way keeps, so
			// each battle starts from none and the first order is the coin toss.
			Player1.DamageThisPhase = 0;
			Player2.DamageThisPhase = 0;
			CalculatePlayerOrder();
		}

		public void Deinit()
		{
			currentWorldType = null;
		}
		/// <summary>
		/// The order of steps matters. The map must exist before loadChoice reads its size. Mechs
		/// must be loaded before the players, the scene and the pilots are set up. Initial items
		/// have a timeout of 0 and are loaded first; later timeouts arrive through Finished.
		/// </summary>
		public void InitFrom(string name, string worldType)
		{
			current = GetContainer(name);
			Trail.InitPhase();
			Dots.Init();
			Bits.Init();
			Camera.MainCamera.Init();
			Objects.instance.clearAllLists();
			Names.instance.initForGame();

			homeClan = Clan.getClan(current.homeClan);
			setupOtherClan();
			time = 0.0f;
			timed = current.time > 0.0f;
			target = false;
			currentWorldType = getWorldType(worldType);
			LoadWorld();
			if (current.randomTons > 0)
			{
				// A random scenario rebuilds its item list on every start, so items from an
				// earlier run are dropped.
				current.items.Clear();
				if (gameType == EGameType.eSinglePlayer)
				{
					if (choiceType == EChoiceType.eRandom)
					{
						createRandomTeam(true);
					}
					else
					{
						loadChoice(player1Choice, current.homeClan, true);
					}
					createRandomTeam(false);
				}
				else
				{
					if (choiceType == EChoiceType.eRandom)
					{
						createRandomTeam(true);
						createRandomTeam(false);
					}
					else
					{
						loadChoice(player1Choice, current.homeClan, true);
						loadChoice(player2Choice, current.otherClan, false);
					}
				}
			}
			else 
			{
				homePlayerIndex = 0;
				// A scenario with a fixed map uses the first player type for the home side and the
				// middle one for the other side.
				otherPlayerIndex = playerTypes.Count / 2;
			}
			LoadObjects(0, false, false);
			InitPlayers();
			Scene.TheApp.initForGame();
			CreatePilots();
			Skybox.instance.Active = true;
		}
		public void EndOfPhase()
		{
			Scene.TheApp.initForPhase();
		}
		public void CalculatePlayerOrder()
		{
			Player firstPlayer = null;
			Player secondPlayer = null;
			bool coinToss = false;
			// The side with more damage this phase goes into slot 0, and a tie is settled by a 50%
			// draw that favours Player1. For example, if Player1 has 10 damage and Player2 has 5,
			// Player1 takes slot 0 with eSecond initiative. The damage counts are then cleared for
			// the next phase.
			if (Player1.DamageThisPhase == Player2.DamageThisPhase)
			{
				if (Rand.Float("CalculatePlayerOrder") < 0.5f)
				{
					coinToss = true;
				}
			}
			if (coinToss || Player1.DamageThisPhase > Player2.DamageThisPhase)
			{
				firstPlayer = Player.getPlayer(Player1);
				secondPlayer = Player.getPlayer(Player2);
			}
			else
			{
				firstPlayer = Player.getPlayer(Player2);
				secondPlayer = Player.getPlayer(Player1);
			}
			firstPlayer.Initiative = Player.EInitiative.eSecond;
			secondPlayer.Initiative = Player.EInitiative.eFirst;

			Player.Players[0] = firstPlayer;
			Player.Players[1] = secondPlayer;

			Player1.DamageThisPhase = 0;
			Player2.DamageThisPhase = 0;
		}
		/// <summary>
		/// Called once per turn; counts live mechs per side.
		/// </summary>
		public bool Finished(bool newObj)
		{
			int alivePlayer1 = 0;
			int alivePlayer2 = 0;
			foreach (Object obj in Mech.Mechs)
			{
				if (!obj.Dead)
				{
					if (obj.Clan.Name == current.homeClan)
					{
						++ alivePlayer1;
					}
					else
					{
						++ alivePlayer2;
					}
				}
			}
			// The end checks run in order and the first one that matches decides the result. If
			// both sides are wiped out at once, the player wins, because Player2's count is zero.
			// Every mech outside the home clan counts toward Player2.
			if (alivePlayer1 == 0 || alivePlayer2 == 0)
			{
				win = (alivePlayer2 == 0);
				return true;
			}
			// An opposing mech on its destination is checked before the player's own mechs, so the
			// opponent wins if both sides qualify in the same turn.
			if (Map.MechOnDestination(HomeClan, false))
			{
				win = false;
				return true;
			}
			if (Map.MechOnDestination(HomeClan, true))
			{
				win = true;
				return true;
			}
			// Once the target item is gone, the side that owned it loses.
			if (target && Objects.instance.GetTheTarget() == null)
			{
				if (targetClan == HomeClan)
				{
					win = false;
				}
				else
				{
					win = true;
				}
				return true;
			}
			// Time advances only when no end condition fired; a timed scenario ends as a loss when
			// time reaches its limit.
			++time;
			if (timed && time == current.time)
			{
				win = false;
				return true;
			}
			// Brings in the items whose timeout equals the new time, such as reinforcements.
			LoadObjects(time, newObj, false);
			return false;
		}
		/// <summary>
		/// Set by Finished and read by Win.
		/// </summary>
		private bool win = false;
		/// <summary>
		/// Set by InitFrom when the scenario has a time limit above 0.
		/// </summary>
		private bool timed = false;
		/// <summary>
		/// Set by LoadObject when a target item is loaded, together with the clan that owns it.
		/// </summary>
		private bool target = false;
		private Clan targetClan = null;
	}
}
