/*
 * Holds saved game state as one JSON-mapped object and builds it from three input forms: plain
 * JSON text, compressed text or encrypted bytes. Each factory ends in the same Newtonsoft call
 * with GameDataType.Converter.Settings and differs only in how it first turns its input into JSON
 * text.
 */
namespace GameDataType
{
    using System;
    using System.Text;
    using Newtonsoft.Json;
    using UnityEngine;

    public class GameData
    {
        [JsonProperty("isLaunched")]
        public bool IsLaunched { get; set; }

        [JsonProperty("isShowPrologue")]
        public bool IsShowPrologue { get; set; }

        [JsonProperty("isShowEpilogue")]
        public bool IsShowEpilogue { get; set; }

        [JsonProperty("isShowHowToPlay")]
        public bool IsShowHowToPlay { get; set; }

        [JsonProperty("isRated")]
        public string IsRated { get; set; }

        [JsonProperty("isLoadCloudData")]
        public bool IsLoadCloudData { get; set; }

        /// <summary>
        /// Nullable, so a missing or null key stays null and can be told apart from an explicit
        /// false.
        /// </summary>
        [JsonProperty("isShowTutorial")]
        public bool? IsShowTutorial { get; set; }

        [JsonProperty("isShowCustomPaletteTutorial")]
        public bool? IsShowCustomPaletteTutorial { get; set; }

        [JsonProperty("lastStage")]
        public int LastStage { get; set; }

        [JsonProperty("lastMode")]
        public string LastMode { get; set; }

        [JsonProperty("thumbnailName")]
        public ThumbnailName ThumbnailName { get; set; }

        [JsonProperty("thumbnailSize")]
        public ThumbnailSize ThumbnailSize { get; set; }

        [JsonProperty("settings")]
        public Settings Settings { get; set; }

        [JsonProperty("games")]
        public Game[] Games { get; set; }

        [JsonProperty("palettes")]
        public Palette[] Palettes { get; set; }

        public static GameData FromJson(string json) => JsonConvert.DeserializeObject<GameData>(json, GameDataType.Converter.Settings);

        /// <summary>
        /// The argument goes through CompressUtils.DecompressText first, and only that result is
        /// parsed as JSON.
        /// </summary>
        public static GameData FromCompressJson(string json) => JsonConvert.DeserializeObject<GameData>(CompressUtils.DecompressText(json), GameDataType.Converter.Settings);

        /// <summary>
        /// Bytes are read as ASCII text, so any byte above 127 becomes '?', and that text goes to
        /// EncryptUtils.Decrypt before parsing.
        /// </summary>
        public static GameData FromEncryptJson(byte[] json) => JsonConvert.DeserializeObject<GameData>(EncryptUtils.Decrypt(Encoding.ASCII.GetString(json)), GameDataType.Converter.Settings);
    }
}
