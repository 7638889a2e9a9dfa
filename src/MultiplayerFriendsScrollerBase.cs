/*
 * Shows the signed-in user's friend requests and friends as a horizontal strip of cards, with an
 * add-friends card first, inside a scrollable tray. Init builds a fixed pool of ten cards from the
 * subclass's InstantiateCard. RearrangeCards reuses that pool by slot index so that only the
 * visible window holds friend data. Opening the tray subscribes to friend-change events and
 * closing it unsubscribes. Update polls the server on an interval and rearranges the cards
 * whenever the scroll position crosses into a new card slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class MultiplayerFriendsScrollerBase : BaseModule
{
	private const float cardSeparation = 15f;

	// Prefabs
	private MultiplayerAddFriendItem addFriendsCard;

	// Controls
	private DepressButton btnClose;
	private ScrollRect scrollPanel;
	private RectTransform cardContainer;

	protected float cardWidth = 150f;

	// State
	protected int scrollIndex;
	private BaseFriendItem[] cards;
	private float lastRefresh = float.MinValue;

	public override void Init()
	{
		base.Init();
		// Keeps Update running while the tray is closed, so the friend-list polling below still
		// happens.
		updateWhenClosed = true;

		// Ten pooled cards match the ten-slot visible window (scrollIndex to scrollIndex + 9) in
		// RearrangeCards, which picks a card with i % cards.Length.
		cards = new BaseFriendItem[10];

		// Controls
		scrollPanel = Get<ScrollRect>(go, "scrollPanel");
		cardContainer = Get<RectTransform>(go, "scrollPanel/Content");
		addFriendsCard = Get<MultiplayerAddFriendItem>(go, "scrollPanel/Content/AddFriendsCard");
		addFriendsCard.parentModule = this;
		addFriendsCard.Init();

		btnClose = Get<DepressButton>(go, "scrollPanel/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.hover.canTriggerAutoscroll = false;
		btnClose.onClick.AddListener(delegate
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
			// Parked far below the strip until SetCardInfo gives the card a friend and a position.
			cards[i].transform.localPosition = Vector3.down * 1000f;
			cards[i].parentModule = this;
			cards[i].gameObject.SetActive(false);
		}
	}
	protected abstract BaseFriendItem InstantiateCard();

	public abstract void AddFriendsPressed();
	public abstract void AuxButton(RiskFriend friend, HoverButton btnAux);

	public override void Enter()
	{
		base.Enter();

		RearrangeCards();
	}

	public override void OnOpenTray()
	{
		// Subscribing here and unsubscribing in OnCloseTray must stay paired, or the handler is
		// added again on every open.
		base.OnOpenTray();

		// Reset state
		scrollPanel.velocity = Vector2.zero;
		cardContainer.anchoredPosition = Vector2.zero;

		// Register events
		RiskUser.OnFriendsOrNotificationsChanged += OnFriendsChanged;

		Refresh();
	}

	public override void OnCloseTray()
	{
		base.OnCloseTray();

		// Remove events
		RiskUser.OnFriendsOrNotificationsChanged -= OnFriendsChanged;

		UIManager.current.hoverManager.AddAutoScroll(null);
	}

	public override void Update()
	{
		base.Update();

		// Polls only on these two screens in friends-host setup, and only once the poll interval
		// has passed since lastRefresh.
		if ((UIManager.current.state == BaseScreen.eState.multiplayerGames ||
			UIManager.current.state == BaseScreen.eState.settingsPlayers)
			&& Config.setupGameType == Config.eGameSetupType.friendsHost
			&& lastRefresh + RiskUser.FriendsChangedPollInterval < Time.unscaledTime)
		{
			Refresh();
		}

		// Everything below tracks the scroll position, which matters only while the tray is
		// visible.
		if (!isTrayOpen)
			return;

		// Each slot is cardWidth + cardSeparation wide, and one slot is subtracted for the
		// add-friends card. With cardWidth 150, the stride is 165. At x = -660 the index is 660 /
		// 165 - 1 = 3, and at x = 0 it clamps to 0.
		int newIndex = Mathf.Max(0, Mathf.FloorToInt(-cardContainer.anchoredPosition.x / (cardWidth + cardSeparation) - 1f));
		if (newIndex != scrollIndex)
		{
			scrollIndex = newIndex;
			RearrangeCards();
		}
	}

	protected void ForceRefreshScroll()
	{
		// No real index is negative, so the next open-tray Update sees a change and calls
		// RearrangeCards.
		scrollIndex = -100;
	}

	public void Refresh()
	{
		// Interval will be reset on return
		lastRefresh = Time.unscaledTime + 10f + 1f;
		RiskUser.CheckForFriendAndInviteChanges(OnFriendChangesReturned);
	}
	private void OnFriendChangesReturned(DServerApi item, int error)
	{
		// Non-negative codes are failures. Resetting to MinValue lets the next qualifying Update
		// retry at once, and code 946 skips the error display. A negative code means success and
		// restarts the interval.
		if (error >= 0)
		{
			lastRefresh = float.MinValue;
			if (error != 946)
				UIManager.current.HandleError(error);
		}
		else
			lastRefresh = Time.unscaledTime;
	}
	private void OnFriendsChanged()
	{
		lastRefresh = Time.unscaledTime;
		ForceRefreshScroll();
	}

	private void RearrangeCards()
	{
		// The content width covers every request and friend plus the add-friends slot. For
		// example, 2 requests and 3 friends at cardWidth 150 give 6 * 165 + 112.5 = 1102.5.
		if (RiskUser.friends != null && RiskUser.friendRequests != null)
			cardContainer.width((RiskUser.friendRequests.Count + RiskUser.friends.Count + 1) * (cardWidth + cardSeparation) + (cardWidth * 0.75f));

		// Bail out if friends aren't downloaded yet
		if (RiskUser.friends == null || RiskUser.friendRequests == null)
		{
			addFriendsCard.transform.localPosition = new Vector3(cardWidth * 0.75f, -150f, 0f);
			for (int i = 0; i < cards.Length; ++i)
				SetCardInfo(i, null, cards[i], false);
		}
		else for (int i = scrollIndex - 10; i < scrollIndex + 20; i++)
			{
				// Active AddFriends card if at index 0
				if (i < 0)
				{
					i = -1; // Allows for same card to show in 0 and -1 index
				}
				else if (i == 0)
				{
					addFriendsCard.transform.localPosition = new Vector3(cardWidth * 0.75f, -150f, 0f);
				}
				else if (i < scrollIndex + 10 && i > RiskUser.friendRequests.Count + RiskUser.friends.Count)
				{
					SetCardInfo(i, null, cards[i % cards.Length], false);
				}
				else if (i >= scrollIndex && i < scrollIndex + 10)
				{
					BaseFriendItem card = cards[i % cards.Length];
					if (i < RiskUser.friendRequests.Count + 1)
						SetCardInfo(i, RiskUser.friendRequests[i - 1], card, true);
					else
						SetCardInfo(i, RiskUser.friends[i - 1 - RiskUser.friendRequests.Count], card, false);
				}
				// Unload avatar
				else if (i < scrollIndex - 5 && i >= scrollIndex + 15)
				{
					if (i < RiskUser.friendRequests.Count + 1)
						RiskUser.friendRequests[i - 1].UnloadAvatar();
					else if (i < RiskUser.friendRequests.Count + RiskUser.friends.Count + 1)
						RiskUser.friends[i - 1 - RiskUser.friendRequests.Count].UnloadAvatar();
				}
			}

		// Hover autoscroll is enabled only when there are at least five friends.
		UIManager.current.hoverManager.AddAutoScroll(RiskUser.friends != null && RiskUser.friends.Count >= 5 ? scrollPanel : null);
	}

	protected virtual void SetCardInfo(int index, RiskFriend friend, BaseFriendItem card, bool isRequest)
	{
		// A card with no friend is hidden and parked off the strip.
		if (friend == null)
		{
			if (card.gameObject.activeSelf)
				card.gameObject.SetActive(false);
			card.transform.localPosition = Vector3.down * 1000f;
		}
		else
		{
			if (!card.gameObject.activeSelf)
				card.gameObject.SetActive(true);
			// For example, slot 2 with cardWidth 300 is placed at 2 * 315 + 225 = 855.
			card.transform.localPosition = new Vector3(index * (cardWidth + cardSeparation) + (cardWidth * 0.75f), -150f, 0f);

			card.SetFriendData(friend);
			card.SetAsRequest(isRequest);
		}
	}

	public virtual void AcceptFriendRequest(RiskFriend friend)
	{
		RiskUser.AddToFriends(OnFriendRequestAccepted, friend);
	}
	public virtual void BlockFriend(RiskFriend friend)
	{
		Data.audio.sfx_UiFriendRemove.Play();
		// The block request is sent only when the popup answers with the reject response.
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, delegate (OverlayPopup.eResponse response)
		{
			if (response == OverlayPopup.eResponse.reject)
				RiskUser.BlockFriend(OnFriendBlocked, friend);
		}, Data.copy.popup_confirmBlockFriend, friend.Name);
	}

	protected virtual void OnFriendRequestAccepted(DServerApi item, int error, RiskFriend friend)
	{
		if (error >= 0)
			UIManager.current.HandleError(error);
	}
	protected virtual void OnFriendBlocked(DServerApi item, int error)
	{
		if (error >= 0)
			UIManager.current.HandleError(error);
	}

	protected virtual void OnAuxButtonReturned(DServerApi item, int error, RiskFriend friend)
	{
		if (error >= 0)
			UIManager.current.HandleError(error);
	}
}
