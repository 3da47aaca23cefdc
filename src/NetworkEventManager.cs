/*
 * Keeps one persistent object that listens to Netcode's connect and disconnect callbacks. On the
 * host, a leaving client's data is removed. A client that sees its own id disconnect shuts down
 * and shows the Disconnected scene. Disconnect shuts down the local side and returns to Main_Menu.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;


public class NetworkEventManager : MonoBehaviour
{
    public static NetworkEventManager Singleton { get; private set; }

    void Awake()
    {
		if (Singleton != null)
        {
			Destroy(gameObject);
			return;
		}
		Singleton = this;
		DontDestroyOnLoad(gameObject);
	}
	
    public void Disconnect()
    {
        NetworkManager.Singleton.Shutdown();
        SceneController.Singleton.LoadScene("Main_Menu");
    }
    
    void Start()
    {
        NetworkManager.Singleton.OnClientConnectedCallback += ClientConnect;
        NetworkManager.Singleton.OnClientDisconnectCallback += ClientDisconnect;
    }

    void OnDestroy()
    {
        // NetworkManager may already be gone when this is destroyed, so unsubscribing is skipped
        // in that case.
        if (NetworkManager.Singleton == null)
        return;
        NetworkManager.Singleton.OnClientConnectedCallback -= ClientConnect;
        NetworkManager.Singleton.OnClientDisconnectCallback -= ClientDisconnect;
    }

    void ClientConnect(ulong clientId)
    {
        Debug.Log("Client connected with Id: " + clientId);
    }

    void ClientDisconnect(ulong clientId)
    {
        if (NetworkManager.Singleton.IsHost)
        {
            Debug.Log("Client disconnected with Id: " + clientId);
            
            NetworkClientDataManager.Singleton.RemoveClientData(clientId);
        }
        else if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            Debug.Log("Host abandoned session!");
            NetworkManager.Singleton.Shutdown();
            SceneController.Singleton.LoadScene("Disconnected");
        }
    }
}
