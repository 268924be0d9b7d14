/*
 * Tests internet reachability by fetching a public web page in a coroutine, then reports the
 * result through a callback.
 */
using System.Collections;

/// <summary>
/// ネットワーク関連のメソッド群を含むクラスです
/// </summary>
public class NetworkUtils : Singleton<NetworkUtils>
{
    /// <summary>
    /// インターネットに接続出来るかを判定するメソッドです
    /// </summary>
    /// <param name="action">判定結果を受け取るコールバック</param>
    public static IEnumerator checkInternetConnection(System.Action<bool> action)
    {
        UnityEngine.WWW www = new UnityEngine.WWW("https://www.google.com/");
        yield return www;
        // Any request error, including having no connection, is reported as false.
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
    }
}
