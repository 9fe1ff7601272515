/*
 * Runs the pre-match team-selection screen as a single Scene instance: players pick up to six
 * mechs from a rotating carousel, and a match host sets the tonnage cap, random pilots, world type
 * and active mods. Init loads settings from Options, pushes them to the network and builds the
 * carousel. Process then rebuilds every GUI pane each frame, with small callback objects routing
 * clicks back into the singleton. In online games the host owns the settings and clients apply
 * them through the *FromNetwork handlers. Both sides exchange team packets, and play starts once
 * both Player1Choice and Player2Choice are non-empty.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectPlay;

namespace EvreRa
{
	public partial class GameSetup : Scene
	{
		/// <summary>
		/// Single shared instance; every nested GuiCallback below reaches the scene through this
		/// field, so another GameSetup object would not receive any clicks.
		/// </summary>
		public static GameSetup instance = new GameSetup();

		/// <summary>
		/// One carousel entry: a mech template plus one Model built from each of its model
		/// containers.
		/// </summary>
		private class MechHolder
		{
			public ArrayList	models = new ArrayList(12);
			public Mech.MechTemplate template = null;
		}
		/// <summary>
		/// Carousel entries in Mech.templates order, limited to templates that have models and
		/// whose mod is in use; rebuilt by UpdateAvailableMechs whenever mods change.
		/// </summary>
		private ArrayList			mechHolders = new ArrayList();
		/// <summary>
		/// The current player's picks, holding references into mechHolders; duplicates are allowed,
		/// because selecting the same carousel entry twice adds it twice.
		/// </summary>
		private ArrayList			selectedMechs = new ArrayList();
		/// <summary>
		/// Must be assigned through Mods before Init, which enumerates it and, through
		/// checkForAtLeastOneMod, reads element 0, so it also needs at least one entry.
		/// </summary>
		private ArrayList			mods = null;
		private Gui					gui = null;
		/// <summary>
		/// Each callback class calls base.Toggle first and then forwards to one GameSetup method on
		/// the shared instance; the parameterised ones carry the slot, tonnage, world name, mod
		/// name or colour index they were built with.
		/// </summary>
		private class ScrollLeft : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle ();
				instance.RotateLeft();
			}
		}
		private class ScrollRight : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle ();
				instance.RotateRight();
			}
		}
		private class Continue : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle ();
				instance.ContinueWithCurrent();
			}
		}
		private class MainMenu : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle ();
				instance.ReturnToMainMenu(true);
			}
		}
		private class Select : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle ();
				instance.SelectCurrent();
			}
		}
		private class MechSelect : Gui.GuiCallback
		{
			public MechSelect(int slot)
			{
				index = slot;
			}
			public override void Toggle()
			{
				base.Toggle ();
				instance.Remove(index);
			}
			public int index = 0;
		}
		private class TonsSelect : Gui.GuiCallback
		{
			public TonsSelect(int tonnage)
			{
				tons = tonnage;
			}
			public override void Toggle()
			{
				base.Toggle ();
				instance.SetMaxTons(tons);
			}
			public int tons = 0;
		}
		private class RandomPilot : Gui.GuiCallback
		{
			public override void Toggle()
			{
				base.Toggle ();
				instance.RandomPilots(!instance.randomPilots);
			}
		}
		private class WorldType : Gui.GuiCallback
		{
			public WorldType(string str)
			{
				type = str;
			}
			public override void Toggle()
			{
				base.Toggle ();
				instance.SetWorldType(type);
			}
			public string type = "";
		}
		private class ModSelect : Gui.GuiCallback
		{
			public ModSelect(string n)
			{
				name = n;
			}
			public override void Toggle()
			{
				base.Toggle ();
				instance.ToggleMod(name);
			}
			public string name = "";
		}
		/// <summary>
		/// A selectable content mod. use marks it active for this match; invalid is set on the host
		/// when the connected client's mod list lacks this name, and blocks the mod from being
		/// toggled again.
		/// </summary>
		public class Mod
		{
			public Mod(string nm)
			{
				name = nm;
			}
			public string name = "";
			public bool use = false;
			public bool invalid = false;
		}
		private class ColorSelect : Gui.GuiCallback
		{
			public ColorSelect(int c)
			{
				index = c;
			}
			public override void Toggle()
			{
				base.Toggle ();
				instance.SetColor(index);
			}
			public int index = 0;
		}
		private GameSetup.ScrollLeft		scrollLeft = new GameSetup.ScrollLeft();
		private GameSetup.ScrollRight		scrollRight = new GameSetup.ScrollRight();
		private GameSetup.Continue		continueWithCurrent = new GameSetup.Continue();
		private GameSetup.MainMenu		returnToMainMenu = new GameSetup.MainMenu();
		private GameSetup.Select			select = new GameSetup.Select();
		/// <summary>
		/// Six slots, matching the six-mech team limit enforced in SelectCurrent; the entries are
		/// created in Init.
		/// </summary>
		private GameSetup.MechSelect[]	mechSelects = new GameSetup.MechSelect[6];
		/// <summary>
		/// Four tonnage caps, 100 to 400 in steps of 100, created in Init.
		/// </summary>
		private GameSetup.TonsSelect[]	tonsSelect = new GameSetup.TonsSelect[4];
		private GameSetup.RandomPilot		randomPilot = new GameSetup.RandomPilot();
		private GameSetup.WorldType normalWorldType = new GameSetup.WorldType("Normal");
		private GameSetup.WorldType desertWorldType = new GameSetup.WorldType("Desert");
		private GameSetup.WorldType jungleWorldType = new GameSetup.WorldType("Jungle");
		private GameSetup.WorldType randomWorldType = new GameSetup.WorldType("Random");


		private Vector3						camPos = new Vector3();
		private Vector3						camLook = new Vector3();
		private string						description = "";
		private string						mechDescription = "";
		private string						worldType = "";
		private int							currentIndex = 0;
		private int							currentTons = 0;
		private int							currentPlayer = 0; // for multiplayer
		private int							maxTons = 200;
		private int							colorIndex = 0;
		/// <summary>
		/// While positive, Process counts this down by Info.Time and skips all other per-frame
		/// work; when it drops below zero the scene leaves for the main menu.
		/// </summary>
		private float						quitTimeout = 0;
		/// <summary>
		/// Carousel rotation in radians. While turning, currentAngle is interpolated from
		/// anchorAngle toward destAngle over rotateTimeOut; rotateTime holds the time left, and
		/// zero means idle.
		/// </summary>
		private float						currentAngle = 0;
		private float						anchorAngle = 0;
		private float						destAngle = 0;
		/// <summary>
		/// Angle between adjacent carousel entries, 2π divided by the entry count; with 4 entries
		/// it is π/2.
		/// </summary>
		private float						angleAdd = 0;
		private float						rotateTime = 0;
		private float						rotateTimeOut = 0.4f;
		private float						selectedMechPaneWidth = 0;
		private bool						randomPilots = true;
		/// <summary>
		/// Set once this side has submitted its team online; after that, option setters, removals,
		/// rotation and selection all return without doing anything.
		/// </summary>
		private bool						waitingForGameStart = false;

		/// <summary>
		/// Clears per-player choice state for a new chooser. It leaves match settings such as
		/// maxTons, worldType and mods untouched, so player 2 in a local game keeps player 1's
		/// settings.
		/// </summary>
		private void resetForNewPlayer()
		{
			currentTons = 0;
			currentAngle = 0;
			currentIndex = 0;
			anchorAngle = 0;
			destAngle = 0;
			rotateTime = 0;
			colorIndex = 0;
			selectedMechs.Clear();
		}
		/// <summary>
		/// Copies saved settings into the scene; a mod is in use only when its name appears in the
		/// saved SelectedMods list, and every invalid flag is cleared for the new session.
		/// </summary>
		private void initFromOptions()
		{
			maxTons = Options.instance.Tons;
			randomPilots = Options.instance.RandomPilots;
			worldType = Options.instance.WorldType;
			foreach (Mod mod in mods)
			{
				mod.invalid = false;
				mod.use = Options.instance.SelectedMods.Contains(mod.name);
			}
		}
		// set up game setup
		public override void Init()
		{
			// Both teams start empty so checkForOnlineStart cannot fire on picks left over from an
			// earlier visit.
			base.Init ();
			// clear out the choice
			Scenario.instance.Player1Choice.Clear();
			Scenario.instance.Player2Choice.Clear();
			Active = true;
			waitingForGameStart = false;
			currentPlayer = 0;
			resetForNewPlayer();
			initFromOptions();
			// Runs after initFromOptions so the saved values are the ones sent; only an active
			// host actually transmits anything.
			SendPrimaryNetworkPackets();
			// Online players and single players each pick their own team; only a local two-player
			// game takes turns, starting with player 1.
			if (Online.instance.ShouldProcess() ||
				Scenario.instance.GameType == Scenario.EGameType.eSinglePlayer)
				description = "Choose mechs for your team.";
			else
				description = "Choose mechs for player 1.";
			// The buttons fire the callback objects on the shared instance, so the slot and
			// tonnage objects below must exist before the first Process frame.
			gui = new Gui("GameSetupUI");
			for (int i = 0;i < 6;i++)
				mechSelects[i] = new MechSelect(i);
			int tons = 100;
			for (int i = 0;i < 4;i++)
			{
				tonsSelect[i] = new TonsSelect(tons);
				tons += 100;
			}
			gui.Active = true;
			// Ensures at least one mod is active before the carousel is built; otherwise the
			// carousel could be empty and setMechDesc would have no entry to read.
			checkForAtLeastOneMod();
			UpdateAvailableMechs();
		}
		public bool HasRandomPilots
		{
			get { return randomPilots; }
		}
		bool ModLoaded(string name)
		{
			foreach (Mod mod in mods)
			{
				if (mod.name == name)
					return mod.use;
			}
			return false;
		}
		bool isModSelected(string name)
		{
			foreach (Mod mod in mods)
			{
				if (mod.name == name)
					return mod.use;
			}
			return false;
		}
		/// <summary>
		/// Walks the picks and drops any whose template belongs to a mod that is no longer in use.
		/// Remove refuses while waitingForGameStart, so the index steps back only when the list
		/// actually shrank; otherwise the loop would skip the element that slid into slot i.
		/// </summary>
		private void updateSelectedMechs()
		{
			// make sure selected mechs are valid based on selected mods
			for (int i = 0;i < selectedMechs.Count;i++)
			{
				MechHolder mechH = (MechHolder)selectedMechs[i];
				if (!isModSelected(mechH.template.mod))
				{
					int count = selectedMechs.Count;
					Remove (i);
					if (selectedMechs.Count < count)
						i--;
				}
			}
		}
		/// <summary>
		/// Uses the same filter as UpdateAvailableMechs and returns bare templates without building
		/// models; it may also switch on the first mod as a side effect.
		/// </summary>
		public System.Collections.ArrayList getValidMechTemplates()
		{
			checkForAtLeastOneMod();
			ArrayList templates = new ArrayList(Mech.templates.Count);
			foreach (Mech.MechTemplate temp in Mech.templates)
			{
				if (temp.models.Count > 0 && ModLoaded(temp.mod))
				{
					templates.Add (temp);
				}
			}
			return templates;
		}
		/// <summary>
		/// Rebuilds the carousel from scratch and resets rotation to the first entry, so any
		/// rotation in progress is dropped. setMechDesc at the end reads entry 0, so at least one
		/// template must pass the filter.
		/// </summary>
		private void UpdateAvailableMechs()
		{
			currentAngle = 0;
			currentIndex = 0;
			anchorAngle = 0;
			destAngle = 0;
			angleAdd = 0;
			rotateTime = 0;
			mechHolders.Clear();
			foreach (Mech.MechTemplate temp in Mech.templates)
			{
				if (temp.models.Count > 0 && ModLoaded(temp.mod))
				{
					MechHolder mechH = new MechHolder();
					mechH.template = temp;
					foreach (Mech.ModelContainer mc in temp.models)
					{
						Model model = new Model(-1,mc.name);
						model.offset = mc.offset;
						// The offset flag is raised only for a non-zero offset; for example, an
						// offset of (0,0,0) has LengthSq 0 and leaves the flag off.
						model.m_bOffset = model.offset.LengthSq() > 0;
						model.scale = mc.scale;
						model.texture = temp.texture;
						mechH.models.Add(model);
					}
					mechHolders.Add(mechH);
				}
			}
			// do angle calcs
			angleAdd = (2*((float)Math.PI))/(float)mechHolders.Count;
			setMechDesc();
		}
		/// <summary>
		/// Saves options before clearing state, so the settings chosen on this screen persist to
		/// the next visit.
		/// </summary>
		public override void DeInit()
		{
			base.DeInit ();
			gui.DeInit();
			SaveOptions();
			quitTimeout = 0;
			selectedMechs.Clear();
			mechHolders.Clear();
			Active = false;
		}
		public ArrayList Mods
		{
			set { mods = value; }
			get { return mods; }
		}
		public void MouseMove(int x, int y)
		{
			if (Active)
			{
				gui.MouseMove(x,y);
				Chat.instance.MouseMove(x,y);
			}
		}
		/// <summary>
		/// Returns true on every frame of the two-unit countdown after the other player quits,
		/// which freezes Process until ReturnToMainMenu(false) is called. The OtherPlayerQuit flag
		/// is cleared on first sight so the countdown starts only once.
		/// </summary>
		bool checkForOtherPlayerQuit(RenderInfo Info)
		{
			if (quitTimeout > 0)
			{
				quitTimeout -= Info.Time;
				if (quitTimeout < 0)
				{
					ReturnToMainMenu(false);
				}
				return true;
			}
			if (Online.instance.OtherPlayerQuit)
			{
				Online.instance.OtherPlayerQuit = false;
				quitTimeout = 2;
				description = "Other player quit, returning to main menu...";
				return true;
			}
			return false;
		}
		private ArrayList getModList()
		{
			ArrayList list = new ArrayList(8);
			foreach (Mod mod in mods)
			{
				if (mod.use)
					list.Add (mod.name);
			}
			return list;
		}
		/// <summary>
		/// Only offline players or the active host write Options; an online client would otherwise
		/// save the settings the host pushed to it.
		/// </summary>
		private void SaveOptions()
		{
			if (!Online.instance.ShouldProcess() ||
				Online.instance.ActivelyHosting())
			{
				Options.instance.Tons = maxTons;
				Options.instance.RandomPilots = randomPilots;
				Options.instance.WorldType = worldType;
				Options.instance.SelectedMods = getModList();
				Options.instance.Save();
			}
		}
		/// <summary>
		/// Draws one world-type toggle. Only a user allowed to set options gets a click target and
		/// hover highlight; others get the eMax sound instead. The button is coloured good when its
		/// world equals the current worldType and bad otherwise.
		/// </summary>
		private void addWorldTypeButton(bool allowedToSet, string buttonName, string textName, string world, Gui.GuiCallback callback)
		{
			Gui.Pane pane = gui.CreatePane(buttonName);
			if (allowedToSet)
			{
				pane.target = callback;
				if (gui.MouseHover(pane))
					gui.insertHighlight(pane,"buttonhighlight");
			}
			else
				pane.sound = Gui.ESounds.eMax;
			if (worldType == world)
				pane.SetColour(RenderUtils.instance.goodColour);
			else
				pane.SetColour(RenderUtils.instance.badColour);
			gui.RenderText(textName);
		}

		
		/// <summary>
		/// Online, the client's colours start halfway through PlayerTypes; offline, player 2 does.
		/// For example, with 8 player types the client uses colours 4 to 7.
		/// </summary>
		private int getPlayerIndex()
		{
			// get the player index in the 8 color array
			int playerIndex = 0;
			if (Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer)
			{
				if (Online.instance.ShouldProcess())
				{
					if (!Online.instance.ActivelyHosting())
						playerIndex = Scenario.instance.PlayerTypes.Count/2;
				}
				else if (currentPlayer == 1)
					playerIndex = Scenario.instance.PlayerTypes.Count/2;
			}
			return playerIndex;
		}
		/// <summary>
		/// Shows four colour swatches starting at the player's base index, each with a ColorSelect
		/// carrying the offset 0 to 3. The offset is later added to getPlayerIndex when teams are
		/// sent.
		/// </summary>
		private void setupColors()
		{
			int playerIndex = getPlayerIndex();
			for (int i = 0;i < 4;i++)
			{
				Gui.Pane colorPane = gui.CreatePane("col"+(i+1)+"pane");
				colorPane.SetColour(Scenario.instance.getPlayerColor(playerIndex).Diffuse.ToArgb());
				colorPane.target = new ColorSelect(i);
				if (i == colorIndex)
					gui.insertHighlight(colorPane,"colhighlight");
				playerIndex++;
			}
		}
		/// <summary>
		/// Runs once per frame. It clears all panes and re-creates them, so targets and highlights
		/// reflect the current state; it also advances the carousel rotation and polls the network
		/// for a start.
		/// </summary>
		public override void Process(RenderInfo Info)
		{
			base.Process (Info);
			if (checkForOtherPlayerQuit(Info))
				return;
			// check options
			bool allowedToSet = false;
			// Settings may be changed in single player, by an online host, or by player 1 in a
			// local game; an online client and player 2 locally only see them.
			if (Scenario.instance.GameType == Scenario.EGameType.eSinglePlayer)
				allowedToSet = true;
			else if (Online.instance.ShouldProcess())
			{
				if (Online.instance.ActivelyHosting())
					allowedToSet = true;
			}
			else if (currentPlayer == 0)
				allowedToSet = true;
			gui.RemoveAllPanes();
			gui.CreatePane("back");
			gui.CreatePane("title");
			setupColors();
			gui.RenderText("mainmenutext");
			gui.RenderText("totaltons");
			Gui.Pane tempPane;
			tempPane = gui.CreatePane("scrollleft");
			tempPane.target = scrollLeft;
			if (gui.MouseHover(tempPane))
				gui.insertHighlight(tempPane,"scrollhighlight");
			tempPane = gui.CreatePane("scrollright");
			tempPane.target = scrollRight;
			if (gui.MouseHover(tempPane))
				gui.insertHighlight(tempPane,"scrollhighlight");
			tempPane = gui.CreatePane("select");
			tempPane.target = select;
			if (gui.MouseHover(tempPane))
				gui.insertHighlight(tempPane,"scrollhighlight");
			// The continue button is hidden after this side has submitted its team online, which
			// prevents sending a second team.
			if (!waitingForGameStart)
			{
				gui.RenderText("continuetext");
				tempPane = gui.CreatePane("continue");
				tempPane.target = continueWithCurrent;
				if (gui.MouseHover(tempPane))
					gui.insertHighlight(tempPane,"continuehighlight");
			}
			tempPane = gui.CreatePane("mainmenu");
			tempPane.target = returnToMainMenu;
			if (gui.MouseHover(tempPane))
				gui.insertHighlight(tempPane,"mainmenuhighlight");
			gui.CreatePane("tonsback");
			tempPane = gui.CreatePane("randompilotbutton");
			if (allowedToSet)
			{
				tempPane.target = randomPilot;
				if (gui.MouseHover(tempPane))
					gui.insertHighlight(tempPane,"buttonhighlight");
			}
			else
				tempPane.sound = Gui.ESounds.eMax;
			if (randomPilots)
				tempPane.SetColour(RenderUtils.instance.goodColour);
			else
				tempPane.SetColour(RenderUtils.instance.badColour);
			gui.RenderText("randompilottext");
			addWorldTypeButton(allowedToSet,"normalbutton","normaltext",normalWorldType.type,normalWorldType);
			addWorldTypeButton(allowedToSet,"desertbutton","deserttext",desertWorldType.type,desertWorldType);
			addWorldTypeButton(allowedToSet,"junglebutton","jungletext",jungleWorldType.type,jungleWorldType);
			addWorldTypeButton(allowedToSet,"randombutton","randomtext",randomWorldType.type,randomWorldType);
			// do tons buttons
			int tons = 100;
			// Each tonnage button is named from its value, giving 100tonsbutton through
			// 400tonsbutton; the lit one is the button equal to maxTons.
			for (int i = 0;i < 4;i++)
			{
				tempPane = gui.CreatePane((tons)+"tonsbutton");
				if (allowedToSet)
				{
					tempPane.target = tonsSelect[i];
					if (gui.MouseHover(tempPane))
						gui.insertHighlight(tempPane,"buttonhighlight");
				}
				else
					tempPane.sound = Gui.ESounds.eMax;
				if (tons == maxTons)
					tempPane.SetColour(RenderUtils.instance.goodColour);
				else
					tempPane.SetColour(RenderUtils.instance.badColour);
				// The mod list is laid out as a column: every "modbutton" pane comes from the same
				// template, the first keeps its template Y, and each later one is placed 1.1 pane
				// heights further down, with the mod name drawn at that Y.
				float textY = 0;
				foreach (Mod mod in mods)
				{
					tempPane = gui.CreatePane("modbutton");
					if (textY == 0)
						textY = tempPane.position.Y;
					else
						tempPane.position.Y = textY;
					// Invalid mods get no colour, highlight or target, so they cannot be switched
					// back on.
					if (allowedToSet && !mod.invalid && gui.MouseHover(tempPane))
						gui.insertHighlight(tempPane,"buttonhighlight");
					if (!mod.invalid)
					{
						if (mod.use)
							tempPane.SetColour(RenderUtils.instance.goodColour);
						else
							tempPane.SetColour(RenderUtils.instance.badColour);
					}
					if (!mod.invalid && allowedToSet)
						tempPane.target = new ModSelect(mod.name);
					else
						tempPane.sound = Gui.ESounds.eMax;
					Gui.ScreenTemplate.Text text = gui.GetText("modtext");
					GraphicsFont.instance.DrawTextScaled(
						gui.ToFont(text.position.X),
						gui.ToFont(textY),
						0f,
						text.size.X,
						text.size.Y,
						text.colour,
						mod.name);
					textY += tempPane.size.Y*1.1f;
				}
				tons += 100;
			}
			// do selected
			float xPos = 0.0f;
			{
				// The six team slots come from one "selectedback" template and are laid out left
				// to right, each starting where the previous one's width ends. Only slots that
				// hold a mech get a hover highlight, while every slot carries its MechSelect
				// remove callback.
				for (int i = 0;i < 6;i++)
				{
					tempPane = gui.CreatePane("selectedback");
					tempPane.target = mechSelects[i];
					selectedMechPaneWidth = tempPane.size.X;
					if (xPos == 0)
						xPos = tempPane.position.X;
					else
						tempPane.position.X = xPos;
					if (i < selectedMechs.Count)
					{
						if (gui.MouseHover(tempPane))
							gui.insertHighlight(tempPane, "panehighlight");
					}
					xPos += tempPane.size.X;
				}
				{
					// check if rotating
					if (destAngle != currentAngle)
					{
						// Linear interpolation: with rotateTimeOut 0.4 and 0.1 elapsed, rotateTime
						// is 0.3, and currentAngle is anchorAngle + 0.25 × (destAngle −
						// anchorAngle).
						rotateTime -= Info.Time;
						// Snapping to destAngle when the timer runs out stops the float
						// interpolation from overshooting, and rotateTime goes back to zero so new
						// rotations and selections are allowed again.
						if (rotateTime < 0)
						{
							rotateTime = 0;
							currentAngle = destAngle;
							setMechDesc();
						}
						else
						{
							currentAngle = anchorAngle + ((destAngle-anchorAngle)*(1.0f-(rotateTime/rotateTimeOut)));
						}
					}
					Chat.instance.Process(Info);
					checkForOnlineStart(); // for when other player chooses after we have already chosen
				}

			}
		}
		/// <summary>
		/// Pumps the online layer only in networked games; the game starts once both choice lists
		/// hold at least one mech, whichever side submitted last.
		/// </summary>
		private void checkForOnlineStart()
		{
			if (Online.instance.GameType != Online.EType.eNone)
			{
				Online.instance.Process();
				if (Scenario.instance.Player1Choice.Count > 0 &&
					Scenario.instance.Player2Choice.Count > 0)
					startGame();
			}
		}
		public void MouseDown(int x, int y)
		{
			if (Active)
			{
				gui.MouseDown(x,y);
				Chat.instance.MouseDown(x,y);
			}
		}
		public void RotateLeft()
		{
			rotate(-angleAdd);
		}
		public void RotateRight()
		{
			rotate(angleAdd);
		}
		/// <summary>
		/// Ignored while a rotation is in progress, so the entry under the carousel is always the
		/// one whose index was chosen. Tonnage may exceed maxTons here; the cap is checked only in
		/// ContinueWithCurrent.
		/// </summary>
		public void SelectCurrent()
		{
			if (rotateTime == 0 && selectedMechs.Count < 6 && !waitingForGameStart)
			{
				currentTons += (int)((MechHolder)mechHolders[currentIndex]).template.weight;
				selectedMechs.Add(((MechHolder)mechHolders[currentIndex]));
			}
		}
		/// <summary>
		/// Each setter and sendModPacket transmits only when actively hosting, so for a client this
		/// just reapplies its own values.
		/// </summary>
		private void SendPrimaryNetworkPackets()
		{
			// send initial info for syncing up
			SetMaxTons(maxTons);
			RandomPilots(randomPilots);
			SetWorldType(worldType);
			foreach (Mod mod in mods)
				sendModPacket(mod.name, mod.use);
			if (Online.instance.ActivelyHosting())
			{
				// have to wait for validation from client
				Network.instance.Send(new Network.Packet(Network.Packet.EMessage.eModCheck));	// send request
			}
		}
		/// <summary>
		/// Tonnage, random-pilot and world-type setters share one pattern: refuse after submitting,
		/// store the value, and when hosting send a packet whose payload the matching *FromNetwork
		/// handler reads in the same order.
		/// </summary>
		public void SetMaxTons(int tons)
		{
			if (waitingForGameStart)
				return;
			maxTons = tons;
			if (Online.instance.ActivelyHosting())
			{
				Network.Packet packet = new Network.Packet(Network.Packet.EMessage.eTons);
				packet.addInt(maxTons);
				Network.instance.Send(packet);
			}
		}
		public void RandomPilots(bool on)
		{
			if (waitingForGameStart)
				return;
			randomPilots = on;
			if (Online.instance.ActivelyHosting())
			{
				Network.Packet packet = new Network.Packet(Network.Packet.EMessage.eRandomPilots);
				packet.addBool(on);
				Network.instance.Send(packet);
			}
		}
		/// <summary>
		/// Payload is the mod name followed by its on flag, read back in that order by
		/// SetModFromNetwork.
		/// </summary>
		private void sendModPacket(string name, bool on)
		{
			if (Online.instance.ActivelyHosting() && !waitingForGameStart)
			{
				Network.Packet packet = new Network.Packet(Network.Packet.EMessage.eMod);
				packet.addString(name);
				packet.addBool(on);
				Network.instance.Send(packet);
			}
		}
		/// <summary>
		/// Guarantees at least one mod stays active; when all are off it re-enables the first one
		/// in the list and, when hosting, announces it.
		/// </summary>
		private void checkForAtLeastOneMod()
		{
			bool found = false;
			foreach (Mod m in mods)
			{
				if (m.use)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				Mod m = (Mod)mods[0];
				m.use = true;
				sendModPacket(m.name,m.use);
			}
		}
		public void SetColor(int index)
		{
			colorIndex = index;
		}
		/// <summary>
		/// Flips the named mod, then re-forces at least one active mod, drops picks whose mod was
		/// switched off, and rebuilds the carousel, which resets rotation to the first entry.
		/// </summary>
		public void ToggleMod(string name)
		{
			foreach (Mod m in mods)
			{
				if (m.name == name)
				{
					m.use = !m.use;
					sendModPacket(m.name,m.use);
					break;
				}
			}
			checkForAtLeastOneMod();
			updateSelectedMechs();
			UpdateAvailableMechs();
		}
		public void SetWorldType(string str)
		{
			if (waitingForGameStart)
				return;
			worldType = str;
			if (Online.instance.ActivelyHosting())
			{
				Network.Packet packet = new Network.Packet(Network.Packet.EMessage.eWorldType);
				packet.addString(worldType);
				Network.instance.Send(packet);
			}
		}
		/// <summary>
		/// Subtracts the mech's weight from the running total before removing it, keeping
		/// currentTons equal to the sum of the remaining picks; an index past the end does nothing.
		/// </summary>
		public void Remove(int index)
		{
			if (waitingForGameStart)
				return;
			if (index < selectedMechs.Count)
			{
				Gui.PlaySound(Gui.ESounds.eClick);
				currentTons -= (int)((MechHolder)selectedMechs[index]).template.weight;
				selectedMechs.RemoveAt(index);
			}
		}
		/// <summary>
		/// The scenario name embeds the cap, for example "random 300 tons"; control then passes
		/// from this scene to the application scene.
		/// </summary>
		private void startGame()
		{
			Scenario.instance.ChoiceType = Scenario.EChoiceType.eSelected;
			Scenario.instance.InitFrom("random "+maxTons+" tons",worldType);
			Music.StopAllMusic();
			Scene.SetActiveScene(this,Scene.TheApp);
		}
		/// <summary>
		/// The escape and menu button path passes true to quit the online game; the timed path
		/// after the other player leaves passes false and only deinitialises online state.
		/// </summary>
		public void ReturnToMainMenu(bool quitGame)
		{
			Gui.PlaySound(Gui.ESounds.eEnter);
			if (quitGame)
				Online.instance.QuitGame();
			else
				Online.instance.DeInit();
			FrontEnd.instance.PlayMusic = false;
			Scene.SetActiveScene(this,FrontEnd.instance);
		}
		/// <summary>
		/// The home team copies the current picks and takes the colour offset alone as its player
		/// index.
		/// </summary>
		private void FilloutPlayer1()
		{
			Scenario.instance.Player1Choice.Clear();
			foreach (MechHolder mech in selectedMechs)
				Scenario.instance.Player1Choice.Add(mech.template);
			Scenario.instance.HomePlayerIndex = colorIndex;
		}
		/// <summary>
		/// Player 2's index adds the colour offset to the base from getPlayerIndex; for example,
		/// with 8 player types, base 4 plus offset 2 gives 6.
		/// </summary>
		private void FilloutPlayer2()
		{
			Scenario.instance.Player2Choice.Clear();
			foreach (MechHolder mech in selectedMechs)
				Scenario.instance.Player2Choice.Add(mech.template);
			Scenario.instance.OtherPlayerIndex = getPlayerIndex()+colorIndex;
		}
		private void SendChoicePacket()
		{
			Network.Packet packet = new Network.Packet(Network.Packet.EMessage.eTeam);
			// write my info
			ArrayList ownChoice = Scenario.instance.Player2Choice;
			if (Online.instance.GameType == Online.EType.eHost)
				ownChoice = Scenario.instance.Player1Choice;
			packet.addInt(ownChoice.Count);
			foreach (Mech.MechTemplate temp in ownChoice)
				packet.addString(temp.name);
			packet.addInt(getPlayerIndex()+colorIndex); // playerindex
			Network.instance.Send(packet);
		}
		/// <summary>
		/// Clients take the host's settings; a host ignores these packets so its own choices stay
		/// in charge.
		/// </summary>
		public void SetTonsFromNetwork(Network.Packet packet)
		{
			if (Online.instance.ActivelyHosting())
				return;
			maxTons = packet.getInt();
		}
		public void SetRandomPilotsFromNetwork(Network.Packet packet)
		{
			if (Online.instance.ActivelyHosting())
				return;
			randomPilots = packet.getBool();
		}
		public void SetWorldTypeFromNetwork(Network.Packet packet)
		{
			if (Online.instance.ActivelyHosting())
				return;
			worldType = packet.getString();
		}
		/// <summary>
		/// Reads the layout written by SendChoicePacket. A packet carrying this side's own GameType
		/// as owner is ignored, and null names are skipped, so the stored team may be shorter than
		/// the count sent.
		/// </summary>
		public void TeamReceived(Network.Packet packet)
		{
			if (packet.owner == (int)Online.instance.GameType)
				return;
			if (!waitingForGameStart)
				description = "Choose mechs for your team (other player is waiting).";
			// get choices from them
			int count = packet.getInt();
			for (int i = 0;i < count;i++)
			{
				string name = packet.getString();
				if (name != null)
				{
					Mech.MechTemplate temp = Mech.GetTemplate(name);
					if (Online.instance.GameType == Online.EType.eHost)
						Scenario.instance.Player2Choice.Add(temp);
					else
						Scenario.instance.Player1Choice.Add(temp);
				}
			}
			int playerIndex = packet.getInt();
			if (Online.instance.GameType == Online.EType.eHost)
				Scenario.instance.OtherPlayerIndex = playerIndex;
			else
				Scenario.instance.HomePlayerIndex = playerIndex;
		}
		/// <summary>
		/// Client side of the mod handshake: it answers the host's eModCheck with the full list of
		/// its mod names, whether they are in use or not.
		/// </summary>
		public void CheckModsFromNetwork() 
		{
			if (!Online.instance.ActivelyHosting())
			{
				Network.Packet packet = new Network.Packet(Network.Packet.EMessage.eModConfirm);
				packet.addInt(mods.Count);
				foreach (Mod m in mods)
					packet.addString(m.name);
				Network.instance.Send(packet);
			}
		}
		/// <summary>
		/// Host side: any local mod whose name the client did not list becomes invalid and unused;
		/// then at least one mod is forced on, stale picks are dropped and the carousel is rebuilt.
		/// </summary>
		public void ConfirmModFromNetwork(Network.Packet packet) 
		{
			if (Online.instance.ActivelyHosting())
			{
				int MODcount = packet.getInt();
				ArrayList newModList = new ArrayList(8);
				for (int i = 0;i < MODcount;i++)
					newModList.Add(packet.getString());
				foreach (Mod Mymod in mods)
				{
					if (!newModList.Contains(Mymod.name))
					{
						Mymod.invalid = true;
						Mymod.use = false;
					}
				}
				checkForAtLeastOneMod();
				updateSelectedMechs();
				UpdateAvailableMechs();
			}
		}
		/// <summary>
		/// An unknown mod name changes nothing and skips the rebuild, so the carousel position is
		/// kept.
		/// </summary>
		public void SetModFromNetwork(Network.Packet packet)
		{
			if (Online.instance.ActivelyHosting())
				return;
			string name = packet.getString();
			bool use = packet.getBool();
			bool found = false;
			foreach (Mod m in mods)
			{
				if (m.name == name)
				{
					m.use = use;
					found = true;
					break;
				}
			}
			if (found)
			{
				checkForAtLeastOneMod();
				updateSelectedMechs();
				UpdateAvailableMechs();
			}
		}
		/// <summary>
		/// Refuses an empty team or one over the cap, for example 450 tons against a 400 cap.
		/// </summary>
		public void ContinueWithCurrent()
		{
			if (currentTons > maxTons)
				return;
			if (selectedMechs.Count == 0)
				return;
			Gui.PlaySound(Gui.ESounds.eEnter);
			// Online, each side fills its own list and sends it; if the other team has already
			// arrived the game starts at once, and otherwise it starts later from Process.
			if (Online.instance.GameType != Online.EType.eNone)
			{
				// send the network packet
				if (Online.instance.GameType == Online.EType.eHost)
				{
					FilloutPlayer1();
					SendChoicePacket();
					checkForOnlineStart();
				}
				else
				{
					FilloutPlayer2();
					SendChoicePacket();
					checkForOnlineStart();
				}
				waitingForGameStart = true;
				description = "Waiting for other player to choose...";
			}
			else
			{
				if (Scenario.instance.GameType == Scenario.EGameType.eSinglePlayer)
				{
					FilloutPlayer1();
					startGame();
				}
				else if (Scenario.instance.GameType == Scenario.EGameType.eMultiPlayer)
				{
					// A local two-player game takes turns: player 1's team is stored and the
					// screen resets for player 2; the match starts after player 2 confirms.
					if (currentPlayer == 0)
					{
						FilloutPlayer1();
						description = "Choose mechs for player 2.";
						++currentPlayer;
						resetForNewPlayer();
						setMechDesc();
					}
					else if (currentPlayer == 1)
					{
						FilloutPlayer2();
						startGame();
					}
				}
			}
		}
		/// <summary>
		/// Starts a timed turn only when idle. currentIndex moves the opposite way to the angle's
		/// sign and wraps, so with 5 entries, turning left from index 4 gives 0. The description is
		/// blanked until the turn lands.
		/// </summary>
		void rotate(float angle)
		{
			if (waitingForGameStart)
				return;
			// valid rotation
			if (rotateTime == 0)
			{
				// yes, reverse directions on the rotation
				if (angle < 0)
				{
					++currentIndex;
					if (currentIndex >= mechHolders.Count)
						currentIndex = 0;
				}
				else
				{
					--currentIndex;
					if (currentIndex < 0)
						currentIndex = mechHolders.Count-1;			
				}
				mechDescription = "";
				anchorAngle = currentAngle;
				rotateTime = rotateTimeOut;
				destAngle = currentAngle+angle;
			}
		}
		/// <summary>
		/// Chat gets first refusal of every key. The Home key reloads the screen layout from its
		/// XML file but still returns false.
		/// </summary>
		public override bool KeyDown(Keys key)
		{
			if (Chat.instance.KeyDown(key))
				return true;
			if (key == Keys.Left)
			{
				RotateLeft();
				return true;
			}
			if (key == Keys.Right)
			{
				RotateRight();
				return true;
			}
			if (key == Keys.Enter || key == Keys.Space)
			{
				SelectCurrent();
				return true;
			}
			if (key == Keys.Escape)
			{
				ReturnToMainMenu(true);
				return true;
			}
			else if (key == Keys.Home)
			{
				new MapLoader().Load("Data/Screens/GameSetupUI.xml");
			}
			return false;
		}
		/// <summary>
		/// Caption for the entry under the carousel, built from the template name and weight, such
		/// as "&lt;name&gt; 55 tons"; needs a non-empty mechHolders.
		/// </summary>
		void setMechDesc()
		{
			MechHolder holder = (MechHolder)mechHolders[currentIndex];
			mechDescription = holder.template.name+" "+holder.template.weight+" tons";
		}
		// Draw the mechs spinning
		public override void Render(RenderInfo Info)
		{
			// The GUI is drawn without depth writes so the 3D mechs drawn afterwards are not
			// hidden by the flat panes.
			Info.device.RenderState.ZBufferWriteEnable = false;
			gui.Render(Info.device);
			Info.device.RenderState.ZBufferWriteEnable = true;
			// Linear black fog between depths 3.5 and 4.0 fades the far side of the carousel to
			// black.
			Info.device.RenderState.FogEnable = true;
			Info.device.RenderState.FogVertexMode = FogMode.Linear;
			Info.device.RenderState.FogStart = 3.5f;
			Info.device.RenderState.FogEnd = 4.0f;
			Info.device.RenderState.FogColor = System.Drawing.Color.Black;
			Vector3 vec = new Vector3();
			vec.X = 0.1f;
			vec.Y = -0.8f;
			vec.Z = -0.5f;
			vec.Normalize();
			Info.device.RenderState.Lighting = true;
			Info.device.Lights[0].Type = LightType.Directional;
			Info.device.Lights[0].Direction = vec;
			Info.device.Lights[0].Diffuse = System.Drawing.Color.FromArgb(175,175,180);
			Info.device.Lights[0].Ambient = System.Drawing.Color.FromArgb(150,150,155);
			Info.device.Lights[0].Enabled = true;
			Info.device.Lights[0].Commit();
			RenderAvailableMechs(Info.device);
			// Fog is off for the selected-team models so they are drawn without fading.
			Info.device.RenderState.FogEnable = false;
			RenderSelectedMechs(Info.device);
			// tons buttons
			int tons = 100;
			for (int i = 0;i < 4;i++)
			{
				gui.RenderText(""+tons+"tonstext");
				tons += 100;
			}
			// total tons text
			Gui.ScreenTemplate.Text text = gui.GetText("totaltonstext");
			System.Drawing.Color col = text.colour;
			// The running total turns replayBadColour once picks exceed the cap, matching the
			// check that blocks ContinueWithCurrent.
			if (currentTons > maxTons)
				col = RenderUtils.instance.replayBadColour;
			GraphicsFont.instance.DrawTextScaled(
				gui.ToFont(text.position.X),
				gui.ToFont(text.position.Y),
				0f,
				text.size.X,
				text.size.Y,
				col,
				""+currentTons+"/"+maxTons);
			// game description text
			text = gui.GetText("description");
			GraphicsFont.instance.DrawTextScaled(
				gui.ToFont(text.position.X),
				gui.ToFont(text.position.Y),
				0f,
				text.size.X,
				text.size.Y,
				text.colour,
				description);
			if (mechDescription != "")
			{
				System.Drawing.SizeF textExtent = GraphicsFont.instance.GetTextExtent(mechDescription);
				// Converts the text width from pixels into a viewport fraction, so subtracting
				// half of it centres the caption on the template position.
				textExtent.Width /= Info.device.Viewport.Width;
				text = gui.GetText("mechdesc");
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text.position.X-(textExtent.Width/2.0f)),
					gui.ToFont(text.position.Y),
					0f,
					text.size.X,
					text.size.Y,
					text.colour,
					mechDescription);
				// mech info
				Gui.ScreenTemplate.Text text1 = gui.GetText("mechinfotext");
				Gui.ScreenTemplate.Text text2 = gui.GetText("mechinfo");
				// Stats and the weapon list are drawn only when a caption is showing, that is,
				// while the carousel is not turning; each row sits 1.1 text heights below the
				// previous one.
				float yPos = text2.position.Y;
				MechHolder holder = (MechHolder)mechHolders[currentIndex];
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text1.position.X),
					gui.ToFont(yPos),
					0f,
					text1.size.X,
					text1.size.Y,
					text1.colour,
					"Walk: ");
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text2.position.X),
					gui.ToFont(yPos),
					0f,
					text2.size.X,
					text2.size.Y,
					text2.colour,
					holder.template.walkRate.ToString());
				yPos += text2.size.Y*1.1f;
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text1.position.X),
					gui.ToFont(yPos),
					0f,
					text1.size.X,
					text1.size.Y,
					text1.colour,
					"Run: ");
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text2.position.X),
					gui.ToFont(yPos),
					0f,
					text2.size.X,
					text2.size.Y,
					text2.colour,
					holder.template.runRate.ToString());
				yPos += text2.size.Y*1.1f;
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text1.position.X),
					gui.ToFont(yPos),
					0f,
					text1.size.X,
					text1.size.Y,
					text1.colour,
					"Jump: ");
				GraphicsFont.instance.DrawTextScaled(
					gui.ToFont(text2.position.X),
					gui.ToFont(yPos),
					0f,
					text2.size.X,
					text2.size.Y,
					text2.colour,
					holder.template.jumpRate.ToString());
				Gui.ScreenTemplate.Text textw = gui.GetText("weaponinfo");
				yPos = textw.position.Y;
				foreach (Mech.MechTemplate.WeaponContainer weap in holder.template.weapons)
				{
					GraphicsFont.instance.DrawTextScaled(
						gui.ToFont(textw.position.X),
						gui.ToFont(yPos),
						0f,
						textw.size.X,
						textw.size.Y,
						textw.colour,
						weap.name);
					yPos += textw.size.Y*1.1f;

				}
			}
			// Restores the shared lighting state changed above before chat draws on top.
			dx.Form1.resetDefaultLighting(Info.device);

			// chat stuff
			Chat.instance.Render(Info);
		}
	}
}
