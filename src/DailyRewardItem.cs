/*
 * One day of the daily reward calendar (DailyRewardViewController.dailyRewardItems[day - 1]): the
 * day's reward amount from GameData.DailyRewards and a mark for a collected day. When shown it
 * marks the days of the current streak already collected; AnimateCollected marks its day with a
 * short pop when the reward is collected.
 */
using System;
using TMPro;
using UnityEngine;

public class DailyRewardItem : MonoBehaviour
{
    public TextMeshProUGUI amountLabel;
    public GameObject collectedMark;
    public float popScale = 1.3f;
    public float popTime = 0.3f;

    private float popElapsed = -1f;

    void OnEnable()
    {
        int day = GetDay();
        InformationController informationController = Singleton<InformationController>.Instance;
        if (day <= 0 || informationController == null || informationController.UserInfo == null)
        {
            return;
        }

        GameData gameData = informationController.GameData;
        DailyRewardData rewardData;
        if (amountLabel != null && gameData != null && gameData.DailyRewards != null && gameData.DailyRewards.TryGetValue(day, out rewardData) && rewardData != null)
        {
            amountLabel.text = rewardData.Amount.ToString();
        }

        UserInfo userInfo = informationController.UserInfo;
        bool collected = userInfo.statsInfo != null && !userInfo.LostDailyRewardStreak && day <= userInfo.statsInfo.lastRedeemedDailyReward;
        SetCollected(collected);
    }

    public void AnimateCollected()
    {
        SetCollected(true);
        popElapsed = 0f;
        transform.localScale = Vector3.one * popScale;
    }

    void Update()
    {
        if (popElapsed < 0f)
        {
            return;
        }

        popElapsed += Time.deltaTime;
        float t = popTime > 0f ? Mathf.Clamp01(popElapsed / popTime) : 1f;
        transform.localScale = Vector3.one * Mathf.Lerp(popScale, 1f, t);

        if (t >= 1f)
        {
            popElapsed = -1f;
        }
    }

    private void SetCollected(bool collected)
    {
        if (collectedMark != null)
        {
            collectedMark.SetActive(collected);
        }
    }

    /// <summary>
    /// The day (1 to 7) this item stands for: its place in the controller's list, or 0.
    /// </summary>
    private int GetDay()
    {
        DailyRewardViewController controller = GetComponentInParent<DailyRewardViewController>();
        if (controller == null)
        {
            controller = FindObjectOfType<DailyRewardViewController>();
        }

        if (controller == null || controller.dailyRewardItems == null)
        {
            return 0;
        }

        return Array.IndexOf(controller.dailyRewardItems, this) + 1;
    }
}
