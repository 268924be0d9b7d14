/*
 * Drives color-by-number on stage 0 through taps on the real scenes, checking fill colours,
 * palette labels, saved progress in memory and on disk, the thumbnail and the completion screens.
 * Each test launches the game, and OpenStage opens stage 0 and caches the palette and canvas that
 * every helper reads, so it must run before them. LeaveStage returns to the stage list, after
 * which OpenStage can run again to check what was restored. Fill reads the live layers, and
 * Original reads orgLayers, which keep the picture's own colours.
 */
using System.IO;
using System.Linq;
using ColoringBelvinix;
using GameDataType;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Color by number and the canvas tools on stage 0 (Pictures/picture1: st0 s1 s4, st1 s2 s5, st2 s6 s8, st3 s3 s7).
public class ColoringTests : GameTest
{
    /// <summary>
    /// Both are set by OpenStage, and looked up again on each call, so the helpers read the current
    /// game view's objects.
    /// </summary>
    SVGCanvas canvas;
    SnapScrollContainer palette;

    void OpenStage()
    {
        palette = null;
        // Taps the first stage in the list, stage 0, whose progress Saved reads.
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(0).gameObject);
        // The condition assigns palette as it checks. When the wait ends, palette is the game
        // view's container and already holds its numbered buttons.
        RunUntil(() => Scene == "GameView" && (palette = Object.FindObjectOfType<SnapScrollContainer>()) != null
            && palette.paletteButtons.Count > 0);
        EngineHost.Run(1f);
        canvas = GameObject.Find("ColoringSVGCanvas").GetComponent<SVGCanvas>();
    }

    void LeaveStage()
    {
        Scenes.Tap("BackButton");
        RunUntil(() => Scene == "SelectView");
        EngineHost.Run(1f);
    }

    /// <summary>
    /// The picture the canvas renders: its layers hold the live fills, and orgLayers holds the
    /// unchanged copy.
    /// </summary>
    SVGAsset Svg => canvas.GetComponent<SVGRenderer>().vectorGraphics;
    /// <summary>
    /// The first fill with that id across all layers. First throws if no shape has the id.
    /// </summary>
    SVGFill Fill(string id) => Svg.layers.SelectMany(l => l.shapes).First(s => s.fill.id == id).fill;
    Color32 Original(string id) => Svg.orgLayers.SelectMany(l => l.shapes).First(s => s.fill.id == id).fill.color;
    /// <summary>
    /// Ids of every region carrying the given number class, in layer order.
    /// </summary>
    string[] Ids(string cls) => Svg.layers.SelectMany(l => l.shapes).Where(s => s.fill.className == cls).Select(s => s.fill.id).ToArray();
    /// <summary>
    /// Stage 0's colouring progress as held in memory. SavedFile reads the same data from the file
    /// on disk.
    /// </summary>
    static AssetItem Saved => GameHelper.gameData.Games[0].Asset.Coloring;
    /// <summary>
    /// A canvas counts as shown when its Canvas component is enabled, whether or not the object is
    /// active. A palette label counts as shown when its Text component is enabled.
    /// </summary>
    bool Shown(string name) => GameObject.Find(name).GetComponent<Canvas>().enabled;
    bool LabelShown(string cls) => palette.paletteButtons[cls].transform.Find("Text").GetComponent<Text>().enabled;

    void Choose(string cls)
    {
        Scenes.Tap(palette.paletteButtons[cls].gameObject);
        // One frame lets the selection take effect before the next tap or check.
        EngineHost.Frame();
    }

    void Paint(string id)
    {
        var shape = Svg.layers.SelectMany(l => l.shapes).First(s => s.fill.id == id);
        // Taps the region's point on the screen instead of calling the canvas, so the hit test
        // runs as it does for a player.
        Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, shape));
    }

    /// <summary>
    /// Reads the game data file under the given path, to check what was written rather than what is
    /// in memory.
    /// </summary>
    static GameData SavedFile(string dataPath) => GameData.FromJson(File.ReadAllText(Path.Combine(dataPath, AppContext.gameDataPath)));

    [Fact]
    public void PaintingEveryRegionByItsNumberCompletesThePicture()
    {
        Launch();
        OpenStage();
        // Keys must come in palette order as well as being these four classes.
        Assert.Equal(new[] { "st0", "st1", "st2", "st3" }, palette.paletteButtons.Keys);
        Assert.Equal("E84C3D", ColorUtility.ToHtmlStringRGB(palette.paletteButtons["st0"].color));
        // The label shows the one-based number, so st3 reads 4.
        Assert.Equal("4", palette.paletteButtons["st3"].transform.Find("Text").GetComponent<Text>().text);
        // Four colours fill one panel, and the content is one panel wide.
        Assert.Equal(1080f, palette.scrollRect.content.rect.width);
        // The hint button starts with a count of 3.
        Assert.Equal("3", GameObject.Find("HintButton").GetComponentInChildren<Text>().text);

        foreach (var cls in palette.paletteButtons.Keys.ToArray()) {
            Choose(cls);
            // Choosing a number tints all its regions with the hint colour before any of them is
            // painted.
            Assert.All(Ids(cls), id => Assert.Equal(AppContext.hintColor, Fill(id).color));
            foreach (var id in Ids(cls)) {
                Assert.True(LabelShown(cls));
                Paint(id);
                // A painted region is recorded under its id with the value 1 at once, not only at
                // completion.
                Assert.Equal("1", Saved.CompletedShape[id]);
                Assert.True(Fill(id).isPainted);
                Assert.Equal(Original(id), Fill(id).color);
            }
            // The number's label hides only once its last region is painted; it was still shown
            // before each earlier paint.
            Assert.False(LabelShown(cls));
        }
        // Completion is not immediate. Right after the last paint the stage is still unfinished,
        // and it must be marked complete within 3 seconds.
        Assert.False(Saved.IsCompleted);
        RunUntil(() => Saved.IsCompleted, 3);
        Assert.False(canvas.active);
        // The completion is written to the game data file too.
        Assert.True(SavedFile(dataPath).Games[0].Asset.Coloring.IsCompleted);
        RunUntil(() => Shown("CompleteCanvas"), 5);
        Assert.True(Shown("ClearCanvas"));
        Assert.True(GameObject.Find("TopCanvas").transform.Find("ResetButton").gameObject.activeSelf);
        // The epilogue button stays disabled while the other stages are unfinished. The auto-fill
        // test completes them first and sees it enabled.
        Assert.False(GameObject.Find("txt_epilogue").GetComponent<Button>().enabled);
        // After completion, each layer's first shape shows its original colour again.
        Assert.Equal(Svg.orgLayers.Select(l => l.shapes[0].fill.color), Svg.layers.Select(l => l.shapes[0].fill.color));
        AssertNoErrors();
    }

    [Fact]
    public void ReopeningTheStageRestoresProgressAndTheThumbnailShowsIt()
    {
        Launch();
        OpenStage();
        // Paints both st0 regions, then one of st1's two, so s5 is the only region left unpainted.
        Choose("st0");
        Paint("s1");
        Paint("s4");
        Choose("st1");
        Paint("s2");
        // The guide tint moved to st1: st0's regions keep their paint, st1's unpainted one is tinted.
        Assert.Equal(Original("s4"), Fill("s4").color);
        Assert.Equal(AppContext.hintColor, Fill("s5").color);
        LeaveStage();

        // The thumbnail is rendered from the canvas mesh: 1 px per SVG unit, y up.
        var tex = new Texture2D(2, 2);
        // LoadImage replaces the 2 by 2 size with the PNG's own size.
        ImageConversion.LoadImage(tex, File.ReadAllBytes(Path.Combine(dataPath, "coloring", "coloring_0.png")));
        // Painted pixels carry st0's E84C3D and 3498DB, and the pixel at (20, 20) is white.
        Assert.Equal("E84C3D", ColorUtility.ToHtmlStringRGB(tex.GetPixel(100, 400)));
        Assert.Equal("3498DB", ColorUtility.ToHtmlStringRGB(tex.GetPixel(480, 480)));
        Assert.Equal("FFFFFF", ColorUtility.ToHtmlStringRGB(tex.GetPixel(20, 20)));
        // Sorted so the check does not depend on the saved key order. Only the three painted ids
        // were written.
        Assert.Equal(new[] { "s1", "s2", "s4" }, SavedFile(dataPath).Games[0].Asset.Coloring.CompletedShape.Keys.OrderBy(k => k));

        // Reopening restores the saved progress. Painted regions show their original colour, and
        // s5 is plain white because no number is chosen yet, so no hint tint applies.
        OpenStage();
        foreach (var id in new[] { "s1", "s2", "s4" }) {
            Assert.True(Fill(id).isPainted);
            Assert.Equal(Original(id), Fill(id).color);
        }
        Assert.False(Fill("s5").isPainted);
        Assert.Equal(new Color32(255, 255, 255, 255), Fill("s5").color);
        // st0's label stays hidden because all its regions are painted; st1's shows because s5 is
        // left.
        Assert.False(LabelShown("st0"));
        Assert.True(LabelShown("st1"));
        Assert.True(canvas.active);
        AssertNoErrors();
    }

    [Fact]
    public void ARegionOfAnotherNumberStaysUnpaintedAndVibratesOnlyWhenVibrationIsOn()
    {
        Launch();
        OpenStage();
        Choose("st0");
        // s2 belongs to st1, so with st0 chosen this tap is wrong. With vibration off in the
        // settings, it makes no vibration.
        Paint("s2");
        Assert.Equal(0, Vibration.Count);
        // Turning the setting on in memory is enough for the next wrong tap to vibrate once.
        GameHelper.gameData.Settings.Vibrator = true;
        Paint("s2");
        Assert.Equal(1, Vibration.Count);
        Assert.False(Fill("s2").isPainted);
        Assert.Equal(new Color32(255, 255, 255, 255), Fill("s2").color);
        // A wrong tap records nothing.
        Assert.Empty(Saved.CompletedShape);
        Paint("s1");
        // A correct tap paints without vibrating, so the count stays 1.
        Assert.Equal(1, Vibration.Count);
        Assert.True(Fill("s1").isPainted);
        AssertNoErrors();
    }

    [Fact]
    public void AutoFillCompletesThePictureAndTheLastPictureShowsTheEpilogueButton()
    {
        Launch();
        // Every stage but stage 0 is marked complete, so stage 0 is the last unfinished picture.
        foreach (var game in GameHelper.gameData.Games.Skip(1)) game.Asset.Coloring.IsCompleted = true;
        OpenStage();
        Assert.False(GameObject.Find("txt_epilogue").GetComponent<Button>().enabled);
        Choose("st0");
        Paint("s1");
        // Auto-fill paints the remaining regions, and the stage must be marked complete within 3
        // seconds.
        canvas.DrawColoringRandLayers();
        RunUntil(() => Saved.IsCompleted, 3);
        // The saved keys are exactly the ids of each layer's first shape.
        Assert.Equal(Svg.layers.Select(l => l.shapes[0].fill.id).OrderBy(k => k), Saved.CompletedShape.Keys.OrderBy(k => k));
        // With all other stages complete, finishing this one enables the epilogue button.
        Assert.True(GameObject.Find("txt_epilogue").GetComponent<Button>().enabled);
        RunUntil(() => Shown("CompleteCanvas"), 5);

        // A completed stage reopens finished: original colours, no input, the complete canvas and the reset button.
        LeaveStage();
        OpenStage();
        Assert.False(canvas.active);
        Assert.True(Shown("CompleteCanvas"));
        Assert.True(GameObject.Find("TopCanvas").transform.Find("ResetButton").gameObject.activeSelf);
        Assert.Equal(Svg.orgLayers.Select(l => l.shapes[0].fill.color), Svg.layers.Select(l => l.shapes[0].fill.color));
        AssertNoErrors();
    }

    // A picture made here: a region without a number first, then a layer of two st0 regions, then st1.
    [Fact]
    public void AutoFillPaintsEveryNumberedRegionOnceAndStops()
    {
        Launch();
        OpenStage();
        // The indexing below expects Load to give one layer per rect here, in document order: c0,
        // a1, a2, b1.
        var svg = SVGAsset.Load("test", "<svg viewBox=\"0 0 512 512\">"
            + "<style type=\"text/css\">.st0{fill:#E84C3D;} .st1{fill:#3498DB;}</style>"
            + "<rect id=\"c0\" x=\"0\" y=\"0\" width=\"50\" height=\"50\"/>"
            + "<rect id=\"a1\" class=\"st0\" x=\"100\" y=\"0\" width=\"50\" height=\"50\"/>"
            + "<rect id=\"a2\" class=\"st0\" x=\"200\" y=\"0\" width=\"50\" height=\"50\"/>"
            + "<rect id=\"b1\" class=\"st1\" x=\"300\" y=\"0\" width=\"50\" height=\"50\"/></svg>");
        // In both the live and the original layers, layer 1 is given a1 and a2 as its shapes,
        // taking layer 2's shape.
        foreach (var layers in new[] { svg.layers, svg.orgLayers }) layers[1].shapes = new[] { layers[1].shapes[0], layers[2].shapes[0] };
        // Layer 2 is then dropped from both, leaving the layers c0, a1 with a2, and b1.
        svg.layers = svg.layers.Where((l, i) => i != 2).ToArray();
        svg.orgLayers = svg.orgLayers.Where((l, i) => i != 2).ToArray();
        canvas.GetComponent<SVGRenderer>().vectorGraphics = svg;
        // InitLayers runs after the new asset is set, so the canvas works on this picture.
        canvas.InitLayers();

        canvas.DrawColoringRandLayers();
        RunUntil(() => Saved.IsCompleted, 3);
        // Both shapes of the two-shape layer are recorded, every numbered region once, and the run
        // still reaches completion.
        Assert.Equal(new[] { "a1", "a2", "b1" }, Saved.CompletedShape.Keys.OrderBy(k => k));
        Assert.All(new[] { "a1", "a2", "b1" }, id => Assert.Equal(Original(id), Fill(id).color));
        // c0 has no number class, so auto-fill leaves it unpainted.
        Assert.False(Fill("c0").isPainted);
        AssertNoErrors();
    }

    [Fact]
    public void DuplicateAndTinyPiecesAreTinted()
    {
        Launch();
        OpenStage();
        // A picture made here: d2 nearly covers d1 (same number), p1 is a 7x7 piece, b1 a plain region.
        canvas.GetComponent<SVGRenderer>().vectorGraphics = SVGAsset.Load("test", "<svg viewBox=\"0 0 512 512\">"
            + "<style type=\"text/css\">.st0{fill:#E84C3D;} .st1{fill:#3498DB;}</style>"
            + "<rect id=\"d1\" class=\"st0\" x=\"100\" y=\"100\" width=\"99\" height=\"99\"/>"
            + "<rect id=\"d2\" class=\"st0\" x=\"100\" y=\"100\" width=\"100\" height=\"100\"/>"
            + "<rect id=\"p1\" class=\"st1\" x=\"300\" y=\"300\" width=\"7\" height=\"7\"/>"
            + "<rect id=\"b1\" class=\"st1\" x=\"300\" y=\"0\" width=\"200\" height=\"100\"/></svg>");
        var white = new Color32(255, 255, 255, 255);

        // The duplicate pass tints only d2, the rect that covers d1 with the same number; d1 stays
        // white.
        canvas.DrawDuplicateLayer();
        Assert.Equal(new[] { white, AppContext.duplicateColor, white, white }, new[] { "d1", "d2", "p1", "b1" }.Select(id => Fill(id).color));
        // The tint also reaches the rendered mesh: its vertex colour at index 4 is the duplicate
        // colour.
        Assert.Equal(AppContext.duplicateColor, canvas.GetComponent<MeshFilter>().mesh.colors32[4]);

        // The piece pass tints only the 7 by 7 p1 and turns d2 white again, so the duplicate tint
        // does not survive it.
        canvas.DrawPieceLayer();
        Assert.Equal(new[] { white, white, AppContext.pieceColor, white }, new[] { "d1", "d2", "p1", "b1" }.Select(id => Fill(id).color));
        AssertNoErrors();
    }
}
