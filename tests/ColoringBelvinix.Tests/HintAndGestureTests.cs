/*
 * Drives the coloring game view with simulated touches and mouse presses to check long-press
 * hints, the hint button with its life count and rewarded ad, pinch zoom, panning and the
 * re-centre button. Every test first calls OpenGame, which launches the app, sets the current
 * game's hint life, opens the current stage and waits for palette buttons. It then caches the
 * palette and the SVG canvas in the fields the helpers read. The gesture helpers feed EngineHost
 * one set of touches per frame, so each result is whatever the scene's input code makes of those
 * frames. Shapes, Scale and the hint properties are read again on every access, so an assertion
 * sees the state after the last frame run.
 */
using System.IO;
using System.Linq;
using ColoringBelvinix;
using EasyMobile;
using GameDataType;
using SVGImporter;
using ToastPlugin;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HintAndGestureTests : GameTest
{
    /// <summary>
    /// Assigned inside OpenGame's wait condition, so it stays null until a test has opened the
    /// game.
    /// </summary>
    SnapScrollContainer palette;
    GameObject canvas;

    // The stage list, a tap on the current stage, the game view with its palette built.
    void OpenGame(int hintLife = 3)
    {
        Launch();
        // The life is set in memory before the stage is tapped, so the game view opens with this
        // count; the zero-life test relies on it to see AD on the button.
        GameHelper.gameData.Games[AppContext.currentGameIdx].HintLife = hintLife;
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(AppContext.currentGameIdx).gameObject);
        // The assignment inside the condition repeats the palette lookup on each frame until the
        // game view has loaded and its buttons exist.
        RunUntil(() => Scene == "GameView" && (palette = Object.FindObjectOfType<SnapScrollContainer>()) != null
            && palette.paletteButtons.Count > 0);
        // One more second of frames lets the view settle before scales and positions are read.
        EngineHost.Run(1f);
        canvas = GameObject.Find("ColoringSVGCanvas");
    }

    /// <summary>
    /// Only shapes with a non-empty class name count as regions to colour, and a layer with no
    /// shapes adds nothing instead of throwing.
    /// </summary>
    SVGShape[] Shapes => canvas.GetComponent<SVGRenderer>().vectorGraphics.layers
        .SelectMany(l => l.shapes ?? new SVGShape[0]).Where(s => s.fill.className.Length > 0).ToArray();

    Game CurrentGame => GameHelper.gameData.Games[AppContext.currentGameIdx];

    /// <summary>
    /// Reads the hint life from the saved data file rather than memory, so tests can tell the
    /// change was persisted.
    /// </summary>
    int SavedHintLife => GameData.FromJson(File.ReadAllText(Path.Combine(dataPath, AppContext.gameDataPath))).Games[AppContext.currentGameIdx].HintLife;

    string HintText => GameObject.Find("HintButton").GetComponentInChildren<Text>().text;

    Vector3 Scale => canvas.transform.localScale;

    float DefaultScale => canvas.GetComponent<SVGCanvas>().defaultScale;

    static Touch Finger(int id, Vector2 at, TouchPhase phase) => new Touch { fingerId = id, position = at, phase = phase };

    // Two fingers go down at a and b (a left of b) and move apart by `spread` pixels each (negative: together).
    static void Pinch(Vector2 a, Vector2 b, float spread)
    {
        EngineHost.SetTouches(Finger(0, a, TouchPhase.Began), Finger(1, b, TouchPhase.Began));
        EngineHost.Frame();
        // Twenty steps of spread/20 each: with spread 30, each finger ends 30 px out, so a 120 px
        // gap becomes 180 px.
        for (int i = 1; i <= 20; i++) {
            var d = new Vector2(spread * i / 20, 0);
            EngineHost.SetTouches(Finger(0, a - d, TouchPhase.Moved), Finger(1, b + d, TouchPhase.Moved));
            EngineHost.Frame();
        }
    }

    static void Lift(params Vector2[] at)
    {
        // Fingers get ids in argument order, matching Pinch's 0 and 1. The Ended frame is followed
        // by a frame with no touches, so the next gesture starts from an empty screen.
        EngineHost.SetTouches(at.Select((p, i) => Finger(i, p, TouchPhase.Ended)).ToArray());
        EngineHost.Frame();
        EngineHost.ClearTouches();
        EngineHost.Frame();
    }

    Vector2 Center => Camera.main.WorldToScreenPoint(canvas.transform.position);

    // A finger (mouse) held on a screen point for 0.3 s, not lifted.
    static void Hold(Vector2 at)
    {
        EngineHost.MouseDown(at);
        EngineHost.Run(0.3f);
    }

    /// <summary>
    /// Goes through the canvas transform and then the camera, so the current zoom and pan are
    /// included.
    /// </summary>
    Vector2 ScreenOfRegion(SVGShape shape) => Camera.main.WorldToScreenPoint(canvas.transform.TransformPoint(shape.bounds.center));

    void ChooseColour(string cls)
    {
        Scenes.Tap(palette.paletteButtons[cls].gameObject);
        EngineHost.Frame();
    }

    void TapHint()
    {
        Scenes.Tap("HintButton");
        EngineHost.Run(0.5f);
    }

    [Fact]
    public void LongPressTintsTheNumberUnderTheFingerAndSelectsIt()
    {
        OpenGame();
        var shape = Shapes[0];
        var point = Scenes.ScreenPointOf(canvas.transform, shape);
        Hold(point);
        // A long press selects the number under the finger, both as the current class name and as
        // the selected palette button.
        Assert.Equal(shape.fill.className, AppContext.currentClsName);
        Assert.Equal(palette.paletteButtons[shape.fill.className], AppContext.selectedPaletteButton);
        // Every region of that number takes the hint colour, and no region of another number does.
        Assert.All(Shapes.Where(s => s.fill.className == shape.fill.className), s => Assert.Equal(AppContext.hintColor, s.fill.color));
        Assert.DoesNotContain(Shapes.Where(s => s.fill.className != shape.fill.className), s => s.fill.color.Equals(AppContext.hintColor));
        // The release that ends a long press does not paint.
        EngineHost.MouseUp(point);
        EngineHost.Run(0.3f);
        Assert.Empty(CurrentGame.Asset.Coloring.CompletedShape);
        AssertNoErrors();
    }

    [Fact]
    public void LongPressShowsNoHintWhenPressAndHoldIsOff()
    {
        OpenGame();
        // Turned off in memory only after the game is open, so the press must consult the setting
        // at press time for the test to pass.
        GameHelper.gameData.Settings.PressAndHold = false;
        Hold(Scenes.ScreenPointOf(canvas.transform, Shapes[0]));
        Assert.Null(AppContext.currentClsName);
        Assert.DoesNotContain(Shapes, s => s.fill.color.Equals(AppContext.hintColor));
        AssertNoErrors();
    }

    [Fact]
    public void PressDuringAPinchShowsNoHint()
    {
        OpenGame();
        var a = Center + new Vector2(-60, 0);
        var b = Center + new Vector2(60, 0);
        Pinch(a, b, 30);
        Assert.True(Scale.x > DefaultScale);
        // The first finger lifts and lands again where it was: the pinch goes on, the canvas sees a new press.
        a -= new Vector2(30, 0);
        b += new Vector2(30, 0);
        // A new finger id 2 begins while id 1 stays down, so the canvas sees a fresh press in the
        // middle of a two-finger gesture.
        EngineHost.SetTouches(Finger(2, a, TouchPhase.Began), Finger(1, b, TouchPhase.Stationary));
        EngineHost.Run(0.3f);
        Assert.Null(AppContext.currentClsName);
        Assert.DoesNotContain(Shapes, s => s.fill.color.Equals(AppContext.hintColor));
        Lift(a, b);
        AssertNoErrors();
    }

    [Fact]
    public void HintButtonAsksForAColourAndReportsANumberAllPainted()
    {
        OpenGame();
        TapHint();
        // With no colour chosen, the hint only asks for one through a toast.
        Assert.Equal(Localized.GetString("please_choose_a_color_from_pallet"), ToastHelper.LastText);
        var cls = Shapes[0].fill.className;
        ChooseColour(cls);
        // Paints every region of the chosen colour, so the hint has no unpainted region left to
        // show.
        foreach (var shape in Shapes.Where(s => s.fill.className == cls)) {
            Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, shape));
        }
        EngineHost.Run(0.3f);
        Assert.All(Shapes.Where(s => s.fill.className == cls), s => Assert.True(s.fill.isPainted));
        // The scale is kept to prove that a hint with nothing left to show does not zoom.
        var scale = Scale;
        TapHint();
        Assert.Equal(Localized.GetString("painted_all_pieces"), ToastHelper.LastText);
        Assert.Equal(scale, Scale);
        // The life stays at the default 3 and no ad opens, so a hint that finds nothing costs
        // nothing.
        Assert.Equal(3, CurrentGame.HintLife);
        Assert.Equal(ShownAd.None, Advertising.Showing);
        AssertNoErrors();
    }

    [Fact]
    public void HintButtonZoomsToTheFirstUnpaintedRegionOfTheNumberAndSpendsALife()
    {
        OpenGame();
        // All regions sharing the first shape's class; the test needs at least two of them.
        var regions = Shapes.Where(s => s.fill.className == Shapes[0].fill.className).ToArray();
        ChooseColour(regions[0].fill.className);
        // Painting regions[0] leaves regions[1] as the first unpainted region of the number.
        Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, regions[0]));
        TapHint();
        Assert.Equal(AppContext.MaxCanvasScale, Scale.x, 3);
        var at = ScreenOfRegion(regions[1]);
        // The centre of the hinted region lands on the screen centre, rounded to whole pixels.
        Assert.Equal(Screen.width / 2f, at.x, 0);
        Assert.Equal(Screen.height / 2f, at.y, 0);
        // The life drops from 3 to 2 on the button, in memory and in the saved file.
        Assert.Equal("2", HintText);
        Assert.Equal(2, CurrentGame.HintLife);
        Assert.Equal(2, SavedHintLife);
        // The zoomed region still takes a tap.
        Scenes.TapScreen(at);
        Assert.True(CurrentGame.Asset.Coloring.CompletedShape.ContainsKey(regions[1].fill.id));
        AssertNoErrors();
    }

    [Fact]
    public void HintButtonWithNoLifeShowsARewardedAdWhoseCompletionAddsALife()
    {
        OpenGame(hintLife: 0);
        // With no life left, the button shows AD instead of a count.
        Assert.Equal("AD", HintText);
        ChooseColour(Shapes[0].fill.className);
        var scale = Scale;
        TapHint();
        Assert.Equal(ShownAd.Rewarded, Advertising.Showing);
        // The scale is unchanged while the ad is up, so the hint has not zoomed.
        Assert.Equal(scale, Scale);
        // A skipped ad gives no reward, so the life stays 0 and the next tap shows another ad.
        Advertising.SkipShownAd();
        Assert.Equal(0, CurrentGame.HintLife);
        TapHint();
        Assert.Equal(ShownAd.Rewarded, Advertising.Showing);
        // Only a finished ad adds one life, shown on the button and written to the file.
        Advertising.FinishShownAd();
        Assert.Equal("1", HintText);
        Assert.Equal(1, CurrentGame.HintLife);
        Assert.Equal(1, SavedHintLife);
        // This tap spends the earned life: the label returns to AD and the view zooms to the
        // maximum.
        TapHint();
        Assert.Equal("AD", HintText);
        Assert.Equal(AppContext.MaxCanvasScale, Scale.x, 3);
        AssertNoErrors();
    }

    [Fact]
    public void PinchScalesThePictureBetweenDefaultScaleAndMaxCanvasScale()
    {
        OpenGame();
        // Each finger moves 30 px out, taking the gap from 120 to 180, and the scale must end
        // between 1.2 and 2 times the default.
        Pinch(Center + new Vector2(-60, 0), Center + new Vector2(60, 0), 30);
        Lift(Center, Center);
        Assert.InRange(Scale.x, DefaultScale * 1.2f, DefaultScale * 2);
        for (int i = 0; i < 4; i++) {
            // Four spreads of 400 px each push far past the top, so the scale must be clamped to
            // exactly MaxCanvasScale.
            Pinch(Center + new Vector2(-60, 0), Center + new Vector2(60, 0), 400);
            Lift(Center, Center);
        }
        Assert.Equal(AppContext.MaxCanvasScale, Scale.x);
        for (int i = 0; i < 5; i++) {
            // Each -50 pinch brings the fingers 100 px closer, a gap of 120 down to 20; five of
            // them must clamp the scale exactly at the default.
            Pinch(Center + new Vector2(-60, 0), Center + new Vector2(60, 0), -50);
            Lift(Center, Center);
        }
        Assert.Equal(DefaultScale, Scale.x);
        Assert.Equal(DefaultScale, Scale.y);
        // No pinch or lift may paint a region.
        Assert.Empty(CurrentGame.Asset.Coloring.CompletedShape);
        AssertNoErrors();
    }

    [Fact]
    public void PanMovesThePictureUntilItsBounds()
    {
        OpenGame();
        var start = canvas.transform.position;
        var c = Center;
        EngineHost.SetTouches(Finger(0, c, TouchPhase.Began));
        EngineHost.Frame();
        Vector3 pinned = Vector3.zero;
        // The finger moves 40 px right and 60 px up per frame. The canvas moves early, reaches its
        // bounds by frame 20 and stays pinned through frame 30.
        for (int i = 1; i <= 30; i++) {
            EngineHost.SetTouches(Finger(0, c + new Vector2(40 * i, 60 * i), TouchPhase.Moved));
            EngineHost.Frame();
            if (i == 3) Assert.True(canvas.transform.position.x > start.x && canvas.transform.position.y > start.y);
            if (i == 20) pinned = canvas.transform.position;
        }
        Assert.Equal(pinned, canvas.transform.position);
        // x has moved at least one unit and is bounded above by 6 times the scale.
        Assert.InRange(pinned.x, start.x + 1, 6 * Scale.x);
        // At the resting scale the top bound is 7 * scale^1.2.
        Assert.Equal(7 * Mathf.Pow(Scale.x, 1.2f), pinned.y, 3);
        // Lifting the finger after a pan neither paints nor asks for a colour.
        Lift(c + new Vector2(1200, 1800));
        Assert.Empty(CurrentGame.Asset.Coloring.CompletedShape);
        // No toast at all, so the release was not taken as a tap on the picture.
        Assert.Empty(ToastHelper.Texts);
        AssertNoErrors();
    }

    [Fact]
    public void MoveCenterButtonEasesThePictureBackToItsRestingFrame()
    {
        OpenGame();
        var rt = (RectTransform)canvas.transform;
        var rest = rt.anchoredPosition;
        // The fingers sit off centre, at -60 and +100, so the zoom also shifts the anchored
        // position.
        Pinch(Center + new Vector2(-60, 0), Center + new Vector2(100, 0), 100);
        Lift(Center, Center);
        Assert.NotEqual(DefaultScale, Scale.x);
        Assert.NotEqual(rest, rt.anchoredPosition);
        Scenes.Tap("MoveCenterButton");
        // After 0.1 s the scale is still above the default, so the return is eased over time, not
        // instant.
        EngineHost.Run(0.1f);
        Assert.InRange(Scale.x, DefaultScale + 0.01f, AppContext.MaxCanvasScale);
        // By 0.5 s in all, scale and position have fully reached their resting values.
        EngineHost.Run(0.4f);
        Assert.Equal(new Vector3(DefaultScale, DefaultScale, 1), Scale);
        // The resting anchored position captured before the pinch is (0, 250).
        Assert.Equal(new Vector2(0, 250), rest);
        Assert.Equal(rest, rt.anchoredPosition);
        AssertNoErrors();
    }
}
