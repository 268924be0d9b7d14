/*
 * Drives the app through its scenes with the test host and checks the stage screen against three
 * things: the live UI, the saved game file and the per-mode thumbnail caches on disk. The small
 * helpers look objects up by name on every read, so after a scene change they find whatever is
 * currently loaded. Each test starts with Launch or Scenes.Start. It then taps, drags or sends the
 * back key, and advances the engine by frames or seconds so that loads and animations finish
 * before it asserts.
 */
using System.IO;
using System.Linq;
using ColoringBelvinix.Event;
using EasyMobile;
using GameDataType;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The stage list, browsing, the mode switch, leaving a game, and the Android back key.
public class StageListTests : GameTest
{
    /// <summary>
    /// Looked up on each access, so a rebuilt list would be found; tests compare objects across
    /// returns to prove the same list is kept.
    /// </summary>
    static Transform Stages => GameObject.Find("StageContent").transform;
    /// <summary>
    /// Child i shows stage i, which is why tests compare it with AppContext.thumbnails[i].
    /// </summary>
    static Texture StageTexture(int i) => Stages.GetChild(i).GetComponent<RawImage>().texture;
    static string Label => GameObject.Find("StageText").GetComponent<Text>().text;
    static bool Shown(string name) => GameObject.Find(name).GetComponent<Image>().enabled;
    /// <summary>
    /// Reads game.dat from disk each time, so asserts see what was written rather than the
    /// in-memory data.
    /// </summary>
    GameData Saved => GameData.FromJson(File.ReadAllText(Path.Combine(dataPath, "game.dat")));
    /// <summary>
    /// Cache("custom", 5) gives dataPath/custom/custom_5.png.
    /// </summary>
    string Cache(string mode, int i) => Path.Combine(dataPath, mode, mode + "_" + i + ".png");

    // A one-colour PNG of the given size written over a cached thumbnail.
    void WriteThumbnail(string mode, int i, int size, Color color)
    {
        // A uniform colour lets tests read any pixel, and the size lets them tell a replaced
        // texture by its width.
        var tex = new Texture2D(size, size);
        for (int y = 0; y < size; y++) for (int x = 0; x < size; x++) tex.SetPixel(x, y, color);
        File.WriteAllBytes(Cache(mode, i), tex.EncodeToPNG());
    }

    // Taps the current stage and lets the game view build its palette.
    static void EnterGame()
    {
        // Taps the child at the current index, so browsing must have set that index first.
        Scenes.Tap(Stages.GetChild(AppContext.currentGameIdx).gameObject);
        RunUntil(() => Scene == "GameView");
        // The 1.5 seconds let the game view finish setting up before its buttons are tapped.
        EngineHost.Run(1.5f);
    }

    static void BackKey()
    {
        // Sent as a key-up, then one frame so the handlers run before the next assert.
        EngineHost.KeyUp(KeyCode.Escape);
        EngineHost.Frame();
    }

    [Fact]
    public void FirstLaunchBuildsTheListFromTheStockThumbnailsAndWritesBothCaches()
    {
        Launch();
        Assert.Equal(12, Stages.childCount);
        for (int i = 0; i < 12; i++) {
            Assert.True(File.Exists(Cache("coloring", i)) && File.Exists(Cache("custom", i)), "cache of stage " + i);
            // The same instance, not just equal pixels: the list shows the shared textures from
            // AppContext.thumbnails.
            Assert.Same(AppContext.thumbnails[i], StageTexture(i));
        }
        Assert.True(Saved.IsLaunched);
        Assert.True(GameObject.Find("StageCanvas").GetComponent<Canvas>().enabled);
        AssertNoErrors();
    }

    [Fact]
    public void LaterLaunchReadsTheListFromTheCacheOfTheLastMode()
    {
        Launch();
        Scenes.Tap("CustomModeButton");
        // The 0.6 seconds let the switch finish, so custom is the last saved mode.
        EngineHost.Run(0.6f);
        WriteThumbnail("custom", 5, 8, Color.red);
        // Clears static state so the next Launch must read the mode and textures from disk.
        FreshStatics();
        Launch();
        Assert.Equal(12, Stages.childCount);
        var tex = (Texture2D)StageTexture(5);
        // Width 8 proves the overwritten cache file was loaded rather than the stock thumbnail.
        Assert.Equal(8, tex.width);
        Assert.Equal(Color.red, tex.GetPixel(3, 3));
        Assert.Same(tex, AppContext.thumbnails[5]);
        Assert.Equal(GameModeEvent.Mode.Custom, AppContext.gameMode);
        Assert.Equal(1f, GameObject.Find("CustomModeButton").GetComponentInChildren<Text>().color.a);
        Assert.Equal("73649A", ColorUtility.ToHtmlStringRGB(GameObject.Find("SelectTopImage").GetComponent<Image>().color));
        AssertNoErrors();
    }

    [Fact]
    public void BrowsingSetsTheStageLabelStarAndCompletedMarkAndATapOpensTheGame()
    {
        Launch();
        // Set in memory only, so the completed mark can be checked when browsing reaches stage 9.
        GameHelper.gameData.Games[9].Asset.Coloring.IsCompleted = true;
        var snap = GameObject.Find("StageScrollView").GetComponent<ScrollSnap>();
        var drag = new PointerEventData(EventSystem.current) { position = Vector2.zero };
        snap.OnBeginDrag(drag);
        // A drag of 8 × 1440 to the left from stage 0 is expected to snap to stage 8.
        drag.position = new Vector2(-8 * 1440, 0);
        snap.OnDrag(drag);
        snap.OnEndDrag(drag);
        Assert.Equal(8, AppContext.currentGameIdx);
        Assert.Equal("I", Label);
        // At stage 8 the star is hidden and the story button shown; at stage 7 the reverse holds.
        Assert.False(Shown("star"));
        Assert.True(Shown("btn_show_story"));
        Assert.False(Shown("completed"));

        Scenes.Tap("btn_next");
        Assert.Equal(9, AppContext.currentGameIdx);
        Assert.Equal("II", Label);
        Assert.True(Shown("completed"));

        Scenes.Tap("btn_prev");
        // Two steps back from 9 land on 7.
        Scenes.Tap("btn_prev");
        Assert.Equal(7, AppContext.currentGameIdx);
        Assert.True(Shown("star"));
        Assert.False(Shown("btn_show_story"));
        Assert.False(Shown("completed"));

        EnterGame();
        Assert.Equal(7, GameHelper.gameData.LastStage);
        Assert.Equal("GameView", AppContext.currentScene);
        Assert.False(GameObject.Find("StageCanvas").GetComponent<Canvas>().enabled);
        AssertNoErrors();
    }

    [Fact]
    public void ModeSwitchSavesTheModeReloadsTheOtherCacheSwapsColoursAndShowsThePopup()
    {
        Launch();
        // The coloring copy of stage 6 is 4×4 and the custom copies are 8×8, so the loaded cache
        // can be told by width.
        WriteThumbnail("custom", 0, 8, new Color(0, 1, 0));
        WriteThumbnail("custom", 6, 8, Color.blue);
        WriteThumbnail("coloring", 6, 4, Color.red);
        var popups = new[] { "popup_custom_mode", "popup_coloring_mode" }.Select(GameObject.Find).ToArray();
        // Both popups start hidden, with zero scale and a transparent image.
        Assert.All(popups, p => Assert.True(p.transform.localScale == Vector3.zero && p.GetComponent<Image>().color.a == 0));
        // Kept so the switch can be shown to refill this texture in place rather than replace it.
        var texture = StageTexture(6);

        Scenes.Tap("CustomModeButton");
        Assert.Equal(GameModeEvent.Mode.Custom, AppContext.gameMode);
        // The mode is saved on the tap itself, before any frame runs.
        Assert.Equal("custom", Saved.LastMode);
        EngineHost.Run(0.6f);
        Assert.Same(texture, StageTexture(6));
        Assert.Equal(Color.blue, ((Texture2D)StageTexture(6)).GetPixel(1, 1));
        Assert.Equal(new Color(0, 1, 0), ((Texture2D)StageTexture(0)).GetPixel(1, 1));
        Assert.Equal("73649A", ColorUtility.ToHtmlStringRGB(GameObject.Find("SelectTopImage").GetComponent<Image>().color));
        // Alphas are compared to three decimal places because the fade may stop just short of the
        // exact value.
        Assert.Equal(1f, GameObject.Find("CustomModeButton").GetComponentInChildren<Text>().color.a, 3);
        Assert.Equal(0f, GameObject.Find("ColoringModeButton").GetComponentInChildren<Text>().color.a, 3);
        Assert.True(popups[0].transform.localScale.x > 0.5f && popups[0].GetComponent<Image>().color.a > 0.5f);
        Assert.Equal(0f, popups[1].transform.localScale.x);
        // After 2.5 more seconds the popup has shrunk back to zero scale.
        EngineHost.Run(2.5f);
        Assert.Equal(0f, popups[0].transform.localScale.x);

        Scenes.Tap("ColoringModeButton");
        Assert.Equal("coloring", Saved.LastMode);
        EngineHost.Run(0.6f);
        // Width 4 shows the coloring cache was loaded, not the custom one.
        Assert.Equal(4, StageTexture(6).width);
        Assert.Equal("269AC0", ColorUtility.ToHtmlStringRGB(GameObject.Find("SelectTopImage").GetComponent<Image>().color));
        Assert.True(GameObject.Find("popup_coloring_mode").transform.localScale.x > 0.5f);
        AssertNoErrors();
    }

    [Fact]
    public void LeavingAGameShowsAnAdSavesTheThumbnailAndTheKeptListShowsIt()
    {
        Launch();
        var stageCanvas = GameObject.Find("StageCanvas");
        var stock = StageTexture(0);
        // Read before playing, so leaving can be shown to rewrite the cached thumbnail.
        var before = File.ReadAllBytes(Cache("coloring", 0));
        EnterGame();

        Scenes.Tap("BackButton");
        // The interstitial is already showing on the tap, before the scene changes.
        Assert.Equal(ShownAd.Interstitial, Advertising.Showing);
        RunUntil(() => Scene == "SelectView");
        EngineHost.Run(0.5f);
        // The same StageCanvas object after returning: the list is kept, still with 12 children.
        Assert.Same(stageCanvas, GameObject.Find("StageCanvas"));
        Assert.Equal(12, Stages.childCount);
        Assert.NotEqual(before, File.ReadAllBytes(Cache("coloring", 0)));
        // Stage 0 now shows a new texture in place of the stock one, and the shared array holds it
        // too.
        Assert.NotSame(stock, StageTexture(0));
        Assert.Same(AppContext.thumbnails[0], StageTexture(0));
        Assert.True(stageCanvas.GetComponent<Canvas>().enabled);

        // The ad's end starts the cooldown: leaving again at once shows none.
        Advertising.FinishShownAd();
        EnterGame();
        Scenes.Tap("BackButton");
        Assert.Equal(ShownAd.None, Advertising.Showing);
        RunUntil(() => Scene == "SelectView");

        // A skipped rewarded ad (the reset of a completed picture) leaves the back key working.
        GameHelper.gameData.Games[0].Asset.Coloring.IsCompleted = true;
        EnterGame();
        Scenes.Tap("ResetButton");
        Assert.Equal(ShownAd.Rewarded, Advertising.Showing);
        // Set before the skip, so the next reset finds no rewarded ad to show.
        Advertising.NoRewardedFill = true;
        Advertising.SkipShownAd();
        BackKey();
        RunUntil(() => Scene == "SelectView");

        // With no rewarded ad to be had, the reset shows none and the back key still works.
        EnterGame();
        Scenes.Tap("ResetButton");
        Assert.Equal(ShownAd.None, Advertising.Showing);
        BackKey();
        RunUntil(() => Scene == "SelectView");
        AssertNoErrors();
    }

    [Fact]
    public void BackKeyInTheSelectViewOpensAndClosesTheQuitDialogOnceLaunched()
    {
        // Starts without Launch so the back key can be sent before the app counts as launched.
        Scenes.Start(dataPath);
        RunUntil(() => Scene == "LaunchView");
        EngineHost.Run(0.1f);
        var end = GameObject.Find("EndCanvas").GetComponent<EndCanvasController>();
        BackKey();
        // Before launch the back key leaves the quit dialog closed.
        Assert.False(end.IsShow());

        // Waits for launch with a limit of 30.
        RunUntil(() => AppContext.isLaunched, 30);
        BackKey();
        Assert.True(end.IsShow());
        Assert.True(end.GetComponent<Canvas>().enabled);
        // A second back key closes the dialog again.
        BackKey();
        Assert.False(end.IsShow());
        AssertNoErrors();
    }

    [Fact]
    public void BackKeyInTheGameViewClosesTheColourPickerFirstThenLeaves()
    {
        Launch();
        Scenes.Tap("CustomModeButton");
        EngineHost.Run(0.6f);
        EnterGame();
        var before = File.ReadAllBytes(Cache("custom", 0));
        var picker = GameObject.Find("ColorPickerCanvas").GetComponent<ColorPickerController>();
        // The first custom-palette slot; pressing it opens the colour picker, and 0.3 seconds let
        // it show.
        var slot = Object.FindObjectsOfType<CustomPaletteButton>().First(b => b.type == PaletteButton.Type.CustomPalette);
        slot.OnPointerDown(new PointerEventData(EventSystem.current));
        EngineHost.Run(0.3f);
        Assert.True(picker.IsShow());

        BackKey();
        // The first back key only closes the picker; the wait shows the scene stays.
        Assert.False(picker.IsShow());
        EngineHost.Run(0.5f);
        Assert.Equal("GameView", Scene);

        BackKey();
        RunUntil(() => Scene == "SelectView");
        // Leaving rewrites the custom cache, since custom is the current mode.
        Assert.NotEqual(before, File.ReadAllBytes(Cache("custom", 0)));
        Assert.Same(AppContext.thumbnails[0], StageTexture(0));
        AssertNoErrors();
    }
}
