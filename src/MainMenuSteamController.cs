/*
 * Handles Steam hosting and joining through the Steam Networking Sockets transport. HostSteam
 * starts a host and publishes the host's Steam ID as the "connect" rich-presence value, while
 * JoinSteam only opens the friends overlay. When the player joins a friend from that overlay,
 * Steam raises the join-requested callback registered in Start. OnRichPresenceJoinRequested parses
 * the connect string back into a Steam ID and starts a client aimed at that ID.
 */
using Netcode.Transports;
using Unity.Netcode;
using UnityEngine;
using Steamworks;
using TMPro;

public class MainMenuSteamController : MonoBehaviour
{
    //The RichPresenceJoinRequested callback lets us connect when a join is requested through the friends overlay
    private Callback<GameRichPresenceJoinRequested_t> _joinRequestCallback;

    private void Start()
    {
        if(SteamManager.initialized)
        {
            // The callback exists only when Steam is running, which is why OnDestroy disposes it
            // with a null check.
            _joinRequestCallback = Callback<GameRichPresenceJoinRequested_t>.Create(OnRichPresenceJoinRequested);
        }
    }

    private void OnDestroy()
    {
        _joinRequestCallback?.Dispose();
    }
    
    public void HostSteam()
    {
        if(!SteamManager.initialized) return;

        var transport = NetworkManager.Singleton.GetComponent<SteamNetworkingSocketsTransport>();
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = transport;

        SteamFriends.SetRichPresence("connect", SteamUser.GetSteamID().ToString());

        NetworkClientDataManager.Singleton.ClearData();
        var success = NetworkManager.Singleton.StartHost();
        Debug.Log("Starting Steam host! Success: " + success);

        if(success)
        {            
            SceneController.Singleton.LoadSceneNetworked("Lobby");
        }
    }

    public void JoinSteam()
    {
        if(!SteamManager.initialized) return;  

        SteamFriends.ActivateGameOverlay("Friends");
    }

    private void OnRichPresenceJoinRequested(GameRichPresenceJoinRequested_t callback)
    {
        Debug.Log("Attempting to join game!");
        // A connect string that isn't a number is ignored, and the player stays in the menu.
        if (ulong.TryParse(callback.m_rgchConnect, out ulong steamID))
        {
            var transport = NetworkManager.Singleton.GetComponent<SteamNetworkingSocketsTransport>();
            NetworkManager.Singleton.NetworkConfig.NetworkTransport = transport;
            // The target ID has to be set before StartClient, which opens the connection.
            transport.ConnectToSteamID = steamID;
            
            Debug.Log("Joining Steam user: " + SteamFriends.GetFriendPersonaName((CSteamID)steamID));
            var success =  NetworkManager.Singleton.StartClient();
            Debug.Log("Starting Steam client! Success: " + success);

            if(success)
            {
                SceneController.Singleton.LoadScene("Connecting");
                NetworkClientDataManager.Singleton.ClearData();
            }
        }
    }
}
