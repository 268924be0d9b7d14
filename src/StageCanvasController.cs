/*
 * Builds the snapping row of stage thumbnails under StageContent, one StageRawImage per game, and
 * swaps their pictures when the stage mode changes. InitAsync hooks the ScrollSnap and then runs
 * the AddGameStage coroutine. On first launch, that coroutine loads sprites from Resources and
 * writes each one as a PNG into both the coloring and custom folders. On later launches it reuses
 * AppContext.thumbnails or reads those PNGs back. SetGameStage, Refresh and ChangeMode index the
 * children that coroutine creates, and ChangeMode reloads every thumbnail in place from the other
 * mode's folder, the visible one first.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using ColoringBelvinix.Event;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using pEventBus;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Random = System.Random;
using JetBrains.Annotations;

public class StageCanvasController : MonoBehaviour
{
    /// <summary>
    /// Set in InitAsync; SetGameStage and ChangeMode read it, so InitAsync must have run before
    /// either is called.
    /// </summary>
    private ScrollSnap snap;
    private int currentIdx = 0;
    public bool isChanged;

    /// <summary>
    /// Any value other than "coloring" is treated as custom. It also names the persistentDataPath
    /// subfolder thumbnails are read from, and ChangeMode compares against it to skip a repeat
    /// switch.
    /// </summary>
    public string stageMode = "coloring";

    public void Init()
    {
        // The flag is set inside the callback, which AddGameStage calls once every thumbnail is
        // placed and before the snap moves to the last stage.
        InitAsync(() => AppContext.isLaunched = true);
    }

    public void InitAsync(Action callback)
    {
        GetComponent<Canvas>().enabled = false;

        var scrollView = transform.Find("StageScrollView").gameObject;
        this.snap = scrollView.GetComponent<ScrollSnap>();
        this.snap.onRelease.AddListener(OnRelease);

        // 스테이지 보여주기
        StartCoroutine(AddGameStage(() =>
        {
            // The callback runs before gameMode is assigned below, so it still sees the previous
            // AppContext.gameMode.
            callback();
            SetGameStage();

            // stageMode was just set from LastMode by AddGameStage; anything but "coloring"
            // becomes Custom.
            AppContext.gameMode =
                stageMode.Equals("coloring") ? GameModeEvent.Mode.Coloring : GameModeEvent.Mode.Custom;

            // StageModeButton의 Position 정보 리셋
            var stageModeButtons = GameObject.Find("StageModeButtonHandler").GetComponent<StageModeButtonHandler>();
            // SwitchPosition reads AppContext.gameMode, so it has to come after the assignment
            // above.
            stageModeButtons.SwitchPosition();
        }));
    }

    public void Refresh()
    {
        // Child RawImages are created in index order under StageContent, so position
        // currentGameIdx in the child list is that game's image; this puts the cached thumbnail
        // back on it.
        GameObject.Find("StageContent").GetComponentsInChildren<RawImage>()[AppContext.currentGameIdx].texture =
            AppContext.thumbnails[AppContext.currentGameIdx];
    }

    /// <summary>
    /// Registered on snap.onRelease in InitAsync; keeps the index the snap was released on.
    /// </summary>
    private void OnRelease(int idx)
    {
        currentIdx = idx;
    }

    private IEnumerator AddGameStage(Action callback)
    {
        var resWidth = Screen.currentResolution.width;
        // Height over width; for 2960x1440 it is about 2.06.
        var aspectRatio = (float)Screen.currentResolution.height / resWidth;
        var orgDefaultScale = 0.835f;
        var defaultScale = 0.835f;
        // Scale comes from the screen's aspect ratio through NumberUtils.LerpRange, whose
        // arguments pair 18.5/9 with 0.835 and 16/9 with 0.730. orgDefaultScale keeps 0.835 so the
        // per-item growth below can be rescaled.
        defaultScale = NumberUtils.LerpRange(aspectRatio, 18.5f / 9, 16f / 9, 0.835f,
            0.730f);

        var stageHeight = 1200;
        // Same scheme for the scroll view height: 18.5/9 pairs with 1200 and 1280/768 (about 1.67)
        // pairs with 1000, and the result is cast to int.
        stageHeight = (int)NumberUtils.LerpRange(aspectRatio, 18.5f / 9, 1280f / 768, 1200,
            1000);
        transform.Find("StageScrollView").GetComponent<RectTransform>().SetHeight(stageHeight);

        // Content width is games.Length times this value; for example, 30 games give 43200 units.
        var perWidth = 1440;

        // IsLaunched stays false only until the first build finishes and saves game data. Later
        // runs take the else branch, which depends on the PNG files written here.
        if (!GameHelper.gameData.IsLaunched)
        {
            // 최초 실행시
            stageMode = GameHelper.gameData.LastMode;
            
            // 캐시 폴더 생성
            Directory.CreateDirectory(Application.persistentDataPath + "/coloring");
            // Both folders are needed because every thumbnail is written to each; CreateDirectory
            // does nothing when the folder already exists.
            Directory.CreateDirectory(Application.persistentDataPath + "/custom");
            
            var games = GameHelper.gameData.Games;
            var content = GameObject.Find("StageContent");

            var sprites = Resources.LoadAll<Sprite>("Stages/Thumbnail");
            // Sorting by ArrayUtils.PadNumbers of each sprite name decides which index, and so
            // which game and which cache file suffix, each sprite gets.
            var orderedFiles = sprites.OrderBy(x => ArrayUtils.PadNumbers(x.name)).GetEnumerator();

            // The array is sized from the game count, but the loop runs once per sprite, so there
            // must be no more thumbnail sprites than games.
            AppContext.thumbnails = new Texture2D[games.Length];


            var i = 0;
            var prefab = (GameObject)Resources.Load("StageRawImage");

            while (orderedFiles.MoveNext())
            {
                var go = Instantiate(prefab, content.transform, false);
                var rawImage = go.GetComponent<RawImage>();
                // The index matches the child's position, which Refresh and ChangeMode rely on.
                go.GetComponent<StageImageButton>().index = i;
                var sprite = orderedFiles.Current;
                rawImage.texture = sprite.texture;

                // The first eight items grow with their index and are capped at defaultScale. With
                // defaultScale 0.835 the ratio is 1: i = 0 gives 0.36, i = 6 gives 0.792, and i =
                // 7 gives 0.864, which is capped to 0.835. Later items use defaultScale directly.
                if (i < 8)
                {
                    var saveScale = 0.36f + i * 0.072f;
                    // Keeps the growth proportional when the aspect ratio lowers defaultScale; at
                    // 0.730, i = 0 gives about 0.315.
                    saveScale *= (defaultScale / orgDefaultScale);
                    rawImage.transform.localScale = new Vector3(Mathf.Min(defaultScale, saveScale),
                        Mathf.Min(defaultScale, saveScale), 1f);
                }
                else
                {
                    rawImage.transform.localScale = new Vector3(defaultScale, defaultScale, 1f);
                }

                AppContext.thumbnails[i] = sprite.texture;

                // 스테이지 뷰 이미지 설정
                SaveImage(rawImage.texture as Texture2D, "png",
                    Application.persistentDataPath + "/coloring/" + GameHelper.gameData.ThumbnailName.Coloring + "_" +
                    i);
                SaveImage(rawImage.texture as Texture2D, "png",
                    Application.persistentDataPath + "/custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" +
                    i);

                i++;
                // Yielding after each item spreads instantiation and PNG encoding over frames.
                yield return null;
            }

            ((RectTransform)content.transform).SetSize(new Vector2(games.Length * perWidth, 0));
            // Saved before the callback, so the next start skips the resource load and reads from
            // the cache folders instead.
            GameHelper.gameData.IsLaunched = true;
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
                GameDataType.Serialize.ToJson(GameHelper.gameData));

            callback();
        }
        else
        {
            var content = GameObject.Find("StageContent");
            var games = GameHelper.gameData.Games;
            var prefab = (GameObject)Resources.Load("StageRawImage");
            // 최초 실행이 아닌경우 by application 정보 불러오기
            // 캐시에서 가져옴, 없을시 다시 원본 파일에서 불러옴
            if (AppContext.thumbnails != null)
            {
                // 캐시된 이미지가 있는 경우
                stageMode = GameHelper.gameData.LastMode;
                // Textures kept in AppContext.thumbnails from an earlier build are reused without
                // touching disk.
                for (var i = 0; i < AppContext.thumbnails.Length; i++)
                {
                    var go = Instantiate(prefab, content.transform, false);
                    var rawImage = go.GetComponent<RawImage>();
                    go.GetComponent<StageImageButton>().index = i;
                    rawImage.texture = AppContext.thumbnails[i];
                    if (i < 8)
                    {
                        var saveScale = 0.36f + i * 0.072f;
                        saveScale *= (defaultScale / orgDefaultScale);
                        rawImage.transform.localScale = new Vector3(Mathf.Min(defaultScale, saveScale),
                            Mathf.Min(defaultScale, saveScale), 1f);
                    }
                    else
                    {
                        rawImage.transform.localScale = new Vector3(defaultScale, defaultScale, 1f);
                    }

                    yield return null;
                }

                ((RectTransform)content.transform).SetSize(new Vector2(games.Length * perWidth, 0));
            }
            else
            {
                // With no cached textures, each one is decoded from the PNG for the last saved
                // mode and stored in AppContext.thumbnails for later builds.
                AppContext.thumbnails = new Texture2D[games.Length];
                stageMode = GameHelper.gameData.LastMode;
                var directoryPath = Application.persistentDataPath + "/" + stageMode;
                var path = "";
                var format = TextureFormat.RGBA32;
                format = TextureFormat.ETC2_RGBA8;

                for (var i = 0; i < games.Length; i++)
                {
                    if (stageMode.Equals("coloring"))
                    {
                        path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + i + ".png";
                    }
                    else
                    {
                        path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Custom + "_" + i + ".png";
                    }


                    // A missing file throws here, which ends the coroutine before the callback
                    // runs, so every index from zero to games.Length - 1 needs a file in this
                    // folder.
                    var fileData = File.ReadAllBytes(path);
                    // Width and height from ThumbnailSize only set the initial texture; LoadImage
                    // replaces them with the PNG's own dimensions.
                    var texture = new Texture2D((int)GameHelper.gameData.ThumbnailSize.Width,
                        (int)GameHelper.gameData.ThumbnailSize.Height, format, true);
                    ImageConversion.LoadImage(texture, fileData);

                    // 캐시에 thumbnail 할당
                    AppContext.thumbnails[i] = texture;

                    var go = Instantiate(prefab, content.transform, false);
                    var rawImage = go.GetComponent<RawImage>();
                    go.GetComponent<StageImageButton>().index = i;
                    rawImage.texture = texture;

                    if (i < 8)
                    {
                        var saveScale = 0.36f + i * 0.072f;
                        saveScale *= (defaultScale / orgDefaultScale);
                        rawImage.transform.localScale = new Vector3(Mathf.Min(defaultScale, saveScale),
                            Mathf.Min(defaultScale, saveScale), 1f);
                    }
                    else
                    {
                        rawImage.transform.localScale = new Vector3(defaultScale, defaultScale, 1f);
                    }

                    yield return null;
                }

                ((RectTransform)content.transform).SetSize(new Vector2(games.Length * perWidth, 0));
            }

            // Both non-first branches reach the callback only after every item is placed.
            callback();
        }
    }
    
    public void SetGameStage()
    {
        // Needs the children built by AddGameStage to exist; LastStage is the saved stage index.
        snap.MoveToIndex(GameHelper.gameData.LastStage);
    }

    public void ChangeMode(string mode, [CanBeNull] Action callback)
    {
        // Asking for the current mode returns at once, and the callback is not invoked.
        if (mode.Equals(stageMode))
            return;
        // stageMode is updated before the coroutine starts, so a second call with the same mode
        // during the reload is ignored.
        stageMode = mode;
        // The wrapper lets callers pass null as the callback.
        StartCoroutine(_ChangeMode(mode, () => { callback?.Invoke(); }));
    }

    private IEnumerator _ChangeMode(string mode, Action callback)
    {
        var games = GameHelper.gameData.Games;
        var content = GameObject.Find("StageContent");

        var directoryPath = Application.persistentDataPath + "/" + mode + "/";
        var path = "";

        //첫번째 선택한 이미지 빠르게 불러오기
        var currentIndex = snap.CurrentIndex;
        if (mode.Equals("coloring"))
        {
            path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + currentIndex + ".png";
        }
        else
        {
            path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Custom + "_" + currentIndex + ".png";
        }

        var fileData = File.ReadAllBytes(path);
        // LoadImage overwrites the existing Texture2D in place rather than assigning a new one, so
        // AppContext.thumbnails entries that point to the same object show the new picture too.
        var texture = content.GetComponentsInChildren<RawImage>()[currentIndex].texture as Texture2D;
        ImageConversion.LoadImage(texture, fileData);

        for (var i = 0; i < games.Length; i++)
        {
            // This index was already loaded above.
            if (i == currentIndex) continue;

            if (mode.Equals("coloring"))
            {
                path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + i + ".png";
            }
            else
            {
                path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Custom + "_" + i + ".png";
            }

            fileData = File.ReadAllBytes(path);
            texture = content.GetComponentsInChildren<RawImage>()[i].texture as Texture2D;
            ImageConversion.LoadImage(texture, fileData);
            // One file is read per frame.
            yield return null;
        }

        // Runs once every index has been reloaded.
        callback.Invoke();
    }
    
    private IEnumerator _ChangeMode_Old(string mode, Action callback)
    {
        var games = GameHelper.gameData.Games;
        var content = GameObject.Find("StageContent");

        var directoryPath = Application.persistentDataPath + "/" + mode + "/";
        var path = "";

        if (isChanged)
        {
            //원본이미지를 캐시이미지를 기준으로 교체
            for (var i = 0; i < games.Length; i++)
            {
                var rawImage = content.GetComponentsInChildren<RawImage>()[i];
                
                if (mode.Equals("coloring"))
                {
                    rawImage.texture = AppContext.coloringThumbnails[i];
                }
                else
                {
                    rawImage.texture = AppContext.customThumbnails[i];
                }

                AppContext.thumbnails[i] = rawImage.texture as Texture2D;
            }
        }
        else
        {
            AppContext.coloringThumbnails = new Texture2D[games.Length];
            AppContext.customThumbnails = new Texture2D[games.Length];

            //첫번째 선택한 이미지 빠르게 불러오기
            var currentIndex = snap.CurrentIndex;
            if (mode.Equals("coloring"))
            {
                path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + currentIndex + ".png";
            }
            else
            {
                path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Custom + "_" + currentIndex + ".png";
            }

            var fileData = File.ReadAllBytes(path);
            var rawImage = content.GetComponentsInChildren<RawImage>()[currentIndex];
            var texture = rawImage.texture as Texture2D;
            ImageConversion.LoadImage(texture, fileData);

            if (mode.Equals("coloring"))
            {
                AppContext.coloringThumbnails[currentIndex] = rawImage.texture as Texture2D;
                AppContext.customThumbnails[currentIndex] = AppContext.thumbnails[currentIndex];
            }
            else
            {
                AppContext.customThumbnails[currentIndex] = rawImage.texture as Texture2D;
                AppContext.coloringThumbnails[currentIndex] = AppContext.thumbnails[currentIndex];
            }

            AppContext.thumbnails[currentIndex] = rawImage.texture as Texture2D;

            for (var i = 0; i < games.Length; i++)
            {
                if (i == currentIndex) continue;

                if (mode.Equals("coloring"))
                {
                    path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + i + ".png";
                }
                else
                {
                    path = directoryPath + "/" + GameHelper.gameData.ThumbnailName.Custom + "_" + i + ".png";
                }

                fileData = File.ReadAllBytes(path);
                rawImage = content.GetComponentsInChildren<RawImage>()[i];
                texture = rawImage.texture as Texture2D;
                ImageConversion.LoadImage(texture, fileData);

                if (mode.Equals("coloring"))
                {
                    AppContext.coloringThumbnails[i] = texture;
                    AppContext.customThumbnails[i] = AppContext.thumbnails[i];
                }
                else
                {
                    AppContext.customThumbnails[i] = texture;
                    AppContext.coloringThumbnails[i] = AppContext.thumbnails[i];
                }

                AppContext.thumbnails[i] = texture;

                yield return null;
            }

            callback.Invoke();
        }
    }

    /// <summary>
    /// Writes with BeginWrite and waits for the write before the file is closed; with a type other
    /// than jpg or png, bytes stays null.
    /// </summary>
    void SaveImageAsync(Texture2D texture, string type, string path, AsyncCallback callback)
    {
        byte[] bytes = null;
        if (type.Equals("jpg"))
        {
            bytes = ImageConversion.EncodeToJPG(texture, 50);
        }
        else if (type.Equals("png"))
        {
            bytes = ImageConversion.EncodeToPNG(texture);
        }

        try
        {
            using (FileStream fs = File.Create(path + "." + type))
            {
                fs.EndWrite(fs.BeginWrite(bytes, 0, bytes.Length, callback, fs));
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }
    }

    /// <summary>
    /// The type picks both encoding and extension. "jpg" or "jpeg" writes a quality-50 JPEG to path
    /// + ".dat", and "png" writes path + ".png". Any other type writes EncodeToPNG output passed
    /// through EncryptUtils.Encrypt to path + ".dat". AddGameStage only passes "png".
    /// </summary>
    void SaveImage(Texture2D texture, string type, string path)
    {
        byte[] bytes;
        if (type.Equals("jpg") || type.Equals("jpeg"))
        {
            bytes = ImageConversion.EncodeToJPG(texture, 50);
            File.WriteAllBytes(path + ".dat", bytes);
            bytes = null;
            return;
        }

        if (type.Equals("png"))
        {
            bytes = ImageConversion.EncodeToPNG(texture);
            File.WriteAllBytes(path + ".png", bytes);
            bytes = null;
            return;
        }

        // Reached only for types other than jpg, jpeg and png.
        bytes = EncryptUtils.Encrypt(ImageConversion.EncodeToPNG(texture));
        File.WriteAllBytes(path + ".dat", bytes);
        bytes = null;
    }
}
