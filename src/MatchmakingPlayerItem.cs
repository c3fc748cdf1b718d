/*
 * One side of the matchmaking screen: the player's alias and picture, or, after Reset, the
 * "searching" state shown until an opponent is found.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MatchmakingPlayerItem : MonoBehaviour
{
    public TextMeshProUGUI aliasLabel;
    public Image pictureImage;
    public GameObject playerInfoContainer;
    public GameObject searchingContainer;

    /// <summary>
    /// Shows a found player and leaves the searching state; the sprite is looked up as Picture_
    /// plus the id, so id 7 gives Picture_7.
    /// </summary>
    public void Init(string alias, int pictureId)
    {
        if (aliasLabel != null)
        {
            aliasLabel.text = alias;
        }

        // Without a ResourcesController instance the previous picture stays.
        if (pictureImage != null && Singleton<ResourcesController>.Instance != null)
        {
            pictureImage.sprite = Singleton<ResourcesController>.Instance.GetSprite("Picture_" + pictureId);
        }

        SetSearching(false);
    }

    /// <summary>
    /// Clears the alias and picture so the last player's data isn't left behind while searching.
    /// </summary>
    public void Reset()
    {
        if (aliasLabel != null)
        {
            aliasLabel.text = string.Empty;
        }

        if (pictureImage != null)
        {
            pictureImage.sprite = null;
        }

        SetSearching(true);
    }

    /// <summary>
    /// Shows exactly one of the two containers; an unassigned one is skipped.
    /// </summary>
    private void SetSearching(bool searching)
    {
        if (playerInfoContainer != null)
        {
            playerInfoContainer.SetActive(!searching);
        }

        if (searchingContainer != null)
        {
            searchingContainer.SetActive(searching);
        }
    }
}
