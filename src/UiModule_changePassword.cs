/*
 * Drives a change-password tray with new and confirm fields and an optional current-password field
 * that may be absent from the layout. The confirm button shows only once every present field has
 * text. On confirm the two new entries are compared locally, and only a match is sent with
 * RiskUser.ChangePassword. The server result picks either an error popup or a success popup with
 * the tray closed, and the fields are cleared either way.
 */
using UnityEngine;
using UnityEngine.UI;

// Note: Using UiModule_TextEntryErrorBase as base for overlay behavior methods
// Not sure if this is the best base class to extend to simulate using a tray/overlay...
public class UiModule_changePassword : UiModule_TextEntryErrorBase 
{
    private InputField oldPasword;
    private InputField newPasword;
    private InputField confirmPasword;
    private Button btnConfirm;

    public UiModule_changePassword() {}

    public override void Init()
    {
        oldPasword = Get<InputField>(go, "Container/inputOldPass");
        newPasword = Get<InputField>(go, "Container/inputNewPass");
        confirmPasword = Get<InputField>(go, "Container/inputConfirmPass");

        // Get may return null for the current-password field, so each use of it is guarded.
        if(oldPasword != null) {
            oldPasword.onEndEdit.AddListener(OnValueEntered);
        }
        newPasword.onEndEdit.AddListener(OnValueEntered);
        confirmPasword.onEndEdit.AddListener(OnValueEntered);

        if(oldPasword != null) {
            SetErrorInputFields(new [] { oldPasword, newPasword, confirmPasword });
        } else {
            SetErrorInputFields(new [] { newPasword, confirmPasword });
        }

        btnConfirm = Get<Button>(go, "Container/btnConfirm");
        btnConfirm.onClick.AddListener(SubmitPassword);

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

        if(oldPasword != null) {
            oldPasword.text = string.Empty;
        }
        
        newPasword.text = string.Empty;
        confirmPasword.text = string.Empty;
        OnValueEntered(string.Empty);
    }

    private void OnValueEntered(string s)
    {
        SetError(false);

        // A missing current-password field counts as filled.
        btnConfirm.gameObject.SetActive(
            (oldPasword == null || !string.IsNullOrEmpty(oldPasword.text)) && 
            !string.IsNullOrEmpty(newPasword.text) && 
            !string.IsNullOrEmpty(confirmPasword.text));
    }

    #region ChangePassword    
    private void SubmitPassword()
    {
        // A mismatch is reported without a server call and leaves the typed text in place.
        if(newPasword.text != confirmPasword.text) {
            SetError(true);
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.Ui_settings_passwordConfirmError);
        } else {
            // Without a current-password field, an empty string is sent in its place.
            RiskUser.ChangePassword(oldPasword == null ? string.Empty : oldPasword.text, newPasword.text, OnPasswordSubmitResults);
        }
    }

    private void OnPasswordSubmitResults(DServerApi item, int error) {
        // Non-negative values are failures, and codes not listed below go to the current screen's
        // general handler.
        if(error >= 0) {
            SetError(true);
            
            if(error == 251 || error == 254) { // new password not valid
                UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.ui_login_passwordInvalidError, error);
            } else if (error == 252 || error == 253) { // Invalid current password or permissions issues
                UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.Ui_settings_oldPasswordError, error);
            } else {
                UiManager.current.HandleError(error);
            }
        } else {
            CloseTray();
            UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.Ui_settings_passwordChanged);
        }

        // Runs after success and failure alike, so a retry always starts from empty fields.
        if(oldPasword != null) {
            oldPasword.text = string.Empty;
        }
        
        newPasword.text = string.Empty;
        confirmPasword.text = string.Empty;
    }

    #endregion       //  #ChangePassword
}
