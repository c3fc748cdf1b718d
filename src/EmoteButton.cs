/*
 * On Awake, wires the Button to send this emoteType through the match view's emote controller. If
 * an image is assigned, it also shows the emote's sprite for the user's current picture id.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class EmoteButton : MonoBehaviour
{
    public EmoteType emoteType;
    public Image emoteImage;
    
    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            Singleton<MatchViewController>.Instance.emoteViewController.SendEmote(emoteType);
        });
        if (emoteImage != null)
        {
            emoteImage.sprite = emoteType.GetSprite(Singleton<InformationController>.Instance.UserInfo.accountInfo.pictureId.Value);
        }
    }
}
