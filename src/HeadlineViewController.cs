/*
 * Plays match-event headlines. Goal, post, save, rebound and corner show the overlay and build a
 * localized word letter by letter from a template. Foul, penalty, red card and second half show a
 * sound and a popup for three seconds instead. The letter list is shared between _RunTextAnimation
 * and Close, so Close can remove letters in the middle of an animation.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;
using TMPro;

public class HeadlineViewController : MonoBehaviour
{
	private const float MESSI_ANIMATION_DELAY = 0.5f;

	[Header("Letter animation")]
	public Transform headlineLetter;
	public AnimationCurve curve;

	[Header("Popup")]
	public TransitionObserver popup;
	public TextMeshProUGUI popupLabel;

	public TransitionObserver messiCheer;
	public TransitionObserver messiSad;

	/// <summary>
	/// Letter clones created by _RunTextAnimation, kept so they can be destroyed later by that
	/// method or by Close.
	/// </summary>
	private List<Transform> letters = new List<Transform>();

	/// <summary>
	/// Hides the overlay and popup and destroys any letters left, leaving the list empty for the
	/// next headline.
	/// </summary>
	public void Close()
	{
		Singleton<MatchViewController>.Instance.overlay.SetActive(false);
		popup.Close();

		foreach (var letter in letters)
		{
			Destroy(letter.gameObject);
		}

		letters.Clear();
	}

	public IEnumerator<float> _RunGolAnimation(bool localPlayerScores)
	{
		Singleton<MatchViewController>.Instance.overlay.SetActive(true);

		// The cheer observer is shown when the local player scores, and the sad one otherwise.
		var messiObserver = localPlayerScores ? messiCheer : messiSad;

		// Opens the observer half a second after the headline starts, while the letters are still
		// appearing.
		Timing.CallDelayed(MESSI_ANIMATION_DELAY, () =>
		{
			messiObserver.Open();
		});

		// The text animation runs under the "match" tag, so it can be stopped with other
		// coroutines that share that tag.
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(
			_RunTextAnimation(Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_GOL)))
		, "match"));

		// Hides the observer at once, with no transition, after the letters are gone.
		messiObserver.ImmediateTransit(TransitionState.CLOSE);
		Singleton<MatchViewController>.Instance.overlay.SetActive(false);
	}

	public IEnumerator<float> _RunPaloAnimation()
	{
		Singleton<MatchViewController>.Instance.overlay.SetActive(true);
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunTextAnimation(Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_PALO))), "match"));
		Singleton<MatchViewController>.Instance.overlay.SetActive(false);
	}

	public IEnumerator<float> _RunAtajadaAnimation()
	{
		Singleton<MatchViewController>.Instance.overlay.SetActive(true);
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunTextAnimation(Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_ATAJADA))), "match"));
		Singleton<MatchViewController>.Instance.overlay.SetActive(false);
	}

	public IEnumerator<float> _RunReboteAnimation()
	{
		Singleton<MatchViewController>.Instance.overlay.SetActive(true);
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunTextAnimation(Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_REBOTE))), "match"));
		Singleton<MatchViewController>.Instance.overlay.SetActive(false);
	}

	public IEnumerator<float> _RunCornerAnimation()
	{
		Singleton<MatchViewController>.Instance.overlay.SetActive(true);
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunTextAnimation(Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_CORNER))), "match"));
		Singleton<MatchViewController>.Instance.overlay.SetActive(false);
	}

	/// <summary>
	/// Popup events do not show the overlay; they only play a sound and show the popup for three
	/// seconds.
	/// </summary>
	public IEnumerator<float> _RunFoulAnimation()
	{
		Singleton<SoundController>.Instance.PlayClip(SFX.FOUL);
		popup.Open();
		popupLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_FOUL));
		yield return Timing.WaitForSeconds(3f);
		popup.Close();
		
	}

	public IEnumerator<float> _RunPenalAnimation()
	{
		Singleton<SoundController>.Instance.PlayClip(SFX.PENAL);
		popup.Open();
		popupLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_PENAL));
		yield return Timing.WaitForSeconds(3f);
		popup.Close();
		
	}

	public IEnumerator<float> _RunRedCardAnimation()
	{
		Singleton<SoundController>.Instance.PlayClip(SFX.RED_CARD);
		popup.Open();
		popupLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_RED_CARD));
		yield return Timing.WaitForSeconds(3f);
		popup.Close();
		
	}

	public IEnumerator<float> _RunSecondTimeAnimation()
	{
		Singleton<SoundController>.Instance.PlayClip(SFX.SECOND_TIME);
		popup.Open();
		popupLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.STATUS_SECOND_TIME));
		yield return Timing.WaitForSeconds(3f);
		popup.Close();
		
	}

	/// <summary>
	/// Builds one clone per character and then reveals them. An empty string creates no letters and
	/// only waits the three seconds.
	/// </summary>
	private IEnumerator<float> _RunTextAnimation(string text)
	{
		for (int i = 0; i < text.Length; i++) {
			// Curve position from 0 toward 1 along the word. Example: with 5 letters, letter 2
			// evaluates the curve at 0.4.
			var cursor = curve.Evaluate((float) i / text.Length);
			var letter = Instantiate<Transform>(headlineLetter);
			letters.Add(letter);
			letter.SetParent(headlineLetter.parent);
			letter.gameObject.SetActive(true);

			var label = letter.GetComponent<TextMeshProUGUI>();

			label.text = text[i].ToString();
			// Higher curve values raise the letter by up to 80 units and enlarge its font by up to
			// 10 over the template.
			label.margin = new Vector4(0, -cursor * 80, 0, 0);
			label.fontSize = headlineLetter.GetComponent<TextMeshProUGUI>().fontSize + (cursor * 10);

			// Earlier letters get a higher sorting order, so they draw over later ones where they
			// overlap.
			letter.GetComponent<Canvas>().sortingOrder = 100 - i;
		}

		// Reveals the letters 0.08 seconds apart. Counted afresh each time, so a Close that empties
		// the list meanwhile ends the reveal.
		for (int i = 0; i < letters.Count; i++)
		{
			letters[i].GetComponent<TransitionObserver>().Open();
			yield return Timing.WaitForSeconds(0.08f);
		}

		yield return Timing.WaitForSeconds(3f);
		
		// After three seconds the clones are destroyed and the list is cleared, just as Close
		// does.
		foreach (var letter in letters)
		{
			Destroy(letter.gameObject);
		}

		letters.Clear();
	}
}
