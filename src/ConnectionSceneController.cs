/*
 * Gives a pending client connection a time limit. Start launches a coroutine that waits
 * connectionTimeout seconds, then shuts networking down, shows a failure message and loads the
 * main menu two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using TMPro;

public class ConnectionSceneController : MonoBehaviour
{
    [SerializeField] private float connectionTimeout;
    [SerializeField] private TMP_Text connectionText;

    private void Start()
    {
        StartCoroutine(ConnectionTimeout());
    }

    private IEnumerator ConnectionTimeout()
    {
        // The coroutine stops when this object is destroyed, so the failure steps run only if it
        // still exists when the wait ends.
        yield return new WaitForSeconds(connectionTimeout);

        NetworkManager.Singleton.Shutdown();
        connectionText.text = "<color=#ff7d7d>Connection Failed</color>";
        Debug.LogError("Connection to host failed!");

        yield return new WaitForSeconds(2f);
        SceneController.Singleton.LoadScene("Main_Menu");
    }
}
