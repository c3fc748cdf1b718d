/*
 * Main menu home panel that shows the player's alias and picture, lets the player pick an arena
 * and start a match, and redraws the time-pack and goal-pack timers every frame. Open routes the
 * player onward when needed, in priority order: tutorial steps, a pending reward pack, an arena
 * notification, the daily reward, then the starter and pro kit promos. At most one route is taken
 * per Open. Alias and picture follow their account values through change events subscribed in
 * Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HomeViewController : Panel
{
	public MenuViewController menuViewController;

	public Image userPicture;
	public TextMeshProUGUI userAlias;
    
    /// <summary>
    /// One-shot flag: the next Open skips all routing and clears it.
    /// </summary>
    public bool skipRewardOpening;

	public ScrollRectSnap arenaScrollRectSnap;
	public Button prevArenaButton;
	public Button nextArenaButton;

	public TextMeshProUGUI timeForNewPackLabel;
	public Image timePackClockRadialImage;
	public GameObject timePackNotAvailableGo;
	public GameObject timePackAvailableGo;
	public GameObject[] packFilledGos;
	public GameObject[] packEmptyGos;
	
	public TextMeshProUGUI goalCountLabel;
	public Image goalFillBarImage;
	public Image goalPackClockRadialImage;
	public TextMeshProUGUI timeForNewGoalPackLabel;
	public GameObject goalPackNotAvailableGo;
	public GameObject goalPackAvailableGo;
	public GameObject goalPackReadyToOpenGo;
	
	private void Awake()
	{
		AccountInfo accountInfo = Singleton<InformationController>.Instance.UserInfo.accountInfo;
		accountInfo.alias.OnValueChanged += OnChange_Alias;
		// Called once directly so the label is filled before any change event arrives.
		OnChange_Alias(accountInfo.alias.Value, null);
		accountInfo.pictureId.OnValueChanged += OnChange_Picture;
		OnChange_Picture(accountInfo.pictureId.Value, 0);

		// Keeps the prev/next buttons in step with the snapped arena.
		arenaScrollRectSnap.OnCurrentItemChange += OnChange_SelectedArena;
	}

	private void OnDestroy()
	{
		if (Singleton<InformationController>.Instance != null && Singleton<InformationController>.Instance.Initialized)
		{
			AccountInfo accountInfo = Singleton<InformationController>.Instance.UserInfo.accountInfo;
			accountInfo.alias.OnValueChanged -= OnChange_Alias;
			accountInfo.pictureId.OnValueChanged -= OnChange_Picture;
		}
	}

	public override void Open()
	{
		base.Open(); 
		if (skipRewardOpening)
		{
			skipRewardOpening = false;
			return;
		}
		
		UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;
		
		// While the tutorial runs, only the pack-opening and card-upgrade steps redirect; every
		// other step leaves home open and stops routing here.
		if (userInfo.TutorialStep != TutorialStep.FINISHED)
		{
			if (userInfo.TutorialStep == TutorialStep.OPEN_PACK)
			{
				// Home closes before the pack screen opens, and the pack comes from the first
				// pending reward.
				Close();
				menuViewController.packRewardViewController.OpenAndConsumePack(userInfo.statsInfo.rewards[0]);
			}
			else if (userInfo.TutorialStep == TutorialStep.LEVEL_UP_CARD)
			{
			    FooterNavigationSection[] sections = menuViewController.footerViewController.toggleContainer.GetComponentsInChildren<FooterNavigationSection>();
			    foreach (FooterNavigationSection sectionGo in sections)
			    {
			        if (sectionGo.section == FooterSection.CARDS)
			        {
			            sectionGo.GetComponent<Toggle>().isOn = true;
			        }
			    }
				// Switches to the cards panel, then shows the common-card tutorial panel with an
				// empty callback.
				menuViewController.footerViewController.OpenSection(FooterSection.CARDS);
				menuViewController.menuTutorialViewController.ShowPanel(TutorialMenuPanel.COMMON_CARD, () => { });
			}
			return;
		}
		
		if (userInfo.HasRewardToConsume)
		{
			Close();
			menuViewController.packRewardViewController.OpenAndConsumePack(userInfo.statsInfo.rewards[0]);
			return;
		}

		// An arena notification closes home, while the daily reward and kit promos open over it.
		// Each kit check below runs only when the earlier ones failed. This matters because the
		// kit checks can record persistent state when they return true.
		if (userInfo.HasArenaNotification)
		{
			Close();
			menuViewController.arenaNotificationViewController.Open();
		}
		else if (userInfo.HasDailyRewardToRedeem)
		{
			menuViewController.dailyRewardViewController.Open();
		} 
        else if (KitViewController.ShouldShowStarterKitPromo())
        {
            menuViewController.starterKitViewController.Open();
        }
        else if (KitViewController.ShouldShowProKitPromo())
        {
            menuViewController.proKitViewController.Open();
        }
    }
	
	private void OnChange_Alias(string newAlias, string oldAlias)
	{
		userAlias.text = newAlias;
	}

	private void OnChange_Picture(int newPictureId, int oldPictureId)
	{
		// Sprites are looked up by "Picture_" followed by the id, e.g. "Picture_3".
		userPicture.sprite = Singleton<ResourcesController>.Instance.GetSprite("Picture_" + newPictureId);
    }
	
	public void ButtonClick_Profile() 
	{
		menuViewController.profileViewController.Open();
	}
	
	public void ButtonClick_Settings() 
	{
		menuViewController.settingsViewController.Open();
	}

	public void ButtonClick_Arena(ArenaType arenaType)
	{
		PlayArena(arenaType);
	}

	public void ButtonClick_Play()
	{
		ArenaType arenaType = arenaScrollRectSnap.GetCurrentItem().GetComponent<ArenaItem>().arenaType;
		PlayArena(arenaType);
	}

	private void PlayArena(ArenaType arenaType)
	{
		ArenaData arenaData = Singleton<InformationController>.Instance.GameData.ArenaDatas[arenaType];
		// The level gate is checked first, then the entry fee. Too little soft currency opens the
		// minishop, tagged as triggered by a match start, instead of matchmaking.
		if (Singleton<InformationController>.Instance.UserInfo.statsInfo.level.Value >= arenaData.MinLevel)
		{
			if (Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value >= arenaData.EntryFee)
			{
				Close();
				menuViewController.matchmakingViewController.Open(arenaType);
			}
			else
			{
				menuViewController.minishopViewController.Open();
				menuViewController.minishopViewController.OpenedBy = MinishopViewController.TriggeredBy.START_MATCH;
			}
		}
        else
        {
            Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.NOT_ENOUGH_LEVEL, AlertButton.Ok());
        }
	}
	
    public override void HandleNavigationBack()
    {
        // Pressing back on home asks whether to quit, and Yes calls Application.Quit.
        Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.EXIT_GAME, AlertButton.Yes(Application.Quit), AlertButton.No());
    }

	public void ButtonClick_TimePack()
	{
		// Does nothing unless a time pack is ready.
		if (Singleton<InformationController>.Instance.UserInfo.HasTimePackReward)
		{
			Close();
			menuViewController.packRewardViewController.OpenAndConsumePack(PackType.TIME);
		}
	}
	
	public void ButtonClick_GoalPack()
	{
		if (Singleton<InformationController>.Instance.UserInfo.HasGoalPackReward)
		{
			Close();
			menuViewController.packRewardViewController.OpenAndConsumePack(PackType.GOAL);
		}
	}

	public void ButtonClick_PrevArena()
	{
		// Bounded by the first and last items, so the snap index stays in range.
		if (arenaScrollRectSnap.GetCurrentItemIndex() > 0)
		{
			arenaScrollRectSnap.MoveToItem(arenaScrollRectSnap.GetCurrentItemIndex()-1);
		}
	}
	
	public void ButtonClick_NextArena()
	{
		if (arenaScrollRectSnap.GetCurrentItemIndex() < arenaScrollRectSnap.GetItemCount()-1)
		{
			arenaScrollRectSnap.MoveToItem(arenaScrollRectSnap.GetCurrentItemIndex()+1);
		}
	}

	private void Update()
	{
		// Polled every frame because both timers depend on server time.
		OnChange_TimePack();
		OnChange_Goals();
	}
	
	private void OnChange_TimePack()
	{
		if (Singleton<InformationController>.Instance != null && Singleton<InformationController>.Instance.Initialized)
		{
			// The wait time is converted from seconds to milliseconds to match the server clock.
			long timePackWaitTime = Singleton<InformationController>.Instance.GameData.TimePackWaitTimeInSeconds * 1000;
			long timeSinceLastPackAvailable = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - Singleton<InformationController>.Instance.UserInfo.statsInfo.timePackRewardAvailableDate.Value;
			long twoPacksWaitTime = 2 * timePackWaitTime;
			
			// Two packs can accumulate: elapsed time of at least one wait fills the first slot,
			// and at least two waits fill both. With a 4-hour wait, 5 hours elapsed fills one slot
			// and 9 hours fills two.
			if (timeSinceLastPackAvailable >= timePackWaitTime)
			{
				timePackNotAvailableGo.SetActive(false);
				timePackAvailableGo.SetActive(true);
				packFilledGos[0].SetActive(true);
				packEmptyGos[0].SetActive(false);
				if (timeSinceLastPackAvailable >= twoPacksWaitTime)
				{
					packFilledGos[1].SetActive(true);
					packEmptyGos[1].SetActive(false);
				}
				else
				{
					packFilledGos[1].SetActive(false);
					packEmptyGos[1].SetActive(true);
				}

			}
			else
			{
				timePackNotAvailableGo.SetActive(true);
				timePackAvailableGo.SetActive(false);

				timeForNewPackLabel.text = Localization.FixArabic(StringUtils.GetTimeString((timePackWaitTime - timeSinceLastPackAvailable) / 1000));
				// Countdown state: 1 hour elapsed of a 4-hour wait shows 3 hours remaining and
				// fills the clock to 0.25.
				timePackClockRadialImage.fillAmount = (float) timeSinceLastPackAvailable / timePackWaitTime;
				
			    packFilledGos[0].SetActive(false);
			    packEmptyGos[0].SetActive(true);
			    packFilledGos[1].SetActive(false);
			    packEmptyGos[1].SetActive(true);
            }
		}
	}
	
	private void OnChange_Goals()
	{
		if (Singleton<InformationController>.Instance != null && Singleton<InformationController>.Instance.Initialized)
		{
			StatsInfo statsInfo = Singleton<InformationController>.Instance.UserInfo.statsInfo;
			long goalPackWaitTime = Singleton<InformationController>.Instance.GameData.GoalPackWaitTimeInSeconds * 1000;
			long timeSinceLastPackAvailable = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - statsInfo.goalPackAvailableDate;
			
			// Once the wait is over the pack needs 10 goals. At 10 or more it is ready to open;
			// below that the bar shows progress, e.g. 4 goals gives "4/10" and 0.4.
			if (timeSinceLastPackAvailable >= goalPackWaitTime)
			{
				goalPackNotAvailableGo.SetActive(false);
				if (statsInfo.goalsScored >= 10)
				{
					goalPackReadyToOpenGo.SetActive(true);
					goalPackAvailableGo.SetActive(false);
				}
				else
				{
					goalPackReadyToOpenGo.SetActive(false);
					goalPackAvailableGo.SetActive(true);
					goalCountLabel.text = $"{statsInfo.goalsScored}/10";
					goalFillBarImage.fillAmount = statsInfo.goalsScored / 10.0f;
				}
			}
			else
			{
				goalPackNotAvailableGo.SetActive(true);
				goalPackReadyToOpenGo.SetActive(false);
				goalPackAvailableGo.SetActive(false);
				
				// Before the wait ends, the goal display is replaced by a countdown like the time
				// pack's.
				timeForNewGoalPackLabel.text = Localization.FixArabic(StringUtils.GetTimeString((goalPackWaitTime - timeSinceLastPackAvailable) / 1000));
				goalPackClockRadialImage.fillAmount = (float) timeSinceLastPackAvailable / goalPackWaitTime;
			}
		}
	}	
	
	private void OnChange_SelectedArena(int index)
	{
		prevArenaButton.interactable = index > 0;
		// Next is disabled on the last item and prev on the first.
		nextArenaButton.interactable = index < arenaScrollRectSnap.GetItemCount() - 1; 
	}
}
