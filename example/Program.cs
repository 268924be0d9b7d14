/*
 * Drives the game through its UI from code and checks the result. It starts the splash with
 * Scenes.Start, waits for the stage list, and taps into the current stage. It paints the first
 * unpainted region with its palette colour, then goes back and quits. It then checks that the
 * region is recorded, that no script errors were collected, and that game.dat and the stage's
 * thumbnail exist. The exit code is 0 when all four hold, else 1.
 */
using System;
using System.IO;
using System.Linq;
using ColoringBelvinix;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part of a run: the splash, the stage list, one stage painted in coloring mode, back.
public static class Program
{
    /// <summary>
    /// Read fresh on each use, so the waits below see scene changes made by EngineHost.Frame.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;

    // Runs frames until the condition holds (at most the given seconds of game time).
    static void RunUntil(Func<bool> done, float seconds, string what)
    {
        // Time.deltaTime is added up after each frame. With frames of 0.02 s, a 30 s limit allows
        // about 1500 frames before the throw.
        for (float t = 0; !done(); t += Time.deltaTime) {
            if (t > seconds) throw new TimeoutException("waited " + seconds + " s for " + what);
            EngineHost.Frame();
        }
    }

    public static int Main(string[] args)
    {
        // A folder from the command line, else a fresh one under the temp folder.
        var dir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "coloring-example"));
        // Only the default temp folder is wiped, so a run without arguments starts with no saved
        // data. A folder given on the command line is reused as it is.
        if (args.Length == 0 && Directory.Exists(dir)) Directory.Delete(dir, true);
        Console.WriteLine("data folder: " + dir);
        Scenes.Start(dir);

        // The scene name alone is not enough: the wait also needs AppContext.isLaunched.
        RunUntil(() => Scene == "LaunchView" && AppContext.isLaunched, 30, "the stage list");
        var stages = GameObject.Find("StageContent").transform;
        Console.WriteLine("scene " + Scene + ": " + stages.childCount + " stages, stage " + AppContext.currentGameIdx
            + ", mode " + GameHelper.gameData.LastMode);

        Scenes.Tap("btn_close_prologue");
        // This assumes the children of StageContent are ordered by stage index.
        Scenes.Tap(stages.GetChild(AppContext.currentGameIdx).gameObject);
        // palette is assigned inside the wait's lambda, so the container found there is kept after
        // the wait ends.
        var palette = (SnapScrollContainer)null;
        // An empty paletteButtons means the palette is not filled yet, so the wait goes on.
        RunUntil(() => Scene == "GameView" && (palette = UnityEngine.Object.FindObjectOfType<SnapScrollContainer>()) != null
            && palette.paletteButtons.Count > 0, 10, "the game view");
        Scenes.Tap("btn_close_howtoplay");
        EngineHost.Run(1f);
        int stage = AppContext.currentGameIdx;
        var game = GameHelper.gameData.Games[stage];
        Console.WriteLine("scene " + Scene + ": stage " + stage + " (" + game.Asset.Coloring.File + "), mode " + AppContext.gameMode
            + ", palette " + string.Join(" ", palette.paletteButtons.Select(p => p.Key + "=#" + ColorUtility.ToHtmlStringRGB(p.Value.color))));

        // Choose the colour of the first unpainted region, then tap that region.
        var canvas = GameObject.Find("ColoringSVGCanvas");
        // Shapes from every layer are flattened, and a null shapes array counts as empty. First
        // throws if no shape has a class name and is still unpainted.
        var shape = canvas.GetComponent<SVGImporter.SVGRenderer>().vectorGraphics.layers
            .SelectMany(l => l.shapes ?? new SVGImporter.SVGShape[0])
            .First(s => s.fill.className.Length > 0 && !s.fill.isPainted);
        // The palette is keyed by class name, so this taps the button for the shape's own class.
        Scenes.Tap(palette.paletteButtons[shape.fill.className].gameObject);
        EngineHost.Frame();
        Console.WriteLine("chose colour " + AppContext.currentClsName + " and tapped region " + shape.fill.id);
        // The tap goes through a screen point, as a finger would, not through the region's object.
        Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, shape));
        // This is a lambda so CompletedShape is read again at each call, including the final check
        // after quit.
        Func<bool> painted = () => game.Asset.Coloring.CompletedShape.ContainsKey(shape.fill.id);
        EngineHost.Run(0.5f);
        Console.WriteLine("painted regions: " + string.Join(", ", game.Asset.Coloring.CompletedShape.Keys)
            + " (region " + shape.fill.id + " painted: " + painted() + ")");

        Scenes.Tap("BackButton");
        RunUntil(() => Scene == "SelectView", 10, "the stage list again");
        EngineHost.Run(1f);
        Console.WriteLine("scene " + Scene + ": stage " + AppContext.currentGameIdx + ", last mode " + GameHelper.gameData.LastMode);

        EngineHost.SendQuit();
        // For example, with ThumbnailName.Coloring "img" and stage 3 the path is
        // dir/coloring/img_3.png.
        var thumbnail = Path.Combine(dir, "coloring", GameHelper.gameData.ThumbnailName.Coloring + "_" + stage + ".png");
        Console.WriteLine("saved files: game.dat (" + new FileInfo(Path.Combine(dir, "game.dat")).Length + " bytes), "
            + string.Join(", ", Directory.GetDirectories(dir).Select(d => Path.GetFileName(d) + "/ (" + Directory.GetFiles(d).Length + " thumbnails)"))
            + "; this stage's thumbnail: " + Path.GetRelativePath(dir, thumbnail));
        foreach (var e in EngineHost.Errors) Console.WriteLine("error in a game script: " + e.Message);
        // All four must hold; a false here gives exit code 1.
        bool ok = painted() && EngineHost.Errors.Count == 0 && File.Exists(Path.Combine(dir, "game.dat"))
            && File.Exists(thumbnail);
        Console.WriteLine(ok ? "done" : "something is missing");
        return ok ? 0 : 1;
    }
}
