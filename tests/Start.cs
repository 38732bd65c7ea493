using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's scene with its own save folder; commands drive it as on the example's input
public static class Start
{
    public static void Scene(bool keepSaves = false)
    {
        // A random folder per test keeps earlier saves out; keepSaves reuses the previous one.
        if (!keepSaves)
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "room-designer-tests", Path.GetRandomFileName());
        // Cleared first so NoErrors sees only this scene's log.
        Host.log.Clear();
        global::Scene.Build();
    }

    public static void Run(params string[] lines)
    {
        foreach (var line in lines)
            Commands.Run(line);
    }

    // Points the mouse at a place in the world, through the desktop camera
    public static void MouseAt(Vector3 world)
    {
        Vector3 screen = HandToolManagerDesktop.instance.desktopCamera.WorldToScreenPoint(world);
        // Invariant keeps a dot as decimal separator in any culture.
        Run(FormattableString.Invariant($"mouse {screen.x} {screen.y}"));
    }

    public static void NoErrors() => Assert.DoesNotContain(Host.log, l => l.StartsWith("Error"));

    public static GameObject Find(string name) => Host.rootObjects.SelectMany(r => r.GetComponentsInChildren<Transform>()).FirstOrDefault(t => t.name == name)?.gameObject;
}
