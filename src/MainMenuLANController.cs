/*
 * Starts LAN games over the Unity Transport component. HostLAN points the transport at this
 * machine's first IPv4 address on port 12345, listening on all interfaces, then starts the host
 * and loads the lobby for everyone. JoinLAN connects to the typed address on the same port and
 * moves to the connecting scene.
 */
using Netcode.Transports;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuLANController : MonoBehaviour
{
    [SerializeField] private InputField LANAddressField;
    public void HostLAN()
    {
        var transport = NetworkManager.Singleton.GetComponent<UnityTransport>();

        string selfIp = IPAddressUtility.GetLocalIPAddress();

        transport.SetConnectionData(selfIp, 12345, "0.0.0.0");

        // Assigning the transport here selects it over the Steam transport that
        // MainMenuSteamController may have set.
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = transport;
        // Earlier session data is cleared before StartHost, so the host's own entry goes into an
        // empty table.
        NetworkClientDataManager.Singleton.ClearData();
        var success = NetworkManager.Singleton.StartHost();
        Debug.Log("Starting LAN host! Success: " + success);

        if(success)
        {            
            SceneController.Singleton.LoadSceneNetworked("Lobby");
        }
    }
    public void JoinLAN()
    {
        var transport = NetworkManager.Singleton.GetComponent<UnityTransport>();

        string address = LANAddressField.text;

        transport.SetConnectionData(address, 12345, "0.0.0.0");

        NetworkManager.Singleton.NetworkConfig.NetworkTransport = transport;
        var success = NetworkManager.Singleton.StartClient();
        Debug.Log("Starting LAN client! Success: " + success);

        if(success)
        {
            SceneController.Singleton.LoadScene("Connecting");
            NetworkClientDataManager.Singleton.ClearData();
        }
    }
}
