/*
 * Plays a burst of coin objects for a soft-currency reward and settles the balance when the burst
 * ends. ShowCoinReward starts a MEC coroutine that clones the template itemCount times and gives
 * each clone an equal share and a random upward launch. The coroutine then activates the clones
 * 0.05 s apart and waits until each one has deactivated. Skip cuts every wait, and the coroutine
 * then writes the precomputed final balance; without a skip it adds only the remainder. In both
 * cases it destroys the clones and runs the callback.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class CoinRewardViewController : MonoBehaviour
{
    public GameObject coinRewardTemplate;

    private bool skipRequest;

    public void ShowCoinReward(int amount, Vector3 startPos, Transform container = null, Action callback = null, int itemCount = 20, float posSpread = 100, float angleSpread = 90, float baseSpeed = 400, float accel = 1500)
    {
        skipRequest = false;
        Timing.RunCoroutine(_ShowCoinReward(amount, startPos, container, callback, itemCount, posSpread, angleSpread, baseSpeed, accel));
    }

    public void Skip()
    {
        skipRequest = true;
    }
    
    private IEnumerator<float> _ShowCoinReward(int amount, Vector3 startPos, Transform container, Action callback, int itemCount, float posSpread, float angleSpread, float baseSpeed, float accel)
    {
        // Captured before any coin is shown, so a skip can jump straight to this total.
        int finalCoinValue = Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value + amount;
        
        // Integer split: 105 over 20 coins gives 5 per coin, and the leftover 5 is added after the
        // coins finish.
        int stepAmount = amount / itemCount;
        int remainder = amount - (stepAmount * itemCount);
        List<RewardCoin> coinItems = new List<RewardCoin>();
        for (int i = 0; i < itemCount; i++)
        {
            RewardCoin newCoin = (Instantiate(coinRewardTemplate, container != null?container: coinRewardTemplate.transform.parent)).GetComponent<RewardCoin>();
            newCoin.amount = stepAmount;
            newCoin.speed = UnityEngine.Random.Range(baseSpeed - 100, baseSpeed + 100);
            float v = UnityEngine.Random.Range(-1.0f, 1.0f);
            // v in [-1, 1] picks a direction around straight up. With angleSpread 90 it spans 45°
            // to 135°, and the same v shifts the start x by up to ±posSpread/2.
            float deg = 90 - (v * angleSpread / 2);
            newCoin.velocity = new Vector3(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad)) * newCoin.speed;
            newCoin.accel = accel;
            newCoin.transform.position = startPos + new Vector3(v  * posSpread/2, 1, 1);
            coinItems.Add(newCoin);
        }

        foreach (RewardCoin coinReward in coinItems)
        {
            coinReward.gameObject.SetActive(true);

            if (!skipRequest)
            {
                yield return Timing.WaitForSeconds(0.05f);
            }
        }
        foreach (RewardCoin coinReward in coinItems)
        {
            while (coinReward.gameObject.activeSelf && !skipRequest)
            {
                yield return 0;
            }
        }
        if (skipRequest)
        {
            Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value = finalCoinValue;
        }
        else
        {
            Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value += remainder;
        }
        
        foreach (RewardCoin coinReward in coinItems)
        {
            Destroy(coinReward.gameObject);    
        }
        
        callback?.Invoke();
    }
}
