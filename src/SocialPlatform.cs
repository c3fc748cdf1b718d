/// <summary>
/// Social networks a user can sign in with.
/// </summary>
public enum SocialPlatform
{
    FACEBOOK,
    GOOGLE_PLAY,
    GAME_CENTER
}
