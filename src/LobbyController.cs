/*
 * Shows the lobby title and lets the player leave. Start shows the transport address for non-Steam
 * lobbies, but Update then replaces the title every frame with the session name.
 */
using Netcode.Transports;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using TMPro;

public class LobbyController : MonoBehaviour
{
    [SerializeField] private TMP_Text lobbyTitleText;
    
    private void Start()
    {
        if(NetworkClientDataManager.Singleton.isSteamLobby == false)
        {
            lobbyTitleText.text = NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Address;
        }
    }

    private void Update()
    {
        lobbyTitleText.text = NetworkClientDataManager.Singleton.GetGameSessionName();
    }

    public void DisconnectFromLobby()
    {
        NetworkEventManager.Singleton.Disconnect();
    }
}
