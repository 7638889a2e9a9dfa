/*
 * Horizontal friend strip where slot 0 is the add-friends card, slots 1 to R hold the R friend
 * requests and the following F slots hold the friends. Ten pooled cards are reused, and slot i is
 * drawn by cards[i % 10]. Update turns the scroll offset into scrollIndex and calls RearrangeCards
 * whenever it changes. Refresh polls the server, and lastRefresh throttles those polls.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public abstract class UiModule_friendsScrollerBase : UiModule
{
	UiMultiplayerAddFriendCard addFriendsCard;
	DepressButton btnClose;
	ScrollRect scrollPanel;
	RectTransform cardContainer;

	protected int scrollIndex = 0;

	BaseFriendCard[] cards;
	protected abstract BaseFriendCard InstantiateCard();
	public abstract void AddFriendsPressed();
	public abstract void AuxButton(RiskFriend friend, HoverButton btnAux);
	protected float cardWidth = 150;
	/// <summary>
	/// MinValue makes the first eligible Update poll at once.
	/// </summary>
	float lastRefresh = float.MinValue;

	public override void Init()
	{
		base.Init();
		// Update runs its polling block before its own isTrayOpen check.
		updateWhenClosed = true;

		cards = new BaseFriendCard[10];

		scrollPanel = Get<ScrollRect>(go, "scrollPanel");
		cardContainer = Get<RectTransform>(go, "scrollPanel/Content");
		addFriendsCard = Get<UiMultiplayerAddFriendCard>(go, "scrollPanel/Content/AddFriendsCard");
		addFriendsCard.parentModule = this;
		addFriendsCard.Init();

		btnClose = Get<DepressButton>(go, "scrollPanel/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.hover.canTriggerAutoscroll = false;
		btnClose.onClick.AddListener(() =>
		{
			Data.audio.sfx_UiRedCloseButton.Play();
			CloseTray();
		});

		for (int i = 0; i < cards.Length; ++i)
		{
			cards[i] = InstantiateCard();
			cards[i].Init();
			cards[i].transform.SetParent(cardContainer);
			cards[i].transform.localScale = Vector3.one;
			// Spare cards are parked 1000 units below the content until a slot is assigned.
			cards[i].transform.localPosition = Vector3.down * 1000;
			cards[i].parentModule = this;
			cards[i].gameObject.SetActive(false);
		}
	}// End of function Init

	public override void Enter()
	{
		base.Enter();
		RearrangeCards();
	}

	public override void OnOpenTray()
	{
		base.OnOpenTray();

		scrollPanel.velocity = Vector2.zero;
		cardContainer.anchoredPosition = Vector3.zero;

		// The handler is added on open and removed in OnCloseTray, so repeated opens do not stack
		// subscriptions.
		RiskUser.OnFriendsOrNotificationsChanged += OnFriendsChanged;

		Refresh();
	}

	public override void OnCloseTray()
	{
		base.OnCloseTray();
		RiskUser.OnFriendsOrNotificationsChanged -= OnFriendsChanged;
		UiManager.current.hoverManager.AddAutoScroll(null);
	}// End of function OnCloseTray

	public override void Update()
	{
		base.Update();

		if(UiManager.current.state == Ui.eState.multiplayerGames || UiManager.current.state == Ui.eState.settingsPlayers)
		{
			// Polling happens only on these two screens in friends-host setup, once the poll
			// interval has passed since lastRefresh.
			if(Config.setupGameType == Config.eGameSetupType.friendsHost
			&& lastRefresh + RiskUser.FriendsChangedPollInterval < Time.unscaledTime)
			{
				Refresh();
			}
		}

		if (!isTrayOpen) return;

		// Slot pitch is cardWidth + 15; with width 150 and x = -660, 660 / 165 = 4, minus 1 gives
		// scrollIndex 3, and the result is clamped at 0.
		int _scrollIndex = Mathf.Max(0, Mathf.FloorToInt((-cardContainer.anchoredPosition.x / (cardWidth + 15)) - 1));
		if (_scrollIndex != scrollIndex)
		{
			scrollIndex = _scrollIndex;
			RearrangeCards();
		}
	}// End of function Update

	protected void ForceRefreshScroll()
	{
		// -100 never equals a computed index of 0 or more, so the next Update with the tray open
		// rearranges the cards.
		scrollIndex = -100;
	}

	public void Refresh()
	{
		// Pushes the next poll 11 s into the future while the call is pending; the callback then
		// sets it to now on success, or to MinValue on failure so the poll retries.
		lastRefresh = Time.unscaledTime + 10 + 1;
		RiskUser.CheckForFriendAndInviteChanges(OnFriendChangesReturned);
	}

	void OnFriendChangesReturned(DServerApi item, int error)
	{
		if (error >= 0)
		{
			lastRefresh = float.MinValue;
			// Error 946 resets the timer without calling the generic error handler.
			if(error != 946)
			{
				UiManager.current.HandleError(error);
			}
		}
		else
		{
			lastRefresh = Time.unscaledTime;
		}
	}
	
	void OnFriendsChanged()
	{
		// A change counts as fresh data, which delays the next poll and forces a redraw.
		lastRefresh = Time.unscaledTime;
		ForceRefreshScroll();
	}

	void RearrangeCards()
	{
		// Width covers R + F + 1 slots plus a leading margin; for R=2, F=3 and width 150 it is 6 ×
		// 165 + 112.5 = 1102.5.
		if (RiskUser.friends != null && RiskUser.friendRequests != null)
			cardContainer.width((RiskUser.friendRequests.Count + RiskUser.friends.Count + 1) * (cardWidth + 15) + (cardWidth * 0.75f));

		// Without both lists, only the add-friends card is placed and every pooled card is hidden.
		if (RiskUser.friends == null || RiskUser.friendRequests == null)
		{
			addFriendsCard.transform.localPosition = new Vector3(cardWidth * 0.75f, -150, 0);
			for (int j = 0; j < cards.Length; ++j)
			{
				SetCardInfo(j, null, cards[j], false);
			}
			return;
		}

		// Scans from ten slots before the index to nineteen after it; a negative i jumps to -1 so
		// the loop continues at slot 0.
		for (int i = scrollIndex - 10; i < scrollIndex + 20; ++i)
		{
			if (i < 0)
			{
				i = -1;
			}
			else if (i == 0)
			{
				addFriendsCard.transform.localPosition = new Vector3(cardWidth * 0.75f, -150, 0);
			}
			else if (i < scrollIndex + 10 && i > RiskUser.friendRequests.Count + RiskUser.friends.Count)
			{
				SetCardInfo(i, null, cards[i % cards.Length], false);
			}
			else if (i >= scrollIndex && i < scrollIndex + 10)
			{
				BaseFriendCard card = cards[i % cards.Length];

				// Slot i ≤ R maps to request i - 1, and later slots map to friend i - 1 - R.
				if (i < RiskUser.friendRequests.Count + 1)
				{
					SetCardInfo(i, RiskUser.friendRequests[i - 1], card, true);
				}
				else
				{
					SetCardInfo(i, RiskUser.friends[i - 1 - RiskUser.friendRequests.Count], card, false);
				}
			}
			else if (i < scrollIndex - 5 || i >= scrollIndex + 15)
			{
				if (i < RiskUser.friendRequests.Count + 1)
				{
					RiskUser.friendRequests[i - 1].UnloadAvatar();
				}
				else if (i < RiskUser.friendRequests.Count + RiskUser.friends.Count + 1)
				{
					RiskUser.friends[i - 1 - RiskUser.friendRequests.Count].UnloadAvatar();
				}
			}
		}

		// Autoscroll is turned on only when there are at least five friends; requests are not
		// counted.
		UiManager.current.hoverManager.AddAutoScroll(RiskUser.friends.Count < 5 ? null : scrollPanel);
	}// End of function RearrangeCards

	protected virtual void SetCardInfo(int index, RiskFriend friend, BaseFriendCard card, bool isRequest)
	{
		if (friend == null)
		{
			if (card.gameObject.activeSelf) card.gameObject.SetActive(false);
			card.transform.localPosition = Vector3.down * 1000;
			return;
		}

		if(!card.gameObject.activeSelf) card.gameObject.SetActive(true);
		// x = index × pitch + 0.75 × width; slot 2 at width 150 gives 330 + 112.5 = 442.5, in line
		// with the add card at 112.5.
		card.transform.localPosition = new Vector3((index * (cardWidth + 15)) + (cardWidth * 0.75f), -150, 0);
		card.SetFriendData(friend);
		card.SetAsRequest(isRequest);
	}// End of function SetCardInfo

	public virtual void AcceptFriendRequest(RiskFriend friend)
	{
		RiskUser.AddToFriends(OnFriendRequestAccepted, friend);
	}// End of function AcceptFriendRequest

	public virtual void BlockFriend(RiskFriend friend)
	{
		Data.audio.sfx_UiFriendRemove.Play();
		// Blocking happens only when the confirmation popup returns Accept.
		UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, response =>
		{
			if (response == UiModule_popup.eResponse.Accept)
			{
				RiskUser.BlockFriend(OnFriendBlocked, friend);
			}
		}, Data.copy.popup_confirmBlockFriend, friend.Name);
	}

	#region callbacks
	/// <summary>
	/// These callbacks pass only failures (codes 0 or above) to the generic handler; subclasses may
	/// override them.
	/// </summary>
	protected virtual void OnFriendRequestAccepted(DServerApi item, int error, RiskFriend friend)
	{
		if (error >= 0)
		{
			UiManager.current.HandleError(error);
		}
	}// End of function OnFriendRequestAccepted

	protected virtual void OnFriendBlocked(DServerApi item, int error)
	{
		if (error >= 0)
		{
			UiManager.current.HandleError(error);
		}
	}// End of function OnFriendBlocked

	protected virtual void OnAuxButtonReturned(DServerApi item, int error, RiskFriend friend)
	{
		if (error >= 0)
		{
			UiManager.current.HandleError(error);
		}
	}
	#endregion
}
