/*
 * Exercises the settings panel: opening it over the stage list and over the game view, its toggles
 * and how each is saved and applied, the music playlist and button sounds, and cloud save and load
 * through a local HTTP server. SaveGameData writes a game.dat built from the bundled data before
 * launch, and Saved reads that file back to prove each change was persisted. Network points the
 * app's web base at a loopback port through an environment variable, either answering every
 * request or leaving the port closed. Disposing it clears that variable. Cloud replies arrive in
 * real time, so those tests wait on a stopwatch rather than on frame counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EasyMobile;
using GameDataType;
using ToastPlugin;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsMusicCloudTests : GameTest
{
    static T Get<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
    /// <summary>
    /// The anchored x shows whether a panel item has slid in or out.
    /// </summary>
    static float X(string name) => ((RectTransform)GameObject.Find(name).transform).anchoredPosition.x;
    static AudioSource Music => Get<AudioSource>("SoundController");
    GameData Saved => GameData.FromJson(File.ReadAllText(Path.Combine(dataPath, "game.dat")));

    // The data file a player left behind: the bundled data changed by `edit`.
    void SaveGameData(Action<GameData> edit)
    {
        GameHelper.LoadGameData();
        edit(GameHelper.gameData);
        GameHelper.WriteJsonData(Path.Combine(dataPath, "game.dat"), Serialize.ToJson(GameHelper.gameData));
        GameHelper.gameData = null;
    }

    static void OpenSettings()
    {
        Scenes.Tap("settings_gear");
        // 1.1 s lets the panel's items reach their final positions.
        EngineHost.Run(1.1f);
    }

    // The tracks the music plays from now on, in order, until `count` have started.
    static List<string> Tracks(int count)
    {
        var tracks = new List<string>();
        RunUntil(() => {
            // A clip counts only while it is playing, and repeated frames of the same clip add
            // nothing, so a track is recorded once when it starts. A track that plays twice in a
            // row is recorded once.
            var clip = Music.isPlaying ? Music.clip.name : null;
            if (clip != null && (tracks.Count == 0 || tracks[tracks.Count - 1] != clip)) tracks.Add(clip);
            return tracks.Count == count;
        });
        return tracks;
    }

    // WWW answers in real time while frames run as fast as they can, so this waits on the clock.
    static void RunUntilAnswered(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done()) {
            // A 60 s wall-clock limit makes a missing reply fail the test instead of hanging it.
            Assert.True(clock.Elapsed.TotalSeconds < 60, "no answer in 60 s");
            EngineHost.Frame();
            // A short sleep gives the network reply real time to arrive between frames.
            System.Threading.Thread.Sleep(1);
        }
    }

    // A server on this machine that WWW's network check reaches; with `up` false its port stays closed.
    sealed class Network : IDisposable
    {
        readonly HttpListener server = new HttpListener();

        public Network(bool up)
        {
            // Port 0 lets the system choose a free port; the probe is stopped at once so the HTTP
            // listener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server.Prefixes.Add(url);
            // With up false the prefix is added but the listener never starts, so connections to
            // the port are refused.
            if (up) {
                server.Start();
                // Every request gets an empty response; the loop ends when Close makes GetContext
                // throw.
                System.Threading.Tasks.Task.Run(() => {
                    try {
                        while (true) server.GetContext().Response.Close();
                    } catch (Exception) { }
                });
            }
            Environment.SetEnvironmentVariable("COLORING_WWW_BASE", url);
        }

        public void Dispose()
        {
            // The variable is cleared so later tests fall back to the app's default base.
            server.Close();
            Environment.SetEnvironmentVariable("COLORING_WWW_BASE", null);
        }
    }

    [Fact]
    public void GearOpensThePanelOverTheStageListAndCloseClosesIt()
    {
        Launch();
        Scenes.Tap("btn_close_prologue");
        OpenSettings();
        Assert.True(Get<Canvas>("SettingsCanvas").enabled);
        // The stage list stops taking input while the panel is open.
        Assert.False(Get<CanvasGroup>("StageCanvas").interactable);
        // Open panel items sit at x 248 and 285; once closed they are back at -1300.
        Assert.Equal(new[] { 248f, 285f }, new[] { X("txt_sound"), X("txt_epilogue") });
        // Unset vibration shows off, unset press-and-hold on.
        Assert.False(Get<Toggle>("toggle_vibration").isOn);
        Assert.True(Get<Toggle>("toggle_press_hold").isOn);

        Scenes.Tap("txt_how_to");
        Scenes.Tap("txt_prologue");
        Scenes.Tap("txt_epilogue");
        Assert.True(Get<Canvas>("HowToPlayCanvas").enabled);
        Assert.True(Get<Canvas>("PrologueCanvas").enabled);
        Assert.False(Get<Canvas>("EpilogueCanvas").enabled); // not every picture is completed

        Scenes.Tap("btn_settings_close");
        EngineHost.Run(1.1f);
        Assert.False(Get<Canvas>("SettingsCanvas").enabled);
        Assert.True(Get<CanvasGroup>("StageCanvas").interactable);
        Assert.Equal(-1300f, X("txt_sound"));
        Assert.False(AppContext.isShowSettings);
        AssertNoErrors();
    }

    [Fact]
    public void InTheGameViewThePanelStopsThePictureTakingInput()
    {
        Launch();
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(0).gameObject);
        RunUntil(() => Scene == "GameView");
        EngineHost.Run(1f);
        var picture = Get<CanvasGroup>("ColoringCanvas");
        OpenSettings();
        // Both the picture's canvas group and its SVGCanvas component are off while the panel is
        // open, and both come back on close.
        Assert.False(picture.interactable || Get<ColoringBelvinix.SVGCanvas>("ColoringSVGCanvas").enabled);
        Scenes.Tap("btn_settings_close");
        EngineHost.Run(1.1f);
        Assert.True(picture.interactable && Get<ColoringBelvinix.SVGCanvas>("ColoringSVGCanvas").enabled);
        AssertNoErrors();
    }

    [Fact]
    public void TogglesShowTheSavedSettingsAndEachChangeIsSavedAndApplied()
    {
        // Prologue and epilogue already seen and every picture completed, so the epilogue link
        // works. Also bgm2 off, vibration on, press-and-hold off and sound off.
        SaveGameData(d => {
            d.IsShowPrologue = d.IsShowEpilogue = true;
            foreach (var g in d.Games) g.Asset.Coloring.IsCompleted = true;
            d.Settings.Bgm["bgm2"] = false;
            d.Settings.Vibrator = true;
            d.Settings.PressAndHold = false;
            d.Settings.Sound = false;
        });
        Launch();
        OpenSettings();
        // The expected values follow the order of the names: sound, bgm1, bgm2, bgm3, vibration,
        // press-and-hold.
        Assert.Equal(new[] { false, true, false, true, true, false },
            new[] { "sound", "bgm1", "bgm2", "bgm3", "toggle_vibration", "toggle_press_hold" }.Select(n => Get<Toggle>(n).isOn));

        Scenes.Tap("toggle_vibration");
        Scenes.Tap("toggle_press_hold");
        Scenes.Tap("bgm2");
        // Each tap is written to the file at once, and enabling bgm2 also makes it the selected
        // track.
        Assert.Equal((false, true, true, "bgm2"), (Saved.Settings.Vibrator, Saved.Settings.PressAndHold, Saved.Settings.Bgm["bgm2"], Saved.Settings.SelectedBgm));
        // The press-and-hold change takes effect in memory as well as in the file.
        Assert.True(GameHelper.IsPressAndHold());

        // Sound turned on after a launch without it plays the tracks in turn.
        Scenes.Tap("sound");
        Assert.True(Saved.Settings.Sound);
        // With sound turned on, playback starts from bgm1 and moves on to bgm2.
        Assert.Equal(new[] { "bgm1", "bgm2" }, Tracks(2));
        Scenes.Tap("sound");
        Assert.False(Saved.Settings.Sound);
        Assert.False(Music.isPlaying);

        // The epilogue opens from settings because every picture is completed.
        Scenes.Tap("txt_epilogue");
        Assert.True(Get<Canvas>("EpilogueCanvas").enabled);
        AssertNoErrors();
    }

    [Fact]
    public void PlaylistPlaysTheEnabledTracksInTurnAndStopsWhenNoneOrNoSound()
    {
        Launch();
        // With all three enabled, the list wraps from bgm3 back to bgm1.
        Assert.Equal(new[] { "bgm1", "bgm2", "bgm3", "bgm1" }, Tracks(4));
        OpenSettings();
        Scenes.Tap("bgm2");
        // With bgm2 off, three starts in a row skip it.
        Assert.DoesNotContain("bgm2", Tracks(3));

        // With all three tracks off the music stops; enabling bgm3 again starts it at once.
        Scenes.Tap("bgm1");
        Scenes.Tap("bgm3");
        EngineHost.Run(0.5f);
        Assert.False(Music.isPlaying);
        Scenes.Tap("bgm3");
        Assert.Equal("bgm3", Music.clip.name);
        Assert.True(Music.isPlaying);

        // Sound off wins: enabling a track does not start the music.
        Scenes.Tap("sound");
        Scenes.Tap("bgm1");
        EngineHost.Run(0.5f);
        Assert.False(Music.isPlaying);
        AssertNoErrors();
    }

    [Fact]
    public void ButtonsPlayTheirSoundOnlyWhenSoundIsOn()
    {
        Launch();
        var sound = Get<AudioSource>("GameSound");
        Scenes.Tap("btn_next");
        // GameSound plays every effect, so the clip name tells which one played.
        Assert.Equal("button_sound", sound.isPlaying ? sound.clip.name : null);
        // 0.6 s lets the button sound finish before the next check.
        EngineHost.Run(0.6f);
        OpenSettings();
        Scenes.Tap("sound");
        Scenes.Tap("btn_next");
        Assert.False(sound.isPlaying);
        Scenes.Tap("sound");
        // With sound back on, tapping a stage plays start_sound.
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(0).gameObject);
        Assert.Equal("start_sound", sound.isPlaying ? sound.clip.name : null);
        AssertNoErrors();
    }

    [Fact]
    public void MusicPausesForACompletionAndAnAdAndResumesAfter()
    {
        SaveGameData(d => {
            // Flags set so no dialog or tutorial covers the game, with custom as the last mode, so
            // the current stage opens in custom mode.
            d.IsShowPrologue = d.IsShowHowToPlay = true;
            d.IsShowCustomPaletteTutorial = true;
            d.LastMode = "custom";
        });
        Launch();
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(AppContext.currentGameIdx).gameObject);
        RunUntil(() => Scene == "GameView");
        EngineHost.Run(1f);
        Assert.True(Music.isPlaying);

        // Finishing a custom picture pauses the music while the completion sound plays.
        Scenes.Tap("CustomFinishButton");
        EngineHost.Run(1.6f);
        Assert.False(Music.isPlaying);
        Assert.True(Get<AudioSource>("CompletedSound").isPlaying);
        EngineHost.Run(2f);
        Scenes.Tap("ResetButton");
        // The ad that follows reset is finished at once, and the music is back within 0.2 s.
        Advertising.FinishShownAd();
        EngineHost.Run(0.2f);
        Assert.True(Music.isPlaying);

        Scenes.Tap("BackButton");
        // The interstitial shows as soon as back is tapped; the music stays paused while it is up
        // and resumes once it is finished.
        Assert.Equal(ShownAd.Interstitial, Advertising.Showing);
        RunUntil(() => Scene == "SelectView");
        EngineHost.Run(2f);
        Assert.False(Music.isPlaying);
        Advertising.FinishShownAd();
        Assert.True(Music.isPlaying);
        AssertNoErrors();
    }

    [Fact]
    public void SaveThenLoadOnAFreshDataFileRestoresProgressThumbnailsAndToggles()
    {
        using (new Network(true)) {
            Launch();
            var game = GameHelper.gameData.Games[0];
            var shapes = Resources.Load<SVGImporter.SVGAsset>(game.Asset.Coloring.File).layers.SelectMany(l => l.shapes ?? new SVGImporter.SVGShape[0]).ToList();
            // Every shape of the first picture, loaded from Resources, is marked complete in
            // memory before the save.
            foreach (var s in shapes) game.Asset.Coloring.CompletedShape[s.fill.id] = "1";
            game.Asset.Coloring.IsCompleted = true;
            GameHelper.gameData.Settings.Bgm["bgm2"] = false;
            OpenSettings();
            Scenes.Tap("txt_data_save");
            RunUntilAnswered(() => ToastHelper.LastText == "Saved.");
            // The Curtain canvas is off once the save has answered.
            Assert.False(Get<Canvas>("Curtain").enabled);

            // Everything except SavedGames is deleted, so the next launch starts from bundled data
            // while the saved copy remains.
            foreach (var path in Directory.GetFileSystemEntries(dataPath).Where(p => !p.EndsWith("SavedGames")))
                if (File.Exists(path)) File.Delete(path); else Directory.Delete(path, true);
            GameHelper.gameData = null;
            Launch();
            Assert.False(GameHelper.gameData.Games[0].Asset.Coloring.IsCompleted);
            OpenSettings();
            Scenes.Tap("txt_data_load");
            RunUntilAnswered(() => ToastHelper.LastText == "Data has been loaded.");
            // The loaded flag is set both in memory and in the file.
            Assert.True(GameHelper.gameData.IsLoadCloudData && Saved.IsLoadCloudData);
            Assert.True(Saved.Games[0].Asset.Coloring.IsCompleted);
            // Every shape's completion comes back from the saved copy.
            Assert.Equal(shapes.Count, Saved.Games[0].Asset.Coloring.CompletedShape.Count);
            // The stage list shows the re-rendered thumbnail: the painted top-left square in its colour.
            var thumb = (Texture2D)GameObject.Find("StageContent").transform.GetChild(0).GetComponent<RawImage>().texture;
            Assert.Equal("E84C3D", ColorUtility.ToHtmlStringRGB(thumb.GetPixel(thumb.width / 4, thumb.height * 3 / 4)));
            Assert.False(Get<Toggle>("bgm2").isOn);
            // The SyncCanvas is closed once the load has finished.
            Assert.False(Get<Canvas>("SyncCanvas").enabled);

            // A second load reports that data was already loaded and still loads, giving a second
            // success toast.
            Scenes.Tap("txt_data_load");
            RunUntilAnswered(() => ToastHelper.Texts.Count(t => t == "Data has been loaded.") == 2);
            Assert.Contains("Data has already been loaded from the server.", ToastHelper.Texts);
        }
        AssertNoErrors();
    }

    // A load in the game view: the open picture shows the loaded progress, the toggles the loaded settings.
    [Fact]
    public void LoadInTheGameViewRestoresTheOpenPictureAndThePressAndHoldToggle()
    {
        using (new Network(true)) {
            Launch();
            Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(0).gameObject);
            RunUntil(() => Scene == "GameView");
            EngineHost.Run(1f);
            var canvas = GameObject.Find("ColoringSVGCanvas");
            var palette = Get<SnapScrollContainer>("ColoringScrollView").paletteButtons;
            var svg = canvas.GetComponent<SVGImporter.SVGRenderer>().vectorGraphics;
            // Looks a shape up by id in the rendered graphic, so it sees the current fill.
            SVGImporter.SVGShape Shape(string id) => svg.layers.SelectMany(l => l.shapes).First(x => x.fill.id == id);
            void Paint(string cls, string id) {
                Scenes.Tap(palette[cls].gameObject);
                Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, Shape(id)));
            }
            // Regions s1 and s4, both of class st0, are painted before the save.
            Paint("st0", "s1");
            Paint("st0", "s4");
            OpenSettings();
            // Setting isOn fires the toggle's change handler, as a tap would.
            Get<Toggle>("toggle_press_hold").isOn = false;
            Scenes.Tap("txt_data_save");
            RunUntilAnswered(() => ToastHelper.LastText == "Saved.");
            // Turned back on after the save, so only the load can turn it off again.
            Get<Toggle>("toggle_press_hold").isOn = true;
            Scenes.Tap("btn_settings_close");
            EngineHost.Run(1.1f);
            // s2 is painted after the save, so the load must clear it.
            Paint("st1", "s2");
            Assert.True(Shape("s2").fill.isPainted);

            OpenSettings();
            Scenes.Tap("txt_data_load");
            RunUntilAnswered(() => ToastHelper.LastText == "Data has been loaded.");
            Assert.False(Get<Toggle>("toggle_press_hold").isOn);
            // orgLayers hold each region's original colour, which a restored painted region must
            // show.
            var org = svg.orgLayers.SelectMany(l => l.shapes).ToDictionary(x => x.fill.id, x => x.fill.color);
            Assert.All(new[] { "s1", "s4" }, id => Assert.True(Shape(id).fill.isPainted && Shape(id).fill.color.Equals(org[id])));
            Assert.False(Shape("s2").fill.isPainted);
            // A region that is not painted shows white.
            Assert.Equal(Color.white, (Color)Shape("s2").fill.color);
            Scenes.Tap("btn_settings_close");
            EngineHost.Run(1.1f);
            // After the load, s2 can be painted again and takes its original colour.
            Paint("st1", "s2");
            Assert.True(Shape("s2").fill.isPainted && Shape("s2").fill.color.Equals(org["s2"]));
        }
        AssertNoErrors();
    }

    [Fact]
    public void NoNetworkAndNoSavedDataEachGiveTheirToast()
    {
        Launch();
        OpenSettings();
        // On a closed port, both save and load fail with the network toast.
        using (new Network(false)) {
            Scenes.Tap("txt_data_save");
            Scenes.Tap("txt_data_load");
            RunUntilAnswered(() => ToastHelper.Texts.Count == 2);
        }
        Assert.All(ToastHelper.Texts, t => Assert.Equal("Please check the network status.", t));
        // The failed save leaves no SavedGames folder behind.
        Assert.False(Directory.Exists(Path.Combine(dataPath, "SavedGames")));
        using (new Network(true)) {
            Scenes.Tap("txt_data_load");
            RunUntilAnswered(() => ToastHelper.Texts.Count == 3);
        }
        Assert.Equal("There is no saved data.", ToastHelper.LastText);
        // With nothing saved, the load leaves the loaded flag unset and the sync canvas closed.
        Assert.False(GameHelper.gameData.IsLoadCloudData);
        Assert.False(Get<Canvas>("SyncCanvas").enabled);
        // A save that cannot be written is not reported as saved.
        File.WriteAllText(Path.Combine(dataPath, "SavedGames"), "");
        using (new Network(true)) {
            Scenes.Tap("txt_data_save");
            RunUntilAnswered(() => ToastHelper.Texts.Count == 4);
        }
        // The failed write gives the retry toast instead of Saved.
        Assert.Equal("Please try again.", ToastHelper.LastText);
        AssertNoErrors();
    }
}
