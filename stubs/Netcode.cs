// Stand-in for Unity Netcode for GameObjects and its transports: one kept NetworkManager; the host's
// NetworkBehaviours spawn on the first network tick, and Harmony routes each [Rpc] method to the peer
// that its SendTo names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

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

	public abstract class NetworkTransport : MonoBehaviour { }

	public class NetworkConfig
	{
		public NetworkTransport NetworkTransport;
	}

	public class NetworkSceneManager
	{
		public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) => UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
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
			IsListening = IsHost = spawnDue = true;
			LocalClientId = 0;
			DisconnectReason = "";
			return true;
		}

		public bool StartClient()
		{
			if (IsListening) return false;
			IsListening = true;
			DisconnectReason = "";
			return true;
		}

		public void DisconnectClient(ulong clientId, string reason) { }

		/// <summary>
		/// Closes everything and despawns, without firing callbacks here.
		/// </summary>
		public void Shutdown()
		{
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
		}

		private void Spawn()
		{
			spawned = Engine.Behaviours().OfType<NetworkBehaviour>().ToList();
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
			var args = JsonSerializer.SerializeToElement(__args);
			if (nm.IsHost && __originalMethod.GetCustomAttribute<RpcAttribute>().target == SendTo.Server)
			{
				nm.Run(__instance.GetType().Name, __originalMethod.Name, args, nm.LocalClientId);
			}
			return false;
		}

		private void Run(string type, string method, JsonElement args, ulong sender)
		{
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

		public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) =>
			ConnectionData = new() { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress ?? ipv4Address };
	}
}

namespace Netcode.Transports
{
	public class SteamNetworkingSocketsTransport : Unity.Netcode.NetworkTransport
	{
		public ulong ConnectToSteamID;
	}
}
