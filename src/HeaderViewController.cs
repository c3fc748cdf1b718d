/*
 * Top bar showing level, experience, both currencies and a live experience-boost countdown. Awake
 * caches the user and game data, subscribes to the four stat values, starts a once-per-second
 * boost coroutine and fills the labels, and OnDestroy undoes each of these. The value handlers
 * skip updates while the panel is inactive, so Open repaints everything through UpdateUi.
 */
using System.Collections.Generic;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeaderViewController : MonoBehaviour, ILocalize
{
	public TransitionObserver panel;
	public TextMeshProUGUI levelLabel;
	public Image experienceBarFill;
	public TextMeshProUGUI experienceLabel;
	public TextMeshProUGUI softCurrencyLabel;
    public TextMeshProUGUI hardCurrencyLabel;
    public TextMeshProUGUI xpBoostLabel;
    public GameObject xpBoostRays;

    private UserInfo userInfo;
	private GameData gameData;

    /// <summary>
    /// Kept so OnDestroy can stop the endless boost loop.
    /// </summary>
    private CoroutineHandle xpBoostCoroutine;

    private void Awake()
	{
		userInfo = Singleton<InformationController>.Instance.UserInfo;
		gameData = Singleton<InformationController>.Instance.GameData;

		userInfo.statsInfo.level.OnValueChanged += OnChange_Level;
		userInfo.statsInfo.levelExperience.OnValueChanged += OnChange_Experience;
		userInfo.statsInfo.softCurrency.OnValueChanged += OnChange_SoftCurrency;
		userInfo.statsInfo.hardCurrency.OnValueChanged += OnChange_HardCurrency;

		xpBoostCoroutine = Timing.RunCoroutine(_ShowXpBoost());
		
		UpdateUi();
		
		Localization.Instance.AddOnLocalizeEvent(this);
	}
	
	private void OnDestroy()
	{
		userInfo.statsInfo.level.OnValueChanged -= OnChange_Level;
		userInfo.statsInfo.levelExperience.OnValueChanged -= OnChange_Experience;
		userInfo.statsInfo.softCurrency.OnValueChanged -= OnChange_SoftCurrency;
		userInfo.statsInfo.hardCurrency.OnValueChanged -= OnChange_HardCurrency;

		Timing.KillCoroutines(xpBoostCoroutine);
		
		// Guarded because Localization.Instance can be null at this point.
		if (Localization.Instance != null)
		{
			Localization.Instance.RemoveOnLocalizeEvent(this);
		}
	}

	private void OnChange_Level(int newLevel, int oldLevel)
	{
		// Changes made while the panel is hidden are dropped here and picked up by UpdateUi when
		// Open runs.
		if (!panel.isActiveAndEnabled)
			return;
		levelLabel.text = newLevel.ToString();
	}

	private void OnChange_Experience(int newExperience, int oldExperience)
	{
		if (!panel.isActiveAndEnabled)
			return;
		
		int experienceRequired = gameData.GetUserExperienceRequirementToPass(userInfo.statsInfo.level.Value);
		int currentExperience = userInfo.statsInfo.levelExperience.Value;

		// Float division gives the bar fraction: 150 of 600 experience fills 0.25 and shows
		// "150/600".
		experienceBarFill.fillAmount = (float) currentExperience / experienceRequired;
		experienceLabel.text = currentExperience + "/" + experienceRequired;
    }

	private void OnChange_SoftCurrency(int newAmount, int oldAmount)
	{
		if (!panel.isActiveAndEnabled)
			return;
        softCurrencyLabel.text = string.Format("<sprite name=\"soft\"> {0}", LocalizedNumber.Localize(newAmount));
	}

	private void OnChange_HardCurrency(int newAmount, int oldAmount)
	{
		if (!panel.isActiveAndEnabled)
			return;
        hardCurrencyLabel.text = string.Format("<sprite name=\"hard\"> {0}", LocalizedNumber.Localize(newAmount));
    }

	public void Close(bool immediate = false)
	{
		if (immediate)
		{
			panel.ImmediateTransit(TransitionState.CLOSE);
		}
		else
		{
			panel.Close(null);
        }
    }

	public void Open()
	{
		panel.Open(null);
        UpdateUi();
	}

	private void UpdateUi()
	{
		// The handlers ignore their old values, so 0 is passed.
		OnChange_Level(userInfo.statsInfo.level.Value, 0);
		OnChange_Experience(userInfo.statsInfo.levelExperience.Value, 0);
		OnChange_SoftCurrency(userInfo.statsInfo.softCurrency.Value, 0);
		OnChange_HardCurrency(userInfo.statsInfo.hardCurrency.Value, 0);
	}
	
	private IEnumerator<float> _ShowXpBoost()
	{
		while (true)
		{
			if (Singleton<InformationController>.Instance.ActiveExperienceBoost())
			{
				// Integer division turns milliseconds into whole seconds. The label and rays stay
				// hidden once this reaches zero, even while ActiveExperienceBoost still reports
				// true.
				long secondsRemaining = (userInfo.statsInfo.xpBoostEndTime.Value - gameData.GetCurrentServerTimeInMilliseconds()) / 1000;
				if (secondsRemaining > 0)
				{
					xpBoostLabel.gameObject.SetActive(true);
					xpBoostLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.EXPERIENCE_BOOST) + " " + StringUtils.GetTimeString(secondsRemaining));
					xpBoostRays.SetActive(true);
				}
				else
				{
					xpBoostLabel.gameObject.SetActive(false);
					xpBoostRays.SetActive(false);
				}
			}
			else
			{
				xpBoostLabel.gameObject.SetActive(false);
				xpBoostRays.SetActive(false);
			}
			// Refreshes the countdown once a second.
			yield return Timing.WaitForSeconds(1);
		}
	}
	
	public void OnLocalize()
	{
		if (userInfo == null)
			return;
		// Only the currency labels are formatted through LocalizedNumber, so only they are redone
		// on a localize event.
		OnChange_SoftCurrency(userInfo.statsInfo.softCurrency.Value, 0);
		OnChange_HardCurrency(userInfo.statsInfo.hardCurrency.Value, 0);
    }
}
