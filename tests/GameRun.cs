using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Runs the game as its start command does: the server stand-in, then the start program fed a
// script of typed commands; what it prints is the screens the player saw.
public sealed class GameServer : IDisposable
{
    readonly Process process;
    public readonly string Address;
    public readonly string Folder;

    public GameServer()
    {
        Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = "http://127.0.0.1:" + port;
        var info = new ProcessStartInfo("dotnet", GameRun.Built("stubs/Server", "Server.dll") + " --urls " + Address)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["GAME_SERVER_DATA"] = Path.Combine(Folder, "server-data");
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { };
        process.ErrorDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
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
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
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

    internal static string Built(string project, string dll) =>
        Path.Combine(Root, project, "bin", "Debug", "net10.0", dll);

    /// <summary>Plays a script of typed commands with the given save folder; answers the screens printed.</summary>
    public static string Play(GameServer server, string saveFolder, params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", Built("start", "Start.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["GAME_FAST"] = "1";
        info.Environment["GAME_SAVE_DIR"] = saveFolder;
        info.Environment["GAME_SERVER"] = server.Address;
        using (var process = Process.Start(info))
        {
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(180000)) process.Kill(true);
            return output.Result;
        }
    }
}
