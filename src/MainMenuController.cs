/*
 * Sets the main menu's welcome and status texts according to whether Steam initialised. Without
 * Steam it shows a generic greeting and disables both Steam buttons, so Steam hosting and joining
 * can't be started from this menu.
 */
using Unity.Netcode;
using UnityEngine;
using Steamworks;
using TMPro;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    [SerializeField] private TMP_Text welcomeText;
    [SerializeField] private TMP_Text connectionText;
    [SerializeField] private Button hostSteamButton;
    [SerializeField] private Button joinSteamButton;

    private void Start()
    {
        if(SteamManager.initialized) 
        {
            SteamInitialized();
            return;
        }
        SteamNotInitialized();
    }

    private void SteamInitialized()
    {
        // The name shown is the persona name of the signed-in Steam user.
        welcomeText.text = "Welcome " + SteamFriends.GetPersonaName();
        connectionText.text = "Steam Connected";
    }

    private void SteamNotInitialized()
    {
        welcomeText.text = "Welcome Player";
        connectionText.text = "Steam <color=#e67864>NOT</color> Connected";
        hostSteamButton.interactable = false;
        joinSteamButton.interactable = false;
    }
}
