// Stand-in for the ToastPlugin's ToastHelper (not the plug-in's code): records and logs each toast.
using System.Collections.Generic;
using UnityEngine;

namespace ToastPlugin {
    public static class ToastHelper {
        public static readonly List<string> Texts = new List<string>();
        public static string LastText { get { return Texts.Count > 0 ? Texts[Texts.Count - 1] : null; } }
        static ToastHelper() { EngineHost.Resetting += () => Texts.Clear(); }

        public static void ShowToast(string text, bool isLong) {
            Texts.Add(text);
            Debug.Log("Toast: " + text);
        }
    }
}
