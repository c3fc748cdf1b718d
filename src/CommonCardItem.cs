/*
 * A common card's cell in the Cards menu: its picture, level and collected cards against the
 * cards the next level needs; updateContainer shows when the card can be upgraded. The cell's
 * button calls ButtonClick_Open, which opens the card's info panel. The cell refreshes when it is
 * shown and whenever the user's cards change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CommonCardItem : MonoBehaviour
{
    public CardType cardType;
    public Image cardIcon;
    public TextMeshProUGUI levelLabel;
    public TextMeshProUGUI cardsLabel;
    public Image cardsFill;
    public GameObject updateContainer;

    [System.NonSerialized]
    private ObsDictionary<CardType, CardInfo> boundCardInfos;

    void OnEnable()
    {
        InformationController informationController = Singleton<InformationController>.Instance;
        if (informationController != null && informationController.UserInfo != null)
        {
            boundCardInfos = informationController.UserInfo.cardInfos;
            if (boundCardInfos != null)
            {
                boundCardInfos.OnChanged += Refresh;
            }
        }

        Refresh();
    }

    void OnDisable()
    {
        if (boundCardInfos != null)
        {
            boundCardInfos.OnChanged -= Refresh;
            boundCardInfos = null;
        }
    }

    /// <summary>
    /// Handler of the cell's button: opens the card's info panel.
    /// </summary>
    public void ButtonClick_Open()
    {
        CardsViewController cardsViewController = GetComponentInParent<CardsViewController>();
        if (cardsViewController == null)
        {
            cardsViewController = FindObjectOfType<CardsViewController>();
        }

        if (cardsViewController != null)
        {
            cardsViewController.OpenCardInfo(cardType);
        }
    }

    private void Refresh()
    {
        InformationController informationController = Singleton<InformationController>.Instance;
        if (informationController == null || informationController.UserInfo == null || informationController.UserInfo.cardInfos == null)
        {
            return;
        }

        if (cardIcon != null && Singleton<ResourcesController>.Instance != null)
        {
            cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(cardType.GetSpriteName(true));
        }

        CardInfo cardInfo;
        if (!informationController.UserInfo.cardInfos.TryGetValue(cardType, out cardInfo) || cardInfo == null)
        {
            if (updateContainer != null)
            {
                updateContainer.SetActive(false);
            }

            return;
        }

        int cardsRequired = informationController.GameData != null ? informationController.GameData.GetUpgradeCardCost(cardInfo.level + 1) : 0;

        if (levelLabel != null)
        {
            levelLabel.text = cardInfo.level.ToString();
        }

        if (cardsLabel != null)
        {
            cardsLabel.text = cardInfo.cards + "/" + cardsRequired;
        }

        if (cardsFill != null)
        {
            cardsFill.fillAmount = cardsRequired > 0 ? (float)cardInfo.cards / cardsRequired : 1f;
        }

        if (updateContainer != null)
        {
            updateContainer.SetActive(cardInfo.IsUpgradable);
        }
    }
}
