// Stand-in for Google Play Games' saved-games API (GooglePlayGames.BasicApi.SavedGame, not the plugin's code): saves are files under persistentDataPath/SavedGames.
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi {
    /// <summary>
    /// Each save is kept here as one local file under its name. The data source and conflict
    /// strategy change nothing, no sign-in is checked and no conflict can arise. The enums list
    /// only a few of the plugin's values.
    /// </summary>
    public enum DataSource {
        ReadCacheOrNetwork
    }
}

namespace GooglePlayGames.BasicApi.SavedGame {
    public enum SavedGameRequestStatus {
        Success = 1,
        InternalError = -2,
        AuthenticationError = -3,
        BadInputError = -4
    }

    public enum ConflictResolutionStrategy {
        UseLongestPlaytime
    }

    public interface ISavedGameMetadata {
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate {
        public class Builder {
            public SavedGameMetadataUpdate Build() {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }

    internal class FileSavedGameMetadata : ISavedGameMetadata {
        public string Filename { get; set; }
    }

    internal class FileSavedGameClient : ISavedGameClient {
        private static string PathOf(string filename) {
            return Path.Combine(Application.persistentDataPath, "SavedGames", filename);
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback) {
            if (string.IsNullOrEmpty(filename)) {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, new FileSavedGameMetadata { Filename = filename });
        }

        /// <summary>
        /// updateForMetadata is ignored here. The plugin applies the update's description, cover
        /// image and played time to the save.
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
            // A save that cannot be written is reported by its status, as the service does.
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(metadata.Filename)));
                File.WriteAllBytes(PathOf(metadata.Filename), updatedBinaryData);
            } catch (IOException) {
                callback(SavedGameRequestStatus.InternalError, metadata);
                return;
            }
            callback(SavedGameRequestStatus.Success, metadata);
        }

        // A save that was never committed reads as empty data, as a freshly opened one does.
        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback) {
            string path = PathOf(metadata.Filename);
            completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
        }
    }
}
