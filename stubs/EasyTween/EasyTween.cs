// Stand-in for the EasyTween UI animation component (not its code): toggles its panel open (shown, scaled up) and closed (scaled down, hidden).
using DG.Tweening;
using UnityEngine;

public class EasyTween : MonoBehaviour
{
    public RectTransform rectTransform;
    public float duration = 0.5f;
    bool isOpen;

    public void OpenCloseObjectAnimation()
    {
        var panel = rectTransform != null ? rectTransform : (RectTransform)transform;
        isOpen = !isOpen;
        DOTween.Kill(panel);
        if (isOpen) {
            panel.gameObject.SetActive(true);
            panel.localScale = Vector3.zero;
            panel.DOScale(1f, duration).SetEase(Ease.OutExpo);
        } else {
            panel.DOScale(0f, duration).SetEase(Ease.InExpo).OnComplete(() => panel.gameObject.SetActive(false));
        }
    }
}
