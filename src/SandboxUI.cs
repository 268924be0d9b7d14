using UnityEngine;

/// <summary>
/// Empty component, with no behaviour beyond being attached.
/// </summary>
public class SandboxUI : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
}
