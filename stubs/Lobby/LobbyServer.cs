// Stand-in for the game's lobby web service (the four .php pages that src/Network.cs asks for): an in-memory HTTP server on 127.0.0.1 that the game reaches as its http_proxy; it keeps one hosted game per ip (WriteOnlineGame/DeleteOnlineGames/ReadOnlineGames) and tells callers their ip (ip.php).
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EvreRa.Lobby {
	public class LobbyServer {
		private class Game {
			public string name, ip, version, hostname, port;
		}
		private ArrayList games = new ArrayList();
		private TcpListener listener = null;
		private int port = 0;

		// the port actually listened on (useful after Start(0))
		public int Port {
			get {return port;}
		}
		public void Start(int port) {
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Thread thread = new Thread(acceptLoop);
			thread.IsBackground = true;
			thread.Start(listener);
		}
		public void Stop() {
			if (listener != null) {
				listener.Stop();
				listener = null;
			}
		}
		// answers the request for the path's last segment; body is the raw form body, callerIp the peer's address
		public string Answer(string page, string body, string callerIp) {
			string data = body.StartsWith("data=") ? body.Substring(5) : body;
			lock (games) {
				switch (page) {
				case "ip.php":
					return callerIp;
				case "WriteOnlineGame.php": {
					string[] lines = data.Split('\n');
					if (lines.Length < 5) {
						return "error: expected name, ip, version, hostname, port";
					}
					Game game = new Game();
					game.name = lines[0];
					game.ip = lines[1];
					game.version = lines[2];
					game.hostname = lines[3];
					game.port = lines[4];
					removeGames(game.ip);
					games.Add(game);
					return "success";
				}
				case "DeleteOnlineGames.php":
					removeGames(data);
					return "success";
				case "ReadOnlineGames.php": {
					StringBuilder sb = new StringBuilder();
					foreach (Game game in games) {
						sb.Append(game.name + "\n" + game.ip + "\n" + game.version + "\n" + game.hostname + "\n" + game.port + "\n");
					}
					return sb.ToString();
				}
				}
			}
			return null;
		}
		private void removeGames(string ip) {
			for (int i = games.Count - 1; i >= 0; i--) {
				if (((Game)games[i]).ip == ip) {
					games.RemoveAt(i);
				}
			}
		}
		private void acceptLoop(object state) {
			TcpListener l = (TcpListener)state;
			while (true) {
				TcpClient client;
				try {
					client = l.AcceptTcpClient();
				} catch (Exception) {
					return; // stopped
				}
				ThreadPool.QueueUserWorkItem(serve, client);
			}
		}
		private void serve(object state) {
			TcpClient client = (TcpClient)state;
			try {
				client.ReceiveTimeout = 10000;
				NetworkStream stream = client.GetStream();
				string[] request = readLine(stream).Split(' ');
				if (request.Length < 2) {
					return;
				}
				int length = 0;
				bool expectContinue = false;
				string header;
				while ((header = readLine(stream)) != "") {
					int colon = header.IndexOf(':');
					if (colon < 0) {
						continue;
					}
					string name = header.Substring(0, colon).Trim().ToLower();
					string value = header.Substring(colon + 1).Trim();
					if (name == "content-length") {
						length = int.Parse(value);
					} else if (name == "expect" && value.ToLower() == "100-continue") {
						expectContinue = true;
					}
				}
				if (expectContinue) {
					write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				}
				byte[] body = new byte[length];
				int got = 0;
				while (got < length) {
					int n = stream.Read(body, got, length - got);
					if (n <= 0) {
						break;
					}
					got += n;
				}
				// request target is absolute (http://host/path?query) when we are the proxy, or just /path
				string path = request[1];
				int query = path.IndexOf('?');
				if (query >= 0) {
					path = path.Substring(0, query);
				}
				string page = path.Substring(path.LastIndexOf('/') + 1);
				string callerIp = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
				string answer = Answer(page, Encoding.UTF8.GetString(body, 0, got), callerIp);
				string status = answer != null ? "200 OK" : "404 Not Found";
				if (answer == null) {
					answer = "not found";
				}
				Console.Out.WriteLine("{0} {1} -> {2}", request[0], request[1], answer.Replace("\n", "\\n"));
				byte[] content = Encoding.UTF8.GetBytes(answer);
				// no Content-Length: the body ends when we close. The game never closes its HttpWebResponse, and Mono only
				// frees the connection (2 per host) on its own when it reads to EOF; with a Content-Length the 3rd POST hangs.
				write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nConnection: close\r\n\r\n");
				stream.Write(content, 0, content.Length);
			} catch (Exception e) {
				Console.Out.WriteLine("lobby: " + e.Message);
			} finally {
				client.Close();
			}
		}
		private static string readLine(Stream stream) {
			StringBuilder sb = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n') {
				if (b != '\r') {
					sb.Append((char)b);
				}
			}
			return sb.ToString();
		}
		private static void write(Stream stream, string text) {
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		public static void Main(string[] args) {
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			LobbyServer server = new LobbyServer();
			server.Start(port);
			Console.Out.WriteLine("lobby stand-in on 127.0.0.1:{0}; run the game with http_proxy=http://127.0.0.1:{0}", server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
