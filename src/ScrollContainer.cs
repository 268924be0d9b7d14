/*
 * Builds a horizontally scrolling palette of buttons inside a ScrollRect. InitPaletteButton reads
 * the CSS style block from the SVG text of the renderer on svgCanvas and keeps each class rule
 * that has a hex fill. In Coloring mode it makes one button per colour and registers each in
 * paletteButtons by class name. In Custom mode it makes that many buttons plus a trailing add
 * button, coloured from AppContext.palettes. AddPaletteButton turns the add button into a normal
 * one and appends a new add button. Awake caches the ScrollRect and renderer, so it must run
 * before the other methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class ScrollContainer : MonoBehaviour
{
    /// <summary>
    /// Coloring labels buttons from SVG class names and fills paletteButtons; Custom labels them by
    /// position and ends with an add button.
    /// </summary>
    public enum Mode
    {
        Coloring,
        Custom
    }
    public Mode mode;

    /// <summary>
    /// Buttons per row. Layout fills 9 columns in the top row (y 336), then the same 9 columns in
    /// the bottom row (y 163), then moves right to the next block of 9.
    /// </summary>
    [HideInInspector]
    private int row = 9;

    public GameObject paletteButtonPrefab;

    public GameObject svgCanvas;

    [SerializeField]
    public int maxPalette;

    [HideInInspector]
    public SVGImporter.SVGRenderer svgRenderer;

    [HideInInspector]
    public ScrollRect scrollRect;

    /// <summary>
    /// Filled only in Coloring mode; Dictionary.Add throws if two style rules share a class name.
    /// </summary>
    public Dictionary<string, PaletteButton> paletteButtons = new Dictionary<string, PaletteButton>();

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        svgRenderer = svgCanvas.GetComponent<SVGImporter.SVGRenderer>();
    }

    /// <summary>
    /// Finds the content child whose second child's Text reads the one-based label index + 1. It
    /// moves the content so that child is centred across this view's width, at a fixed y of 306. If
    /// no label matches, nothing moves.
    /// </summary>
    public void FitPositionAtIndex(int index)
    {
        Vector2 screenSize = ((RectTransform)transform).GetSize();

        for (int idx = 0; idx < scrollRect.content.childCount; idx++)
        {
            GameObject child = scrollRect.content.transform.GetChild(idx).gameObject;
            // GetChild(1) depends on the prefab's child order putting the number text second.
            GameObject textObject = child.transform.GetChild(1).gameObject;

            if (textObject.GetComponent<Text>().text.Equals(string.Format("{0}", index+1)))
            {
                Vector2 textSize = ((RectTransform)textObject.transform).GetSize();
                // Example: view width 1080, child x 654 and text width 60 give a content x of -654
                // + 540 - 30 = -144.
                scrollRect.content.SetLeftTopPosition(new Vector2(-child.transform.localPosition.x + (screenSize.x / 2) - (textSize.x / 2), 306.0f));
                return;
            }
        }
    }

    public void InitPaletteButton()
    {
        // Takes the text between the first <style type="text/css"> tag and the first </style>,
        // then splits it on whitespace. Each rule must therefore contain no spaces. An SVG without
        // that exact opening tag makes index [1] throw.
        string[] styleList = Regex.Split(Regex.Split(Regex.Split(svgRenderer.vectorGraphics.svgFile, "</style>")[0], "<style type=\"text/css\">")[1].Trim(), "\\s+");

        List<string> nameList = new List<string>();

        List<ColorSet> preColorSetList = new List<ColorSet>();

        int maxLength = styleList.Length;
        // A positive maxPalette caps how many tokens are read, and it must not exceed the token
        // count or styleList[i] throws.
        if(maxPalette > 0)
        {
            maxLength = maxPalette;
        }

        for (int i = 0; i < maxLength; i++)
        {
            // Example: ".st3{fill:#FF0000;}" splits into ".st3{" and ":#FF0000;}". The regex finds
            // "#FF0000", and the class name becomes "st3" after its first character is dropped.
            string[] ruleParts = Regex.Split(styleList[i], "fill");
            if (ruleParts.Length > 1)
            {
                Match m = new Regex(@"#[A-Z0-9a-z]+").Match(ruleParts[1]);
                // Rules with "fill" but no hex colour go to nameList, as do rules with no fill at
                // all. Only rules with a hex colour become palette entries.
                if (string.IsNullOrEmpty(m.ToString()))
                {
                    string clsName = Regex.Split(ruleParts[0], "{")[0];
                    nameList.Add(clsName);
                }
                else
                {
                    string clsName = Regex.Split(ruleParts[0], "{")[0].Substring(1);
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString(m.ToString(), out color);
                    ColorSet colorSet = new ColorSet(color, clsName);
                    preColorSetList.Add(colorSet);
                }
            }
            else
            {
                string clsName = Regex.Split(ruleParts[0], "{")[0];
                nameList.Add(clsName.Substring(1));
            }
        }

        ColorSet[] colorSets = preColorSetList.ToArray();

        // isEven flips every 9 buttons, and nthRow rises on each switch to the bottom row. So col
        // restarts at 0 below and continues from 9 in the next top row. Example: i = 20 gives
        // nthRow 1, col 11, x = 20 + 158 * 11 = 1758 and y 336.
        bool isEven = true;
        bool isNewRow = false;
        int nthRow = 0;
        int col = 0;
        float maxX = 0f;

        int lastIndex = colorSets.Length;

        // Custom mode adds one slot for the add button and uses only the count of colorSets, not
        // their colours.
        if(mode == Mode.Custom)
        {
            lastIndex = lastIndex + 1;
        }
        for (int i = 0; i < lastIndex; i++)
        {
            if (i > 0 && i % row == 0)
            {
                isNewRow = true;
                isEven = !isEven;
                if (!isEven)
                {
                    nthRow = nthRow + 1;
                }
            }

            col = i;
            if (isNewRow)
            {
                col = col - (row * nthRow);
            }

            Vector3 drawPosition = new Vector3(20 + (158 * (col)), 336, 0);
            if (!isEven)
            {
                drawPosition = new Vector3(20 + (158 * col), 163, 0);
            }
            if (maxX < drawPosition.x) { maxX = drawPosition.x; }

            GameObject button = Instantiate(paletteButtonPrefab, scrollRect.content.transform, false);

            if (this.mode == Mode.Coloring)
            {
                button.GetComponent<PaletteButton>().color = colorSets[i].color;
                button.GetComponent<PaletteButton>().idx = i;
                button.GetComponent<PaletteButton>().clsName = colorSets[i].clsName;

                // The label is one more than the first run of digits in the class name, so "st3"
                // shows 4. A class name with no digit makes int.Parse throw.
                button.transform.Find("Text").GetComponent<Text>().text = string.Format("{0}", 1 + int.Parse(Regex.Match(colorSets[i].clsName, @"\d+").Value));

                paletteButtons.Add(colorSets[i].clsName, button.GetComponent(typeof(PaletteButton)) as PaletteButton);
            }
            else
            {
                string dataStr = "";
                // Stored colours are keyed by the button's index as a string; a missing key leaves
                // the button white.
                if (AppContext.palettes.TryGetValue(string.Format("{0}", i), out dataStr))
                {
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString(dataStr, out color);
                    button.GetComponent<PaletteButton>().color = color;
                }
                else
                {
                    button.GetComponent<PaletteButton>().color = Color.white;
                }
                button.GetComponent<PaletteButton>().idx = i;

                // Only the last slot becomes the add button: no number, the add icon instead of
                // the inner circle, and an "Ad" tag.
                if (i == lastIndex - 1)
                {
                    button.GetComponent<PaletteButton>().type = PaletteButton.Type.CustomPaletteAdd;
                    button.transform.Find("AddImage").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
                    button.transform.Find("InnerCircle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = false;
                    button.transform.Find("Text").GetComponent<Text>().text = "";

                    button.transform.Find("InfoTextBg").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
                    button.transform.Find("InfoTextBg").gameObject.transform.Find("InfoTextInnerBg").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
                    button.transform.Find("InfoText").GetComponent<Text>().text = "Ad";
                }
                else
                {
                    button.transform.Find("Text").gameObject.GetComponent<Text>().text = string.Format("{0}", i + 1);
                }
            }

            RectTransform drawButtonTransform = (RectTransform)button.transform;
            drawButtonTransform.SetLeftTopPosition(drawPosition);
            drawButtonTransform.SetSize(new Vector2(drawButtonTransform.rect.width, drawButtonTransform.rect.height));
        }

        // Content width ends 158 past the left edge of the right-most button, so scrolling reaches
        // the last column.
        scrollRect.content.SetSize(new Vector2(maxX + 158.0f, scrollRect.content.rect.height));
    }

    /// <summary>
    /// Assumes the last child is the add button, so it must follow InitPaletteButton in Custom
    /// mode. Example: with 5 children, the old add button gets label 5. The loop ends at i = 5 with
    /// x 810 and y 336, the new button gets idx 5, and the content width becomes 968.
    /// </summary>
    public void AddPaletteButton()
    {
        RectTransform scrollContentTransform = (RectTransform)scrollRect.content.transform;

        // The last child is assumed to be the existing add button; its number label becomes
        // lastChildIndex + 1.
        var lastChildIndex = scrollContentTransform.childCount - 1;

        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().type = PaletteButton.Type.Palette;
        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().transform.Find("AddImage").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = false;
        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().transform.Find("InnerCircle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().transform.Find("Text").GetComponent<Text>().text = string.Format("{0}", lastChildIndex + 1);

        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().transform.Find("InfoTextBg").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = false;
        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().transform.Find("InfoTextBg").gameObject.transform.Find("InfoTextInnerBg").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = false;
        scrollContentTransform.GetChild(lastChildIndex).GetComponent<PaletteButton>().transform.Find("InfoText").GetComponent<Text>().text = "";

        bool isEven = true;
        bool isNewRow = false;
        int nthRow = 0;
        int col = 0;
        float maxX = 0f;
        Vector3 drawPosition = Vector3.zero;

        // The loop only finds the position of the new button, one index past the existing
        // children, with InitPaletteButton's 158 spacing and y 336/163.
        for (int i = 0; i < scrollContentTransform.childCount + 1; i++)
        {
            if (i > 0 && i % row == 0)
            {
                isNewRow = true;
                isEven = !isEven;
                if (!isEven)
                {
                    nthRow = nthRow + 1;
                }
            }

            col = i;
            if (isNewRow)
            {
                col = col - (row * nthRow);
            }

            drawPosition = new Vector3(20 + (158 * col), 336, 0);
            if (!isEven)
            {
                drawPosition = new Vector3(20 + (158 * (col)), 163, 0);
            }
            // drawPosition keeps only the last iteration, i equal to the old child count, while
            // maxX tracks the right-most x.
            if (maxX < drawPosition.x) { maxX = drawPosition.x; }
        }

        GameObject button = Instantiate(paletteButtonPrefab, scrollRect.content.transform, false);
        button.GetComponent<PaletteButton>().color = Color.white;
        // childCount already includes this new instance here, so idx is its sibling index.
        button.GetComponent<PaletteButton>().idx = scrollContentTransform.childCount - 1;
        button.GetComponent<PaletteButton>().type = PaletteButton.Type.CustomPaletteAdd;
        button.transform.Find("AddImage").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
        button.transform.Find("InnerCircle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = false;
        button.transform.Find("Text").GetComponent<Text>().text = "";

        button.transform.Find("InfoTextBg").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
        button.transform.Find("InfoTextBg").gameObject.transform.Find("InfoTextInnerBg").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().enabled = true;
        button.transform.Find("InfoText").GetComponent<Text>().text = "Ad";

        RectTransform drawButtonTransform = (RectTransform)button.transform;
        drawButtonTransform.SetLeftTopPosition(drawPosition);

        // Width extends 158 past the right-most button's left edge, as in InitPaletteButton.
        scrollContentTransform.SetSize(new Vector2(maxX + 158.0f, scrollRect.content.rect.height));
    }
}
