/*
 * Maps server error codes to user feedback: connection and timeout codes pick their message by
 * whether the device is online, update codes switch to the update-required screen, code 13 shows
 * maintenance, and anything else falls to a generic popup unless the code is on a short silent
 * list.
 */
using UnityEngine;
using System;

public class BaseError : BaseCore
{

	public virtual void HandleError(int errorCode){

		if (errorCode == 900 || errorCode == 904) {

			if (NetworkManager.isOnline) {
				UIManager.overlay.popup.Open(
					OverlayPopup.eType.error,
					Data.copy.error_serverFailedConnectDatabase,
					errorCode);

				// Only the online database failure and the generic error offer the support mail
				// link.
				UIManager.overlay.popup.SetLinkCallback(() => { OnSupportLinkPressed(); });

			} else {

				UIManager.overlay.popup.Open(
					OverlayPopup.eType.error,
					Data.copy.error_noConnection,
					errorCode);
			}

		} else if (errorCode == 902) {

			if (NetworkManager.isOnline) {

				UIManager.overlay.popup.Open(
					OverlayPopup.eType.error,
					Data.copy.error_serverTimedOut,
					errorCode);

			} else {

				UIManager.overlay.popup.Open(
					OverlayPopup.eType.error,
					Data.copy.error_noConnection,
					errorCode);
			}

		} else if (errorCode == 51 || errorCode == 57) {


			// Both codes lead to the update-required screen instead of a popup.
			UIManager.Goto(BaseScreen.eState.updateRequired, true, true);

		} else if (errorCode == 13) {

			ShowMaintenanceModeError();

		} else if (errorCode == 929) {

		} else {

			ErrorNotHandled(errorCode);
		}
	}

	void ErrorNotHandled (int errorCode) {

		// Codes 32, 903 and 907 are swallowed here, never reaching the generic popup.
		if (errorCode == 32) {
			return;
		}

		if (errorCode == 903) {
			return;
		}

		if (errorCode == 907) {
            return;
        }

		UIManager.overlay.popup.Open(
			    OverlayPopup.eType.error,
			    Data.copy.error_unhandled,
			    errorCode);

			UIManager.overlay.popup.SetLinkCallback(() => { OnSupportLinkPressed(); });
	}


	protected void ShowMaintenanceModeError () 
	{
		// A duration of -1 means the end time is unknown, so the message without a duration is
		// shown.
		if (Settings.maintenanceDuration == -1) {

			UIManager.overlay.popup.Open(
				OverlayPopup.eType.attention,
				true,
				false,
				null,
				Data.copy.error_serverMaintenance,
				13);

			return;
		}

		// Seconds are split into hours and minutes for the message, e.g. 5400 gives 1 and 30.
		TimeSpan timeSpan = TimeSpan.FromSeconds(Settings.maintenanceDuration);

		UIManager.overlay.popup.Open(
			OverlayPopup.eType.attention,
			true,
			false,
			null,
			Data.copy.error_serverMaintenanceDuration,
			timeSpan.Hours,
			timeSpan.Minutes);
	}



	protected void OnSupportLinkPressed(Action<OverlayPopup.eResponse> responseCallback = null)
	{
		// Clears the popup's button callback before opening the mail link.
		UIManager.overlay.popup.ClearButtonCallback();

		Main.OpenUrl("mailto:support@studio.example?subject=Game%20-%20Support", Main.LinkType.ExternalRalrelia, responseCallback);
	}
}
