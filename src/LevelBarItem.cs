/*
 * The level and experience bar of the end-game screen: EndGameViewController fills the labels and
 * the bar, shows the gained experience in experienceAmount and pulses the bar on a level up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelBarItem : MonoBehaviour
{
    public TextMeshProUGUI levelLabel;
    public Image experienceBarFill;
    public TextMeshProUGUI experienceLabel;
    public TransitionObserver experienceAmount;
    public TextMeshProUGUI experienceAmountLabel;
    public InterpolateTowardsScale pulseAnimation;
}
