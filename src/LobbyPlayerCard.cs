using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One lobby row for a single client. SetupCard stores the client id and fills in the nickname from
/// NetworkClientDataManager. It makes the name editable only on the local player's own card outside
/// Steam lobbies, and shows a kick button only to the host on other players' cards. Edits go to the
/// server through UpdateNicknameRpc, and UpdateNickname redraws the text once the shared data
/// changes.
/// </summary>
public class LobbyPlayerCard : MonoBehaviour
{
    [SerializeField] private TMP_Text nicknameText;
    [SerializeField] private InputField nickNameInputField;
    [SerializeField] private Button kickButton;

    public ulong cardClientId { get; private set; }

    public void KickPlayer()
    {
        // The IsHost check makes clicks on a non-host's copy do nothing; the host disconnects the
        // target and sends a reason string with it.
        if(NetworkManager.Singleton.IsHost) NetworkManager.Singleton.DisconnectClient(cardClientId, "Kicked by host");
    }

    public void SetupCard(ulong clientId)
    {
        cardClientId = clientId;
        nicknameText.text = NetworkClientDataManager.Singleton.GetClientData(clientId).nickname;

        //If this panel is for the local user then setup the nickname text to be editable
        if(NetworkManager.Singleton.LocalClientId == clientId && NetworkClientDataManager.Singleton.isSteamLobby == false)
        {
            nickNameInputField.gameObject.SetActive(true);

            nickNameInputField.text = NetworkClientDataManager.Singleton.GetClientData(clientId).nickname;
            // The listener fires on every keystroke, so each change is sent as its own RPC.
            nickNameInputField.onValueChanged.AddListener(ChangeNickname);

            nicknameText.gameObject.SetActive(false);
        }
        else
        {
            nicknameText.text = NetworkClientDataManager.Singleton.GetClientData(clientId).nickname;
        }

        //If this player is the host and this panel is for another player then setup the kick button
        if(NetworkManager.Singleton.IsHost && NetworkManager.Singleton.LocalClientId != clientId)
        {
            kickButton.gameObject.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        nickNameInputField.onValueChanged.RemoveListener(ChangeNickname);
    }

    private void ChangeNickname(string nickname)
    {
        NetworkClientDataManager.Singleton.UpdateNicknameRpc(cardClientId, nickname);
    }

    public void UpdateNickname()
    {
        nicknameText.text = NetworkClientDataManager.Singleton.GetClientData(cardClientId).nickname;
    }
}
