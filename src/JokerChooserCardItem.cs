/*
 * Fills one card button with a card type's sprite and localized name, and makes its click report
 * that card type to the match view's joker chooser.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[RequireComponent(typeof(Button))]
public class JokerChooserCardItem : MonoBehaviour
{
	public Image cardIcon;
	public TextMeshProUGUI cardName;

	public void Init(CardType cardType)
	{
		cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(cardType.GetSpriteName(true));
		cardName.text = Localization.FixArabic(Localization.LocalizeKey(cardType.GetLocKey()));
		// Clearing earlier listeners first stops a reused button from also reporting the card
		// types it showed before.
		GetComponent<Button>().onClick.RemoveAllListeners();
		GetComponent<Button>().onClick.AddListener(() => 
		{
			Singleton<MatchViewController>.Instance.jokerChooserViewController.CardClick(cardType);
		});
	}
}
