using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lobby.Tests;

/// <summary>
/// One running copy of the game: types commands and reads the screens that it prints.
/// </summary>
public sealed class Player : IDisposable
{
	private readonly Process process;
	private string current = "";
	public readonly List<(DateTime at, string text)> Screens = new();
	public string Output = "";

	public Player(string steamUser = null, string steamDir = null)
	{
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Lobby.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
		};
		start.Environment.Remove("STEAM_STANDIN_USER");
		if (steamUser != null) start.Environment["STEAM_STANDIN_USER"] = steamUser;
		if (steamDir != null) start.Environment["STEAM_STANDIN_DIR"] = steamDir;
		process = Process.Start(start);
		Pump(process.StandardOutput, Read);
		Pump(process.StandardError, line => { lock (this) Output += line + "\n"; });
		WaitFor("== Main_Menu");
	}

	/// <summary>
	/// Reads a stream's lines on a thread of its own, so that a busy thread pool can't delay them.
	/// </summary>
	private static void Pump(StreamReader reader, Action<string> read) =>
		new Thread(() => { for (string line; (line = reader.ReadLine()) != null;) read(line); }).Start();

	private void Read(string line)
	{
		lock (this)
		{
			Output += line + "\n";
			if (line == "==") Screens.Add((DateTime.Now, current));
			else current = line.StartsWith("== ") ? line + "\n" : current + line + "\n";
		}
	}

	public string Screen { get { lock (this) return Screens.Count > 0 ? Screens[^1].text : ""; } }

	public void Type(string line) => process.StandardInput.WriteLine(line);

	/// <summary>
	/// Waits until the latest screen (or, with inOutput, anything printed or logged) holds the text, and returns that screen.
	/// </summary>
	public string WaitFor(string text, bool inOutput = false, int seconds = 15)
	{
		for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(20))
		{
			lock (this) if ((inOutput ? Output : Screen).Contains(text)) return Screen;
		}
		throw new Xunit.Sdk.XunitException($"'{text}' never showed. Screen:\n{Screen}\nOutput:\n{Output}");
	}

	/// <summary>
	/// Ends the input as a player closing the game does and returns its exit code.
	/// </summary>
	public int Close(string last = null)
	{
		if (last != null) Type(last);
		process.StandardInput.Close();
		process.WaitForExit();
		return process.ExitCode;
	}

	public void Dispose()
	{
		if (!process.HasExited) process.Kill();
	}
}
