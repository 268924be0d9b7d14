using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GameDataType;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

public static class GameHelper {
    public static GameData gameData;

    private const string CloudFileName = "game_data";
    private static readonly string[] languages = { "en_US", "ko_KR", "ja_JP" };

    // The saved file (plain JSON, as WriteJsonData writes it) when there is one, else the bundled data.
    public static void LoadGameData() {
        string path = Path.Combine(Application.persistentDataPath, AppContext.gameDataPath);
        gameData = GameData.FromJson(File.Exists(path) ? File.ReadAllText(path) : BundledJson());
        SetDefaults(gameData);
    }

    private static string BundledJson() {
        return Resources.Load<TextAsset>(AppContext.resGameData).text;
    }

    // Data from an older version or from the cloud may lack fields the scripts read.
    private static void SetDefaults(GameData data) {
        data.IsRated = data.IsRated ?? "no";
        data.LastMode = data.LastMode ?? "coloring";
        data.ThumbnailName = data.ThumbnailName ?? new ThumbnailName { Coloring = "coloring", Custom = "custom" };
        data.ThumbnailSize = data.ThumbnailSize ?? new ThumbnailSize { Width = 512, Height = 512 };
        data.Settings = data.Settings ?? new Settings { Sound = true };
        data.Settings.Bgm = data.Settings.Bgm ?? new Dictionary<string, bool>();
        for (int i = 1; i <= 3; i++) {
            if (!data.Settings.Bgm.ContainsKey("bgm" + i)) data.Settings.Bgm["bgm" + i] = true;
        }
        data.Settings.SelectedBgm = data.Settings.SelectedBgm ?? "bgm1";
        data.Games = data.Games ?? GameData.FromJson(BundledJson()).Games;
        foreach (Game game in data.Games) {
            game.Asset = game.Asset ?? new Asset();
            game.Asset.Coloring = game.Asset.Coloring ?? new AssetItem();
            game.Asset.Custom = game.Asset.Custom ?? new AssetItem();
            game.Asset.Coloring.CompletedShape = game.Asset.Coloring.CompletedShape ?? new Dictionary<string, string>();
            game.Asset.Custom.CompletedShape = game.Asset.Custom.CompletedShape ?? new Dictionary<string, string>();
            game.Story = game.Story ?? new Dictionary<string, string>();
            foreach (string lang in languages) {
                if (!game.Story.ContainsKey(lang)) game.Story[lang] = "";
            }
        }
        List<Palette> palettes = (data.Palettes ?? new Palette[0]).ToList();
        while (palettes.Count < data.Games.Length) palettes.Add(new Palette { TotalLength = 8 });
        foreach (Palette palette in palettes) {
            palette.Colors = palette.Colors ?? new Dictionary<string, string>();
        }
        data.Palettes = palettes.ToArray();
    }

    public static void WriteJsonData(string path, string json) {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, json);
    }

    // Saves locally, then commits the same JSON to the Play Games saved game.
    public static void WriteCloudData(string path, string json, Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
        WriteJsonData(path, json);
        ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
        client.OpenWithAutomaticConflictResolution(CloudFileName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, metadata) => {
            if (status != SavedGameRequestStatus.Success) {
                callback(status, metadata);
                return;
            }
            SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder().Build();
            client.CommitUpdate(metadata, update, Encoding.UTF8.GetBytes(json), callback);
        });
    }

    // Bytes are null when the save could not be reached, empty when nothing was saved yet.
    public static void LoadCloudGameData(Action<string, SavedGameRequestStatus, byte[]> callback) {
        PlayGameServiceHelper.Init(success => {
            if (!success) {
                callback(CloudFileName, SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
            client.OpenWithAutomaticConflictResolution(CloudFileName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, metadata) => {
                if (status != SavedGameRequestStatus.Success) {
                    callback(CloudFileName, status, null);
                    return;
                }
                client.ReadBinaryData(metadata, (readStatus, bytes) => {
                    callback(metadata.Filename, readStatus, readStatus == SavedGameRequestStatus.Success ? bytes : null);
                });
            });
        });
    }

    public static int GetNumOfCompletedGame() {
        return gameData.Games.Count(game => game.Asset.Coloring.IsCompleted);
    }

    public static bool IsCompletedGame() {
        return GetNumOfCompletedGame() == gameData.Games.Length;
    }

    // Unset counts as on.
    public static bool IsPressAndHold() {
        return gameData.Settings.PressAndHold != false;
    }

    public static void OpenReviewPage() {
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }
}
