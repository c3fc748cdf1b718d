/*
 * Animates a trophy reward as a burst of copies of a template that fly upward in a fan, then
 * settles the player's hardCurrency value and calls back. ShowTrophyReward resets the shared skip
 * flag and starts the coroutine; Skip sets the flag, which cuts short the staggered launch and the
 * wait for items, after which the total is written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;

public class TrophyRewardViewController : MonoBehaviour
{
    public GameObject trophyRewardTemplate;

    private bool skipRequest;

    public void ShowTrophyReward(int amount, Vector3 startPos, Transform container, Action callback = null, int itemCount = 20, float posSpread = 100, float angleSpread = 90, float baseSpeed = 400, float accel = 1500)
    {
        
        // Never more items than reward units, so each item carries at least one.
        itemCount = Mathf.Min(amount, itemCount);
        skipRequest = false;
        Timing.RunCoroutine( _ShowTrophyReward(amount, startPos, container, callback, itemCount, posSpread, angleSpread, baseSpeed, accel));
    
    }
    private IEnumerator<float> _ShowTrophyReward(int amount, Vector3 startPos, Transform container, Action callback, int itemCount, float posSpread, float angleSpread, float baseSpeed, float accel)
    {
        int finalTrophyValue = Singleton<InformationController>.Instance.UserInfo.statsInfo.hardCurrency.Value + amount;
        // Example: amount 47 over 20 items gives stepAmount 2 and remainder 7, which is added once
        // all items are done.
        int stepAmount = itemCount > 0 ? amount / itemCount : 0;
        int remainder = amount - stepAmount * itemCount;
        List<RewardTrophy> trophyItems = new List<RewardTrophy>();

        for (int i = 0; i < itemCount; i++)
        {
            RewardTrophy item = Instantiate(trophyRewardTemplate, container != null ? container : trophyRewardTemplate.transform.parent).GetComponent<RewardTrophy>();
            item.amount = stepAmount;
            item.speed = UnityEngine.Random.Range(baseSpeed - 100, baseSpeed + 100);
            float coef = UnityEngine.Random.Range(-1f, 1f);
            // coef drives both the angle and the x offset: with angleSpread 90, coef 1 gives 45
            // degrees and a rightward offset, coef -1 gives 135 degrees and a leftward one.
            float angle = 90 - coef * angleSpread / 2;
            item.velocity = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * item.speed;
            item.accel = accel;
            item.transform.position = startPos + new Vector3(coef * posSpread / 2, 1, 1);
            trophyItems.Add(item);
        }

        foreach (RewardTrophy i in trophyItems)
        {
            i.gameObject.SetActive(true);
            if (!skipRequest)
                yield return Timing.WaitForSeconds(0.05f);
        }

        foreach (RewardTrophy i in trophyItems)
        {
            // Waits until each item's GameObject is inactive, or until a skip arrives.
            while (i.gameObject.activeSelf && !skipRequest)
                yield return 0;
        }

        // add remainder to info
        if (skipRequest)
        {
            // On skip the value becomes the total computed before the animation started, replacing
            // the current value.
            Singleton<InformationController>.Instance.UserInfo.statsInfo.hardCurrency.Value = finalTrophyValue;
        }
        else
        {
            Singleton<InformationController>.Instance.UserInfo.statsInfo.hardCurrency.Value += remainder;
        }

        foreach (RewardTrophy i in trophyItems)
        {
            Destroy(i.gameObject);
        }

        if (callback != null)
            callback();
    }
  

    public void Skip()
    {
        skipRequest = true;
    }
}
