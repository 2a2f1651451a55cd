// Test helpers: one game per test run, booted as the host boots it, driven by the host's typed
// commands with frames stepped fast.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    /// <summary>The player's deck as cardHandler made it at the start.</summary>
    public static readonly int[] BootDeck;

    static readonly SynchronizationContext main;

    static Play()
    {
        GameHost.Boot();
        main = SynchronizationContext.Current;
        BootDeck = UR.CH.playerDeck.ToArray();
    }

    /// <summary>Runs the commands in order and returns what they printed, logs included.</summary>
    public static string Do(params string[] commands) { return DoUntil(null, commands); }

    /// <summary>Runs the commands, then lets the game go on until what they printed holds the text.</summary>
    public static string DoUntil(string expected, params string[] commands)
    {
        return Capture(output => {
            foreach (string c in commands)
            {
                string shown = GameHost.Execute(c);
                if (shown != null) output.WriteLine(shown);
            }
            if (expected != null) Until(() => output.ToString().Contains(expected));
        });
    }

    /// <summary>What the game prints while the action runs.</summary>
    public static string Capture(Action<StringWriter> action)
    {
        SynchronizationContext.SetSynchronizationContext(main);
        TextWriter before = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { action(output); }
        finally { Console.SetOut(before); }
        return output.ToString();
    }

    /// <summary>Frames in real time, as network replies need, until the condition holds or the time is up.</summary>
    public static void Until(Func<bool> condition, double seconds = 30)
    {
        SynchronizationContext.SetSynchronizationContext(main);
        GameHost.RealTime = true;
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end) GameHost.Frame();
        GameHost.RealTime = false;
    }

    /// <summary>Opens a scene as a script would, and lets it start.</summary>
    public static void Scene(string name)
    {
        SynchronizationContext.SetSynchronizationContext(main);
        SceneManager.LoadScene(name);
        GameHost.Wait(0.1f);
    }

    public static T Find<T>() where T : Component
    {
        return Engine.Objects.Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    /// <summary>Application.Quit ends the host; a test that quits lets the next one go on.</summary>
    public static void ClearQuit()
    {
        typeof(Engine).GetProperty("QuitRequested").SetValue(null, false);
    }
}
