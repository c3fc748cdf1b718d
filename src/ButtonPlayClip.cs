/*
 * Plays the sfx clip through the shared SoundController each time this object's Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonPlayClip : MonoBehaviour
{
    public SFX sfx = SFX.BUTTON;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            Singleton<SoundController>.Instance.PlayClip(sfx, false);
        });
    }
}
