// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api), old RewardBasedVideoAd API. The
// rewarded video loads on a later frame; when shown it opens, starts, rewards and closes, one
// frame after another. Interstitials (never requested by the game) never load and show nothing.
using System;
using UnityEngine;
using UnityStandIn;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            Debug.Log("[MobileAds stand-in] initialized for " + appId);
        }
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        private bool loaded;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (loaded)
            {
                return;
            }
            Deferred.Run(() =>
            {
                loaded = true;
                Raise(OnAdLoaded, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        // The SDK lives as long as the process; handlers of providers that a test run's engine
        // reset destroyed since are left out (a game's one provider lives as long as the game).
        private void Raise<T>(EventHandler<T> handlers, T args)
        {
            foreach (EventHandler<T> handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                if (!(handler.Target is UnityEngine.Object target) || target != null)
                {
                    handler(this, args);
                }
            }
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Debug.Log("[MobileAds stand-in] showing a rewarded video");
            Deferred.Run(() =>
            {
                Raise(OnAdOpening, EventArgs.Empty);
                Raise(OnAdStarted, EventArgs.Empty);
            }, 1);
            Deferred.Run(() =>
            {
                Raise(OnAdRewarded, new Reward { Type = "coins", Amount = 1 });
            }, 2);
            Deferred.Run(() => Raise(OnAdClosed, EventArgs.Empty), 3);
        }
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Debug.Log("[MobileAds stand-in] showing interstitial " + adUnitId);
        }
    }
}
