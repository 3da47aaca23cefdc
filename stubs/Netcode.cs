// Stand-in for Unity Netcode for GameObjects and its transports: one kept NetworkManager; peers talk
// JSON lines over TCP on this machine, handled on the main thread; the host's NetworkBehaviours spawn
// on the first network tick, and Harmony routes each [Rpc] method to the peers that its SendTo names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;

namespace Unity.Netcode
{
	public enum SendTo { Server, NotServer }

	[AttributeUsage(AttributeTargets.Method)]
	public class RpcAttribute : Attribute
	{
		public readonly SendTo target;
		public RpcAttribute(SendTo target) => this.target = target;
	}

	public struct RpcParams
	{
		public RpcReceiveParams Receive;
	}

	public struct RpcReceiveParams
	{
		public ulong SenderClientId;
	}

	public abstract class NetworkTransport : MonoBehaviour
	{
		internal abstract (string address, int port) Listen { get; }
		internal abstract (string address, int port) Connect { get; }
	}

	public class NetworkConfig
	{
		public NetworkTransport NetworkTransport;
	}

	public class NetworkSceneManager
	{
		public void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
		{
			// The mode is ignored, the load is always single, and nothing is returned; Netcode
			// also loads additively and returns a SceneEventProgressStatus.
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
			NetworkManager.Singleton.SendToClients("scene", sceneName);
		}
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public NetworkManager NetworkManager => NetworkManager.Singleton;
		public bool IsSpawned { get; internal set; }
		public virtual void OnNetworkSpawn() { }
	}

	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager Singleton { get; private set; }
		public const ulong ServerClientId = 0;

		public NetworkConfig NetworkConfig = new();
		public NetworkSceneManager SceneManager = new();
		public event Action<ulong> OnClientConnectedCallback;
		public event Action<ulong> OnClientDisconnectCallback;
		public bool IsHost { get; private set; }
		public bool IsListening { get; private set; }
		public ulong LocalClientId { get; private set; }
		public string DisconnectReason { get; private set; } = "";

		private static bool bypass;
		private List<NetworkBehaviour> spawned = new();
		private bool spawnDue;
		private readonly ConcurrentQueue<(Peer peer, string line)> inbox = new();
		private readonly Dictionary<ulong, Peer> clients = new();
		private TcpListener listener;
		private Peer server;
		private ulong nextClientId;
		private int session;

		/// <summary>
		/// One connection; what it receives goes to the inbox, and its end as a null line.
		/// </summary>
		private class Peer
		{
			public ulong id;
			public readonly int session;
			private readonly TcpClient tcp;
			private readonly StreamWriter writer;

			public Peer(TcpClient tcp, int session)
			{
				this.tcp = tcp;
				this.session = session;
				writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
			}

			public void Send(params object[] message)
			{
				try { writer.WriteLine(JsonSerializer.Serialize(message)); } catch (Exception) { }
			}

			public void Close() => tcp.Close();

			public void Receive(ConcurrentQueue<(Peer, string)> inbox) => Background(() =>
			{
				try
				{
					var reader = new StreamReader(tcp.GetStream());
					for (string line; (line = reader.ReadLine()) != null;) inbox.Enqueue((this, line));
				}
				catch (Exception) { }
				inbox.Enqueue((this, null));
			});
		}

		private static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

		static NetworkManager()
		{
			var harmony = new Harmony("netcode.standin");
			var prefix = new HarmonyMethod(typeof(NetworkManager).GetMethod(nameof(RoutePrefix), BindingFlags.Static | BindingFlags.NonPublic));
			foreach (var m in typeof(NetworkManager).Assembly.GetTypes()
				.SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(m => m.IsDefined(typeof(RpcAttribute))))
			{
				harmony.Patch(m, prefix);
			}
		}

		private void Awake()
		{
			Singleton = this;
			DontDestroyOnLoad(gameObject);
		}

		private void OnDestroy()
		{
			Shutdown();
			Singleton = null;
		}

		public bool StartHost()
		{
			if (IsListening) return false;
			var (address, port) = NetworkConfig.NetworkTransport.Listen;
			try
			{
				listener = new TcpListener(IPAddress.Parse(address), port);
				// SO_REUSEADDR, so that a new host can listen while the last one's connections linger.
				listener.Server.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
				listener.Start();
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				return false;
			}
			Begin();
			// Netcode spawns and reports the host's own connection inside StartHost, but here both
			// wait for the NetworkManager's next Update, after StartHost has returned.
			IsHost = spawnDue = true;
			nextClientId = 1;
			var (accepting, current) = (listener, session);
			Background(() =>
			{
				try
				{
					while (true)
					{
						var peer = new Peer(accepting.AcceptTcpClient(), current);
						inbox.Enqueue((peer, "[\"accept\"]"));
						peer.Receive(inbox);
					}
				}
				catch (Exception) { }
			});
			return true;
		}

		public bool StartClient()
		{
			if (IsListening) return false;
			Begin();
			var ((address, port), current) = (NetworkConfig.NetworkTransport.Connect, session);
			// A connect that fails, or an address that isn't one, leaves the client waiting until Shutdown.
			Background(() =>
			{
				try
				{
					var tcp = new TcpClient();
					tcp.Connect(IPAddress.Parse(address), port);
					new Peer(tcp, current).Receive(inbox);
				}
				catch (Exception) { }
			});
			return true;
		}

		private void Begin()
		{
			session++;
			IsListening = true;
			LocalClientId = 0;
			DisconnectReason = "";
		}

		public void DisconnectClient(ulong clientId, string reason)
		{
			if (!clients.Remove(clientId, out var peer)) return;
			peer.Send("bye", reason);
			peer.Close();
			OnClientDisconnectCallback?.Invoke(clientId);
		}

		internal void SendToClients(params object[] message)
		{
			foreach (var peer in clients.Values) peer.Send(message);
		}

		/// <summary>
		/// Closes everything and despawns, without firing callbacks here.
		/// </summary>
		public void Shutdown()
		{
			session++;
			listener?.Stop();
			server?.Close();
			foreach (var peer in clients.Values) peer.Close();
			(listener, server) = (null, null);
			clients.Clear();
			spawned.ForEach(b => b.IsSpawned = false);
			spawned.Clear();
			IsListening = IsHost = spawnDue = false;
		}

		private void Update()
		{
			if (spawnDue)
			{
				spawnDue = false;
				Spawn();
			}
			while (inbox.TryDequeue(out var item)) Handle(item.peer, item.line);
		}

		private void Handle(Peer peer, string line)
		{
			if (peer.session != session)
			{
				peer.Close();
				return;
			}
			if (line == null)
			{
				// The server loses that client; a client loses the server and keeps the reason it was sent.
				if (clients.Remove(peer.id)) OnClientDisconnectCallback?.Invoke(peer.id);
				else if (peer == server) OnClientDisconnectCallback?.Invoke(LocalClientId);
				return;
			}
			var message = JsonDocument.Parse(line).RootElement;
			switch (message[0].GetString())
			{
				case "accept":
					peer.id = nextClientId++;
					clients[peer.id] = peer;
					peer.Send("hello", peer.id, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
					OnClientConnectedCallback?.Invoke(peer.id);
					break;
				case "hello":
					server = peer;
					LocalClientId = message[1].GetUInt64();
					UnityEngine.SceneManagement.SceneManager.LoadScene(message[2].GetString());
					Spawn();
					break;
				case "scene":
					UnityEngine.SceneManagement.SceneManager.LoadScene(message[1].GetString());
					break;
				case "bye":
					DisconnectReason = message[1].GetString();
					break;
				case "rpc":
					Run(message[1].GetString(), message[2].GetString(), message[3], peer.id);
					break;
			}
		}

		private void Spawn()
		{
			// Every NetworkBehaviour in the visible scene spawns, on the host and on each client
			// alike, with no NetworkObject needed; Netcode spawns only objects that have a
			// NetworkObject.
			spawned = Engine.Behaviours(Engine.roots.ToList()).OfType<NetworkBehaviour>().ToList();
			foreach (var b in spawned)
			{
				b.IsSpawned = true;
				b.OnNetworkSpawn();
			}
			OnClientConnectedCallback?.Invoke(LocalClientId);
		}

		private static bool RoutePrefix(NetworkBehaviour __instance, MethodBase __originalMethod, object[] __args)
		{
			if (bypass)
			{
				bypass = false;
				return true;
			}
			var nm = Singleton;
			var message = new object[] { "rpc", __instance.GetType().Name, __originalMethod.Name, __args };
			if (__originalMethod.GetCustomAttribute<RpcAttribute>().target == SendTo.NotServer)
			{
				if (nm.IsHost) nm.SendToClients(message);
			}
			else if (nm.IsHost) nm.Run(__instance.GetType().Name, __originalMethod.Name, JsonSerializer.SerializeToElement(__args), nm.LocalClientId);
			else nm.server?.Send(message);
			return false;
		}

		private void Run(string type, string method, JsonElement args, ulong sender)
		{
			// An RPC finds its target by class name alone, so with two spawned behaviours of one
			// class the first always receives it; Netcode routes by network object and behaviour.
			var b = spawned.FirstOrDefault(s => s.GetType().Name == type);
			var m = b?.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) return;
			var values = m.GetParameters().Select((p, i) => p.ParameterType == typeof(RpcParams)
				? new RpcParams { Receive = { SenderClientId = sender } }
				: args[i].Deserialize(p.ParameterType)).ToArray();
			bypass = true;
			m.Invoke(b, values);
		}
	}
}

namespace Unity.Netcode.Transports.UTP
{
	public class UnityTransport : NetworkTransport
	{
		public struct ConnectionAddressData
		{
			public string Address;
			public ushort Port;
			public string ServerListenAddress;
		}

		public ConnectionAddressData ConnectionData;
		internal override (string address, int port) Listen => (ConnectionData.ServerListenAddress, ConnectionData.Port);
		internal override (string address, int port) Connect => (ConnectionData.Address, ConnectionData.Port);

		public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) =>
			ConnectionData = new() { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress ?? ipv4Address };
	}
}

namespace Netcode.Transports
{
	public class SteamNetworkingSocketsTransport : Unity.Netcode.NetworkTransport
	{
		public ulong ConnectToSteamID;

		// Steam's relay stands in as a port on this machine, derived from the host's Steam id.
		private static (string, int) On(ulong steamId) => ("127.0.0.1", 20000 + (int)(steamId % 40000));
		internal override (string address, int port) Listen => On(SteamUser.GetSteamID().m_SteamID);
		internal override (string address, int port) Connect => On(ConnectToSteamID);
	}
}
