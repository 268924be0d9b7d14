/*
 * Prepares an SVG renderer's layers for a game. InitLayers first runs CleanLayers over every
 * shape. It then looks up each shape's fill id in the game's completed-shape map for the chosen
 * mode and marks matching shapes painted. In coloring mode a match gets its colour back from the
 * renderer's original layers; in any other mode it gets the stored hex colour, or black when the
 * fill has no class name. The renderer is refreshed after cleaning and again after repainting.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SVG loaders implementation. This static utility (Helper) class defines how SVGs are loaded into the SVG components.
/// </summary>
public class SVGHelper
{

    /// <summary>
    /// Changes the color to white for svg shapes which already have color filled.
    /// </summary>
    /// <param name="renderer">SVG Renderer</param>
    private static void CleanLayers(SVGRenderer renderer)
    {
        // Walks every shape of every layer; a layer whose shapes array is null is skipped.
        SVGLayer[] layers = renderer.vectorGraphics.layers;
        for (int i = 0, imax = layers.Length; i < imax; i++)
        {
            if (layers[i].shapes != null)
            {
                for (int j = 0, jmax = layers[i].shapes.Length; j < jmax; j++)
                {
                    if (layers[i].shapes[j].fill.className != "" && !(((int)layers[i].shapes[j].fill.color.r) + (int)layers[i].shapes[j].fill.color.g + (int)layers[i].shapes[j].fill.color.b <= 3))
                    {
                        layers[i].shapes[j].fill.color = Color.white;
                        layers[i].shapes[j].fill.isPainted = false;
                    }
                }
            }
        }

        renderer.UpdateRenderer();
    }

    /// <summary>
    /// Initializes the SVG layers with colors
    /// </summary>
    /// <param name="renderer">SVG Renderer</param>
    /// <param name="mode">"coloring" or "custom"</param>
    /// <param name="gameIdx">Game index</param>
    public static void InitLayers(SVGRenderer renderer, string mode, int gameIdx)
    {
        // Only the exact string "coloring" picks the first branch; any other non-null value takes
        // the custom branch.
        if (mode.Equals("coloring"))
        {
            CleanLayers(renderer);

            SVGLayer[] layers = renderer.vectorGraphics.layers;
            for (int i = 0, imax = layers.Length; i < imax; i++)
            {
                if (layers[i].shapes != null)
                {
                    for (int j = 0, jmax = layers[i].shapes.Length; j < jmax; j++)
                    {
                        if (GameHelper.gameData.Games[gameIdx].Asset.Coloring.CompletedShape.ContainsKey(layers[i].shapes[j].fill.id))
                        {
                            // orgLayers is read with the same i and j, so it must share the layer
                            // and shape layout of layers.
                            layers[i].shapes[j].fill.color = renderer.vectorGraphics.orgLayers[i].shapes[j].fill.color;
                            layers[i].shapes[j].fill.isPainted = true;
                        }
                    }
                }
            }

            renderer.UpdateRenderer();
        }
        else
        {
            CleanLayers(renderer);

            SVGLayer[] layers = renderer.vectorGraphics.layers;
            for (int i = 0, imax = layers.Length; i < imax; i++)
            {
                if (layers[i].shapes != null)
                {
                    for (int j = 0, jmax = layers[i].shapes.Length; j < jmax; j++)
                    {
                        if (GameHelper.gameData.Games[gameIdx].Asset.Custom.CompletedShape.ContainsKey(layers[i].shapes[j].fill.id))
                        {
                            if (layers[i].shapes[j].fill.className != "")
                            {
                                string hexColor;
                                // ContainsKey has already passed, so this lookup finds the stored
                                // hex string.
                                GameHelper.gameData.Games[gameIdx].Asset.Custom.CompletedShape.TryGetValue(layers[i].shapes[j].fill.id, out hexColor);

                                // The Color.white start value is replaced through the out
                                // parameter, so the shape gets whatever colour TryParseHtmlString
                                // outputs.
                                Color parsedColor = Color.white;
                                ColorUtility.TryParseHtmlString(hexColor, out parsedColor);

                                layers[i].shapes[j].fill.color = parsedColor;
                                layers[i].shapes[j].fill.isPainted = true;
                            }
                            else {
                                layers[i].shapes[j].fill.color = Color.black;
                                layers[i].shapes[j].fill.isPainted = true;
                            }
                        }
                    }
                }
            }

            renderer.UpdateRenderer();
        }
    }
}
