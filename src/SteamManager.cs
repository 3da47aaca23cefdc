/*
 * Starts the Steam API once in a persistent singleton. It runs Steam callbacks every frame while
 * initialized and shuts the API down when that singleton is destroyed.
 */
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static SteamManager Singleton { get; private set; }

    public static bool initialized { get; private set; }

    void Awake()
    {
        if (Singleton != null)
        {
            Destroy(gameObject);
            return;
        }
        Singleton = this;
        DontDestroyOnLoad(gameObject);

        initialized = SteamAPI.Init();

        if (!initialized) 
        {
            Debug.LogError("Steamworks.NET initialization failed!");
        }
    }

    void OnDestroy()
    {
        // A destroyed duplicate returns here, so it does not shut down the API that the first
        // instance still uses.
        if (Singleton != this)
        {
            return;
        }
        Singleton = null;
        SteamAPI.Shutdown();
    }

    void Update()
    {
        if (Singleton != this) 
        {
            return;
        }

        if (!initialized)
        {
            return;
        }
        SteamAPI.RunCallbacks();
    }
}
