/*
 * Runs the stage selection screen. On wake it makes sure the saved game data is loaded and starts
 * loading the GameView scene in the background with activation held back. On start it connects the
 * stage and story scroll views, the navigation buttons and the end, prologue, epilogue and
 * tutorial overlays to that data. AppContext.currentGameIdx is the shared cursor: scroll and
 * button handlers move it, and SetStoryText or SetStory redraw the labels and icons from the game
 * entry it points at. A LAUNCH event releases the preloaded scene, and the game data is saved when
 * the epilogue is first shown and on quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PaintCraftPro.SVGImporter;
using pEventBus;
using ColoringBelvinix;
using ColoringBelvinix.Event;
using SVGImporter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Receives SelectViewEvent from the event bus through OnEvent once Start has registered it, and
/// unregisters in OnDestroy.
/// </summary>
public class SelectViewController : MonoBehaviour, IEventReceiver<SelectViewEvent>
{
    /// <summary>
    /// Label showing the stage number, computed as currentGameIdx + 1 - 8 before formatting with
    /// ToRomanNumber.
    /// </summary>
    Text stageText;
    /// <summary>
    /// Horizontal scroll view for stages; its index is used directly as the game index.
    /// </summary>
    ScrollSnap snap;
    /// <summary>
    /// Scroll view for stories, whose index is the game index minus 8, floored at 0.
    /// </summary>
    ScrollSnap storySnap;
    /// <summary>
    /// Pending load of GameView, assigned one frame after Awake and activated only by
    /// MoveToGameView.
    /// </summary>
    AsyncOperation _gameViewOp;
    /// <summary>
    /// Becomes true after the first deferred story move in ShowStory, so later openings move
    /// immediately.
    /// </summary>
    bool _isStoryInit = false;

    /// <summary>
    /// Set at the end of Start; until then OnApplicationQuit skips saving.
    /// </summary>
    private bool _isInit = false;
  
    void Awake()
    {
        // Game data may already be in memory when returning from another scene, so it is loaded
        // only when missing.
        if (GameHelper.gameData == null)
        {
            GameHelper.LoadGameData();
        }

        StartCoroutine(PreLoadScene());

        stageText = GameObject.Find("StageText").GetComponent<Text>();
        // Uses whatever currentGameIdx holds before Start resets it to LastStage; SetGameStage
        // later rewrites this text.
        stageText.text = (AppContext.currentGameIdx + 1 - 8).ToRomanNumber();
    }
    
    void Start()
    {
        
        GameObject.Find("StageModeButtonHandler").GetComponent<StageModeButtonHandler>().SwitchPosition();

        GameObject.Find("NavigationCanvas").GetComponent<Canvas>().worldCamera = null;

        // The story and stage canvases are initialised and kept across scene loads only when the
        // active scene is not named SelectView.
        if (!SceneManager.GetActiveScene().name.Equals("SelectView"))
        {
            GameObject.Find("StoryCanvas").GetComponent<StoryCanvasController>().Init();
            GameObject.Find("StageCanvas").GetComponent<StageCanvasController>().Init();
            DontDestroyOnLoad(GameObject.Find("StoryCanvas"));
            DontDestroyOnLoad(GameObject.Find("StageCanvas"));
        }

        GameObject.Find("StageCanvas").GetComponent<StageCanvasController>().ChangeMode(GameHelper.gameData.LastMode, () =>
        {

        });
        GameObject.Find("StageCanvas").GetComponent<Canvas>().enabled = true;
        GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = true;
        
        // Restores the cursor to the saved stage before anything below reads currentGameIdx.
        AppContext.currentGameIdx = GameHelper.gameData.LastStage;
        // currentScene still holds the previous scene here, so the rating prompt appears only
        // after returning from GameView. The assignment below overwrites it, so this check must
        // stay above it.
        if (AppContext.currentScene.Equals("GameView"))
        {
            // The rating prompt is opened 0.1 seconds later through the timer rather than at once.
            Timer.Register(0.1f, () =>
            {
                GameObject.Find("RateCanvas").GetComponent<RateAlert>().ShowWhenReady();
            });
        }

        AppContext.currentScene = SceneManager.GetActiveScene().name;

        // Registration happens after the scene bookkeeping, so LAUNCH events are only handled from
        // here on.
        EventBus.Register(this);
        GameObject.Find("Curtain").GetComponent<Canvas>().enabled = false;

        snap = GameObject.Find("StageScrollView").GetComponent<ScrollSnap>();
        // Stage changes by dragging are handled when the drag is released.
        snap.onRelease.AddListener(OnEndScroll);
        
        storySnap = GameObject.Find("StoryScrollView").GetComponent<ScrollSnap>();
        storySnap.onLerpComplete.AddListener(OnStoryEndScroll);

        var btnPrev = GameObject.Find("btn_prev").GetComponent<Button>();
        var btnNext = GameObject.Find("btn_next").GetComponent<Button>();
        var btnReview = GameObject.Find("btn_review").GetComponent<Button>();
        var btnEnd = GameObject.Find("btn_end_yes").GetComponent<Button>();
        var btnEndNo = GameObject.Find("btn_end_no").GetComponent<Button>();
        btnReview.onClick.AddListener(() =>
        {
            Timer.Register(0.2f, () =>
            {
                OnDismissEndModal();
            });
            GameHelper.OpenReviewPage();
        });

        btnEnd.onClick.AddListener(End);

        btnEndNo.onClick.AddListener(OnDismissEndModal);

        btnPrev.onClick.AddListener(OnPrevClick);
        btnNext.onClick.AddListener(OnNextClick);

        GameObject.Find("btn_show_story").GetComponent<Button>().onClick.AddListener(ShowStory);
        GameObject.Find("btn_close_story").GetComponent<Button>().onClick.AddListener(OnDismissStoryModal);

        var btnPrevStory = GameObject.Find("btn_prev_story").GetComponent<Button>();
        var btnNextStory = GameObject.Find("btn_next_story").GetComponent<Button>();
        btnPrevStory.onClick.AddListener(OnPrevStoryClick);
        btnNextStory.onClick.AddListener(OnNextStoryClick);

        // The prologue opens while IsShowPrologue is false; this method does not change that flag.
        if (!GameHelper.gameData.IsShowPrologue)
        {
            // 프롤로그 보여주기
            GameObject.Find("PrologueCanvas").GetComponent<Epilogue>().Show();
        }

        // Completing the game makes the epilogue button visible (alpha 1) and clickable; otherwise
        // it is transparent and disabled.
        if (GameHelper.IsCompletedGame())
        {
            GameObject.Find("txt_epilogue").GetComponent<Image>().color = new Color(1, 1, 1, 1);
            GameObject.Find("txt_epilogue").GetComponent<Button>().enabled = true;
            // The epilogue opens automatically only once: the flag is set and written to disk
            // immediately so it survives a crash or kill.
            if (!GameHelper.gameData.IsShowEpilogue)
            {
                GameObject epilogueView = GameObject.Find("EpilogueCanvas");
                epilogueView.GetComponent<Epilogue>().Show();
                GameHelper.gameData.IsShowEpilogue = true;
                GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
            }
        }
        else
        {
            GameObject.Find("txt_epilogue").GetComponent<Image>().color = new Color(1, 1, 1, 0);
            GameObject.Find("txt_epilogue").GetComponent<Button>().enabled = false;
        }

        SetGameStage();
        SetStory();
        GameObject.Find("StoryCanvas").GetComponent<StoryCanvasController>().Refresh();
        
        _isInit = true;
        
        // The tutorial needs IsRated to be the string "no", at least one completed game, and
        // IsShowTutorial either unset or false.
        if (GameHelper.gameData.IsRated.Equals("no") && GameHelper.GetNumOfCompletedGame() >= 1 &&
            (GameHelper.gameData.IsShowTutorial == null || GameHelper.gameData.IsShowTutorial == false))
        {
            GameObject.Find("Tutorial").GetComponent<Tutorial>().Show();
        }

        InitSound();
    }

    private void Update()
    {
        // Android back key handle
        if (Application.platform == RuntimePlatform.Android && AppContext.isLaunched && !AppContext.isShowSettings &&
            Input.GetKeyUp(KeyCode.Escape))
        {
            // On Android, each back key release toggles the end dialog, but only after launch and
            // while settings are not open.
            if (!GameObject.Find("EndCanvas").GetComponent<EndCanvasController>().IsShow())
            {
                GameObject.Find("EndCanvas").GetComponent<EndCanvasController>().Show();
            }
            else
            {
                GameObject.Find("EndCanvas").GetComponent<EndCanvasController>().Close();
            }
        }
    }

    private void OnDestroy()
    {
        EventBus.UnRegister(this);
    }

    private void OnApplicationQuit()
    {
        // Prevents writing data from a screen that never finished Start.
        if (!_isInit)
        {
            return;
        }
        GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
    }

    public void OnEvent(SelectViewEvent e)
    {
        // LAUNCH is the only state handled; any other state is ignored.
        switch (e.state)
        {
            case SelectViewEvent.LAUNCH:
                MoveToGameView();
                break;
        }
    }

    /// <summary>
    /// Resets the cursor to the saved stage and redraws the stage position; an empty story text in
    /// the system language shows the star icon instead of the story button.
    /// </summary>
    public void RefreshView()
    {
        AppContext.currentGameIdx = GameHelper.gameData.LastStage;
        SetGameStage();
        if (GameHelper.gameData.Games[AppContext.currentGameIdx].Story[AppContext.GetSystemLanguage()].Length == 0)
        {
            GameObject.Find("ico_stage_number").transform.Find("star").GetComponent<Image>().enabled = true;
            GameObject.Find("btn_show_story").GetComponent<Image>().enabled = false;
        }
        else
        {
            GameObject.Find("ico_stage_number").transform.Find("star").GetComponent<Image>().enabled = false;
            GameObject.Find("btn_show_story").GetComponent<Image>().enabled = true;
        }
    }

    void InitSound()
    {
        if (!GameHelper.gameData.Settings.Sound) return;
        GameObject.Find("SoundController").GetComponent<SoundController>().InitPlay();
    }
    
    void End()
    {
        Application.Quit();
    }

    void OnDismissEndModal()
    {
        GameObject.Find("EndCanvas").GetComponent<EndCanvasController>().Close();
    }

    /// <summary>
    /// Waiting one frame lets the scene finish waking before the load begins.
    /// </summary>
    IEnumerator PreLoadScene()
    {
        yield return null;
        _gameViewOp = SceneManager.LoadSceneAsync("GameView");
        // With activation disabled, Unity keeps the operation below done at progress 0.9, so the
        // loop keeps running until MoveToGameView allows activation.
        _gameViewOp.allowSceneActivation = false;
        float timer = 0f;
        float nowAmount = 0f;
        while (!_gameViewOp.isDone)
        {
            yield return null;
            timer += Time.deltaTime;
            if (_gameViewOp.progress < 0.9f)
            {
                if (Mathf.Lerp(nowAmount, _gameViewOp.progress, timer) >= _gameViewOp.progress)
                {
                    timer = 0f;
                }
            }
        }
    }

    void MoveToGameView()
    {
        // Relies on the LAUNCH event arriving after PreLoadScene has assigned _gameViewOp, one
        // frame after Awake.
        _gameViewOp.allowSceneActivation = true;
    }

    void ShowStory()
    {
        GameObject.Find("StoryCanvas").GetComponent<Canvas>().enabled = true;
        // The first opening defers the move by 0.01 seconds and only then marks the story view
        // initialised; for example, game index 11 moves the story view to index 3, and index 5 to
        // 0.
        if (!_isStoryInit)
        {
            Timer.Register(0.01f, () =>
            {
                storySnap.MoveToIndex(Mathf.Max(0, AppContext.currentGameIdx - 8));
                _isStoryInit = true;
            });
            return;
        }

        storySnap.MoveToIndex(Mathf.Max(0, AppContext.currentGameIdx - 8));
    }

    void OnDismissStoryModal()
    {
        GameObject.Find("StoryCanvas").GetComponent<Canvas>().enabled = false;
        // The story index is set to the game index itself here, while the scroll handlers store
        // the game index minus 8.
        AppContext.currentStoryIdx = AppContext.currentGameIdx;
        SetStory();
    }

    void OnPrevStoryClick()
    {
        storySnap.SnapToPrev();
    }

    void OnNextStoryClick()
    {
        storySnap.SnapToNext();
    }

    void OnPrevClick()
    {
        snap.SnapToPrev();
        // The cursor is read back from the snap after it moves, so the snap's own limits decide
        // the new index.
        AppContext.currentGameIdx = snap.CurrentIndex;
        AppContext.currentStoryIdx = Mathf.Max(0, AppContext.currentGameIdx - 8);
        SetStoryText();
    }

    void OnNextClick()
    {
        snap.SnapToNext();
        // If the snap reports index 0 after moving, the cursor, story index and labels are left
        // unchanged.
        if (snap.CurrentIndex == 0) return;
        AppContext.currentGameIdx = snap.CurrentIndex;
        AppContext.currentStoryIdx = Mathf.Max(0, AppContext.currentGameIdx - 8);
        SetStoryText();
    }

    void OnEndScroll(int idx)
    {
        // The released index is clamped to the last game; with 12 games, index 15 becomes 11,
        // giving stage number 4 and story index 3.
        stageText.text = (Math.Min(GameHelper.gameData.Games.Length - 1, idx) + 1 - 8).ToRomanNumber();
        AppContext.currentGameIdx = Math.Min(GameHelper.gameData.Games.Length - 1, idx);
        AppContext.currentStoryIdx = Mathf.Max(0, AppContext.currentGameIdx - 8);
        SetStoryText();
    }
    
    void OnStoryEndScroll()
    {
        
    }

    void SetGameStage()
    {
        // Positions the stage view at the saved stage, while the label uses currentGameIdx, so
        // callers set the cursor to LastStage first.
        snap.MoveToIndex(GameHelper.gameData.LastStage);
        stageText.text = (AppContext.currentGameIdx + 1 - 8).ToRomanNumber();
    }

    /// <summary>
    /// Builds one story entry per game whose text is not blank after trimming, so entry positions
    /// can differ from game indices.
    /// </summary>
    void AddStory()
    {
        GameObject storyContent = GameObject.Find("StoryContent");
        GameDataType.Game[] games = GameHelper.gameData.Games;

        GameObject storyText;
        GameObject prefab = (GameObject) Resources.Load("StoryText");
        for (int i = 0; i < games.Length; i++)
        {
            string storyTextContent = GameHelper.gameData.Games[i].Story[AppContext.GetSystemLanguage()];
            if (storyTextContent.Trim().Length == 0) continue;
            storyText = Instantiate(prefab, storyContent.transform, false);
            // 스토리 텍스트
            if (storyTextContent.Trim().Length > 0 && !GameHelper.gameData.Games[i].Asset.Coloring.IsCompleted)
            {
                storyText.transform.Find("Lock").GetComponent<Image>().enabled = true;
                storyText.transform.Find("Text").GetComponent<Text>().text = "";
            }
            else
            {
                storyText.transform.Find("Lock").GetComponent<Image>().enabled = false;
                storyText.transform.Find("Text").GetComponent<Text>().text = storyTextContent;
            }
        }

        ((RectTransform) storyContent.transform).SetSize(new Vector2(storyContent.transform.childCount * 1068, 0));
    }

    /// <summary>
    /// Unlike SetStoryText, this also moves the story view but leaves the stage label alone.
    /// </summary>
    void SetStory()
    {
        // Indexes the game list with the shared cursor, so currentGameIdx must be a valid game
        // index here.
        if (GameHelper.gameData.Games[AppContext.currentGameIdx].Story[AppContext.GetSystemLanguage()].Length == 0)
        {
            GameObject.Find("ico_stage_number").transform.Find("star").GetComponent<Image>().enabled = true;
            GameObject.Find("btn_show_story").GetComponent<Image>().enabled = false;
        }
        else
        {
            GameObject.Find("ico_stage_number").transform.Find("star").GetComponent<Image>().enabled = false;
            GameObject.Find("btn_show_story").GetComponent<Image>().enabled = true;
        }

        if (GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted)
        {
            GameObject.Find("completed").GetComponent<Image>().enabled = true;
        }
        else
        {
            GameObject.Find("completed").GetComponent<Image>().enabled = false;
        }

        storySnap.MoveToIndex(Mathf.Max(0, AppContext.currentGameIdx - 8));
    }

    /// <summary>
    /// Called after every stage change to keep the story view, stage label, story button, star and
    /// completion badge in step with currentGameIdx.
    /// </summary>
    void SetStoryText()
    {
        storySnap.MoveToIndex(Mathf.Max(0, AppContext.currentGameIdx - 8));
        stageText.text = (AppContext.currentGameIdx - 8 + 1).ToRomanNumber();
        if (GameHelper.gameData.Games[AppContext.currentGameIdx].Story[AppContext.GetSystemLanguage()].Length == 0)
        {
            GameObject.Find("ico_stage_number").transform.Find("star").GetComponent<Image>().enabled = true;
            GameObject.Find("btn_show_story").GetComponent<Image>().enabled = false;
        }
        else
        {
            GameObject.Find("ico_stage_number").transform.Find("star").GetComponent<Image>().enabled = false;
            GameObject.Find("btn_show_story").GetComponent<Image>().enabled = true;
        }

        if (GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted)
        {
            GameObject.Find("completed").GetComponent<Image>().enabled = true;
        }
        else
        {
            GameObject.Find("completed").GetComponent<Image>().enabled = false;
        }
    }

    /// <summary>
    /// Renders the SVG file referenced by the object's SVGRenderer through its mesh; scales below 1
    /// shrink the texture, while 1 or more return it at rendered size.
    /// </summary>
    Texture2D GetCanvasImage(GameObject gameObject, float scale)
    {
        SVGRenderer sr = gameObject.GetComponent<SVGRenderer>();
        string filePath = sr.vectorGraphics.svgFile;
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();

        Texture2D texture;
        // The texture comes back through the out parameter; the numeric arguments are passed
        // through unchanged.
        SVGImporterUtil.GetTextures2(filePath, mf.mesh, out texture, 4, 250, FilterMode.Bilinear);
        if (scale < 1f)
        {
            return TextureUtils.ResizeTexture(texture, TextureUtils.ImageFilterMode.Biliner, scale);
        }

        return texture;
    }

    void SaveImage(GameObject gameObject, string type, string path, bool isEncrypted)
    {
        Texture2D texture =
            GetCanvasImage(gameObject,
                (float) GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
        byte[] saveData = null;
        // The type comparison is exact and case-sensitive, so "JPG" or any other string falls
        // through to PNG.
        if (type.Equals("jpg") || type.Equals("jpeg"))
        {
            if (isEncrypted)
            {
                saveData = EncryptUtils.Encrypt(texture.EncodeToJPG(50));
            }
            else
            {
                saveData = texture.EncodeToJPG(50);
            }

            // Encrypted output always gets the .dat extension whatever the format; plain output
            // gets .jpg or .png.
            if (isEncrypted)
            {
                File.WriteAllBytes(path + ".dat", saveData);
            }
            else
            {
                File.WriteAllBytes(path + ".jpg", saveData);
            }
        }
        else
        {
            if (isEncrypted)
            {
                saveData = EncryptUtils.Encrypt(texture.EncodeToPNG());
            }
            else
            {
                saveData = texture.EncodeToPNG();
            }

            if (isEncrypted)
            {
                File.WriteAllBytes(path + ".dat", saveData);
            }
            else
            {
                File.WriteAllBytes(path + ".png", saveData);
            }
        }
    }

    /// <summary>
    /// Always encrypts and writes to path plus .dat, as JPEG at quality 50 or as PNG.
    /// </summary>
    void SaveImage(Texture2D texture, string type, string path)
    {
        byte[] saveData = null;
        if (type.Equals("jpg") || type.Equals("jpeg"))
        {
            saveData = EncryptUtils.Encrypt(texture.EncodeToJPG(50));
            File.WriteAllBytes(path + ".dat", saveData);
            saveData = null;
        }
        else
        {
            saveData = EncryptUtils.Encrypt(texture.EncodeToPNG());
            File.WriteAllBytes(path + ".dat", saveData);
            saveData = null;
        }
    }

    /// <summary>
    /// Reads width and height as 16-bit values at byte offsets 18 and 22; the array must hold at
    /// least 24 bytes.
    /// </summary>
    private static void GetImageSize(byte[] imageData, out int width, out int height)
    {
        width = ReadInt(imageData, 18);
        height = ReadInt(imageData, 22);
    }

    private static int ReadInt(byte[] imageData, int offset)
    {
        // Combines two bytes high byte first; bytes 0x01 and 0x2C give 300.
        return (imageData[offset] << 8) | imageData[offset + 1];
    }
}
