/*
 * Plays a click sound through the AudioSource on the object named GameSound, but only when sound
 * is on in the saved settings. Depending on clipType, it may first load the button or start clip
 * from Resources/Sounds into that source before playing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SoundButton : MonoBehaviour, IPointerClickHandler
{
    public enum ClipType{
        ButtonSound,
        StartSound,
    }

    public ClipType clipType;

    public void OnPointerClick(PointerEventData eventData)
    {
        // With sound off, both the clip swap and the playback are skipped.
        if (GameHelper.gameData.Settings.Sound) {
            if (this.clipType == ClipType.ButtonSound){
                if (!GameObject.Find("GameSound").GetComponent<AudioSource>().name.Equals("button_sound")) 
                    GameObject.Find("GameSound").GetComponent<AudioSource>().clip = (AudioClip)Resources.Load("Sounds/button_sound");
            }
            else if (this.clipType == ClipType.StartSound){
                if (!GameObject.Find("GameSound").GetComponent<AudioSource>().name.Equals("start_sound")) 
                    GameObject.Find("GameSound").GetComponent<AudioSource>().clip = (AudioClip)Resources.Load("Sounds/start_sound");
            }

            // Plays whatever clip the shared source holds at this point.
            GameObject.Find("GameSound").GetComponent<AudioSource>().Play();
        }
    }
}
