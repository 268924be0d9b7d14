// Stand-in for VoxelBusters' Instagram kit (not the library's code): not installed unless a test sets IsInstalled; shares are recorded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.InstagramKit {
    /// <summary>
    /// With IsInstalled set, a share opens no app here: the content is only logged, listed and
    /// reported successful to the callback before Share returns.
    /// </summary>
    public class StoryContent {
        public string FilePath { get; private set; }
        public bool IsVideo { get; private set; }
        public StoryContent(string filePath, bool isVideo) { FilePath = filePath; IsVideo = isVideo; }
    }

    public static class InstagramKitManager {
        public static bool IsInstalled;
        public static readonly List<StoryContent> Shared = new List<StoryContent>();
        static InstagramKitManager() {
            EngineHost.Resetting += () => { IsInstalled = false; Shared.Clear(); };
        }

        public static bool IsAvailable() { return IsInstalled; }

        public static void Share(StoryContent content, Action<bool, string> callback) {
            if (!IsInstalled) {
                if (callback != null) callback(false, "Instagram is not installed");
                return;
            }
            Shared.Add(content);
            Debug.Log("Instagram story shared: " + content.FilePath);
            if (callback != null) callback(true, null);
        }
    }
}
