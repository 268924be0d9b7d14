// Stand-in for EasyMobile's Advertising API (not the library's code): no ad network; a loaded ad is ready, a shown ad stays showing until the host or a test finishes or skips it.
using System;
using UnityEngine;

namespace EasyMobile {
    public enum InterstitialAdNetwork { Local = 1 }
    public enum RewardedAdNetwork { Local = 1 }
    public enum ShownAd { None, Interstitial, Rewarded }

    public sealed class AdPlacement {
        public static readonly AdPlacement Default = new AdPlacement("Default");
        public string Name { get; private set; }
        AdPlacement(string name) { Name = name; }
    }

    public static class RuntimeManager {
        static bool initialized;
        static RuntimeManager() { EngineHost.Resetting += () => initialized = false; }
        public static bool IsInitialized() { return initialized; }
        // Init auto-loads both ad kinds, as the module's auto-load setting does.
        public static void Init() {
            initialized = true;
            Advertising.LoadInterstitialAd();
            Advertising.LoadRewardedAd();
        }
    }

    public static class Advertising {
        public static event Action<InterstitialAdNetwork, AdPlacement> InterstitialAdCompleted;
        public static event Action<RewardedAdNetwork, AdPlacement> RewardedAdCompleted;
        public static event Action<RewardedAdNetwork, AdPlacement> RewardedAdSkipped;

        static bool interstitialLoaded, rewardedLoaded;
        public static ShownAd Showing { get; private set; }
        // Stand-in only: set by a test, the network has no rewarded ad to give, so a load readies none.
        public static bool NoRewardedFill;

        static Advertising() {
            EngineHost.Resetting += () => {
                InterstitialAdCompleted = null; RewardedAdCompleted = null; RewardedAdSkipped = null;
                interstitialLoaded = rewardedLoaded = NoRewardedFill = false;
                Showing = ShownAd.None;
            };
        }

        public static bool IsRewardedAdReady() { return rewardedLoaded; }
        public static void LoadInterstitialAd() { interstitialLoaded = true; }
        public static void LoadRewardedAd() { rewardedLoaded = !NoRewardedFill; }

        public static void ShowInterstitialAd() {
            if (!interstitialLoaded || Showing != ShownAd.None) {
                Debug.Log("Advertising: no interstitial ad to show");
                return;
            }
            interstitialLoaded = false;
            Showing = ShownAd.Interstitial;
        }

        public static void ShowRewardedAd() {
            if (!rewardedLoaded || Showing != ShownAd.None) {
                Debug.Log("Advertising: no rewarded ad to show");
                return;
            }
            rewardedLoaded = false;
            Showing = ShownAd.Rewarded;
        }

        // Stand-in only: the viewer watches the shown ad to its end.
        public static void FinishShownAd() { Close(false); }

        // Stand-in only: the viewer closes the shown ad early (an interstitial closed is completed).
        public static void SkipShownAd() { Close(true); }

        static void Close(bool skipped) {
            ShownAd shown = Showing;
            Showing = ShownAd.None;
            if (shown == ShownAd.Interstitial) {
                if (InterstitialAdCompleted != null) InterstitialAdCompleted(InterstitialAdNetwork.Local, AdPlacement.Default);
            } else if (shown == ShownAd.Rewarded) {
                Action<RewardedAdNetwork, AdPlacement> handler = skipped ? RewardedAdSkipped : RewardedAdCompleted;
                if (handler != null) handler(RewardedAdNetwork.Local, AdPlacement.Default);
            } else {
                throw new InvalidOperationException("No ad is showing");
            }
        }
    }
}
