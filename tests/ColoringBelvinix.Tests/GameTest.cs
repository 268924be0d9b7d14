using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts from a reset engine, fresh game statics and a fresh persistentDataPath.
public abstract class GameTest : IDisposable
{
    // AppContext's statics as a fresh run has them, restored before each test.
    static readonly Dictionary<FieldInfo, object> appContextAtStart = typeof(AppContext)
        .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
        .Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));

    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "coloring-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        FreshStatics();
        EngineHost.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
    }

    // The game's statics as a new run of the app has them.
    protected static void FreshStatics()
    {
        foreach (var f in appContextAtStart) f.Key.SetValue(null, f.Value);
        GameHelper.gameData = null;
        typeof(SoundController).GetField("isSoundInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    protected static string Scene => SceneManager.GetActiveScene().name;

    protected static void RunUntil(Func<bool> done, float seconds = 10)
    {
        for (float t = 0; !done(); t += Time.deltaTime) {
            if (t > seconds) throw new TimeoutException("condition not met in " + seconds + " s");
            EngineHost.Frame();
        }
    }

    // The splash runs, the launch view is activated and its stage list built.
    protected void Launch()
    {
        Scenes.Start(dataPath);
        RunUntil(() => Scene == "LaunchView" && AppContext.isLaunched, 30);
    }

    protected static void AssertNoErrors()
    {
        Assert.Empty(EngineHost.Errors);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
