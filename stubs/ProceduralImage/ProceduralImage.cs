// Stand-in for the ProceduralImage UI component (not its code): an Image whose rounded-shape drawing is not needed here.
namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image
    {
        public float fillAmount = 1f;
    }
}
