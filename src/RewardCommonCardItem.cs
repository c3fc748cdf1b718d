/*
 * A common card revealed on the pack reward screen: the card's picture and how many copies of it
 * the pack gives. It moves in with its AnchoredPositionTransition and fades out with its
 * FadeTransition, both driven by PackRewardViewController.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardCommonCardItem : MonoBehaviour
{
    public Image cardIcon;
    public TextMeshProUGUI countLabel;

    public void Initialize(CardType cardType, int count)
    {
        if (cardIcon != null && Singleton<ResourcesController>.Instance != null)
        {
            cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(cardType.GetSpriteName(true));
        }

        if (countLabel != null)
        {
            countLabel.text = "x" + count;
        }
    }
}
