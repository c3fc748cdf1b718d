/*
 * A special card revealed on the pack reward screen: the card's picture, with the glow and god
 * rays (glowAndGodRaysTransition) shown while it is on display. It moves in with its
 * AnchoredPositionTransition and fades out with its FadeTransition, both driven by
 * PackRewardViewController.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardSpecialCardItem : MonoBehaviour
{
    public Image cardIcon;
    public TransitionObserver glowAndGodRaysTransition;

    public void Initialize(CardType cardType)
    {
        if (cardIcon != null && Singleton<ResourcesController>.Instance != null)
        {
            cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(cardType.GetSpriteName(true));
        }
    }
}
