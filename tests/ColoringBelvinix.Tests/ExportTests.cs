/*
 * Checks the export buttons on the complete canvas by painting one region of stage 1 and reading
 * back the PNG that each button writes. OpenAndPaint must run first: it opens stage 1 in normal or
 * custom mode, paints one region and keeps its colour in paintedColor, which AssertExported
 * compares with the written file. Permission answers, the Instagram install state, the gallery and
 * sharing are set and read through their managers. Each test arranges them, then checks the
 * resulting toast, alert, file or share, and that the curtain is off afterwards.
 */
using System.IO;
using System.Linq;
using EasyMobile;
using ToastPlugin;
using UnityEngine;
using VoxelBusters.InstagramKit;
using Xunit;

// The complete canvas's download, Instagram and share buttons export the picture.
public class ExportTests : GameTest
{
    const string Storage = "android.permission.WRITE_EXTERNAL_STORAGE";
    Color paintedColor;

    static Canvas Curtain => GameObject.Find("Curtain").GetComponent<Canvas>();
    string Gallery(string file) => Path.Combine(dataPath, "Gallery", "DCIM/Coloring Belvinix", file);

    // Stage 1 (the wave picture, whose curves leave see-through gaps) opened in the given mode,
    // with its first region painted through the palette and a tap.
    void OpenAndPaint(bool custom)
    {
        Launch();
        if (custom) {
            Scenes.Tap("CustomModeButton");
            EngineHost.Run(1f);
        }
        // btn_next moves the stage list on one stage, so the tapped child is stage 1, as asserted
        // below.
        Scenes.Tap("btn_next");
        EngineHost.Run(0.5f);
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(AppContext.currentGameIdx).gameObject);
        string name = custom ? "Custom" : "Coloring";
        SnapScrollContainer palette = null;
        RunUntil(() => Scene == "GameView" && (palette = GameObject.Find(name + "ScrollView")?.GetComponent<SnapScrollContainer>()) != null
            && palette.GetComponentsInChildren<PaletteButton>().Length > 0);
        EngineHost.Run(1f);
        var canvas = GameObject.Find(name + "SVGCanvas");
        var shapes = canvas.GetComponent<SVGImporter.SVGRenderer>().vectorGraphics.layers.SelectMany(l => l.shapes ?? new SVGImporter.SVGShape[0]);
        // The first numbered region not yet painted. Custom mode paints it with slot 0, and normal
        // mode with the button for its own number, so the tap always paints.
        var painted = shapes.First(s => s.fill.className.Length > 0 && !s.fill.isPainted);
        Scenes.Tap((custom ? palette.GetComponentsInChildren<PaletteButton>()[0] : palette.paletteButtons[painted.fill.className]).gameObject);
        EngineHost.Frame();
        Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, painted));
        EngineHost.Run(0.5f);
        Assert.Equal(1, AppContext.currentGameIdx);
        // Looked up again by id and checked as painted; its colour is then kept for the export
        // checks.
        var fill = shapes.First(s => s.fill.id == painted.fill.id).fill;
        Assert.True(fill.isPainted);
        paintedColor = fill.color;
    }

    // The written PNG: size x size; the painted region (s1, the top band) in its colour; the gap
    // under the left wave (transparent in the render) white.
    System.Func<int, int, Color> AssertExported(string path, int size)
    {
        Assert.True(File.Exists(path), path);
        var tex = new Texture2D(2, 2);
        ImageConversion.LoadImage(tex, File.ReadAllBytes(path));
        Assert.Equal(size, tex.width);
        Assert.Equal(size, tex.height);
        // At takes SVG coordinates (y down).
        Color At(int x, int y) => tex.GetPixel(x * size / 512, (512 - y) * size / 512);
        AssertColor(paintedColor, At(10, 10));
        AssertColor(Color.white, At(185, 389));
        return At;
    }

    static void AssertColor(Color expected, Color actual)
    {
        // Each channel must be within 0.02, and alpha above 0.99, so a transparent pixel fails
        // even when its colour matches.
        Assert.True(Mathf.Abs(expected.r - actual.r) < 0.02f && Mathf.Abs(expected.g - actual.g) < 0.02f
            && Mathf.Abs(expected.b - actual.b) < 0.02f && actual.a > 0.99f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void DownloadWithPermissionSavesTheWhitenedPictureToTheGallery()
    {
        OpenAndPaint(false);
        // Granted up front, so the download runs without asking.
        AndroidPermissionsManager.Granted.Add(Storage);
        Scenes.Tap("btn_down");
        // The curtain shows while the export runs and is off again once the file is saved.
        RunUntil(() => Curtain.enabled, 1);
        RunUntil(() => File.Exists(Gallery("ColoringBelvinix_Normal_1.png")), 2);
        var at = AssertExported(Gallery("ColoringBelvinix_Normal_1.png"), 512);
        // The chosen number's other region (s6, tinted on screen) exports plain white.
        AssertColor(Color.white, at(10, 502));
        Assert.StartsWith(Localized.GetString("screenshot_save_to_album"), ToastHelper.LastText);
        Assert.False(Curtain.enabled);
        AssertNoErrors();
    }

    [Fact]
    public void DownloadAskedAndGrantedSavesTheCustomPicture()
    {
        OpenAndPaint(true);
        // No permission yet. The request is answered with a grant, which adds the permission to
        // Granted.
        AndroidPermissionsManager.Answer = PermissionAnswer.Grant;
        Scenes.Tap("btn_down");
        EngineHost.Run(1f);
        Assert.Contains(Storage, AndroidPermissionsManager.Granted);
        AssertExported(Gallery("ColoringBelvinix_Custom_1.png"), 512);
        Assert.False(Curtain.enabled);
        AssertNoErrors();
    }

    [Fact]
    public void DownloadDeniedToastsAndSavesNothing()
    {
        OpenAndPaint(false);
        AndroidPermissionsManager.Answer = PermissionAnswer.Deny;
        Scenes.Tap("btn_down");
        EngineHost.Run(1f);
        Assert.Equal(Localized.GetString("please_set_permissions"), ToastHelper.LastText);
        // Nothing is written: the gallery folder is never created.
        Assert.False(Directory.Exists(Path.Combine(dataPath, "Gallery")));
        Assert.False(Curtain.enabled);
        AssertNoErrors();
    }

    [Fact]
    public void DownloadDeniedForGoodOffersTheAppSettings()
    {
        OpenAndPaint(false);
        AndroidPermissionsManager.Answer = PermissionAnswer.DenyAndDontAskAgain;
        Scenes.Tap("btn_down");
        EngineHost.Run(1f);
        var alert = NativeUI.LastAlert;
        Assert.Equal(Localized.GetString("please_set_permissions_in_settings"), alert.Message);
        Assert.Equal(new[] { Localized.GetString("ok"), Localized.GetString("cancel") }, alert.Buttons);
        // Answering with the first button, ok, still saves nothing.
        alert.Answer(0);
        EngineHost.Run(1f);
        Assert.False(Directory.Exists(Path.Combine(dataPath, "Gallery")));
        AssertNoErrors();
    }

    [Fact]
    public void InstagramSharesTheWrittenCustomPicture()
    {
        OpenAndPaint(true);
        InstagramKitManager.IsInstalled = true;
        Scenes.Tap("btn_insta");
        RunUntil(() => InstagramKitManager.Shared.Count > 0, 2);
        string path = Path.Combine(dataPath, "saveScreen_custom_1.png");
        // The Instagram share gets the file written into dataPath, named for custom mode and stage
        // 1.
        Assert.Equal(path, InstagramKitManager.Shared.Single().FilePath);
        AssertExported(path, 512);
        Assert.False(Curtain.enabled);
        AssertNoErrors();
    }

    [Fact]
    public void InstagramMissingToastsAndWritesNothing()
    {
        OpenAndPaint(false);
        // IsInstalled is not set here, so the share stops at the toast and no saveScreen file is
        // written.
        Scenes.Tap("btn_insta");
        EngineHost.Run(1f);
        Assert.Equal(Localized.GetString("instagram_app_is_not_installed"), ToastHelper.LastText);
        Assert.Empty(Directory.GetFiles(dataPath, "saveScreen_*"));
        Assert.False(Curtain.enabled);
        AssertNoErrors();
    }

    // A thumbnail size under the picture's 512 shrinks the export (TextureUtils' bilinear resize).
    [Fact]
    public void ShareWritesTheResizedPictureAndSharesIt()
    {
        OpenAndPaint(false);
        GameHelper.gameData.ThumbnailSize.Width = 256;
        Scenes.Tap("btn_export");
        RunUntil(() => Sharing.SharedImagePaths.Count > 0, 2);
        // The shared file is named for coloring mode and stage 1, and its size follows the 256
        // thumbnail width.
        string path = Path.Combine(dataPath, "saveScreen_coloring_1_.png");
        Assert.Equal(path, Sharing.SharedImagePaths.Single());
        AssertExported(path, 256);
        Assert.False(Curtain.enabled);
        AssertNoErrors();
    }
}
