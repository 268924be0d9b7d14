// Stand-in for EasyMobile's NativeUI and Sharing (not the library's code): alerts are answered by the host or a test; shares are recorded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EasyMobile {
    /// <summary>
    /// Nothing is drawn on screen here: ShowTwoButtonAlert only logs the title and message, and
    /// OnComplete fires from Answer rather than from a native dialog. ShareImage opens no share
    /// sheet.
    /// </summary>
    public class AlertPopup {
        public event Action<int> OnComplete;
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string[] Buttons { get; private set; }
        public bool IsShowing { get; private set; }

        internal AlertPopup(string title, string message, string[] buttons) {
            Title = title; Message = message; Buttons = buttons; IsShowing = true;
        }

        // Stand-in only: the user taps button index `button` (0 = first).
        public void Answer(int button) {
            if (!IsShowing) throw new InvalidOperationException("Alert already answered");
            if (button < 0 || button >= Buttons.Length) throw new ArgumentOutOfRangeException("button");
            IsShowing = false;
            if (OnComplete != null) OnComplete(button);
        }
    }

    public static class NativeUI {
        public static AlertPopup LastAlert { get; private set; }
        static NativeUI() { EngineHost.Resetting += () => LastAlert = null; }

        public static AlertPopup ShowTwoButtonAlert(string title, string message, string button1, string button2) {
            LastAlert = new AlertPopup(title, message, new[] { button1, button2 });
            Debug.Log("Alert: " + title + ": " + message);
            return LastAlert;
        }
    }

    public static class Sharing {
        public static readonly List<string> SharedImagePaths = new List<string>();
        public static string LastMessage { get; private set; }
        static Sharing() {
            EngineHost.Resetting += () => { SharedImagePaths.Clear(); LastMessage = null; };
        }

        public static void ShareImage(string imagePath, string message, string subject = "") {
            SharedImagePaths.Add(imagePath);
            LastMessage = message;
        }
    }
}
