/*
 * One arena page of the home screen's arena carousel (ScrollRectSnap); Play starts a match in the
 * arena of the current page.
 */
using UnityEngine;

public class ArenaItem : MonoBehaviour
{
    public ArenaType arenaType;
}
