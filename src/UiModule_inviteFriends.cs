/*
 * Text-entry tray for sending a game invite to a user by the typed name. It passes the input to
 * RiskUser, maps the result code to a popup, and dims no characters while the tray is open by
 * flagging every CharacterAnimation under the current screen.
 */
using UnityEngine;

public class UiModule_inviteFriends : UiModule_TextEntry
{
    public UiModule_inviteFriends() { }

    protected override void ProcessInput(string inputString)
    {
        // A cancelled entry or an empty string sends nothing.
        if (inputField.wasCanceled) return;

        if (string.IsNullOrEmpty(inputString)) return; 

        RiskUser.InviteRiskUserToGame(OnInviteSent, inputString); 
    }

    public override void OnOpenTray()
    {
        base.OnOpenTray(); 

        // Every CharacterAnimation under the current screen gets preventLighten while the tray is
        // open. OnCloseTray clears it on the same set.
        CharacterAnimation[] tempCharacterAnims = UiManager.current.GetComponentsInChildren<CharacterAnimation>(); 
        for (int i = 0; i < tempCharacterAnims.Length; i++)
        {
            tempCharacterAnims[i].preventLighten = true; 
        }
    }

    public override void OnCloseTray()
    {
        base.OnCloseTray(); 

        CharacterAnimation[] tempCharacterAnims = UiManager.current.GetComponentsInChildren<CharacterAnimation>();
        for (int i = 0; i < tempCharacterAnims.Length; i++)
        {
            tempCharacterAnims[i].preventLighten = false;
        }
    }

    /// <summary>
    /// A negative error means success. A success shows the sent popup with the friend's name and
    /// clears the field so it is not resent. Codes 320 and 643 through 646 show the invalid-name
    /// popup, 316 shows the spamming popup, and any other non-negative code goes to the current
    /// screen's HandleError.
    /// </summary>
    void OnInviteSent(DServerApi item, int error, RiskFriend friend)
    {
        if (error >= 0)
        {
            if (error == 320 ||
                (error >= 643 && error <= 646))
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.error, false, false, OnPopupClosed, Data.copy.popup_friendsInvalidName, friend.Name, error);
            }
            else if (error == 316)
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.error, false, false, OnPopupClosed, Data.copy.popup_spammingFriendRequests, error);
            }
            else
            {
                UiManager.current.HandleError(error);
            }
        }
        else
        {
            UiManager.overlay.popup.Open(UiModule_popup.eType.info, false, false, OnPopupClosed, Data.copy.popup_friendsInvite, friend.Name);
            inputField.text = string.Empty;
        }
    }

    /// <summary>
    /// The popups need a close callback, and nothing happens after closing.
    /// </summary>
    void OnPopupClosed(UiModule_popup.eResponse response) { }
}
