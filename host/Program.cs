// The start: `dotnet run --project host` boots the game and reads one command a line from standard
// input (end of input quits) while frames run in real time.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        GameHost.RealTime = true;
        GameHost.Boot();
        while (!Engine.QuitRequested && !lines.IsCompleted)
        {
            if (lines.TryTake(out string command))
            {
                string output = GameHost.Execute(command);
                if (output != null) Console.WriteLine(output);
            }
            else GameHost.Frame();
        }
        Engine.Shutdown();
    }
}
