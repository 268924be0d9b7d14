/*
 * Builds the game's scenes and prefabs from text tables and simulates taps. Start resets the
 * engine, sets the data folder, calls Register and loads the splash. Register gives EngineHost one
 * builder per scene, run when that scene loads, and builds the prefabs at once so "#Name" values
 * can find them. Build reads a table in three passes: objects, then components, then field values.
 * Because of that, a value may name an object from any line of the same table. Tap calls an
 * object's handlers directly, while TapScreen and ScreenPointOf work through a screen point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The engine assets the scripts expect: each scene's objects and the prefabs, as tables.
// One line per object: "path/of/object[@width,height] : Component(field=value, ...), ...".
// A value is a path in the same table, "#Prefab", "$Resources/path", a number, an enum name, "x;y" or "#RRGGBBAA".
public static class Scenes
{
    /// <summary>
    /// The splash scene's table. Each root here is a separate canvas, and most start disabled until
    /// a script shows it.
    /// </summary>
    static readonly string[] Splash = {
        "Main Camera : Camera", "EventSystem : EventSystem",
        "EndCanvas : Canvas(enabled=false), EndCanvasController", "EndCanvas/Panel : Image",
        "EndCanvas/Panel/btn_end_yes : Image, Button", "EndCanvas/Panel/btn_end_no : Image, Button",
        "EndCanvas/Panel/btn_review : Image, Button",
        "RateCanvas : Canvas(enabled=false), RateAlert", "RateCanvas/Panel : Image",
        "RateCanvas/Panel/Ok : Image, Button", "RateCanvas/Panel/Cancel : Image, Button",
        "SyncCanvas : Canvas(enabled=false), SyncAlert", "SyncCanvas/Panel : Image",
        "SyncCanvas/Panel/CircleHalfLoading : Image", "SyncCanvas/Panel/LoadingCircle : ProceduralImage",
        "SyncCanvas/Panel/LoadingCircle/LineImage : ProceduralImage",
        "SyncCanvas/Panel/LoadingCircle/PercentText : Text",
        "HowToPlayCanvas : Canvas(enabled=false), HowToPlay(closeButton=HowToPlayCanvas/btn_close_howtoplay)",
        "HowToPlayCanvas/btn_close_howtoplay : Image, Button",
        "EpilogueCanvas : Canvas(enabled=false), Epilogue(closeButton=EpilogueCanvas/btn_close_epilogue)",
        "EpilogueCanvas/btn_close_epilogue : Image, Button",
        "PrologueCanvas : Canvas(enabled=false), Epilogue(closeButton=PrologueCanvas/btn_close_prologue)",
        "PrologueCanvas/btn_close_prologue : Image, Button",
        "Curtain : Canvas(enabled=false), AdController",
        "Curtain/SoundController : AudioSource, SoundController", "Curtain/GameSound : AudioSource(clip=$Sounds/button_sound)",
        "GameStoryView : Canvas(enabled=false), GameStoryCanvas(closeButton=GameStoryView/btn_close_gamestory)",
        "GameStoryView/StoryPanel : Image", "GameStoryView/StoryPanel/Content",
        "GameStoryView/StoryPanel/Content/GameStoryText : Text", "GameStoryView/btn_close_gamestory : Image, Button",
        "PopupCanvas : Canvas, ModePopupDialog",
        "PopupCanvas/popup_custom_mode : Image(color=#FFFFFF00)", "PopupCanvas/popup_coloring_mode : Image(color=#FFFFFF00)",
        "Tutorial : Canvas(enabled=false), Tutorial(tutorialType=CustomModeTutorial, maskOverlay=Tutorial/Mask, " +
            "tutorialLayer=Tutorial/Layer, handImage=Tutorial/Hand, tutorialText=Tutorial/Text, closeButton=Tutorial/Close)",
        "Tutorial/Mask : Image", "Tutorial/Layer : Image", "Tutorial/Hand : Image", "Tutorial/Text : Text",
        "Tutorial/Close : Image, Button",
        "SplashCanvas : Canvas, SplashScreen(loadBar=SplashCanvas/LoadBar)", "SplashCanvas/LoadBar@0,40 : ProceduralImage",
    };

    // The settings panel: in the launch/select view and in the game view.
    static readonly string[] Settings = {
        "SettingsCanvas : Canvas(enabled=false)", "SettingsCanvas/Settings : SettingsButton",
        "SettingsCanvas/Settings/settings_bg : Image", "SettingsCanvas/Settings/btn_settings_line : Image",
        "SettingsCanvas/Settings/settings_gear : Image, Button", "SettingsCanvas/Settings/btn_settings_close : Image, Button",
        "SettingsCanvas/Settings/txt_sound : Text", "SettingsCanvas/Settings/txt_sound/sound : Toggle",
        "SettingsCanvas/Settings/txt_bgm1 : Text", "SettingsCanvas/Settings/txt_bgm1/bgm1 : Toggle",
        "SettingsCanvas/Settings/txt_bgm2 : Text", "SettingsCanvas/Settings/txt_bgm2/bgm2 : Toggle",
        "SettingsCanvas/Settings/txt_bgm3 : Text", "SettingsCanvas/Settings/txt_bgm3/bgm3 : Toggle",
        "SettingsCanvas/Settings/txt_press_hold : Text", "SettingsCanvas/Settings/txt_press_hold/toggle_press_hold : Toggle",
        "SettingsCanvas/Settings/txt_vibration : Text", "SettingsCanvas/Settings/txt_vibration/toggle_vibration : Toggle",
        "SettingsCanvas/Settings/txt_data_save : Image, Button", "SettingsCanvas/Settings/txt_data_load : Image, Button",
        "SettingsCanvas/Settings/txt_how_to : Image, Button", "SettingsCanvas/Settings/txt_prologue : Image, Button",
        "SettingsCanvas/Settings/txt_epilogue : Image, Button", "SettingsCanvas/Settings/horizontal1 : Image",
        "SettingsCanvas/Settings/horizontal2 : Image", "SettingsCanvas/Settings/horizontal3 : Image",
        "SettingsCanvas/Settings/horizontal4 : Image", "SettingsCanvas/Settings/horizontal5 : Image",
        "SettingsCanvas/Settings/horizontal6 : Image", "SettingsCanvas/Settings/horizontal7 : Image",
        "SettingsCanvas/Settings/horizontal8 : Image",
    };

    // The launch view; the select view is the same with "UICanvas" and keeps the stage and story canvases.
    static readonly string[] Launch = {
        "Main Camera : Camera", "EventSystem : EventSystem",
        "BgCanvas : Canvas", "BgCanvas/SelectBg : Image", "BgCanvas/SelectTopImage : Image", "BgCanvas/SelectBottomImage : Image",
        "StageCanvas : Canvas, CanvasGroup, StageCanvasController",
        "StageCanvas/StageScrollView@1440,1200 : ScrollRect(content=StageCanvas/StageScrollView/StageContent), " +
            "ScrollSnap(content=StageCanvas/StageScrollView/StageContent)",
        "StageCanvas/StageScrollView/StageContent@1440,1200",
        "StoryCanvas : Canvas, StoryCanvasController",
        "StoryCanvas/StoryScrollView@1068,1200 : ScrollRect(content=StoryCanvas/StoryScrollView/StoryContent), " +
            "ScrollSnap(content=StoryCanvas/StoryScrollView/StoryContent)",
        "StoryCanvas/StoryScrollView/StoryContent@1068,1200",
        "StoryCanvas/btn_prev_story : Image, Button", "StoryCanvas/btn_next_story : Image, Button",
        "StoryCanvas/btn_close_story : Image, Button",
        "NavigationCanvas : Canvas", "NavigationCanvas/StageText : Text", "NavigationCanvas/btn_prev : Image, Button",
        "NavigationCanvas/btn_next : Image, Button, SoundButton", "NavigationCanvas/btn_show_story : Image, Button",
        "NavigationCanvas/ico_stage_number : Image", "NavigationCanvas/ico_stage_number/star : Image",
        "NavigationCanvas/completed : Image", "NavigationCanvas/BackButton : Image, BackButton",
        "NavigationCanvas/StageModeButtonHandler : StageModeButtonHandler(coloringModeButton=" +
            "NavigationCanvas/StageModeButtonHandler/ColoringModeButton, customModeButton=NavigationCanvas/StageModeButtonHandler/CustomModeButton)",
        "NavigationCanvas/StageModeButtonHandler/CustomModeButton : Image, StageModeButton",
        "NavigationCanvas/StageModeButtonHandler/CustomModeButton/Text : Text(color=#FFFFFF00)",
        "NavigationCanvas/StageModeButtonHandler/ColoringModeButton : Image, StageModeButton",
        "NavigationCanvas/StageModeButtonHandler/ColoringModeButton/Text : Text",
        "SelectUICanvas : Canvas, SelectViewController",
    };

    /// <summary>
    /// The game view's table. Paths inside values, such as scrollContainer or svgCanvas, must name
    /// lines of this table or of Settings, since both are built together.
    /// </summary>
    static readonly string[] Game = {
        "Main Camera : Camera", "EventSystem : EventSystem", "bg : SpriteRenderer",
        "CompletedSound : AudioSource(clip=$Sounds/start_sound)",
        "ColoringCanvas : Canvas, CanvasGroup",
        "ColoringCanvas/ColoringSVGCanvas : SVGRenderer, MeshFilter, BoxCollider2D(size=1024;1024), " +
            "ClickedPulseAnimation(WaveObject=ColoringCanvas/ColoringSVGCanvas/ClickedRound), " +
            "SVGCanvas(mode=Coloring, scrollContainer=ColoringScrollCanvas/ColoringScrollView)",
        "ColoringCanvas/ColoringSVGCanvas/ClickedRound : Image, EasyTween",
        "CustomCanvas : Canvas, CanvasGroup",
        "CustomCanvas/CustomSVGCanvas : SVGRenderer, MeshFilter, BoxCollider2D(size=1024;1024), " +
            "ClickedPulseAnimation(WaveObject=CustomCanvas/CustomSVGCanvas/ClickedRound), " +
            "SVGCanvas(mode=Custom, scrollContainer=CustomScrollCanvas/CustomScrollView)",
        "CustomCanvas/CustomSVGCanvas/ClickedRound : Image, EasyTween",
        "ColoringScrollCanvas : Canvas",
        "ColoringScrollCanvas/ColoringScrollView@1080,340 : ScrollRect(content=ColoringScrollCanvas/ColoringScrollView/Content), " +
            "ScrollSnap(content=ColoringScrollCanvas/ColoringScrollView/Content), SnapScrollContainer(mode=Coloring, " +
            "paletteButtonPrefab=#PaletteButton, palettePanelPrefab=#PalettePanel, svgCanvas=ColoringCanvas/ColoringSVGCanvas)",
        "ColoringScrollCanvas/ColoringScrollView/Content@1080,340 : GridLayoutGroup(cellSize=1080;340)",
        "CustomScrollCanvas : Canvas",
        "CustomScrollCanvas/CustomScrollView@1080,340 : ScrollRect(content=CustomScrollCanvas/CustomScrollView/Content), " +
            "ScrollSnap(content=CustomScrollCanvas/CustomScrollView/Content), SnapScrollContainer(mode=Custom, " +
            "paletteButtonPrefab=#CustomPaletteButton, palettePanelPrefab=#PalettePanel, svgCanvas=CustomCanvas/CustomSVGCanvas)",
        "CustomScrollCanvas/CustomScrollView/Content@1080,340 : GridLayoutGroup(cellSize=1080;340)",
        "CustomScrollCanvas/CustomFinishButton : Image, Button, BoxCollider2D, CustomFinishButton",
        "CustomScrollCanvas/CustomModeTutorial : Canvas(enabled=false), Tutorial(tutorialType=CustomPaletteTutorial, " +
            "maskOverlay=CustomScrollCanvas/CustomModeTutorial/Mask, tutorialLayer=CustomScrollCanvas/CustomModeTutorial/Layer, " +
            "handImage=CustomScrollCanvas/CustomModeTutorial/Hand, tutorialText=CustomScrollCanvas/CustomModeTutorial/Text, " +
            "closeButton=CustomScrollCanvas/CustomModeTutorial/Close)",
        "CustomScrollCanvas/CustomModeTutorial/Mask : Image", "CustomScrollCanvas/CustomModeTutorial/Layer : Image",
        "CustomScrollCanvas/CustomModeTutorial/Hand : Image", "CustomScrollCanvas/CustomModeTutorial/Text : Text",
        "CustomScrollCanvas/CustomModeTutorial/Close : Image, Button",
        "TopCanvas : Canvas, CanvasGroup", "TopCanvas/ModeImage : Image", "TopCanvas/BackButton : Image, BackButton",
        "TopCanvas/ResetButton : Image, ResetButton", "TopCanvas/ResetButton/Circle : ProceduralImage",
        "TopCanvas/ResetButton/Circle/Text : Text",
        "TopCanvas/RetouchButton : Image, RetouchButton", "TopCanvas/RetouchButton/Circle : ProceduralImage",
        "TopCanvas/RetouchButton/Circle/Text : Text",
        "NavigationCanvas : Canvas", "NavigationCanvas/HintButton : Image, HintButton", "NavigationCanvas/HintButton/Text : Text",
        "NavigationCanvas/MoveCenterButton : Image, MoveCenterButton",
        "CompleteCanvas : Canvas(enabled=false), CanvasGroup, CompleteCanvas", "CompleteCanvas/StageText : Text",
        "CompleteCanvas/btn_down : Image, Button", "CompleteCanvas/btn_insta : Image, Button",
        "CompleteCanvas/btn_export : Image, Button",
        "ClearCanvas : Canvas(enabled=false), ClearCanvas", "ClearCanvas/game_clear : Image",
        "ColorPickerCanvas : Canvas(enabled=false), ColorPickerController",
        "ColorPickerCanvas/Panel", "ColorPickerCanvas/Panel/Panel1", "ColorPickerCanvas/Panel/Panel1/HField : InputField",
        "ColorPickerCanvas/Panel/Panel2", "ColorPickerCanvas/Panel/Panel2/SField : InputField",
        "ColorPickerCanvas/Panel/Panel3", "ColorPickerCanvas/Panel/Panel3/VField : InputField",
        "ColorPickerCanvas/Panel/PickerHBar@100,652 : Image, DraggableHbarContainer(direction=Vertical, " +
            "thumbObject=ColorPickerCanvas/Panel/PickerHBar/HThumb, originalSize=100;652)",
        "ColorPickerCanvas/Panel/PickerHBar/HThumb@100,20 : Image",
        "ColorPickerCanvas/Panel/PickerBorder@630,630 : Image, DraggablePickerContainer(parentObject=ColorPickerCanvas/Panel/PickerBorder/Hue, " +
            "topTarget=ColorPickerCanvas/Panel/PickerBorder/Hue/Saturation, bottomTarget=ColorPickerCanvas/Panel/PickerBorder/Hue/Brightness, " +
            "thumbObject=ColorPickerCanvas/Panel/PickerBorder/Thumb)",
        "ColorPickerCanvas/Panel/PickerBorder/Hue@450,450 : Image, ColorChangeListener(isApplyOnlyHue=true)",
        "ColorPickerCanvas/Panel/PickerBorder/Hue/Saturation@450,450 : Image, ColorPickerLayer",
        "ColorPickerCanvas/Panel/PickerBorder/Hue/Brightness@450,450 : Image",
        "ColorPickerCanvas/Panel/PickerBorder/Thumb@40,40 : Image",
        "ColorPickerCanvas/Panel/SelectedColor : Image, ColorChangeListener",
        "ColorPickerCanvas/Panel/ColorPickerOk : Image, Button", "ColorPickerCanvas/Panel/ColorPickerCancel : Image, Button",
        "GameController : GameController, SVGController",
    };

    /// <summary>
    /// Lines shared by both palette button prefabs: {0} is the root's name and {1} its script with
    /// arguments. A line without "{" has no placeholders, so string.Format leaves it unchanged.
    /// </summary>
    static readonly string[] PaletteButtonParts = {
        "{0}@140,140 : ProceduralImage, {1}", "InnerCircle@110,110 : ProceduralImage", "Text : Text",
        "AddImage : ProceduralImage(enabled=false)", "InfoTextBg : ProceduralImage(enabled=false)",
        "InfoTextBg/InfoTextInnerBg : ProceduralImage(enabled=false)", "InfoText : Text",
    };

    /// <summary>
    /// Each array is one prefab tree with a single root, the first line. The last two expand
    /// PaletteButtonParts. For example, "Text : Text" becomes "PaletteButton/Text : Text". The
    /// first line becomes "CustomPaletteButton@140,140 : ProceduralImage,
    /// CustomPaletteButton(type=CustomPalette)".
    /// </summary>
    static readonly string[][] Prefabs = {
        new[] { "StageRawImage@1080,1080 : RawImage, StageImageButton, SoundButton(clipType=StartSound)" },
        new[] { "StoryText@1068,1200", "StoryText/Lock : Image", "StoryText/Text : Text" },
        new[] { "TmpSVGRenderer : SVGRenderer, MeshFilter" },
        new[] { "PalettePanel@1080,340" },
        PaletteButtonParts.Select(l => (l[0] == '{' ? "" : "PaletteButton/") + string.Format(l, "PaletteButton", "PaletteButton")).ToArray(),
        PaletteButtonParts.Select(l => (l[0] == '{' ? "" : "CustomPaletteButton/")
            + string.Format(l, "CustomPaletteButton", "CustomPaletteButton(type=CustomPalette)")).ToArray(),
    };

    // Fresh engine, the scene builders and prefabs registered, the data folder set and the splash built.
    public static void Start(string dataPath)
    {
        // The reset comes first, so nothing from an earlier run stays registered.
        EngineHost.Reset();
        System.IO.Directory.CreateDirectory(dataPath);
        // This is set before the splash loads, so scripts that build save paths from it see the
        // new folder.
        Application.persistentDataPath = dataPath;
        // The scene builders must be registered before LoadScene asks for "Splash".
        Register();
        EngineHost.LoadScene("Splash");
    }

    /// <summary>
    /// The scene lambdas run only when their scene loads. The prefabs, however, are built here at
    /// once, so "#PaletteButton" and the like resolve in every later scene.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("Splash", () => {
            Build(Splash);
            // This is set after Build, because Build activates the roots only at its end.
            // GameObject.Find finds active objects only.
            GameObject.Find("RateCanvas").transform.Find("Panel").localScale = Vector3.zero;
            // The mode popups rest hidden (scale 0, and transparent in the table) until a mode switch plays one.
            foreach (var name in new[] { "popup_custom_mode", "popup_coloring_mode" }) GameObject.Find(name).transform.localScale = Vector3.zero;
        });
        // LaunchView is the Launch table plus the settings panel.
        EngineHost.RegisterScene("LaunchView", () => Build(Launch.Concat(Settings)));
        // Stage and story lines are skipped when those canvases survive from an earlier scene.
        // StartsWith drops a canvas's children too, so Build never looks up a parent it did not
        // create. The rename happens after the filter.
        EngineHost.RegisterScene("SelectView", () => Build(Launch.Concat(Settings)
            .Where(l => !(l.StartsWith("StageCanvas") && GameObject.Find("StageCanvas") != null)
                     && !(l.StartsWith("StoryCanvas") && GameObject.Find("StoryCanvas") != null))
            .Select(l => l.Replace("SelectUICanvas", "UICanvas"))));
        EngineHost.RegisterScene("GameView", () => {
            Build(Game.Concat(Settings));
            // The reset and retouch buttons start hidden; a completion shows them.
            foreach (var name in new[] { "ResetButton", "RetouchButton" }) GameObject.Find(name).SetActive(false);
            // The pictures rest at the default scale, 250 above the centre (stages from 8 on keep this scale).
            foreach (var name in new[] { "ColoringSVGCanvas", "CustomSVGCanvas" }) {
                var rt = (RectTransform)GameObject.Find(name).transform;
                // Both x and y take AppContext.DefaultCanvasScale; z stays 1.
                rt.localScale = new Vector3(AppContext.DefaultCanvasScale, AppContext.DefaultCanvasScale, 1);
                rt.anchoredPosition = new Vector2(0, 250);
            }
            // The colour picker's art: a vertical hue bar (hue over rows 29..622, as DraggableHbarContainer reads it) and the white saturation/brightness layers.
            SetSprite("PickerHBar", 100, 652, (x, y) => Color.HSVToRGB(Mathf.Lerp(0.0139f, 0.98f, (y - 29) / 593f), 1, 1));
            // Mathf.Lerp clamps its fraction, so in the hue bar above, rows below 29 share hue
            // 0.0139 and rows above 622 share hue 0.98. Row 325.5 lies halfway, at about 0.497.
            // Each row is one hue across all 100 columns.
            SetSprite("Saturation", 450, 450, (x, y) => Color.white);
            SetSprite("Brightness", 450, 450, (x, y) => Color.white);
        });
        // Clearing drops names that no table builds any more; the indexer below replaces the rest.
        prefabs.Clear();
        foreach (var table in Prefabs) {
            // With prefab=true, Build registers the root with EngineHost and leaves it out of the
            // activation step.
            var root = Build(table, true)[0];
            // Keyed by root name, such as "PalettePanel", which a "#PalettePanel" value looks up.
            prefabs[root.name] = root;
        }
    }

    // Unity's event system part: a tap on a UI object selects it, or clears the selection when it is
    // not selectable (a typed field loses focus), then pointer down, up, click on its enabled handlers.
    public static void Tap(GameObject go)
    {
        // A null selection clears the focus, for example ending input in a typed field when a
        // plain image is tapped.
        EventSystem.current?.SetSelectedGameObject(go.GetComponent<Selectable>() != null ? go : null);
        // Only the position is filled in. Handlers that read other PointerEventData fields get
        // their defaults.
        var data = new PointerEventData(EventSystem.current) { position = go.transform.position };
        // Down, up and click run in that order, each on every enabled handler, before the next
        // kind.
        foreach (var h in Handlers<IPointerDownHandler>(go)) h.OnPointerDown(data);
        foreach (var h in Handlers<IPointerUpHandler>(go)) h.OnPointerUp(data);
        foreach (var h in Handlers<IPointerClickHandler>(go)) h.OnPointerClick(data);
    }

    static IEnumerable<T> Handlers<T>(GameObject go)
    {
        // Components that are inactive or disabled are left out. ToList takes a snapshot, so a
        // handler that adds or removes components does not disturb the loop. The object cast is
        // needed because T is an interface type.
        return go.GetComponents<T>().Where(h => ((Behaviour)(object)h).isActiveAndEnabled).ToList();
    }

    public static void Tap(string name)
    {
        // GameObject.Find sees only active objects, so the named button's object must be active.
        Tap(GameObject.Find(name));
    }

    // A finger (mouse) down and up on a screen point, one frame each.
    public static void TapScreen(Vector2 screen)
    {
        // The down and up fall in separate frames, so scripts polling input in Update can see each
        // one.
        EngineHost.MouseDown(screen);
        EngineHost.Frame();
        EngineHost.MouseUp(screen);
        EngineHost.Frame();
    }

    // The screen point over a shape of a picture: the centre of its first triangle.
    public static Vector2 ScreenPointOf(Transform canvas, SVGImporter.SVGShape shape)
    {
        // triangles holds indices into vertices, three per triangle; the shape needs at least one
        // triangle.
        var t = shape.triangles;
        // The centroid of the first triangle lies inside it. For example, vertices (0,0), (3,0)
        // and (0,3) give (1,1).
        var local = (shape.vertices[t[0]] + shape.vertices[t[1]] + shape.vertices[t[2]]) / 3f;
        // The point is in the canvas's local space. TransformPoint maps it to the world, and the
        // main camera then maps it to screen pixels.
        return Camera.main.WorldToScreenPoint(canvas.TransformPoint(local));
    }

    static void SetSprite(string name, int w, int h, Func<int, int, Color> pixel)
    {
        var tex = new Texture2D(w, h);
        // Texture2D's row 0 is the bottom one, so y counts up from the bottom of the sprite.
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) tex.SetPixel(x, y, pixel(x, y));
        // Apply commits the pixels set above. The sprite covers the whole texture, with its pivot
        // at the centre.
        tex.Apply();
        GameObject.Find(name).GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// The prefab roots by name, filled by Register and read by Value for "#Name".
    /// </summary>
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Filled on first use by TypeOf.
    /// </summary>
    static Dictionary<string, Type> types;

    static Type TypeOf(string name)
    {
        if (types == null) {
            types = new Dictionary<string, Type>();
            // Every Component type in the assembly that holds SplashScreen, keyed by its short
            // name.
            foreach (var t in typeof(SplashScreen).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t))) {
                // On a name clash, a type in UnityEngine.UI wins; otherwise the first type seen
                // stays.
                if (!types.ContainsKey(t.Name) || t.Namespace == "UnityEngine.UI") types[t.Name] = t;
            }
        }
        // A name no type has throws KeyNotFoundException.
        return types[name];
    }

    static List<GameObject> Build(IEnumerable<string> table, bool prefab = false)
    {
        // Paths map to the objects built from this table only. Values can name objects of the same
        // table, but not of earlier scenes.
        var objects = new Dictionary<string, GameObject>();
        var roots = new List<GameObject>();
        var parts = new List<(GameObject go, string comps)>();
        // A world canvas's 1920 height times this scale is 1920 × 10 / Screen.height world units.
        // On a 1920-pixel-high screen that is exactly 10.
        float unit = 2f * 5f / Screen.height;
        foreach (var line in table) {
            // The split is at the first " : " only, so the component list keeps its own commas and
            // parentheses.
            var halves = line.Split(new[] { " : " }, 2, StringSplitOptions.None);
            var head = halves[0].Split('@');
            var path = head[0];
            // The last path segment names the object. For example, "StoryCanvas/btn_next_story"
            // gives "btn_next_story".
            int slash = path.LastIndexOf('/');
            var go = new GameObject(path.Substring(slash + 1), typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            if (slash < 0) {
                // Scene roots stay inactive until the end, so as in Unity, added scripts get Awake
                // and OnEnable only after their fields are set.
                if (prefab) EngineHost.RegisterPrefab(go.name, go); else go.SetActive(false);
                roots.Add(go);
                // The two picture canvases sit in the world at the origin, scaled by unit. Every
                // other root sits at the screen centre with scale 1, so its children's positions
                // are in pixels.
                bool world = path == "ColoringCanvas" || path == "CustomCanvas";
                rt.sizeDelta = new Vector2(1080, 1920);
                rt.localScale = world ? new Vector3(unit, unit, 1) : Vector3.one;
                rt.position = world ? Vector3.zero : new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                // The camera is moved back along z so the picture canvases at z 0 lie in front of
                // it.
                if (path == "Main Camera") rt.position = new Vector3(0, 0, -10);
            } else {
                // The parent must come earlier in the table, or the lookup throws. The false keeps
                // the child's local position, scale and rotation.
                rt.SetParent(objects[path.Substring(0, slash)].transform, false);
                rt.sizeDelta = new Vector2(100, 100);
            }
            // "@1440,1200" becomes "1440;1200" for Parse and overrides the 1080×1920 or 100×100
            // set above.
            if (head.Length > 1) rt.sizeDelta = (Vector2)Parse(typeof(Vector2), head[1].Replace(',', ';'));
            objects[path] = go;
            // Lines without " : " only make an empty object, such as "ColorPickerCanvas/Panel".
            if (halves.Length > 1) parts.Add((go, halves[1]));
        }
        var fields = new List<(Component c, string args)>();
        foreach (var (go, comps) in parts) {
            foreach (var comp in SplitTop(comps)) {
                int p = comp.IndexOf('(');
                // For example, in "Canvas(enabled=false)" the "(" is at index 6, so the type is
                // "Canvas".
                var type = TypeOf(p < 0 ? comp : comp.Substring(0, p));
                // A component already on the object is reused, so it is not added twice and its
                // arguments still apply.
                var c = go.GetComponent(type) ?? go.AddComponent(type);
                // The text between the parentheses is kept: "Canvas(enabled=false)" has length 21,
                // and Substring(7, 13) gives "enabled=false".
                if (p >= 0) fields.Add((c, comp.Substring(p + 1, comp.Length - p - 2)));
            }
        }
        // Fields are set only after every object has all its components, so a reference to a later
        // line still finds its target.
        foreach (var (c, args) in fields) {
            foreach (var arg in SplitTop(args)) {
                // The split is at the first "=" only, so the value keeps the rest of the text.
                var kv = arg.Split(new[] { '=' }, 2);
                // A public field is tried first, then a property; "enabled", for example, is a
                // property.
                var member = (MemberInfo)c.GetType().GetField(kv[0]) ?? c.GetType().GetProperty(kv[0]);
                var fieldType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                object value = Value(fieldType, kv[1].Trim(), objects);
                if (member is FieldInfo fi) fi.SetValue(c, value); else ((PropertyInfo)member).SetValue(c, value);
            }
        }
        if (!prefab) foreach (var root in roots) root.SetActive(true);
        return roots;
    }

    /// <summary>
    /// The target is found before the value's kind is known. A "#Name" that is a prefab wins over a
    /// path in the table. A "#RRGGBBAA" colour names neither, so its target stays null and Parse
    /// reads it.
    /// </summary>
    static object Value(Type type, string text, Dictionary<string, GameObject> objects)
    {
        GameObject target = text.StartsWith("#") && prefabs.ContainsKey(text.Substring(1)) ? prefabs[text.Substring(1)]
            : objects.ContainsKey(text) ? objects[text] : null;
        // "$Sounds/button_sound" loads that resource as the member's type, for example an
        // AudioClip.
        if (text.StartsWith("$")) return Resources.Load(text.Substring(1), type);
        if (type == typeof(GameObject)) return target;
        // A component-typed member gets that component of the named object. For example,
        // ScrollRect's content gets StageContent's RectTransform.
        if (typeof(Component).IsAssignableFrom(type)) return target.GetComponent(type);
        return Parse(type, text);
    }

    static object Parse(Type type, string text)
    {
        // An enum value is read by name, as in "mode=Coloring".
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(Vector2)) {
            // "x;y" uses ";" because "," already separates arguments.
            var xy = text.Split(';');
            return new Vector2(float.Parse(xy[0]), float.Parse(xy[1]));
        }
        if (type == typeof(Color)) {
            // A colour that does not parse leaves the default, transparent black.
            ColorUtility.TryParseHtmlString(text, out Color color);
            return color;
        }
        // Anything else, such as "false" or "1024", is converted with the invariant culture.
        return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits at commas outside parentheses. For example, "Image,
    /// SnapScrollContainer(mode=Coloring, svgCanvas=X)" gives two parts, not three.
    /// </summary>
    static IEnumerable<string> SplitTop(string text)
    {
        int depth = 0, start = 0;
        // The loop runs one past the end so the last part is yielded too. Empty parts are dropped.
        for (int i = 0; i <= text.Length; i++) {
            if (i == text.Length || (text[i] == ',' && depth == 0)) {
                var part = text.Substring(start, i - start).Trim();
                if (part.Length > 0) yield return part;
                start = i + 1;
            } else if (text[i] == '(') depth++;
            else if (text[i] == ')') depth--;
        }
    }
}
