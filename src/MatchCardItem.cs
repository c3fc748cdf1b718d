/*
 * Base view for a match card. It places the card in the hand, on the table or hides it according
 * to the state in its MatchCardInfo, opens card details on a long press, and hands drags to the
 * current player tool. Drag start sets DRAGGING_TO_TABLE, MoveBackToHand sets
 * DRAGGING_BACK_TO_HAND, and LateUpdate returns a card to IN_HAND once its animation ends.
 * Initialize must run before any handler, since every handler reads cardInfo, owner and match.
 * Subclasses supply the slot position, the active card type and how the greyed material is
 * applied.
 */
using Coffee.UIExtensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class MatchCardItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
    /// <summary>
    /// These scales are static, so Awake's iPad values apply to every card at once.
    /// </summary>
    public static float HIGH_SCALE      = 2.1F;
    public static float TABLE_SCALE     = 1.8F;

    /// <summary>
    /// Seconds a press must be held before card details open.
    /// </summary>
    const  float TOOLTIP_TIME           = 0.35F;
    const  float HIGH_PULSE_SCALE       = 1.1F;
    const  float LOW_PULSE_SCALE        = 0.9F;
    const  float PULSE_SPEED            = 4.0F;

    public GameObject frontGO;
    public GameObject backGO;

    public Image      backLocalImage;
    public Image      backRemoteImage;

    protected MatchCardInfo cardInfo;
    protected MatchPlayer   owner;
    protected GALSAREN.Match     match;
    private   bool          allowUsage = true;
    protected CardAnimator  cardAnimator;
    /// <summary>
    /// A value above zero is the time of a pending press; -1 means no press is pending.
    /// </summary>
    private   float         pointerDownTime;
    private   bool          cardDetailShown;
    /// <summary>
    /// A value above zero is when pulsing began; -1 turns pulsing off.
    /// </summary>
    private   float         pulseStartTime;

    public bool AllowUsage {
        get {
            return allowUsage;
        }
        // Usable cards clear the material override; unusable ones get the greyscale material.
        set {
            allowUsage = value;

            // Set to grey if not..
            SetMaterial(value ? null : Singleton<ResourcesController>.Instance.greyScaleMaterial);
        }
    }

    protected void Awake() {
        cardAnimator = GetComponent<CardAnimator>();
        if(DeviceUtils.IsIpad()) {
            TABLE_SCALE  = 2.52F;
            HIGH_SCALE = 2.94F;
        }
    }

    /// <summary>
    /// Closes the detail view this card opened, so hiding the card mid-press does not leave it
    /// open.
    /// </summary>
    private void OnDisable() {
        if (cardDetailShown) {
            cardDetailShown = false;
            Singleton<MatchViewController>.Instance.cardDetailViewController.Close();
        }
    }

    /// <summary>
    /// LateUpdate moves the state back to IN_HAND once this animation stops.
    /// </summary>
    public void MoveBackToHand() {
        cardInfo.CardState = MatchCardState.DRAGGING_BACK_TO_HAND;
        cardAnimator.MoveToPosition(GetSlotPosition(), Vector3.one);
    }

    /// <summary>
    /// Only local in-hand cards are activated and placed here. Every other card keeps its current
    /// active state until ResetView runs.
    /// </summary>
    public virtual void Initialize(MatchCardInfo cardInfo, MatchPlayer owner, GALSAREN.Match match) {
        this.cardInfo = cardInfo;
        this.owner    = owner;
        this.match    = match;

        backLocalImage.gameObject.SetActive(owner.IsLocal());
        backRemoteImage.gameObject.SetActive(!owner.IsLocal());

        if (owner.IsLocal() && cardInfo.CardState == MatchCardState.IN_HAND) {
            gameObject.SetActive(true);
            gameObject.transform.position = GetSlotPosition();
        }
    }

    /// <summary>
    /// Snaps the view to match the stored state. An interrupted drag in either direction counts as
    /// IN_HAND, so the card returns to its slot.
    /// </summary>
    public virtual void ResetView() {
        GetComponent<CanvasGroup>().alpha = 1.0f;

        if (cardInfo.CardState == MatchCardState.DRAGGING_TO_TABLE || cardInfo.CardState == MatchCardState.DRAGGING_BACK_TO_HAND) {
            cardInfo.CardState = MatchCardState.IN_HAND;   
        }

        switch (cardInfo.CardState) {
            case MatchCardState.IN_DECK:
            case MatchCardState.IN_USED_DECK:
                gameObject.SetActive(false);
                break;
            
            case MatchCardState.IN_HAND:
                if (owner.IsLocal()) {
                    gameObject.SetActive(true);
                    gameObject.transform.position   = GetSlotPosition();
                    gameObject.transform.localRotation = Quaternion.identity;
					gameObject.transform.localScale = Vector3.one;
                    // SetParent keeps the world position by default, so the slot position set
                    // above survives the reparenting.
                    gameObject.transform.SetParent(Singleton<MatchViewController>.Instance.cardContainer);
                }
                else {
                    gameObject.SetActive(false);
                }
                break;

            case MatchCardState.ON_TABLE:
                gameObject.SetActive(true);
                gameObject.transform.localRotation = Quaternion.identity;
                gameObject.transform.localScale    = new Vector3(TABLE_SCALE, TABLE_SCALE, 1);

                if (owner.IsLocal()) {
                    // Table cards go to the local or the remote table anchor by owner and take
                    // TABLE_SCALE, or 2.52 on iPad.
                    gameObject.transform.position = Singleton<MatchViewController>.Instance.localPlayerCard.position;
                }
                else {
                    gameObject.transform.position = Singleton<MatchViewController>.Instance.remotePlayerCard.position;
                }

                gameObject.transform.SetParent(Singleton<MatchViewController>.Instance.tableContainer);
                break;
        }
    }

    /// <summary>
    /// Subclasses override this; the base card is never playable.
    /// </summary>
    public virtual bool CanBePlayed(CardType modifierCardType = CardType.NONE) {
        return false;
    }

    public MatchCardInfo CardInfo {
        get {
            return cardInfo;
        }
    }

    public MatchPlayer Owner {
        get {
            return owner;
        }
    }

    protected void LateUpdate() {
        if (cardInfo.CardState == MatchCardState.DRAGGING_BACK_TO_HAND && !cardAnimator.IsAnimating) {
            cardInfo.CardState = MatchCardState.IN_HAND;
        }

        // Fires once per press: after 0.35 s it opens details and resets pointerDownTime so it
        // doesn't reopen every frame.
        if (pointerDownTime > 0 && Time.time - pointerDownTime >= TOOLTIP_TIME) {
            Singleton<MatchViewController>.Instance.cardDetailViewController.Open(GetActiveCardType());
            pointerDownTime = -1;
            cardDetailShown = true;
        }

        if (pulseStartTime > 0 && cardInfo.CardState == MatchCardState.IN_HAND) {
            // The sine is mapped to 0..1, so the scale swings between 0.9 and 1.1 about every 1.57
            // s, only while the card is in hand.
            float value = (Mathf.Sin((Time.time - pulseStartTime) * PULSE_SPEED) + 1) / 2;
            transform.localScale = Vector3.Lerp(new Vector3(LOW_PULSE_SCALE, LOW_PULSE_SCALE, LOW_PULSE_SCALE), new Vector3(HIGH_PULSE_SCALE, HIGH_PULSE_SCALE, HIGH_PULSE_SCALE), value);
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        // Face-down common cards start no press, so they never show details.
        if (cardInfo is MatchCommonCardInfo && ((MatchCommonCardInfo)cardInfo).UpsideDown) {
            return;
        }

        pointerDownTime = Time.time;
    }

    public void OnPointerUp(PointerEventData eventData) {
        pointerDownTime = -1;
        if (cardDetailShown) {
            cardDetailShown = false;
            Singleton<MatchViewController>.Instance.cardDetailViewController.Close();
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        // Starting a drag cancels the pending press, so details don't open mid-drag.
        pointerDownTime = -1;

        // Check that animations are completed and match started
        bool canStartDraggingTable = AllowUsage && !match.HasActions() && match.HasMatchStarted() && !match.ended && match.GetActivePlayer() == owner && cardInfo.CardState == MatchCardState.IN_HAND && cardDetailShown == false;

        if (canStartDraggingTable) {
            Singleton<SoundController>.Instance.PlayClip(SFX.CARD_PICKUP);
            cardInfo.CardState = MatchCardState.DRAGGING_TO_TABLE;

            var localPlayerTool = Singleton<MatchViewController>.Instance.currentPlayerTool;
            if (localPlayerTool != null && localPlayerTool.enabled) {
                localPlayerTool.OnCardDragStart(this);
            }
        }
    }

    public virtual void OnDrag(PointerEventData eventData) {
        if (AllowUsage && !match.HasActions() && match.HasMatchStarted() && !match.ended && match.GetActivePlayer() == owner && cardInfo.CardState == MatchCardState.DRAGGING_TO_TABLE) {
            gameObject.transform.position = eventData.position;
            
            var localPlayerTool = Singleton<MatchViewController>.Instance.currentPlayerTool;
            if (localPlayerTool != null && localPlayerTool.enabled) {
                float neutralZoneTransformStart = Singleton<MatchViewController>.Instance.neutralZoneStart.position.y;
                float neutralZoneTransformEnd = Singleton<MatchViewController>.Instance.neutralZoneEnd.position.y;
                // The value is 0 at neutralZoneStart and 1 at neutralZoneEnd. Adding 1 and
                // clamping gives a scale of 1.5 halfway, capped at HIGH_SCALE (2.1, or 2.94 on
                // iPad).
                float lerpFactor = ((transform.position.y - neutralZoneTransformStart) / (neutralZoneTransformEnd - neutralZoneTransformStart));

                float s = Mathf.Clamp(lerpFactor + 1.0f, 1f, HIGH_SCALE);
                transform.localScale = new Vector3(s, s, s);
            }
        }
    }
  
    public void OnEndDrag(PointerEventData eventData) {
        if (AllowUsage && !match.HasActions() && match.HasMatchStarted() && !match.ended && match.GetActivePlayer() == owner && cardInfo.CardState == MatchCardState.DRAGGING_TO_TABLE) {
            var localPlayerTool = Singleton<MatchViewController>.Instance.currentPlayerTool;
            if (localPlayerTool != null && localPlayerTool.enabled) {
                // The card's state is not changed here; it stays DRAGGING_TO_TABLE after the final
                // position is handed to the tool.
                localPlayerTool.OnCardDragEnd(this, transform.position);
            }
        }
    }

    public void SetSide(bool upsideDown) {
      frontGO.SetActive(!upsideDown);
      backGO.SetActive(upsideDown);
    }

    public void SetPulse(bool pulse) {
        // Setting the scale back to one clears any pulse scale left on an in-hand card when
        // pulsing stops or restarts.
        pulseStartTime = pulse ? Time.time : -1;
        if (cardInfo.CardState == MatchCardState.IN_HAND) {
            transform.localScale = Vector3.one;
        }
    }

    public abstract Vector3 GetSlotPosition();
    public abstract CardType GetActiveCardType();

    protected abstract void SetMaterial(Material material);
}
