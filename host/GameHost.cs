// The engine's part: registers the layers, the prefabs the scripts load and the scenes by build index,
// boots the game, steps frames and carries out the commands a player types.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameHost
{
    /// <summary>
    /// The rate is 60 frames per second, about 0.0167 s per frame. The engine always advances by
    /// this step, however long a frame really takes.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    /// <summary>Frames run in real time for a player; tests step them without waiting.</summary>
    public static bool RealTime;
    static bool booted;
    static readonly Stopwatch clock = new Stopwatch();
    static double nextFrame;

    public static void Boot()
    {
        // Boot runs once, so a second call cannot register the layers, assets or scenes twice.
        if (booted) return;
        booted = true;
        // Layer 9 is the layer GameScene puts the enemy body on.
        Engine.AddLayer(8, "PlayerCards");
        Engine.AddLayer(9, "EnemyTargets");
        Engine.BuildAssets(Prefabs.Build);
        // Scenes get build indices in the order they are added: menu 0, selection 1, queue 2, game
        // 3, game over 4.
        Engine.AddScene("menuScene", MenuScene.Build);
        Engine.AddScene("selectionScene", SelectionScene.Build);
        Engine.AddScene("queueScene", QueueScene.Build);
        Engine.AddScene("gameSceneDorvedor", GameScene.Build);
        Engine.AddScene("gameOverScene", GameOverScene.Build);
        Engine.Boot();
        clock.Start();
    }

    public static void Frame()
    {
        if (RealTime)
        {
            // The next deadline moves on one frame but never falls more than 0.1 s behind the
            // clock. After a 2 s stall, frames run back to back for only about 0.1 s (6 frames)
            // before sleeping again.
            nextFrame = Math.Max(nextFrame + FrameTime, clock.Elapsed.TotalSeconds - 0.1);
            double ahead = nextFrame - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
        Engine.Frame(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // The frame count is rounded up: 0.5 s gives 30 frames, 0.01 s gives 1, and zero or less
        // gives none. The loop stops early once quit is requested.
        for (int i = 0; i < Math.Ceiling(seconds / FrameTime) && !Engine.QuitRequested; i++) Frame();
    }

    /// <summary>Carries out one typed command and returns what it prints, or null.</summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        string rest = string.Join(" ", words.Skip(1));
        try
        {
            switch (words[0])
            {
                case "show":
                    return Show.Scene();
                case "press":
                    return press(rest);
                case "type":
                    // The name is one word, and everything after it is the text. A missing name
                    // raises IndexOutOfRangeException, which prints the usage.
                    return type(words[1], string.Join(" ", words.Skip(2)));
                case "slide":
                    // The last word is the value and every word between is the name, so names may
                    // contain spaces. A bare "slide" parses "slide" as the value and so prints the
                    // usage.
                    return slide(string.Join(" ", words.Skip(1).Take(words.Length - 2)), number(words[words.Length - 1]));
                case "click":
                    // The move, the press and the release each get their own frame, so scripts
                    // polling the mouse see the button down and then up.
                    moveMouse(number(words[1]), number(words[2]));
                    Frame();
                    Engine.SetMouseButton(true);
                    Frame();
                    Engine.SetMouseButton(false);
                    Frame();
                    return null;
                case "drag":
                    return drag(number(words[1]), number(words[2]), number(words[3]), number(words[4]));
                case "scroll":
                    Engine.Scroll(number(words[1]));
                    Frame();
                    return null;
                case "wait":
                    Wait(number(words[1]));
                    return null;
                case "quit":
                    Application.Quit();
                    return null;
                default:
                    return "unknown command: " + words[0] + " (show, press, type, slide, click, drag, scroll, wait, quit)";
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            return "usage: show | press NAME | type NAME TEXT | slide NAME VALUE | click X Y | drag X1 Y1 X2 Y2 | scroll D | wait S | quit";
        }
    }

    /// <summary>Runs a UI listener as the event system does: its exception is printed and the command goes on.</summary>
    static void dispatch(Action handler)
    {
        try { handler(); }
        catch (Exception e) { UnityEngine.Debug.LogException(e); }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    static float number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void moveMouse(float x, float y)
    {
        Camera cam = Camera.main;
        // With no main camera, the mouse stays where it was.
        if (cam != null) Engine.SetMousePosition(cam.WorldToScreenPoint(new Vector3(x, y, 0)));
    }

    static string drag(float x1, float y1, float x2, float y2)
    {
        moveMouse(x1, y1);
        // The pointer rests two frames at the start point before the button goes down.
        Frame();
        Frame();
        Engine.SetMouseButton(true);
        Frame();
        // There are ten equal steps, the last landing exactly on the end. A drag from x 0 to 10
        // moves 1 unit per frame.
        for (int i = 1; i <= 10; i++)
        {
            moveMouse(x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10);
            Frame();
        }
        Engine.SetMouseButton(false);
        Frame();
        return null;
    }

    /// <summary>The active UI element whose name, or the text on it, is the one typed.</summary>
    static GameObject element<T>(string name)
    {
        // The first match in Engine.Objects order wins. Only objects active in the hierarchy are
        // considered, and names and child texts compare ignoring case.
        return Engine.Objects.Where(g => g.activeInHierarchy && g.GetComponent<T>() != null)
            .FirstOrDefault(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(g.GetComponentInChildren<TMP_Text>()?.text, name, StringComparison.OrdinalIgnoreCase));
    }

    static string press(string name)
    {
        // A Button wins over a plain pointer handler with the same name.
        GameObject g = element<Button>(name) ?? element<IPointerUpHandler>(name);
        if (g == null) return "nothing to press called " + name;
        Button b = g.GetComponent<Button>();
        if (b != null)
        {
            if (!b.interactable) return name + " can't be pressed now";
            dispatch(() => b.OnPointerClick(new PointerEventData()));
        }
        else
        {
            // Every pointer-down handler runs before any pointer-up handler, each isolated by
            // dispatch.
            foreach (IPointerDownHandler h in g.GetComponents<IPointerDownHandler>()) dispatch(() => h.OnPointerDown(new PointerEventData()));
            foreach (IPointerUpHandler h in g.GetComponents<IPointerUpHandler>()) dispatch(() => h.OnPointerUp(new PointerEventData()));
        }
        Frame();
        return null;
    }

    static string type(string name, string text)
    {
        GameObject g = element<TMP_InputField>(name);
        if (g == null) return "no text field called " + name;
        // The text is set directly and no frame is stepped.
        g.GetComponent<TMP_InputField>().text = text;
        return null;
    }

    static string slide(string name, float value)
    {
        GameObject g = element<Slider>(name) ?? element<Scrollbar>(name);
        if (g == null) return "no slider called " + name;
        if (g.GetComponent<Slider>() != null) dispatch(() => g.GetComponent<Slider>().value = value);
        else dispatch(() => g.GetComponent<Scrollbar>().value = value);
        Frame();
        return null;
    }
}
