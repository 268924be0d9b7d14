/*
 * Maps a smaller saved info record and its nested thumbnail name and size objects to and from
 * JSON. It reads plain or encrypted input and writes plain JSON. Both directions use
 * Converter.Settings, so reading and writing follow the same date and metadata rules.
 */
namespace InfoDataType
{
    using System;
    using System.Text;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using UnityEngine;

    public class InfoData
    {
        [JsonProperty("isLaunched")]
        public bool IsLaunched { get; set; }

        [JsonProperty("isShowPrologue")]
        public bool IsShowPrologue { get; set; }

        [JsonProperty("isShowHowToPlay")]
        public bool IsShowHowToPlay { get; set; }

        [JsonProperty("isRated")]
        public bool IsRated { get; set; }

        [JsonProperty("lastStage")]
        public int LastStage { get; set; }

        [JsonProperty("thumbnailName")]
        public ThumbnailName ThumbnailName { get; set; }

        [JsonProperty("hintLife")]
        public long HintLife { get; set; }

        [JsonProperty("thumbnailSize")]
        public ThumbnailSize ThumbnailSize { get; set; }

        public static InfoData FromJson(string json) => JsonConvert.DeserializeObject<InfoData>(json, InfoDataType.Converter.Settings);
        /// <summary>
        /// Bytes become ASCII text, go through EncryptUtils.Decrypt, and the result is parsed with
        /// this namespace's settings.
        /// </summary>
        public static InfoData FromEncryptJson(byte[] json) => JsonConvert.DeserializeObject<InfoData>(EncryptUtils.Decrypt(Encoding.ASCII.GetString(json)), InfoDataType.Converter.Settings);
    }

    public class ThumbnailName
    {
        [JsonProperty("normal")]
        public string Normal { get; set; }

        [JsonProperty("custom")]
        public string Custom { get; set; }
    }

    public class ThumbnailSize
    {
        [JsonProperty("width")]
        public long Width { get; set; }

        [JsonProperty("height")]
        public long Height { get; set; }
    }

    public static class Serialize
    {
        /// <summary>
        /// Called as info.ToJson(), and its plain JSON output is the form FromJson reads back.
        /// </summary>
        public static string ToJson(this InfoData self) => JsonConvert.SerializeObject(self, InfoDataType.Converter.Settings);
    }

    internal static class Converter
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter
                {
                    // For DateTime members, date text without an offset is taken as UTC.
                    DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal
                },
            },
        };
    }
}
