/*
 * Sends a game invite to a user by the name typed into a text-entry tray and reports the outcome
 * in popups. While the tray is open, every CharacterAnimation under the UI root has lightening
 * suppressed, and closing the tray restores it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerInviteFriends : TextEntryModule
{
	public MultiplayerInviteFriends()
	{
	}

	protected override void ProcessInput(string inputString)
	{
		// Cancelled or empty input sends nothing.
		if (inputField.wasCanceled)
			return;
		if (string.IsNullOrEmpty(inputString))
			return;

		RiskUser.InviteRiskUserToGame(OnInviteSent, inputString);
	}

	public override void OnOpenTray()
	{
		base.OnOpenTray();

		// Hack to make freeform input text
		CharacterAnimation[] characters = UIManager.current.transform.GetComponentsInChildren<CharacterAnimation>();
		for (int i = 0; i < characters.Length; i++)
			characters[i].preventLighten = true;
	}
	public override void OnCloseTray()
	{
		base.OnCloseTray();

		// Un-hack to make freeform input text
		CharacterAnimation[] characters = UIManager.current.transform.GetComponentsInChildren<CharacterAnimation>();
		for (int i = 0; i < characters.Length; i++)
			characters[i].preventLighten = false;
	}

	private void OnInviteSent(DServerApi item, int error, RiskFriend friend)
	{
		// Catch when submitted player can't be found
		if (error == 320 || (error >= 643 && error <= 646))
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, false, false, OnPopupClosed, Data.copy.popup_friendsInvalidName, friend.Name, error);
		}
		else if (error >= 0)
		{
			if (error == 316)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, false, false, OnPopupClosed, Data.copy.popup_spammingFriendRequests, error);
			}
			else
			{
				UIManager.current.HandleError(error);
			}
		}
		else
		{
			// A negative code is success, so the name is confirmed and the field is cleared for
			// the next entry.
			UIManager.overlay.popup.Open(OverlayPopup.eType.info, false, false, OnPopupClosed, Data.copy.popup_friendsInvite, friend.Name);
			inputField.text = string.Empty;
		}
	}

	private void OnPopupClosed(OverlayPopup.eResponse response)
	{
	}
}
