/*
 * While enabled, reacts to each completed interstitial by restarting the AdHelper cooldown,
 * requesting the next interstitial, and resuming the scene's SoundController if one is found by
 * name.
 */
using UnityEngine;

using EasyMobile;
using ColoringBelvinix.Event;

/// <summary>
/// Listens for completed interstitials while enabled.
/// </summary>
public class AdController : MonoBehaviour {
    void OnEnable() {
        Advertising.InterstitialAdCompleted += InterstitialAdCompleted;
    }

    void OnDisable() {
        // Unsubscribing here stops the static event from calling a disabled or destroyed
        // controller.
        Advertising.InterstitialAdCompleted -= InterstitialAdCompleted;
    }

    void InterstitialAdCompleted(InterstitialAdNetwork network, AdPlacement placement) {
        Singleton<AdHelper>.Instance.StartTimer();

        Advertising.LoadInterstitialAd();

        GameObject soundController = GameObject.Find("SoundController");

        if (soundController != null)
            soundController.GetComponent<SoundController> ().Resume();
    }
}
