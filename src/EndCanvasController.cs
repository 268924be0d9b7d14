using UnityEngine;

/// <summary>
/// The quit dialog. Its yes, no and review buttons are wired by SelectViewController.
/// </summary>
public class EndCanvasController : MonoBehaviour
{
    private bool _isShow = false;

    public bool IsShow()
    {
        return _isShow;
    }

    public void Show()
    {
        _isShow = true;
        GetComponent<Canvas>().enabled = true;
    }

    public void Close()
    {
        _isShow = false;
        GetComponent<Canvas>().enabled = false;
    }
}
