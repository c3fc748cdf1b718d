/*
 * Records a luck outcome on a card and loads its icon from the sprite named "luck_" plus the
 * lowercased outcome name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class LuckChooserCardItem : MonoBehaviour
{
	public Image cardIcon;

	public LuckOutcomeType luckOutcomeType;

	public void SetCardType(LuckOutcomeType luckOutcomeType)
	{
		this.luckOutcomeType = luckOutcomeType;
		string name = "luck_" + luckOutcomeType.ToString().ToLower();
		cardIcon.sprite = Singleton<ResourcesController>.Instance.GetSprite(name);
	}
}
