// The start: plays the engine's part. It registers the scenes in build order, each with the objects
// and serialized fields that the scripts use, runs frames, and maps one typed line to one thing a
// player does on the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Netcode.Transports;
using Steamworks;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		// The array position is the build index, so Boot must stay first: LoadScene(0) below loads
		// it, and each name is what LoadScene(string) looks up.
		SceneManager.scenes = new (string, Action)[]
		{
			("Boot", Boot), ("Main_Menu", MainMenu), ("Connecting", Connecting), ("Lobby", Lobby), ("Disconnected", Disconnected)
		};
		// Console.ReadLine blocks, so a background thread feeds lines into this queue while the
		// main thread keeps running frames; CompleteAdding at end of input makes IsCompleted true
		// once the queue drains, which ends the loop.
		var input = new BlockingCollection<string>();
		new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		SceneManager.LoadScene(0);
		while (!input.IsCompleted)
		{
			// TryTake never waits, so at most one command runs per frame and frames go on when
			// nothing was typed, with line left null.
			if (input.TryTake(out var line) && line.Trim() == "quit") break;
			// Split with a count of 2 keeps the rest of the line whole, so "name Ann Lee" gives
			// the command "name" and the argument "Ann Lee".
			if (line != null) Do(line.Trim().Split(' ', 2));
			Engine.Frame();
			// Do set the flag before this frame ran, so GetMouseButtonDown sees a typed click
			// during exactly one frame's Updates.
			Input.clicked = false;
			Thread.Sleep(15);
		}
		// Kill removes each object from roots, hence the copy; killing them runs OnDestroy on
		// awoken behaviours, so the NetworkManager shuts its connections down before the program
		// ends.
		Engine.roots.ToList().ForEach(Engine.Kill);
	}

	private static void Do(string[] command)
	{
		// A command without an argument gets an empty string; an unknown command falls through the
		// switch and does nothing.
		string arg = command.Length > 1 ? command[1] : "";
		switch (command[0])
		{
			case "host": Press("Host LAN"); break;
			case "join": Type("Address", arg); Press("Join LAN"); break;
			case "hoststeam": Press("Host Steam"); break;
			case "joinsteam": Press("Join Steam"); break;
			case "steamjoin": if (ulong.TryParse(arg, out var friend)) SteamFriends.JoinGame(friend); break;
			case "name": Type("Name", arg); break;
			case "kick":
				// kick n takes the nth card in the order the screen lists them, counting from 1:
				// "kick 2" gives index 1. A non-number gives -1, for which ElementAtOrDefault
				// returns null, so nothing is pressed. The inactive template card is never
				// counted, as Visible skips it.
				var card = Engine.Visible(Engine.roots.ToList()).Where(g => g.name == "PlayerCard").ElementAtOrDefault(int.TryParse(arg, out var n) ? n - 1 : -1);
				if (card != null) Press("Kick", card);
				break;
			case "leave": Press("Disconnect"); break;
			case "click": Input.clicked = true; break;
		}
	}

	/// <summary>
	/// Searches depth-first over active, living objects in screen order, and the first name match
	/// wins; within limits the search to that object and its subtree.
	/// </summary>
	private static GameObject Find(string name, GameObject within) =>
		Engine.Visible(within == null ? Engine.roots.ToList() : new List<GameObject> { within }).FirstOrDefault(g => g.name == name);

	private static void Press(string name, GameObject within = null)
	{
		// As for a player, a press does nothing when the button is missing or not interactable.
		if (Find(name, within)?.GetComponent<Button>() is { interactable: true } button) button.onClick.Invoke();
	}

	private static void Type(string name, string text)
	{
		// Assigning text raises onValueChanged only when it differs from the current text, as
		// typing would.
		if (Find(name, null)?.GetComponent<InputField>() is { } field) field.text = text;
	}

	/// <summary>
	/// Stands in for the editor's serialized fields: writes a non-public instance field by name,
	/// which reflection must find on the target's type.
	/// </summary>
	private static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

	private static TMP_Text Text(GameObject parent, string text = "")
	{
		var t = new GameObject("Text", parent).AddComponent<TMP_Text>();
		t.text = text;
		return t;
	}

	private static InputField Field(GameObject parent, string name) => new GameObject(name, parent).AddComponent<InputField>();

	private static Button Button(GameObject parent, string name, UnityAction onClick)
	{
		var button = new GameObject(name, parent).AddComponent<Button>();
		button.onClick.AddListener(onClick);
		return button;
	}

	/// <summary>
	/// Builds the objects the later scenes rely on: the NetworkManager with both transports, and
	/// one object per manager type, named after that type. The NetworkManager's Awake marks it to
	/// survive scene loads.
	/// </summary>
	private static void Boot()
	{
		var network = new GameObject("NetworkManager");
		network.AddComponent<NetworkManager>();
		network.AddComponent<UnityTransport>();
		network.AddComponent<SteamNetworkingSocketsTransport>();
		foreach (var type in new[] { typeof(SceneController), typeof(NetworkEventManager), typeof(SteamManager), typeof(NetworkClientDataManager) })
		{
			new GameObject(type.Name).AddComponent(type);
		}
	}

	private static void MainMenu()
	{
		var menu = new GameObject("Main Menu");
		var controller = menu.AddComponent<MainMenuController>();
		var lan = menu.AddComponent<MainMenuLANController>();
		var steam = menu.AddComponent<MainMenuSteamController>();
		Set(controller, "welcomeText", Text(menu));
		Set(controller, "connectionText", Text(menu));
		Button(menu, "Host LAN", lan.HostLAN);
		Set(lan, "LANAddressField", Field(menu, "Address"));
		Button(menu, "Join LAN", lan.JoinLAN);
		Set(controller, "hostSteamButton", Button(menu, "Host Steam", steam.HostSteam));
		Set(controller, "joinSteamButton", Button(menu, "Join Steam", steam.JoinSteam));
	}

	private static void Connecting()
	{
		var controller = new GameObject("Connecting").AddComponent<ConnectionSceneController>();
		Set(controller, "connectionTimeout", 5f);
		// Starts with the text the tests expect on the Connecting screen.
		Set(controller, "connectionText", Text(controller.gameObject, "Connecting..."));
	}

	private static void Lobby()
	{
		var lobby = new GameObject("Lobby");
		var controller = lobby.AddComponent<LobbyController>();
		Set(controller, "lobbyTitleText", Text(lobby));

		var prefabs = new GameObject("Prefabs");
		// Inactive, so the template card is neither shown, run nor counted by kick; only copies
		// made from it take part.
		prefabs.SetActive(false);
		var card = new GameObject("PlayerCard", prefabs).AddComponent<LobbyPlayerCard>();
		Set(card, "nicknameText", Text(card.gameObject));
		Set(card, "nickNameInputField", Field(card.gameObject, "Name"));
		Set(card, "kickButton", Button(card.gameObject, "Kick", card.KickPlayer));
		// The children were added as nickname text, Name field and Kick button; skipping the first
		// hides the other two, so a card shows only its nickname until some code activates them.
		foreach (var hidden in card.gameObject.children.Skip(1)) hidden.SetActive(false);

		// The cards controller gets the template; copies made with Instantiate get their listeners
		// retargeted, so each copy's Kick button calls that copy's KickPlayer.
		Set(new GameObject("Cards", lobby).AddComponent<LobbyPlayerCardsController>(), "playerCard", card.gameObject);
		Button(lobby, "Disconnect", controller.DisconnectFromLobby);
	}

	private static void Disconnected()
	{
		var controller = new GameObject("Disconnected").AddComponent<DisconnectSceneController>();
		Set(controller, "disconnectReason", Text(controller.gameObject));
	}
}
