using Xunit;

namespace Lobby.Tests;

public class LanTests : IDisposable
{
	private readonly List<Player> players = new();

	/// <summary>
	/// A host and count - 1 clients that joined it on 127.0.0.1, each once its own card shows.
	/// </summary>
	private Player[] Lobby(int count)
	{
		for (int i = 0; i < count; i++)
		{
			var player = new Player();
			players.Add(player);
			player.Type(i == 0 ? "host" : "join 127.0.0.1");
			player.WaitFor($"[Name: LAN Player {i}]");
		}
		return players.ToArray();
	}

	public void Dispose() => players.ForEach(p => p.Dispose());

	[Fact]
	public void AJoiningClientConnectsAndEveryPeerShowsBothCards()
	{
		var (host, client) = (Lobby(2)[0], players[1]);
		Assert.Contains("== Connecting\nConnecting...\n==", client.Output);
		Assert.Equal("== Lobby\nLAN Player 0's Game\n[Name: LAN Player 0]\nLAN Player 1\n<Kick>\n<Disconnect>\n", host.WaitFor("<Kick>"));
		Assert.Equal("== Lobby\nLAN Player 0's Game\nLAN Player 0\n[Name: LAN Player 1]\n<Disconnect>\n", client.Screen);
	}

	[Fact]
	public void AThirdPlayerAppearsOnEveryPeer()
	{
		foreach (var player in Lobby(3))
		{
			// Only the host's screen lists Kick buttons, hence the optional line.
			Assert.Matches("LAN Player 0.*\n.*LAN Player 1.*\n(<Kick>\n)?.*LAN Player 2", player.WaitFor("LAN Player 2"));
		}
	}

	[Fact]
	public void RenamesReachEveryPeer()
	{
		var (host, client) = (Lobby(2)[0], players[1]);
		client.Type("name Bea");
		host.WaitFor("\nBea\n<Kick>");
		host.Type("name Ann");
		Assert.Contains("== Lobby\nAnn's Game\nAnn\n[Name: Bea]", client.WaitFor("Ann's Game"));
	}

	[Fact]
	public void AKickedClientLandsOnDisconnectedAndLeavesTheOthers()
	{
		var lobby = Lobby(3);
		lobby[0].WaitFor("LAN Player 2");
		// The host's own card lists first, so "kick 2" picks the second card, LAN Player 1, which
		// is lobby[1].
		lobby[0].Type("kick 2");
		Assert.Equal("== Disconnected\nKicked by host\n", lobby[1].WaitFor("Kicked by host"));
		lobby[2].WaitFor("== Lobby\nLAN Player 0's Game\nLAN Player 0\n[Name: LAN Player 2]\n<Disconnect>");
		lobby[0].WaitFor("[Name: LAN Player 0]\nLAN Player 2\n<Kick>\n<Disconnect>");
		lobby[1].Type("click");
		lobby[1].WaitFor("== Main_Menu");
	}

	[Fact]
	public void ALeavingClientGoesFromTheOthersAndALeavingHostDropsItsClients()
	{
		var lobby = Lobby(3);
		lobby[2].Type("leave");
		lobby[2].WaitFor("== Main_Menu");
		lobby[0].WaitFor("[Name: LAN Player 0]\nLAN Player 1\n<Kick>\n<Disconnect>");
		lobby[1].WaitFor("LAN Player 0\n[Name: LAN Player 1]\n<Disconnect>");
		lobby[0].Type("leave");
		Assert.Equal("== Disconnected\nSession was abruptly closed\n", lobby[1].WaitFor("== Disconnected"));
	}
}
