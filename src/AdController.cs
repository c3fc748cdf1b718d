/*
 * Asks every AdProvider found among this object's children at Start, in child order. Each call
 * stops at the first provider that reports an ad available or accepts a show request. False means
 * no provider did, which is also the result when there are no child providers.
 */
using System;

public class AdController : Singleton<AdController>
{
    private AdProvider[] providers;

    void Start()
    {
        providers = GetComponentsInChildren<AdProvider>();
    }

    public bool IsInterstitialAvailable()
    {
        foreach (AdProvider ap in providers)
        {
            if (ap.IsInterstitialAvailable())
            {
                return true;
            }
        }

        return false;
    }

    public bool ShowInterstitial()
    {
        foreach (AdProvider ap in providers)
        {
            if (ap.ShowInterstitial())
            {
                return true;
            }
        }

        return false;
    }

    public bool IsRewardedVideoAvailable()
    {
        foreach (AdProvider ap in providers)
        {
            if (ap.IsRewardedVideoAvailable())
            {
                return true;
            }
        }

        return false;
    }

    public bool ShowRewardedVideo(Action<bool> callback)
    {
        foreach (AdProvider ap in providers)
        {
            // The callback goes only to the provider that accepted the request, and this class
            // never invokes it.
            if (ap.ShowRewardedVideo(callback))
            {
                return true;
            }
        }

        return false;
    }
}
