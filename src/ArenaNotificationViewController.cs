/*
 * Stores the player's current level under a persistent key when opened and shows the sprite of the
 * arena unlocked at that level; closing returns the menu footer to its home section.
 */
using UnityEngine.UI;

public class ArenaNotificationViewController : Panel
{
    public MenuViewController menuViewController;

    public Image arenaImage;
    
    public override void Open()
    {
        base.Open();

        PersistentData.SetInt("ARENA_NOTIFICATION_LAST_LEVEL", Singleton<InformationController>.Instance.UserInfo.statsInfo.level.Value);
        PersistentData.Save();
        
        // The enum name of the arena passed back through the out parameter is used directly as the
        // sprite key.
        Singleton<InformationController>.Instance.GameData.GetArenaUnlockedAtLevel(Singleton<InformationController>.Instance.UserInfo.statsInfo.level.Value, out ArenaType arenaUnlocked);
        arenaImage.sprite = Singleton<ResourcesController>.Instance.GetSprite(arenaUnlocked.ToString());
    }

    public override void Close()
    {
        base.Close();
        menuViewController.footerViewController.OpenSection(FooterSection.HOME);
    }
}
