/*
 * Builds the list of lobby cards and lays it out. Start subscribes to NetworkClientDataManager's
 * added, updated and removed events, then creates a card for each client already known. Cards stay
 * in the list in creation order, and Update places them every frame in a column below the parent's
 * anchored position.
 */
using UnityEngine;
using System.Collections.Generic;

public class LobbyPlayerCardsController : MonoBehaviour
{
    [SerializeField] private GameObject playerCard;

    private RectTransform rt;
    private List<LobbyPlayerCard> cards = new();

    private void Start()
    {
        rt = GetComponent<RectTransform>();

        NetworkClientDataManager.Singleton.onDataAdded.AddListener(AddPlayer);
        NetworkClientDataManager.Singleton.onDataUpdated.AddListener(UpdatePlayer);
        NetworkClientDataManager.Singleton.onDataRemoved.AddListener(RemovePlayer);
        
        foreach(var clientData in NetworkClientDataManager.Singleton.GetAllClientData())
        {
            AddPlayer(clientData.clientId);
        }
    }

    private void OnDestroy()
    {
        // The manager may already be gone during shutdown, so unsubscribing is skipped in that
        // case.
        if(NetworkClientDataManager.Singleton == null) return;

        NetworkClientDataManager.Singleton.onDataAdded.RemoveListener(AddPlayer);
        NetworkClientDataManager.Singleton.onDataUpdated.RemoveListener(UpdatePlayer);
        NetworkClientDataManager.Singleton.onDataRemoved.RemoveListener(RemovePlayer);
    }

    private void Update()
    {
        for(int i = 0; i < cards.Count; ++i)
        {
            // Worked example: the third card (i = 2) lands at the parent's position + (-150, 250)
            // + (0, -240), which is the parent's position + (-150, 10).
            cards[i].GetComponent<RectTransform>().anchoredPosition 
            = rt.anchoredPosition + new Vector2(-150, 250) + new Vector2(0, -120) * i;
        }
    }

    private void AddPlayer(ulong clientId)
    {
        var pc = Instantiate(playerCard, this.transform);
        pc.GetComponent<LobbyPlayerCard>().SetupCard(clientId);
        cards.Add(pc.GetComponent<LobbyPlayerCard>());
    }

    private void RemovePlayer(ulong clientId)
    {
        // -1 means no match, so removing an unknown id does nothing.
        int toRemove = -1;
        for(int i = 0; i < cards.Count; ++i)
        {
            if(cards[i].cardClientId == clientId) 
            {
                toRemove = i;
                break;
            }
        }

        if(toRemove == -1) return;

        Destroy(cards[toRemove].gameObject);
        cards.RemoveAt(toRemove);
    }

    private void UpdatePlayer(ulong clientId)
    {
        foreach(var card in cards)
        {
            // There is no break, so every card with this id is refreshed.
            if(card.cardClientId == clientId) card.UpdateNickname();
        }
    }
}
