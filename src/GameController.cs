/*
 * Runs the game scene for one picture, in either the normal coloring mode or the custom palette
 * mode, as chosen by AppContext.gameMode and indexed by AppContext.currentGameIdx. Start finds the
 * scene's canvases, loads and saves the shared GameHelper.gameData, and starts InitColoringGame or
 * InitCustomGame. Their callback points SVGController at the active SVG canvas and plays the title
 * slide. Awake starts loading SelectView in the background with activation held back, and
 * EndScreen releases it after saving a thumbnail. EventBus GameEvent, UIEvent and SettingsEvent
 * messages drive completion, reset, retouch, hints, palette slots and pausing; rewarded-ad
 * requests are recorded in rewardedAction and paid out in OnRewardedAdCompleted.
 */
using ColoringBelvinix;
using ColoringBelvinix.Event;
using DG.Tweening;
using EasyMobile;
using PaintCraftPro.SVGImporter;
using pEventBus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using VoxelBusters.InstagramKit;

using SVGImporter;


    /// <summary>
    /// Registers itself with the EventBus for all three event types in Start and unregisters in
    /// OnDestroy, so its OnEvent handlers take part only between those two points. Most members
    /// assume Start has already filled the cached canvas fields below.
    /// </summary>
    public class GameController : MonoBehaviour, IEventReceiver<GameEvent>, IEventReceiver<UIEvent>, IEventReceiver<SettingsEvent>
    {
        const string READ_STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
        /// <summary>
        /// SaveSVGToImg checks and requests this permission before writing the picture to the
        /// gallery.
        /// </summary>
        const string WRITE_STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";

        /// <summary>
        /// Length in seconds of each title slide, used by both the down and the up sequence.
        /// </summary>
        const float appearDuration = 1.0f;
        /// <summary>
        /// Hold before the up slide begins. After a down slide, the title slides in for 1 s, stays
        /// for 1.5 s, then leaves over 1 s, so it is gone 3.5 s after the down slide starts.
        /// </summary>
        const float delayDuration = 1.5f;

        /// <summary>
        /// Path of the PNG last written by the save or share coroutines. The share coroutines pass
        /// it on to the share call, so it must be set before those calls.
        /// </summary>
        string savedImgPath;
        /// <summary>
        /// Set to "hintButton", "paletteButton", "resetButton" or "retouchButton" just before a
        /// rewarded ad is shown. OnRewardedAdCompleted reads it to decide the reward. It is null
        /// until the first such request and is never cleared afterwards.
        /// </summary>
        string rewardedAction;

        /// <summary>
        /// Built paused and with auto-kill off in Start, so both sequences can be replayed many
        /// times through Goto and Rewind. ReleaseTween kills them when the object is destroyed.
        /// </summary>
        Sequence titleTweenDown;
        Sequence titleTweenUp;

        /// <summary>
        /// Becomes true the first time the title's up slide finishes. Until then,
        /// OnApplicationPause skips saving and resetting.
        /// </summary>
        bool isInit = false;

        /// <summary>
        /// Background load of SelectView started by PreLoadScene. Its activation stays blocked
        /// until EndScreen sets allowSceneActivation, which then replaces this scene.
        /// </summary>
        AsyncOperation _selectViewOp;

        /// <summary>
        /// These references are looked up by object name in Start and reused everywhere else. A
        /// renamed or inactive object makes Start throw when GetComponent is called on the null
        /// result of GameObject.Find.
        /// </summary>
        Canvas topCanvas;
        SVGCanvas coloringSvgCanvas;
        SVGCanvas customSvgCanvas;
        Canvas coloringScrollCanvas;
        Canvas customScrollCanvas;
        CompleteCanvas completeCanvas;
        ClearCanvas clearCanvas;
        ColorPickerController colorPickerController;

        /// <summary>
        /// True only when a rewarded ad was ready at the moment ShowRewardedAd was called. While it
        /// is set, Update ignores the Android back key. Both the completed and the skipped ad
        /// callbacks clear it.
        /// </summary>
        bool isShowingRewardedAd = false;

        private void Awake()
        {
            // The ads runtime is initialized only if it is not running already, so entering this
            // scene again does not start it a second time.
            if (!RuntimeManager.IsInitialized()) RuntimeManager.Init();

            // Preloading starts in Awake, before Start, so SelectView loads while this scene is
            // still setting itself up.
            StartCoroutine(PreLoadScene());
        }
        /// <summary>
        /// Setup follows a fixed order. Cached canvases come first, because the init coroutines use
        /// them. Game data is loaded if needed before LastStage is written. The EventBus
        /// registration happens before AppContext.Init. The title tweens are built last, which
        /// works because the init callbacks that play titleTweenUp run one frame later.
        /// </summary>
        void Start()
        {
            topCanvas = GameObject.Find("TopCanvas").GetComponent<Canvas>();
            coloringSvgCanvas = GameObject.Find("ColoringSVGCanvas").GetComponent<SVGCanvas>();
            customSvgCanvas = GameObject.Find("CustomSVGCanvas").GetComponent<SVGCanvas>();
            coloringScrollCanvas = GameObject.Find("ColoringScrollCanvas").GetComponent<Canvas>();
            customScrollCanvas = GameObject.Find("CustomScrollCanvas").GetComponent<Canvas>();
            completeCanvas = GameObject.Find("CompleteCanvas").GetComponent<CompleteCanvas>();
            clearCanvas = GameObject.Find("ClearCanvas").GetComponent<ClearCanvas>();
            colorPickerController = GameObject.Find("ColorPickerCanvas").GetComponent<ColorPickerController>();

            // The CompleteButton appears only when AppContext.isSandbox is set. Its init or
            // complete mode is chosen further down from the picture's saved completion state.
            if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").SetActive(true);

            // The custom finish button starts hidden and unclickable without a fade.
            // InitCustomGame turns it back on for an unfinished custom picture.
            DisableCustomFinishButton(false);

            // The navigation canvas renders through the main camera, which is looked up by its
            // object name.
            GameObject.Find("NavigationCanvas").GetComponent<Canvas>().worldCamera = GameObject.Find("Main Camera").GetComponent<Camera>();

            // StageCanvas is optional here. When it is found, it is hidden so that it does not
            // draw over the game. EndScreen looks it up again to refresh it.
            GameObject stageCanvas = GameObject.Find("StageCanvas");

            if(stageCanvas != null)
            {
                stageCanvas.GetComponent<Canvas>().enabled = false;
            }

            // Data is loaded only when nothing is in memory yet, so coming from another scene
            // reuses the already loaded GameHelper.gameData instead of reading the file again.
            if (GameHelper.gameData == null)
            {
                GameHelper.LoadGameData();
            }

            // The picture being played is recorded as LastStage, and the whole data set is written
            // to the JSON file at once, so the choice survives even if the app is closed before
            // any other save.
            GameHelper.gameData.LastStage = AppContext.currentGameIdx;

            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
            AppContext.currentScene = "GameView";

            // Registration comes before the button listeners and the init coroutines, so events
            // raised during setup already reach this controller.
            EventBus.Register(this);
            AppContext.Init();

            // The color picker's OK button applies the picked color to the selected custom palette
            // slot, and Cancel only closes the picker.
            Button okBtn = GameObject.Find("ColorPickerOk").GetComponent<Button>();
            Button cancelBtn = GameObject.Find("ColorPickerCancel").GetComponent<Button>();

            okBtn.onClick.AddListener(OkPicker);
            cancelBtn.onClick.AddListener(CancelPicker);

            // add listener btn
            Button downBtn = GameObject.Find("btn_down").GetComponent<Button>();
            Button instaBtn = GameObject.Find("btn_insta").GetComponent<Button>();
            Button exportBtn = GameObject.Find("btn_export").GetComponent<Button>();

            // Save, Instagram and share buttons each show the Curtain and then render the current
            // picture in a coroutine.
            downBtn.onClick.AddListener(SaveSVGToImg);
            instaBtn.onClick.AddListener(ShareSVGToInsta);
            exportBtn.onClick.AddListener(ShareSVG);

            // The current picture's palette map becomes the shared AppContext.palettes. Its keys
            // are palette slot indexes written as strings, the same form OkPicker uses when it
            // stores a new color.
            AppContext.palettes = GameHelper.gameData.Palettes[AppContext.currentGameIdx].Colors;
            // 팔레트 길이 지정 - 스크롤뷰
            GameObject.Find("CustomScrollView").GetComponent<SnapScrollContainer>().maxPalette = (int)GameHelper.gameData.Palettes[AppContext.currentGameIdx].TotalLength;

            // Fills the story text for the system language and then hides the story canvas.
            InitStory();

            // how to play 를 한번도 본적이 없으면
            if (!GameHelper.gameData.IsShowHowToPlay)
            {
                // The how-to-play screen is shown only while IsShowHowToPlay is false. Its
                // EndHowToPlay event later slides the title down and may open the custom palette
                // tutorial.
                GameObject.Find("HowToPlayCanvas").GetComponent<HowToPlay>().Show();
            }

            // The mode title image is the object both title tweens move. It rests at Y 2100 when
            // hidden and at 1220 when shown.
            GameObject modeImg = GameObject.Find("ModeImage");

            // Normal mode switches off the custom canvases with SetActive(false). GameObject.Find
            // cannot see inactive objects, so from here on only the coloring objects can be found
            // by name.
            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                GameObject.Find("CustomCanvas").SetActive(false);
                GameObject.Find("CustomScrollCanvas").SetActive(false);

                // The completion flag is read once here and captured by the callback below.
                // Whether the title slides in is decided by the state at scene start.
                bool isCompleted = GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted;

                if (isCompleted)
                {
                    // A finished picture opens straight onto the complete canvas without
                    // animation. The title is placed at Y 2100, the same spot where titleTweenUp
                    // ends, so it stays out of view.
                    completeCanvas.Show(false);

                    modeImg.transform.localPosition = new Vector2(0, 2100);
                    if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").GetComponent<CompleteButton>().SetInitMode();
                }
                else
                {
                    if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").GetComponent<CompleteButton>().SetCompleteMode();
                }

                // load coloring
                StartCoroutine(InitColoringGame(() =>
                {
                    // This runs after the init coroutine's final yield, so Start has finished and
                    // titleTweenUp exists. Pointing SVGController at the coloring canvas makes
                    // hint zooming and ScaleAround act on this picture.
                    GetComponent<SVGController>().target = coloringSvgCanvas.gameObject;

                    if (!isCompleted) titleTweenUp.Play();
                })
                );

            }
            else
            {
                // IsShowTutorial is nullable, so both null and false count as not yet set. It is
                // set to true and saved on the first visit to custom mode.
                if ((GameHelper.gameData.IsShowTutorial == null) || (GameHelper.gameData.IsShowTutorial == false))
                {
                    GameHelper.gameData.IsShowTutorial = true;

                    GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
                    
                }

                
                // The custom palette tutorial waits until how-to-play has been seen. On a first
                // run, it is opened from the EndHowToPlay handler instead, so the two screens do
                // not open together.
                if (GameHelper.gameData.IsShowHowToPlay)
                {
                    if ((GameHelper.gameData.IsShowCustomPaletteTutorial == null) || (GameHelper.gameData.IsShowCustomPaletteTutorial == false))
                    {
                        GameObject.Find("CustomModeTutorial").GetComponent<Tutorial>().Show();
                    }
                }

                // Custom mode deactivates the coloring canvases. The coloring canvases can no
                // longer be found by name, so code run in custom mode must not look them up.
                GameObject.Find("ColoringCanvas").SetActive(false);
                GameObject.Find("ColoringScrollCanvas").SetActive(false);

                // Same handling as the normal branch, but it reads the custom asset's completion
                // flag.
                bool isCompleted = GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.IsCompleted;

                if (isCompleted)
                {
                    completeCanvas.Show(false);

                    modeImg.transform.localPosition = new Vector2(0, 2100);
                    if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").GetComponent<CompleteButton>().SetInitMode();
                }
                else
                {
                    if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").GetComponent<CompleteButton>().SetCompleteMode();
                }

                // load custom
                StartCoroutine(InitCustomGame(() =>
                {
                    // The custom SVG canvas becomes the target for hint zoom, and the title slides
                    // in only for an unfinished picture.
                    GetComponent<SVGController>().target = customSvgCanvas.gameObject;

                    if (!isCompleted) titleTweenUp.Play();
                })
                );

            }

            // The epilogue button is shown and clickable only once GameHelper.IsCompletedGame
            // reports the whole game finished; otherwise its image is fully transparent and its
            // Button component is off. The Completed handler repeats this check after each
            // coloring completion.
            if (!GameHelper.IsCompletedGame())
            {
                GameObject.Find("txt_epilogue").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                GameObject.Find("txt_epilogue").GetComponent<Button>().enabled = false;
            }
            else
            {
                GameObject.Find("txt_epilogue").GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                GameObject.Find("txt_epilogue").GetComponent<Button>().enabled = true;
            }

            Ease slideDownEase = Ease.OutExpo;
            Ease slideUpEase = Ease.InExpo;

            // Slides the title's anchored Y to 1220 over 1 s with an OutExpo ease. It is built
            // paused and is started by Goto(0, true) from the EndHowToPlay and Init handlers.
            titleTweenDown = DOTween.Sequence()
                             .SetAutoKill(false)
                             .Pause()
                             .Append(modeImg.GetComponent<RectTransform>().DOAnchorPosY(1220f, appearDuration)
                             .SetEase(slideDownEase));

            // When the down slide ends, titleTweenUp is rewound if it was still playing, then
            // restarted from time 0. This chains the down slide into the delayed up slide.
            titleTweenDown.OnComplete(() =>
            {
                if (titleTweenUp.IsPlaying()) titleTweenUp.Rewind(true);
                titleTweenUp.Goto(0.0f, true);
            });

            // Slides the title back to Y 2100 over 1 s with an InExpo ease, after a 1.5 s delay.
            titleTweenUp = DOTween.Sequence()
                                  .SetAutoKill(false)
                                  .Pause()
                                   .Append(modeImg.GetComponent<RectTransform>().DOAnchorPosY(2100f, appearDuration)
                                   .SetDelay(delayDuration).SetEase(slideUpEase));

            // The first completed up slide marks the scene as initialized. Later completions leave
            // isInit true.
            titleTweenUp.OnComplete(() =>
            {
                if (!isInit) isInit = true;
            });
        }

        /// <summary>
        /// Handles the Android back key only after launch, when the settings panel is closed and
        /// while no rewarded ad is on screen.
        /// </summary>
        private void Update()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (AppContext.isLaunched &&
                    !AppContext.isShowSettings &&
                    !isShowingRewardedAd &&
                    Input.GetKeyUp(KeyCode.Escape))
                {
                    // The back key first closes an open color picker. Only when the picker is
                    // closed does it leave the scene through EndScreen.
                    if (colorPickerController.IsShow())
                    {
                        DismissColorPicker();
                    }
                    else
                    {
                        EndScreen();
                    }
                }
            }
        }

        /// <summary>
        /// The null-conditional calls cover the case where the controller is destroyed before Start
        /// built the sequences.
        /// </summary>
        void ReleaseTween()
        {
            titleTweenDown?.Kill();
            titleTweenUp?.Kill();
        }
        /// <summary>
        /// Kills the tweens, unregisters from the EventBus and writes the game data once more. This
        /// also runs when the preloaded SelectView replaces this scene after EndScreen.
        /// </summary>
        private void OnDestroy()
        {
            ReleaseTween();

            EventBus.UnRegister(this);
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
        }

        /// <summary>
        /// Leaves the scene. An interstitial ad is shown first if one is ready, with the background
        /// sound paused. The Curtain is then shown. The thumbnail save and scene switch run 0.1 s
        /// later.
        /// </summary>
        public void EndScreen()
        {
            if (Singleton<AdHelper>.Instance.IsInterstitialAdReadyShow())
            {
                Singleton<AdHelper>.Instance.ShowInterstitialAd();

                GameObject soundCtrl = GameObject.Find("SoundController");

                if (soundCtrl != null)
                {
                    soundCtrl.GetComponent<SoundController>().Pause();
                }
            }

            // The Curtain is optional here. When present, it covers the screen during the
            // synchronous thumbnail render below.
            GameObject curtain = GameObject.Find("Curtain");

            if (curtain != null)
            {
                curtain.GetComponent<Canvas>().enabled = true;
            }

            // The save runs through the Timer 0.1 s later instead of inline, so the Curtain
            // enabled above is on screen before the render and file writes.
            Timer.Register(0.1f, () =>
            {
                string path = "";
                SVGCanvas target = null;

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    // Thumbnail path is the mode folder plus the configured thumbnail name and the
                    // picture index. For example, index 3 gives
                    // persistentDataPath/coloring/<name>_3, and SaveThumbnailImage appends ".png".
                    path = Application.persistentDataPath + "/coloring/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + AppContext.currentGameIdx;

                    // LastMode records which mode was played last, and it is passed to
                    // StageCanvasController before its Refresh so the stage list shows that mode.
                    GameHelper.gameData.LastMode = "coloring";
                    target = coloringSvgCanvas;


                    SaveThumbnailImage(target.gameObject, path, "coloring");

                    // 스테이지 캔버스 새로고침

                    GameObject stageCanvas = GameObject.Find("StageCanvas");

                    if (stageCanvas != null)
                    {
                        stageCanvas.GetComponent<StageCanvasController>().stageMode = GameHelper.gameData.LastMode;
                        stageCanvas.GetComponent<StageCanvasController>().Refresh();
                    }

                    // Lets the SelectView load held by PreLoadScene finish. With the default
                    // single-scene mode of LoadSceneAsync, this scene is unloaded and OnDestroy
                    // runs.
                    _selectViewOp.allowSceneActivation = true;
                    
           
                    // Sound resumes here only when no interstitial is on screen.
                    if (!Singleton<AdHelper>.Instance.IsShowingInterstitialAd())
                    {
                        GameObject.Find("SoundController").GetComponent<SoundController>().Resume();
                    }
                    
                    
                }
                else
                {
                    // Same steps as the normal branch, but it uses the custom folder, the custom
                    // thumbnail name and the custom SVG canvas.
                    path = Application.persistentDataPath + "/custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" + AppContext.currentGameIdx;

                    GameHelper.gameData.LastMode = "custom";
                    target = customSvgCanvas;

                    SaveThumbnailImage(target.gameObject, path, "custom");

                    // 스테이지 캔버스 새로고침

                    GameObject stageCanvas = GameObject.Find("StageCanvas");

                    if (stageCanvas != null)
                    {
                        stageCanvas.GetComponent<StageCanvasController>().stageMode = GameHelper.gameData.LastMode;
                        stageCanvas.GetComponent<StageCanvasController>().Refresh();
                    }


                    _selectViewOp.allowSceneActivation = true;

                    if (!Singleton<AdHelper>.Instance.IsShowingInterstitialAd())
                    {
                        GameObject.Find("SoundController").GetComponent<SoundController>().Resume();
                    }
                }
            });
        }
        /// <summary>
        /// Loads SelectView in the background and keeps the coroutine alive until the load
        /// completes. The loop ends only after EndScreen allows activation.
        /// </summary>
        IEnumerator PreLoadScene()
        {
            // Waiting one frame starts the load after Awake, once the scene's own objects exist.
            yield return null;

            _selectViewOp = SceneManager.LoadSceneAsync("SelectView");
            // With activation blocked, Unity stops progress at 0.9 and keeps isDone false, so the
            // scene is ready but not shown until EndScreen.
            _selectViewOp.allowSceneActivation = false;

            float timer = 0;
            float nowAmount = 0;
            while (!_selectViewOp.isDone)
            {
                yield return null;

                timer += Time.deltaTime;
                // At or above 0.9, the check runs until Lerp(0, 1, timer) reaches 1, which is when
                // timer reaches 1 s. Both outcomes go on to the next frame.
                if (_selectViewOp.progress >= 0.9f)
                {
                    if (Mathf.Lerp(nowAmount, 1f, timer) != 1f) continue;
                }
                else
                {
                    // Since nowAmount stays 0, Lerp(0, progress, timer) reaches progress once
                    // timer is at least 1, and timer then starts over. For example, at progress
                    // 0.5 the reset happens after about 1 s. At progress 0, it happens every
                    // frame.
                    if (Mathf.Lerp(nowAmount, _selectViewOp.progress, timer) >= _selectViewOp.progress)
                    {
                        timer = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Ad callbacks are attached only while this component is enabled, so a disabled or
        /// destroyed controller is not called after an ad ends.
        /// </summary>
        private void OnEnable()
        {
            Advertising.RewardedAdSkipped += OnRewardedAdSkipped;
            Advertising.RewardedAdCompleted += OnRewardedAdCompleted;
        }
        private void OnDisable()
        {
            Advertising.RewardedAdSkipped -= OnRewardedAdSkipped;
            Advertising.RewardedAdCompleted -= OnRewardedAdCompleted;
        }

        /// <summary>
        /// When the app goes to the background after setup, the current picture's thumbnail is
        /// saved synchronously, and its layers are rebuilt.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (!isInit) return;

            if (pause)
            {
                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    SaveThumbnailImageSync(coloringSvgCanvas.gameObject, Application.persistentDataPath + "/coloring/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + AppContext.currentGameIdx);
                    // In normal mode, the guide layer is redrawn for the selected palette class
                    // after the rebuild. This step is skipped when no class is selected.
                    ResetColoringGame();

                    if (AppContext.currentClsName != null) coloringSvgCanvas.UpdateGuideLayer(AppContext.currentClsName);
                }
                else
                {
                    SaveThumbnailImageSync(customSvgCanvas.gameObject, Application.persistentDataPath + "/custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" + AppContext.currentGameIdx);
                    ResetCustomGame();
                }
            }
        }
        /// <summary>
        /// Gives the reward for whichever button last set rewardedAction. Reset and retouch are
        /// raised through the EventBus after 0.1 s rather than inline, so they run outside the ad
        /// callback. The next ad is loaded afterwards, and the back key is unlocked again.
        /// </summary>
        private void OnRewardedAdCompleted(RewardedAdNetwork network, AdPlacement placement)
        {
            // This throws if an ad completes before any button has set rewardedAction.
            if (rewardedAction.Equals("hintButton"))
            {
                // A rewarded hint adds one life, updates the label, and stores the count as
                // HintLife before writing the data file.
                HintButton _hintBtn = GameObject.Find("HintButton").GetComponent<HintButton>();
                _hintBtn.life += 1;
                _hintBtn.SetHintText("" + _hintBtn.life);

                GameHelper.gameData.Games[AppContext.currentGameIdx].HintLife = _hintBtn.life;

                GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
            }
            else if (rewardedAction.Equals("paletteButton"))
            {
                // A rewarded palette slot adds a button and raises TotalLength. Start passes
                // TotalLength to SnapScrollContainer.maxPalette, so the extra slot is still there
                // after a reload.
                GameObject.Find("CustomScrollView").GetComponent<SnapScrollContainer>().AddPaletteButton();
                GameHelper.gameData.Palettes[AppContext.currentGameIdx].TotalLength += 1;

                GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
            }
            else if (rewardedAction.Equals("resetButton"))
            {
                Timer.Register(0.1f, () =>
                {
                    EventBus<GameEvent>.Raise(new GameEvent
                    {
                        state = GameEvent.State.Init
                    });
                });
            }
            else if (rewardedAction.Equals("retouchButton"))
            {
                Timer.Register(0.1f, () =>
                {
                    EventBus<GameEvent>.Raise(new GameEvent
                    {
                        state = GameEvent.State.Retouch
                    });
                });
            }

            Advertising.LoadRewardedAd();

            isShowingRewardedAd = false;
        }

        /// <summary>
        /// A skipped ad gives no reward; the back key is unlocked again, as after a completed ad.
        /// </summary>
        private void OnRewardedAdSkipped(RewardedAdNetwork network, AdPlacement placement)
        {
            Advertising.LoadRewardedAd();

            isShowingRewardedAd = false;
        }
        /// <summary>
        /// The Show state pauses the game under the settings panel. Any other state resumes the
        /// game.
        /// </summary>
        public void OnEvent(SettingsEvent e)
        {
            switch (e.state)
            {
                case SettingsEvent.State.Show:
                    ShowSettingsModal();
                    break;
                default:
                    DismissSettingsModal();
                    break;
            }
        }
        /// <summary>
        /// Turns the custom finish button's collider and Button on. Its image either fades to full
        /// opacity over 0.75 s or turns opaque white at once.
        /// </summary>
        void EnableCustomFinishButton(bool animation)
        {
            GameObject customFinishButton = GameObject.Find("CustomFinishButton");

            customFinishButton.GetComponent<BoxCollider2D>().enabled = true;
            customFinishButton.GetComponent<Button>().enabled = true;

            if (animation)
            {
                customFinishButton.GetComponent<Image>().DOFade(1.0f, 0.75f).Play();
            }
            else
            {
                customFinishButton.GetComponent<Image>().color = Color.white;
            }
        }

        /// <summary>
        /// Mirrors EnableCustomFinishButton. The GameObject stays active and only its collider,
        /// Button and image alpha change, so GameObject.Find can still find it later.
        /// </summary>
        void DisableCustomFinishButton(bool animation)
        {
            GameObject customFinishButton = GameObject.Find("CustomFinishButton");

            customFinishButton.GetComponent<BoxCollider2D>().enabled = false;
            customFinishButton.GetComponent<Button>().enabled = false;

            if (animation)
            {
                customFinishButton.GetComponent<Image>().DOFade(0.0f, 0.75f).Play();
            }
            else
            {
                // White with alpha 0 hides the button without deactivating it.
                Color fullTransparency = Color.white;
                fullTransparency.a = 0.0f;

                customFinishButton.GetComponent<Image>().color = fullTransparency;
            }
        }

        /// <summary>
        /// Runs the GameEvent state machine. Reset and RetouchReadyAd ask for a rewarded ad outside
        /// sandbox and then lead to Init or Retouch. Completed locks the picture and plays the
        /// finish effect. Init restarts it, and Retouch reopens a finished custom picture.
        /// </summary>
        public void OnEvent(GameEvent e)
        {
            if (e.state == GameEvent.State.Reset)
            {
                // Sandbox skips the ad and raises Init directly after 0.1 s, through the same path
                // a completed reset ad takes.
                if (AppContext.isSandbox)
                {
                    Timer.Register(0.1f, () =>
                    {
                        
                        EventBus<GameEvent>.Raise(new GameEvent
                        {
                            state = GameEvent.State.Init
                        });
                    });

                }
                else { 
                    // The reset itself happens in OnRewardedAdCompleted, which raises Init. A
                    // skipped ad leaves the finished picture as it is.
                    rewardedAction = "resetButton";

                    // If no ad is ready, a load is requested, but ShowRewardedAd is still called
                    // in the same frame; the back key is blocked only while an ad is shown.
                    if (!Advertising.IsRewardedAdReady())
                    {
                        Advertising.LoadRewardedAd();
                    }

                    isShowingRewardedAd = Advertising.IsRewardedAdReady();
                    Advertising.ShowRewardedAd();
                }
            }
            else if (e.state == GameEvent.State.RetouchReadyAd)
            {
                // Same ad gating as Reset, but it leads to the Retouch state.
                if (AppContext.isSandbox)
                {
                    Timer.Register(0.1f, () =>
                    {
                        
                        EventBus<GameEvent>.Raise(new GameEvent
                        {
                            state = GameEvent.State.Retouch
                        });
                    });
                }
                else
                {

                    // OnRewardedAdCompleted sees "retouchButton" and raises Retouch 0.1 s later. A
                    // skipped ad changes nothing.
                    rewardedAction = "retouchButton";

                    if (!Advertising.IsRewardedAdReady())
                    {
                        Advertising.LoadRewardedAd();
                    }

                    isShowingRewardedAd = Advertising.IsRewardedAdReady();
                    Advertising.ShowRewardedAd();
                }
            }
            else if (e.state == GameEvent.State.Retouch)
            {
                // Reopens a finished custom picture for editing. Unlike Init, it clears only the
                // IsCompleted flag and leaves Custom.CompletedShape as saved before the custom
                // layers are rebuilt.
                topCanvas.gameObject.FindObject("ResetButton").GetComponent<ResetButton>().Hide(true);
                topCanvas.gameObject.FindObject("RetouchButton").GetComponent<RetouchButton>().Hide(true);

                GameObject.Find("SoundController").GetComponent<SoundController>().Resume();

                GameObject.Find("HintButton").GetComponent<HintButton>().Active();

                GameObject.Find("MoveCenterButton").GetComponent<Image>().enabled = true;
                GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = true;

                EnableCustomFinishButton(true);

                // The flag is cleared and written to disk before the layers are rebuilt and the
                // canvases are switched back on.
                GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.IsCompleted = false;

                GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

                AppContext.InitCustomMode();

                customSvgCanvas.InitLayers();

                customSvgCanvas.enabled = true;
                customSvgCanvas.active = true;

                GameObject.Find("CustomCanvas").GetComponent<Canvas>().enabled = true;
                GameObject.Find("CustomScrollCanvas").GetComponent<Canvas>().enabled = true;

                completeCanvas.Close();
                clearCanvas.Close();
            }
            else if (e.state == GameEvent.State.EndHowToPlay)
            {
                // Replays the title slide from the start. Through titleTweenDown's OnComplete, it
                // then slides back up after the hold.
                titleTweenDown.Goto(0.0f, true);

                if(AppContext.gameMode == GameModeEvent.Mode.Custom)
                {
                    // Null and false both mean the custom palette tutorial has not been seen yet.
                    if ((GameHelper.gameData.IsShowCustomPaletteTutorial == null) ||
                        (GameHelper.gameData.IsShowCustomPaletteTutorial == false))
                    {
                         GameObject.Find("CustomModeTutorial").GetComponent<Tutorial>().Show();
                    }
                }
            }
            else if (e.state == GameEvent.State.End)
            {
                EndScreen();
            }
            else if (e.state == GameEvent.State.Completed)
            {
                // Locks the finished picture. Navigation, hint and center buttons turn off at
                // once, and the mode's canvases are disabled and the completion is saved right
                // away. The finish effect starts 1.5 s later.
                if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").GetComponent<CompleteButton>().SetInitMode();

                GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = false;
                GameObject.Find("HintButton").GetComponent<HintButton>().Inactive();
                GameObject.Find("MoveCenterButton").GetComponent<Image>().enabled = false;

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    GameObject coloringSVGObj = coloringSvgCanvas.gameObject;

                    // When the event comes from sandbox, the picture is first drawn fully colored
                    // so the finish effect has a complete image to show.
                    if (e.isSandbox)
                    {
                        coloringSVGObj.GetComponent<SVGCanvas>().DrawOrgLayers();
                    }

                    // After 1.5 s, background sound pauses, and the completion sound plays if
                    // sound is on in settings. The layers are then cleared and redrawn as the
                    // complete effect. Its callback opens the complete and clear canvases and the
                    // reset button.
                    Timer.Register(1.5f, () =>
                    {
                        GameObject.Find("SoundController").GetComponent<SoundController>().Pause();

                        if (GameHelper.gameData.Settings.Sound)
                        {
                            GameObject.Find("CompletedSound").GetComponent<AudioSource>().Play();
                        }

                        coloringSVGObj.GetComponent<SVGCanvas>().CleanLayers();

                        StartCoroutine(coloringSVGObj.GetComponent<SVGCanvas>().DrawColoringCompleteLayers(() =>
                        {
                            completeCanvas.Show(true);
                            clearCanvas.Show();
                            topCanvas.gameObject.FindObject("ResetButton").GetComponent<ResetButton>().Show(true);
                        }));
                    });

                    GameObject.Find("ColoringCanvas").GetComponent<Canvas>().enabled = false;
                    coloringScrollCanvas.enabled = false;
                    coloringSvgCanvas.enabled = false;
                    coloringSvgCanvas.active = false;

                    // The completion is saved before the delayed effect finishes, so leaving
                    // during the effect still keeps the picture marked finished.
                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted = true;

                    GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

                    // This completion may finish the whole game, so the epilogue button is checked
                    // again with the same rule as in Start.
                    if (!GameHelper.IsCompletedGame())
                    {
                        GameObject.Find("txt_epilogue").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                        GameObject.Find("txt_epilogue").GetComponent<Button>().enabled = false;
                    }
                    else
                    {
                        GameObject.Find("txt_epilogue").GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                        GameObject.Find("txt_epilogue").GetComponent<Button>().enabled = true;
                    }
                }
                else
                {
                    // The custom finish button fades out over 0.75 s, and it becomes unclickable
                    // at once.
                    DisableCustomFinishButton(true);

                    GameObject customSVGObj = customSvgCanvas.gameObject;

                    if (e.isSandbox)
                    {
                        // In sandbox, random colors are filled in so a custom picture can finish
                        // without being painted.
                        customSVGObj.GetComponent<SVGCanvas>().DrawRandColorLayers();
                    }

                    Timer.Register(1.5f, () =>
                    {
                        GameObject.Find("SoundController").GetComponent<SoundController>().Pause();

                        if (GameHelper.gameData.Settings.Sound)
                        {
                            GameObject.Find("CompletedSound").GetComponent<AudioSource>().Play();
                        }

                        customSVGObj.GetComponent<SVGCanvas>().CleanLayers();

                        StartCoroutine(customSVGObj.GetComponent<SVGCanvas>().DrawCustomCompleteLayers(() =>
                        {
                            completeCanvas.Show(true);
                            clearCanvas.Show();
                            topCanvas.gameObject.FindObject("ResetButton").GetComponent<ResetButton>().Show(true);
                            // Only custom mode offers Retouch next to Reset after completion.
                            topCanvas.gameObject.FindObject("RetouchButton").GetComponent<RetouchButton>().Show(true);
                        }));
                    });

                    GameObject.Find("CustomCanvas").GetComponent<Canvas>().enabled = false;
                    customScrollCanvas.enabled = false;
                    customSvgCanvas.enabled = false;
                    customSvgCanvas.active = false;

                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.IsCompleted = true;

                    GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
                }
            }
            else if (e.state == GameEvent.State.Init)
            {
                // Restarts the current picture. The title slides in again, and the reset button,
                // sound, hint, center button and navigation come back. The mode's saved shapes are
                // replaced by an empty map, IsCompleted is cleared, and the file is written before
                // the layers are rebuilt.
                titleTweenDown.Goto(0.0f, true);
                if (AppContext.isSandbox) topCanvas.gameObject.FindObject("CompleteButton").GetComponent<CompleteButton>().SetCompleteMode();
                topCanvas.gameObject.FindObject("ResetButton").GetComponent<ResetButton>().Hide(true);

                GameObject.Find("SoundController").GetComponent<SoundController>().Resume();

                GameObject.Find("HintButton").GetComponent<HintButton>().Active();

                GameObject.Find("MoveCenterButton").GetComponent<Image>().enabled = true;
                GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = true;

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    // A new empty dictionary drops every saved filled shape for this picture in
                    // coloring mode.
                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape = new Dictionary<string, string>();
                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted = false;

                    GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

                    AppContext.InitColoringMode();
                    // Layers are rebuilt first, then palette status is recomputed, the same order
                    // InitColoringGame uses.
                    coloringSvgCanvas.InitLayers();
                    coloringSvgCanvas.InitPalettesStatus();

                    coloringSvgCanvas.enabled = true;
                    coloringSvgCanvas.active = true;

                    GameObject.Find("ColoringCanvas").GetComponent<Canvas>().enabled = true;
                    GameObject.Find("ColoringScrollCanvas").GetComponent<Canvas>().enabled = true;
                }
                else
                {
                    // Custom mode also hides Retouch and fades the finish button back in.
                    topCanvas.gameObject.FindObject("RetouchButton").GetComponent<RetouchButton>().Hide(true);
                    EnableCustomFinishButton(true);

                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape = new Dictionary<string, string>();
                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.IsCompleted = false;

                    GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

                    AppContext.InitCustomMode();
                    customSvgCanvas.InitLayers();

                    customSvgCanvas.enabled = true;
                    customSvgCanvas.active = true;

                    GameObject.Find("CustomCanvas").GetComponent<Canvas>().enabled = true;
                    GameObject.Find("CustomScrollCanvas").GetComponent<Canvas>().enabled = true;

                }

                // Both overlay canvases close whichever mode was restarted.
                completeCanvas.Close();
                clearCanvas.Close();
            }
        }
        /// <summary>
        /// Handles UI clicks. It opens the color picker, runs a hint, or asks for a rewarded ad to
        /// add a palette slot.
        /// </summary>
        public void OnEvent(UIEvent e)
        {
            if (e.action == UIEvent.Action.ShowColorPicker)
            {
                ShowColorPicker();
            }
            else if (e.action == UIEvent.Action.ClickHint)
            {
                // In coloring mode, a hint needs a selected palette class unless the picture is
                // already finished. Otherwise, a toast asks for a color, and no life is used.
                if (AppContext.gameMode == GameModeEvent.Mode.Normal && AppContext.currentClsName == null && !GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted)
                {
                    ToastPlugin.ToastHelper.ShowToast(Localized.GetString("please_choose_a_color_from_pallet"), false);

                    return;
                }

                // call hint
                SVGCanvas _svgCanvas = GetComponent<SVGController>().target.GetComponent<SVGCanvas>();

                // A zero rect means no unpainted piece is left for the current class. A toast is
                // shown and nothing is spent.
                Rect _randBounds = _svgCanvas.GetRandCurrentClsLayerBounds();

                if (_randBounds.Equals(Rect.zero))
                {
                    ToastPlugin.ToastHelper.ShowToast(Localized.GetString("painted_all_pieces"), false);
                    
                    return;
                }

                // The action is recorded before the life check, so an ad watched at zero lives
                // pays out as one hint life.
                rewardedAction = "hintButton";

                HintButton _hintBtn = GameObject.Find("HintButton").GetComponent<HintButton>();

                // With no lives left, the hint is not run. An ad is requested instead, and a
                // completed ad adds one life, so the player has to tap again to use it.
                if (_hintBtn.life == 0)
                {
                    if (!Advertising.IsRewardedAdReady())
                    {
                        Advertising.LoadRewardedAd();
                    }

                    isShowingRewardedAd = Advertising.IsRewardedAdReady();
                    Advertising.ShowRewardedAd();
                    return;
                }

                // Only past this point is a hint actually used.
                _hintBtn.life -= 1;

                RectTransform svgCanvasRect = (RectTransform)_svgCanvas.transform;
                float zoomDuration = 0.0f;

                // The renderer stays off during the two zoom steps and is turned back on in the
                // inner timer, 0.11 s later.
                _svgCanvas.GetComponent<SVGRenderer>().enabled = false;

                // With zero duration, the scale is set to 2 on the tween's next update. Because
                // the next step starts 0.1 s later, it sees that scale.
                svgCanvasRect.DOScale(2.0f, zoomDuration);
                
                Timer.Register(0.1f, () =>
                {
                    // The piece center, given in the canvas's local space, is moved to world space
                    // and then to the parent's local space. The factor applied to it is the same
                    // one applied to the scale.
                    Vector2 worldPoint = _svgCanvas.transform.localToWorldMatrix.MultiplyPoint(_randBounds.center);
                    Vector2 screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
                    Vector2 localPoint = _svgCanvas.transform.parent.worldToLocalMatrix.MultiplyPoint(worldPoint);
                    float scale = 2.0f;


                    // Starting from the scale of 2 set above, the first ScaleAround asks for 4 on
                    // both axes.
                    float nextScaleW = _svgCanvas.transform.localScale.x * scale;
                    float nextScaleH = _svgCanvas.transform.localScale.y * scale;

                    SVGController svgController = transform.GetComponent<SVGController>();

                    svgController.ScaleAround(svgController.target, 
                        localPoint * scale,
                        new Vector3(nextScaleW, nextScaleH));

                    // Measured again after the first scaling, the piece center moves, so the point
                    // is recomputed before the second step. That step multiplies the scale by
                    // AppContext.scaleThreshold times 20.
                    Timer.Register(0.01f, () =>
                    {
                        _svgCanvas.GetComponent<SVGRenderer>().enabled = true;
                        worldPoint = _svgCanvas.transform.localToWorldMatrix.MultiplyPoint(_randBounds.center);
                        screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
                        localPoint = _svgCanvas.transform.parent.worldToLocalMatrix.MultiplyPoint(worldPoint);
                        scale = AppContext.scaleThreshold * 20.0f;

                        nextScaleW = _svgCanvas.transform.localScale.x * scale;
                        nextScaleH = _svgCanvas.transform.localScale.y * scale;

                        svgController = transform.GetComponent<SVGController>();

                        svgController.ScaleAround(svgController.target,
                            localPoint * scale,
                            new Vector3(nextScaleW, nextScaleH));
                    });
                });

                // "AD" marks that the next hint tap will request an ad. Both init coroutines show
                // the same label for a saved life of 0.
                if (_hintBtn.life == 0)
                {
                    _hintBtn.SetHintText("AD");
                }
                else
                {
                    _hintBtn.SetHintText("" + _hintBtn.life);
                }

                // The new life count is stored per picture and written straight away.
                GameHelper.gameData.Games[AppContext.currentGameIdx].HintLife = _hintBtn.life;

                GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

            }
            else if (e.action == UIEvent.Action.ClickPaletteAdd)
            {
                // A completed ad adds one palette slot and raises TotalLength. A skipped ad adds
                // nothing.
                rewardedAction = "paletteButton";

                if (!Advertising.IsRewardedAdReady())
                {
                    Advertising.LoadRewardedAd();
                }

                isShowingRewardedAd = Advertising.IsRewardedAdReady();
                Advertising.ShowRewardedAd();
            }
            else if (e.action == UIEvent.Action.ClickPaletteAddWithDontRemind)
            {
                // Handled exactly like ClickPaletteAdd.
                rewardedAction = "paletteButton";

                if (!Advertising.IsRewardedAdReady())
                {
                    Advertising.LoadRewardedAd();
                }

                isShowingRewardedAd = Advertising.IsRewardedAdReady();
                Advertising.ShowRewardedAd();
            }
        }
        /// <summary>
        /// Renders the active picture at thumbnail scale. Fully transparent pixels (alpha under
        /// 0.0001) are turned white so the saved image has no see-through background. The image is
        /// then saved to the gallery under DCIM/Coloring Belvinix, and the Curtain is hidden.
        /// </summary>
        IEnumerator DownloadSVG()
        {
            // Starting one frame later lets ShowLoading's Curtain, started 0.05 s earlier, show
            // before the heavy render.
            yield return null;

            GameObject svgCanvasObj = null;

            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                svgCanvasObj = coloringSvgCanvas.gameObject;
            }
            else
            {
                svgCanvasObj = customSvgCanvas.gameObject;
            }

            
            // Scale is thumbnail width over the SVG size. For example, a width of 512 against a
            // size of 2048 gives 0.25 and a resized texture. A ratio of 1 or more keeps the full
            // render.
            Texture2D tex = GetCanvasImage(svgCanvasObj, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);

            for (int j = 0; j < tex.height; ++j)
            {
                for (int i = 0; i < tex.width; ++i)
                {
                    if (tex.GetPixel(i, j).a < 0.0001)
                    {
                        tex.SetPixel(i, j, Color.white);
                    }
                }
            }

            tex.Apply();

            string savePath = "";
            string fileName = "";

            // The file name carries the mode and the picture index, so each picture has one
            // gallery file per mode.
            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                fileName = "ColoringBelvinix_Normal_" + AppContext.currentGameIdx + ".png";
                savePath = Application.persistentDataPath + "/" + fileName;
            }
            else
            {
                fileName = "ColoringBelvinix_Custom_" + AppContext.currentGameIdx + ".png";
                savePath = Application.persistentDataPath + "/" + fileName;
            }

            // savePath is only recorded here. The gallery save below uses the texture and file
            // name, not this path.
            savedImgPath = savePath;
            ToastPlugin.ToastHelper.ShowToast(Localized.GetString("screenshot_save_to_album") + "\n(DCIM/Coloring Belvinix)", true);

            NativeGallery.SaveImageToGallery(tex, "DCIM/Coloring Belvinix", fileName);

            GameObject curtain = GameObject.Find("Curtain");

            curtain.GetComponent<Canvas>().enabled = false;
        }
        /// <summary>
        /// Waits one frame, then shows the Curtain. Each caller hides it again when its coroutine
        /// ends.
        /// </summary>
        IEnumerator ShowLoading()
        {
            yield return null;

            GameObject curtain = GameObject.Find("Curtain");
            curtain.GetComponent<Canvas>().enabled = true;
        }
        /// <summary>
        /// Outside the granted case, the permission flow asks at runtime. A grant runs the same
        /// Curtain-then-render steps. A plain denial shows a toast. A "don't ask again" denial
        /// offers a dialog that can open this app's system settings page.
        /// </summary>
        void SaveSVGToImg()
        {
            if (AndroidPermissionsManager.IsPermissionGranted(WRITE_STORAGE_PERMISSION))
            {
                StartCoroutine(ShowLoading());

                // The render starts 0.05 s after ShowLoading, giving the Curtain a frame to
                // appear.
                Timer.Register(0.05f, () =>
                {
                    StartCoroutine(DownloadSVG());
                });
            }
            else
            {
                AndroidPermissionsManager.RequestPermission(new[] { WRITE_STORAGE_PERMISSION }, new AndroidPermissionCallback(
                      grantedPermission =>
                      {
                          StartCoroutine(ShowLoading());

                          Timer.Register(0.05f, () =>
                          {
                              StartCoroutine(DownloadSVG());
                          });
                      },
                      deniedPermission =>
                      {
                          ToastPlugin.ToastHelper.ShowToast(Localized.GetString("please_set_permissions"), false);
                      },
                      deniedPermissionAndDontAskAgain =>
                      {
                          NativeUI.ShowTwoButtonAlert(
                              "Coloring Belvinix",
                              Localized.GetString("please_set_permissions_in_settings"),
                              Localized.GetString("ok"), Localized.GetString("cancel")).OnComplete
                                  += (int i) => {
                                      // Index 0 is the first button, the localized OK. Cancel
                                      // closes the dialog and does nothing else.
                                      if(i == 0)
                                      {
                                          using (AndroidJavaClass openSettingUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                                          {
                                              using (AndroidJavaObject currentActivityObject = openSettingUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                                              {
                                                  // This builds a "package:<name>" URI for the running
                                                  // app, so the app details settings screen opens for
                                                  // this package.
                                                  string packageName = currentActivityObject.Call<string>("getPackageName");
                                                  using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
                                                  {
                                                      using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
                                                      {
                                                          using (AndroidJavaObject settingsIntent = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                                                          {
                                                              settingsIntent.Call<AndroidJavaObject>("addCategory", new object[] { "android.intent.category.DEFAULT" });
                                                              settingsIntent.Call<AndroidJavaObject>("setFlags", new object[] { 0x10000000 });
                                                              currentActivityObject.Call("startActivity", settingsIntent);
                                                          }
                                                      }
                                                  }
                                              }
                                          }
                                      }
                                  };
                      }));


            }
        }
        /// <summary>
        /// Renders the current picture, whitens its transparent pixels, writes it as a PNG to
        /// persistent storage, and passes it to Instagram as a story, then hides the Curtain.
        /// </summary>
        IEnumerator _ShareSVGToInsta()
        {
            yield return null;

            Texture2D tex;

            {
                GameObject svgCanvasObj;

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    svgCanvasObj = coloringSvgCanvas.gameObject;
                }
                else
                {
                    svgCanvasObj = customSvgCanvas.gameObject;
                }

                // The extra yields spread canvas lookup, render and file write over separate
                // frames.
                yield return null;

                tex = GetCanvasImage(svgCanvasObj, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
            }

            for (int j = 0; j < tex.height; ++j)
            {
                for (int i = 0; i < tex.width; ++i)
                {
                    if (tex.GetPixel(i, j).a < 0.0001)
                    {
                        tex.SetPixel(i, j, Color.white);
                    }
                }
            }

            tex.Apply();

            {
                var bytes = tex.EncodeToPNG();

                string savePath = "";

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    // The path is fixed per mode and picture index, so each share overwrites the
                    // previous file for that picture.
                    savePath = Application.persistentDataPath + "/saveScreen_coloring_" + AppContext.currentGameIdx + ".png";
                }
                else
                {
                    savePath = Application.persistentDataPath + "/saveScreen_custom_" + AppContext.currentGameIdx + ".png";
                }

                savedImgPath = savePath;

                yield return null;

                File.WriteAllBytes(savePath, bytes);
            }

            // The share reads the file from savedImgPath, so the write above has to finish first.
            InstagramKitManager.Share(new StoryContent(savedImgPath, false), OnShareComplete);

            GameObject curtain = GameObject.Find("Curtain");

            curtain.GetComponent<Canvas>().enabled = false;
        }
        /// <summary>
        /// The share result is ignored. Neither success nor an error changes any state.
        /// </summary>
        void OnShareComplete(bool success, string error)
        {
        }
        /// <summary>
        /// Instagram availability is checked before the Curtain is shown, so a missing app leaves
        /// only a toast and no open Curtain.
        /// </summary>
        void ShareSVGToInsta()
        {
            if (!InstagramKitManager.IsAvailable())
            {
                ToastPlugin.ToastHelper.ShowToast(Localized.GetString("instagram_app_is_not_installed"), false);
                return;
            }

            StartCoroutine(ShowLoading());

            Timer.Register(0.05f, () =>
            {
                StartCoroutine(_ShareSVGToInsta());
            });
        }
        
        /// <summary>
        /// Same render, whitening and PNG steps as the Instagram share, but the result goes to the
        /// system share sheet through EasyMobile Sharing.
        /// </summary>
        IEnumerator _ShareSVG()
        {
            yield return null;

            Texture2D tex;

            {
                GameObject svgCanvasObj;

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    svgCanvasObj = coloringSvgCanvas.gameObject;
                }
                else
                {
                    svgCanvasObj = customSvgCanvas.gameObject;
                }

                yield return null;

                tex = GetCanvasImage(svgCanvasObj, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
            }

            for (int j = 0; j < tex.height; ++j)
            {
                for (int i = 0; i < tex.width; ++i)
                {
                    if (tex.GetPixel(i, j).a < 0.0001)
                    {
                        tex.SetPixel(i, j, Color.white);
                    }
                }
            }

            tex.Apply();

            {
                var bytes = tex.EncodeToPNG();

                string savePath = "";

                if (AppContext.gameMode == GameModeEvent.Mode.Normal)
                {
                    // The added "_" before ".png" keeps this file apart from the Instagram file
                    // for the same picture.
                    savePath = Application.persistentDataPath + "/saveScreen_coloring_" + AppContext.currentGameIdx + "_" + ".png";
                }
                else
                {
                    savePath = Application.persistentDataPath + "/saveScreen_custom_" + AppContext.currentGameIdx + "_" + ".png";
                }

                savedImgPath = savePath;

                yield return null;

                File.WriteAllBytes(savePath, bytes);
            }

            // The share call passes savedImgPath, the file just written, with a fixed subject
            // string.
            EasyMobile.Sharing.ShareImage(savedImgPath, "컬러링 루나", "");

            GameObject curtain = GameObject.Find("Curtain");

            curtain.GetComponent<Canvas>().enabled = false;
        }
        /// <summary>
        /// Curtain first, then the render 0.05 s later, as in the other two export buttons.
        /// </summary>
        void ShareSVG()
        {
            StartCoroutine(ShowLoading());

            Timer.Register(0.05f, () =>
            {
                StartCoroutine(_ShareSVG());
            });
        }
        void InitStory()
        {
            // The story is indexed by the system language code. A picture with no entry for that
            // language makes the dictionary lookup throw here.
            string _storyContent = GameHelper.gameData.Games[AppContext.currentGameIdx].Story[AppContext.GetSystemLanguage()];

            GameObject storyObj = GameObject.Find("GameStoryView");
            GameObject storyContent = storyObj.transform.Find("StoryPanel").Find("Content").gameObject;

            // The story content is sized from the number of games, at 800 per game, not from this
            // story's length. For example, 12 games give a width of 9600 and a height of 0.
            GameDataType.Game[] games = GameHelper.gameData.Games;

            var storyText = storyContent.transform.Find("GameStoryText").gameObject;

            storyText.GetComponent<Text>().text = _storyContent;

            // The story text starts fully transparent, keeping its RGB, so something outside this
            // file can fade it in later.
            Color fullTrans = storyText.GetComponent<Text>().color;
            fullTrans.a = 0.0f;

            storyText.GetComponent<Text>().color = fullTrans;

            ((RectTransform)storyContent.transform).SetSize(new Vector2(games.Length * 800, 0));

            // The story canvas is switched off through the Timer 0.01 s later, so it stays enabled
            // for the rest of this frame.
            Timer.Register(0.01f, () =>
            {
                storyObj.GetComponent<Canvas>().enabled = false;
            });
        }

        /// <summary>
        /// Prepares the coloring picture. It sets the background and mode icon, loads the hint
        /// life, and loads the SVG asset named by Asset.Coloring.File. It then builds either an
        /// editable picture or the finished one. It waits one frame before calling the callback.
        /// </summary>
        IEnumerator InitColoringGame(Action callback)
        {
            GameObject.Find("bg").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("bg");
            GameObject.Find("ModeImage").GetComponent<Image>().sprite = Resources.Load<Sprite>("ico_coloring_mode");

            HintButton _hintBtn = GameObject.Find("HintButton").GetComponent<HintButton>();
            // Hint lives come from the saved data of this picture, so each picture keeps its own
            // count.
            _hintBtn.life = GameHelper.gameData.Games[AppContext.currentGameIdx].HintLife;

            if (_hintBtn.life == 0)
            {
                _hintBtn.SetHintText("AD");
            }
            else
            {
                _hintBtn.SetHintText("" + _hintBtn.life);
            }

            bool isCompleted = GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.IsCompleted;

            SVGAsset vectorSvg = (SVGAsset)Resources.Load(GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.File, typeof(SVGAsset));

            // Only the coloring palette strip is used in this mode.
            customScrollCanvas.enabled = false;

            if (!isCompleted)
            {
                if (AppContext.isSandbox) GameObject.Find("CompleteButton").GetComponent<CompleteButton>().SetCompleteMode();

                coloringScrollCanvas.enabled = true;
                GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = true;

                GameObject coloringSvgObj = coloringSvgCanvas.gameObject;
                GameObject _colorScrollView = GameObject.Find("ColoringScrollView");
                SVGRenderer _svgRenderer = coloringSvgObj.GetComponent<SVGRenderer>();

                _svgRenderer.vectorGraphics = vectorSvg;

                // Only the first eight pictures get a computed scale: beginScale plus index times
                // scaleFactor, capped at DefaultCanvasScale. For example, index 3 uses beginScale
                // + 3 * scaleFactor. Pictures from index 8 up keep their scene scale.
                if (AppContext.currentGameIdx < 8)
                {
                    float svgScale = AppContext.beginScale + AppContext.currentGameIdx * AppContext.scaleFactor;

                    _svgRenderer.transform.localScale = new Vector3(Mathf.Min(AppContext.DefaultCanvasScale, svgScale), Mathf.Min(AppContext.DefaultCanvasScale, svgScale), 1);
                }

                // The renderer is rebuilt after the asset and scale are set, so the mesh used by
                // the layers matches them.
                _svgRenderer.UpdateRenderer();

                _colorScrollView.GetComponent<SnapScrollContainer>().InitPaletteButton();

                coloringSvgCanvas.active = true;
                // defaultScale records the scale actually applied, including a capped one, as the
                // canvas's base scale.
                coloringSvgObj.GetComponent<SVGCanvas>().defaultScale = _svgRenderer.transform.localScale.x;

                // Layers are built before palette status is computed.
                coloringSvgObj.GetComponent<SVGCanvas>().InitLayers();

                coloringSvgObj.GetComponent<SVGCanvas>().InitPalettesStatus();

            }
            else
            {
                // A finished picture shows the reset button without animation. Input, navigation
                // and hint are switched off, and the picture is drawn fully colored through
                // DrawOrgLayers.
                if (AppContext.isSandbox) GameObject.Find("CompleteButton").GetComponent<CompleteButton>().SetInitMode();

                topCanvas.gameObject.FindObject("ResetButton").GetComponent<ResetButton>().Show(false);

                coloringScrollCanvas.enabled = false;
                GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = false;

                GameObject.Find("HintButton").GetComponent<HintButton>().Inactive();
                GameObject.Find("MoveCenterButton").GetComponent<Image>().enabled = false;

                GameObject _colorScrollView = GameObject.Find("ColoringScrollView");
                SVGRenderer _svgRenderer = coloringSvgCanvas.GetComponent<SVGRenderer>();

                _svgRenderer.vectorGraphics = vectorSvg;

                if (AppContext.currentGameIdx < 8)
                {
                    float svgScale = AppContext.beginScale + AppContext.currentGameIdx * AppContext.scaleFactor;

                    _svgRenderer.transform.localScale = new Vector3(Mathf.Min(AppContext.DefaultCanvasScale, svgScale), Mathf.Min(AppContext.DefaultCanvasScale, svgScale), 1);
                }

                _svgRenderer.UpdateRenderer();

                _colorScrollView.GetComponent<SnapScrollContainer>().InitPaletteButton();

                coloringSvgCanvas.active = false;
                coloringSvgCanvas.defaultScale = _svgRenderer.transform.localScale.x;

                coloringSvgCanvas.DrawOrgLayers();

                coloringSvgCanvas.InitPalettesStatus();

                GameObject.Find("ColoringCanvas").GetComponent<Canvas>().enabled = false;
                GameObject.Find("ColoringScrollCanvas").GetComponent<Canvas>().enabled = false;
            }

            // The one-frame wait means the callback runs after Start has finished.
            yield return null;

            callback();
        }

        /// <summary>
        /// Prepares the custom picture in the same way. It sets the custom background and icon,
        /// loads the hint life, and loads the SVG asset from Asset.Custom.File. An unfinished
        /// picture is left editable with the finish button visible, and a finished one is shown
        /// locked with Reset and Retouch.
        /// </summary>
        IEnumerator InitCustomGame(Action callback)
        {
            GameObject.Find("bg").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("bg_custom_mode");
            GameObject.Find("ModeImage").GetComponent<Image>().sprite = Resources.Load<Sprite>("ico_custom_mode");

            HintButton _hintBtn = GameObject.Find("HintButton").GetComponent<HintButton>();
            _hintBtn.life = GameHelper.gameData.Games[AppContext.currentGameIdx].HintLife;

            if (_hintBtn.life == 0)
            {
                _hintBtn.SetHintText("AD");
            }
            else
            {
                _hintBtn.SetHintText("" + _hintBtn.life);
            }

            bool isCompleted = GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.IsCompleted;

            // Color palette visible
            GameObject.Find("NavigationCanvas").GetComponent<Canvas>().enabled = !isCompleted;

            // Only the custom palette strip is used in this mode.
            coloringScrollCanvas.enabled = false;

            if (!isCompleted)
            {
                customScrollCanvas.enabled = true;

                SVGRenderer _svgRenderer = customSvgCanvas.GetComponent<SVGRenderer>();
                // The renderer is switched on before its asset is set, because Completed may have
                // left the canvas disabled.
                _svgRenderer.enabled = true;

                SVGAsset vectorSvg = (SVGAsset)Resources.Load(GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.File, typeof(SVGAsset));
                _svgRenderer.vectorGraphics = vectorSvg;

                // The same scale rule as in coloring mode applies, also only for indexes below 8.
                if (AppContext.currentGameIdx < 8)
                {
                    float svgScale = AppContext.beginScale + AppContext.currentGameIdx * AppContext.scaleFactor;

                    _svgRenderer.transform.localScale = new Vector3(Mathf.Min(AppContext.DefaultCanvasScale, svgScale), Mathf.Min(AppContext.DefaultCanvasScale, svgScale), 1);
                }

                _svgRenderer.UpdateRenderer();

                GameObject.Find("CustomScrollView").GetComponent<SnapScrollContainer>().InitPaletteButton();

                customSvgCanvas.active = true;
                customSvgCanvas.defaultScale = _svgRenderer.transform.localScale.x;

                customSvgCanvas.InitLayers();

                GameObject.Find("HintButton").GetComponent<HintButton>().Active();
                GameObject.Find("MoveCenterButton").GetComponent<Image>().enabled = true;

                // The finish button appears without a fade when the scene opens.
                EnableCustomFinishButton(false);
            }
            else
            {
                // Reset and Retouch are shown without animation for a finished custom picture.
                topCanvas.gameObject.FindObject("ResetButton").GetComponent<ResetButton>().Show(false);
                topCanvas.gameObject.FindObject("RetouchButton").GetComponent<RetouchButton>().Show(false);

                customScrollCanvas.enabled = false;

                SVGRenderer _svgRenderer = customSvgCanvas.GetComponent<SVGRenderer>();
                _svgRenderer.enabled = true;

                SVGAsset vectorSvg = (SVGAsset)Resources.Load(GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.File, typeof(SVGAsset));
                _svgRenderer.vectorGraphics = vectorSvg;

                if (AppContext.currentGameIdx < 8)
                {
                    float svgScale = AppContext.beginScale + AppContext.currentGameIdx * AppContext.scaleFactor;

                    _svgRenderer.transform.localScale = new Vector3(Mathf.Min(AppContext.DefaultCanvasScale, svgScale), Mathf.Min(AppContext.DefaultCanvasScale, svgScale), 1);
                }

                _svgRenderer.UpdateRenderer();

                GameObject.Find("CustomScrollView").GetComponent<SnapScrollContainer>().InitPaletteButton();

                customSvgCanvas.active = true;
                customSvgCanvas.defaultScale = _svgRenderer.transform.localScale.x;

                // Layers are built like an editable picture, then the canvas is disabled below, so
                // the picture shows but takes no input.
                customSvgCanvas.InitLayers();

                GameObject.Find("HintButton").GetComponent<HintButton>().Inactive();
                GameObject.Find("MoveCenterButton").GetComponent<Image>().enabled = false;

                DisableCustomFinishButton(false);

                // The custom scroll canvas was already disabled above, and disabling it again here
                // has no further effect.
                customScrollCanvas.enabled = false;
                customSvgCanvas.enabled = false;
                customSvgCanvas.active = false;
            }

            yield return null;

            callback();
        }

        /// <summary>
        /// Acts only in normal mode. GetCanvasImage calls it before each render, and in custom mode
        /// that call changes nothing.
        /// </summary>
        public void ResetColoringGame()
        {
            if (AppContext.gameMode != GameModeEvent.Mode.Normal) return;

            coloringSvgCanvas.InitLayers();
        }
        
        /// <summary>
        /// Acts only in custom mode, like ResetColoringGame does for normal mode.
        /// </summary>
        public void ResetCustomGame()
        {
            if (AppContext.gameMode != GameModeEvent.Mode.Custom) return;

            customSvgCanvas.InitLayers();
        }

        /// <summary>
        /// Blocks input on the current mode's UI with its CanvasGroup and turns its SVG canvas off.
        /// resumeGame undoes these same four settings.
        /// </summary>
        void pauseGame()
        {
            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                CanvasGroup canvasGroup = GameObject.Find("ColoringCanvas").GetComponent<CanvasGroup>();
                canvasGroup.interactable = false;           // 버튼 클릭 방지
                canvasGroup.blocksRaycasts = false;         // 버튼 클릭 방지
                coloringSvgCanvas.enabled = false;
                coloringSvgCanvas.active = false;
            }
            else
            {
                CanvasGroup canvasGroup = GameObject.Find("CustomCanvas").GetComponent<CanvasGroup>();
                canvasGroup.interactable = false;           // 버튼 클릭 방지
                canvasGroup.blocksRaycasts = false;         // 버튼 클릭 방지
                customSvgCanvas.enabled = false;
                customSvgCanvas.active = false;
            }
        }

        /// <summary>
        /// Restores input and the SVG canvas for whichever mode is active.
        /// </summary>
        void resumeGame()
        {
            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                CanvasGroup canvasGroup = GameObject.Find("ColoringCanvas").GetComponent<CanvasGroup>();
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
                coloringSvgCanvas.enabled = true;
                coloringSvgCanvas.active = true;
            }
            else
            {
                CanvasGroup canvasGroup = GameObject.Find("CustomCanvas").GetComponent<CanvasGroup>();
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
                customSvgCanvas.enabled = true;
                customSvgCanvas.active = true;
            }
        }

        void DismissSettingsModal()
        {
            resumeGame();
        }
        void ShowSettingsModal()
        {
            pauseGame();
        }
        /// <summary>
        /// Disables the custom SVG canvas and the top canvas's input before opening the picker,
        /// whatever the game mode is.
        /// </summary>
        void ShowColorPicker()
        {
            customSvgCanvas.enabled = false;
            customSvgCanvas.active = false;

            CanvasGroup canvasGroup = topCanvas.GetComponent<CanvasGroup>();
            canvasGroup.interactable = false;           // 버튼 클릭 방지
            canvasGroup.blocksRaycasts = false;         // 버튼 클릭 방지

            colorPickerController.Show();
        }
        /// <summary>
        /// The picker hides at once. The custom canvas and the top canvas get input back 0.1 s
        /// later, not in the same frame.
        /// </summary>
        void DismissColorPicker()
        {
            Timer.Register(0.1f, () =>
            {
                customSvgCanvas.enabled = true;
                customSvgCanvas.active = true;

                CanvasGroup canvasGroup = topCanvas.GetComponent<CanvasGroup>();
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            });

            colorPickerController.Hide();
        }

        /// <summary>
        /// Applies the color shown in SelectedColor to the selected custom palette button. The
        /// button frame becomes white, and the inner image, the button's color and the current
        /// custom color all take the new color. The color is saved as "#RRGGBB" without alpha, for
        /// example "#FF0000" for pure red, under the button's index.
        /// </summary>
        void OkPicker()
        {
            Image selectedColor = GameObject.Find("SelectedColor").GetComponent<Image>();

            AppContext.selectedCustomPaletteButton.GetComponent<ProceduralImage>().color = Color.white;

            ProceduralImage innerImg = AppContext.selectedCustomPaletteButton.transform.GetChild(0).GetComponent<ProceduralImage>();

            innerImg.color = selectedColor.color;

            AppContext.selectedCustomPaletteButton.color = selectedColor.color;
            AppContext.currentCustomColor = selectedColor.color;

            string colorHex = "#" + ColorUtility.ToHtmlStringRGB(innerImg.color);

            // The key is the slot index as a string, the same map Start loads into
            // AppContext.palettes.
            GameHelper.gameData.Palettes[AppContext.currentGameIdx].Colors["" + AppContext.selectedCustomPaletteButton.idx] = colorHex;
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

            DismissColorPicker();
        }

        void CancelPicker()
        {
            DismissColorPicker();
        }

        /// <summary>
        /// Rasterizes the object's SVG mesh into a new texture. The caller owns the returned
        /// texture. When scale is below 1, a resized copy is returned and the full-size render is
        /// destroyed. For example, 0.5 halves both sides. A scale of 1 or more returns the render
        /// unchanged.
        /// </summary>
        Texture2D GetCanvasImage(GameObject gameObject, float scale)
        {
            // This rebuilds coloring layers first, in normal mode only, so the render reflects
            // freshly rebuilt layers.
            ResetColoringGame();

            string svgFile = gameObject.GetComponent<SVGRenderer>().vectorGraphics.svgFile;

            Texture2D tex;
            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

            SVGImporterUtil.GetTextures2(svgFile, meshFilter.mesh, out tex, 4, 250, FilterMode.Bilinear);

            if (scale < 1.0f)
            {

                Texture2D res = TextureUtils.ResizeTexture(tex, TextureUtils.ImageFilterMode.Biliner, scale);
                Destroy(tex);

                return res;
            }
            else
            {
                return tex;
            }
        }

        /// <summary>
        /// Works like GetCanvasImage, but lets the caller choose the texture format, and passes 16
        /// instead of 4 to the SVG texture call.
        /// </summary>
        Texture2D GetCanvasImageFormat(TextureFormat format, GameObject gameObject, float scale)
        {
            ResetColoringGame();

            Texture2D tex;
            string svgFile = gameObject.GetComponent<SVGRenderer>().vectorGraphics.svgFile;

            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

            SVGImporterUtil.GetTexturesFormat(format, svgFile, meshFilter.mesh, out tex, 16, 250, FilterMode.Bilinear);

            if (scale < 1.0f)
            {
                Texture2D res = TextureUtils.ResizeTexture(tex, TextureUtils.ImageFilterMode.Biliner, scale);
                Destroy(tex);

                return res;
            }
            else
            {
                return tex;
            }
        }

        /// <summary>
        /// Removes the hint layer, renders a thumbnail, and writes the game data. It then writes
        /// the PNG through BeginWrite with the given callback and caches the texture in
        /// AppContext.thumbnails. Errors while opening or writing are printed to the console and
        /// not rethrown.
        /// </summary>
        void SaveThumbnailImage(GameObject gameObject, string path, string mode, AsyncCallback callback)
        {

            gameObject.GetComponent<SVGCanvas>().RemoveHintLayer();

            Texture2D tex = GetCanvasImage(gameObject, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
            var bytes = tex.EncodeToPNG();
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

            try
            {
                using (var sourceStream = File.Create(path + ".png"))
                {
                    sourceStream.BeginWrite(bytes, 0, bytes.Length, callback, sourceStream);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            bytes = null;

            // The texture is cached only when the mode string matches the current game mode and
            // the thumbnail array exists; otherwise only the file is written.
            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                if (mode.Equals("coloring"))
                {
                    if (AppContext.thumbnails != null)
                    {
                        AppContext.thumbnails[AppContext.currentGameIdx] = tex;
                    }
                }
            }
            else
            {
                if (mode.Equals("custom"))
                {
                    if (AppContext.thumbnails != null)
                    {
                        AppContext.thumbnails[AppContext.currentGameIdx] = tex;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the callback version, but the PNG is written synchronously with
        /// File.WriteAllBytes, and any IO error is passed on to the caller. EndScreen uses this
        /// version.
        /// </summary>
        void SaveThumbnailImage(GameObject gameObject, string path, string mode)
        {
            gameObject.GetComponent<SVGCanvas>().RemoveHintLayer();

            Texture2D tex = GetCanvasImage(gameObject, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
            var bytes = tex.EncodeToPNG();
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

            File.WriteAllBytes(path + ".png", bytes);

            // A matching mode string updates the in-memory thumbnail of this picture, so the stage
            // list can show it without reading the file again.
            if (AppContext.gameMode == GameModeEvent.Mode.Normal)
            {
                if (mode.Equals("coloring"))
                {
                    if (AppContext.thumbnails != null)
                    {
                        AppContext.thumbnails[AppContext.currentGameIdx] = tex;
                    }
                }
            }
            else
            {
                if (mode.Equals("custom"))
                {
                    if (AppContext.thumbnails != null)
                    {
                        AppContext.thumbnails[AppContext.currentGameIdx] = tex;
                    }
                }
            }
            bytes = null;
        }

        /// <summary>
        /// Used when the app is paused. It writes the thumbnail PNG and game data synchronously,
        /// but does not update AppContext.thumbnails.
        /// </summary>
        void SaveThumbnailImageSync(GameObject gameObject, string path)
        {
            gameObject.GetComponent<SVGCanvas>().RemoveHintLayer();

            var bytes = GetCanvasImage(gameObject, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE).EncodeToPNG();
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

            File.WriteAllBytes(path + ".png", bytes);

            bytes = null;
        }
    }
