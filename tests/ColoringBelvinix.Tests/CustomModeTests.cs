/*
 * Drives the custom mode, where regions are painted with palette slots that the player can
 * recolour and add to. It works through taps and pointer events on the real scenes. OpenCustom
 * switches the stage list to custom mode, opens the current stage and sets the palette and canvas
 * fields that Slots, Shapes and TapShape read, so it runs first in every test; called with false
 * after going back, it reopens without relaunching. Custom progress stores each painted region's
 * colour as a hex string, and slot colours are saved in the stage's palette keyed by the slot
 * number. Adding slots, retouching and resetting go through rewarded ads, answered through
 * Advertising.
 */
using System.Linq;
using ColoringBelvinix;
using EasyMobile;
using GameDataType;
using SVGImporter;
using ToastPlugin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CustomModeTests : GameTest
{
    SnapScrollContainer palette;
    GameObject canvas;

    // The stage list switched to custom mode, a tap on the current stage, the game view with its palette.
    void OpenCustom(bool launch = true)
    {
        // Without launch, it only taps the stage. This is for reopening after going back to the
        // stage list, which is still in custom mode.
        if (launch) {
            Launch();
            Scenes.Tap("CustomModeButton");
            EngineHost.Run(1f);
        }
        Scenes.Tap(GameObject.Find("StageContent").transform.GetChild(AppContext.currentGameIdx).gameObject);
        // palette is assigned as the condition is checked, and the wait ends once its content has
        // slots. The ?. skips frames in which the view does not exist yet.
        RunUntil(() => Scene == "GameView" && (palette = GameObject.Find("CustomScrollView")?.GetComponent<SnapScrollContainer>()) != null
            && palette.scrollRect.content.childCount > 0);
        EngineHost.Run(1f);
        canvas = GameObject.Find("CustomSVGCanvas");
    }

    /// <summary>
    /// Every slot in order, with the add slot last, so there is one more slot than the stage's
    /// saved colours.
    /// </summary>
    PaletteButton[] Slots => palette.scrollRect.content.GetComponentsInChildren<PaletteButton>();
    Game CurrentGame => GameHelper.gameData.Games[AppContext.currentGameIdx];
    /// <summary>
    /// Only regions with a number class; layers whose shapes array is null are skipped.
    /// </summary>
    SVGShape[] Shapes => canvas.GetComponent<SVGRenderer>().vectorGraphics.layers
        .SelectMany(l => l.shapes ?? new SVGShape[0]).Where(s => s.fill.className.Length > 0).ToArray();

    /// <summary>
    /// Looks the id up in the current picture, so it still works after the view was reopened.
    /// </summary>
    SVGShape Shape(string id) => Shapes.First(s => s.fill.id == id);

    void TapShape(SVGShape shape)
    {
        Scenes.TapScreen(Scenes.ScreenPointOf(canvas.transform, shape));
        // The 0.2 seconds let the paint and its save happen before the caller checks.
        EngineHost.Run(0.2f);
    }

    // A finger held on a UI object past the long-press time, then lifted.
    static void LongPress(GameObject go)
    {
        // The handlers are called directly rather than through a raycast, with the object's own
        // position as the pointer position.
        var data = new PointerEventData(EventSystem.current) { position = go.transform.position };
        foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        EngineHost.Run(0.3f);
        foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
    }

    // A press on a picker control at an offset from its centre, in screen units.
    static void PressAt(string name, Vector2 offset)
    {
        var go = GameObject.Find(name);
        // Only a pointer-down is sent, with the offset added to the object's world position.
        var data = new PointerEventData(EventSystem.current) { position = (Vector2)go.transform.position + offset };
        foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        EngineHost.Frame();
    }

    /// <summary>
    /// A hex string with a leading # and no alpha, the form the saved data uses.
    /// </summary>
    static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);

    [Fact]
    public void PaintsWithTheChosenSlotAndReopeningRestoresIt()
    {
        OpenCustom();
        // The slot count is the stage's saved colour count plus the add slot.
        Assert.Equal(GameHelper.gameData.Palettes[AppContext.currentGameIdx].Colors.Count + 1, Slots.Length);
        var slot = Slots[1];
        Scenes.Tap(slot.gameObject);
        // Tapping a slot makes it the selected slot and makes its colour the current custom
        // colour.
        Assert.Equal(slot, AppContext.selectedCustomPaletteButton);
        Assert.Equal("#3498DB", Hex(AppContext.currentCustomColor.Value));
        var shape = Shapes[0];
        TapShape(shape);
        // Custom progress stores the colour as a hex string under the region id.
        Assert.Equal("#3498DB", CurrentGame.Asset.Custom.CompletedShape[shape.fill.id]);

        Scenes.Tap("BackButton");
        RunUntil(() => Scene == "SelectView");
        EngineHost.Run(1f);
        // Going back and reopening without a relaunch restores the painted region in the saved
        // colour.
        OpenCustom(false);
        var again = Shape(shape.fill.id);
        Assert.True(again.fill.isPainted);
        Assert.Equal("#3498DB", Hex(again.fill.color));
        AssertNoErrors();
    }

    [Fact]
    public void LongPressOpensThePickerAtTheSlotColourAndOkSavesThePickedColour()
    {
        OpenCustom();
        var slot = Slots[2];
        var picker = GameObject.Find("ColorPickerCanvas").GetComponent<ColorPickerController>();
        var selected = GameObject.Find("SelectedColor").GetComponent<Image>();
        LongPress(slot.gameObject);
        EngineHost.Run(0.2f);
        // The long press on slot 2 opens the picker, and the game canvas takes no input while it
        // is open.
        Assert.True(picker.IsShow() && picker.GetComponent<Canvas>().enabled);
        Assert.False(canvas.GetComponent<SVGCanvas>().active);
        Color.RGBToHSV(slot.color, out var h0, out var s0, out var v0);
        Color.RGBToHSV(selected.color, out var h1, out var s1, out var v1);
        // Saturation and value reach the picker exactly.
        Assert.Equal((s0, v0), (s1, v1));
        // The hue goes through the bar art's rows, one row per 1/593 of the hue range.
        Assert.InRange(h1, h0 - 0.01f, h0 + 0.01f);

        // A press 150 units above the hue bar's centre sets the hue field to 270.
        PressAt("PickerHBar", new Vector2(0, 150));
        Assert.Equal("270", GameObject.Find("HField").GetComponent<InputField>().text);
        PressAt("PickerBorder", new Vector2(100, -50));
        // The hue bar's row under the press, the SV square's point.
        Color.RGBToHSV(selected.color, out var h2, out var s2, out var v2);
        // The square press keeps the hue set from the bar, within a degree or two of 270.
        Assert.InRange(h2 * 360, 269f, 272f);
        // The expected saturation and value are (100 + 225) / 450 and (-50 + 225) / 450 for the
        // press's offsets, within 0.01 each.
        Assert.Equal((325f / 450f, 175f / 450f), (s2, v2), (x, y) => Mathf.Abs(x.Item1 - y.Item1) < 0.01f && Mathf.Abs(x.Item2 - y.Item2) < 0.01f);
        var picked = selected.color;

        // OK closes the picker and gives the canvas input back. It writes the colour to the slot,
        // to the saved palette under key 2 and to the current custom colour, so the next tap
        // paints with it.
        Scenes.Tap("ColorPickerOk");
        EngineHost.Run(0.2f);
        Assert.False(picker.IsShow());
        Assert.True(canvas.GetComponent<SVGCanvas>().active);
        Assert.Equal(Hex(picked), Hex(slot.color));
        Assert.Equal(Hex(picked), GameHelper.gameData.Palettes[AppContext.currentGameIdx].Colors["2"]);
        Assert.Equal(Hex(picked), Hex(AppContext.currentCustomColor.Value));
        TapShape(Shapes[0]);
        Assert.Equal(Hex(picked), CurrentGame.Asset.Custom.CompletedShape[Shapes[0].fill.id]);
        AssertNoErrors();
    }

    static string Field(string name) => GameObject.Find(name).GetComponent<InputField>().text;

    static void Type(string field, string text)
    {
        // The field is tapped and then its text is set. Setting InputField.text raises its
        // value-changed event, which drives the picker.
        Scenes.Tap(field);
        GameObject.Find(field).GetComponent<InputField>().text = text;
    }

    // The fields show the colour the picker opens with, so typing one field keeps the others' values.
    [Fact]
    public void TypedHsvFieldsSetThePickerColourAndCancelLeavesTheSlot()
    {
        OpenCustom();
        var selected = GameObject.Find("SelectedColor").GetComponent<Image>();
        LongPress(Slots[0].gameObject);
        EngineHost.Run(0.2f);
        Color.RGBToHSV(Slots[0].color, out var h0, out var s0, out var v0);
        // The hue goes through the bar art's rows when the picker first opens.
        Assert.InRange(float.Parse(Field("HField")), h0 * 360 - 2, h0 * 360 + 2);
        // The S and V fields show whole percentages.
        Assert.Equal((Mathf.Round(s0 * 100), Mathf.Round(v0 * 100)), (float.Parse(Field("SField")), float.Parse(Field("VField"))));
        Type("HField", "200");
        Type("VField", "80");
        // The colour uses the typed H and V, with S taken from the field's rounded value rather
        // than the slot's exact saturation.
        Assert.Equal(Hex(Color.HSVToRGB(200f / 360f, Mathf.Round(s0 * 100) / 100, 0.8f)), Hex(selected.color));
        Assert.Equal("200", Field("HField"));
        var thumb = GameObject.Find("PickerBorder").GetComponent<DraggablePickerContainer>().thumbObject.transform;
        // On each axis the thumb sits at 630 times S or V, minus 315, in the square's local space,
        // so V 0.8 gives y 189.
        Assert.Equal(GameObject.Find("PickerBorder").transform.TransformPoint(new Vector2(630 * Mathf.Round(s0 * 100) / 100 - 315, 630 * 0.8f - 315)), thumb.position);
        // A lone minus sign is no number yet: the colour stays.
        var before = Hex(selected.color);
        Type("SField", "-");
        Assert.Equal(before, Hex(selected.color));

        // Cancel closes the picker and leaves slot 0 and its saved colour as they were.
        Scenes.Tap("ColorPickerCancel");
        EngineHost.Run(0.2f);
        Assert.False(GameObject.Find("ColorPickerCanvas").GetComponent<ColorPickerController>().IsShow());
        Assert.Equal("#E84C3D", Hex(Slots[0].color));
        Assert.Equal("#E84C3D", GameHelper.gameData.Palettes[AppContext.currentGameIdx].Colors["0"]);

        // Reopening the picker on slot 1 starts from that slot's colour, not from the values typed
        // before.
        LongPress(Slots[1].gameObject);
        EngineHost.Run(0.2f);
        Color.RGBToHSV(Slots[1].color, out var h1, out var s1, out var v1);
        Assert.Equal(Mathf.Round(v1 * 100).ToString(), Field("VField"));
        Type("HField", "200");
        // Typing only H keeps the rounded S and V that the picker opened with, and OK saves that
        // colour under key 1.
        var typed = Hex(Color.HSVToRGB(200f / 360f, Mathf.Round(s1 * 100) / 100, Mathf.Round(v1 * 100) / 100));
        Assert.Equal(typed, Hex(selected.color));
        Scenes.Tap("ColorPickerOk");
        EngineHost.Run(0.2f);
        Assert.Equal(typed, GameHelper.gameData.Palettes[AppContext.currentGameIdx].Colors["1"]);
        AssertNoErrors();
    }

    [Fact]
    public void TapWithNoColourChosenToastsAndPaintsNothing()
    {
        OpenCustom();
        // No slot is chosen, so the tap shows the localized toast and records nothing.
        TapShape(Shapes[0]);
        Assert.Equal(Localized.GetString("please_choose_a_color_from_pallet"), ToastHelper.LastText);
        Assert.Empty(CurrentGame.Asset.Custom.CompletedShape);
        AssertNoErrors();
    }

    [Fact]
    public void AddSlotGivesAColourSlotOnlyAfterTheRewardedAd()
    {
        OpenCustom();
        int stage = AppContext.currentGameIdx;
        var add = Slots.Last();
        Assert.Equal(PaletteButton.Type.CustomPaletteAdd, add.type);
        // The add slot plays a rewarded ad. Skipping the ad adds nothing: there are still 8
        // colours and 9 slots.
        Scenes.Tap(add.gameObject);
        Assert.Equal(ShownAd.Rewarded, Advertising.Showing);
        Advertising.SkipShownAd();
        Assert.Equal(9, Slots.Length);
        Assert.Equal(8, GameHelper.gameData.Palettes[stage].TotalLength);

        // Finishing the ad turns the same button into a colour slot and appends a new add slot.
        // The new length is also written to the game data file.
        Scenes.Tap(add.gameObject);
        Advertising.FinishShownAd();
        EngineHost.Run(0.2f);
        Assert.Equal(PaletteButton.Type.CustomPalette, add.type);
        Assert.Equal(10, Slots.Length);
        Assert.Equal(PaletteButton.Type.CustomPaletteAdd, Slots.Last().type);
        Assert.Equal(9, GameHelper.gameData.Palettes[stage].TotalLength);
        Assert.Contains("\"totalLength\":9", System.IO.File.ReadAllText(System.IO.Path.Combine(dataPath, AppContext.gameDataPath)));
        AssertNoErrors();
    }

    // Each added slot takes the next number, so its colour is saved under its own key.
    [Fact]
    public void TwoAddedSlotsKeepTheirOwnColoursAndNumbersAcrossARelaunch()
    {
        OpenCustom();
        // Each pass taps the current last slot, which is the add slot, and finishes its ad.
        for (int n = 0; n < 2; n++) {
            Scenes.Tap(Slots.Last().gameObject);
            Advertising.FinishShownAd();
            EngineHost.Run(0.2f);
        }
        var added = Slots.Skip(8).Take(2).ToArray();
        // The new slots take numbers 8 and 9 after the first eight, and the add slot takes 10.
        // Their labels show the one-based 9 and 10.
        Assert.Equal(new[] { 8, 9, 10 }, Slots.Skip(8).Select(b => b.idx));
        Assert.Equal(new[] { "9", "10" }, added.Select(b => b.transform.Find("Text").GetComponent<Text>().text));
        var picked = new string[2];
        var shapes = new[] { Shapes[0], Shapes[1] };
        for (int n = 0; n < 2; n++) {
            LongPress(added[n].gameObject);
            EngineHost.Run(0.2f);
            // The presses differ between passes: 0 then 100 on the bar, 0 then -50 on the square.
            // This gives the two slots different colours.
            PressAt("PickerHBar", new Vector2(0, 100 * n));
            PressAt("PickerBorder", new Vector2(100, -50 * n));
            Scenes.Tap("ColorPickerOk");
            EngineHost.Run(0.2f);
            picked[n] = Hex(added[n].color);
            // The slot is selected after OK and then paints its own region.
            Scenes.Tap(added[n].gameObject);
            TapShape(shapes[n]);

        }
        Assert.NotEqual(picked[0], picked[1]);

        Scenes.Tap("BackButton");
        RunUntil(() => Scene == "SelectView");
        // A relaunch: FreshStatics, then Launch, after which the added slots, their colours and
        // the painted regions must come back.
        FreshStatics();
        Launch();
        OpenCustom(false);
        // 11 slots: the eight colours, the two added ones and the add slot.
        Assert.Equal(11, Slots.Length);
        Assert.Equal("#E84C3D", Hex(Slots[0].color));
        Assert.Equal(picked, new[] { Hex(Slots[8].color), Hex(Slots[9].color) });
        Assert.Equal(picked, shapes.Select(shape => Hex(Shape(shape.fill.id).fill.color)));
        AssertNoErrors();
    }

    // Paints the first region with the first slot and taps the finish button.
    SVGShape PaintAndFinish()
    {
        OpenCustom();
        Scenes.Tap(Slots[0].gameObject);
        var shape = Shapes[0];
        TapShape(shape);
        Scenes.Tap("CustomFinishButton");
        // Four seconds let the finish complete before the caller checks.
        EngineHost.Run(4f);
        return shape;
    }

    [Fact]
    public void FinishCompletesAndRetouchAfterItsAdReopensWithTheColoursKept()
    {
        var shape = PaintAndFinish();
        Assert.True(CurrentGame.Asset.Custom.IsCompleted);
        Assert.False(canvas.GetComponent<SVGCanvas>().active);
        // A finished custom picture takes no input and shows the reset and retouch buttons.
        Assert.True(GameObject.Find("ResetButton").activeInHierarchy && GameObject.Find("RetouchButton").activeInHierarchy);

        // Retouch plays a rewarded ad. Finishing it reopens the picture for painting with the
        // saved colours kept, and GameObject.Find no longer finds the retouch button, since Find
        // skips inactive objects.
        Scenes.Tap("RetouchButton");
        Assert.Equal(ShownAd.Rewarded, Advertising.Showing);
        Advertising.FinishShownAd();
        EngineHost.Run(0.5f);
        Assert.False(CurrentGame.Asset.Custom.IsCompleted);
        Assert.True(canvas.GetComponent<SVGCanvas>().active);
        Assert.Equal("#E84C3D", CurrentGame.Asset.Custom.CompletedShape[shape.fill.id]);
        Assert.Equal("#E84C3D", Hex(Shape(shape.fill.id).fill.color));
        Assert.Null(GameObject.Find("RetouchButton"));
        AssertNoErrors();
    }

    [Fact]
    public void ResetAfterItsAdClearsTheCustomProgressAndRestarts()
    {
        var shape = PaintAndFinish();
        Scenes.Tap("ResetButton");
        // A skipped ad leaves the picture completed.
        Advertising.SkipShownAd();
        EngineHost.Run(0.5f);
        Assert.True(CurrentGame.Asset.Custom.IsCompleted);

        Scenes.Tap("ResetButton");
        // A finished ad clears the saved regions, unpaints the canvas, gives input back and clears
        // the chosen colour.
        Advertising.FinishShownAd();
        EngineHost.Run(0.5f);
        Assert.False(CurrentGame.Asset.Custom.IsCompleted);
        Assert.Empty(CurrentGame.Asset.Custom.CompletedShape);
        Assert.False(Shape(shape.fill.id).fill.isPainted);
        Assert.True(canvas.GetComponent<SVGCanvas>().active);
        Assert.Null(AppContext.currentCustomColor);
        AssertNoErrors();
    }
}
