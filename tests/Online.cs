// Online test helpers: the server stand-in and an opponent's client, each its own process started as
// the README starts them, and this test run's game pointed at the same server.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

sealed class Proc : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Proc(string dll, string args, int port)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args) { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["GAME_SERVER"] = "://127.0.0.1:" + port;
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Send(params string[] commands)
    {
        foreach (string c in commands) process.StandardInput.WriteLine(c);
        process.StandardInput.Flush();
    }

    /// <summary>Lets this run's game go on in real time until the process has printed the text.</summary>
    public void WaitFor(string text, double seconds = 30)
    {
        Play.Until(() => Output.Contains(text), seconds);
        if (!Output.Contains(text)) throw new TimeoutException("no \"" + text + "\" in:\n" + Output);
    }

    public void Dispose()
    {
        try { process.Kill(true); } catch (InvalidOperationException) { }
    }
}

static class Online
{
    static string dir(string project)
    {
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", project, "bin", "Debug", "net10.0"));
    }

    static int freePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Starts the server stand-in and points this run's game at it, as GAME_SERVER would.</summary>
    public static Proc Server(out int port)
    {
        Play.Do();
        port = freePort();
        Proc server = new Proc(Path.Combine(dir("stubs/GameServer"), "GameServer.dll"), port.ToString(), port);
        server.WaitFor("listening");
        UR.httpURL = "http://127.0.0.1:" + port;
        UR.wsURL = "ws://127.0.0.1:" + port;
        return server;
    }

    /// <summary>An opponent's client, walked from the menu through a preset deck to the queue scene.</summary>
    public static Proc Opponent(int port, string name)
    {
        Proc client = new Proc(Path.Combine(AppContext.BaseDirectory, "Host.dll"), "", port);
        client.Send("press Play", "press Nightwalkers", "press Done", "wait 1", "press Done", "wait 0.5", "type Name " + name, "press Play online");
        client.WaitFor("Waiting for session");
        return client;
    }

    /// <summary>Joins after the opponent, so this run's player has priority 0 and begins.</summary>
    public static Proc Pair(int port)
    {
        Proc opponent = Opponent(port, "bob");
        Play.Scene("queueScene");
        UR.sState = UR.SceneState.Base; // as a finished game leaves it through UR.inBase
        Play.Do("type Name alice", "press Play online");
        Play.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "gameSceneDorvedor");
        Play.Until(() => false, 1.5);
        opponent.Send("show");
        opponent.WaitFor("== gameSceneDorvedor ==");
        return opponent;
    }
}
