using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The tests share the working folder and the engine, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs a scene that the player's own scene code builds, in a fresh install folder, with the player's commands.
public abstract class SceneTest : IDisposable {
    static readonly TextWriter stdout = Console.Out;
    protected readonly string folder = Directory.CreateTempSubdirectory("scene-test").FullName;
    protected readonly StringWriter console = new StringWriter();

    protected SceneTest() {
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(folder, "install")).FullName);
    }

    protected void load(string scene) {
        Console.SetOut(console);
        Scenes.Load(scene);
    }

    protected static string run(string command) {
        var output = new StringWriter();
        Commands.Run(command, output);
        return output.ToString();
    }

    protected static string show() => run("show");

    // Runs frames, at least one, until the condition holds; a minute is the limit for what never comes.
    protected static void until(Func<bool> condition) {
        var watch = Stopwatch.StartNew();
        do {
            Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "it never came; the screen:\n" + show());
            PlayerLoop.Step();
            Thread.Sleep(15);
        } while (!condition());
    }

    protected static void untilShown(string text) => until(() => show().Contains(text));

    public virtual void Dispose() {
        PlayerLoop.Reset();
        Console.SetOut(stdout);
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(folder, true);
    }
}
