/*
 * Card view with an offensive and a defensive face. It shows the face that matches whether its
 * owner is the offensive player, with that side's power as the active label and the other side's
 * power as the secondary one. OnEnable picks the face instantly and Initialize loads both icons
 * and the arrows. UpdateMode animates a flip when the offensive player changes. The cached
 * inOffensiveMode links these methods, and ResetView uses it to refresh the labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MatchCommonCardItem : MatchCardItem {
	public Image offensiveCardIcon;
	public Image defensiveCardIcon;

	public GameObject offensiveCard;
	public GameObject defensiveCard;

	public TransitionObserver cardModeAnimation;

	public TextMeshProUGUI activePowerLabel;
	public TextMeshProUGUI inactivePowerLabel;

	public GameObject arrowDoubleOffensive;
	public GameObject arrowDoubleDefensive;

	public GameObject arrowSingleOffensive;
	public GameObject arrowSingleDefensive;

	public TextMeshProUGUI modifierPositiveLabel;
	public TransitionObserver modifierPositiveAnimation;
	public TextMeshProUGUI modifierNegativeLabel;
	public TransitionObserver modifierNegativeAnimation;

	/// <summary>
	/// Cached mode; UpdateMode compares it with the match to detect a change.
	/// </summary>
	bool inOffensiveMode;

	private void OnEnable() {
		// Reads match and cardInfo, which base Initialize assigns before it activates the object.
		inOffensiveMode = match.GetOffensivePlayer() == owner;
		var c = (MatchCommonCardInfo)cardInfo;

		var previousTransitionTime = cardModeAnimation.transitionTime;

		// A zero transition time opens the face at once; the callback restores the normal time for
		// later flips.
		cardModeAnimation.transitionTime = 0;

		cardModeAnimation.Open(() => {
			cardModeAnimation.transitionTime = previousTransitionTime;
		});

		offensiveCard.SetActive(inOffensiveMode);
		defensiveCard.SetActive(!inOffensiveMode);

		activePowerLabel.text   = inOffensiveMode ? c.OffensivePower.ToString() : c.DefensivePower.ToString();
		inactivePowerLabel.text = inOffensiveMode ? c.DefensivePower.ToString() : c.OffensivePower.ToString();
	}

	public override Vector3 GetSlotPosition() {
		return Singleton<MatchViewController>.Instance.handViewController.GetPositionForCommonSlot(cardInfo.Slot);
	}

	public override CardType GetActiveCardType() {
		return match.GetOffensivePlayer() == owner ? ((MatchCommonCardInfo)cardInfo).OffensiveCardType : ((MatchCommonCardInfo)cardInfo).DefensiveCardType;
	}

	protected override void SetMaterial(Material material) {
		offensiveCardIcon.material = material;
		defensiveCardIcon.material = material;
	}

	public override void Initialize(MatchCardInfo cardInfo, MatchPlayer owner, GALSAREN.Match match) {
		base.Initialize(cardInfo, owner, match);

		var commonCardInfo = (MatchCommonCardInfo)cardInfo;

		offensiveCardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(commonCardInfo.OffensiveCardType.GetSpriteName(owner.IsLocal()));
		defensiveCardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(commonCardInfo.DefensiveCardType.GetSpriteName(owner.IsLocal()));

		UpdateArrows();
	}

	public override void ResetView() {
		base.ResetView();

		var commonCardInfo = (MatchCommonCardInfo)cardInfo;

		SetSide(commonCardInfo.UpsideDown);

		modifierPositiveAnimation.Close(null);
	    modifierNegativeAnimation.Close(null);

        activePowerLabel.text   = inOffensiveMode ? commonCardInfo.OffensivePower.ToString() : commonCardInfo.DefensivePower.ToString();
        inactivePowerLabel.text = inOffensiveMode ? commonCardInfo.DefensivePower.ToString() : commonCardInfo.OffensivePower.ToString();
	}

	/// <summary>
	/// Picks the side by the offensive player of the MatchViewController's match, not by this
	/// card's match field.
	/// </summary>
	public override bool CanBePlayed(CardType modifierCardType = CardType.NONE) {
		CardType cardType;
		if (owner == Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer()) {
			cardType = ((MatchCommonCardInfo)cardInfo).OffensiveCardType;
		}
		else {
			cardType = ((MatchCommonCardInfo)cardInfo).DefensiveCardType;
		}

		return cardType.CanBePlayed(match, modifierCardType);
	}

    public void UpdateMode() {
        var wasInOffensiveMode = inOffensiveMode;

        inOffensiveMode = match.GetOffensivePlayer() == owner;

        // Does nothing when the mode is unchanged, so repeated calls don't replay the flip.
        if (inOffensiveMode == wasInOffensiveMode) {
            return;
        }

        var commonCardInfo = (MatchCommonCardInfo)cardInfo;

		if (inOffensiveMode) {
            // The faces swap only between close and reopen, while the power labels change at once
            // below.
            cardModeAnimation.Close(() => {
                offensiveCard.SetActive(true);
                defensiveCard.SetActive(false);

                cardModeAnimation.Open(null);
            });
	        
	        activePowerLabel.text = commonCardInfo.OffensivePower.ToString();
            inactivePowerLabel.text = commonCardInfo.DefensivePower.ToString();
        }
		else {
            cardModeAnimation.Close(() => {
                offensiveCard.SetActive(false);
                defensiveCard.SetActive(true);

                cardModeAnimation.Open(null);
            });

	        activePowerLabel.text = commonCardInfo.DefensivePower.ToString();
	        inactivePowerLabel.text = commonCardInfo.OffensivePower.ToString();
		}
	}

	/// <summary>
	/// A card whose offensive type is not JOKER and that is not on the table shows double arrows
	/// and both powers. Any other card shows single arrows and hides the inactive power.
	/// </summary>
	public void UpdateArrows() {
		var commonCardInfo = (MatchCommonCardInfo)cardInfo;

		if ((commonCardInfo.OffensiveCardType != CardType.JOKER) && (cardInfo.CardState != MatchCardState.ON_TABLE)) {
			arrowDoubleOffensive.SetActive(true);
			arrowDoubleDefensive.SetActive(true);

			arrowSingleOffensive.SetActive(false);
			arrowSingleDefensive.SetActive(false);

			inactivePowerLabel.gameObject.SetActive(true);
		}
		else {
			arrowDoubleOffensive.SetActive(false);
			arrowDoubleDefensive.SetActive(false);

			arrowSingleOffensive.SetActive(true);
			arrowSingleDefensive.SetActive(true);

			inactivePowerLabel.gameObject.SetActive(false);
		}
	}
}
