/*
 * Plays three background tracks in rotation on this object's AudioSource and skips any track
 * turned off in the saved Bgm settings. InitPlay runs once per process: it starts the first
 * playable track and schedules tick every 0.1 seconds. Whenever the source stops while isPlaying
 * is set, tick advances to the next playable track. The Refresh overloads resync the playable
 * flags after a settings change, and Pause, Resume and Stop drive the source together with
 * isPlaying.
 */
using System.Text.RegularExpressions;
using ColoringBelvinix.Vo;
using UnityEngine;

public class SoundController : MonoBehaviour
{
    /// <summary>
    /// Static, so InitPlay on any later controller also returns early.
    /// </summary>
    private static bool isSoundInit = false;
    private AudioSource controlledAudioSource;
    private bool playlistEnded = false;
    private int iterator = 0;
    private bool isPlaying;
    /// <summary>
    /// Index i maps to the settings key "bgm" + (i + 1).
    /// </summary>
    BgmClip[] bgmClips = new BgmClip[3];

    void Awake()
    {
        controlledAudioSource = GetComponent<AudioSource>();
        bgmClips[0] = new BgmClip("Sounds/bgm1", false);
        bgmClips[1] = new BgmClip("Sounds/bgm2", false);
        bgmClips[2] = new BgmClip("Sounds/bgm3", false);
    }

    public void InitPlay() {
        if (isSoundInit)
            return;

        Refresh(true);
        isSoundInit = true;
        Invoke("tick", 0.1f);
    }

    private void tick() {
        Invoke("tick", 0.1f);
        if (isSoundInit && isPlaying) {
            if (!controlledAudioSource.isPlaying) {
                iterator++;
                PlayCurrentClip();
            }
        }
    }

    public void Play() {
        PlayCurrentClip();
    }

    /// <summary>
    /// The number in filename, for example 2 for "bgm2", names the toggled track.
    /// </summary>
    public void Refresh(string filename) {
        int bgmNumber = int.Parse(Regex.Match(filename, @"\d+").Value);

        bool allBgmFalse = true;

        for (int i = 0; i < bgmClips.Length; i++) {
            bool isOn = GameHelper.gameData.Settings.Bgm["bgm" + (i + 1)];
            if (isOn)
                allBgmFalse = false;
            bgmClips[i].IsPlayable = isOn;
        }

        if (!GameHelper.gameData.Settings.Sound)
            allBgmFalse = true;

        if (allBgmFalse) {
            // Parks iterator on the last track. Once any track is switched back on, bgmNumber <=
            // iterator + 1 then holds for every number, so playback restarts from the first
            // playable track.
            iterator = bgmClips.Length-1;

            Stop();
            return;
        }

        // Restarts only when the toggled track is at or before the current one. With track 2
        // playing (iterator 1), toggling track 1 restarts from the start, while toggling track 3
        // leaves the current track running.
        if (bgmNumber <= iterator + 1) {
            iterator = 0;
            Play();
        }
    }

    /// <summary>
    /// Unlike the string overload, this one ignores the Sound setting; force makes playback start
    /// again from the first track.
    /// </summary>
    public void Refresh(bool force) {
        if (force)
            iterator = 0;

        bool allBgmFalse = true;

        for (int i = 0; i < bgmClips.Length; i++) {
            bool isOn = GameHelper.gameData.Settings.Bgm["bgm" + (i + 1)];
            if (isOn)
                allBgmFalse = false;
            bgmClips[i].IsPlayable = isOn;
        }

        if (allBgmFalse) {
            iterator = 0;

            Stop();
            return;
        }

        Play();
    }

    public void Resume() {
        if (!GameHelper.gameData.Settings.Sound)
            return;

        if (!IsAnyClipPlayable())
            return;

        // isPlaying prevents a second Play call on a source that is already running.
        if (isPlaying)
            return;
        isPlaying = true;
        controlledAudioSource.Play();
    }

    public void Pause() {
        if (!GameHelper.gameData.Settings.Sound)
            return;

        if (!IsAnyClipPlayable())
            return;

        if (!isPlaying)
            return;
        isPlaying = false;
        controlledAudioSource.Pause();
    }

    public void Stop() {
        isPlaying = false;
        controlledAudioSource.Stop();
    }

    /// <summary>
    /// Advances iterator, wrapping to 0, until it lands on a playable clip, so it needs at least
    /// one playable clip; both Refresh overloads check for one before calling Play.
    /// </summary>
    private void PlayCurrentClip() {
        controlledAudioSource.Stop();
        // tick increments iterator past the last track, so it wraps here first.
        if (iterator == bgmClips.Length)
            iterator = 0;

        while (!bgmClips[iterator].IsPlayable)
        {
            iterator++;
            if (iterator == this.bgmClips.Length)
                iterator = 0;

        }


        controlledAudioSource.clip = bgmClips[iterator].clip;
        controlledAudioSource.Play();
        isPlaying = true;
    }

    private bool IsAnyClipPlayable()
    {
        bool result = false;
        for(int i = 0; i < bgmClips.Length; i++)
        {
            if (bgmClips[i].IsPlayable)
            {
                result = true;
                break;
            }
        }
        return result;
    }

}
