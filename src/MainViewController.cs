using UnityEngine;

/// <summary>
/// Attached to the main view; its Start currently performs no setup.
/// </summary>
public class MainViewController : MonoBehaviour
{
    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    private void Start()
    {
    }
}
