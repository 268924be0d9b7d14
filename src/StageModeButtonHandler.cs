/*
 * Keeps the two mode buttons, their labels and the selection background colors in line with
 * AppContext.gameMode. SwitchPosition applies the swap instantly, and only when the buttons' draw
 * order doesn't already match the mode. SwitchMode flips the mode, saves LastMode, tells
 * StageCanvasController to reload thumbnails, shows ModePopupDialog, and animates the same swap
 * with DOTween. The isBusy flag blocks another SwitchMode until the coloring button's move tween
 * completes.
 */
using System;
using ColoringBelvinix.Event;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class StageModeButtonHandler : MonoBehaviour
{
    /// <summary>
    /// Set when SwitchMode starts and cleared only in the coloring button's move OnComplete, so
    /// clicks during the 0.5 s swap are ignored.
    /// </summary>
    private bool isBusy = false;

    public StageModeButton coloringModeButton;
    public StageModeButton customModeButton;

    /// <summary>
    /// Applies the swap without tweens; StageCanvasController calls it after startup to match the
    /// restored mode.
    /// </summary>
    public void SwitchPosition()
    {
        var coloringSiblingIdx = coloringModeButton.transform.GetSiblingIndex();
        var customSiblingIdx = customModeButton.transform.GetSiblingIndex();
        var topImageName = "SelectTopImage";
        var bottomImageName = "SelectBottomImage";

        // In coloring mode, the coloring button should have the higher sibling index, which draws
        // on top; if it already does, nothing changes. Custom mode checks the reverse.
        if (AppContext.gameMode == GameModeEvent.Mode.Coloring)
        {
            if (coloringSiblingIdx > customSiblingIdx)
                return;

            GameObject.Find("SelectBg").GetComponent<Image>().sprite =
                Resources.Load<Sprite>("bg");
            // These colors are the same targets SwitchMode tweens to for coloring mode, so both
            // places need matching values.
            GameObject.Find(topImageName).GetComponent<Image>().color = new Color(38f / 255f, 154f / 255f, 192f / 255f);
            GameObject.Find(bottomImageName).GetComponent<Image>().color =
                new Color(71f / 255f, 69f / 255f, 103f / 255f);
        }
        else if (AppContext.gameMode == GameModeEvent.Mode.Custom)
        {
            if (customSiblingIdx > coloringSiblingIdx)
                return;

            GameObject.Find("SelectBg").GetComponent<Image>().sprite =
                Resources.Load<Sprite>("bg_custom_mode");
            // Custom-mode colors, matching the targets in SwitchMode's custom branch.
            GameObject.Find(topImageName).GetComponent<Image>().color =
                new Color(115f / 255f, 100f / 255f, 154f / 255f);
            GameObject.Find(bottomImageName).GetComponent<Image>().color = new Color(81f / 255f, 69f / 255f, 109f / 255f);
        }


        // Positions and sibling indices are exchanged together, so the button that moves to the
        // other spot also takes over its draw order.
        Vector2 coloringPos = coloringModeButton.GetComponent<RectTransform>().localPosition;
        Vector2 customPos = customModeButton.GetComponent<RectTransform>().localPosition;
        coloringModeButton.GetComponent<RectTransform>().localPosition = customPos;
        customModeButton.GetComponent<RectTransform>().localPosition = coloringPos;
        coloringModeButton.transform.SetSiblingIndex(customSiblingIdx);
        customModeButton.transform.SetSiblingIndex(coloringSiblingIdx);

        // A coloring label alpha within 0.0001 of 1 means that label is showing. In that case it
        // is hidden and the custom label is shown; otherwise the reverse happens, so each swap
        // flips which label is visible.
        var isFirst = Math.Abs(coloringModeButton.transform.Find("Text").GetComponent<Text>().color.a - 1) < .0001f;
        var color = Color.white;
        if (isFirst)
        {
            color.a = 0f;
            coloringModeButton.transform.Find("Text").GetComponent<Text>().color = color;
            color.a = 1f;
            customModeButton.transform.Find("Text").GetComponent<Text>().color = color;
        }
        else
        {
            coloringModeButton.transform.Find("Text").GetComponent<Text>().color = color;
            color.a = 0f;
            customModeButton.transform.Find("Text").GetComponent<Text>().color = color;
        }
    }

    public void SwitchMode()
    {
        // Guards against a second click while the swap tweens are still running.
        if (isBusy)
            return;
        isBusy = true;

        var targetAlpha = 0.5f;
        var fadeTime = 0.45f;
        // halfFadeDuration is 0.225 s. The background fades to alpha 0.5 in 0.1125 s, gets its new
        // sprite, then fades back to 1 in 0.225 s, while the top and bottom images tween color
        // over the full 0.45 s.
        var halfFadeDuration = fadeTime / 2;
        var topImageName = "SelectTopImage";
        var bottomImageName = "SelectBottomImage";


        if (AppContext.gameMode == GameModeEvent.Mode.Coloring)
        {
            AppContext.gameMode = GameModeEvent.Mode.Custom;
            // LastMode is written through WriteJsonData before the reload starts; AddGameStage
            // takes stageMode from LastMode.
            GameHelper.gameData.LastMode = "custom";
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
                GameDataType.Serialize.ToJson(GameHelper.gameData));
            // ChangeMode returns without reloading if StageCanvasController already has this mode.
            GameObject.Find("StageCanvas").GetComponent<StageCanvasController>().ChangeMode("custom", () => { });
            GameObject.Find("PopupCanvas").GetComponent<ModePopupDialog>().Show(GameModeEvent.Mode.Custom);
            GameObject.Find("SelectBg").GetComponent<Image>().DOFade(targetAlpha, halfFadeDuration / 2)
                .SetEase(Ease.Flash).OnComplete(() =>
                {
                    GameObject.Find("SelectBg").GetComponent<Image>().sprite =
                        Resources.Load<Sprite>("bg_custom_mode");
                    GameObject.Find("SelectBg").GetComponent<Image>().DOFade(1, halfFadeDuration).SetEase(Ease.Flash);
                });
            GameObject.Find(topImageName).GetComponent<Image>().DOColor(new Color(115f / 255f, 100f / 255f, 154f / 255f), fadeTime).SetEase(Ease.Flash).OnComplete(() =>
            {
            });
            GameObject.Find(bottomImageName).GetComponent<Image>().DOColor(new Color(81f / 255f, 69f / 255f, 109f / 255f), fadeTime).SetEase(Ease.Flash).OnComplete(() =>
            {
            });
        }
        else
        {
            AppContext.gameMode = GameModeEvent.Mode.Coloring;
            GameHelper.gameData.LastMode = "coloring";
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
                GameDataType.Serialize.ToJson(GameHelper.gameData));
            GameObject.Find("StageCanvas").GetComponent<StageCanvasController>().ChangeMode("coloring", () => { });
            GameObject.Find("PopupCanvas").GetComponent<ModePopupDialog>().Show(GameModeEvent.Mode.Coloring);
            GameObject.Find("SelectBg").GetComponent<Image>().DOFade(targetAlpha, halfFadeDuration / 2)
                .SetEase(Ease.Flash).OnComplete(() =>
                {
                    GameObject.Find("SelectBg").GetComponent<Image>().sprite =
                        Resources.Load<Sprite>("bg");
                    GameObject.Find("SelectBg").GetComponent<Image>().DOFade(1, halfFadeDuration).SetEase(Ease.Flash);
                });
            GameObject.Find(topImageName).GetComponent<Image>().DOColor(new Color(38f / 255f, 154f / 255f, 192f / 255f), fadeTime).SetEase(Ease.Flash).OnComplete(() =>
            {
            });
            GameObject.Find(bottomImageName).GetComponent<Image>().DOColor(new Color(71f / 255f, 69f / 255f, 103f / 255f), fadeTime).SetEase(Ease.Flash).OnComplete(() =>
            {
            });
        }

        Vector2 coloringPos = coloringModeButton.GetComponent<RectTransform>().localPosition;
        Vector2 customPos = customModeButton.GetComponent<RectTransform>().localPosition;
        // Captured before any tween starts, so the OnUpdate swap below uses the order from before
        // the click.
        var coloringSiblingIdx = coloringModeButton.transform.GetSiblingIndex();
        var customSiblingIdx = customModeButton.transform.GetSiblingIndex();
        var duration = 0.5f;
        float startTime = 0;

        // The third argument turns on DOTween snapping, which rounds the moved position to whole
        // values.
        coloringModeButton.GetComponent<RectTransform>().DOLocalMove(customPos, duration, true).SetEase(Ease.Flash)
            .OnStart(() =>
            {
                startTime = Time.time;
            })
            .OnUpdate(() =>
            {
                // After 80% of the move (0.4 s of 0.5 s) the draw order is swapped, so the buttons
                // overlap in the old order for most of the move. The same indices are set again on
                // each later update.
                if (Time.time - startTime > duration * 0.8)
                {
                    coloringModeButton.transform.SetSiblingIndex(customSiblingIdx);
                    customModeButton.transform.SetSiblingIndex(coloringSiblingIdx);
                }
            })
            .OnComplete(() =>
            {
                isBusy = false;
            });
        // The custom button moves the same way; only the coloring tween carries the timing and
        // busy-flag callbacks.
        customModeButton.GetComponent<RectTransform>().DOLocalMove(coloringPos, duration, true).SetEase(Ease.Flash)
            .OnUpdate(() => { });

        // Same alpha test as in SwitchPosition, but here the labels fade over 0.5 s instead of
        // changing at once.
        var isFirst = Math.Abs(coloringModeButton.transform.Find("Text").GetComponent<Text>().color.a - 1) < .0001f;
        if (isFirst)
        {
            coloringModeButton.transform.Find("Text").GetComponent<Text>().DOFade(0, duration).SetEase(Ease.Flash);
            customModeButton.transform.Find("Text").GetComponent<Text>().DOFade(1, duration).SetEase(Ease.Flash);
        }
        else
        {
            coloringModeButton.transform.Find("Text").GetComponent<Text>().DOFade(1, duration).SetEase(Ease.Flash);
            customModeButton.transform.Find("Text").GetComponent<Text>().DOFade(0, duration).SetEase(Ease.Flash);
        }
    }
}
