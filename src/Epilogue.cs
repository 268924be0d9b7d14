using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On both "PrologueCanvas" and "EpilogueCanvas". SelectViewController records the epilogue's
/// flag when it shows it; the prologue's is recorded here on close.
/// </summary>
public class Epilogue : MonoBehaviour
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

    public void Close()
    {
        GetComponent<Canvas>().enabled = false;
        if (name.Equals("PrologueCanvas") && !GameHelper.gameData.IsShowPrologue)
        {
            GameHelper.gameData.IsShowPrologue = true;
            GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));
        }
    }
}
