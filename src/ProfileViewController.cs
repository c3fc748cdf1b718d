/*
 * Profile panel. It keeps the alias field and the picture in step with the account's observable
 * alias and pictureId, subscribing in Awake and unsubscribing in OnDestroy. It fills the win, tie
 * and loss labels each time it opens. It sends picture and alias changes to UserController and
 * shows an alert when a change fails. Neither change is applied locally: the view updates only
 * when the observable value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileViewController : Panel
{
    public Image userPicture;
    public TMPro.TMP_InputField userAliasInputField;
    public TMPro.TextMeshProUGUI winsLabel;
    public TMPro.TextMeshProUGUI lossesLabel;
    public TMPro.TextMeshProUGUI tiesLabel;
    public GameObject pictureOptionsLayout;

    const int MIN_ALIAS_LENGTH = 4;
    const int MAX_ALIAS_LENGTH = 15;

    StatsInfo statsInfo;

    void Awake()
    {
        // Awake reads UserInfo without null checks, so InformationController must already hold it
        // when this panel wakes.
        UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;

        AccountInfo accountInfo = userInfo.accountInfo;
        // The stats object is kept from Awake. Its counts are read only in Open, so the labels
        // refresh on opening and not while the panel stays open.
        statsInfo = userInfo.statsInfo;

        accountInfo.alias.OnValueChanged += OnChange_Alias;
        // Calling the handler once by hand shows the current alias before any change arrives. The
        // old-value argument is never used.
        OnChange_Alias(accountInfo.alias.Value, null);

        accountInfo.pictureId.OnValueChanged += OnChange_Picture;
        OnChange_Picture(accountInfo.pictureId.Value, 0);
    }

    void OnDestroy()
    {
        // The controller can be gone or uninitialized by the time this panel is destroyed, and
        // then unsubscribing is skipped.
        if (Singleton<InformationController>.Instance != null && Singleton<InformationController>.Instance.Initialized)
        {
            AccountInfo accountInfo = Singleton<InformationController>.Instance.UserInfo.accountInfo;
            accountInfo.alias.OnValueChanged -= OnChange_Alias;
            accountInfo.pictureId.OnValueChanged -= OnChange_Picture;
        }
    }

    void OnChange_Alias(string newAlias, string oldAlias)
    {
        userAliasInputField.text = newAlias;
    }

    void OnChange_Picture(int newPictureId, int oldPictureId)
    {
        // The sprite name comes from the id, so picture 3 loads "Picture_3".
        userPicture.sprite = Singleton<ResourcesController>.Instance.GetSprite("Picture_" + newPictureId);
    }

    public override void Open()
    {
        base.Open();

        pictureOptionsLayout.SetActive(false);
        // The localized text is a format with a {0} slot for the count. FixArabic runs on the
        // finished text.
        winsLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.WINS), statsInfo.wins));
        tiesLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.TIES), statsInfo.ties));
        lossesLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.LOSSES), statsInfo.losses));
    }

    public void ButtonClick_Picture()
    {
        pictureOptionsLayout.SetActive(!pictureOptionsLayout.activeSelf);
    }

    public void ButtonClick_PictureOption(int pictureId)
    {
        // The options close before the request. The picture changes only later, through
        // OnChange_Picture, when pictureId changes.
        pictureOptionsLayout.SetActive(false);

        UserController.ChangeProfilePicture(pictureId, (UserServiceResult result) =>
        {
            if (result != UserServiceResult.Ok)
                Singleton<AlertViewController>.Instance.ShowLocalized(result.GetLocKey(), AlertButton.Ok());
        });
    }

    public void OnChange_AliasInputField(string newAlias)
    {
        // The length counts UTF-16 chars and both bounds are inclusive: 4 to 15 chars are
        // accepted, "abc" is rejected. After a rejection the field keeps the typed text.
        if (newAlias.Length < MIN_ALIAS_LENGTH || newAlias.Length > MAX_ALIAS_LENGTH)
        {
            Singleton<AlertViewController>.Instance.Show(string.Format(Localization.LocalizeKey(LocKey.FORM_ERROR_ALIAS_INVALID_LENGTH), MIN_ALIAS_LENGTH, MAX_ALIAS_LENGTH), AlertButton.Ok());

            return;
        }

        // On failure the field also keeps the typed text, because only OnChange_Alias writes it.
        UserController.ChangeAlias(newAlias, (UserServiceResult result) =>
        {
            if (result != UserServiceResult.Ok)
                Singleton<AlertViewController>.Instance.ShowLocalized(result.GetLocKey(), AlertButton.Ok());
        });
    }
}
