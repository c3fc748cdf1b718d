/// <summary>
/// How an emote is shown. Picture emotes are the sender's avatar pulling a face: sprite
/// "Picture_{pictureId}_{EMOTE}" of the sprite atlas. The others are text bubbles.
/// </summary>
public static class EmoteTypeExtensions
{
    /// <summary>
    /// Lists the five picture emotes by fall-through; every other value, including a number cast to
    /// EmoteType outside the declared members, returns false.
    /// </summary>
    public static bool IsImageEmote(this EmoteType type)
    {
        switch (type)
        {
            case EmoteType.LAUGH:
            case EmoteType.OK:
            case EmoteType.CRY:
            case EmoteType.ANGRY:
            case EmoteType.WOW:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The sprite name uses the emote's enum name, so pictureId 3 with CRY looks up
    /// "Picture_3_CRY". It returns null when no ResourcesController instance exists, and it does
    /// not check IsImageEmote first.
    /// </summary>
    public static UnityEngine.Sprite GetSprite(this EmoteType type, int pictureId)
    {
        ResourcesController resources = Singleton<ResourcesController>.Instance;
        return resources == null ? null : resources.GetSprite("Picture_" + pictureId + "_" + type);
    }

    /// <summary>
    /// Maps each emote to the localisation key of the same name.
    /// </summary>
    public static LocKey GetLocKey(this EmoteType type)
    {
        switch (type)
        {
            case EmoteType.GOOD_LUCK:
                return LocKey.EMOTE_GOOD_LUCK;
            case EmoteType.GOOD_GAME:
                return LocKey.EMOTE_GOOD_GAME;
            case EmoteType.WELL_PLAYED:
                return LocKey.EMOTE_WELL_PLAYED;
            case EmoteType.OOPS:
                return LocKey.EMOTE_OOPS;
            case EmoteType.LAUGH:
                return LocKey.EMOTE_LAUGH;
            case EmoteType.OK:
                return LocKey.EMOTE_OK;
            case EmoteType.CRY:
                return LocKey.EMOTE_CRY;
            case EmoteType.ANGRY:
                return LocKey.EMOTE_ANGRY;
            case EmoteType.WOW:
                return LocKey.EMOTE_WOW;
            // Reached only by values outside the declared members, which get LocKey.ERROR instead
            // of throwing.
            default:
                return LocKey.ERROR;
        }
    }
}
