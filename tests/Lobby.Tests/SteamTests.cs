/*
 * Runs several game processes side by side, each signed in as the given Steam user and all sharing
 * one temporary folder, then checks the greeting, hosting over Steam, joining through the friends
 * overlay and what a quit leaves behind. Start keeps every Player so that Dispose can kill each
 * one before it deletes the folder.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Lobby.Tests;

public class SteamTests : IDisposable
{
	/// <summary>
	/// Each user string is an id, a space, then the persona name shown on screen.
	/// </summary>
	private const string Ann = "76561190000000001 Ann", Bea = "76561190000000002 Bea", AnnId = "76561190000000001";
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets its own empty folder.
	/// </summary>
	private readonly string folder = Directory.CreateTempSubdirectory().FullName;
	private readonly List<Player> players = new();

	private Player Start(string steamUser)
	{
		players.Add(new Player(steamUser, folder));
		return players[^1];
	}

	public void Dispose()
	{
		players.ForEach(p => p.Dispose());
		Directory.Delete(folder, true);
	}

	[Fact]
	public void ASignedInPlayerIsGreetedByName()
	{
		var screen = Start(Bea).WaitFor("Welcome Bea\nSteam Connected\n");
		Assert.Contains("<Host Steam>\n<Join Steam>\n", screen);
	}

	[Fact]
	public void HostingOverSteamShowsThePersonaAndALaterLanGameIsNotSteam()
	{
		var ann = Start(Ann);
		ann.Type("hoststeam");
		Assert.Equal("== Lobby\nAnn's Game\nAnn\n<Disconnect>\n", ann.WaitFor("== Lobby\nAnn"));
		ann.Type("leave");
		ann.WaitFor("== Main_Menu");
		ann.Type("host");
		ann.WaitFor("== Lobby\nLAN Player 0's Game\n[Name: LAN Player 0]\n");
	}

	[Fact]
	public void JoiningAFriendFromTheOverlayConnectsOverSteam()
	{
		var (ann, bea) = (Start(Ann), Start(Bea));
		// This first join comes before Ann hosts, so it is only logged.
		bea.Type("steamjoin " + AnnId);
		bea.WaitFor("Attempting to join game!", true);
		ann.Type("hoststeam");
		ann.WaitFor("Ann's Game");
		bea.Type("joinsteam");
		bea.WaitFor($"Steam overlay: Friends\n  Ann ({AnnId}) connect={AnnId}\n", true);
		bea.Type("steamjoin " + AnnId);
		Assert.Equal("== Lobby\nAnn's Game\nAnn\nBea\n<Disconnect>\n", bea.WaitFor("Bea\n<Disconnect>"));
		// The game may start its Steam client only once across both join attempts.
		Assert.Single(Regex.Matches(bea.Output, "Starting Steam client"));
		Assert.Contains("== Connecting", bea.Output);
		ann.WaitFor("Ann\nBea\n<Kick>\n");
	}

	[Fact]
	public void QuittingClearsTheRichPresenceAndCallbacksWaitForSteam()
	{
		// The guest has no Steam user.
		var (ann, bea, guest) = (Start(Ann), Start(Bea), Start(null));
		ann.Type("hoststeam");
		ann.WaitFor("Ann's Game");
		guest.Type("steamjoin " + AnnId);
		ann.Close("quit");
		bea.Type("joinsteam");
		// After Ann quits, her connect value is empty.
		bea.WaitFor($"  Ann ({AnnId}) connect=\n", true);
		Assert.DoesNotContain("Attempting to join game!", guest.Output);
		Assert.StartsWith("== Main_Menu", guest.Screen);
	}
}
