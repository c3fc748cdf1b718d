/*
 * Single-face card view: its slot comes from the hand's special slots, its active type is the card
 * info's fixed CardType, and the icon is loaded in Initialize and greyed through its material.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MatchSpecialCardItem : MatchCardItem {
	public Image cardIcon;

	public override Vector3 GetSlotPosition() {
		return Singleton<MatchViewController>.Instance.handViewController.GetPositionForSpecialSlot(cardInfo.Slot);
	}

	public override CardType GetActiveCardType() {
		return ((MatchSpecialCardInfo)cardInfo).CardType;
	}

	protected override void SetMaterial(Material material) {
		cardIcon.material = material;
	}

	public override void Initialize(MatchCardInfo cardInfo, MatchPlayer owner, GALSAREN.Match match) {
		base.Initialize(cardInfo, owner, match);

		var specialCardInfo = (MatchSpecialCardInfo)cardInfo;

		cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(specialCardInfo.CardType.GetSpriteName(owner.IsLocal()));
	}

	public override bool CanBePlayed(CardType modifierCardType = CardType.NONE) {
		// The modifierCardType argument is ignored; the check always passes CardType.NONE.
		return ((MatchSpecialCardInfo)cardInfo).CardType.CanBePlayed(match, CardType.NONE);
	}
}
