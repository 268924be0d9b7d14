/*
 * Shows a load bar while the LaunchView scene loads in the background. Awake keeps the named
 * canvases alive across scene changes. Start loads the saved game data and then runs the
 * coroutine, which holds scene activation until the bar has animated to full.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.ProceduralImage;

public class SplashScreen : MonoBehaviour
{
    private AsyncOperation _op;
    public ProceduralImage loadBar;
    
    private void Awake() {
        DOTween.SetTweensCapacity(250, 125);
        DontDestroyOnLoad(GameObject.Find("EndCanvas"));
        DontDestroyOnLoad(GameObject.Find("RateCanvas"));
        DontDestroyOnLoad(GameObject.Find("SyncCanvas"));
        DontDestroyOnLoad(GameObject.Find("HowToPlayCanvas"));
        DontDestroyOnLoad(GameObject.Find("EpilogueCanvas"));
        DontDestroyOnLoad(GameObject.Find("PrologueCanvas"));
        DontDestroyOnLoad(GameObject.Find("Curtain"));
        DontDestroyOnLoad(GameObject.Find("GameStoryView"));
        DontDestroyOnLoad(GameObject.Find("PopupCanvas"));
        DontDestroyOnLoad(GameObject.Find("Tutorial"));
    }

    private void Start()
    {
        GameHelper.LoadGameData();

        StartCoroutine(PreLoadScene());
    }

    private IEnumerator PreLoadScene()
    {
        yield return null;

       _op = SceneManager.LoadSceneAsync("LaunchView");
        
        // Holds the loaded scene back; isDone stays false until activation is allowed, which keeps
        // the loop below running.
        _op.allowSceneActivation = false;
        var timer = 0.0f;
        
        var nowAmount = 0.0f;
        var value = 0.0f;

        while (!_op.isDone)
        {
            yield return null;
            timer += Time.deltaTime;

            // Once progress reaches 0.9, the bar eases from the last banked amount toward 1 as
            // timer grows. Lerp clamps t, so value equals 1 only once timer reaches 1, and only
            // then is the scene activated and the bar set to its full 990 width.
            if (_op.progress >= 0.9f)
            {
                // SceneManager.LoadSceneAsync 사용할때는 최대 progress가 0.9이므로 이 if문이 꼭 필요하다.
                value = Mathf.Lerp(nowAmount, 1f, timer);

                if (value == 1f)
                {
                    _op.allowSceneActivation = true;
                    loadBar.GetComponent<RectTransform>().SetWidth(990);
                }
            }
            else
            {
                // Eases toward the current progress. For example, from nowAmount 0.2 toward
                // progress 0.6 at timer 0.5, value is 0.4 and the width is 396. When value reaches
                // progress, the amount is banked and the timer restarts.
                value = Mathf.Lerp(nowAmount, _op.progress, timer);
                loadBar.GetComponent<RectTransform>().SetWidth(value * 990);

                if (value >= _op.progress)
                {
                    nowAmount = value;
                    timer = 0f;
                }
            }
        }
    }
}
