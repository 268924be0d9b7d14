/*
 * Shows a progress overlay on a Canvas. Show enables it, StartProgress swaps the half circle
 * (scaled to zero) for the loading ring, Progress updates fill and percent, and Hide restores the
 * half circle and disables the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.UI.ProceduralImage;

public class SyncAlert : MonoBehaviour
{
    public void Show()
    {
        GetComponent<Canvas>().enabled = true;
    }

    public void StartProgress()
    {
        // Each element is found by path under Panel on every call, so renaming a child breaks
        // these lookups.
        transform.Find("Panel").Find("CircleHalfLoading").GetComponent<RectTransform>().localScale = Vector3.zero;
        transform.Find("Panel").Find("LoadingCircle").GetComponent<ProceduralImage>().enabled = true;
        transform.Find("Panel").Find("LoadingCircle").Find("LineImage").GetComponent<ProceduralImage>().enabled = true;
        transform.Find("Panel").Find("LoadingCircle").Find("PercentText").GetComponent<Text>().enabled = true;
        
    }

    public void Progress(float progress)
    {
        transform.Find("Panel").Find("LoadingCircle").GetComponent<ProceduralImage>().fillAmount = progress;
        // progress is a 0–1 fraction: 0.456 gives fillAmount 0.456 and the text "46%".
        transform.Find("Panel").Find("LoadingCircle").Find("PercentText").GetComponent<Text>().text = (Mathf.Round(progress * 100)).ToString() + "%";
    }

    public void Hide()
    {
        // The two-argument Vector3 leaves z at 0.
        transform.Find("Panel").Find("CircleHalfLoading").GetComponent<RectTransform>().localScale = new Vector3(2.5f, 2.5f);
        transform.Find("Panel").Find("LoadingCircle").GetComponent<ProceduralImage>().enabled = false;
        transform.Find("Panel").Find("LoadingCircle").Find("LineImage").GetComponent<ProceduralImage>().enabled = false;
        transform.Find("Panel").Find("LoadingCircle").Find("PercentText").GetComponent<Text>().enabled = false;

        GetComponent<Canvas>().enabled = false;
    }
}
