using System;
using GooglePlayGames;

public static class PlayGameServiceHelper {
    // Signs in to Play Games; the callback gets whether it succeeded.
    public static void Init(Action<bool> callback) {
        PlayGamesPlatform.Instance.Authenticate(callback);
    }
}
