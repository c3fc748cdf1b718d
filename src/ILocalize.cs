/*
 * A view that registers with Localization (AddOnLocalizeEvent) and rewrites its texts in
 * OnLocalize when the language changes.
 */
public interface ILocalize
{
    void OnLocalize();
}
