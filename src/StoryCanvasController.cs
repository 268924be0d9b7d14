/*
 * Builds and updates a horizontal row of story cards, one for each game whose story in the system
 * language is not blank. Init does this in one frame, while InitAsync adds one card per frame and
 * calls back once the content width is set. Both hide the canvas and cache the ScrollSnap first. A
 * card shows its text only after that game's coloring is completed; until then its lock image
 * shows and the text is empty. Refresh reapplies this to the existing cards without adding any.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StoryCanvasController : MonoBehaviour
{
    ScrollSnap storySnap;

    public void Init()
    {
        GetComponent<Canvas>().enabled = false;
        GameObject storyScrollView = transform.Find("StoryScrollView").gameObject;
        storySnap = storyScrollView.GetComponent<ScrollSnap>();
        _AddStory();
    }

    public void InitAsync(System.Action callback)
    {
        GetComponent<Canvas>().enabled = false;
        GameObject storyScrollView = transform.Find("StoryScrollView").gameObject;
        storySnap = storyScrollView.GetComponent<ScrollSnap>();
        // callback runs only after the coroutine has built every card and sized the content.
        StartCoroutine(AddStory(() =>
        {
            callback();
        }));
    }

    public void Refresh()
    {
        // Child i is read as game i + 8, so the cards are expected to line up with the games from
        // index 8 on.
        GameObject content = GameObject.Find("StoryContent");
        for(int i = 0; i < content.transform.childCount; i++)
        {
            // A blank or whitespace-only story skips the lock branch, so that card shows unlocked
            // with the blank text.
            string story = GameHelper.gameData.Games[i + 8].Story[AppContext.GetSystemLanguage()];
            if (story.Trim().Length > 0 && !GameHelper.gameData.Games[i + 8].Asset.Coloring.IsCompleted)
            {
                content.transform.GetChild(i).transform.Find("Lock").GetComponent<Image>().enabled = true;
                content.transform.GetChild(i).transform.Find("Text").GetComponent<Text>().text = "";
            }
            else
            {
                content.transform.GetChild(i).transform.Find("Lock").GetComponent<Image>().enabled = false;
                content.transform.GetChild(i).transform.Find("Text").GetComponent<Text>().text = story;
            }
        }
    }

    IEnumerator AddStory(System.Action callback)
    {
        GameObject content = GameObject.Find("StoryContent");
        // Content width is later set to 1705 per card; games skipped for a blank story get none.
        GameDataType.Game[] games = GameHelper.gameData.Games;

        GameObject prefab = (GameObject)Resources.Load("StoryText");

        for (int i = 0; i < games.Length; i++)
        {
            string story = GameHelper.gameData.Games[i].Story[AppContext.GetSystemLanguage()];
            if (story.Trim().Length > 0)
            {
                // Passing false keeps the prefab's local transform under the content, so each card
                // takes the content's layout.
                GameObject go = Instantiate(prefab, content.transform, false);
                if (story.Trim().Length > 0 && !GameHelper.gameData.Games[i].Asset.Coloring.IsCompleted)
                {
                    go.transform.Find("Lock").GetComponent<Image>().enabled = true;
                    go.transform.Find("Text").GetComponent<Text>().text = "";
                }
                else
                {
                    go.transform.Find("Lock").GetComponent<Image>().enabled = false;
                    go.transform.Find("Text").GetComponent<Text>().text = story;
                }
                // Yielding after each created card adds one card per frame; games with blank
                // stories add no frame.
                yield return null;
            }
        }
        ((RectTransform)content.transform).SetSize(new Vector2(content.transform.childCount * 1705, 0));
        callback();
    }

    void _AddStory()
    {
        GameObject content = GameObject.Find("StoryContent");
        GameDataType.Game[] games = GameHelper.gameData.Games;

        GameObject prefab = (GameObject)Resources.Load("StoryText");

        for (int i = 0; i < games.Length; i++)
        {
            string story = GameHelper.gameData.Games[i].Story[AppContext.GetSystemLanguage()];
            if (story.Trim().Length > 0)
            {
                GameObject go = Instantiate(prefab, content.transform, false);
                if (story.Trim().Length > 0 && !GameHelper.gameData.Games[i].Asset.Coloring.IsCompleted)
                {
                    go.transform.Find("Lock").GetComponent<Image>().enabled = true;
                    go.transform.Find("Text").GetComponent<Text>().text = "";
                }
                else
                {
                    go.transform.Find("Lock").GetComponent<Image>().enabled = false;
                    go.transform.Find("Text").GetComponent<Text>().text = story;
                }
            }
        }

        ((RectTransform)content.transform).SetSize(new Vector2(content.transform.childCount * 1705, 0));
    }

    /// <summary>
    /// Scrolls the snap view to the card of AppContext.currentGameIdx (games from 8 on have cards).
    /// </summary>
    void SetStory()
    {
        // Example: currentGameIdx 10 scrolls to card 2, and any index below 8 scrolls to card 0.
        storySnap.MoveToIndex(Mathf.Max(0, AppContext.currentGameIdx - 8));
    }
}
