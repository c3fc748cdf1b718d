/*
 * One ad network. AdController collects every AdProvider under it and asks each in turn; the first
 * that answers true serves the request. The defaults answer that nothing is available.
 */
using System;
using UnityEngine;

public abstract class AdProvider : MonoBehaviour
{
    public virtual bool IsInterstitialAvailable()
    {
        return false;
    }

    public virtual bool ShowInterstitial()
    {
        return false;
    }

    public virtual bool IsRewardedVideoAvailable()
    {
        return false;
    }

    /// <summary>
    /// Shows a rewarded video if one is loaded and returns true; the callback later gets true when
    /// the user earned the reward, false when the video closed without it.
    /// </summary>
    public virtual bool ShowRewardedVideo(Action<bool> callback)
    {
        return false;
    }
}
