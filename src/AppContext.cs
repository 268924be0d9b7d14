/*
 * Holds app-wide state as static fields: scene flags, canvas scale constants, data file names,
 * highlight colours, the current game and story index, the game mode, the selected palette buttons
 * and colours, and the colour-picker HSV values. Init, InitColoringMode and InitCustomMode clear
 * the palette selections, unselecting any selected button before dropping it.
 */
using System.Collections.Generic;

using UnityEngine;

using GameToolkit.Localization;
using ColoringBelvinix.Event;
using JetBrains.Annotations;

public class AppContext {
    [HideInInspector]
    public static readonly bool isSandbox = false;

    public static bool isLaunched = false;
    public static bool isShowSettings = false;
    public static string currentScene = "LaunchView";

    public static readonly int SVG_SIZE = 512;

    /// <summary>
    /// 640 / 512 = 1.25; the scales below multiply it by 4, so beginScale is 1.0375, scaleFactor
    /// 0.1875, DefaultCanvasScale 2.34375 and MaxCanvasScale 100.
    /// </summary>
    public static readonly float scaleThreshold = 640f / SVG_SIZE;
    public static float beginScale = scaleThreshold * 0.2075f * 4;
    public static float scaleFactor = scaleThreshold * (96f / 2560) * 4;
    public static float DefaultCanvasScale = scaleThreshold * 0.46875f * 4;
    public static float MaxCanvasScale = scaleThreshold * 20f * 4;

    /// <summary>
    /// Built from Application.dataPath when the class is first initialised.
    /// </summary>
    public static string projectDir = Application.dataPath + "/ColoringBelvinix";
    public static bool enableSound = true;
    public static bool enableBgm = true;

    public static string resGameData = "game";
    public static string resThumbnailData = "thumbnail";

    public static string gameDataPath = "game.dat";
    public static string thumbnailDataPath = "thumbnail.dat";

	/// <summary>
	/// color and clsName belong to instances; every other member is static.
	/// </summary>
	[HideInInspector]
    public Color32 color;
    [HideInInspector]
    public string clsName;

	public static Color32 hintColor = new Color32(175, 175, 175, 255);
    public static Color32 duplicateColor = new Color32(168, 0, 255, 255);
    public static Color32 pieceColor = new Color32(181, 6, 19, 255);

    // 현재 게임 IDX
    public static int currentGameIdx = 0;
    public static int currentStoryIdx = 0;

    public static GameModeEvent.Mode gameMode = GameModeEvent.Mode.Coloring;

    // 현재 팔레트 버튼
    public static PaletteButton selectedPaletteButton = null;
    public static PaletteButton selectedCustomPaletteButton = null;

    // 현재 팔레트 버튼 상태
    [CanBeNull]
    public static string currentClsName = null;
    public static Color32? currentColor = null;

    public static Color32? currentCustomColor = null;

    // 팔레트 목록
    public static Dictionary<string, string> palettes;
	public static Texture2D[] thumbnails;
    public static Texture2D[] coloringThumbnails;
    public static Texture2D[] customThumbnails;

    // 컬러 픽커 색상
    public static Color32 pickerHBarColor = Color.yellow;
    public static float currentH = 0f;
    public static float currentS = 0f;
    public static float currentV = 1f;

    // 팔레트 데이터 초기화
    public static void Init() {
        InitColoringMode();
        InitCustomMode();
    }

    public static void InitColoringMode() {
        // Unity's object truth test skips a null or destroyed button, so OnUnselected only runs on
        // a live one.
        if (selectedPaletteButton)
            selectedPaletteButton.OnUnselected();

        selectedPaletteButton = null;
        currentClsName = null;
        currentColor = null;
    }

    public static void InitCustomMode() {
        if (selectedCustomPaletteButton)
            selectedCustomPaletteButton.OnUnselected();

        selectedCustomPaletteButton = null;
        currentCustomColor = null;

        // Resets the picker to a red hue bar with hue, saturation and value all zero.
        pickerHBarColor = Color.red;

        currentH = 0f;
        currentS = currentV = 0f;
    }

    public static string GetSystemLanguage() {
        // Reads the Localization package's current language, not the device language: Korean gives
        // ko_KR, Japanese gives ja_JP, and any other language gives en_US. ClearCanvas uses the
        // result as a story key.
        if (Localization.Instance.CurrentLanguage == SystemLanguage.Korean) {
            return "ko_KR";
        } else if (Localization.Instance.CurrentLanguage == SystemLanguage.Japanese) {
            return "ja_JP";
        }

        return "en_US";
	}

	public static int LONG_VIBRATE = 350;
	public static int SHORT_VIBRATE = 50;

    public static bool IsIOSNotchDesign() { 
        // True whenever the safe area is shorter than the screen, on any platform.
        return Screen.height > Screen.safeArea.height; 
    }

    public static bool IsIPad() {        
        return false; 
    }
}
