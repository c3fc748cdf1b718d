/*
 * Applies profile, deck and card changes to the local model first, then asks Phantom.UserService
 * to make them on the server. When the result is not OK, the local change is reverted; in every
 * case the result is passed on to the caller. Ad rewards work the other way round: a failed claim
 * is added to a persisted total, and ClaimPendingAdRewards resends that whole total and clears it
 * only on success.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public static class UserController
{
    /// <summary>
    /// Change user alias
    /// </summary>
	public static void ChangeAlias(string newAlias, System.Action<UserServiceResult> viewControllerCallback)
	{
		// The old alias is captured before the optimistic write so that the callback can restore
		// it on failure.
		string oldAlias = Singleton<InformationController>.Instance.UserInfo.accountInfo.alias.Value;
		Singleton<InformationController>.Instance.UserInfo.accountInfo.alias.Value = newAlias;
		Phantom.UserService.ChangeAlias(newAlias, result =>
		{
			if (result != UserServiceResult.OK)
			{
				Singleton<InformationController>.Instance.UserInfo.accountInfo.alias.Value = oldAlias;
			}
            
			viewControllerCallback(result);
		});
	}

    /// <summary>
    /// Change the profile picture
    /// </summary>
    public static void ChangeProfilePicture(int newProfilePictureId, System.Action<UserServiceResult> viewControllerCallback)
    {
        int oldProfilePictureId = Singleton<InformationController>.Instance.UserInfo.accountInfo.pictureId.Value;
        Singleton<InformationController>.Instance.UserInfo.accountInfo.pictureId.Value = newProfilePictureId;
        Phantom.UserService.ChangeProfilePicture(newProfilePictureId, result =>
        {
            if (result != UserServiceResult.OK)
            {
	            Singleton<InformationController>.Instance.UserInfo.accountInfo.pictureId.Value = oldProfilePictureId;
            }
                        
            viewControllerCallback(result);
        });
    }

    /// <summary>
    /// Claim reward from ad watching
    /// </summary>
    public static void ClaimAdReward(int reward, System.Action<UserServiceResult> viewControllerCallback)
    {
	    Phantom.UserService.ClaimAdReward(reward, result =>
	    {
		    if (result != UserServiceResult.OK)
		    {
			    // Failed amounts accumulate, so two failed claims of 10 and 5 store 15 for
			    // ClaimPendingAdRewards.
			    int amount = reward + PersistentData.GetInt("claimAdRewardAmount", 0);
			    PersistentData.SetInt("claimAdRewardAmount", amount);
			    PersistentData.Save();
		    }
                        
		    viewControllerCallback(result);
	    });
    }
    
    /// <summary>
    /// Try claiming the pending ad rewards
    /// </summary>
    public static void ClaimPendingAdRewards(System.Action<UserServiceResult> viewControllerCallback)
    {
	    // Sends the whole stored total in one claim, or 0 when nothing is stored.
	    Phantom.UserService.ClaimAdReward(PersistentData.GetInt("claimAdRewardAmount", 0), result =>
	    {
		    if (result == UserServiceResult.OK)
		    {
			    PersistentData.DeleteKey("claimAdRewardAmount");
			    PersistentData.Save();
		    }
                        
		    viewControllerCallback(result);
	    });
    }
    
    /// <summary>
    /// Try to upgrade a card level
    /// </summary>
	public static void UpgradeCard(CardType cardType, System.Action<UserServiceResult> viewControllerCallback)
	{
		UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;
		CardInfo cardInfo = Singleton<InformationController>.Instance.UserInfo.cardInfos[cardType];
		// Both costs are looked up for the target level, cardInfo.level + 1, before the level is
		// raised.
		int cardCost = Singleton<InformationController>.Instance.GameData.GetUpgradeCardCost(cardInfo.level + 1);
		int softCurrencyCost = Singleton<InformationController>.Instance.GameData.GetUpgradeSoftCurrencyCost(cardInfo.level + 1);

		// Optimistic apply to the model
		cardInfo.level++;
		// SetChanged signals the change to the card collection after it has been edited. The soft
		// currency is deducted before the server answers.
		cardInfo.cards -= cardCost;
		Singleton<InformationController>.Instance.UserInfo.cardInfos.SetChanged();
		userInfo.statsInfo.softCurrency.Value -= softCurrencyCost;

		Phantom.UserService.UpgradeCommonCard(cardType, result =>
		{
			if (result != UserServiceResult.OK)
			{
                // Back up the changes to server state
				cardInfo.level--;
				// The revert adds back the captured costs rather than recomputing them, so it
				// undoes exactly what was applied.
				cardInfo.cards += cardCost;
				Singleton<InformationController>.Instance.UserInfo.cardInfos.SetChanged();
				userInfo.statsInfo.softCurrency.Value += softCurrencyCost;
			}
                        
			viewControllerCallback(result);
		});
	}

    /// <summary>
    /// Try to change a special card in the deck
    /// </summary>
	public static void ChangeCardInDeck(int position, CardType card, System.Action<UserServiceResult> viewControllerCallback = null)
	{
		ObsCollection<CardType> deck = Singleton<InformationController>.Instance.UserInfo.specialCardsDeck;
		CardType previousCard = CardType.NONE;
		// A position inside the deck replaces the card there. A position at or past the end
		// inserts without removing anything, so previousCard stays NONE.
		if (deck.Count > position)
		{
			// Position occupied by some card
			previousCard = deck[position];
			deck.RemoveAt(position);
		}

		// Optimistic change in the model
		deck.Insert(position, card);

		Phantom.UserService.SetDeck(deck,result =>
		{
			// The revert removes the inserted card, then reinserts previousCard only when there
			// was one, which restores the old deck length.
			if (result != UserServiceResult.OK)
			{
			    // Restore old deck
                deck.RemoveAt(position);
                if (previousCard != CardType.NONE)
                {
                    deck.Insert(position, previousCard);
                }
            }

			if (viewControllerCallback != null) viewControllerCallback(result);
		});
	}
}
