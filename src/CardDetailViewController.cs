/*
 * The tooltip of a match card: a long press on a card (MatchCardItem) opens it with the card's
 * name, description and picture; releasing the card closes it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardDetailViewController : MonoBehaviour
{
    public TransitionObserver panel;
    public TextMeshProUGUI cardNameLabel;
    public TextMeshProUGUI descriptionLabel;
    public Image cardIcon;

    public void Open(CardType cardType)
    {
        if (cardNameLabel != null)
        {
            cardNameLabel.text = Localization.FixArabic(Localization.LocalizeKey(cardType.GetLocKey()));
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = Localization.FixArabic(Localization.LocalizeKey(cardType.GetDescriptionLocKey()));
        }

        if (cardIcon != null && Singleton<ResourcesController>.Instance != null)
        {
            cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(cardType.GetSpriteName(true));
        }

        panel.Open();
    }

    public void Close()
    {
        panel.Close();
    }
}
