/*
 * Plays a short grow-and-fade animation for one of two mode popups found by name in the scene.
 * Start builds four paused, reusable DOTween sequences, a scale one and a fade one per popup. Show
 * restarts the pair for the chosen mode after ResetAnimation rewinds a pair that is still playing.
 * Show needs Start to have run first, because the sequences are only created there.
 */
using ColoringBelvinix.Event;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ModePopupDialog : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of each half of the animation: with 1.15 the popup grows for 1.15 s, then
    /// shrinks for another 1.15 s.
    /// </summary>
    private float popupDuration = 1.15f;
    private Sequence popupCustomTween;
    private Sequence popupCustomColorTween;
    private Sequence popupColoringTween;
    private Sequence popupColoringColorTween;

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    void Start()
    {
        GameObject popup_custom_mode = GameObject.Find("popup_custom_mode");
        Image popup_custom_mode_img = GameObject.Find("popup_custom_mode").GetComponent<Image>();
        // Auto-kill is off and the sequence starts paused, so it survives completion and Show can
        // replay it. The shrink is a separate tween launched by the callback, so the sequence
        // itself ends after popupDuration.
        popupCustomTween = DOTween.Sequence()
                                  .SetAutoKill(false)
                                  .Pause()
                                  .Append(popup_custom_mode.GetComponent<RectTransform>().DOScale(1f, popupDuration).SetEase(Ease.OutExpo))
                                  .AppendCallback(() =>
                                  {
                                      popup_custom_mode.GetComponent<RectTransform>().DOScale(0f, popupDuration).SetEase(Ease.InExpo);
                                  });

        // Fades the image in alongside the scale sequence, then its callback fades it back out
        // over the same duration.
        popupCustomColorTween = DOTween.Sequence().SetAutoKill(false).Pause()
                                       .Append(popup_custom_mode_img.DOFade(1f, popupDuration).SetEase(Ease.OutExpo))
                                       .AppendCallback(() =>
                                       {
                                           popup_custom_mode_img.DOFade(0f, popupDuration).SetEase(Ease.InExpo);
                                       });


        GameObject popup_coloring_mode = GameObject.Find("popup_coloring_mode");
        Image popup_coloring_mode_img = GameObject.Find("popup_coloring_mode").GetComponent<Image>();
        popupColoringTween = DOTween.Sequence()
                                    .SetAutoKill(false)
                                    .Pause()
                                    .Append(popup_coloring_mode.GetComponent<RectTransform>().DOScale(1f, popupDuration).SetEase(Ease.OutExpo))
                                    .AppendCallback(() =>
                                    {
                                        popup_coloring_mode.GetComponent<RectTransform>().DOScale(0f, popupDuration).SetEase(Ease.InExpo);
                                    });

        popupColoringColorTween = DOTween.Sequence().SetAutoKill(false).Pause()
                                         .Append(popup_coloring_mode_img.DOFade(1f, popupDuration).SetEase(Ease.OutExpo))
                                         .AppendCallback(() =>
                                         {
                                             popup_coloring_mode_img.DOFade(0f, popupDuration).SetEase(Ease.InExpo);
                                         });

    }

    public void Show(GameModeEvent.Mode mode)
    {
        // Rewinds a pair that is still running, so a repeated call starts from the beginning.
        ResetAnimation();
        if (mode == GameModeEvent.Mode.Coloring)
        {
            // Goto(0, true) jumps to the start and plays, which also restarts a finished sequence
            // because auto-kill is off.
            popupColoringTween.Goto(0, true);
            popupColoringColorTween.Goto(0, true);
        }
        else
        {
            popupCustomTween.Goto(0, true);
            popupCustomColorTween.Goto(0, true);
        }

    }

    void ResetAnimation()
    {
        // Only the scale sequence is checked, and its fade partner, which has the same duration,
        // is rewound with it.
        if (popupCustomTween.IsPlaying())
        {
            popupCustomTween.Rewind(true);
            popupCustomColorTween.Rewind(true);
        }

        if (popupColoringTween.IsPlaying())
        {
            popupColoringTween.Rewind(true);
            popupColoringColorTween.Rewind(true);
        }
    }

}
