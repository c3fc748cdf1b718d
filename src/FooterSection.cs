/// <summary>
/// Sections of the menu footer.
/// </summary>
public enum FooterSection
{
    HOME,
    CARDS,
    SHOP
}
