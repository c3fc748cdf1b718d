/*
 * The emote picker of the match view. The emote button toggles it; each EmoteButton in it calls
 * SendEmote, which sends the emote to the opponent (not in the offline tutorial match), shows it
 * over the local player's picture and closes the picker.
 */
using UnityEngine;
using WebSocketEvents;

public class EmoteViewController : MonoBehaviour
{
    public TransitionObserver panel;

    public void Open()
    {
        panel.Open();
    }

    public void Close()
    {
        panel.Close();
    }

    /// <summary>
    /// Handler of the match view's emote button: opens the picker, or closes it when open.
    /// </summary>
    public void Toggle()
    {
        panel.Switch(panel.state != TransitionState.OPEN && panel.state != TransitionState.OPENING);
    }

    public void SendEmote(EmoteType emoteType)
    {
        MatchViewController matchViewController = Singleton<MatchViewController>.Instance;
        GALSAREN.Match match = matchViewController != null ? matchViewController.Match : null;

        if (match == null)
        {
            Close();
            return;
        }

        long userId = match.GetLocalPlayer().userId;

        if (!match.IsTutorial)
        {
            new EmoteMessage(userId, emoteType).Send();
        }

        matchViewController.scoreViewController.ShowEmote(userId, emoteType);

        Close();
    }
}
