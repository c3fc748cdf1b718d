/*
 * Something that reacts to the device's Back key while it is on top of the FocusController stack:
 * the menu panels (Panel), the match view and the alert popup.
 */
public interface INavigatable
{
    void HandleNavigationBack();
}
