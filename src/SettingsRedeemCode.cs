using UnityEngine;
using UnityEngine.UI;

public class SettingsRedeemCode : TextEntryErrorModule {
  InputField _codeField;
  Button _confirmButton;

  #region Public Functions

  public override void Init() {
    _codeField = Get<InputField>(go, "Container/Code Field");
    _codeField.onEndEdit.AddListener(OnValueEntered);

    _confirmButton = Get<Button>(go, "Container/Confirm Button");
    _confirmButton.onClick.AddListener(OnConfirmClick);

    btnClose = Get<DepressButton>(go, "Container/Close Button");
    btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
    btnClose.onClick.AddListener(OnCloseClick);

    // Registers the code field so SetError can mark it when a redemption fails.
    SetErrorInputFields(new[] { _codeField });

    base.Init();
  }

  public override void OnOpenTray() {
    base.OnOpenTray();
    _codeField.text = string.Empty;
    // Runs the same handler as editing so a reopened tray starts with no error mark and the
    // confirm button hidden.
    OnValueEntered(string.Empty);
  }

  #endregion

  /// <summary>
  /// The argument is ignored; visibility is read from the field's current text.
  /// </summary>
  void OnValueEntered(string s) {
    SetError(false);

    // enable confirm button
    _confirmButton.SetVisible(!string.IsNullOrEmpty(_codeField.text));
  }

  /// <summary>
  /// When a user clicks submit, the entered code is sent
  /// to the server for redemption.
  /// </summary>
  void OnConfirmClick() {
    // apply edits
    if (!string.IsNullOrEmpty(_codeField.text))
      RiskUser.RedeemCode(_codeField.text, OnRedeemCodeComplete);
  }

  void OnRedeemCodeComplete(DServerApi item, int error) {
    // A non-negative error value means the redemption failed; only a negative value is treated as
    // success.
    if (error >= 0) {
      // set visual error
      SetError(true);

      // open overlay if api passed back an error
      UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.ui_settings_redeemCodeError);

    } else {
      // Cleared before closing so a later reopen or failure does not show the redeemed code.
      _codeField.text = string.Empty;
      SetError(false);

      // Close popup and return to settings screen.
      CloseTray();

      // Success message
      UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.ui_settings_redeemCodeSuccess);
    }
  }

  #region UI

  void OnCloseClick() {
    Data.audio.sfx_UiRedCloseButton.Play();
    CloseTray();
  }

  #endregion
}
