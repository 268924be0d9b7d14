/*
 * Builds the palette buttons for an SVG coloring screen inside a horizontally snapping scroll
 * view. InitPaletteButton reads the fill rules from the SVG's embedded CSS and lays out one button
 * per color in panels of two rows of nine, adding panels as it goes. In Custom mode the button
 * count still follows the SVG colors, plus one trailing add button, but each color comes from
 * AppContext.palettes. AddPaletteButton later turns that add button into a normal slot and places
 * a new add button after it. Both methods size the content to one grid cell per panel, and
 * FitPositionAtIndex pages through those panels with ScrollSnap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ColoringBelvinix.Vo;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public class SnapScrollContainer : MonoBehaviour
{
    public enum Mode {
        Coloring,
        Custom
    }

    /// <summary>
    /// Coloring shows the SVG's own fill colors; Custom shows stored palette colors with one extra
    /// add button at the end.
    /// </summary>
    public Mode mode;
    public GameObject paletteButtonPrefab;
    public GameObject palettePanelPrefab;
    public GameObject svgCanvas;

    /// <summary>
    /// When positive, caps how many style tokens are parsed; zero or less parses every token.
    /// </summary>
    [SerializeField] public int maxPalette;
    [HideInInspector] public SVGRenderer svgRenderer;
    [HideInInspector] public ScrollRect scrollRect;
    /// <summary>
    /// Buttons per row; each panel holds two rows, so 18 buttons per panel.
    /// </summary>
    [HideInInspector] int row = 9;
    /// <summary>
    /// Filled only in Coloring mode and keyed by CSS class name such as "st3"; Dictionary.Add
    /// throws on a repeated name.
    /// </summary>
    public Dictionary<string, PaletteButton> paletteButtons = new Dictionary<string, PaletteButton>();

    private void Awake() {
        scrollRect = GetComponent<ScrollRect>();
        svgRenderer = svgCanvas.GetComponent<SVGRenderer>();
    }

    /// <summary>
    /// Maps a button index to its panel page at 18 buttons per page; for example, index 20 snaps to
    /// page 1.
    /// </summary>
    public void FitPositionAtIndex(int index) {
        var size = ((RectTransform)transform).GetSize();
        GetComponent<ScrollSnap>().SnapToIndex(index / 18);
    }

    /// <summary>
    /// Expects a &lt;style type="text/css"&gt; block in the SVG text. The text before the first
    /// &lt;/style&gt; is split on that opening tag, and the part after it is broken on whitespace,
    /// so each token is one compact rule such as .st3{fill:#FF0000;}. Without the opening tag, the
    /// [1] index throws.
    /// </summary>
    public void InitPaletteButton() {
        var styleList = Regex.Split(svgRenderer.vectorGraphics.svgFile.Split(new string[] { "</style>" }, StringSplitOptions.None)[0].Split(new string[] { "<style type=\"text/css\">" }, StringSplitOptions.None)[1].Trim(), @"\s+");

        List<string> nameList = new();
        List<ColorSet> colorList = new();
        
        int maxLength = styleList.Length;
        if (this.maxPalette > 0) {
            maxLength = this.maxPalette;
        }
        // 뒤에꺼 삭제
        for (int i = 0; i < maxLength; i++) {
            var ruleParts = Regex.Split(styleList[i], "fill");
            if (ruleParts.Length > 1) {
                var hexMatch = Regex.Match(ruleParts[1], "#[A-Z0-9a-z]+");
                if (string.IsNullOrEmpty(hexMatch.ToString())) {
                    var clsName = Regex.Split(ruleParts[0], "{")[0];
                    nameList.Add(clsName);
                } else {
                    var clsName = Regex.Split(ruleParts[0], "{")[0].Substring(1);
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString(hexMatch.ToString(), out color);

                    ColorSet colorSet = new ColorSet(color, clsName);
                    colorList.Add(colorSet);
                }
            } else {
                var clsName = Regex.Split(ruleParts[0], "{")[0];
                nameList.Add(clsName.Substring(1));
            }
        }

        ColorSet[] colors = colorList.ToArray();

        bool isTopRow = true;
        bool isSecondScroll = false;
        int colorIdx = 0;
        int idx = 0;
        float maxX = 0;
        // Custom mode reserves one more slot for the trailing add button.
        var colorLength = colors.Length;
        if (this.mode == Mode.Custom)
            colorLength++;

        // The first panel is created before the loop so that index 0 has a parent; later panels
        // start at every multiple of 18.
        var panel = Instantiate(palettePanelPrefab, scrollRect.content, false);
        for  (int i=0; i< colorLength; i++){
            
            // 새로운 Panel 추가
            if(i > 0 && i % (row * 2) == 0) {
                panel = Instantiate(palettePanelPrefab, scrollRect.content, false);
            }

            // Every nine buttons the row flips between top and bottom. colorIdx counts the moves
            // into a bottom row, so idx is i minus nine for each such move, and idx % 9 is the
            // column.
            if (i > 0 && i % row == 0 ) {
                isSecondScroll = true;
                isTopRow = !isTopRow;
                if (!isTopRow)
                    colorIdx++;
            }

            idx = i;
            if (isSecondScroll)
                idx -= row * colorIdx;

            // Column c sits at x = 20 + 158c, the top row at y 155 and the bottom row at -15. For
            // i = 10, the row flipped to bottom at 9 and colorIdx is 1, so idx is 1 and the
            // position is (178, -15). For i = 20, the button is on the second panel's top row at
            // (336, 155).
            Vector3 vec = new Vector3(20 + 158 * (idx % row), 155, 0);
            if (!isTopRow)
                vec = new Vector3(20 + 158 * (idx % row), -15, 0);

            if (maxX < vec.x)
                maxX = vec.x;

            var go = Instantiate(paletteButtonPrefab, panel.transform, false);

            if (this.mode == Mode.Coloring) {
                go.GetComponent<PaletteButton>().color = colors[i].color;
                go.GetComponent<PaletteButton>().idx = i;
                go.GetComponent<PaletteButton>().clsName = colors[i].clsName;
                // The label is the first number in the class name plus one, so "st3" shows 4; a
                // name with no digits makes int.Parse throw.
                go.transform.Find("Text").GetComponent<Text>().text = (1 + int.Parse(Regex.Match(colors[i].clsName, @"\d+").Value)).ToString();
                this.paletteButtons.Add(colors[i].clsName, go.GetComponent(typeof(PaletteButton)) as PaletteButton);
            }
            else {
                string paletteColor = "";
                // Palettes are keyed by the button index as a string; an index with no entry shows
                // white.
                if (AppContext.palettes.TryGetValue(i + "", out paletteColor)) {
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString(paletteColor, out color);
                    go.GetComponent<PaletteButton>().color = color;
                }
                else {
                    go.GetComponent<PaletteButton>().color = Color.white;
                }

                go.GetComponent<PaletteButton>().idx = i;

                // The final slot becomes the add button: plus icon on, inner circle off, no
                // number, and the "Ad" info badge shown.
                if (i == colorLength-1) {
                    go.GetComponent<PaletteButton>().type = PaletteButton.Type.CustomPaletteAdd;
                    go.transform.Find("AddImage").GetComponent<ProceduralImage>().enabled = true;
                    go.transform.Find("InnerCircle").GetComponent<ProceduralImage>().enabled = false;
                    go.transform.Find("Text").GetComponent<Text>().text = "";

                    go.transform.Find("InfoTextBg").GetComponent<ProceduralImage>().enabled = true;
                    go.transform.Find("InfoTextBg").gameObject.transform.Find("InfoTextInnerBg").GetComponent<ProceduralImage>().enabled = true;
                    go.transform.Find("InfoText").GetComponent<Text>().text = "Ad";
                }
                else
                    go.transform.Find("Text").gameObject.GetComponent<Text>().text = (i + 1).ToString();
            }

            var goRect = (RectTransform)go.transform;
            goRect.SetLeftTopPosition(vec);
            goRect.SetSize(new Vector2(goRect.rect.width, goRect.rect.height));
        }

        // Each direct child of the content is one panel.
        int cnt = scrollRect.content.transform.childCount;
        // Width is one cell per panel, e.g. 20 colors fill 2 panels, so 2 cells.
        scrollRect.content.transform.GetComponent<RectTransform>().SetSize(new Vector2(scrollRect.content.GetComponent<GridLayoutGroup>().cellSize.x * cnt, scrollRect.content.transform.GetComponent<RectTransform>().rect.height));
    }

    /// <summary>
    /// Requires the content's last child to be a panel whose last button is the current add button,
    /// as InitPaletteButton leaves it in Custom mode.
    /// </summary>
    public void AddPaletteButton() {
        int lastPanelIdx = scrollRect.content.transform.childCount-1;
        var lastPanel = scrollRect.content.GetChild(lastPanelIdx);

        int lastButtonIdx = lastPanel.transform.childCount - 1;
        // The old add button becomes a normal custom slot: its icon switches back to the inner
        // circle and its badge is hidden.
        lastPanel.GetChild(lastButtonIdx).GetComponent<PaletteButton>().type = PaletteButton.Type.CustomPalette;
        lastPanel.GetChild(lastButtonIdx).transform.Find("AddImage").GetComponent<ProceduralImage>().enabled = false;
        lastPanel.GetChild(lastButtonIdx).transform.Find("InnerCircle").GetComponent<ProceduralImage>().enabled = true;

        // Counted after the conversion but before the new button exists, so the total equals this
        // button's 1-based number; with five buttons it reads 5.
        lastPanel.GetChild(lastButtonIdx).transform.Find("Text").GetComponent<Text>().text = scrollRect.content.GetComponentsInChildren<PaletteButton>().Length.ToString();
        lastPanel.GetChild(lastButtonIdx).transform.Find("InfoTextBg").GetComponent<ProceduralImage>().enabled = false;
        lastPanel.GetChild(lastButtonIdx).transform.Find("InfoTextBg").Find("InfoTextInnerBg").GetComponent<ProceduralImage>().enabled = false;
        lastPanel.GetChild(lastButtonIdx).transform.Find("InfoText").GetComponent<Text>().text = "";


        bool isTopRow = true;
        bool isSecondScroll = false;
        int colorIdx = 0;
        int idx = 0;
        float maxX = 0;
        Vector3 vec = Vector3.zero;

        var panel = scrollRect.content.transform.GetChild(lastPanelIdx).gameObject;

        // A last panel holding 18 buttons is full, so the new button goes into a fresh panel.
        if ((lastButtonIdx + 1) % 18 == 0)
            panel = Instantiate(palettePanelPrefab, scrollRect.content, false);

        // Measured on the old last panel even when a new one was just created; the loop below only
        // replays the row and column stepping to find the position of slot totalLength.
        int totalLength = scrollRect.content.transform.GetChild(lastPanelIdx).childCount;
        print("totalLength: " + totalLength);
        // Ending at i = totalLength gives the slot right after the last button. With 5 buttons it
        // ends at (810, 155). With a full panel of 18, i = 18 is back on the top row with idx 9,
        // which is column 0 at (20, 155), the first slot of the new panel.
        for (int i = 0; i < totalLength + 1; i++) {
            if (i > 0 && i % row == 0) {
                isSecondScroll = true;
                isTopRow = !isTopRow;
                if (!isTopRow)
                    colorIdx++;
            }

            idx = i;
            if (isSecondScroll)
                idx -= row * colorIdx;

            vec = new Vector3(20 + 158 * (idx % row), 155, 0);
            if (!isTopRow)
                vec = new Vector3(20 + 158 * (idx % row), -15, 0);

            print("vec: " + vec);
            if (maxX < vec.x)
                maxX = vec.x;
        }

        var go = Instantiate(paletteButtonPrefab, panel.transform, false);
        go.GetComponent<PaletteButton>().color = Color.white;
        // Counted after instantiation, so subtracting one gives the new button's zero-based
        // position among all buttons.
        go.GetComponent<PaletteButton>().idx = scrollRect.content.GetComponentsInChildren<PaletteButton>().Length-1;
        go.GetComponent<PaletteButton>().type = PaletteButton.Type.CustomPaletteAdd;

        go.transform.Find("AddImage").GetComponent<ProceduralImage>().enabled = true;
        go.transform.Find("InnerCircle").GetComponent<ProceduralImage>().enabled = false;
        go.transform.Find("Text").GetComponent<Text>().text = "";

        go.transform.Find("InfoTextBg").GetComponent<ProceduralImage>().enabled = true;
        go.transform.Find("InfoTextBg").Find("InfoTextInnerBg").GetComponent<ProceduralImage>().enabled = true;
        go.transform.Find("InfoText").GetComponent<Text>().text = "Ad";

        var goRect = (RectTransform)go.transform;
        goRect.SetLeftTopPosition(vec);
        goRect.SetLeft(vec.x);
        // Uses a fixed 140 by 140 size instead of the prefab's rect.
        goRect.SetSize(new Vector2(140, 140));
        
        // Width is one cell per panel, as at build time.
        scrollRect.content.SetSize(new Vector2(scrollRect.content.GetComponent<GridLayoutGroup>().cellSize.x * scrollRect.content.transform.childCount, scrollRect.content.transform.GetComponent<RectTransform>().rect.height));
    }
}
