/*
 * Plays and resets the game-clear banner. Show enables the canvas and tweens the game_clear image
 * to scale 1.1, zero rotation and full opacity over 1.75 s, then fades it out after a further 0.75
 * s. Close restores the start pose so the next Show animates again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ClearCanvas : MonoBehaviour {
    public void Show() {
        GetComponent<Canvas> ().enabled = true;

        GameObject objClear = transform.Find ("game_clear").gameObject;

        objClear.GetComponent <RectTransform> ().DOScale (1.1f, 1.75f).SetEase (Ease.OutExpo);
        objClear.GetComponent <RectTransform> ().DOLocalRotate (new Vector3 (), 1.75f).SetEase (Ease.OutExpo);
        objClear.GetComponent <Image> ().DOFade (1, 1.75f).SetEase (Ease.OutExpo).OnComplete (() => {
            Timer.Register(.75f, () => {
                objClear.GetComponent <Image>().DOFade(0, 1.75f).SetEase(Ease.Flash).OnComplete(() => {
                });
            });
        });

        if (AppContext.gameMode == ColoringBelvinix.Event.GameModeEvent.Mode.Coloring) {
            // The story view opens only in Coloring mode, and only when the current game's story
            // for the active language is non-empty.
            if (GameHelper.gameData.Games[AppContext.currentGameIdx].Story[AppContext.GetSystemLanguage()].Length > 0) {
                // Counted from Show, so the story appears while the banner is still fading in.
                Timer.Register(1.5f, () => {
                    GameObject.Find("GameStoryView").GetComponent<GameStoryCanvas>().Show();
                });
            }
        }
    }

    public void Close() {
        GameObject objClear = transform.Find ("game_clear").gameObject;

        Vector3 eulerAngles = objClear.transform.eulerAngles;
        eulerAngles.z = -70;

        Vector3 localScale = objClear.transform.localScale;
        // Only x and y shrink; the z scale is kept.
        localScale.x = localScale.y = .25f;

        objClear.transform.eulerAngles = eulerAngles;
        objClear.transform.localScale = localScale;

        Color clearColor = objClear.GetComponent<Image> ().color;
        clearColor.a = 0;
        objClear.GetComponent<Image> ().color = clearColor;

        GetComponent<Canvas> ().enabled = false;
    }
}
