// Stand-in for the Steam client and service (Steamworks): signed in only when STEAM_STANDIN_USER holds
// "<steam id> <persona name>". Accounts and their rich presence are files in the folder STEAM_STANDIN_DIR,
// so that the players on this machine are each other's friends.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) => m_SteamID = id;
		public static explicit operator ulong(CSteamID id) => id.m_SteamID;
		public static explicit operator CSteamID(ulong id) => new(id);
		public override string ToString() => m_SteamID.ToString();
	}

	public struct GameRichPresenceJoinRequested_t
	{
		public CSteamID m_steamIDFriend;
		public string m_rgchConnect;
	}

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		internal static readonly List<DispatchDelegate> handlers = new();
		private DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			handlers.Add(func);
			return new() { func = func };
		}

		public void Dispose() => handlers.Remove(func);
	}

	public static class SteamAPI
	{
		internal static readonly string folder = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "steam-standin");
		internal static readonly Queue<Action> callbacks = new();
		internal static ulong id;
		internal static string persona;

		public static bool Init()
		{
			var user = Environment.GetEnvironmentVariable("STEAM_STANDIN_USER")?.Split(' ', 2);
			if (user?.Length != 2 || !ulong.TryParse(user[0], out id)) return false;
			persona = user[1];
			Directory.CreateDirectory(folder);
			Save("");
			return true;
		}

		/// <summary>
		/// An account's file holds its persona name, then its connect string.
		/// </summary>
		internal static void Save(string connect) => File.WriteAllLines(Path.Combine(folder, id.ToString()), new[] { persona, connect });

		internal static string[] Account(string file) => File.Exists(file) ? File.ReadAllLines(file) : null;
		internal static string[] Account(ulong steamId) => Account(Path.Combine(folder, steamId.ToString()));

		public static void RunCallbacks()
		{
			while (callbacks.TryDequeue(out var callback)) callback();
		}

		/// <summary>
		/// Steam clears the rich presence of a game that ends.
		/// </summary>
		public static void Shutdown()
		{
			Debug.Log("SteamAPI.Shutdown");
			if (persona != null) Save("");
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => new(SteamAPI.id);
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => SteamAPI.persona;
		public static string GetFriendPersonaName(CSteamID steamIDFriend) => SteamAPI.Account(steamIDFriend.m_SteamID)?[0] ?? "[unknown]";

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			if (pchKey == "connect") SteamAPI.Save(pchValue);
			return true;
		}

		/// <summary>
		/// Prints the overlay: every other account on this machine, with its connect string.
		/// </summary>
		public static void ActivateGameOverlay(string pchDialog)
		{
			Console.WriteLine("Steam overlay: " + pchDialog);
			foreach (var file in Directory.GetFiles(SteamAPI.folder))
			{
				if (Path.GetFileName(file) != SteamAPI.id.ToString() && SteamAPI.Account(file) is [var name, var connect]) Console.WriteLine($"  {name} ({Path.GetFileName(file)}) connect={connect}");
			}
		}

		/// <summary>
		/// The overlay's Join Game on a friend: a join request with that friend's connect string.
		/// </summary>
		internal static void JoinGame(ulong friend)
		{
			if (SteamAPI.Account(friend) is not [_, var connect]) return;
			var request = new GameRichPresenceJoinRequested_t { m_steamIDFriend = new(friend), m_rgchConnect = connect };
			SteamAPI.callbacks.Enqueue(() => Callback<GameRichPresenceJoinRequested_t>.handlers.ForEach(handle => handle(request)));
		}
	}
}
