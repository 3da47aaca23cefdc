/*
 * Drives one game process per test with no Steam user set, through Player, which starts the game
 * and waits for the main menu before any test step runs. Each test types console commands and
 * waits until the latest printed screen holds some text. Together the tests cover the boot delay,
 * the Steam-less menu, hosting, renaming and leaving a LAN lobby, joins with no host, and a clean
 * exit.
 */
using Xunit;

namespace Lobby.Tests;

public class MenuTests
{
	[Fact]
	public void BootMovesOnToTheMainMenuAfterOneSecond()
	{
		using var player = new Player();
		Assert.StartsWith("== Boot", player.Screens[0].text);
		Assert.StartsWith("== Main_Menu", player.Screens[1].text);
		// Each Screens entry is stamped when its closing "==" line arrives, so this difference is
		// the boot screen's time on display.
		Assert.InRange((player.Screens[1].at - player.Screens[0].at).TotalSeconds, 0.9, 3);
	}

	[Fact]
	public void WithoutSteamTheMenuGreetsPlayerAndSteamButtonsDoNothing()
	{
		using var player = new Player();
		var screen = player.WaitFor("Welcome Player");
		Assert.Contains("Steam <color=#e67864>NOT</color> Connected", screen);
		Assert.Contains("<Host Steam> (can't press)\n<Join Steam> (can't press)", screen);
		// The Steam host command comes first so that the following plain host proves input is
		// still read while the Steam one left no trace in the log.
		player.Type("hoststeam");
		player.Type("host");
		player.WaitFor("== Lobby");
		Assert.DoesNotContain("Steam host", player.Output);
	}

	[Fact]
	public void HostingOnLanShowsTheHostsCardAndGame()
	{
		using var player = new Player();
		player.Type("host");
		var screen = player.WaitFor("[Name: LAN Player 0]");
		Assert.Equal("== Lobby\nLAN Player 0's Game\n[Name: LAN Player 0]\n<Disconnect>\n", screen);
	}

	[Fact]
	public void RenamingTheHostRenamesTheGame()
	{
		using var player = new Player();
		player.Type("host");
		player.WaitFor("[Name: LAN Player 0]");
		player.Type("name Ann");
		Assert.Contains("[Name: Ann]", player.WaitFor("Ann's Game"));
	}

	[Fact]
	public void LeavingReturnsToTheMenuAndHostingAgainStartsAFreshLobby()
	{
		using var player = new Player();
		player.Type("host");
		player.WaitFor("[Name: LAN Player 0]");
		player.Type("name Ann");
		player.WaitFor("Ann's Game");
		player.Type("leave");
		player.WaitFor("== Main_Menu");
		player.Type("host");
		// The exact match shows the name Ann from the earlier lobby did not carry over.
		Assert.Equal("== Lobby\nLAN Player 0's Game\n[Name: LAN Player 0]\n<Disconnect>\n", player.WaitFor("== Lobby\nLAN"));
	}

	[Theory]
	[InlineData("join 127.0.0.1")]
	[InlineData("join")]
	public void JoiningWhereNobodyHostsTimesOutBackToTheMenu(string join)
	{
		using var player = new Player();
		player.Type(join);
		player.WaitFor("== Connecting\nConnecting...");
		// The failure message may take up to 7 seconds, then the menu up to 3 more.
		player.WaitFor("Connection Failed", seconds: 7);
		player.WaitFor("== Main_Menu", seconds: 3);
	}

	[Theory]
	[InlineData("quit")]
	[InlineData(null)]
	public void TheRunEndsWithEveryOnDestroyOnce(string last)
	{
		using var player = new Player();
		player.Type("host");
		player.WaitFor("[Name: LAN Player 0]");
		// With null, the input just ends, as when the window is closed; both ways must exit with
		// 0.
		Assert.Equal(0, player.Close(last));
		Assert.Single(player.Output.Split('\n'), line => line == "SteamAPI.Shutdown");
	}
}
