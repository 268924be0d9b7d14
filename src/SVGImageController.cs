using UnityEngine;
using SVGImporter;
using ColoringBelvinix;

public class SVGImageController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Logs the layer count once, and needs an SVGImage on the same object.
        int totalLayers = GetComponent<SVGImage>().vectorGraphics.layers.Length;
        Debug.Log("totalLayers: " + totalLayers);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
