using UnityEngine;

public static class ExtensionMethods {
    public static float GetWidth(this RectTransform rt) {
        return rt.rect.width;
    }

    public static float GetHeight(this RectTransform rt) {
        return rt.rect.height;
    }

    public static Vector2 GetSize(this RectTransform rt) {
        return new Vector2(rt.rect.width, rt.rect.height);
    }

    // Grows or shrinks the rect around its pivot to the given size, whatever its anchors.
    public static void SetSize(this RectTransform rt, Vector2 size) {
        rt.sizeDelta = new Vector2(rt.sizeDelta.x + size.x - rt.rect.width, rt.sizeDelta.y + size.y - rt.rect.height);
    }

    public static void SetWidth(this RectTransform rt, float width) {
        rt.SetSize(new Vector2(width, rt.rect.height));
    }

    public static void SetHeight(this RectTransform rt, float height) {
        rt.SetSize(new Vector2(rt.rect.width, height));
    }

    // Moves the rect so that its left edge is at x in the parent's local space.
    public static void SetLeft(this RectTransform rt, float x) {
        Vector3 p = rt.localPosition;
        rt.localPosition = new Vector3(x + rt.pivot.x * rt.rect.width, p.y, p.z);
    }

    // Moves the rect so that its top-left corner is at pos in the parent's local space.
    public static void SetLeftTopPosition(this RectTransform rt, Vector2 pos) {
        rt.localPosition = new Vector3(pos.x + rt.pivot.x * rt.rect.width, pos.y - (1f - rt.pivot.y) * rt.rect.height, rt.localPosition.z);
    }

    // A descendant with the given name, searched depth first, inactive ones included.
    public static GameObject FindObject(this GameObject parent, string name) {
        Transform t = parent.transform;
        for (int i = 0; i < t.childCount; i++) {
            GameObject child = t.GetChild(i).gameObject;
            if (child.name == name) return child;
            GameObject found = child.FindObject(name);
            if (found != null) return found;
        }
        return null;
    }

    public static bool CompareRGB(this Color32 a, Color32 b) {
        return a.r == b.r && a.g == b.g && a.b == b.b;
    }
}
