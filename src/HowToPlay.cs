using UnityEngine;
using UnityEngine.UI;
using pEventBus;
using ColoringBelvinix.Event;

public class HowToPlay : MonoBehaviour
{
    public Button closeButton;

    void Start()
    {
        closeButton.onClick.AddListener(Close);
    }

    public void Show()
    {
        GetComponent<Canvas>().enabled = true;
    }

    /// <summary>
    /// Records that the guide was seen, then lets the game view go on (title, custom tutorial).
    /// </summary>
    public void Close()
    {
        GetComponent<Canvas>().enabled = false;
        GameHelper.gameData.IsShowHowToPlay = true;
        GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
        EventBus<GameEvent>.Raise(new GameEvent { state = GameEvent.State.EndHowToPlay });
    }
}
