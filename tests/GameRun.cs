/*
 * Starts and stops the processes the tests talk to: a local HTTP server built from the Server
 * project, and game sessions built from the start project, both run with dotnet from their Debug
 * output. GameServer picks a free loopback port and owns a temporary folder for its data and for
 * every save made with NewSave, which it deletes on dispose. GameSession writes commands to the
 * game's standard input and reads its standard output through a queue, so Show can wait for the
 * next screen dump. The server must be created first, since each session is given its address and
 * saves live in its folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// Runs the game as its start command does: the server stand-in, then the start program fed a
// script of typed commands; what it prints is the screens the player saw.
public sealed class GameServer : IDisposable
{
    /// <summary>
    /// Replaced on each Restart, while the port and address stay fixed.
    /// </summary>
    Process process;
    readonly int port;
    public readonly string Address;
    public readonly string Folder;

    public GameServer()
    {
        // A new GUID per server, so tests running at once get separate folders.
        Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        // Binding port 0 lets the system choose a free port. The listener is stopped at once so
        // the server can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = "http://127.0.0.1:" + port;
        Start();
    }

    /// <summary>Stops the server, lets its data be changed, and starts it again at its address.</summary>
    public void Restart(Action change)
    {
        // Kills the whole process tree and waits, so the data can be changed with nothing running
        // on it.
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
        change();
        Start();
    }

    void Start()
    {
        var info = new ProcessStartInfo("dotnet", GameRun.Built("stubs/Server", "Server.dll") + " --urls " + Address)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["GAME_SERVER_DATA"] = Path.Combine(Folder, "server-data");
        process = Process.Start(info);
        // The output is read and discarded, so a full pipe cannot stall the server.
        process.OutputDataReceived += (s, e) => { };
        process.ErrorDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // Up to 100 tries 100 ms apart, about ten seconds, until a TCP connect to the port
        // succeeds. The first success returns.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", port)) return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("the server stand-in did not start");
    }

    public void Dispose()
    {
        // The kill is skipped if the server has already exited.
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
        try
        {
            // Deletes the server data and every save folder made under it. A deletion that fails
            // with an IOException leaves the folder behind without failing the test.
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}

// One running game, fed typed commands one at a time, as a player at the phone.
public sealed class GameSession : IDisposable
{
    readonly Process process;
    readonly BlockingCollection<string> output = new BlockingCollection<string>();
    public readonly StringBuilder Log = new StringBuilder();

    public GameSession(GameServer server, string saveFolder)
    {
        var info = new ProcessStartInfo("dotnet", GameRun.Built("start", "Start.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // The game reads its speed flag, save folder and server address from these variables.
        info.Environment["GAME_FAST"] = "1";
        info.Environment["GAME_SAVE_DIR"] = saveFolder;
        info.Environment["GAME_SERVER"] = server.Address;
        process = Process.Start(info);
        // Output lines arrive on another thread, and the blocking queue hands each one to Show in
        // order. Error lines go to Log under a lock, since the handler can run while Log is read.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) output.Add(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Log) Log.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public void Send(string command)
    {
        process.StandardInput.WriteLine(command);
        // Flushed so the game sees each command right away rather than when the buffer fills.
        process.StandardInput.Flush();
    }

    /// <summary>Runs the commands, then answers the screen as the player sees it.</summary>
    public string Show(params string[] commands)
    {
        // The trailing show asks for a dump after all the commands have run.
        foreach (var c in commands) Send(c);
        Send("show");
        var screen = new StringBuilder();
        bool inDump = false;
        // Lines before the next dump header are skipped, including any left from earlier commands.
        // Each wait for a line gives up after two minutes.
        while (output.TryTake(out var line, 120000))
        {
            if (line.StartsWith("== screen")) inDump = true;
            if (!inDump) continue;
            // The end marker is not part of the returned text.
            if (line == "== end") return screen.ToString();
            screen.AppendLine(line);
        }
        throw new TimeoutException("the game printed no screen");
    }

    public void Dispose()
    {
        try
        {
            // Closing input ends the command stream. A game still running after a minute is
            // killed.
            process.StandardInput.Close();
            if (!process.WaitForExit(60000)) process.Kill(true);
        }
        finally
        {
            process.Dispose();
        }
    }
}

public static class GameRun
{
    static string root;

    static string Root
    {
        get
        {
            if (root == null)
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Game.slnx"))) dir = dir.Parent;
                root = dir.FullName;
            }
            return root;
        }
    }

    /// <summary>
    /// Points at the Debug build output, so the projects must be built before the tests run.
    /// </summary>
    internal static string Built(string project, string dll) =>
        Path.Combine(Root, project, "bin", "Debug", "net10.0", dll);

    /// <summary>A new save folder; a flag the game would toss a coin for can be set beforehand.</summary>
    public static string NewSave(GameServer server, string playerPrefsJson = null)
    {
        var folder = Path.Combine(server.Folder, "save-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Without JSON no preferences file is written, so the flags are left to the game.
        if (playerPrefsJson != null) File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), playerPrefsJson);
        return folder;
    }
}
