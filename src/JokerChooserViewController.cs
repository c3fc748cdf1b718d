/*
 * Lays out pooled card items in a fanned arc for a list of card types and hides the unused ones. A
 * card click closes the panel and passes the chosen type to the callback stored by Open. Start
 * fills the pool, so it has to run before Open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class JokerChooserViewController : MonoBehaviour
{
	public TransitionObserver panel;
	public RectTransform container;

	private JokerChooserCardItem[] cards;

	private Action<CardType> callback;

	private const float ANGLE_FULL = -50;
	private float DISTANCE = 100;
	private const float VERTICAL_DISTANCE = -160;

	private void Start()
	{
		cards = container.GetComponentsInChildren<JokerChooserCardItem>(true);
	}

	public void Open(List<CardType> cardTypes, Action<CardType> callback)
	{
		panel.Open(null);
		this.callback = callback;
		float aspect = (float)Screen.width / Screen.height;
		float cardDistance = DISTANCE;
		// On screens narrower than 9:16, spacing shrinks in proportion: aspect 0.5 gives 100 * 0.5
		// / 0.5625 ≈ 88.9.
		if(aspect < 9f / 16f)
			cardDistance = cardDistance * aspect / (9f / 16f);
		// Centers the row: with 3 cards 100 apart, the first sits at -150 + 50 = -100, then 0 and
		// 100.
		float xPosFirst = -(cardTypes.Count * cardDistance) / 2;
		xPosFirst += cardDistance / 2;
		int j = 0;
		for(int i = 0; i < cards.Length; ++i)
		{
			if(i < cardTypes.Count)
			{
				float xPos = xPosFirst + cardDistance * j;
				// Cards drop lower and tilt further the farther they sit from center, scaled by
				// the container width.
				float yPos = Mathf.Abs(xPos) / container.rect.size.x * VERTICAL_DISTANCE;
				cards[i].gameObject.SetActive(true);
				cards[i].transform.localPosition = new Vector2(xPos, yPos);
				cards[i].transform.localEulerAngles = new Vector3(0, 0, xPos / container.rect.size.x * ANGLE_FULL);
				cards[i].Init(cardTypes[i]);
				j++;
			}
			else
			{
				cards[i].gameObject.SetActive(false);
			}
		}
	}

	public void Close()
	{
		panel.Close(null);
	}

	public void CardClick(CardType cardType)
	{
		Close();
		if(callback != null)
			callback(cardType);
	}
}
