/*
 * Runs a two-player game over a peer-to-peer DirectPlay session and a web lobby. Network.Packet
 * turns a message into a caret-separated string: id, owner, message name, field count, then up to
 * 16 fields. Fields are appended with the add methods and read back in the same order with the get
 * methods after StartDecode. Network sends each packet guaranteed to all players, and its handlers
 * queue decoded packets into NewPackets under a lock on Online.instance. Online.Process moves that
 * queue into Packets, dispatches each message and advances a stage machine. Online also posts to
 * the lobby site and counts sync rounds, while Objects, Options and OnlinePlayer hold the state
 * those messages read and change.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;

namespace EvreRa {
	/// <summary>
	/// Singleton around one DirectPlay peer. Init must succeed before Send does anything, and
	/// Deinit returns it to the idle state.
	/// </summary>
	public class Network {
		public class Packet {
			/// <summary>
			/// Counter for outgoing packets: each packet built from a message takes the next value,
			/// and resetID starts it again at 0. Packets rebuilt from text take the sender's id
			/// instead.
			/// </summary>
			private static int ID = 0;
			/// <summary>
			/// Field delimiter on the wire. Field text must not contain it, because decoding splits
			/// on it and every later read would shift.
			/// </summary>
			public static char seperator = '^';

			public static void resetID() {ID = 0;}
			private enum EData {
				/// <summary>
				/// Capacity of data. Fields past this count are dropped when a packet is decoded.
				/// </summary>
				eMaxSize = 16
			};
			/// <summary>
			/// Messages travel by name (ToString), not by number, and getMessage maps them back by
			/// name. Renaming a member changes the wire format, but reordering does not; eMax only
			/// bounds that search.
			/// </summary>
			public enum EMessage {
				eNone,
				eConnected,
				eRandomSeed,
				eChat,
				eTons,

				eMod,
				eModCheck,
				eModConfirm,
				eRandomPilots,
				eWorldType,

				eTeam,
				eSessionTerminated,
				eSync,
				eMove,
				eAttack,

				eBack,
				eFire,
				eDamagePilot,
				eFall,
				eFallDamage,

				eDamage,
				eQuit,
				eMax
			};
			public int id = -1;
			/// <summary>
			/// The sender's Online.EType as an int: 1 for the host, 2 for the joiner. processPacket
			/// uses it to spot its own packets, and eSync uses owner - 1 to index receivedCrcs.
			/// </summary>
			public int owner = 0;
			public EMessage message = EMessage.eNone;
			public string[] data = new string[(int)EData.eMaxSize];
			/// <summary>
			/// Field count. Decoding sets it; encoding counts the non-null entries of data into it.
			/// </summary>
			public int size = 0;
			/// <summary>
			/// Read cursor for the get methods. StartDecode must reset it before a packet is read,
			/// or a second reader starts partway through.
			/// </summary>
			public int currentIndex = 0;
			/// <summary>
			/// Builds an outgoing packet. It reads Online.instance.GameType, so the owner is only
			/// right once Online has set the local role.
			/// </summary>
			public Packet(EMessage mes) {
				id = ID++;
				owner = (int)Online.instance.GameType;
				message = mes;
			}
			/// <summary>
			/// Builds an incoming packet from received text. A malformed header makes int.Parse
			/// throw here.
			/// </summary>
			public Packet(string str) {
				convertFromNetworkData(str);
			}
			/// <summary>
			/// Linear search over every member name below eMax. An unknown name yields eNone, which
			/// processPacket has no case for, so such a packet is ignored.
			/// </summary>
			private EMessage getMessage(string str) {
				for (int i = 0; i < (int)EMessage.eMax; i++) {
					EMessage mes = (EMessage)i;
					if (mes.ToString() == str) {
						return mes;
					}
				}
				return Network.Packet.EMessage.eNone;
			}
			/// <summary>
			/// Example: "7^1^eRandomSeed^1^42^" splits into six values, the last one empty because
			/// of the trailing separator. That gives id 7 and owner 1, and size becomes min(1,
			/// min(16, 6 - 4)) = 1, so data[0] = "42".
			/// </summary>
			private void convertFromNetworkData(string txt) {
				if (Debug.instance.Desync) {
					Console.Out.Write("rnp: {0} {1}\n", txt, txt.Length);
				}
				string[] values = txt.Split(seperator);
				int index = 0;
				id = int.Parse(values[index++]);
				owner = int.Parse(values[index++]);
				message = getMessage(values[index++]);
				size = int.Parse(values[index++]);
				if (size < 0) {
					size = 0;
				}
				// Clamps the declared count to the array capacity and to the values actually
				// present, so a short or oversized message cannot read past either.
				size = Math.Min(size, Math.Min(data.Length, values.Length - index));
				int i;
				for (i = 0; i < size; i++) {
					data[i] = values[index + i];
				}
			}
			/// <summary>
			/// Counts the filled slots into size, then writes the header and each field, each
			/// followed by the separator. The add methods fill slots contiguously from 0, so the
			/// count matches the filled prefix.
			/// </summary>
			public string convertToNetworkData() {
				int i;
				for (i = 0; i < (int)EData.eMaxSize; i++) {
					if (data[i] != null) {
						size++;
					}
				}
				string txt = "" + id + seperator + owner + seperator + message + seperator + size + seperator;
				for (i = 0; i < size; i++) {
					txt += data[i] + seperator;
				}
				if (Debug.instance.Desync) {
					Console.Out.Write("np: {0} {1}\n", txt, txt.Length);
				}
				return txt;
			}
			/// <summary>
			/// Index of the first empty slot, which is where the next add writes. This works
			/// because slots are only ever filled in order from 0.
			/// </summary>
			private int Size() {
				int i = 0;
				while (data[i] != null) {
					i++;
				}
				return i;
			}
			public void StartDecode() {
				currentIndex = 0;
			}
			/// <summary>
			/// Sends the object's ID, or -1 for null. On the other side getObject passes it to
			/// Objects.GetObject, which returns null for negative ids, so null survives the round
			/// trip.
			/// </summary>
			public void addObject(Object obj) {
				int i = Size();
				if (obj != null) {
					data[i] = obj.ID.ToString();
				} else {
					data[i] = "-1";
				}
			}
			public Object getObject() {
				int i = int.Parse(data[currentIndex++]);
				return Objects.instance.GetObject(i);
			}
			/// <summary>
			/// Takes three fields. The invariant culture fixes '.' as the decimal mark, so both
			/// machines parse the same text whatever their locale.
			/// </summary>
			public void addVector3(Microsoft.DirectX.Vector3 vec) {
				int i = Size();
				data[i++] = vec.X.ToString(CultureInfo.InvariantCulture);
				data[i++] = vec.Y.ToString(CultureInfo.InvariantCulture);
				data[i++] = vec.Z.ToString(CultureInfo.InvariantCulture);
			}
			public Microsoft.DirectX.Vector3 getVector3() {
				float x = float.Parse(data[currentIndex++], CultureInfo.InvariantCulture);
				float y = float.Parse(data[currentIndex++], CultureInfo.InvariantCulture);
				float z = float.Parse(data[currentIndex++], CultureInfo.InvariantCulture);
				return new Microsoft.DirectX.Vector3(x, y, z);
			}
			public void addString(string s) {
				int i = Size();
				data[i++] = s;
			}
			public string getString() {
				return data[currentIndex++];
			}
			public void addInt(int i) {
				int a = Size();
				data[a++] = i.ToString();
			}
			public int getInt() {
				return int.Parse(data[currentIndex++]);
			}
			public void addFloat(float f) {
				int i = Size();
				data[i++] = f.ToString(CultureInfo.InvariantCulture);
			}
			public float getFloat() {
				return float.Parse(data[currentIndex++], CultureInfo.InvariantCulture);
			}
			/// <summary>
			/// bool.ToString writes "True" or "False", both of which bool.Parse accepts in getBool.
			/// </summary>
			public void addBool(bool b) {
				int i = Size();
				data[i++] = b.ToString();
			}
			public bool getBool() {
				return bool.Parse(data[currentIndex++]);
			}
		}
		/// <summary>
		/// Packets is the queue Online.Process works through. NewPackets is filled by the receive
		/// and session-terminated handlers under a lock on Online.instance.
		/// </summary>
		private ArrayList packets = new ArrayList(64);
		private ArrayList newPackets = new ArrayList(64);
		private Microsoft.DirectX.DirectPlay.Peer connection = null;
		private Microsoft.DirectX.DirectPlay.Address deviceAddress = null;
		/// <summary>
		/// Set as soon as the first host response is handled, so later responses do not start a
		/// second Connect. ConnectComplete clears it again on failure.
		/// </summary>
		private bool connected = false;
		public static Network instance = new Network();
		public Network() {
		}
		public ArrayList Packets {
			get {return packets;}
			set {packets = value;}
		}
		public ArrayList NewPackets {
			get {return newPackets;}
			set {newPackets = value;}
		}
		/// <summary>
		/// Creates the peer, requires the TCP/IP provider, builds the device address, attaches the
		/// handlers, then either hosts or starts a search for the given IP. It returns true once
		/// hosting or the search has been started; for a joiner the outcome arrives later in
		/// ConnectComplete. An unparsable ipString or port throws.
		/// </summary>
		public bool Init(bool host, string ipString, string port) {
			connection = new Microsoft.DirectX.DirectPlay.Peer();
			// Ensure we have a TCP/IP available
			if (!validateServiceProvider(Microsoft.DirectX.DirectPlay.Address.ServiceProviderTcpIp)) {
				connection = null;
				return false;
			}
			// Create the device address and set the device, using the
			// service provider we determined earlier
			deviceAddress = new Microsoft.DirectX.DirectPlay.Address();
			deviceAddress.ServiceProvider = Microsoft.DirectX.DirectPlay.Address.ServiceProviderTcpIp;
			// A port is attached only when it differs from NullPort and the matching Options flag
			// is on. With the default flags, a host attaches it in the host branch below and a
			// client attaches it to the host address.
			if (port != Online.NullPort && Options.instance.SetHostPrePort) {
				deviceAddress.AddComponent(Microsoft.DirectX.DirectPlay.Address.KeyPort, int.Parse(port));
			}
			// Set the application details
			Microsoft.DirectX.DirectPlay.ApplicationDescription appDesc = new Microsoft.DirectX.DirectPlay.ApplicationDescription();
			appDesc.SessionName = "LLBattleTech" + dx.Form1.Version;
			// Host and joiner build the same description, and the GUID is what identifies this
			// application to DirectPlay when hosts are searched for.
			appDesc.GuidApplication = new Guid(0x01, 0x02, 0x03, 0x04, 0x05, 0x07, 0x06, 0x08, 0x09, 0x0A, 0x0B);
			// Setup Delegates
			connection.FindHostResponse += new Microsoft.DirectX.DirectPlay.FindHostResponseEventHandler(connection_FindHostResponse);
			connection.ConnectComplete += new Microsoft.DirectX.DirectPlay.ConnectCompleteEventHandler(connection_ConnectComplete);
			connection.Receive += new Microsoft.DirectX.DirectPlay.ReceiveEventHandler(connection_Receive);
			connection.SessionTerminated += new Microsoft.DirectX.DirectPlay.SessionTerminatedEventHandler(connection_SessionTerminated);
			if (host) {
				if (port != Online.NullPort && Options.instance.SetHostPostPort) {
					deviceAddress.AddComponent(Microsoft.DirectX.DirectPlay.Address.KeyPort, int.Parse(port));
				}
				connection.Host(appDesc, deviceAddress);
			} else {
				System.Net.IPAddress ip = System.Net.IPAddress.Parse(ipString);
				Microsoft.DirectX.DirectPlay.Address hostAddress = new Microsoft.DirectX.DirectPlay.Address(ip);
				if (port != Online.NullPort && Options.instance.SetClientPort) {
					hostAddress.AddComponent(Microsoft.DirectX.DirectPlay.Address.KeyPort, int.Parse(port));
				}
				connection.FindHosts(
					appDesc, // Application description
					hostAddress, // Host address
					deviceAddress, // Device address
					null, // Sender context
					0, // Retry count
					0, // Retry interval
					0, // Time out
					Microsoft.DirectX.DirectPlay.FindHostsFlags.None); // Flags
			}
			return true;
		}
		/// <summary>
		/// Does nothing when there is no connection, so repeated calls are harmless. Errors from
		/// disposing are swallowed so the fields are still cleared.
		/// </summary>
		public void Deinit() {
			if (connection != null) {
				try {
					connection.Dispose(true);
				} catch (Exception) {
				}
				connection = null;
				try {
					deviceAddress.Dispose();
				} catch (Exception) {
				}
				deviceAddress = null;
				connected = false;
			}
		}
		/// <summary>
		/// Matches the requested provider GUID against the peer's enumerated service providers.
		/// Init gives up when it is absent.
		/// </summary>
		private bool validateServiceProvider(Guid provider) {
			Microsoft.DirectX.DirectPlay.ServiceProviderInformation[] spi = connection.GetServiceProviders(true);
			foreach (Microsoft.DirectX.DirectPlay.ServiceProviderInformation info in spi) {
				if (info.Guid == provider) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Chat fields are the text, then the colour as three floats, so four fields in all.
		/// </summary>
		public void SendChatMessage(string str, Microsoft.DirectX.Vector3 col) {
			if (connection != null) {
				Packet toSend = new Packet(Packet.EMessage.eChat);
				toSend.addString(str);
				toSend.addVector3(col);
				Send(toSend);
			}
		}
		/// <summary>
		/// Does nothing before Init or after Deinit. The packet text is written as one string,
		/// which connection_Receive reads back with ReadString.
		/// </summary>
		public void Send(Packet packet) {
			if (connection != null) {
				// Packet for sending
				Microsoft.DirectX.DirectPlay.NetworkPacket toSend = new Microsoft.DirectX.DirectPlay.NetworkPacket();
				toSend.Write(packet.convertToNetworkData());
				// Send to all players, 0 being all connected players
				connection.SendTo(
					0, // Destination player
					toSend, // Packet
					0, // Time out
					Microsoft.DirectX.DirectPlay.SendFlags.Guaranteed); // Flags
			}
      }
      /// <summary>
      /// Several responses can arrive. The lock and the connected flag let only the first one call
      /// Connect.
      /// </summary>
      private void connection_FindHostResponse(object sender, Microsoft.DirectX.DirectPlay.FindHostResponseEventArgs e) {
			lock (this) {
            if (connection != null) {
					if (connected) return;
					connected = true;
               ((Microsoft.DirectX.DirectPlay.Peer)sender).Connect(
						e.Message.ApplicationDescription, // Application
						e.Message.AddressSender, // hostAddress
						e.Message.AddressDevice, // deviceAddress
                  null, // senderContext
						Microsoft.DirectX.DirectPlay.ConnectFlags.OkToQueryForAddressing); // flags
            }
			}
		}
		/// <summary>
		/// On success this announces eConnected. Because sent packets also reach the sender, both
		/// sides see it and processPacket moves them to eStartGame.
		/// </summary>
		private void connection_ConnectComplete(object sender, Microsoft.DirectX.DirectPlay.ConnectCompleteEventArgs e) {
			if (e.Message.ResultCode == Microsoft.DirectX.DirectPlay.ResultCode.Success) {
            // Successfully connected
				connected = true;
				Send(new Packet(Packet.EMessage.eConnected));
         } else {
				// Unable to connect
				connected = false;
			}
		}
		/// <summary>
		/// Parses on the handler thread and only queues the result. Processing waits for
		/// Online.Process on the game loop.
		/// </summary>
		private void connection_Receive(object sender, Microsoft.DirectX.DirectPlay.ReceiveEventArgs e) {
			lock (Online.instance) {
				string txt = e.Message.ReceiveData.ReadString();
				Packet packet = new Packet(txt);
				newPackets.Add(packet);
			}
		}
		/// <summary>
		/// Queues a locally built eSessionTerminated so the game loop treats the loss like the
		/// other player quitting, then tears the connection down. The packet still takes the next
		/// id from the counter.
		/// </summary>
		private void connection_SessionTerminated(object sender, Microsoft.DirectX.DirectPlay.SessionTerminatedEventArgs e) {
			Network.Packet packet = new Network.Packet(Packet.EMessage.eSessionTerminated);
			lock (Online.instance) {
				newPackets.Add(packet);
			}
			// Close the connection now
			Deinit();
		}
   };
	/// <summary>
	/// Registry of scene objects. Network packets refer to objects by ID, and GetObject resolves
	/// those IDs against ObjectList.
	/// </summary>
	public class Objects {
		private ArrayList objects = new ArrayList(32);
		/// <summary>
		/// Holds references to the mechs stored by CopyList. RestoreList rebuilds fresh mechs from
		/// them.
		/// </summary>
		private ArrayList objectsCopy = new ArrayList(32);
		private ArrayList newObjects = new ArrayList(32);
		private ArrayList selectionType = new ArrayList(4);
		public Objects() {}
		public ArrayList SelectionType {
			get {return selectionType;}
			set {selectionType = value;}
		}
		/// <summary>
		/// Deinitialises and drops every object, then restarts ID numbering just after the world's
		/// ID. Because packets name objects by ID, both machines need to rebuild their objects in
		/// the same order after this.
		/// </summary>
		public void clearAllLists() {
			Mech.Mechs.Clear();
			Mech.AllMechs.Clear();
			foreach (Object obj in ObjectList) {
				obj.DeInitialise();
			}
			ObjectList.Clear();
			Object.NextId = World.instance.ID + 1;
		}
		public ArrayList ObjectList {
			get {return objects;}
		}
		public ArrayList ObjectNewList {
			get {return newObjects;}
		}
		public ArrayList ObjectListCopy {
			get {return objectsCopy;}
		}
		/// <summary>
		/// Saves each model's state and keeps a reference to each mech, not a copy. The copying
		/// happens later in RestoreList through CopyFrom.
		/// </summary>
		public void CopyList() {
			objectsCopy.Clear();
			foreach (Object obj in Mech.Mechs) {
				foreach (Model m in obj.ModelList) {
					m.Store();
				}
				objectsCopy.Add(obj);
			}
		}
		/// <summary>
		/// Ends only because DeInitialise takes the mech out of Mech.AllMechs; it always removes
		/// index 0 until the list is empty.
		/// </summary>
		private void RemoveMechs() {
			while (Mech.AllMechs.Count > 0) {
				Object mech = (Object)Mech.AllMechs[0];
				mech.DeInitialise();
				objects.Remove(mech);
			}
		}
		/// <summary>
		/// Drops the current mechs, restores the saved model states, then adds a newly initialised
		/// Mech copied from each stored one with its clan's damage for the phase reset to 0.
		/// </summary>
		public void RestoreList() {
			RemoveMechs();
			foreach (Object obj in objectsCopy) {
				foreach (Model m in obj.ModelList) {
					m.Restore();
				}
				Mech nm = new Mech();
				nm.CopyFrom(obj);
				nm.Initialise();
				nm.Clan.DamageThisPhase = 0.0f;
				objects.Add(nm);
			}
		}
		/// <summary>
		/// Returns the first mech flagged as the target, or null if none is.
		/// </summary>
		public Object GetTheTarget() {
			foreach (Object obj in Mech.Mechs) {
				Mech m = (Mech)obj;
				if (m.TheTarget) {
					return obj;
				}
			}
			return null;
		}
		/// <summary>
		/// Negative IDs, including the -1 written by addObject for null, return null without
		/// searching. Otherwise it searches ObjectList linearly.
		/// </summary>
		public Object GetObject(int id) {
			if (id >= 0) {
				foreach (Object o in objects) {
					if (o.ID == id) {
						return o;
					}
				}
			}
			return null;
		}
		public Object GetSelectedMech() {
			foreach (Object mech in Mech.Mechs) {
				if (mech.IsSelected()) {
					return mech;
				}
			}
			return null;
		}
		/// <summary>
		/// Counts mechs whose clan is a different Clan reference from the one given.
		/// </summary>
		public int GetNumberOfBaddies(Clan clan) {
			int count = 0;
			foreach (Object mech in Mech.Mechs) {
				if (mech.Clan != clan) {
					count++;
				}
			}
			return count;
		}
		/// <summary>
		/// Returns the position of the first placeholder owned by target, or the zero vector when
		/// none matches.
		/// </summary>
		public Microsoft.DirectX.Vector3 GetMechPlaceholderPosition(int target) {
			foreach (Object obj in Mech.AllMechs) {
				if (obj.HasType(Object.EType.eMechPlaceholder)) {
					MechPlaceholder mph = (MechPlaceholder)obj;
					if (mph.Owner == target) {
						return mph.Position;
					}
				}
			}
			return Microsoft.DirectX.Vector3.Empty;
		}
		public static Objects instance = new Objects();
	};
	/// <summary>
	/// Controls the online session: lobby posts, the connection stage, packet dispatch, and the
	/// sync and CRC checks between the two players.
	/// </summary>
	public class Online {
		private enum EStage {
			eNone,
			eWaitingForOtherPlayer,
			eWaitingForConnection,
			eStartGame,
			eInGame
		};
		public enum EType {
			eNone,
			eHost,
			eJoin
		};
		public static Online instance = new Online();
		/// <summary>
		/// Sentinel meaning no explicit port. It is compared by string value in Network.Init.
		/// </summary>
		public static string NullPort = "0000";
		private EStage stage = EStage.eNone;
		private EType gameType = EType.eNone;
		private string localIP = "";
		private string machineIP = "";
		/// <summary>
		/// Number of eSync packets seen for each of the two sync stages. Since each side also gets
		/// its own packet back, 2 means both players have reported.
		/// </summary>
		private int[] syncs = new int[2];
		private int crc = 0;
		/// <summary>
		/// The last CRC received from the host in slot 0 and from the joiner in slot 1.
		/// </summary>
		private int[] receivedCrcs = new int[2];
		private bool active = false;
		private bool otherPlayerQuit = false;
		public enum EContactType {eWriteGame, eDeleteGames, eReadGames};
		public Online() {}
		public EType GameType {
			get {return gameType;}
		}
		public int CRC {
			get {return crc;}
			set {crc = value;}
		}
		public bool OtherPlayerQuit {
			get {return otherPlayerQuit;}
			set {otherPlayerQuit = value;}
		}
		/// <summary>
		/// Looks up the IP addresses, which involves network calls and can block. It defaults the
		/// role to joiner, which createHost later changes to host, and drops any queued arrivals
		/// before waiting for a connection.
		/// </summary>
		public void Init() {
			Debug.instance.AddLog("initialising online");
			getLocalIPAddress();
			active = true;
			stage = EStage.eNone;
			gameType = EType.eJoin;
			resetSync(0);
			resetSync(1);
			crc = 0;
			for (int i = 0; i < receivedCrcs.Length; i++) {
				receivedCrcs[i] = 0;
			}
			Network.instance.NewPackets.Clear();
			SetStage(EStage.eWaitingForConnection);
		}
		/// <summary>
		/// Sends eQuit before tearing down, so the other side can set OtherPlayerQuit.
		/// </summary>
		public void QuitGame() {
			if (active) {
				Network.instance.Send(new Network.Packet(Network.Packet.EMessage.eQuit));
				stage = EStage.eWaitingForConnection;
				DeInit();
			}
		}
		/// <summary>
		/// Besides closing chat and the connection, it asks the lobby site to delete games listed
		/// under this machine's IP.
		/// </summary>
		public void DeInit() {
			if (active) {
				active = false;
				Chat.instance.DeInit();
				Network.instance.Deinit();
				gameType = EType.eNone;
				stage = EStage.eWaitingForConnection;
				contactSite(EContactType.eDeleteGames, "");
			}
		}
		public bool ActivelyHosting() {
			return ShouldProcess() && gameType == EType.eHost;
		}
		/// <summary>
		/// True while a session is active or a game is in progress. DeInit clears both, so
		/// processing stops.
		/// </summary>
		public bool ShouldProcess() {
			return active || stage == EStage.eInGame;
		}
		private void SetStage(EStage s) {
			stage = s;
		}
		/// <summary>
		/// Acts once on eStartGame: it unlists the game, resets the random generator, starts chat,
		/// switches to the lobby and setup scenes, and moves to eInGame so it does not run again.
		/// </summary>
		private void ProcessStage() {
			if (stage == EStage.eStartGame) {
				contactSite(EContactType.eDeleteGames, "");
				Rand.Reset();
				Chat.instance.Init();
				Scene.SetActiveScene(Lobby.instance, GameSetup.instance);
				SetStage(EStage.eInGame);
			}
		}
		/// <summary>
		/// Moves what arrived since the last call into Packets and hands each message to its
		/// reader. A sent packet comes back to its sender too, so readers skip their own where
		/// it matters.
		/// </summary>
		public void Process() {
			if (!ShouldProcess()) {
				return;
			}
			// When called on Online.instance this is the same monitor the Network handlers lock,
			// so the queue swap cannot interleave with an arrival.
			lock (this) {
				Network.instance.Packets.AddRange(Network.instance.NewPackets);
				Network.instance.NewPackets.Clear();
			}
			// Each packet is removed before it is handled. Packets that a handler sends come back
			// into NewPackets and are handled on the next call.
			while (Network.instance.Packets.Count > 0) {
				Network.Packet packet = (Network.Packet)Network.instance.Packets[0];
				Network.instance.Packets.RemoveAt(0);
				packet.StartDecode();
				processPacket(packet);
			}
			ProcessStage();
		}
		private void processPacket(Network.Packet packet) {
			// Compares the sender's role with the local one, so host packets have owner 1 and
			// joiner packets owner 2.
			bool own = packet.owner == (int)gameType;
			switch (packet.message) {
			case Network.Packet.EMessage.eConnected:
				if (stage == EStage.eWaitingForOtherPlayer || stage == EStage.eWaitingForConnection) {
					SetStage(EStage.eStartGame);
					ProcessStage(); // setup starts before the host's settings behind it are read
				}
				break;
			// Only the receiving side adopts the seed; the sender skips its own copy.
			case Network.Packet.EMessage.eRandomSeed:
				if (!own) {
					Rand.Set(packet.getInt());
				}
				break;
			case Network.Packet.EMessage.eChat: Chat.instance.ProcessChat(packet); break;
			case Network.Packet.EMessage.eTons: GameSetup.instance.SetTonsFromNetwork(packet); break;
			case Network.Packet.EMessage.eMod: GameSetup.instance.SetModFromNetwork(packet); break;
			case Network.Packet.EMessage.eModCheck: GameSetup.instance.CheckModsFromNetwork(); break;
			case Network.Packet.EMessage.eModConfirm: GameSetup.instance.ConfirmModFromNetwork(packet); break;
			case Network.Packet.EMessage.eRandomPilots: GameSetup.instance.SetRandomPilotsFromNetwork(packet); break;
			case Network.Packet.EMessage.eWorldType: GameSetup.instance.SetWorldTypeFromNetwork(packet); break;
			case Network.Packet.EMessage.eTeam: GameSetup.instance.TeamReceived(packet); break;
			// Fields are the CRC, then the sync stage (0 or 1). Example: both players send CRC 123
			// for stage 0, so each machine counts syncs[0] to 2 and stores 123 in both slots, and
			// synced reports no mismatch.
			case Network.Packet.EMessage.eSync: {
				int packetCrc = packet.getInt();
				int syncStage = packet.getInt();
				syncs[syncStage]++;
				receivedCrcs[packet.owner - 1] = packetCrc;
			}
			break;
			case Network.Packet.EMessage.eMove:
			case Network.Packet.EMessage.eAttack:
			case Network.Packet.EMessage.eBack:
				Phase.decodeNetworkPacket(packet);
				break;
			// The host's events, its own too, are played as they come; each side's log already
			// holds them for the replay.
			case Network.Packet.EMessage.eFire: new Log.Fire().ConvertFromNetworkPacket(packet); break;
			case Network.Packet.EMessage.eDamagePilot: new Log.DamagePilot().ConvertFromNetworkPacket(packet); break;
			case Network.Packet.EMessage.eFall: new Log.Fall().ConvertFromNetworkPacket(packet); break;
			case Network.Packet.EMessage.eFallDamage: new Log.FallDamage().ConvertFromNetworkPacket(packet); break;
			case Network.Packet.EMessage.eDamage: new Log.Damage().ConvertFromNetworkPacket(packet); break;
			case Network.Packet.EMessage.eQuit:
				if (!own) {
					otherPlayerQuit = true;
				}
				break;
			// A lost session is treated as the other player quitting, whoever owns the packet.
			case Network.Packet.EMessage.eSessionTerminated:
				otherPlayerQuit = true;
				break;
			}
		}
		/// <summary>
		/// Must be called between rounds, because synced checks for a count of exactly 2.
		/// </summary>
		public void resetSync(int stage) {
			if (Debug.instance.Desync) {
				Debug.instance.AddDesyncLog("sync reset: {0}\n", stage);
			}
			syncs[stage] = 0;
		}
		/// <summary>
		/// Returns true once both players' sync packets for the stage have been counted, and only
		/// then sets mismatch by comparing the two stored CRCs.
		/// </summary>
		public bool synced(int stage, bool crcCheck, ref bool mismatch) {
			if (syncs[stage] == 2) {
				mismatch = (receivedCrcs[0] != receivedCrcs[1]);
				return true;
			}
			return false;
		}
		/// <summary>
		/// True while anything is still queued, whether already moved into Packets or still in
		/// NewPackets.
		/// </summary>
		public bool WaitForComplete() {
			if (ShouldProcess()) {
				lock (this) {
					if (Network.instance.Packets.Count > 0) {
						return true;
					}
					if (Network.instance.NewPackets.Count > 0) {
						return true;
					}
				}
			}
			return false;
		}
		public bool isLocalIP(string ip) {
			return MachineIPAddress() == ip;
		}
		//returns true if the machine is using a router
		public bool hasRouter() {
			// If fetching the public address failed, machineIP is empty and differs from localIP,
			// so this also returns true.
			return (machineIP != localIP);
		}
		/// <summary>
		/// NullPort when there is no router, so Network.Init attaches no port. Otherwise it uses
		/// the port configured in Options.
		/// </summary>
		public string getPort() {
			string port = NullPort;
			if (hasRouter()) {
				port = Options.instance.OnlinePort;
			}
			return port;
		}
		/// <summary>
		/// Prefers the public address fetched from the web and falls back to the first local
		/// address.
		/// </summary>
		public string MachineIPAddress() {
			if (machineIP != "") {
				return machineIP;
			}
			return localIP;
		}
		/// <summary>
		/// localIP is the first address DNS gives for this host name. machineIP is the body
		/// returned by the lookup service, or empty if that request fails.
		/// </summary>
		private void getLocalIPAddress() {
			string host = System.Net.Dns.GetHostName();
			System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostByName(host);
			System.Net.IPAddress[] addr = ipEntry.AddressList;
			if (addr.Length > 0) {
				localIP = addr[0].ToString();
			}
			System.Net.WebClient client = new System.Net.WebClient();
			try {
				byte[] web = client.DownloadData("http://www.mechlobby.example/Dev/Battletech/Online/ip.php");
				machineIP = System.Text.Encoding.ASCII.GetString(web);
			} catch {
				machineIP = "";
			}
			client.Dispose();
		}
		/// <summary>
		/// Starts hosting, then lists the game on the lobby site. If listing fails the connection
		/// is closed again, so a failed host leaves nothing open.
		/// </summary>
		public bool createHost(string gameName) {
			if (Network.instance.Init(true, "", instance.getPort())) {
				if (contactSite(EContactType.eWriteGame, gameName)) {
					gameType = EType.eHost;
					SetStage(EStage.eWaitingForOtherPlayer);
					return true;
				} else {
					Network.instance.Deinit();
				}
			}
			return false;
		}
		public void deleteMyGames() {
			contactSite(EContactType.eDeleteGames, "");
		}
		/// <summary>
		/// Fills Lobby.AvailableGames from the site and returns true whatever the site answered.
		/// </summary>
		public bool refreshGames() {
			contactSite(EContactType.eReadGames, "");
			return true;
		}
		/// <summary>
		/// Returns true once the host search has started; the connection itself completes later
		/// through the Network handlers.
		/// </summary>
		public bool joinGame(string ip, string port) {
			if (Network.instance.Init(false, ip, port)) {
				SetStage(EStage.eWaitingForConnection);
				return true;
			} else {
				Network.instance.Deinit();
			}
			return false;
		}
		public void MouseDown(int x, int y) {
			if (ShouldProcess()) {
				Lobby.instance.MouseDown(x, y);
				CRCMismatch.instance.MouseDown(x, y);
				SyncTimeout.instance.MouseDown(x, y);
				Chat.instance.MouseDown(x, y);
			}
		}
		public bool gameFailed() {
			if (ShouldProcess()) {
				if (CRCMismatch.instance.Active) {
					return true;
				}
				if (SyncTimeout.instance.Active) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Posts a body that depends on the request type. It returns true only when the site
		/// answers exactly "success", or when a read request completes. Any exception's message
		/// becomes the result, which gives false.
		/// </summary>
		private bool contactSite(EContactType contactType, string data) {
			string site = "";
			string ip = MachineIPAddress();
			string port;
			switch (contactType) {
			case EContactType.eWriteGame:
				port = getPort();
				site = "http://www.mechlobby.example/Dev/Battletech/Online/WriteOnlineGame.php";
				// The body is "data=" followed by the game name, IP, version, user name and port,
				// each ending in a newline.
				data = "data=" + data + "\n" + ip + "\n" + dx.Form1.Version + "\n" + Options.instance.UserName + "\n" + port + "\n";
				break;
			case EContactType.eDeleteGames:
				site = "http://www.mechlobby.example/Dev/Battletech/Online/DeleteOnlineGames.php";
				data = "data=" + ip;
				break;
			case EContactType.eReadGames:
				site = "http://www.mechlobby.example/Dev/Battletech/Online/ReadOnlineGames.php";
				data = "";
				break;
			}
			string result = null;
			try {  
				byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);  
            
				System.Net.HttpWebRequest WebReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(site);
				WebReq.Method = "POST";
				WebReq.ContentType = "application/x-www-form-urlencoded";
				WebReq.ContentLength = buffer.Length;
            
				System.IO.Stream PostData = WebReq.GetRequestStream();
				PostData.Write(buffer, 0, buffer.Length);
				PostData.Close();
            
				System.Net.HttpWebResponse WebResp = (System.Net.HttpWebResponse)WebReq.GetResponse();
            
				System.IO.Stream Answer = WebResp.GetResponseStream();
				System.IO.StreamReader _Answer = new System.IO.StreamReader(Answer);
            
				result = _Answer.ReadToEnd();
				WebResp.Close();

				if (contactType == EContactType.eReadGames) {
					Lobby.instance.AvailableGames.Clear();
					string[] games = result.Split('\n');
					// Every five lines make one game, and any incomplete tail is skipped. Example:
					// 11 lines (two records plus the empty piece after the final newline) give i =
					// 0 and 5, and the loop stops at 10 because 10 < 7 fails.
					for (int i = 0; i < games.Length - 4; i += 5) {
						Lobby.AvailableGame ag = new Lobby.AvailableGame(i / 5);
						ag.name = games[i + 0];
						ag.ip = games[i + 1];
						ag.version = games[i + 2];
						ag.hostname = games[i + 3];
						ag.port = games[i + 4];
						Lobby.instance.AvailableGames.Add(ag);
					}
					// A read counts as a success whenever the request went through, whatever the
					// listing contained.
					result = "success";
				}
			} catch (System.Exception e) {
				result = e.Message;
			}
			return (result == "success");
		}
	};
	/// <summary>
	/// Player whose choices come from the other machine's packets. decodeNetworkPacket stores them,
	/// and ProcessMove or ProcessTarget reports each decision once.
	/// </summary>
	public class OnlinePlayer : Player {
		private float pathLength = 0.0f;
		private bool done = false;
		private bool running = false;
		private bool jumping = false;
		private bool standing = false;
		public OnlinePlayer(Clan clan, Scenario.PlayerType type) : base(clan, type) {}
		/// <summary>
		/// Reads fields in the order the sender wrote them. eMove carries a vector, angle, path
		/// length and four flags (nine fields). eAttack carries the attacker, the target, skip and
		/// one flag per attacker weapon in list order, so at most 13 weapons fit in 16 fields.
		/// </summary>
		public override void decodeNetworkPacket(Network.Packet packet) {
			packet.StartDecode();
			switch (packet.message) {
				case Network.Packet.EMessage.eMove: {
					// now load the data and do something with it
					destination = packet.getVector3();
					destinationAngle = packet.getFloat();
					pathLength = packet.getFloat();
					running = packet.getBool();
					jumping = packet.getBool();
					standing = packet.getBool();
					skip = packet.getBool();
					// Consumed by the next ProcessMove or ProcessTarget call, which clears it.
					done = true;
				}
				break;
				case Network.Packet.EMessage.eAttack: {
					Object o = packet.getObject(); // attacking mech;
					target = packet.getObject(); // target mech;
					skip = packet.getBool();
					foreach (Weapon w in o.Weapons) {
						w.Selected = packet.getBool();
					}
					if (o.HasAnyWeaponsActivated()) {
						o.ActivateWeaponsFromList();
						o.AI.Target = target;
					}
					done = true;
				}
				break;
				case Network.Packet.EMessage.eBack: {
					back = true;
				}
				break;
			}
		}
		public override void InitStart() {
			Camera.MainCamera.CaptureAction = true;
		}
		/// <summary>
		/// Outside the heat phase it returns false without asking the base class.
		/// </summary>
		public override bool InitSelected(Mech mech, bool heatPhase) {
			if (heatPhase) {
				return base.InitSelected(mech, heatPhase);
			}
			return false;
		}
		/// <summary>
		/// Returns true once per received decision, clearing the flag, and false while still
		/// waiting.
		/// </summary>
		public override bool ProcessMove(Mech mech, float time) {
			if (done) {
				done = false;
				return true;
			}
			return false;
		}
		public override bool Jumping(Mech mech) {
			return jumping;
		}
		public override bool StandingUp(Mech mech) {
			return standing;
		}
		public override bool isRunning(Mech mech) {
			return running;
		}
		public override float GetPathLength(Mech mech) {
			return pathLength;
		}
		public override bool ProcessTarget(Mech mech) {
			if (done) {
				done = false;
				return true;
			}
			return false;
		}
	};
	public class Options {
		public static Options instance = new Options();
		private ArrayList selectedMods = new ArrayList(4);
		private string userName = "";
		private string gameName = "";
		private string worldType = "";
		private string onlinePort = "";
		private int tons = 0;
		private bool randomPilots = false;
		/// <summary>
		/// These three flags choose where Network.Init attaches the port: on the device address
		/// before hosting, in the host branch, or on the host address when joining.
		/// </summary>
		private bool setHostPrePort = false;
		private bool setHostPostPort = true;
		private bool setClientPort = true;

		public Options() {
		}
		public string UserName {
			get{ return userName;}
			set{ userName = value;}
		}
		public string GameName {
			get{ return gameName;}
			set{ gameName = value;}
		}
		public bool RandomPilots {
			get{ return randomPilots;}
			set{ randomPilots = value;}
		}
		public int Tons {
			get{ return tons;}
			set{ tons = value;}
		}
		public string WorldType {
			get{ return worldType;}
			set{ worldType = value;}
		}
		public ArrayList SelectedMods{
			get{ return selectedMods;}
			set{ selectedMods = value;}
		}
		public string OnlinePort {
			get{ return onlinePort;}
			set{ onlinePort = value;}
		}
		public bool SetHostPrePort {
			get{ return setHostPrePort;}
			set{ setHostPrePort = value;}
		}
		public bool SetHostPostPort {
			get{ return setHostPostPort;}
			set{ setHostPostPort = value;}
		}
		public bool SetClientPort {
			get{ return setClientPort;}
			set{ setClientPort = value;}
		}
		/// <summary>
		/// Rewrites only elements that already exist under Options, so missing ones are not added,
		/// and the port settings are not written. Replacements go in before the old nodes, which
		/// are removed after the loop because removing them during enumeration would disturb
		/// ChildNodes. Mods are stored with a caret after each one, for example "a^b^".
		/// </summary>
		public void Save() {
			string xmlFile = "Data/Options/LocalOptions.xml";

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(xmlFile);
			System.Xml.XmlNode globals = doc.DocumentElement;

			ArrayList oldNodes = new ArrayList(12);
			foreach (System.Xml.XmlNode node in globals.ChildNodes) {
				if (node.Name == "Options") {
					foreach (System.Xml.XmlNode option in node.ChildNodes) {
						System.Xml.XmlElement newNode = null;
						if (option.Name == "UserName") {
							newNode = doc.CreateElement("UserName");
							newNode.SetAttribute("value", userName);
						} else if (option.Name == "GameName") {
							newNode = doc.CreateElement("GameName");
							newNode.SetAttribute("value", gameName);
						} else if (option.Name == "RandomPilots") {
							newNode = doc.CreateElement("RandomPilots");
							newNode.SetAttribute("value", randomPilots.ToString());
						} else if (option.Name == "Tons") {
							newNode = doc.CreateElement("Tons");
							newNode.SetAttribute("value", tons.ToString());
						} else if (option.Name == "WorldType") {
							newNode = doc.CreateElement("WorldType");
							newNode.SetAttribute("value", worldType);
						} else if (option.Name == "Mods") {
							string mods = "";
							foreach (string m in selectedMods) {
								mods += m + "^";
							}
							newNode = doc.CreateElement("Mods");
							newNode.SetAttribute("value", mods);
						}
						if (newNode != null) {
							node.InsertBefore(newNode, option);
							oldNodes.Add(option);
						}
					}
					foreach (System.Xml.XmlNode del in oldNodes) {
						node.RemoveChild(del);
					}
					oldNodes.Clear();
				}
			}

			doc.Save(xmlFile);
		}
	};
	public class ParticleSystem {
		private Dots.Info info = new Dots.Info();
		private float timer = 0.0f;
		private float timeout = 0.0f;
		private string system = "";
		public ParticleSystem() {}
		public ParticleSystem(string name) {
			system = name;
		}
		public float Timeout {
			get {return timeout;}
			set {timeout = value;}
		}
		public Dots.Info Info {
			get {return info;}
			set {info = value;}
		}
		/// <summary>
		/// Counts down and emits when the timer runs out, then rearms it. With timeout 0.5 and
		/// steps of 0.2, it emits on calls 1 and 4. A zero time step never emits, and the timer
		/// starts at 0, so the first positive step emits at once.
		/// </summary>
		public void Process(float time, Microsoft.DirectX.Vector3 position) {
			timer -= time;
			if (time > 0 && timer <= 0.0f) {
				if (system != "") {
					Dots.Explosion(position, system, 1.0f);
				} else {
					info.position = position;
					Dots.Explosion(info);
				}
				timer = timeout;
			}
		}
	}
	public class Path {
		public static Path instance = new Path();
		public Object Owner = null;
		public Object HitObject = null;
		public Path() {}
		/// <summary>
		/// Casts from From along To - From against the world only. It reports a block, setting
		/// HitPos and HitObject, only when the ray hits and either collision callback accepts;
		/// otherwise HitPos is left unchanged.
		/// </summary>
		public bool LOS(Microsoft.DirectX.Vector3 From, Microsoft.DirectX.Vector3 To, ref Microsoft.DirectX.Vector3 HitPos, bool bSightOnly) {
			Object.IntersectInfo it = new Object.IntersectInfo();
			HitObject = null;
			Microsoft.DirectX.Vector3 D = To;
			D -= From;

			Object world = World.instance;
			if (world.Collides && world.Intersects(From, D, ref it)) {
				if (world.CollisionCallback(Owner) || (Owner != null && Owner.CollisionCallback(world))) {
					HitPos = it.HitPos;
					HitObject = world;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Appends a straight two-point route without clearing Steps, and reports success.
		/// </summary>
		public bool Route(Microsoft.DirectX.Vector3 From, Microsoft.DirectX.Vector3 To, ref ArrayList Steps) {
			Steps.Add(From);
			Steps.Add(To);
			return true;
		}
	};
	public class PhaseInfo {
		public Object Current = null;
		public float Time = 0.0f;

		public PhaseInfo() {}
	};
};
