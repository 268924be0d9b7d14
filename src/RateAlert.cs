/*
 * Shows a rate prompt when the number of completed games reaches a milestone set by the stored
 * IsRated state, and records the player's answer. Ok sets the state to "done" and opens the review
 * page. Cancel moves it from "no" to "later_0", then "later_1", then "dont_remind", so the prompt
 * can come back twice. Each answer is saved as JSON under the persistent data path before the
 * panel scales out. ShowWhenReady is called from elsewhere, and Start must run first so the
 * buttons have listeners.
 */
using DG.Tweening;
using UnityEngine;

public class RateAlert : MonoBehaviour
{
    void Start()
    {
        // The canvas stays hidden until ShowWhenReady finds the rating condition met.
        GetComponent<Canvas>().enabled = false;

        transform.Find("Panel").Find("Ok").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
        {
            GameHelper.gameData.IsRated = "done";
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
            GameHelper.OpenReviewPage();
            Hide();
        });

        transform.Find("Panel").Find("Cancel").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
        {
            // Any state other than "no" and "later_0" becomes "dont_remind", including a later
            // Cancel.
            if (GameHelper.gameData.IsRated.Equals("no"))
            {
                GameHelper.gameData.IsRated = "later_0";
            }
            else if (GameHelper.gameData.IsRated.Equals("later_0"))
            {
                GameHelper.gameData.IsRated = "later_1";
            }
            else
            {
                GameHelper.gameData.IsRated = "dont_remind";
            }
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
            Hide();
        });
    }

    public void ShowWhenReady()
    {
        if (CheckCondition())
        {
            GetComponent<Canvas>().enabled = true;
            transform.Find("Panel").DOScale(1f, 0.25f).SetEase(Ease.InFlash);
        }
    }

    private void Hide()
    {
        transform.Find("Panel").DOScale(0f, 0.25f).SetEase(Ease.OutFlash).OnComplete(() =>
        {
            GetComponent<Canvas>().enabled = false;
        });
    }

    private bool CheckCondition()
    {
        // Counts are compared with ==, so the prompt opens only if ShowWhenReady runs at that
        // exact count. With 7 games, "later_0" needs 3 completed, because 7 / 2 is integer
        // division. The states "done" and "dont_remind" never match.
        if (GameHelper.gameData.IsRated.Equals("no") && GameHelper.GetNumOfCompletedGame() == 3)
        {
            return true;
        }
        else if (GameHelper.gameData.IsRated.Equals("later_0") && GameHelper.GetNumOfCompletedGame() == GameHelper.gameData.Games.Length / 2)
        {
            return true;
        }
        else if (GameHelper.gameData.IsRated.Equals("later_1") && GameHelper.GetNumOfCompletedGame() == GameHelper.gameData.Games.Length)
        {
            return true;
        }

        return false;
    }
}
