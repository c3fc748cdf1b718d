/*
 * The special cards deck on the Cards screen: one label per deck slot with the name of the card in
 * it (empty while the slot is free). Assign on a card's info with a full deck sets the screen's
 * replacingCard; replacingHint shows meanwhile, and the slot tapped next (ButtonClick_Slot) gets
 * the card being assigned, which UserController puts in the deck at once and takes back if the
 * server refuses (with its alert). Otherwise tapping a taken slot opens that card's info.
 */
using TMPro;
using UnityEngine;

public class SpecialDeckItem : MonoBehaviour
{
    public TextMeshProUGUI[] slotLabels;
    public GameObject replacingHint;

    void Update()
    {
        // The deck is changed in place without a change event, so the labels follow it each frame.
        ObsCollection<CardType> deck = Singleton<InformationController>.Instance.UserInfo.specialCardsDeck;
        for (int i = 0; i < slotLabels.Length; i++)
        {
            slotLabels[i].text = i < deck.Count ? Localization.FixArabic(Localization.LocalizeKey(deck[i].GetLocKey())) : string.Empty;
        }
        replacingHint.SetActive(GetComponentInParent<CardsViewController>().replacingCard.Value);
    }

    /// <summary>
    /// Handler of a deck slot's button: position is the slot, 0 first.
    /// </summary>
    public void ButtonClick_Slot(int position)
    {
        CardsViewController cardsViewController = GetComponentInParent<CardsViewController>();
        ObsCollection<CardType> deck = Singleton<InformationController>.Instance.UserInfo.specialCardsDeck;
        if (position < 0 || position >= slotLabels.Length)
        {
            return;
        }

        if (cardsViewController.replacingCard.Value)
        {
            cardsViewController.replacingCard.Value = false;
            UserController.ChangeCardInDeck(Mathf.Min(position, deck.Count), cardsViewController.replacingCardType, result =>
            {
                if (result != UserServiceResult.OK)
                {
                    Singleton<AlertViewController>.Instance.ShowLocalized(result.GetLocKey(), AlertButton.Ok());
                }
            });
        }
        else if (position < deck.Count)
        {
            cardsViewController.OpenCardInfo(deck[position]);
        }
    }
}
