// Stand-in for the Steam client and service (Steamworks), as on a machine where Steam isn't running.
using System;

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

		public static Callback<T> Create(DispatchDelegate func) => new();
	}

	public static class SteamAPI
	{
		public static bool Init() => false;
		public static void RunCallbacks() { }
		public static void Shutdown() => UnityEngine.Debug.Log("SteamAPI.Shutdown");
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => default;
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => "";
		public static string GetFriendPersonaName(CSteamID steamIDFriend) => "";
		public static bool SetRichPresence(string pchKey, string pchValue) => false;
		public static void ActivateGameOverlay(string pchDialog) { }
	}
}
