/*
 * Drives a login tray with name and password fields. The confirm button appears only while both
 * hold text, and confirming shows a spinner and calls RiskUser.LoginRisk. On success a new user
 * gets default settings sent to the server before the home screen opens, while an existing user
 * goes home at once. A failure sets the error state and then opens a popup, retries after a
 * logout, or defers to the current screen.
 */
using UnityEngine;
using UnityEngine.UI;

// Note: Using UiModule_TextEntryErrorBase as base for overlay behavior methods
// Not sure if this is the best base class to extend to simulate using a tray/overlay...
public class UiModule_login : UiModule_TextEntryErrorBase 
{
    private InputField nameInput;
    private InputField passwordInput;
    private Button btnConfirm;

    public UiModule_login() {}

    public override void Init()
    {
        nameInput = Get<InputField>(go, "Container/inputName");
        passwordInput = Get<InputField>(go, "Container/inputPass");

        nameInput.onEndEdit.AddListener(OnValueEntered);
        passwordInput.onEndEdit.AddListener(OnValueEntered);
        SetErrorInputFields(new [] { nameInput, passwordInput });

        btnConfirm = Get<Button>(go, "Container/btnConfirm");
        btnConfirm.onClick.AddListener(AttempLogin);

        btnClose = Get<DepressButton>(go, "Container/btnClose");
        btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
        btnClose.onClick.AddListener(() => {
                Data.audio.sfx_UiRedCloseButton.Play();
                CloseTray();
        });

        base.Init();
    }

    public override void OnOpenTray()
    {
        base.OnOpenTray();
        nameInput.text = string.Empty;
        passwordInput.text = string.Empty;
        OnValueEntered(string.Empty);
    }

    private void OnValueEntered(string s) {
        SetError(false);
        // Reads both fields directly, so the argument from onEndEdit is ignored.
        btnConfirm.gameObject.SetActive(!(string.IsNullOrEmpty(nameInput.text) || string.IsNullOrEmpty(passwordInput.text)));
    }

    #region Login
    private void AttempLogin()
    {
        UiManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);
        RiskUser.LoginRisk(nameInput.text, passwordInput.text, OnUserConfirmed);
    }

    private void OnUserConfirmed(DServerApi item, int error)
    {
        // The spinner closes before any branch, including a retry that opens it again.
        UiManager.overlay.spinner.Close();
        if(error >= 0) {
            HandleError(error);
        } else {
            // Default setting when logging in for non-legacy accounts (first time - should have been created in previous setup screens if not)
            if(RiskUser.NewUser) {
                RiskUser.pushNotifications = false;
                // IsAdult chooses between all games and family-friendly games, and it also sets
                // game discovery.
                RiskUser.gameRequestSettings = RiskUser.IsAdult ? RiskUser.GameRequestSettings.AllGames : RiskUser.GameRequestSettings.FamilyFriendlyGames;
                RiskUser.friendRequestSettings = RiskUser.FriendRequestSettings.All;
                RiskUser.discoverGames = RiskUser.IsAdult;
                RiskUser.UpdateUserSettings(OnSettingsSentToServer);
            } else {
                // Calls the settings callback directly with no item and a success code, since the
                // home transition ignores both.
                OnSettingsSentToServer(null, -1);
            }
        }
        // Cleared after every result, including a failed one.
        passwordInput.text = string.Empty;
    }

    private void OnSettingsSentToServer(DServerApi item, int error) {
        // Goes home whatever error the settings update returned.
        UiManager.Goto(Ui.eState.home, true, true);
    }

    private void HandleError(int errorCode) {
        SetError(true);

        // These three codes share the incorrect-login popup, which also receives the code.
        if(errorCode == 111 || errorCode == 112 || errorCode == 113) { 
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginIncorrect, errorCode);
        } 
        else if(errorCode == 21)  { // Already logged in error - should auto log out and then try again most times, so this shouldn't be seen
            string password = passwordInput.text;
            // The password is copied first because OnUserConfirmed clears the field after this
            // method returns, possibly before the logout callback runs. The callback restores it
            // before retrying, and a failed logout comes back through this method with its own
            // code.
            RiskUser.Logout((item, error) => {
                if(error >= 0) {
                    HandleError(error);
                } else {
                    passwordInput.text = password;
                    AttempLogin();
                }
            });
        } else {
            UiManager.current.HandleError(errorCode);
        }
    }
    #endregion      //  #Login
}
