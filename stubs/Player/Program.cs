// Stand-in for the Unity player: dotnet run --project stubs/Player -- launcher|popup-example, run in the
// folder the launcher installs into. Runs the frame loop and reads commands from standard input; end of input quits.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program {
    public static int Main(string[] args) {
        if (args.Length != 1 || args[0] != "launcher" && args[0] != "popup-example") {
            Console.Error.WriteLine("usage: Player launcher|popup-example");
            return 2;
        }
        Scenes.Load(args[0]);
        var typed = new BlockingCollection<string>();
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                typed.Add(line);
            }
            typed.CompleteAdding();
        }) { IsBackground = true }.Start();
        double resume = 0;
        while (!PlayerLoop.quitRequested) {
            if (Time.realtimeSinceStartup >= resume) {
                if (typed.TryTake(out string line)) {
                    resume = Time.realtimeSinceStartup + Commands.Run(line, Console.Out);
                } else if (typed.IsCompleted) {
                    break;
                }
            }
            PlayerLoop.Step();
            Thread.Sleep(15);
        }
        return 0;
    }
}
