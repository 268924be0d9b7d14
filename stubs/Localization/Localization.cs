// Stand-in for GameToolkit's Localization settings object (not the library's code): holds the current language, English by default.
using UnityEngine;

namespace GameToolkit.Localization {
    public class Localization {
        static Localization instance;
        public static Localization Instance { get { return instance ?? (instance = new Localization()); } }
        static Localization() { EngineHost.Resetting += () => instance = null; }

        public SystemLanguage CurrentLanguage { get; set; } = SystemLanguage.English;
    }
}
