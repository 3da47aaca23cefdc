/*
 * Keeps a table of each connected client's id, Steam ID and nickname. The table survives scene
 * loads and is mirrored from the server to every client. Each peer sends its own entry to the
 * server when the network object spawns; the server stores it, raises onDataAdded, then resends
 * the whole table to non-server peers, which add only the entries they lack. Removals and nickname
 * changes also go through the server first and are then broadcast, and the three events tell UI
 * code what changed.
 */
using System.Collections.Generic;
using Data;
using Netcode.Transports;
using Unity.Netcode;
using UnityEngine;
using Steamworks;

public class NetworkClientDataManager : NetworkBehaviour
{
    private Dictionary<ulong, ClientData> connectedClientData = new();

    public static NetworkClientDataManager Singleton { get; private set; }
    public bool isSteamLobby { get; private set; } = false;
    
    public ClientIdEvent onDataAdded;
    public ClientIdEvent onDataUpdated;
    public ClientIdEvent onDataRemoved;

    #region Setup

    private void Awake()
    {
        // A second instance destroys its own object, so only the first one stays as Singleton.
        if(Singleton != null)
        {
            Destroy(this.gameObject);
            return;
        }

        Singleton = this;
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {
        // Listeners have to subscribe after this runs, because these assignments replace any
        // earlier event objects.
        onDataAdded = new ClientIdEvent();
        onDataUpdated = new ClientIdEvent();
        onDataRemoved = new ClientIdEvent();
    }

    public override void OnNetworkSpawn()
    {
        // The lobby type depends on which transport the NetworkManager was started with.
        isSteamLobby = NetworkManager.Singleton.NetworkConfig.NetworkTransport is SteamNetworkingSocketsTransport;

        ulong localClientId = NetworkManager.Singleton.LocalClientId;

        // LAN players, and Steam lobbies where Steam isn't running, send Steam ID 0 and a name
        // built from their client id, for example "LAN Player 2".
        if(isSteamLobby && SteamManager.initialized)
        {
            SendInitialClientDataRpc(localClientId, (ulong)SteamUser.GetSteamID(), SteamFriends.GetPersonaName());
        }
        else SendInitialClientDataRpc(localClientId, 0, "LAN Player " + localClientId);
    }

    [Rpc(SendTo.Server)]
    private void SendInitialClientDataRpc(ulong clientId, ulong steamId, string nickname, RpcParams rpcParams = default)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;
        // The sender must match the claimed id, and a second entry for an id already stored is
        // ignored, so each client registers only once.
        if(clientId != rpcParams.Receive.SenderClientId || connectedClientData.ContainsKey(clientId)) return;

        ClientData newClient = new ClientData(clientId, steamId, nickname);

        connectedClientData.Add(clientId, newClient);
        onDataAdded.Invoke(clientId);

        Debug.Log("Data was sent by client " + clientId + " with nickname [" + newClient.nickname + "]");

        // The full table is resent on every join; peers already connected get repeat entries,
        // which their ContainsKey check drops, while the newcomer receives everyone.
        AddAllClientData();
    }

    private void AddAllClientData()
    {
        foreach(var client in connectedClientData)
        {
            AddClientDataEntryRpc(client.Value.clientId, client.Value.steamId, client.Value.nickname);
        }
    }

    public void RemoveClientData(ulong clientId)
    {
        connectedClientData.Remove(clientId);
        onDataRemoved.Invoke(clientId);

        RemoveClientDataEntryRpc(clientId);
    }

    [Rpc(SendTo.NotServer)]
    private void AddClientDataEntryRpc(ulong clientId, ulong steamId, string nickname)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        ClientData client = new(clientId, steamId, nickname);
        if(!connectedClientData.ContainsKey(clientId))
        {
            Debug.Log("Received new client data from host: " + client);
            connectedClientData.Add(clientId, client);
            onDataAdded.Invoke(clientId);
        }
    }

    [Rpc(SendTo.NotServer)]
    private void RemoveClientDataEntryRpc(ulong clientId)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        Debug.Log("Received removal request from host for client: " + connectedClientData[clientId]);
        connectedClientData.Remove(clientId);
        onDataRemoved.Invoke(clientId);
    }

    [Rpc(SendTo.Server)]
    public void UpdateNicknameRpc(ulong clientId, string nickname, RpcParams rpcParams = default)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;
        // Only the sender that owns an existing entry can rename it.
        if(clientId != rpcParams.Receive.SenderClientId || !connectedClientData.ContainsKey(clientId)) return;
        
        //Update the server version first then send an rpc to tell clients to update too
        connectedClientData[clientId].nickname = nickname;
        onDataUpdated.Invoke(clientId);

        UpdateClientNicknameRpc(clientId, nickname);
    }

    [Rpc(SendTo.NotServer)]
    private void UpdateClientNicknameRpc(ulong clientId, string nickname)
    {
        if(NetworkManager == null || !NetworkManager.IsListening) return;

        connectedClientData[clientId].nickname = nickname;
        onDataUpdated.Invoke(clientId);
    }
    #endregion

    #region Getters

    public string GetGameSessionName()
    {
        if(!IsSpawned || !ContainsData()) return "???'s Game";

        // The host's entry is stored under ServerClientId, so the title is the host's nickname
        // followed by "'s Game".
        return connectedClientData[NetworkManager.ServerClientId].nickname + "'s Game";
    }
    
    public ClientData[] GetAllClientData()
    {
        // Returns a new array, so the result doesn't change when entries are later added or
        // removed.
        ClientData[] data = new ClientData[connectedClientData.Count];
        int i = 0;
        foreach(var kvp in connectedClientData)
        {
            data[i] = kvp.Value;
            ++i;
        }

        return data;
    }

    public ClientData GetClientData(ulong clientId)
    {
        // Throws KeyNotFoundException for an unknown id.
        return connectedClientData[clientId];
    }

    #endregion
    
    public void ClearData()
    {
        connectedClientData.Clear();
    }
    
    public bool ContainsData()
    {
        return connectedClientData.Count > 0;
    }
}
