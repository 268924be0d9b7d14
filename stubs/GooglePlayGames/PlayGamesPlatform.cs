// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform (not the plugin's code): sign-in always succeeds; saved games are files.
using System;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames {
    public class PlayGamesPlatform {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public ISavedGameClient SavedGame { get; } = new FileSavedGameClient();

        public void Authenticate(Action<bool> callback) {
            callback(true);
        }
    }
}
