/*
 * Runs a login tray with a name and password form whose confirm button appears only when both
 * fields hold text. Confirming opens a spinner and calls RiskUser.LoginRisk, whose callback
 * OnUserConfirmed closes the spinner. It then reports the error, or on success goes home, first
 * sending default settings for a new user. Error codes are non-negative, and -1 marks success.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SettingsLogin : TextEntryErrorModule
{
	InputField nameInput;
	InputField passwordInput;
	Button btnConfirm;

	public override void Init ()
	{
		nameInput = Get<InputField>(go, "Container/inputName");
		passwordInput = Get<InputField>(go, "Container/inputPass");
		nameInput.onEndEdit.AddListener(OnValueEntered);
		passwordInput.onEndEdit.AddListener(OnValueEntered);
		SetErrorInputFields(nameInput, passwordInput);

		btnConfirm = Get<Button>(go, "Container/btnConfirm");
		btnConfirm.onClick.AddListener(AttempLogin);
		
		btnClose = Get<DepressButton>(go, "Container/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(delegate {
			Data.audio.sfx_UiRedCloseButton.Play();
			CloseTray();
		});

		base.Init ();
	}

	public override void OnOpenTray ()
	{
		base.OnOpenTray ();
		nameInput.text = string.Empty;
		passwordInput.text = string.Empty;
		// Both fields were just emptied, so this clears any error and hides the confirm button.
		OnValueEntered(string.Empty);
	}

	void OnValueEntered (string s)
	{
		SetError(false);
		btnConfirm.gameObject.SetActive(!(string.IsNullOrEmpty(nameInput.text) || string.IsNullOrEmpty(passwordInput.text)));
	}

	void AttempLogin ()
	{
		
		UIManager.overlay.spinner.Open (true, true, Data.copy.ui_createProfile_spinner_logIn);
		
		RiskUser.LoginRisk (nameInput.text, passwordInput.text, OnUserConfirmed);

		// handle result with: OnUserConfirmed() or HandleError()
	}
	
	void OnUserConfirmed (DServerApi item, int error)
	{
		UIManager.overlay.spinner.Close ();
		
		if (error >= 0) 
		{
			HandleError(error);
		} 
		else if (RiskUser.NewUser)
		{
			RiskUser.pushNotifications = false;
			// A new user gets defaults before going home: push notifications are off, game
			// requests and game discovery are on only for adults, and friend requests are on.
			RiskUser.gameRequestSettings = RiskUser.IsAdult ? RiskUser.GameRequestSettings.All : RiskUser.GameRequestSettings.Off;
			RiskUser.friendRequestSettings = RiskUser.FriendRequestSettings.All;
			RiskUser.discoverGames = RiskUser.IsAdult;
			RiskUser.UpdateUserSettings(OnSettingsSentToServer, false);

		}
		else
		{
			// Existing users go straight home, with -1 passed as the no-error code.
			OnSettingsSentToServer(null,-1);
		}
		// Clear the value so it's hidden on next Exit.
		passwordInput.text = string.Empty;
	}
	
	void OnSettingsSentToServer(DServerApi item, int error)
	{
		UIManager.Goto(BaseScreen.eState.home);
	}


	void HandleError (int errorCode)
	{
		SetError(true);

		if (errorCode == 111 || errorCode == 112 || errorCode == 113)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginIncorrect, errorCode);
		}
		else if (errorCode == 21)
		{
			// login attemps limit reached, so log user on as a guest then retry log in.
			string password = passwordInput.text;
			// OnUserConfirmed empties the password field once HandleError returns, so the local
			// copy is what the retry puts back.
			RiskUser.Logout((item, error) => {
				if (error >= 0) {
					HandleError (error);
				}
				else {
					passwordInput.text = password;
					AttempLogin ();
				}
			});
		}
		else
		{
			UIManager.current.HandleError(errorCode);
		}
	}
}
