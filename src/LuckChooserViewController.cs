/*
 * Runs the luck-card picker: a horizontal strip of outcome cards that wraps around, is spun by a
 * swipe or automatically, and stops with the target card at x = 0. Open resets the state and
 * starts _Layout, which waits one frame, fills cardItems and places the cards. A swipe records the
 * direction and sends a play-card action that carries the outcome at targetCardIdx. Spin then runs
 * a slowing scroll coroutine. Drags and spin frames both move the cards by writing lastFrameScroll
 * and calling AdjustPositionsOfCards, so Spin depends on _Layout having filled cardItems first.
 */
using System.Collections.Generic;
using Coffee.UIExtensions;
using MEC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WebSocketEvents;

public class LuckChooserViewController : MonoBehaviour {

    /// <summary>
    /// Card i shows entry i % 8, but the chosen outcome reads this array directly at targetCardIdx,
    /// so that index must lie inside both this array and cardItems.
    /// </summary>
    private static LuckOutcomeType[] LUCK_OUTCOMES = { LuckOutcomeType.GOL, LuckOutcomeType.CORNER, LuckOutcomeType.GOL, LuckOutcomeType.ATAJADA, LuckOutcomeType.GOL, LuckOutcomeType.PALO, LuckOutcomeType.GOL, LuckOutcomeType.REBOTE };

    public TransitionObserver panel;

    public ScrollRect luckScrollRect;

    public DetectSwipe swipeDetector;

    public GameObject spinWheelLabel;

    public GameObject       spinWheelHand;

    private int targetCardIdx;

    private bool isSpinning;
    /// <summary>
    /// Cleared by a swipe or by an auto-spin Open; it gates OnSwipe and keeps the hand animation
    /// loop running.
    /// </summary>
    private bool expectingSwipe = true;

    private CoroutineHandle           waitForSwipeCoroutine;
    private List<RectTransform>       cardItems    = new List<RectTransform>();
    /// <summary>
    /// Horizontal offset that the next AdjustPositionsOfCards call adds to every card; it also
    /// decides which edge cards may wrap past.
    /// </summary>
    private Vector2                   lastFrameScroll;
    /// <summary>
    /// Set only by a swipe, so an auto-spin reuses the last direction, which starts as right.
    /// </summary>
    private bool                      goRight      = true;

    public bool IsSpinning { get { return isSpinning; } }

    void Start() {
        swipeDetector.OnSwipe.AddListener(this.OnSwipe);
        swipeDetector.OnDragEvent.AddListener(this.OnDrag);
    }

    public void Open(int targetCardIdx, bool autoSpin) {
        panel.Open(null);
        expectingSwipe = !autoSpin;
        this.targetCardIdx = targetCardIdx;
        this.lastFrameScroll = Vector2.zero;

        Timing.RunCoroutine(_Layout());

        // Stops a spin left over from an earlier Open so it no longer moves the cards being laid
        // out again.
        Timing.KillCoroutines(waitForSwipeCoroutine);
    }

    IEnumerator<float> _Layout() {
        this.spinWheelLabel.SetActive(expectingSwipe);
        this.spinWheelHand.SetActive(expectingSwipe);

        if(expectingSwipe) {
            Timing.RunCoroutine(_ShowSwipe());
        }
        swipeDetector.allowSwipe = expectingSwipe;

        // Card widths and positions are read one frame after the panel opens.
        yield return Timing.WaitForOneFrame;

        cardItems.Clear();

        // Includes inactive children; their order defines the index that targetCardIdx refers to.
        // At least one card is needed, because the next line reads cards[0].
        var cards = this.panel.GetComponentsInChildren<LuckChooserCardItem>(true);

        var itemWidth = ((RectTransform)cards[0].transform).rect.width;

        for (var i = 0; i < cards.Length; i++) {
            var card = cards[i];

			card.SetCardType(LUCK_OUTCOMES[i % LUCK_OUTCOMES.Length]);

            var rectTransform = ((RectTransform)card.transform);

            cardItems.Add(rectTransform);

            // Cards sit side by side from x = 0: with a width of 200 they land at 0, 200, 400 and
            // so on.
            rectTransform.anchoredPosition = new Vector2(i * itemWidth, 0);
        }

        // With no scroll, forceRight wraps every card past the right bound to the left. With 8
        // cards 200 wide on a 1080-wide screen, maxx is 640, so the cards at 800–1400 move by
        // −1600 to −800…−200 and the strip surrounds x = 0.
        AdjustPositionsOfCards(forceRight: true);
    }

    IEnumerator<float> _ShowSwipe() {
        if(!expectingSwipe) {
            yield break;
        }
        
        // Replays the swipe hint every second until OnSwipe or a later auto-spin Open clears
        // expectingSwipe.
        while(expectingSwipe) {
            spinWheelHand.GetComponent<AnimationController>().PlayAnimation("swipe");
            yield return Timing.WaitForSeconds(1.0f);
        }
    }

    private void OnSwipe(PointerEventData eventData) {
        if(!expectingSwipe) {
            return;
        }
        expectingSwipe = false;
        swipeDetector.allowSwipe = false;

        // A positive horizontal delta means a rightward swipe, so the spin continues in the
        // direction of the finger.
        goRight = eventData.delta.x > 0;

        Debug.Log("OnSwipe::targetCard = " + targetCardIdx);
        var luckOutcomeType = LUCK_OUTCOMES[targetCardIdx];
        // The outcome is sent at swipe time; the visual spin starts only when Spin is called.
        LuckCardChosen(luckOutcomeType);
    }

    private void OnDrag(PointerEventData pointerEventData) {
        lastFrameScroll = pointerEventData.delta;
        // Only horizontal movement is kept, so drags never shift cards vertically.
        lastFrameScroll.y = 0;
        AdjustPositionsOfCards();
    }

    public void Spin() {
        Singleton<SoundController>.Instance.PlayClip(LUCK_OUTCOMES[targetCardIdx].GetSFX());
        Singleton<SoundController>.Instance.PlayClip(SFX.HEARTBEAT);
        // The handle is stored so a later Open can kill this scroll.
        waitForSwipeCoroutine = Timing.RunCoroutine(_WaitUntilScrollFinishes());
    }

    /// <summary>
    /// Moves every card by lastFrameScroll, then wraps any card that passed half a card beyond a
    /// screen edge by the full strip width, playing a click each time. Cards wrap only on the side
    /// they are moving toward, so a card never wraps back and forth.
    /// </summary>
    private void AdjustPositionsOfCards(bool forceRight = false) {
        var sizeOfItem = this.cardItems[0].rect.width;
        var totalWidth = this.cardItems.Count * sizeOfItem;
        for(var i = 0; i < cardItems.Count; i++) {
            var cardItemRectTransform  = cardItems[i];
            var anchoredPosition = cardItemRectTransform.anchoredPosition;

            anchoredPosition += lastFrameScroll;

			var minx = -Screen.width * 0.5f - (sizeOfItem * 0.5f);
			var maxx = Screen.width * 0.5f + (sizeOfItem * 0.5f);

            // With zero movement and no forceRight, neither branch wraps anything.
            bool iAmAllowedToLoopRight = lastFrameScroll.x > 0 || forceRight;
            if(iAmAllowedToLoopRight) {
                if(anchoredPosition.x > maxx) {
                    anchoredPosition.x -= totalWidth;
                    Singleton<SoundController>.Instance.PlayClip(SFX.WHEEL_CLICK);
                }
            } else {
                bool iAmAllowedToLoopLeft = lastFrameScroll.x < 0;
                if(iAmAllowedToLoopLeft && anchoredPosition.x < minx) {
                    anchoredPosition.x += totalWidth;
                    Singleton<SoundController>.Instance.PlayClip(SFX.WHEEL_CLICK);
                }
            }
            cardItemRectTransform.anchoredPosition = anchoredPosition;
        }
    }

    /// <summary>
    /// Finds the distance that brings the target card to x = 0 in the spin direction, adds three
    /// full laps, then covers it with constant deceleration over 4 seconds. isSpinning stays true
    /// for one extra second afterward.
    /// </summary>
    IEnumerator<float> _WaitUntilScrollFinishes() {
        isSpinning = true;
        Debug.Log("Spin::targetCard = " + targetCardIdx);
        var itemWidth = cardItems[0].rect.width;
        var totalWidth = cardItems.Count * itemWidth;

        var targetCardRectTransform = cardItems[targetCardIdx];

        float distanceToOffset = 0;
        if (goRight) {
            if (targetCardRectTransform.anchoredPosition.x < 0) {
                distanceToOffset = -targetCardRectTransform.anchoredPosition.x;
            } else if (targetCardRectTransform.anchoredPosition.x > 0) {
                // Moving right, a card at +600 in a 1600-wide strip must travel 1000 to wrap
                // around to 0; one at −400 needs only 400.
                distanceToOffset = totalWidth - targetCardRectTransform.anchoredPosition.x;
            }
        } else {
            if (targetCardRectTransform.anchoredPosition.x < 0) {
                distanceToOffset = totalWidth + targetCardRectTransform.anchoredPosition.x;
            } else if (targetCardRectTransform.anchoredPosition.x > 0) {
                distanceToOffset = targetCardRectTransform.anchoredPosition.x;
            }
        }

        // Example: 400 + 3 × 1600 = 5200 units in total.
        distanceToOffset += totalWidth * 3;

        var duration = 4f;
        var timeToSpin  = duration;

        // Under even deceleration to zero, distance = v0·T/2, so v0 = 2d/T. For d = 5200 and T =
        // 4, v0 = 2600 and acceleration = −650.
        float startVelocity = 2*distanceToOffset/duration;
        float endVelocity = 0;
        float velocity = startVelocity;
        float acceleration = (endVelocity-startVelocity)/duration;

        float total = 0;

        while (timeToSpin > 0) {
            // The last step is cut to the time left, so the steps add up to exactly 4 seconds.
            var dt = Mathf.Min(timeToSpin, Time.deltaTime);
            var velocityDelta = dt * acceleration;
            velocity += velocityDelta;
            // Uses the average of the velocities before and after the step, which is exact for
            // constant acceleration, so the sum of the steps matches distanceToOffset apart from
            // float rounding.
            var lerpOffset = (velocity - velocityDelta * 0.5f) * dt;
            total += lerpOffset;
            lastFrameScroll = (goRight ? Vector2.right : Vector2.left) * lerpOffset;

            AdjustPositionsOfCards();

            timeToSpin -= Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }
        Debug.Log("total moved=" + total + " needed to move=" + distanceToOffset);

        yield return Timing.WaitForSeconds(1.0f);
        isSpinning = false;
    }

    private void EnableSpinner() {
        luckScrollRect.horizontal = true;
    }

    private void DisableSpinner() {
        luckScrollRect.horizontal = false;
    }

    public void Close() {
        panel.Close(null);
    }

    private void LuckCardChosen(LuckOutcomeType luckOutcomeType) {
        Debug.Log("LuckCardChosenn = " + luckOutcomeType);
        var activePlayer = Singleton<MatchViewController>.Instance.Match.GetActivePlayer();
        // Passes -1, false, -1 and CardType.NONE, with the luck outcome as the last argument.
        var action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(activePlayer, -1, false, -1, CardType.NONE, luckOutcomeType);

        // The action is queued locally and sent to the server as a PlayTurnGameMessage for the
        // same match id.
        Singleton<MatchViewController>.Instance.Match.AddActionToQueue(action);

        var message = new PlayTurnGameMessage(Singleton<MatchViewController>.Instance.Match.matchId, action);

        message.Send();
    }
}
