/*
 * Keeps interstitials behind a cooldown. StartTimer runs after an ad completes; it marks ads not
 * ready and schedules _tick to make them ready after TARGET_DURATION_SEC. When the app pauses, the
 * pending Invoke is cancelled and the elapsed time is deducted. On regaining focus, the time spent
 * away is deducted too, then ads become ready at once or _tick is rescheduled for what remains.
 * isPaused pairs each pause with exactly one refresh.
 */
using System;

using UnityEngine;
using EasyMobile;

public class AdHelper : Singleton<AdHelper> {
    /// <summary>
    /// 30 * 10 = 300 seconds of cooldown.
    /// </summary>
    private int TARGET_DURATION_SEC = 30 * 10;

    private float timeRemaining;

    private int atDuration;

    private DateTime _startTime;

    private DateTime _pauseTime;

    private bool isReady = true;

    bool isPaused;
    bool isShowingInterstitial;

    public bool IsInterstitialAdReadyShow() { return isReady; }

    public bool IsShowingInterstitialAd() { return isShowingInterstitial; }

    public void ShowInterstitialAd() {
        Advertising.ShowInterstitialAd();
        isShowingInterstitial = true;
    }

    public void StartTimer() { 
        isReady = false;
        isShowingInterstitial = false;

        timeRemaining = TARGET_DURATION_SEC;

        _startTime = DateTime.Now;
        Invoke("_tick", timeRemaining);
    }

    private void _tick() {
        isReady = true;
    }

    void PauseTimer() {
        if (isReady)
            return;

        CancelInvoke("_tick");

        _pauseTime = DateTime.Now;

        TimeSpan passedTime = _pauseTime - _startTime;

        float passedSeconds = (float)passedTime.TotalSeconds;

        // Example: with 300 remaining and a pause 120 s after the start, 180 remain.
        timeRemaining -= passedSeconds;
    }

    void RefreshTimer() {
        if (isReady)
            return;

        TimeSpan awayTime = DateTime.Now - _pauseTime;

        float awaySeconds = (float)awayTime.TotalSeconds;

        timeRemaining -= awaySeconds;
        // Restarts the measuring point so a later pause only deducts the time since this resume.
        _startTime = DateTime.Now;

        if (timeRemaining <= 0) {
            isReady = true;
        } else {
            Invoke("_tick", timeRemaining);
        }
    }

    void OnApplicationPause(bool paused) {
        if (paused) {
            if (!isPaused) {
                PauseTimer();
                isPaused = true;
            }
        }
    }

    void OnApplicationFocus(bool isGameFocus) {
        if (isGameFocus) {
            if (isPaused) {
                RefreshTimer();
                isPaused = false;
            }
        }
    }
}
