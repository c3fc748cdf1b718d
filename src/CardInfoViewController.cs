/*
 * Detail panel for one card type: it fills the icon, labels and buttons from the user's card data
 * and the game data, and handles the upgrade and assign clicks. Open(CardType) is the entry point,
 * and the parameterless Open is marked obsolete as an error so callers have to pass a type.
 * SetCard redraws the whole panel and runs again when an upgrade animation finishes or a server
 * upgrade fails. Assigning a special card either fills the next free special deck slot or asks
 * CardsViewController to let the player pick a card to replace.
 */
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardInfoViewController : Panel
{
    public CardsViewController cardsViewController;
    
    public Image cardIcon;
    public TextMeshProUGUI cardNameLabel;
    public TextMeshProUGUI detailsLabel;
    public TextMeshProUGUI valueLabel;

    public GameObject cardLevelContainer;
    public TextMeshProUGUI cardLevelLabel;

    public Button upgradeButton;
    public Button assignButton;

    public TextMeshProUGUI upgradeLabel;

    [Header("Upgrade animation")]
    public TransitionObserver cardBuildUpAnimation;
    public ParticleSystem cardBuildUpParticles;
    public InterpolateTowardsScale cardPulseAnimation;
    public ParticleSystem cardLevelParticles;

    /// <summary>
    /// Cached once in Awake and read by SetCard and both click handlers.
    /// </summary>
    private UserInfo userInfo;
    private GameData gameData;

    /// <summary>
    /// Set only for non-special cards, and the upgrade handlers read it; they depend on the upgrade
    /// button being hidden for special cards.
    /// </summary>
    private CardInfo cardInfo;
    private CardType cardType;

    private void Awake()
    {
        userInfo = Singleton<InformationController>.Instance.UserInfo;
        gameData = Singleton<InformationController>.Instance.GameData;
    }

    [System.Obsolete("Use Open with CardType", true)]
    public override void Open()
    {
        base.Open();
    }
    
    public void Open(CardType type)
    {
        base.Open();
        SetCard(type);
    }

    private void SetCard(CardType type)
    {
        cardType = type;
        cardNameLabel.text = Localization.FixArabic(Localization.LocalizeKey(type.GetLocKey()));
        detailsLabel.text = Localization.FixArabic(Localization.LocalizeKey(type.GetDescriptionLocKey()));

        cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(type.GetSpriteName(true));

        bool isSpecial = type.IsSpecial();
        // Assign shows only for a special card the user owns that is not already in the special
        // deck.
        assignButton.gameObject.SetActive(isSpecial && userInfo.cardInfos.ContainsKey(type) && !userInfo.specialCardsDeck.Contains(type));
        upgradeButton.gameObject.SetActive(!isSpecial);

        // Snaps the build-up transition back to open, because the upgrade animation closes it.
        cardBuildUpAnimation.ImmediateTransit(TransitionState.OPEN);
        
        if (!isSpecial)
        {
            cardInfo = userInfo.cardInfos[type];
            CardData data = Singleton<InformationController>.Instance.GameData.CardDatas[type];
            // Power rises by one for each level above 1. With MinPower 3, MaxPower 5 and level 2
            // the text gets 4–6 now and 5–7 for the next level.
            int currentMinPower = data.MinPower + cardInfo.level - 1;
            int currentMaxPower = data.MaxPower + cardInfo.level - 1;
            valueLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.CARD_UPGRADE_VALUE), currentMinPower, currentMaxPower, currentMinPower + 1, currentMaxPower + 1));

            cardLevelContainer.SetActive(true);
            cardLevelLabel.text = cardInfo.level.ToString();
            upgradeButton.interactable = true;
            // A card that can't be upgraded keeps a clickable button that is only greyed out;
            // ButtonClick_Upgrade makes its own currency and card-count checks.
            upgradeButton.GetComponent<Image>().material = cardInfo.IsUpgradable ? null : ResourcesController.Instance.greyScaleMaterial;
            // The cost shown is for reaching the next level, the same value ButtonClick_Upgrade
            // charges.
            upgradeLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.CARD_UPGRADE), LocalizedNumber.Localize(gameData.GetUpgradeSoftCurrencyCost(cardInfo.level + 1))));
        }
        else
        {
            valueLabel.text = string.Empty;
            cardLevelContainer.SetActive(false);
        }
    }

    public void ButtonClick_Upgrade()
    {
        // Soft currency is checked first and card count second; the upgrade is requested only when
        // both pass.
        int softCurrencyCost = gameData.GetUpgradeSoftCurrencyCost(cardInfo.level + 1);

        if (softCurrencyCost > userInfo.statsInfo.softCurrency.Value)
        {
            // Lack of currency sends the player to the minishop, marked as opened by a card
            // upgrade.
            cardsViewController.menuViewController.minishopViewController.Open();
            cardsViewController.menuViewController.minishopViewController.OpenedBy = MinishopViewController.TriggeredBy.CARD_UPGRADE;
            return;
        }

        int cardsRequired = gameData.GetUpgradeCardCost(cardInfo.level + 1);
        if (cardsRequired > cardInfo.cards)
        {
            Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.CARD_UPGRADE_ERROR_CARDS, AlertButton.Ok());
            return;
        }

        // The result arrives in a callback while the animation below starts at once. A non-OK
        // result shows an alert and redraws the panel from the current user data.
        UserController.UpgradeCard(cardType, (result) =>
        {
            if (result != UserServiceResult.OK)
            {
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.CARD_UPGRADE_ERROR_UNKNOWN, AlertButton.Ok());
                SetCard(cardType);
            }
        });
        
        Timing.RunCoroutine(_CardUpgradeAnimation());
    }

    private System.Collections.Generic.IEnumerator<float> _CardUpgradeAnimation()
    {
        // The button stays disabled for the whole animation, so a second click can't start another
        // upgrade; the SetCard call at the end re-enables it.
        upgradeButton.interactable = false;
        upgradeButton.GetComponent<Image>().material = cardInfo.IsUpgradable ? null : ResourcesController.Instance.greyScaleMaterial;

        cardBuildUpParticles.Play();
        bool animating = true;
        // Polls each frame until the close transition reports that it is done, then shows the new
        // level.
        cardBuildUpAnimation.Close(() => animating = false);
        while (animating) yield return 0;

        cardBuildUpAnimation.ImmediateTransit(TransitionState.OPEN);
        cardPulseAnimation.SetScale(1.15f);
        // The level is read after the transition, so it shows whatever value the user data holds
        // by then.
        cardLevelLabel.text = cardInfo.level.ToString();
        cardLevelParticles.Play();
        yield return Timing.WaitForSeconds(1f);
        
        // A full redraw refreshes the power range, the cost text and the button state.
        SetCard(cardType);
    }

    public void ButtonClick_Assign()
    {
        // The panel closes before the deck changes.
        Close();

        var deck = userInfo.specialCardsDeck;
        // With fewer than four special cards the new card goes into slot deck.Count (two cards →
        // slot 2); a full deck instead flags the cards panel to start a replacement.
        if (deck.Count < 4)
        {
            UserController.ChangeCardInDeck(deck.Count, cardType);
        }
        else
        {
            cardsViewController.replacingCard.Value = true;
            cardsViewController.replacingCardType = cardType;
        }
    }
}
