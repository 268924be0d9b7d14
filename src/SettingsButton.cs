/*
 * Drives an animated settings panel. Start finds the settings objects by name, builds paused,
 * reusable DOTween sequences and wires the button listeners. Each open or close then plays every
 * sequence forward or backward. Opening blocks the stage canvas and binds the toggles to handlers
 * that save each change to the local JSON game data; closing hides the panel once the line
 * sequence has rewound. The data rows send that data to Play Games cloud storage or load it back;
 * a load rebuilds every thumbnail PNG with a temporary SVG renderer, then pushes the loaded values
 * onto the toggles and the current view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using ColoringBelvinix.Event;
using UnityFx.Async;
using SVGImporter;
using PaintCraftPro.SVGImporter;
using ColoringBelvinix;
using GooglePlayGames.BasicApi.SavedGame;
using ToastPlugin;
using pEventBus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reacts to clicks on its own object as well as on the gear and close buttons; all three routes
/// set the same isClicked flag, so they stay in step.
/// </summary>
public class SettingsButton : MonoBehaviour, IPointerClickHandler
{
  /// <summary>
  /// One node per animated row, in objectList order from Start; the size 19 must match that list's
  /// length.
  /// </summary>
  private TweenNode[] _txtRevealTweens = new TweenNode[19];
  private Sequence[] _txtRevealInTweens = new Sequence[19];
  private Sequence[] _txtRevealOutTweens = new Sequence[19];

  /// <summary>
  /// Length in seconds of every panel sequence; the row timings are cut from it.
  /// </summary>
  private float _duration = 1f;
  /// <summary>
  /// Stagger step between rows in seconds; with 19 rows the last row starts 0.95 s in.
  /// </summary>
  private float _time = 0.05f;

  /// <summary>
  /// Pairs a row object with the anchored X it slides to when shown and the X it returns to when
  /// hidden.
  /// </summary>
  private class TweenObject
  {
    private GameObject _gameObject;
    private float _targetPosX;
    private float _initPosX;

    public GameObject gameObject => _gameObject;
    public float targetPosX => _targetPosX;
    public float initPosX => _initPosX;

    public TweenObject(GameObject gameObject, float targetPosX, float initPosX)
    {
      _gameObject = gameObject;
      _targetPosX = targetPosX;
      _initPosX = initPosX;
    }
  }

  public RectTransform settingsCanvas;
  public GameObject settingsPanel;

  [HideInInspector]
  private bool isClicked = false;
  /// <summary>
  /// Raised once for each backward play in PlayTween, so four times per close; once it is above
  /// zero, ShowSettingsModal stops binding toggle listeners.
  /// </summary>
  private int clickCount = 0;

  /// <summary>
  /// These sequences are paused and never auto-killed, so the same instance can play forward and
  /// backward on every open and close.
  /// </summary>
  private Sequence _bgFadeInTween;
  private Sequence _lineTween;
  private Sequence _gearTween;
  private Sequence _closeButtonTween;

  private GameObject selectedToggle = null;
  private int selectedCount = 0;

  /// <summary>
  /// Temporary renderer created by _SaveThumbnailData and destroyed by LoadData after the refresh
  /// ends.
  /// </summary>
  private GameObject _tmpSVGRenderer;
  /// <summary>
  /// Sync dialog shown during a load; both thumbnail coroutines report progress to it.
  /// </summary>
  private SyncAlert _alert;
  private int _loadingCount;

  /// <summary>
  /// Every GameObject.Find here needs the named object to be active in the scene at Start; a
  /// missing one throws and leaves every later listener and tween unbuilt.
  /// </summary>
  void Start()
  {
    GameObject target;
    target = GameObject.Find("settings_bg");
    var image = GameObject.Find("settings_bg").GetComponent<Image>();

    // Fades the background image to full alpha; playing backward restores whatever alpha it had
    // when this sequence was built.
    _bgFadeInTween = DOTween
      .Sequence()
      .SetAutoKill(false)
      .Pause()
      .Append(image.DOFade(1, _duration).SetEase(Ease.InOutSine));

    target = GameObject.Find("btn_settings_line");
    
    var rectTransform = target.GetComponent<RectTransform>();

    var lineOffsetY = -1850f;
    
    // SetRelative makes the end point the start offsetMin plus (0, -1850), so backward play
    // returns the line to where it began.
    _lineTween = DOTween.Sequence()
      .SetAutoKill(false)
      .Pause()
      .Append(
        DOTween.To(
          ()=> rectTransform.offsetMin, 
          x=> rectTransform.offsetMin = x, 
          new Vector2(0, lineOffsetY), 
          _duration
        ).SetRelative(true).SetEase(Ease.InOutSine)
      )
    ;

    target = GameObject.Find("settings_gear");
    var button = target.GetComponent<Button>();
    // Each press flips the state: opening plays the row in-tweens, closing plays the out-tweens,
    // and only opening runs ShowSettingsModal; the close is finished by the line tween's OnRewind.
    button.onClick.AddListener(() => {
      isClicked = !isClicked;
      if(isClicked) {
        PlayTxtTweens(_txtRevealTweens.GetEnumerator(), false);
      } else {
        PlayTxtTweens(_txtRevealTweens.GetEnumerator(), true);
      }
      StartAnimation(isClicked);

      AppContext.isShowSettings = isClicked;
      if(isClicked) {
        ShowSettingsModal();
      }
    });
    // FastBeyond360 makes the gear spin a full turn instead of treating 360 degrees as no change.
    _gearTween = DOTween
      .Sequence()
      .SetAutoKill(false)
      .Pause()
      .Append(
        target.GetComponent<RectTransform>()
        .DORotate(new Vector3(0, 0, 360), _duration, RotateMode.FastBeyond360)
        .SetEase(Ease.InOutSine)
      )
    ;

    target = GameObject.Find("btn_settings_close");
    var closeButton = target.GetComponent<Button>();
    // isClicked is cleared first, so this listener always takes the reverse branch and closes,
    // even when pressed twice.
    closeButton.onClick.AddListener(() => {
      isClicked = false;
      if(isClicked) {
        PlayTxtTweens(_txtRevealTweens.GetEnumerator(), false);
      } else {
        PlayTxtTweens(_txtRevealTweens.GetEnumerator(), true);
      }
      StartAnimation(isClicked);

      AppContext.isShowSettings = false;
    });
    // Join runs the scale and the spin together, so both end after the same _duration.
    _closeButtonTween = DOTween
      .Sequence()
      .SetAutoKill(false)
      .Pause()
      .Append(
        target.GetComponent<RectTransform>()
        .DOScale(new Vector3(1, 1, 1), _duration)
        .SetEase(Ease.InOutSine)
      )
      .Join(
        target.GetComponent<RectTransform>()
        .DORotate(new Vector3(0, 0, 360), _duration, RotateMode.FastBeyond360)
        .SetEase(Ease.InOutSine)
      )  
    ;

    target = GameObject.Find("txt_how_to");
    var howToButton = target.GetComponent<Button>();
    howToButton.onClick.AddListener(() => {
      ShowHowTo();
    });

    // These rows also appear in objectList below, so the same objects slide in and act as buttons.
    target = GameObject.Find("txt_data_save");
    var dataSaveButton = target.GetComponent<Button>();
    dataSaveButton.onClick.AddListener(() => {
      SaveData();
    });

    target = GameObject.Find("txt_data_load");
    var dataLoadButton = target.GetComponent<Button>();
    dataLoadButton.onClick.AddListener(() => {
      LoadData();
    });

    target = GameObject.Find("txt_prologue");
    var prologueButton = target.GetComponent<Button>();
    prologueButton.onClick.AddListener(() => {
      ShowPrologue();
    });

    target = GameObject.Find("txt_epilogue");
    var epilogueButton = target.GetComponent<Button>();
    epilogueButton.onClick.AddListener(() => {
      ShowEpilogue();
    });

    // 対象オブジェクトをリスト化
    Ease ease = Ease.OutExpo;

    // 目標位置
    float soundX = 248f;

    // 初期位置
    float hideX = -1300f;

    // x座標
    float dataX = 285f;
    float horizontalX = 200f;

    // 目標位置
    float bgmX, epilogueX;
    bgmX = epilogueX = 285f; 
    float pressHoldX = 225f;
    float howToX = 205f;
    float prologueX = 265f;
    float vibrationX = 240f;

    var objectList = new TweenObject[]{
      new TweenObject(GameObject.Find("txt_sound"),   soundX,   hideX),
      new TweenObject(GameObject.Find("horizontal1"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_bgm1"), bgmX,   hideX),
      new TweenObject(GameObject.Find("txt_bgm2"), bgmX,   hideX),
      new TweenObject(GameObject.Find("txt_bgm3"), bgmX,   hideX),
      new TweenObject(GameObject.Find("horizontal2"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_press_hold"),   pressHoldX,   hideX),
      new TweenObject(GameObject.Find("horizontal3"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_vibration"),   vibrationX,   hideX),
      new TweenObject(GameObject.Find("horizontal4"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_data_save"), dataX,   hideX),
      new TweenObject(GameObject.Find("horizontal5"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_data_load"), dataX,   hideX),
      new TweenObject(GameObject.Find("horizontal6"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_how_to"), howToX,   hideX),
      new TweenObject(GameObject.Find("horizontal7"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_prologue"), prologueX,   hideX),
      new TweenObject(GameObject.Find("horizontal8"), horizontalX,  hideX),
      new TweenObject(GameObject.Find("txt_epilogue"), epilogueX,   hideX)
    };

    for (int i = 0; i < objectList.Length; i++) {
      target = objectList[i].gameObject;
      float horDestX = objectList[i].targetPosX;
      float horInitX = objectList[i].initPosX;
      
      // Row i waits (i+1)*0.05 s and moves for 1 - 0.05*(i+1) s, so delay plus move always equals
      // _duration: rows set off top-down but land together. Row 0 waits 0.05 s and moves for 0.95
      // s; row 18 waits 0.95 s and moves for 0.05 s.
      _txtRevealInTweens[i] = DOTween
      .Sequence()
      .SetAutoKill(false)
      .Pause()
      .Append(
        target.GetComponent<RectTransform>()
        .DOAnchorPosX(horDestX, _duration - _time * (i+1))
        .SetDelay((i + 1) * _time)
        .SetEase(ease)
      );

      // Out-tweens mirror this with 19 - i: row 18 waits 0.05 s and moves for 0.95 s, while row 0
      // waits 0.95 s, so the rows leave bottom-up, back to hideX.
      _txtRevealOutTweens[i] = DOTween
        .Sequence()
        .SetAutoKill(false)
        .Pause()
        .Append(
          target.GetComponent<RectTransform>()
          .DOAnchorPosX(horInitX, _duration - _time * (objectList.Length - i))
          .SetDelay((objectList.Length - i) * _time)
          .SetEase(ease)
        );
      // Pairing each row's in and out tween lets PlayTxtTween hand over from one to the other
      // midway.
      _txtRevealTweens[i] = new TweenNode(_txtRevealInTweens[i], _txtRevealOutTweens[i]);
    }

    // OnRewind fires when backward play reaches the start, so the canvas is hidden and input
    // restored only after the closing animation ends.
    _lineTween.OnRewind(() => {
        Debug.Log("DismissSettingsModal");
        DismissSettingsModal();
      }
    );
  }

  /// <summary>
  /// Writes the whole game data to the JSON at persistentDataPath/gameDataPath straight away, then
  /// stops playback, or starts and refreshes it.
  /// </summary>
  private void OnToggleSound(bool isChecked)
  {
    GameHelper.gameData.Settings.Sound = isChecked;
    var settingJsonPath = Application.persistentDataPath + "/" + AppContext.gameDataPath;
    GameHelper.WriteJsonData(settingJsonPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
    if(!isChecked) {
      GameObject.Find("SoundController").GetComponent<SoundController>().Stop();
    }else{
      // The playlist starts here when the app was launched with sound off.
      GameObject.Find("SoundController").GetComponent<SoundController>().InitPlay();
      GameObject.Find("SoundController").GetComponent<SoundController>().Refresh(true);
    }
  }

  /// <summary>
  /// The toggle object's name is both the key into Settings.Bgm and the track name passed to
  /// SoundController. The bool from the event is ignored in favour of toggle.isOn. Turning a track
  /// on also makes it SelectedBgm; turning it off leaves SelectedBgm unchanged.
  /// </summary>
  private void OnToggleBgm(GameObject bgm, Toggle toggle)
  {
    GameHelper.gameData.Settings.Bgm[bgm.name] = toggle.isOn;
    if(toggle.isOn) {
      GameHelper.gameData.Settings.SelectedBgm = bgm.name;
    }
    
    var settingJsonPath = Application.persistentDataPath + "/" + AppContext.gameDataPath;
    GameHelper.WriteJsonData(settingJsonPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
    GameObject.Find("SoundController").GetComponent<SoundController>().Refresh(bgm.name);
  }

  /// <summary>
  /// Like the other toggle handlers, this saves the full game data, not only the changed flag.
  /// </summary>
  private void OnToggleVibrator(bool isChecked)
  {
    GameHelper.gameData.Settings.Vibrator = isChecked;
    var settingJsonPath = Application.persistentDataPath + "/" + AppContext.gameDataPath;
    GameHelper.WriteJsonData(settingJsonPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
  }
  private void OnTogglePressAndHold(bool isChecked)
  {
    GameHelper.gameData.Settings.PressAndHold = isChecked;
    var settingJsonPath = Application.persistentDataPath + "/" + AppContext.gameDataPath;
    GameHelper.WriteJsonData(settingJsonPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
  }

  /// <summary>
  /// Looks the canvas up on every call and lets its HowToPlay component show itself.
  /// </summary>
  private void ShowHowTo() 
  {
    GameObject howToCanvas = GameObject.Find("HowToPlayCanvas");
    var howToPlay = howToCanvas.GetComponent<HowToPlay>();
    howToPlay.Show();
  }

  /// <summary>
  /// The curtain blocks input until Play Games init reports back. It is hidden on both the success
  /// and failure paths; the "saved" toast is shown only when the cloud write succeeds.
  /// </summary>
  private void SaveData()
  {
    // With no connection, only a toast appears; the curtain is never enabled on that path.
    StartCoroutine(NetworkUtils.checkInternetConnection((isConnected) => {
      if(!isConnected) {
        ToastHelper.ShowToast(Localized.GetString("please_check_the_network_status"), false);
        return;
      }

      var curtain = GameObject.Find("Curtain").GetComponent<Canvas>();
      curtain.enabled = true;

      // Play Games init runs 0.1 s after the curtain is enabled.
      Timer.Register(0.1f, ()=> {
        PlayGameServiceHelper.Init((success) => {
          if(success) {
            var settingJsonPath = Application.persistentDataPath + "/" + AppContext.gameDataPath;
            // Uploads the same JSON text the local file would hold, serialized from the in-memory
            // game data.
            GameHelper.WriteCloudData(settingJsonPath, GameDataType.Serialize.ToJson(GameHelper.gameData), (status, metadata) => {
                ToastHelper.ShowToast(Localized.GetString(status == SavedGameRequestStatus.Success ? "saved" : "please_try_again"), false);
              }
            );
          }else {
            ToastHelper.ShowToast(Localized.GetString("please_try_again"), false);
          }
          curtain.enabled = false;
        });
      });
    }));
  }

  /// <summary>
  /// In sandbox mode the cloud is skipped and the local file is simply reloaded. Both paths then
  /// regenerate thumbnails and refresh the views before pushing the loaded values onto the toggles.
  /// </summary>
  private void LoadData()
  {
    if(AppContext.isSandbox) {
      _loadingCount = 0;
      _alert = GameObject.Find("SyncCanvas").GetComponent<SyncAlert>();
      _alert.Show();
      GameHelper.LoadGameData();
      Timer.Register(0.1f, () => {
        StartCoroutine(_SaveThumbnailData(() => {
          StartCoroutine(_RefreshThumbnails(() => {
            RefreshToggleButton();
            ToastHelper.ShowToast(Localized.GetString("data_has_been_loaded"), false);
            _alert.Hide();
            // The renderer is destroyed through the main-thread queue, after both coroutines have
            // finished with it.
            AsyncUtility.SendToMainThread(() => {
              if(_tmpSVGRenderer != null) {
                Destroy(_tmpSVGRenderer);
              }
            });
          }));
        }));
      });
      return;
    }

    StartCoroutine(NetworkUtils.checkInternetConnection((isConnected) => {
      if(!isConnected) {
        ToastHelper.ShowToast(Localized.GetString("please_check_the_network_status"), false);
        return;
      }
      // _loadingCount counts steps across both coroutines, Games.Length each, so progress goes
      // from 0 to 1 over two passes. Example: 10 games gives steps of 1/20.
      _loadingCount = 0;
      // This toast only warns; the load still goes ahead.
      if(GameHelper.gameData.IsLoadCloudData) {
        ToastHelper.ShowToast(Localized.GetString("data_has_already_loaded_from_the_server"), false);
      }

      _alert = GameObject.Find("SyncCanvas").GetComponent<SyncAlert>();
      _alert.Show();

      Timer.Register(0.1f, ()=> {
        GameHelper.LoadCloudGameData((filename, status, bytes) => {
          // A null array counts as a failed fetch; an empty array means the server holds no save.
          if(bytes == null) {
            _alert.Hide();
            ToastHelper.ShowToast(Localized.GetString("please_check_the_network_status"), false);
            return;
          }

          if(bytes.Length > 0) {
            var loadData = GameDataType.GameData.FromJson(Encoding.UTF8.GetString(bytes));
            // Set before writing, so the saved file carries the flag and the next load shows the
            // already-loaded warning.
            loadData.IsLoadCloudData = true;

            // The cloud copy overwrites the local file, and LoadGameData reads it back so every
            // later step uses the loaded data.
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(loadData));
            GameHelper.LoadGameData();

            StartCoroutine(_SaveThumbnailData(() => {
              StartCoroutine(_RefreshThumbnails(() => {
                RefreshToggleButton();
                ToastHelper.ShowToast(Localized.GetString("data_has_been_loaded"), false);
                _alert.Hide();
                AsyncUtility.SendToMainThread(() => {
                  if(_tmpSVGRenderer != null) {
                    Destroy(_tmpSVGRenderer);
                  }
                });
              }));
            }));

          }else{
            _alert.Hide();
            ToastHelper.ShowToast(Localized.GetString("there_is_no_saved_data"), false);
          }
        });
      });
    }));
  }

  /// <summary>
  /// Renders the coloring and the custom thumbnail for each game index, one game per frame, and
  /// writes them as PNGs. Progress is reported before each game, so this pass fills the first half
  /// of the bar, starting at 0.
  /// </summary>
  private IEnumerator _SaveThumbnailData(Action callback) 
  {
    var idx = 0;
    SVGRenderer renderer;
    
    GameDataType.Game[] _games = GameHelper.gameData.Games;
    // The prefab is parented to this object's parent with worldPositionStays false and kept in
    // _tmpSVGRenderer, so LoadData can destroy it later.
    var _tmpSVGRendererAsset = Resources.Load("TmpSVGRenderer") as GameObject;
    _tmpSVGRenderer = Instantiate(
      _tmpSVGRendererAsset, 
      transform.parent, 
      false
    );
    renderer = _tmpSVGRenderer.GetComponent<SVGRenderer>();

    _alert.StartProgress();
    foreach (GameDataType.Game game in _games) {
      _alert.Progress((float)_loadingCount / (GameHelper.gameData.Games.Length * 2));

      // The same SVG feeds both thumbnails; SVGHelper.InitLayers chooses what is drawn for each
      // mode and index.
      var svgAsset = Resources.Load<SVGAsset>(game.Asset.Coloring.File);      
      renderer.vectorGraphics = svgAsset;

      // idx is the game's position in Games and names the files; for example, the third game
      // writes files ending in _2.png under both coloring and custom.
      SaveThumbnailImageSync(renderer, "coloring", idx, Application.persistentDataPath + "/coloring/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + idx);
      SaveThumbnailImageSync(renderer, "custom", idx, Application.persistentDataPath + "/custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" + idx);

      _loadingCount += 1;
      idx += 1;
      yield return null;
    }
    callback();
  }

  /// <summary>
  /// For each game, reads back the PNG for the current game mode and loads it into the i-th
  /// RawImage under StageContent. That list must follow the order of Games and be at least as long.
  /// </summary>
  private IEnumerator _RefreshThumbnails(Action callback) 
  {
    GameDataType.Game[] games = GameHelper.gameData.Games;
    GameObject content = GameObject.Find("StageContent");
    byte[] bytes;
    
    StageCanvasController stageCanvas = GameObject.Find("StageCanvas").GetComponent<StageCanvasController>();

    for (int i = 0; i < games.Length; i++) {
      var filePath = "";
      if(AppContext.gameMode == GameModeEvent.Mode.Coloring) {
        filePath = Application.persistentDataPath + "/coloring/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + i + ".png";
      }else{
        filePath = Application.persistentDataPath + "/custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" + i + ".png";
      }
      // ReadAllBytes throws if the PNG is missing, which ends the coroutine before the callback
      // runs.
      bytes = File.ReadAllBytes(filePath);

      (content.GetComponentsInChildren<RawImage>()[i].texture as Texture2D).LoadImage(bytes);
      _loadingCount += 1;

      // Progress is reported after the increment, so with n games the last step reaches 2n/2n = 1.
      _alert.Progress((float)_loadingCount / (GameHelper.gameData.Games.Length * 2));
      yield return null;
    }
    bytes = null;

    // Rebuilds the stage, then switches mode if the loaded LastMode differs from the stage's
    // current mode.
    stageCanvas.SetGameStage();
    if(!stageCanvas.stageMode.Equals(GameHelper.gameData.LastMode)) {
      GameObject.Find("StageModeButtonHandler").GetComponent<StageModeButtonHandler>().SwitchMode();
    }

    // Only the current scene's view is refreshed; its controller sits on a canvas with a different
    // name in each scene.
    if(AppContext.currentScene.Equals("LaunchView")) {
      GameObject.Find("SelectUICanvas").GetComponent<SelectViewController>().RefreshView();
    } else if (AppContext.currentScene.Equals("SelectView")) {
      GameObject.Find("UICanvas").GetComponent<SelectViewController>().RefreshView();
    } else if (AppContext.currentScene.Equals("GameView")) {
      // The open picture shows the loaded progress again (the thumbnails were drawn on its asset too).
      GameObject.Find("GameController").GetComponent<GameController>().ResetColoringGame();
      GameObject.Find("GameController").GetComponent<GameController>().ResetCustomGame();
    }

    callback();
  }

  /// <summary>
  /// The prologue canvas also uses the Epilogue component.
  /// </summary>
  private void ShowPrologue() 
  {
    GameObject prologueCanvas = GameObject.Find("PrologueCanvas");
    var prologue = prologueCanvas.GetComponent<Epilogue>();
    prologue.Show();    
  }

  private void ShowEpilogue()
  {
    GameObject epilogueCanvas = GameObject.Find("EpilogueCanvas");
    var epilogue = epilogueCanvas.GetComponent<Epilogue>();
    epilogue.Show();    
  }

  /// <summary>
  /// Blocks the stage, raises Show and enables the canvas on every open; the toggle binding below
  /// runs only until the first close.
  /// </summary>
  private void ShowSettingsModal()
  {
    var stageCanvas = GameObject.Find("StageCanvas");
    if(stageCanvas != null) {
      var stage = stageCanvas.GetComponent<CanvasGroup>();
      stage.interactable = stage.blocksRaycasts = false;
    }

    EventBus<SettingsEvent>.Raise(new SettingsEvent { state = SettingsEvent.State.Show});

    var settingsCanvas = GameObject.Find("SettingsCanvas");
    var canvas = settingsCanvas.GetComponent<Canvas>();
    canvas.enabled = true;

    // Listeners are added and never removed, so binding again would stack handlers, each saving
    // once per copy.
    if(clickCount > 0) return;

    var sound = GameObject.Find("sound");
    // isOn is set before AddListener, so applying the saved value does not fire the handler.
    sound.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Sound;
    sound.GetComponent<Toggle>().onValueChanged.AddListener(OnToggleSound);

    var bgm1 = GameObject.Find("bgm1");
    bgm1.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm1"];
    bgm1.GetComponent<Toggle>().onValueChanged.AddListener((bool a) => OnToggleBgm(bgm1, bgm1.GetComponent<Toggle>()));

    var bgm2 = GameObject.Find("bgm2");
    bgm2.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm2"];
    bgm2.GetComponent<Toggle>().onValueChanged.AddListener((bool a) => OnToggleBgm(bgm2, bgm2.GetComponent<Toggle>()));

    var bgm3 = GameObject.Find("bgm3");
    bgm3.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm3"];
    bgm3.GetComponent<Toggle>().onValueChanged.AddListener((bool a) => OnToggleBgm(bgm3, bgm3.GetComponent<Toggle>()));

    var vibration = GameObject.Find("toggle_vibration");
    // An unset vibration flag shows as off.
    if(GameHelper.gameData.Settings.Vibrator == null) {
      vibration.GetComponent<Toggle>().isOn = false;
    }else{
      vibration.GetComponent<Toggle>().isOn = (bool)GameHelper.gameData.Settings.Vibrator;
    }
    vibration.GetComponent<Toggle>().onValueChanged.AddListener(OnToggleVibrator);

    var press_hold = GameObject.Find("toggle_press_hold");
    Debug.Log($"PressAndHold:{GameHelper.gameData.Settings.PressAndHold}");
    // An unset press-and-hold flag shows as on.
    if(GameHelper.gameData.Settings.PressAndHold == null) {
      press_hold.GetComponent<Toggle>().isOn = true;
    }else{
      press_hold.GetComponent<Toggle>().isOn = (bool)GameHelper.gameData.Settings.PressAndHold;
    }
    press_hold.GetComponent<Toggle>().onValueChanged.AddListener(OnTogglePressAndHold);
  }

  /// <summary>
  /// Undoes ShowSettingsModal: input goes back to the stage, the canvas is hidden, then Close is
  /// raised.
  /// </summary>
  private void DismissSettingsModal() { 
    var stageCanvas = GameObject.Find("StageCanvas");
    if(stageCanvas != null) {
      var stage = stageCanvas.GetComponent<CanvasGroup>();
      stage.interactable = stage.blocksRaycasts = true;
    }

    var settingsCanvas = GameObject.Find("SettingsCanvas");
    var canvas = settingsCanvas.GetComponent<Canvas>();
    canvas.enabled = false;

    EventBus<SettingsEvent>.Raise(new SettingsEvent { state = SettingsEvent.State.Close});
  }

  /// <summary>
  /// Counts the BGM toggles that are currently on in the UI, out of the three.
  /// </summary>
  private int bgmSelectedCount()
  {
    int count = 0;
    GameObject bgm1 = GameObject.Find("bgm1");
    GameObject bgm2 = GameObject.Find("bgm2");
    GameObject bgm3 = GameObject.Find("bgm3");
    if(bgm1.GetComponent<Toggle>().isOn) {
      count++;
    }
    if(bgm2.GetComponent<Toggle>().isOn) {
      count++;
    }
    if(bgm3.GetComponent<Toggle>().isOn) {
      count++;
    }
    return count;
  }

  /// <summary>
  /// Counts the saved Settings.Bgm entries rather than the toggles; returns true only when two or
  /// more tracks are on.
  /// </summary>
  private bool isMultipleBgm()
  {
    int count = 0;
    foreach(KeyValuePair<string, bool> kv in GameHelper.gameData.Settings.Bgm) {
      if(kv.Value) {
        count++;
      }
    }
    return count > 1;
  }

  /// <summary>
  /// Toggles the panel just as the gear button does, but does not update AppContext.isShowSettings.
  /// </summary>
  public void OnPointerClick(PointerEventData eventData)
  {
    isClicked = !isClicked;
    if(isClicked) {
      PlayTxtTweens(_txtRevealTweens.GetEnumerator(), false);
    } else {
      PlayTxtTweens(_txtRevealTweens.GetEnumerator(), true);
    }
    StartAnimation(isClicked);
    if(isClicked) {
      ShowSettingsModal();
    }
  }

  /// <summary>
  /// All four sequences play in the same direction, each started through PlayTween's timer.
  /// </summary>
  private void StartAnimation(bool isClicked) 
  {
    PlayTween(_bgFadeInTween, isClicked);
    PlayTween(_lineTween, isClicked);
    PlayTween(_gearTween, isClicked);
    PlayTween(_closeButtonTween, isClicked);
  }

  /// <summary>
  /// Walks the non-generic enumerator of _txtRevealTweens, casts each item to TweenNode and applies
  /// the same direction to every row.
  /// </summary>
  private void PlayTxtTweens(IEnumerator tweens, bool isReverse) 
  {
    var idx = 0;
    while(tweens.MoveNext()) {
      TweenNode node = (TweenNode)tweens.Current;

      PlayTxtTween(node, isReverse);
      idx++;
    }
  }

  /// <summary>
  /// Hands over mid-animation. If the opposite tween is playing, its elapsed position p is read and
  /// that tween is completed to its end; this tween then jumps to 1 - p and plays from there. For
  /// example, closing 0.3 s into the in-tween starts the out-tween at 0.7. With nothing playing, p
  /// stays 1 and the tween plays from 0. Position is measured in seconds, so this mirroring assumes
  /// each sequence lasts 1 s.
  /// </summary>
  private void PlayTxtTween(TweenNode tweenNode, bool isReverse)
  {
    if(!isReverse) {
      var forwardPosition = 1f;
      //もし、リバースの操作中であればそれの再生を止めて、即コールバック
      if(tweenNode.reverseTween.IsPlaying()) {
        forwardPosition = tweenNode.reverseTween.position;
        tweenNode.reverseTween.Complete();
      }
      var position = 1 - forwardPosition;
      tweenNode.tween.Goto(position, true);
    }else{
      var reversePosition = 1f;
      //もし、フォワードの操作中であればそれの再生を止めて、即コールバック
      if(tweenNode.tween.IsPlaying()) {
        reversePosition = tweenNode.tween.position;
        tweenNode.tween.Complete();
      }
      var position = 1 - reversePosition;
      tweenNode.reverseTween.Goto(position, true);
    }
  }

  /// <summary>
  /// Starts the sequence through Timer about 0.001 s later instead of immediately; each backward
  /// start also increments clickCount.
  /// </summary>
  private void PlayTween(Sequence tween, bool isClicked)
  {
    if(isClicked) {
      Timer.Register(0.001f, () => {
        tween.PlayForward();
      });
    }else{
      Timer.Register(0.001f, () => {
        tween.PlayBackwards();
        clickCount++;
      });
    }
  }

  /// <summary>
  /// Builds a texture from the renderer's current mesh. With a scale below 1 it returns a
  /// bilinear-resized copy and destroys the full-size texture; otherwise it returns the full-size
  /// one.
  /// </summary>
  private Texture2D GetCanvasImage(SVGImporter.SVGRenderer renderer, float scale)
  {
    // 描画された内容をMeshから取得
    string fileSVG = renderer.vectorGraphics.svgFile;
    Texture2D texMain;
    var meshFilter = renderer.GetComponent<MeshFilter>();
    SVGImporterUtil.GetTextures2(fileSVG, meshFilter.mesh, out texMain, 4, 250, FilterMode.Bilinear);
    if(scale < 1) {
      Texture2D resized = texMain.ResizeTexture(TextureUtils.ImageFilterMode.Biliner, scale);
      Destroy(texMain);
      return resized;
    }
    return texMain;
  }

  private void SaveThumbnailImageSync(SVGRenderer renderer, string mode, int idx, string path)
  {
    SVGHelper.InitLayers(renderer, mode, idx);
    // The scale is thumbnail width over AppContext.SVG_SIZE, and the float cast prevents
    // truncation if both are integers; for instance, 256 over 1024 gives 0.25.
    Texture2D canvasImage = GetCanvasImage(renderer, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
    
    var bytes = canvasImage.EncodeToPNG();
    // The .png suffix added here matches the path _RefreshThumbnails reads.
    File.WriteAllBytes(path + ".png", bytes);
    bytes = null;
    // The texture is also cached by index when AppContext.thumbnails exists; otherwise only the
    // file is written.
    if(AppContext.thumbnails != null) {
      AppContext.thumbnails[idx] = canvasImage;
    }
  }

  /// <summary>
  /// Pushes the loaded settings onto the toggles. Setting isOn fires the listeners that are already
  /// attached, which save the data again and refresh the sound.
  /// </summary>
  private void RefreshToggleButton()
  {
    // 音のON/OFF
    var sound = GameObject.Find("sound");
    sound.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Sound;
    // The sound controller is also called directly, because setting isOn fires OnToggleSound only
    // when the value actually changes.
    if(!GameHelper.gameData.Settings.Sound) {
      GameObject.Find("SoundController").GetComponent<SoundController>().Stop();
    }else{
      GameObject.Find("SoundController").GetComponent<SoundController>().Refresh(true);
    }

    // BGMボタン
    GameObject.Find("bgm1").GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm1"];
    // Only BGM toggles whose state changes fire OnToggleBgm here.
    GameObject.Find("bgm2").GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm2"];
    GameObject.Find("bgm3").GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm3"];

    // バイブレーションボタン
    var vibration = GameObject.Find("toggle_vibration");
    if(GameHelper.gameData.Settings.Vibrator == null) {
      vibration.GetComponent<Toggle>().isOn = false;
    }else{
      vibration.GetComponent<Toggle>().isOn = (bool)GameHelper.gameData.Settings.Vibrator;
    }

    // Press-and-hold: unset counts as on
    GameObject.Find("toggle_press_hold").GetComponent<Toggle>().isOn = GameHelper.IsPressAndHold();
  }
}
