using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads SelectView when any mouse button-0 release happens, wherever it lands on screen.
/// </summary>
public class StartButton : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            SceneManager.LoadScene("SelectView", LoadSceneMode.Single);
        }
    }
}
