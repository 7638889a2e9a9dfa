/*
 * Drives a code-redemption tray with one text field, a confirm button shown only while the field
 * holds text, and a close button. The code is sent with RiskUser.RedeemCode. The callback either
 * marks the field as in error and shows an error popup, or clears the field, closes the tray and
 * shows a success popup.
 */
using UnityEngine;
using UnityEngine.UI;

// Note: Using UiModule_TextEntryErrorBase as base for overlay behavior methods
// Not sure if this is the best base class to extend to simulate using a tray/overlay...
public class RedeemCodeModule : UiModule_TextEntryErrorBase {
    private InputField _codeField;
    private Button _confirmButton;

    public RedeemCodeModule() {}

    /// <summary>
    /// Listeners, btnClose and the error field list are all assigned before base.Init runs last.
    /// </summary>
    public override void Init() {
        _codeField = Get<InputField>(go, "Container/Code Field");
        _codeField.onEndEdit.AddListener(OnValueEntered);

        _confirmButton = Get<Button>(go, "Container/Confirm Button");
        _confirmButton.onClick.AddListener(OnConfirmClick);

        btnClose = Get<DepressButton>(go, "Container/Close Button");
        btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
        btnClose.onClick.AddListener(OnCloseClick);

        SetErrorInputFields(new [] { _codeField });

        base.Init();
    }

    public override void OnOpenTray() {
        base.OnOpenTray();
        _codeField.text = string.Empty;
        // Reuses the edit handler to clear any error state and hide the confirm button for the now
        // empty field.
        OnValueEntered(string.Empty);
    }

    private void OnValueEntered(string s) {
        SetError(false);

        // Reads the field itself rather than the passed string, so a call with an empty argument
        // still reflects the current text.
        _confirmButton.SetVisible(!string.IsNullOrEmpty(_codeField.text));
    }

    private void OnConfirmClick() {
        if(string.IsNullOrEmpty(_codeField.text)) {
            // Shouldn't get here
            return;
        }
        RiskUser.RedeemCode(_codeField.text, OnRedeemCodeComplete);
    }

    private void OnRedeemCodeComplete(DServerApi item, int error) {
        // A non-negative error code means failure, and the entered code is kept so it can be
        // corrected.
        if(error >= 0) {
            SetError(true);

            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.ui_settings_redeemCodeError);
        } else {
            _codeField.text = string.Empty;
            SetError(false);
            CloseTray();
            UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.ui_settings_redeemCodeSuccess);
        }
    }

    private void OnCloseClick() {
        Data.audio.sfx_UiRedCloseButton.Play();
        CloseTray();
    }
}
