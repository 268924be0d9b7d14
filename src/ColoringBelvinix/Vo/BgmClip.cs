using UnityEngine;

namespace ColoringBelvinix.Vo {
    // One playlist track: its clip and whether the settings let it play.
    public class BgmClip {
        public AudioClip clip;
        public bool IsPlayable { get; set; }

        public BgmClip(string path, bool isPlayable) {
            clip = Resources.Load<AudioClip>(path);
            IsPlayable = isPlayable;
        }
    }
}
