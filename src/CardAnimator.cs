/*
 * Moves a match card (the MatchCardItem on the same GameObject) between the deck, the hand and the
 * table, and plays the duel effects on it. Every animation interpolates position, scale, rotation
 * and alpha (the card's CanvasGroup) over a short time with Time.deltaTime; IsAnimating stays true
 * until it ends, and the match coroutines wait on it. Starting an animation stops the one running.
 *
 * Where a card is left afterwards matches MatchCardItem.ResetView for its state:
 * - AnimateRefill: from refillStart to its hand slot, scale 1, under cardContainer (IN_HAND);
 * - AnimateDiscard: from the hand to discardEnd while fading out, then deactivated (IN_USED_DECK);
 * - AnimateUse: to the owner's table place (the modifier place for a card that needs another one),
 *   scale TABLE_SCALE, under tableContainer, face up or upside down (ON_TABLE); a remote card
 *   comes in from remotePlayerCardStart. It ends with the card's sound;
 * - AnimateAttack: lunges towards the other side and back; AnimateExpulse: knocked away and faded
 *   out; AnimateFadeOut: faded out. These leave the card active, PlayTurnAction then puts it in the
 *   used deck;
 * - MoveToPosition: straight to a position and scale (the way back to the hand).
 * ShowModifier shows the power change (e.g. -2) on a common card through its modifier label.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class CardAnimator : MonoBehaviour
{
    public float moveTime = 0.2f;
    public float refillTime = 0.3f;
    public float discardTime = 0.3f;
    public float useTime = 0.3f;
    public float attackTime = 0.4f;
    public float expulseTime = 0.45f;
    public float fadeOutTime = 0.3f;
    public float modifierTime = 0.5f;

    public AnimationCurve moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [NonSerialized]
    private int moveId;
    [NonSerialized]
    private CoroutineHandle moveHandle;
    [NonSerialized]
    private CoroutineHandle modifierHandle;
    [NonSerialized]
    private TransitionObserver modifierObserver;

    public bool IsAnimating
    {
        get
        {
            bool showingModifier = modifierObserver != null ? modifierObserver.state == TransitionState.OPENING : modifierHandle.IsRunning;
            return moveHandle.IsRunning || showingModifier;
        }
    }

    public void AnimateRefill()
    {
        MatchViewController matchViewController = Singleton<MatchViewController>.Instance;
        MatchCardItem cardItem = GetComponent<MatchCardItem>();

        if (matchViewController != null && matchViewController.cardContainer != null)
        {
            transform.SetParent(matchViewController.cardContainer, true);
        }

        Vector3 start = matchViewController != null && matchViewController.refillStart != null ? matchViewController.refillStart.position : transform.position;
        Vector3 end = cardItem != null ? cardItem.GetSlotPosition() : transform.position;

        transform.position = start;
        transform.localRotation = Quaternion.identity;
        SetAlpha(1f);

        Vector3 startScale = Vector3.one * 0.5f;
        Vector3 endScale = Vector3.one;

        StartMove(refillTime, t =>
        {
            float k = moveCurve.Evaluate(t);
            transform.position = Vector3.Lerp(start, end, k);
            transform.localScale = Vector3.Lerp(startScale, endScale, k);
        }, null);
    }

    public void AnimateDiscard()
    {
        MatchViewController matchViewController = Singleton<MatchViewController>.Instance;

        Vector3 start = transform.position;
        Vector3 end = matchViewController != null && matchViewController.discardEnd != null ? matchViewController.discardEnd.position : start;
        Vector3 startScale = transform.localScale;
        Vector3 endScale = startScale * 0.5f;
        float startAlpha = GetAlpha();

        StartMove(discardTime, t =>
        {
            float k = moveCurve.Evaluate(t);
            transform.position = Vector3.Lerp(start, end, k);
            transform.localScale = Vector3.Lerp(startScale, endScale, k);
            SetAlpha(Mathf.Lerp(startAlpha, 0f, t));
        }, () =>
        {
            gameObject.SetActive(false);
            transform.localScale = Vector3.one;
            SetAlpha(1f);
        });
    }

    public void AnimateUse(MatchPlayer owner, CardType cardType, bool upsideDown)
    {
        MatchViewController matchViewController = Singleton<MatchViewController>.Instance;
        MatchCardItem cardItem = GetComponent<MatchCardItem>();
        bool local = owner != null && owner.IsLocal();
        bool modifier = cardType.NeedsAnotherCard();

        Vector3 start = transform.position;
        Vector3 startScale = transform.localScale;
        Vector3 end = start;

        if (matchViewController != null)
        {
            RectTransform place = local ? matchViewController.localPlayerCard : matchViewController.remotePlayerCard;
            RectTransform modifierPlace = local ? matchViewController.localPlayerModifierCard : matchViewController.remotePlayerModifierCard;

            if (modifier && modifierPlace != null)
            {
                place = modifierPlace;
            }

            if (place != null)
            {
                end = place.position;
            }

            if (!local)
            {
                if (matchViewController.remotePlayerCardStart != null)
                {
                    start = matchViewController.remotePlayerCardStart.position;
                }

                startScale = Vector3.one;
            }

            if (matchViewController.tableContainer != null)
            {
                transform.SetParent(matchViewController.tableContainer, true);
            }
        }

        if (cardItem != null)
        {
            cardItem.SetSide(upsideDown);
        }

        transform.position = start;
        transform.localScale = startScale;
        transform.localRotation = Quaternion.identity;
        SetAlpha(1f);

        Vector3 endScale = new Vector3(MatchCardItem.TABLE_SCALE, MatchCardItem.TABLE_SCALE, 1f);

        StartMove(useTime, t =>
        {
            float k = moveCurve.Evaluate(t);
            transform.position = Vector3.Lerp(start, end, k);
            transform.localScale = Vector3.Lerp(startScale, endScale, k);
        }, () =>
        {
            SoundController soundController = SoundController.Instance;
            if (soundController != null)
            {
                soundController.PlayClip(upsideDown ? SFX.CARD_OTHER : cardType.GetSFX());
            }
        });
    }

    /// <summary>
    /// The winning card lunges towards the other side (up for the local player's cards, down for
    /// the opponent's) and comes back with a small pulse.
    /// </summary>
    public void AnimateAttack(bool localCard)
    {
        Vector3 start = transform.position;
        Vector3 end = start + (localCard ? Vector3.up : Vector3.down) * GetTableDistance() * 0.3f;
        Vector3 startScale = transform.localScale;
        Vector3 pulseScale = startScale * 1.15f;

        StartMove(attackTime, t =>
        {
            // Out during the first 40 %, back during the rest.
            float k = t < 0.4f ? moveCurve.Evaluate(t / 0.4f) : 1f - moveCurve.Evaluate((t - 0.4f) / 0.6f);
            transform.position = Vector3.Lerp(start, end, k);
            transform.localScale = Vector3.Lerp(startScale, pulseScale, k);
        }, null);
    }

    /// <summary>
    /// The losing card is knocked back towards its owner's side, spinning, and fades out.
    /// </summary>
    public void AnimateExpulse(bool localCard)
    {
        float side = localCard ? -1f : 1f;
        float distance = Mathf.Max(GetTableDistance(), Screen.height > 0 ? Screen.height * 0.5f : 0f);

        Vector3 start = transform.position;
        Vector3 end = start + new Vector3(distance * 0.3f * side, distance * side, 0f);
        float startAlpha = GetAlpha();
        float endAngle = 45f * side;

        StartMove(expulseTime, t =>
        {
            float k = t * t;
            transform.position = Vector3.Lerp(start, end, k);
            transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, endAngle, k));
            SetAlpha(Mathf.Lerp(startAlpha, 0f, t));
        }, null);
    }

    public void AnimateFadeOut()
    {
        float startAlpha = GetAlpha();
        Vector3 startScale = transform.localScale;
        Vector3 endScale = startScale * 1.1f;

        StartMove(fadeOutTime, t =>
        {
            SetAlpha(Mathf.Lerp(startAlpha, 0f, t));
            transform.localScale = Vector3.Lerp(startScale, endScale, t);
        }, null);
    }

    public void MoveToPosition(Vector3 position, Vector3 scale)
    {
        Vector3 start = transform.position;
        Vector3 startScale = transform.localScale;

        StartMove(moveTime, t =>
        {
            float k = moveCurve.Evaluate(t);
            transform.position = Vector3.Lerp(start, position, k);
            transform.localScale = Vector3.Lerp(startScale, scale, k);
        }, null);
    }

    /// <summary>
    /// Shows the change of power on the card, e.g. "-2": the negative (or positive) modifier label
    /// of a common card opens and stays until the card's view is reset.
    /// </summary>
    public void ShowModifier(CARD_MODIFIER_TYPE type)
    {
        int value = (int)type;
        MatchCommonCardItem commonCardItem = GetComponent<MatchCommonCardItem>();

        if (modifierHandle.IsRunning)
        {
            Timing.KillCoroutines(modifierHandle);
        }

        modifierHandle = default(CoroutineHandle);
        modifierObserver = null;

        if (commonCardItem != null)
        {
            if (value < 0)
            {
                if (commonCardItem.modifierNegativeLabel != null)
                {
                    commonCardItem.modifierNegativeLabel.text = value.ToString();
                }

                modifierObserver = commonCardItem.modifierNegativeAnimation;
            }
            else
            {
                if (commonCardItem.modifierPositiveLabel != null)
                {
                    commonCardItem.modifierPositiveLabel.text = "+" + value;
                }

                modifierObserver = commonCardItem.modifierPositiveAnimation;
            }
        }

        if (modifierObserver != null)
        {
            modifierObserver.Open();
        }
        else
        {
            // Nothing to open: a short pause in place of the label's animation.
            modifierHandle = Timing.RunCoroutine(_Wait(modifierTime));
        }
    }

    private IEnumerator<float> _Wait(float duration)
    {
        float time = 0f;

        while (time < duration)
        {
            yield return 0f;
            time += Time.deltaTime;
        }
    }

    private void StartMove(float duration, Action<float> step, Action done)
    {
        if (moveHandle.IsRunning)
        {
            Timing.KillCoroutines(moveHandle);
        }

        moveHandle = default(CoroutineHandle);
        int id = ++moveId;

        if (duration <= 0f)
        {
            step(1f);
            if (done != null)
            {
                done();
            }

            return;
        }

        step(0f);
        moveHandle = Timing.RunCoroutine(_Move(id, duration, step, done));
    }

    private IEnumerator<float> _Move(int id, float duration, Action<float> step, Action done)
    {
        float time = 0f;

        while (time < duration)
        {
            yield return 0f;

            if (this == null || id != moveId)
            {
                yield break;
            }

            time += Time.deltaTime;
            step(Mathf.Clamp01(time / duration));
        }

        moveHandle = default(CoroutineHandle);

        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Distance between the two players' table places, or a default when they are not set.
    /// </summary>
    private float GetTableDistance()
    {
        MatchViewController matchViewController = Singleton<MatchViewController>.Instance;

        if (matchViewController != null && matchViewController.localPlayerCard != null && matchViewController.remotePlayerCard != null)
        {
            float distance = Vector3.Distance(matchViewController.localPlayerCard.position, matchViewController.remotePlayerCard.position);
            if (distance > 1f)
            {
                return distance;
            }
        }

        return 300f;
    }

    private float GetAlpha()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        return canvasGroup != null ? canvasGroup.alpha : 1f;
    }

    private void SetAlpha(float alpha)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = alpha;
        }
    }
}
