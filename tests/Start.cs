using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's scene with its own save folder; commands drive it as on the example's input
public static class Start
{
    public static void Scene()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "room-designer-tests", Path.GetRandomFileName());
        Host.log.Clear();
        global::Scene.Build();
        Run("frames 1");
    }

    public static void Run(params string[] lines)
    {
        foreach (var line in lines)
            Commands.Run(line);
    }

    public static void NoErrors() => Assert.Empty(Host.log.Where(l => l.StartsWith("Error")));

    public static GameObject Find(string name) => Host.rootObjects.SelectMany(r => r.GetComponentsInChildren<Transform>()).FirstOrDefault(t => t.name == name)?.gameObject;
}
