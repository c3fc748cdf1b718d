/*
 * One of the four ball stages on the score board and on the field: passedSprite marks a stage the
 * ball has passed, transition highlights the stage the ball is at.
 */
using UnityEngine;

public class BallStageItem : MonoBehaviour
{
    public GameObject passedSprite;
    public TransitionObserver transition;
}
