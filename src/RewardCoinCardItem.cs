/*
 * The coin card of the pack reward screen, showing the coins the pack gives. It moves in with its
 * AnchoredPositionTransition and fades out with its FadeTransition (both driven by
 * PackRewardViewController); the coins then fly from it to the header.
 */
using TMPro;
using UnityEngine;

public class RewardCoinCardItem : MonoBehaviour
{
    public TextMeshProUGUI amountLabel;

    public void Initialize(int amount)
    {
        if (amountLabel != null)
        {
            amountLabel.text = amount.ToString();
        }
    }
}
