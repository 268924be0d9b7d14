using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

// UI strings per language, from Resources/strings.json ({ "en_US": { key: text }, ... }).
public static class Localized {
    private static Dictionary<string, Dictionary<string, string>> strings;

    // The text for the system language, else the English text, else the key itself.
    public static string GetString(string key) {
        if (strings == null) {
            strings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Resources.Load<TextAsset>("strings").text);
        }
        Dictionary<string, string> texts;
        string text;
        if (strings.TryGetValue(AppContext.GetSystemLanguage(), out texts) && texts.TryGetValue(key, out text)) {
            return text;
        }
        return strings["en_US"].TryGetValue(key, out text) ? text : key;
    }
}
