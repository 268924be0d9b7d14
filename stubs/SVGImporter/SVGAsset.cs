// Stand-in for the SVG importer's SVGAsset, SVGLayer, SVGShape and SVGFill (not the library's code): parses polygon, rect and path shapes into triangulated layers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

namespace SVGImporter {
    /// <summary>
    /// Load builds shapes at runtime from the SVG text. Each polygon, polyline, rect or path
    /// element becomes its own one-shape layer, with an ear-clipped mesh and a flat fill colour.
    /// Circle, ellipse and line elements are skipped, and no transform, stroke, opacity or gradient
    /// markup is read, although all of these are valid SVG.
    /// </summary>
    public struct SVGFill {
        public string className;
        public string id;
        public Color32 color;
        public bool isPainted;
    }

    public struct SVGShape {
        public SVGFill fill;
        public Rect bounds;
        public Vector2[] vertices;
        public int[] triangles;
    }

    public struct SVGLayer {
        public SVGShape[] shapes;
    }

    // Coordinates: 1 local unit = 1 SVG user unit, origin at the document (viewBox) centre, y up
    // (local = (x - cx, cy - y)), so a touch mapped by worldToLocalMatrix lands on the shape drawn there.
    public class SVGAsset : ScriptableObject {
        public string svgFile;
        public SVGLayer[] layers;
        public SVGLayer[] orgLayers;

        static readonly Regex Num = new Regex(@"[-+]?(?:\d*\.\d+|\d+\.?)(?:[eE][-+]?\d+)?");
        static readonly Regex PathTok = new Regex(@"[A-Za-z]|[-+]?(?:\d*\.\d+|\d+\.?)(?:[eE][-+]?\d+)?");

        public static SVGAsset Load(string name, string svgText) {
            XmlElement root = Parse(svgText);
            Rect frame = Frame(root);
            Vector2 c = frame.center;
            var classFill = new Dictionary<string, string>();
            foreach (XmlNode n in root.GetElementsByTagName("*")) {
                if (n.LocalName != "style") continue;
                foreach (Match m in Regex.Matches(n.InnerText, @"([^{}]+)\{([^}]*)\}")) {
                    string fill = Prop(m.Groups[2].Value, "fill");
                    if (fill == null) continue;
                    // Each selector is stored whole, minus a leading dot, so only a bare selector
                    // such as .a matches a class later. Compound or descendant selectors, which
                    // CSS would apply, never match.
                    foreach (string sel in m.Groups[1].Value.Split(','))
                        classFill[sel.Trim().TrimStart('.')] = fill;
                }
            }
            var result = new List<SVGLayer>();
            foreach (XmlNode n in root.GetElementsByTagName("*")) {
                var e = (XmlElement)n;
                List<List<Vector2>> contours;
                if (e.LocalName == "polygon" || e.LocalName == "polyline") {
                    var p = Numbers(e.GetAttribute("points"));
                    var pts = new List<Vector2>();
                    for (int i = 0; i + 1 < p.Count; i += 2) pts.Add(new Vector2(p[i], p[i + 1]));
                    contours = new List<List<Vector2>> { pts };
                } else if (e.LocalName == "rect") {
                    // rx and ry are not read, so rounded rectangles come out with square corners.
                    float x = Attr(e, "x"), y = Attr(e, "y"), w = Attr(e, "width"), h = Attr(e, "height");
                    contours = new List<List<Vector2>> { new List<Vector2> {
                        new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h) } };
                } else if (e.LocalName == "path") {
                    contours = ParsePath(e.GetAttribute("d"));
                } else {
                    continue;
                }
                var verts = new List<Vector2>();
                var tris = new List<int>();
                // Each subpath is triangulated and filled on its own. A subpath that SVG's
                // fill-rule would cut out as a hole is therefore drawn filled over the outer
                // shape.
                foreach (var contour in contours) {
                    var local = new List<Vector2>();
                    foreach (var p in contour) {
                        var q = new Vector2(p.x - c.x, c.y - p.y);
                        if (local.Count == 0 || local[local.Count - 1] != q) local.Add(q);
                    }
                    if (local.Count > 1 && local[0] == local[local.Count - 1]) local.RemoveAt(local.Count - 1);
                    if (local.Count < 3) continue;
                    Triangulate(local, verts.Count, tris);
                    verts.AddRange(local);
                }
                string[] classes = e.GetAttribute("class").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string cls = classes.Length > 0 ? classes[0] : "";
                foreach (string k in classes) if (classFill.ContainsKey(k)) { cls = k; break; }
                var shape = new SVGShape {
                    fill = new SVGFill { className = cls, id = e.GetAttribute("id"), color = FillOf(e, classFill) },
                    vertices = verts.ToArray(), triangles = tris.ToArray(), bounds = Bounds(verts)
                };
                result.Add(new SVGLayer { shapes = new[] { shape } });
            }
            var asset = new SVGAsset { name = name, svgFile = svgText, layers = result.ToArray() };
            asset.orgLayers = Copy(asset.layers);
            return asset;
        }

        internal static XmlElement Parse(string svgText) {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            var doc = new XmlDocument { XmlResolver = null };
            using (var r = XmlReader.Create(new StringReader(svgText), settings)) doc.Load(r);
            return doc.DocumentElement;
        }

        // The document frame in SVG coordinates: the viewBox, else (0, 0, width, height).
        internal static Rect Frame(XmlElement root) {
            var vb = Numbers(root.GetAttribute("viewBox"));
            if (vb.Count == 4) return new Rect(vb[0], vb[1], vb[2], vb[3]);
            return new Rect(0, 0, Attr(root, "width"), Attr(root, "height"));
        }

        static SVGLayer[] Copy(SVGLayer[] src) {
            var res = new SVGLayer[src.Length];
            for (int i = 0; i < src.Length; i++)
                res[i] = new SVGLayer { shapes = (SVGShape[])src[i].shapes?.Clone() };
            return res;
        }

        static string Prop(string css, string key) {
            Match m = Regex.Match(css, @"(?:^|;)\s*" + key + @"\s*:\s*([^;]+)");
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        // SVG precedence: style attribute, then class rule, then fill attribute, then the parent's fill; black by default.
        static Color32 FillOf(XmlElement e, Dictionary<string, string> classFill) {
            for (XmlNode n = e; n is XmlElement el; n = n.ParentNode) {
                string f = Prop(el.GetAttribute("style"), "fill");
                if (f == null)
                    foreach (string k in el.GetAttribute("class").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        if (classFill.TryGetValue(k, out f)) break;
                if (f == null && el.HasAttribute("fill")) f = el.GetAttribute("fill").Trim();
                if (f == null) continue;
                if (f == "none") return new Color32(0, 0, 0, 0);
                Color col;
                // ColorUtility reads only hex and a set of colour names. Values SVG allows, such
                // as rgb(...) or url(#gradient), give opaque black here.
                return ColorUtility.TryParseHtmlString(f, out col) ? (Color32)col : new Color32(0, 0, 0, 255);
            }
            return new Color32(0, 0, 0, 255);
        }

        static List<float> Numbers(string s) {
            var res = new List<float>();
            foreach (Match m in Num.Matches(s ?? "")) res.Add(float.Parse(m.Value, CultureInfo.InvariantCulture));
            return res;
        }

        static float Attr(XmlElement e, string key) {
            // Only the first number is kept, so a unit such as % or em is dropped: 50% reads as 50
            // user units, unlike SVG.
            var n = Numbers(e.GetAttribute(key));
            return n.Count > 0 ? n[0] : 0f;
        }

        static Rect Bounds(List<Vector2> pts) {
            if (pts.Count == 0) return new Rect();
            Vector2 lo = pts[0], hi = pts[0];
            foreach (var p in pts) { lo = Vector2.Min(lo, p); hi = Vector2.Max(hi, p); }
            return Rect.MinMaxRect(lo.x, lo.y, hi.x, hi.y);
        }

        // Path data with M/L/H/V/C/S/Z, absolute and relative; cubics are flattened into 8 segments.
        static List<List<Vector2>> ParsePath(string d) {
            var res = new List<List<Vector2>>();
            List<Vector2> cur = null;
            MatchCollection tok = PathTok.Matches(d ?? "");
            int i = 0;
            char cmd = ' ';
            bool lastCubic = false;
            Vector2 p = Vector2.zero, start = p, ctrl = p;
            Func<float> num = () => float.Parse(tok[i++].Value, CultureInfo.InvariantCulture);
            Action<Vector2> add = q => {
                if (cur == null) { cur = new List<Vector2> { p }; res.Add(cur); }
                cur.Add(q);
                p = q;
            };
            while (i < tok.Count) {
                if (char.IsLetter(tok[i].Value[0])) cmd = tok[i++].Value[0];
                else if (cmd == 'M') cmd = 'L';
                else if (cmd == 'm') cmd = 'l';
                else if (cmd == ' ' || cmd == 'Z' || cmd == 'z') throw new FormatException("Bad path data: " + d);
                bool rel = char.IsLower(cmd);
                Vector2 o = rel ? p : Vector2.zero;
                char u = char.ToUpperInvariant(cmd);
                bool cubic = false;
                switch (u) {
                    case 'M':
                        p = start = o + new Vector2(num(), num());
                        cur = new List<Vector2> { p };
                        res.Add(cur);
                        break;
                    case 'L': add(o + new Vector2(num(), num())); break;
                    case 'H': add(new Vector2(o.x + num(), p.y)); break;
                    case 'V': add(new Vector2(p.x, o.y + num())); break;
                    case 'C':
                    case 'S':
                        Vector2 p0 = p;
                        Vector2 c1 = u == 'C' ? o + new Vector2(num(), num()) : (lastCubic ? 2 * p0 - ctrl : p0);
                        Vector2 c2 = o + new Vector2(num(), num());
                        Vector2 e = o + new Vector2(num(), num());
                        for (int k = 1; k <= 8; k++) {
                            float t = k / 8f, s = 1 - t;
                            add(s * s * s * p0 + 3 * s * s * t * c1 + 3 * s * t * t * c2 + t * t * t * e);
                        }
                        ctrl = c2;
                        cubic = true;
                        break;
                    case 'Z':
                        p = start;
                        cur = null;
                        break;
                    // Quadratic (Q, T) and arc (A) commands are valid in SVG path data, but here
                    // they stop the whole Load with this exception.
                    default: throw new FormatException("Unsupported path command '" + cmd + "' in: " + d);
                }
                lastCubic = cubic;
            }
            return res;
        }

        static float Cross(Vector2 a, Vector2 b, Vector2 c) {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        // Ear clipping of one simple contour; indices are offset by 'first' into the shape's vertices.
        static void Triangulate(List<Vector2> pts, int first, List<int> tris) {
            var idx = new List<int>();
            for (int i = 0; i < pts.Count; i++) idx.Add(i);
            float area = 0;
            for (int i = 0; i < pts.Count; i++) area += Cross(Vector2.zero, pts[i], pts[(i + 1) % pts.Count]);
            if (area < 0) idx.Reverse();
            while (idx.Count > 3) {
                int n = idx.Count;
                bool clipped = false;
                for (int i = 0; i < n && !clipped; i++) {
                    int ia = idx[(i + n - 1) % n], ib = idx[i], ic = idx[(i + 1) % n];
                    Vector2 a = pts[ia], b = pts[ib], c = pts[ic];
                    float cr = Cross(a, b, c);
                    if (Math.Abs(cr) < 1e-6f) { idx.RemoveAt(i); clipped = true; continue; }
                    if (cr < 0) continue;
                    bool ear = true;
                    foreach (int k in idx) {
                        Vector2 q = pts[k];
                        if (q == a || q == b || q == c) continue;
                        if (Cross(a, b, q) >= 0 && Cross(b, c, q) >= 0 && Cross(c, a, q) >= 0) { ear = false; break; }
                    }
                    if (!ear) continue;
                    tris.Add(first + ia); tris.Add(first + ib); tris.Add(first + ic);
                    idx.RemoveAt(i);
                    clipped = true;
                }
                if (!clipped) break;
            }
            // The last triangle, or a fan over what a self-intersecting contour left.
            for (int i = 1; i + 1 < idx.Count; i++) {
                if (Math.Abs(Cross(pts[idx[0]], pts[idx[i]], pts[idx[i + 1]])) < 1e-6f) continue;
                tris.Add(first + idx[0]); tris.Add(first + idx[i]); tris.Add(first + idx[i + 1]);
            }
        }
    }
}
