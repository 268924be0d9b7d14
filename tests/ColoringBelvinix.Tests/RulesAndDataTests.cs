/*
 * Checks the app's rules across launches: interstitial ad spacing, the rate prompt's states,
 * first-run dialogs and tutorials, story cards, and round trips of saved data and thumbnails. Most
 * tests use LaunchWith to write a data file built from the bundled data, clear the in-memory copy
 * and launch, so the app reads its state from disk as it would after a restart. Saved reads that
 * file back after actions, which is how the tests tell a persisted change from one held only in
 * GameHelper.gameData. EnterGame and LeaveGame move between the stage list and the game view, and
 * leaving a game is what triggers the rate prompt and interstitials.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using EasyMobile;
using GameDataType;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Ad pacing, rate prompt, tutorials and dialogs, stories, saved data formats.
public class RulesAndDataTests : GameTest
{
    GameData Saved => GameData.FromJson(File.ReadAllText(Path.Combine(dataPath, AppContext.gameDataPath)));
    /// <summary>
    /// GameObject.Find only returns active objects, so visibility is read from the Canvas
    /// component's enabled flag.
    /// </summary>
    static bool Shown(string canvas) => GameObject.Find(canvas).GetComponent<Canvas>().enabled;
    static AdHelper Ads => Singleton<AdHelper>.Instance;

    // A saved game file edited from the bundled data, then the launch (prologue closed unless asked not to).
    void LaunchWith(Action<GameData> edit, bool closePrologue = true)
    {
        // Starts from the bundled data, so the edit changes only the fields it sets.
        GameHelper.LoadGameData();
        edit(GameHelper.gameData);
        GameHelper.WriteJsonData(Path.Combine(dataPath, AppContext.gameDataPath), Serialize.ToJson(GameHelper.gameData));
        // Clearing the in-memory data makes Launch read the file just written.
        GameHelper.gameData = null;
        Launch();
        RunUntil(() => GameHelper.gameData.IsLaunched);
        // The prologue shows until its flag is saved, so it is closed here to keep it from
        // covering the stage list.
        if (closePrologue && Shown("PrologueCanvas")) Scenes.Tap("btn_close_prologue");
    }

    static void Complete(GameData data, params int[] games)
    {
        foreach (int i in games) data.Games[i].Asset.Coloring.IsCompleted = true;
    }

    // A tap on the stage list (the current stage opens) and the game view up.
    static void EnterGame()
    {
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(0).gameObject);
        RunUntil(() => Scene == "GameView");
        EngineHost.Run(1f);
    }

    static void LeaveGame()
    {
        Scenes.Tap("BackButton");
        RunUntil(() => Scene == "SelectView");
        EngineHost.Run(0.5f);
    }

    [Fact]
    public void InterstitialOnLeavingAGameThenTheNextWaits300SecondsFromItsEnd()
    {
        // A true IsShowHowToPlay marks that dialog as already seen, so it does not open over the
        // first game.
        LaunchWith(d => d.IsShowHowToPlay = true);
        EnterGame();
        LeaveGame();
        Assert.Equal(ShownAd.Interstitial, Advertising.Showing);
        Advertising.FinishShownAd();
        // The spacing counts from the end of the ad, so the clock starts here, not when the ad was
        // shown.
        float end = Time.time;
        Assert.False(Ads.IsInterstitialAdReadyShow());
        EnterGame();
        LeaveGame();
        Assert.Equal(ShownAd.None, Advertising.Showing);
        // Runs until 299 s after the ad ended, still one second short of the 300 s spacing.
        EngineHost.Run(299 - (Time.time - end));
        Assert.False(Ads.IsInterstitialAdReadyShow());
        // Two more seconds pass the 300 s mark, so an interstitial is allowed again.
        EngineHost.Run(2);
        Assert.True(Ads.IsInterstitialAdReadyShow());
        AssertNoErrors();
    }

    [Fact]
    public void TimeInTheBackgroundCountsTowardTheAdSpacing()
    {
        Launch();
        // A 2 s spacing, so the wall-clock time away can be real.
        typeof(AdHelper).GetField("TARGET_DURATION_SEC", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ads, 2);
        Advertising.LoadInterstitialAd();
        Ads.ShowInterstitialAd();
        Advertising.FinishShownAd();
        EngineHost.SendFocus(true);   // focus without a pause takes nothing off
        // A 1 s real pause counts toward the 2 s spacing: 0.7 s more of play makes 1.7 s, still
        // short, and 0.5 s after that makes 2.2 s, which is enough.
        EngineHost.SendPause(true);
        Thread.Sleep(1000);
        EngineHost.SendFocus(true);
        EngineHost.Run(0.7f);
        Assert.False(Ads.IsInterstitialAdReadyShow());
        EngineHost.Run(0.5f);
        Assert.True(Ads.IsInterstitialAdReadyShow());

        Ads.ShowInterstitialAd();
        Advertising.FinishShownAd();
        EngineHost.SendPause(true);
        // A 2.1 s pause alone exceeds the 2 s spacing, so the ad is ready on return without any
        // frames being run.
        Thread.Sleep(2100);
        EngineHost.SendFocus(true);
        Assert.True(Ads.IsInterstitialAdReadyShow());

        // Two trips away, each after some play: each pause takes off only the play since the last return.
        typeof(AdHelper).GetField("TARGET_DURATION_SEC", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ads, 3);
        Ads.ShowInterstitialAd();
        Advertising.FinishShownAd();
        // Counted time is 0.3 play + 0.3 away + 0.1 play + 0.1 away = 0.8 s. Then 2 s of play
        // makes 2.8 s, short of 3, and 0.4 s more makes 3.2 s. The sleep before each Run puts
        // wall-clock time ahead of play time, so the result only holds if that play is not counted
        // a second time when the app pauses.
        foreach (int ms in new[] { 300, 100 }) {
            Thread.Sleep(ms);
            EngineHost.Run(ms / 1000f);
            EngineHost.SendPause(true);
            Thread.Sleep(ms);
            EngineHost.SendFocus(true);
        }
        EngineHost.Run(2f);
        Assert.False(Ads.IsInterstitialAdReadyShow());
        EngineHost.Run(0.4f);
        Assert.True(Ads.IsInterstitialAdReadyShow());
        AssertNoErrors();
    }

    [Fact]
    public void RatePromptAfterAGameAtThreeCompletedOkSavesDoneAndOpensTheReviewPage()
    {
        // Three completed pictures meet the count for the first prompt; the how-to-play flag keeps
        // that dialog out of the way.
        LaunchWith(d => { Complete(d, 0, 1, 2); d.IsShowHowToPlay = true; });
        var panel = GameObject.Find("RateCanvas").transform.Find("Panel");
        EngineHost.Run(0.5f);
        Assert.Equal(Vector3.zero, panel.localScale);   // not on launch, only after a game
        Assert.False(Shown("RateCanvas"));
        EnterGame();
        LeaveGame();
        // Leaving the game brings the panel up to full scale.
        Assert.Equal(Vector3.one, panel.localScale);
        Scenes.Tap("Ok");
        EngineHost.Run(0.5f);
        // Ok saves the state as done, so the prompt does not return.
        Assert.Equal("done", Saved.IsRated);
        Assert.Contains(EngineHost.OpenedUrls, u => u.Contains("details?id="));
        Assert.False(Shown("RateCanvas"));
        AssertNoErrors();
    }

    [Fact]
    public void RatePromptMatchesEachStateToItsCountAndCancelStepsTheStateOn()
    {
        Launch();
        var rate = GameObject.Find("RateCanvas").GetComponent<RateAlert>();
        var panel = rate.transform.Find("Panel");
        var games = GameHelper.gameData.Games;
        // Each tuple is a saved state, a completed count and whether the prompt should show: no
        // shows at 3, later_0 at 6, later_1 at 12, and dont_remind never. The other rows check
        // that a count meant for a different state does not trigger it.
        foreach (var (state, completed, shows) in new[] {
                ("no", 3, true), ("no", 4, false), ("later_0", 6, true), ("later_0", 3, false),
                ("later_1", 12, true), ("later_1", 6, false), ("dont_remind", 12, false) }) {
            GameHelper.gameData.IsRated = state;
            for (int i = 0; i < games.Length; i++) games[i].Asset.Coloring.IsCompleted = i < completed;
            // The panel is reset to zero scale before each row, so a row sees only the result of
            // its own ShowWhenReady.
            panel.localScale = Vector3.zero;
            rate.ShowWhenReady();
            EngineHost.Run(0.5f);
            Assert.True(shows == (panel.localScale == Vector3.one), state + " at " + completed);
        }
        // From no, each Cancel moves the saved state one step on: later_0, then later_1, then
        // dont_remind.
        GameHelper.gameData.IsRated = "no";
        foreach (var next in new[] { "later_0", "later_1", "dont_remind" }) {
            Scenes.Tap("Cancel");
            Assert.Equal(next, Saved.IsRated);
        }
        // Cancel never opens the review page.
        Assert.Empty(EngineHost.OpenedUrls);
        AssertNoErrors();
    }

    [Fact]
    public void PrologueEpilogueAndTutorialShowWhileTheirFlagIsUnsetAndClosingSavesIt()
    {
        // All twelve pictures are completed so the epilogue also qualifies, and the prologue is
        // left open for the test to close.
        LaunchWith(d => Complete(d, Enumerable.Range(0, 12).ToArray()), closePrologue: false);
        Assert.True(Shown("PrologueCanvas"));
        Assert.True(Shown("EpilogueCanvas"));
        // The epilogue's flag is already saved while its canvas is still on screen.
        Assert.True(Saved.IsShowEpilogue);
        Assert.True(Shown("Tutorial"));
        Scenes.Tap("btn_close_prologue");
        Scenes.Tap("btn_close_epilogue");
        Scenes.Tap("Close");
        EngineHost.Run(1f);
        Assert.False(Shown("PrologueCanvas") || Shown("EpilogueCanvas") || Shown("Tutorial"));
        Assert.True(Saved.IsShowPrologue);
        Assert.True(Saved.IsShowTutorial);

        // A restart on the same data path; with every flag saved, none of the three dialogs
        // reappears.
        Scenes.Start(dataPath);
        RunUntil(() => Scene == "LaunchView" && GameObject.Find("StageContent").transform.childCount == 12);
        EngineHost.Run(0.5f);
        Assert.False(Shown("PrologueCanvas") || Shown("EpilogueCanvas") || Shown("Tutorial"));
        AssertNoErrors();
    }

    [Fact]
    public void HowToPlayCloseSavesItsFlagSlidesTheTitleAndShowsThePaletteTutorialInCustomMode()
    {
        // An unedited file, so every first-run flag is unset.
        LaunchWith(d => { });
        Scenes.Tap("CustomModeButton");
        EngineHost.Run(1f);
        EnterGame();
        Assert.True(Shown("HowToPlayCanvas"));
        Assert.False(Shown("CustomModeTutorial"));
        var title = (RectTransform)GameObject.Find("ModeImage").transform;
        RunUntil(() => title.anchoredPosition.y == 2100, 5);   // the title has slid up out of view
        Scenes.Tap("btn_close_howtoplay");
        Assert.False(Shown("HowToPlayCanvas"));
        Assert.True(Saved.IsShowHowToPlay);
        // The palette tutorial waits until how-to-play has closed.
        Assert.True(Shown("CustomModeTutorial"));
        // After the close, the title slides back below 1300 within 1.5 s.
        RunUntil(() => title.anchoredPosition.y < 1300, 1.5f);
        Scenes.Tap(GameObject.Find("CustomModeTutorial").transform.Find("Close").gameObject);
        EngineHost.Run(1f);
        Assert.False(Shown("CustomModeTutorial"));
        // Closing the tutorial saves its flag, so it shows only once.
        Assert.True(Saved.IsShowCustomPaletteTutorial);
        AssertNoErrors();
    }

    [Fact]
    public void BackKeyOpensTheQuitDialogWhoseNoClosesReviewOpensThePageAndYesQuits()
    {
        LaunchWith(d => { });
        // A press and release of Escape, the back key, then one frame for the handlers to run.
        Action back = () => { EngineHost.KeyDown(KeyCode.Escape); EngineHost.KeyUp(KeyCode.Escape); EngineHost.Frame(); };
        back();
        Assert.True(Shown("EndCanvas"));
        Scenes.Tap("btn_end_no");
        Assert.False(Shown("EndCanvas"));
        back();
        Scenes.Tap("btn_review");
        EngineHost.Run(0.5f);
        Assert.False(Shown("EndCanvas"));
        // Review opens exactly one page and also closes the dialog.
        Assert.Single(EngineHost.OpenedUrls);
        back();
        // The dialog alone does not quit; only the yes button does.
        Assert.False(EngineHost.QuitRequested);
        Scenes.Tap("btn_end_yes");
        Assert.True(EngineHost.QuitRequested);
        AssertNoErrors();
    }

    [Fact]
    public void StoryCardsUnlockWithTheirPictureAndAClearInColoringModeShowsTheStagesStory()
    {
        // Picture 8 is completed and the last stage is 9. Card 0 shows picture 8's story, and card
        // 1 stays locked until stage 9 is cleared.
        LaunchWith(d => { Complete(d, 8); d.LastStage = 9; d.IsShowHowToPlay = true; });
        var cards = GameObject.Find("StoryContent").transform;
        Func<int, bool> locked = i => cards.GetChild(i).Find("Lock").GetComponent<Image>().enabled;
        Func<int, string> text = i => cards.GetChild(i).Find("Text").GetComponent<Text>().text;
        var stories = GameHelper.gameData.Games.Select(g => g.Story["en_US"]).ToArray();
        Assert.Equal(4, cards.childCount);
        Assert.False(locked(0));
        Assert.Equal(stories[8], text(0));
        Assert.True(locked(1));
        // A locked card shows no text.
        Assert.Equal("", text(1));

        EnterGame();
        Assert.False(Shown("GameStoryView"));
        PaintAll();
        // Painting every region clears the picture, and the stage's story view follows within 10
        // s.
        RunUntil(() => Shown("GameStoryView"), 10);
        var story = GameObject.Find("GameStoryText").GetComponent<Text>();
        Assert.Equal(stories[9], story.text);
        EngineHost.Run(1f);
        // The story text fades in to full opacity and is reset to transparent on close, ready for
        // the next fade.
        Assert.Equal(1f, story.color.a);
        Scenes.Tap("btn_close_gamestory");
        Assert.False(Shown("GameStoryView"));
        Assert.Equal(0f, story.color.a);

        LeaveGame();
        // Back on the stage list, card 1 has unlocked with stage 9's story, while card 2 stays
        // locked.
        Assert.False(locked(1));
        Assert.Equal(stories[9], text(1));
        Assert.True(locked(2));
        AssertNoErrors();
    }

    // Every unpainted region of the coloring picture: its colour chosen, then the region tapped.
    static void PaintAll()
    {
        var canvas = GameObject.Find("ColoringSVGCanvas");
        var palette = UnityEngine.Object.FindObjectOfType<SnapScrollContainer>();
        // The same filter as the game tests: only shapes with a class name are regions.
        var shapes = canvas.GetComponent<SVGImporter.SVGRenderer>().vectorGraphics.layers
            .SelectMany(l => l.shapes ?? new SVGImporter.SVGShape[0]).Where(s => s.fill.className.Length > 0).ToList();
        // Regions already painted are skipped; each colour choice and tap gets 0.3 s to take
        // effect.
        foreach (var shape in shapes.Where(s => !s.fill.isPainted)) {
            Scenes.Tap(palette.paletteButtons[shape.fill.className].gameObject);
            EngineHost.Frame();
            Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, shape));
            EngineHost.Run(0.3f);
        }
    }

    [Fact]
    public void GameDataAndInfoDataReadBackFromPlainCompressedAndEncryptedJson()
    {
        GameHelper.LoadGameData();
        var data = GameHelper.gameData;
        data.IsRated = "later_0";
        data.Games[8].Story["ko_KR"] = "이야기";
        Complete(data, 8);
        string json = Serialize.ToJson(data);
        var compressed = CompressUtils.Compress(json);
        // The compressed form does not show field names in clear text.
        Assert.DoesNotContain("isRated", compressed);
        // All three readers must return data that serialises back to exactly the original JSON.
        foreach (var read in new[] { GameData.FromJson(json), GameData.FromCompressJson(compressed),
                GameData.FromEncryptJson(EncryptUtils.Encrypt(Encoding.UTF8.GetBytes(json))) })
            Assert.Equal(json, Serialize.ToJson(read));

        // A sparse info record: fields not given read back as false or null.
        var info = InfoDataType.InfoData.FromJson("{\"isRated\":true,\"lastStage\":9,\"hintLife\":3,\"thumbnailName\":{\"normal\":\"n\",\"custom\":\"c\"}}");
        Assert.True(info.IsRated);
        Assert.False(info.IsShowPrologue);
        Assert.Equal(9, info.LastStage);
        Assert.Equal("c", info.ThumbnailName.Custom);
        Assert.Null(info.ThumbnailSize);
        string infoJson = InfoDataType.Serialize.ToJson(info);
        // The info data must also survive an encrypt and decrypt round trip unchanged.
        Assert.Equal(infoJson, InfoDataType.Serialize.ToJson(InfoDataType.InfoData.FromEncryptJson(EncryptUtils.Encrypt(Encoding.UTF8.GetBytes(infoJson)))));
    }

    [Fact]
    public void ThumbnailsAreWrittenAsPngJpgAndEncryptedDatThatReadBack()
    {
        Launch();
        var stages = UnityEngine.Object.FindObjectOfType<StageCanvasController>();
        // SaveImage is private and takes the texture, a type and a path without extension.
        var save = typeof(StageCanvasController).GetMethod("SaveImage", BindingFlags.NonPublic | BindingFlags.Instance);
        var tex = AppContext.thumbnails[0];
        string Write(string type) {
            string path = Path.Combine(dataPath, "thumb_" + type);
            save.Invoke(stages, new object[] { tex, type, path });
            return path;
        }
        Texture2D Read(string file) {
            var t = new Texture2D(2, 2);
            Assert.True(t.LoadImage(File.ReadAllBytes(file)));
            return t;
        }
        // The png type writes a .png file; PNG is lossless, so the pixels match exactly.
        var png = Read(Write("png") + ".png");
        Assert.Equal(tex.GetPixels(), png.GetPixels());
        // The jpg type writes a .dat file; JPEG is lossy, so only the size is compared.
        var jpg = Read(Write("jpg") + ".dat");
        Assert.Equal((tex.width, tex.height), (jpg.width, jpg.height));
        var dat = File.ReadAllText(Write("encrypted") + ".dat");
        // The encrypted type writes a .dat whose decrypted text equals the PNG bytes read as
        // UTF-8.
        Assert.Equal(Encoding.UTF8.GetString(tex.EncodeToPNG()), EncryptUtils.Decrypt(dat));
        AssertNoErrors();
    }
}
