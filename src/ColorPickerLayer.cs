/*
 * Replaces its Image's sprite at start with a generated gradient of the same size as the original
 * texture. MakeTransparentBrightness gives each row a grey of y/height and an alpha of 1 −
 * y/height, so the bottom row is opaque black and the rows fade toward transparent white at the
 * top. The saturation variant builds a horizontal white ramp whose alpha falls from left to right.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPickerLayer : MonoBehaviour
{
    void Start()
    {
        Texture2D texture = GetComponent<Image>().sprite.texture;
        Texture2D transTexture = new Texture2D(texture.width, texture.height);

        MakeTransparentBrightness(texture, transTexture);
        // A bottom-left pivot and one pixel per unit are used for the new sprite.
        GetComponent<Image>().sprite = Sprite.Create(transTexture, new Rect(Vector2.zero, new Vector2(transTexture.width, transTexture.height)), Vector2.zero, 1.0f);
        return;
    }

    void MakeTransparentSaturation(Texture2D inTex, Texture2D outTex)
    {
        // Source pixels are read only to get an array of the right length; every entry is
        // overwritten below.
        Color[] EditPixel = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (var y = 0; y < inTex.height; y++) //y to 이미지 세로 길이
        {
            for (var x = 0; x < inTex.width; x++) //x  to  이미지 가로 길이
            {
                Color Pixcol = Color.white; //모두 같은 색깔
                // With width 200, x = 50 gives alpha 0.75.
                Pixcol.a = 1.0f - (float)x / inTex.width;
                if (Pixcol.a > 1.0f)
                    Pixcol.a = 1.0f;
                else if (Pixcol.a < 0.0f)
                    Pixcol.a = 0.0f;
                EditPixel[x + (y * inTex.width)] = Pixcol;
            }
        }

        outTex.SetPixels(EditPixel);
        outTex.Apply();
    }

    void MakeTransparentBrightness(Texture2D inTex, Texture2D outTex)
    {
        Color[] EditPixel = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (var y = 0; y < inTex.height; y++) //y to 이미지 세로 길이
        {
            for (var x = 0; x < inTex.width; x++) //x  to  이미지 가로 길이
            {
                Color Pixcol = Color.white;
                // With height 100, row 25 gets grey 0.25 and alpha 0.75.
                Pixcol.r = Pixcol.g = Pixcol.b = (float)y / inTex.height;
                Pixcol.a = 1.0f - (float)y / inTex.height;
                EditPixel[x + (y * inTex.width)] = Pixcol;
            }
        }

        outTex.SetPixels(EditPixel);
        outTex.Apply();
    }
}
