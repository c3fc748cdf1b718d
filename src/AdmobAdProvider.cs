/*
 * Ad provider backed by the Google Mobile Ads plugin. Start initialises the SDK with appId and
 * then sets up the rewarded video: it subscribes handlers to the shared RewardBasedVideoAd
 * instance and loads the first ad. Each close or failed load requests a new rewarded video, so the
 * next show has an ad to use. ShowRewardedVideo stores the caller's callback, which the rewarded
 * event later calls with true. The interstitial methods report unavailable while interstitial is
 * unassigned.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System;

public class AdmobAdProvider : AdProvider {
    public const string appId = "ca-app-pub-0000000000000000~0000000000";
    public const string rewardedVideoAdUnitId = "ca-app-pub-0000000000000000/0000000000";
    public const string interstitialAdUnitId = null;

    /// <summary>
    /// Replaced on each accepted ShowRewardedVideo call; only HandleRewardBasedVideoRewarded
    /// invokes it.
    /// </summary>
    private Action<bool> callback;
    private InterstitialAd interstitial;
    private RewardBasedVideoAd rewardBasedVideo;

    private void Start()
    {
        MobileAds.Initialize(appId);

        RequestInterstitial();

        InitializeRewardedVideo();
    }

    private void RequestInterstitial()
    {
    }

    public override bool IsInterstitialAvailable()
    {
        // The null check comes first, so this returns false rather than failing while no
        // interstitial object exists.
        return interstitial != null && interstitial.IsLoaded();
    }

    public override bool ShowInterstitial()
    {
        if (interstitial == null || !interstitial.IsLoaded())
        {
            return false;
        }

        interstitial.Show();
        RequestInterstitial();

        return true;
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        print("HandleAdLoaded event received");
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("HandleFailedToReceiveAd event received with message: " + args.Message);

        RequestInterstitial();
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        print("HandleAdClosed event received");

        RequestInterstitial();
    }

    public void HandleOnAdLeftApplication(object sender, EventArgs args)
    {
        print("HandleAdLeftApplication event received");
    }

    private void InitializeRewardedVideo()
    {
        // Instance is the plugin's shared rewarded-video object, so each += here adds one more
        // handler; running this setup twice would make every event fire twice.
        rewardBasedVideo = RewardBasedVideoAd.Instance;

        rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

        // The load starts only after all handlers are attached, so its loaded or failed event
        // reaches them.
        RequestRewardedVideo();
    }

    private void RequestRewardedVideo()
    {
        // A default request with no extra targeting options.
        AdRequest request = new AdRequest.Builder().Build();
        rewardBasedVideo.LoadAd(request, rewardedVideoAdUnitId);
    }

    public override bool IsRewardedVideoAvailable()
    {
        return rewardBasedVideo.IsLoaded();
    }

    public override bool ShowRewardedVideo(Action<bool> callback)
    {
        if (!rewardBasedVideo.IsLoaded())
        {
            return false;
        }

        // The callback is stored before Show so that the rewarded event, which arrives after the
        // ad starts, finds it.
        this.callback = callback;
        rewardBasedVideo.Show();
        return true;
    }

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
        // Starts a new load at once after a failure, so that a later ShowRewardedVideo can find an
        // ad.
        RequestRewardedVideo();
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoClosed event received");

        // Loads the next ad once the current one closes, so that IsRewardedVideoAvailable can
        // become true again.
        RequestRewardedVideo();
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);

        // The reward type and amount are only logged; the caller learns only that a reward
        // happened.
        callback(true);
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLeftApplication event received");
    }
}
