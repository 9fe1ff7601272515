// Stand-in for Managed DirectX's DirectPlay: a tiny two-player Peer over TCP (one host, one joining peer), with only the members EvreRa calls; strings travel as length-prefixed frames and events fire on background threads.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.DirectX.DirectPlay {
	public enum FindHostsFlags {None = 0};
	public enum ConnectFlags {OkToQueryForAddressing = 1};
	public enum SendFlags {Guaranteed = 8};
	public enum ResultCode {Success = 0, NoConnection};

	public class Address : IDisposable {
		public static readonly Guid ServiceProviderTcpIp = new Guid("ebfe7ba0-628d-11d2-ae0f-006097b01411");
		public const string KeyPort = "port";
		public const int DefaultPort = 2302;
		private Guid serviceProvider = Guid.Empty;
		private IPAddress ip = null;
		private int port = 0;
		public Address() {}
		public Address(IPAddress ip) {
			this.ip = ip;
			serviceProvider = ServiceProviderTcpIp;
		}
		public Guid ServiceProvider {
			get {return serviceProvider;}
			set {serviceProvider = value;}
		}
		public void AddComponent(string key, int value) {
			if (key == KeyPort) {
				port = value;
			}
		}
		internal IPAddress IP {
			get {return ip;}
		}
		internal int Port {
			get {return port != 0 ? port : DefaultPort;}
		}
		public void Dispose() {}
	};

	public struct ApplicationDescription {
		private string sessionName;
		private Guid guidApplication;
		public string SessionName {
			get {return sessionName;}
			set {sessionName = value;}
		}
		public Guid GuidApplication {
			get {return guidApplication;}
			set {guidApplication = value;}
		}
	};

	public struct ServiceProviderInformation {
		public Guid Guid;
	};

	public class NetworkPacket {
		private MemoryStream data;
		public NetworkPacket() {
			data = new MemoryStream();
		}
		internal NetworkPacket(byte[] bytes) {
			data = new MemoryStream(bytes);
		}
		public void Write(string s) {
			new BinaryWriter(data).Write(s);
		}
		public string ReadString() {
			return new BinaryReader(data).ReadString();
		}
		internal byte[] ToArray() {
			return data.ToArray();
		}
	};

	public class FindHostResponseMessage {
		private ApplicationDescription appDesc;
		private Address sender;
		private Address device;
		internal FindHostResponseMessage(ApplicationDescription appDesc, Address sender, Address device) {
			this.appDesc = appDesc;
			this.sender = sender;
			this.device = device;
		}
		public ApplicationDescription ApplicationDescription {get {return appDesc;}}
		public Address AddressSender {get {return sender;}}
		public Address AddressDevice {get {return device;}}
	};
	public class ConnectCompleteMessage {
		private ResultCode resultCode;
		internal ConnectCompleteMessage(ResultCode resultCode) {this.resultCode = resultCode;}
		public ResultCode ResultCode {get {return resultCode;}}
	};
	public class ReceiveMessage {
		private NetworkPacket receiveData;
		internal ReceiveMessage(NetworkPacket receiveData) {this.receiveData = receiveData;}
		public NetworkPacket ReceiveData {get {return receiveData;}}
	};

	public class FindHostResponseEventArgs : EventArgs {
		private FindHostResponseMessage message;
		internal FindHostResponseEventArgs(FindHostResponseMessage message) {this.message = message;}
		public FindHostResponseMessage Message {get {return message;}}
	};
	public class ConnectCompleteEventArgs : EventArgs {
		private ConnectCompleteMessage message;
		internal ConnectCompleteEventArgs(ConnectCompleteMessage message) {this.message = message;}
		public ConnectCompleteMessage Message {get {return message;}}
	};
	public class ReceiveEventArgs : EventArgs {
		private ReceiveMessage message;
		internal ReceiveEventArgs(ReceiveMessage message) {this.message = message;}
		public ReceiveMessage Message {get {return message;}}
	};
	public class SessionTerminatedEventArgs : EventArgs {};

	public delegate void FindHostResponseEventHandler(object sender, FindHostResponseEventArgs e);
	public delegate void ConnectCompleteEventHandler(object sender, ConnectCompleteEventArgs e);
	public delegate void ReceiveEventHandler(object sender, ReceiveEventArgs e);
	public delegate void SessionTerminatedEventHandler(object sender, SessionTerminatedEventArgs e);

	// One TCP stream to the single other peer. SendTo(0, ...) writes to it; a reader thread raises Receive, and SessionTerminated on EOF.
	public class Peer {
		private const int MaxFrame = 1 << 20;
		private const int ConnectTimeout = 5000;
		private readonly object sync = new object();
		private readonly object sendLock = new object();
		private TcpListener listener = null;
		private TcpClient client = null; // the other peer, once connected
		private TcpClient pending = null; // found by FindHosts, not yet Connect'ed
		private bool disposed = false;

		public event FindHostResponseEventHandler FindHostResponse;
		public event ConnectCompleteEventHandler ConnectComplete;
		public event ReceiveEventHandler Receive;
		public event SessionTerminatedEventHandler SessionTerminated;

		public Peer() {}
		/// <summary>
		/// Lists only TCP/IP whatever enumAll says; DirectPlay lists every installed service
		/// provider.
		/// </summary>
		public ServiceProviderInformation[] GetServiceProviders(bool enumAll) {
			ServiceProviderInformation tcp = new ServiceProviderInformation();
			tcp.Guid = Address.ServiceProviderTcpIp;
			return new ServiceProviderInformation[] {tcp};
		}
		/// <summary>
		/// Listens over TCP on every local address at the device address's port and takes only one
		/// joining peer; appDesc is unused, while DirectPlay hosts a session that many players can
		/// join.
		/// </summary>
		public void Host(ApplicationDescription appDesc, Address deviceAddress) {
			lock (sync) {
				listener = new TcpListener(IPAddress.Any, deviceAddress.Port);
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			}
			startThread(acceptLoop);
		}
		/// <summary>
		/// In this stub, FindHosts opens a TCP connection to the given host with a five-second
		/// timeout instead of sending a query. The connection is kept for Connect. Retry count,
		/// interval, timeout and flags are ignored, and only an address with a known IP gets an
		/// answer.
		/// </summary>
		public void FindHosts(ApplicationDescription appDesc, Address hostAddress, Address deviceAddress, object userContext,
			int retryCount, int retryInterval, int timeOut, FindHostsFlags flags) {
			startThread(delegate() {
				TcpClient c = connectTo(hostAddress);
				if (c == null || !adopt(ref pending, c)) {
					return;
				}
				Address sender = new Address(hostAddress.IP);
				sender.AddComponent(Address.KeyPort, hostAddress.Port);
				FindHostResponseEventHandler handler = FindHostResponse;
				if (handler != null) {
					handler(this, new FindHostResponseEventArgs(new FindHostResponseMessage(appDesc, sender, deviceAddress)));
				}
			});
		}
		/// <summary>
		/// Reuses the connection FindHosts left pending, else connects to hostAddress itself;
		/// ConnectComplete reports NoConnection when no link was made or a peer is already
		/// connected.
		/// </summary>
		public void Connect(ApplicationDescription appDesc, Address hostAddress, Address deviceAddress, object userContext, ConnectFlags flags) {
			startThread(delegate() {
				TcpClient c;
				lock (sync) {
					c = pending;
					pending = null;
				}
				if (c == null) {
					c = connectTo(hostAddress);
				}
				bool ok = c != null && adopt(ref client, c);
				ConnectCompleteEventHandler handler = ConnectComplete;
				if (handler != null) {
					handler(this, new ConnectCompleteEventArgs(new ConnectCompleteMessage(ok ? ResultCode.Success : ResultCode.NoConnection)));
				}
				if (ok) {
					readLoop(c);
				}
			});
		}
		/// <summary>
		/// playerId, timeOut and flags are ignored: every call goes to the single other peer as a
		/// four-byte length followed by the bytes, and a failed write is not reported to the
		/// caller.
		/// </summary>
		public void SendTo(int playerId, NetworkPacket packet, int timeOut, SendFlags flags) {
			byte[] payload = packet.ToArray();
			TcpClient c;
			bool inSession;
			lock (sync) {
				c = client;
				inSession = listener != null || client != null;
			}
			// Player 0 is every player, this one too, as DirectPlay sends without NoLoopback.
			ReceiveEventHandler self = Receive;
			if (inSession && self != null) {
				self(this, new ReceiveEventArgs(new ReceiveMessage(new NetworkPacket(payload))));
			}
			if (c == null) {
				return; // nobody to send to yet
			}
			lock (sendLock) {
				try {
					NetworkStream stream = c.GetStream();
					stream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
					stream.Write(payload, 0, payload.Length);
				} catch (Exception) {
					// the reader notices the broken connection and terminates the session
				}
			}
		}
		public void Dispose(bool disposing) {
			lock (sync) {
				disposed = true;
				if (listener != null) {
					listener.Stop();
				}
				if (pending != null) {
					pending.Close();
				}
				if (client != null) {
					client.Close();
				}
				listener = null;
				pending = null;
				client = null;
			}
		}

		private void acceptLoop() {
			TcpListener l;
			lock (sync) {
				l = listener;
			}
			if (l == null) {
				return;
			}
			TcpClient c;
			try {
				c = l.AcceptTcpClient();
				c.NoDelay = true;
			} catch (Exception) {
				return; // listener stopped by Dispose
			}
			lock (sync) {
				// the host accepts one other peer: stop listening so later joiners are refused
				l.Stop();
				listener = null;
			}
			if (adopt(ref client, c)) {
				readLoop(c);
			}
		}
		private void readLoop(TcpClient c) {
			byte[] payload;
			while ((payload = readFrame(c)) != null) {
				ReceiveEventHandler handler = Receive;
				if (handler != null) {
					handler(this, new ReceiveEventArgs(new ReceiveMessage(new NetworkPacket(payload))));
				}
			}
			lock (sync) {
				if (disposed || client != c) {
					return; // closed on purpose
				}
				client = null;
			}
			c.Close();
			SessionTerminatedEventHandler terminated = SessionTerminated;
			if (terminated != null) {
				terminated(this, new SessionTerminatedEventArgs());
			}
		}
		// next length-prefixed frame, or null on EOF, a broken socket or a bad length
		private static byte[] readFrame(TcpClient c) {
			try {
				NetworkStream stream = c.GetStream();
				byte[] header = new byte[4];
				if (!readFully(stream, header)) {
					return null;
				}
				int length = BitConverter.ToInt32(header, 0);
				if (length < 0 || length > MaxFrame) {
					return null;
				}
				byte[] payload = new byte[length];
				return readFully(stream, payload) ? payload : null;
			} catch (Exception) {
				return null;
			}
		}
		private static bool readFully(NetworkStream stream, byte[] buffer) {
			int got = 0;
			while (got < buffer.Length) {
				int n = stream.Read(buffer, got, buffer.Length - got);
				if (n <= 0) {
					return false;
				}
				got += n;
			}
			return true;
		}
		// stores c in slot unless disposed or the slot is taken, else closes c
		private bool adopt(ref TcpClient slot, TcpClient c) {
			lock (sync) {
				if (!disposed && slot == null && client == null) {
					slot = c;
					return true;
				}
			}
			c.Close();
			return false;
		}
		private static TcpClient connectTo(Address address) {
			if (address.IP == null) {
				return null;
			}
			TcpClient c = new TcpClient(address.IP.AddressFamily);
			try {
				IAsyncResult ar = c.BeginConnect(address.IP, address.Port, null, null);
				if (ar.AsyncWaitHandle.WaitOne(ConnectTimeout)) {
					c.EndConnect(ar);
					c.NoDelay = true;
					return c;
				}
			} catch (Exception) {
			}
			c.Close();
			return null;
		}
		private static void startThread(ThreadStart start) {
			Thread thread = new Thread(start);
			thread.IsBackground = true;
			thread.Start();
		}
	};
}
