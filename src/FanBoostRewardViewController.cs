/*
 * Plays a fan-boost reward as flying icons, one per day of boost, with the same launch, staggered
 * activation and skip handling as the coin burst. The target boost end time is computed up front.
 * Only a skipped run writes it to xpBoostEndTime; otherwise this coroutine leaves the stat
 * untouched. The clones are destroyed and the callback invoked in both cases.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class FanBoostRewardViewController : MonoBehaviour
{
    public GameObject rewardFanBoostTemplate;

    private bool skipRequest;

    public void ShowFanBoostReward(int amountInDays, Vector3 startPos, Transform container, Action callback = null, float posSpread = 100, float angleSpread = 90, float baseSpeed = 400, float accel = 1500)
    {
        skipRequest = false;
        Timing.RunCoroutine(_ShowFanBoostReward(amountInDays, startPos, container, callback, posSpread, angleSpread, baseSpeed, accel));
    }

    public void Skip()
    {
        skipRequest = true;
    }
    
    private IEnumerator<float> _ShowFanBoostReward(int amountInDays, Vector3 startPos, Transform container, Action callback, float posSpread, float angleSpread, float baseSpeed, float accel)
    {
        StatsInfo statsInfo = Singleton<InformationController>.Instance.UserInfo.statsInfo;
        long now = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds();
        // Extends from the later of now and the current end. With an expired boost and
        // amountInDays 3, the result is now plus 72 hours.
        long finalFanBoostTime =  (statsInfo.xpBoostEndTime.Value < now? now:statsInfo.xpBoostEndTime.Value) + TimeUtils.HoursToMilliseconds(amountInDays * 24);
        
        // Each icon stands for one day, so amountInDays icons are spawned.
        int stepAmount = 1;
        List<RewardFanBoost> fanBoostItems = new List<RewardFanBoost>();
        for (int i = 0; i < amountInDays; i++)
        {
            RewardFanBoost newFanBoost = (Instantiate(rewardFanBoostTemplate, container != null?container: rewardFanBoostTemplate.transform.parent)).GetComponent<RewardFanBoost>();
            newFanBoost.amountInDays = stepAmount;
            newFanBoost.speed = UnityEngine.Random.Range(baseSpeed - 100, baseSpeed + 100);
            float v = UnityEngine.Random.Range(-1.0f, 1.0f);
            // Same mapping as the coins: v in [-1, 1] tilts the launch by up to angleSpread/2
            // either side of vertical.
            float deg = 90 - (v * angleSpread / 2);
            newFanBoost.velocity = new Vector3(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad)) * newFanBoost.speed;
            newFanBoost.accel = accel;
            newFanBoost.transform.position = startPos + new Vector3(v  * posSpread/2, 1, 1);
            fanBoostItems.Add(newFanBoost);
        }

        foreach (RewardFanBoost fanBoostReward in fanBoostItems)
        {
            fanBoostReward.gameObject.SetActive(true);

            if (!skipRequest)
            {
                yield return Timing.WaitForSeconds(0.05f);
            }
        }
        foreach (RewardFanBoost fanBoostReward in fanBoostItems)
        {
            // Waits one frame at a time until each icon deactivates itself, and a Skip breaks out
            // at once.
            while (fanBoostReward.gameObject.activeSelf && !skipRequest)
            {
                yield return 0;
            }
        }

        if (skipRequest)
        {
            statsInfo.xpBoostEndTime.Value = finalFanBoostTime;
        }
        
        foreach (RewardFanBoost fanBoostReward in fanBoostItems)
        {
            Destroy(fanBoostReward.gameObject);    
        }
        
        callback?.Invoke();
    }
}
