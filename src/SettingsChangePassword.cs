/*
 * Runs a settings tray for changing a password, whose old-password field may be absent. Editing
 * any field clears the error state and shows the confirm button only when each present field has
 * text. Confirming checks that the new and confirm entries match before calling
 * RiskUser.ChangePassword under a spinner. The callback turns the result code into popups and
 * empties all fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsChangePassword : TextEntryErrorModule {
	private InputField oldPasword, newPasword, confirmPasword;
	private Button btnConfirm;

	public SettingsChangePassword() { }

	public override void Init() {
		// When this field is missing, every later use checks for null, so the tray works with just
		// the new and confirm fields.
		oldPasword = Get<InputField>(go, "Container/inputOldPass");
		newPasword = Get<InputField>(go, "Container/inputNewPass");
		confirmPasword = Get<InputField>(go, "Container/inputConfirmPass");

		if (oldPasword != null) oldPasword.onEndEdit.AddListener(OnValueEntered);
		newPasword.onEndEdit.AddListener(OnValueEntered);
		confirmPasword.onEndEdit.AddListener(OnValueEntered);

		if (oldPasword != null) SetErrorInputFields(oldPasword, newPasword, confirmPasword);
		else SetErrorInputFields(newPasword, confirmPasword);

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

	public override void OnOpenTray() {
		base.OnOpenTray();
		if (oldPasword != null) oldPasword.text = string.Empty;
		newPasword.text = string.Empty;
		confirmPasword.text = string.Empty;
		// The empty argument is unused; the call reruns the visibility check, which hides the
		// confirm button now that the fields are empty.
		OnValueEntered(string.Empty);
	}

	void OnValueEntered(string s) {
		SetError(false);
		// For example, with no old field, new "abc" and confirm "", the button stays hidden.
		btnConfirm.gameObject.SetActive((oldPasword == null ||!string.IsNullOrEmpty(oldPasword.text))
			&& !string.IsNullOrEmpty(newPasword.text)
			&& !string.IsNullOrEmpty(confirmPasword.text));
	}

	void SubmitPassword() {
		// A mismatch is caught here, so no request is sent and no spinner opens.
		if (newPasword.text != confirmPasword.text) {
			SetError(true);
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.Ui_settings_passwordConfirmError);
            return;
        }

        UIManager.overlay.spinner.Open(true, true, Data.copy.ui_spinner_multiplayer_connecting);
		// An empty old password is sent when the tray has no old-password field.
		RiskUser.ChangePassword((oldPasword == null) ? string.Empty : oldPasword.text, newPasword.text, OnPasswordSubmitResults);
	}

	void OnPasswordSubmitResults(DServerApi item, int error) {
		UIManager.overlay.spinner.Close();
		// A negative code means success; zero and above are failures.
		if (error >= 0) {
			SetError(true);
			// Codes 251 and 254 share one popup, 252 and 253 another, and any other code goes to
			// the general error handler.
			if (error == 251 || error == 254) {
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.ui_login_passwordInvalidError, error);
            } else if (error == 252 || error == 253) {
                UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.Ui_settings_oldPasswordError, error);
            } else {
                UIManager.current.HandleError(error);
            }
        } else {
			CloseTray();
			UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.Ui_settings_passwordChanged);
		}

        // This runs after both outcomes, so a failed attempt must be typed again.
        if (oldPasword != null) oldPasword.text = string.Empty;
		newPasword.text = string.Empty;
		confirmPasword.text = string.Empty;
	}
}
