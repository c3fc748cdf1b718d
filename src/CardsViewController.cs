/*
 * Card collection panel: opening it clears any pending replace request from the card info panel,
 * and back navigation asks whether to quit the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsViewController : Panel
{
    public MenuViewController menuViewController;

    /// <summary>
    /// Set to true when a special card is assigned to a full deck; the card waiting to go in is
    /// kept in replacingCardType.
    /// </summary>
    [HideInInspector] public ObservableBool replacingCard = new ObservableBool();
    [HideInInspector] public CardType replacingCardType;

    public override void Open()
    {
        base.Open();
        replacingCard.Value = false;
    }

    public void OpenCardInfo(CardType type)
    {
        menuViewController.cardInfoViewController.Open(type);
    }

    public override void HandleNavigationBack()
    {
        Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.EXIT_GAME, AlertButton.Yes(Application.Quit), AlertButton.No());
    }
}
