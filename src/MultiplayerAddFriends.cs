/*
 * Lets the player add friends either through a linked social network or by typing a name. Each
 * time the tray opens it shows one of two containers: the over-13 container with network buttons
 * appears only for an adult user with at least one linked network, and the under-13 container with
 * a plain text field appears otherwise. A network button goes through FindFriends, which uses
 * processingNetwork as a guard so that only one lookup runs at a time, and OnFriendsUpdated clears
 * that guard and reports the result. A typed name goes through ProcessInput to
 * RiskUser.AddToFriends, and OnServerFriendSearched picks a popup from the returned status.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerAddFriends : TextEntryModule
{
	GameObject containerOver13;
	GameObject containerUnder13;

	Button btnFacebook;
	Button btnGoogle;
	Button btnApple;

	InputField over13Input;
	InputField under13Input;

	public override void Init()
	{
		containerOver13 = Get<Transform>(go, "Container").gameObject;
		containerUnder13 = Get<Transform>(go, "ContainerUnder13").gameObject;

		btnFacebook = Get<Button>(containerOver13, "btnFacebook");
		btnFacebook.onClick.AddListener(()=>{FindFriends(RiskUser.SocialNetworkID.Facebook);});

		btnGoogle = Get<Button>(containerOver13, "btnGooglePlay");
		btnGoogle.onClick.AddListener(()=>{FindFriends(RiskUser.SocialNetworkID.GooglePlay);});
		
		btnApple = Get<Button>(containerOver13, "btnGameCenter");
		btnApple.onClick.AddListener(()=>{FindFriends(RiskUser.SocialNetworkID.GameCenter);});
		// The Game Center button is hidden here, and OnOpenTray toggles only the Facebook and
		// Google buttons, so it stays hidden.
		btnApple.gameObject.SetActive(false);

		Get<Image>(containerOver13, "appleUnder").gameObject.SetActive(false);

		over13Input = Get<InputField>(containerOver13, "inputField");
		under13Input = Get<InputField>(containerUnder13, "inputField");
		// ProcessInput is wired to the under-13 field's end-edit event here.
		under13Input.onEndEdit.AddListener(ProcessInput);

		// Both fields are registered, so SetError swaps the background of both at once.
		SetErrorInputFields(over13Input, under13Input);

		// The close button is looked up inside ContainerUnder13 rather than under the path the
		// shared base uses.
		btnClose = Get<DepressButton>(go, "ContainerUnder13/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(() =>
		{
			Data.audio.sfx_UiRedCloseButton.Play();
			CloseTray();
		});

		base.Init();
	}
	
	public override void OnOpenTray()
	{
		base.OnOpenTray();

		// Both fields are cleared, so text typed in the previous session never carries over to
		// whichever field is shown.
		over13Input.text = string.Empty;
		under13Input.text = string.Empty;

		// The network buttons need both adult status and at least one linked network; a single
		// missing condition falls back to the typed-name container.
		if(RiskUser.IsAdult && (RiskUser.HasFacebook || RiskUser.HasGooglePlay || RiskUser.HasGameCenter))
		{
			containerOver13.SetActive(true);
			containerUnder13.SetActive(false);
			// inputField points at the visible field, and ProcessInput and OnServerFriendSearched
			// read and clear it through this reference.
			inputField = over13Input;

			btnFacebook.gameObject.SetActive(RiskUser.HasFacebook);
			btnGoogle.gameObject.SetActive(RiskUser.HasGooglePlay);
		}
		else
		{
			containerOver13.SetActive(false);
			containerUnder13.SetActive(true);
			inputField = under13Input;
		}

		// Resets the lookup guard and closes any spinner left from an earlier lookup, so the
		// buttons work again after reopening.
		TurnSpinnersOff();
	}
	
	/// <summary>
	/// None means no lookup is in flight; any other value blocks further button presses.
	/// </summary>
	RiskUser.SocialNetworkID processingNetwork = RiskUser.SocialNetworkID.None;
	void TurnSpinnersOff()
	{
		processingNetwork = RiskUser.SocialNetworkID.None;
		UIManager.overlay.spinner.Close();
	}

	void FindFriends(RiskUser.SocialNetworkID network)
	{
		// Ignores presses while a lookup is running, so repeated taps cannot start parallel
		// searches or stack spinners.
		if(processingNetwork != RiskUser.SocialNetworkID.None)
		{
			return;
		}
		processingNetwork = network;
		UIManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);

		switch(network)
		{
			case RiskUser.SocialNetworkID.Facebook:
				RiskUser.FindFacebookFriends(OnFriendsUpdated);
				break;
			case RiskUser.SocialNetworkID.GooglePlay:
				RiskUser.FindGooglePlayFriends(OnFriendsUpdated);
				break;
			case RiskUser.SocialNetworkID.GameCenter:
				RiskUser.FindGameCenterFriends(OnFriendsUpdated);
				break;
			// No callback will arrive for None or other values, so the guard and spinner are
			// released at once.
			default:
				TurnSpinnersOff();
				break;
		}
	}

	protected override void ProcessInput(string inputString)
	{
		base.ProcessInput(inputString);
		// The base call resets the error tint first; a cancelled edit then stops before any server
		// request.
		if (inputField.wasCanceled) return;

		if (string.IsNullOrEmpty(inputString)) return;

		RiskUser.AddToFriends(OnServerFriendSearched, inputString);
	}// End of function ProcessInput

	void OnServerFriendSearched(DServerApi item, int error, RiskFriend friend)
	{
		// Error codes of 0 or above mean failure; a negative code means success.
		if (error >= 0)
		{
			SetError(true);
			// Codes 320 and 321 get the invalid-name popup with the friend's name; every other
			// failure goes to the generic handler.
			if (error == 320 || error == 321)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_friendsInvalidName, friend.Name, error);
			}
			else
			{
				UIManager.current.HandleError(error);
			}
		}
		else
		{
			// The status string picks the message, and any status other than "friends" or
			// "confirmed" is reported as a sent request.
			string friendStatus = item.GetItem<string>("status");
			if (friendStatus == "friends")
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_alreadyARiskFriend, friend.Name);
			}
			else if (friendStatus == "confirmed")
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_newRiskFriend, friend.Name);
			}
			else
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_requestRiskFriend, friend.Name);
			}
			// The field is cleared only on success, so a rejected name stays in place for editing.
			inputField.text = string.Empty;
		}
	}// End of function OnServerFriendSearched

	void OnFriendsUpdated(int error, int friendsAdded)
	{
		// The spinner and guard are released before any branch, so every outcome lets a new lookup
		// start.
		TurnSpinnersOff();
		if (error >= 0)
		{
			if(error == 300)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_friendsAlreadySearched, error);
			}
			else if(error == 316)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_spammingFriendRequests, error);
			}
			else if(error == 941)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, Data.copy.popup_noFriends, error);
			}
			else if(error == 923 || error == 947)
			{
				// Each pair of codes puts the label of the matching network button into the shared
				// connection-error popup.
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnFacebook.copy, error);
			}
			else if(error == 924 || error == 948)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGooglePlay.copy, error);
			}
			else if(error == 925 || error == 949)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGameCenter.copy, error);
			}
			else
			{
				UIManager.current.HandleError(error);
			}
		}
		else
		{
			// On success the popup shows how many friends were added.
			UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_friendsFound, friendsAdded);
		}
	}// End of function OnFriendsUpdated
}
