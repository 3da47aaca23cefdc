/*
 * Shows why the session ended, using NetworkManager's disconnect reason or fallback text when that
 * is empty, and returns to the main menu on any left click.
 */
using Unity.Netcode;
using UnityEngine;
using TMPro;

public class DisconnectSceneController : MonoBehaviour
{
    [SerializeField] private TMP_Text disconnectReason;

    private void Start()
    {
        string reason = NetworkManager.Singleton.DisconnectReason;
        Debug.Log(reason);
        disconnectReason.text = (reason.Length > 0) ? reason : "Session was abruptly closed";
    }

    private void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            SceneController.Singleton.LoadScene("Main_Menu");
        }
    }
}
