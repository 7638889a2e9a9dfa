/*
 * Shows a paged global leaderboard in a scroll view, using a pool of ten cards that are moved to
 * follow the scroll position, plus a separate card for the player's own rank. Enter fetches the
 * player's position first, and its callback requests page 0. Later pages are requested from Update
 * as the scroll nears unloaded rows, one request at a time, up to 500 entries. Exit clears the
 * entries and avatars so a later Enter starts again from nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ui_leaderboard : Ui
{
	const int maxEntries = 500;
	const int entriesPerPage = 100;
	
	LeaderboardCard leaderboardCard, playerCard;
	ScrollRect		scrollPanel;
	RectTransform	cardContainer;
	LeaderboardCard[] cards;
	List<RiskFriend> leaderboardEntries;
    List<LeaderboardCard> leaderboardCards;
	int scrollIndex = 0;
	int loadingPage = 0;
	/// <summary>
	/// loadingPage is -1 when no request is pending, which isLoadingPage reads. lastLoadedPage
	/// stays -1 until the first page arrives.
	/// </summary>
	int lastLoadedPage = -1;

    bool isLoadingPage
    {
        get { return loadingPage >= 0; }
    }

    bool refreshFriends = false;
	
	public Ui_leaderboard()
		: base (eState.leaderboard, false, true)
	{
	}

	public override void Init()
	{
		base.Init();
		
		cards = new LeaderboardCard[10];
		
		scrollPanel		= Get<ScrollRect>("scrollPanel");
		cardContainer	= Get<RectTransform>("scrollPanel/Mask/Content");
        leaderboardCard = Get<LeaderboardCard>("scrollPanel/Mask/Content/LeaderboardCard");
		
		playerCard = Get<LeaderboardCard>("PlayerLeaderboardCard");
		playerCard.Init();

        leaderboardCards = new List<LeaderboardCard>();

		RectTransform original_rt = leaderboardCard.GetComponent<RectTransform>();
        for(int i=0; i<cards.Length; ++i)
		{
            cards[i] = InstantiateCard();
			cards[i].Init();
			cards[i].transform.SetParent(cardContainer);
			cards[i].transform.localScale = Vector3.one;
            cards[i].GetComponent<RectTransform>().offsetMin = original_rt.offsetMin;
            cards[i].GetComponent<RectTransform>().offsetMax = original_rt.offsetMax;
            // Parks pooled cards 5000 units to the right, the same out-of-view spot SetCardInfo
            // uses for empty rows.
            cards[i].transform.localPosition = Vector3.right * 5000;
            leaderboardCards.Add(cards[i]);
		}

		leaderboardCard.gameObject.SetActive(false);
		
		leaderboardEntries = new List<RiskFriend>(300);

		Get<Button>("btnUp").onClick.AddListener(() =>
		{
			scrollPanel.velocity = Vector2.ClampMagnitude(scrollPanel.velocity + -Vector2.up * 1000, 3000);
		});
		Get<Button>("btnDown").onClick.AddListener(() =>
		{
			scrollPanel.velocity = Vector2.ClampMagnitude(scrollPanel.velocity + Vector2.up * 1000, 3000);
		});
	}

	public override void Enter()
	{
		base.Enter();
		
		SetBackButtonVisibility(true);
		SetNextButtonVisibility(false);

        scrollPanel.velocity = Vector2.zero;
        cardContainer.anchoredPosition = Vector2.up * 100;

		ForceRefreshScroll();

        // Any non-negative value marks a request as pending, so Update cannot start a page load
        // while the rank request runs. OnUserRankLoaded resets it.
        loadingPage = 999;
        playerCard.gameObject.SetActive(false);
        Data.serverApi.statsUserPosn.Call(OnUserRankLoaded, RiskUser.UserID);

        Data.tracking.t_Leaderboard.LogScreen(
            new[]
            {
                Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
            });

        var navSelector = Get<HoverLeaderboardSelect>("scrollPanel/Mask/Content/NavSelector");
        navSelector.Reset();
        hoverManager.AddAutoScroll(scrollPanel);
        hoverManager.SetFocus(navSelector, true);
        UiManager.overlay.BtnBack.hover.canTriggerAutoscroll = false;
	}

	public override void Exit(eState stateNext, bool isCloseTray)
	{
		base.Exit(stateNext, isCloseTray);
		loadingPage = -1;
		lastLoadedPage = -1;
		foreach(RiskFriend friend in leaderboardEntries)
			friend.UnloadAvatar();

        foreach (LeaderboardCard card in leaderboardCards)
            card.SetImage(null);

        if (RiskUser.friendRequests != null)
            RiskUser.friendRequests.Clear();
		
		leaderboardEntries.Clear();
        GC.Collect();
	}

    
    public override void OnHelpPressed()
    {   
        UiManager.overlay.tooltip.Open(playerCard.transform, RiskUser.IsAdult ? Data.tooltip.ui_profile_rankHelp_O13 : Data.tooltip.ui_profile_rankHelp_U13);
    }

	LeaderboardCard InstantiateCard()
	{
        return GameObject.Instantiate(leaderboardCard) as LeaderboardCard;
	}

	void Update()
	{
		base.Update();
		// Converts the scroll offset to the top visible row: at y = 450, (450 - 150) / 100 gives
		// row 3.
		int newIndex = Mathf.FloorToInt((cardContainer.anchoredPosition.y - 150) / 100);
		if(newIndex != scrollIndex)
		{
			scrollIndex = newIndex;
			// Requests the next page once the row index reaches into a page not yet loaded. At row
			// 5 with page 0 loaded, (5 + 100) / 100 = 1 in integer division, which is greater than
			// 0.
			if(!isLoadingPage && (scrollIndex + entriesPerPage) / entriesPerPage > lastLoadedPage)
				LoadLeaderboardEntry(lastLoadedPage+1);
			RearrangeCards();
		}
	}

	protected void ForceRefreshScroll()
	{
		// A value far outside the normal scroll range, so the next Update sees a change and
		// rearranges the cards.
		scrollIndex = -100;
	}

	protected void LoadLeaderboardEntry(int page)
	{
		// Once 500 entries are held, no further page is requested and loadingPage is left
		// unchanged.
		if(leaderboardEntries.Count >= maxEntries)
			return;

        loadingPage = page;
        // Passes the page number plus one, so page 0 is requested as 1.
        RiskUser.GetLeaderboardEntries(OnLeaderboardEntriesLoaded, loadingPage+1, entriesPerPage);
	}

	void OnUserRankLoaded(DServerApi item, int error)
	{
		loadingPage = -1;
		// A non-negative error code means failure. The stored rank then keeps its previous value,
		// and the page load below still runs.
		if(error >= 0)
			HandleError(error);
		else
            RiskUser.LeaderboardPos = (int)item.GetItem<long>("posn");

		if(RiskUser.LeaderboardPos <= 0)
		{
			playerCard.gameObject.SetActive(false);
		}
		else
		{
			playerCard.gameObject.SetActive(true);
			playerCard.SetStats(RiskUser.LeaderboardPos, RiskUser.DisplayName, RiskUser.Rank);
			RiskUser.GetProfileAvatar(playerCard.SetImage);
		}

		LoadLeaderboardEntry(0);
	}

	void OnLeaderboardEntriesLoaded(int error, List<RiskFriend> entries)
	{
		// Results arriving after the screen was left are dropped.
		if(UiManager.current != this)
			return;

		// Error 946 is let through, and the returned entries are still merged.
		if(error >= 0 && error != 946)
		{
			UiManager.current.HandleError(error);
			return;
		}

			Debug.Log("Leaderboard page loaded. From " + leaderboardEntries.Count + " to " + (leaderboardEntries.Count + entries.Count) );

		for(int i=0; i<entries.Count; ++i)
		{
            if (leaderboardEntries.Count >= maxEntries)
				break;
            
            // Rows past the current count are appended. For page 1, entry i maps to row 100 + i.
            if (i + loadingPage * entriesPerPage >= leaderboardEntries.Count)
                leaderboardEntries.Add(entries[i]);
            else
                leaderboardEntries[i] = entries[i];
		}
		
		if(loadingPage > lastLoadedPage)
			lastLoadedPage = loadingPage;
		loadingPage = -1;
		ForceRefreshScroll();
	}

	void RearrangeCards()
	{
		// Content height gives each entry 100 units plus 350, so 500 entries make 50,350.
		cardContainer.height(leaderboardEntries.Count * 100 + 350);
		for(int i=scrollIndex - 10; i<scrollIndex + (cards.Length * 2); ++i)
		{
			if(i < 0)
				i = -1;
			else if(i < scrollIndex + cards.Length && i >= leaderboardEntries.Count)
				SetCardInfo(i, null, cards[i % cards.Length]);
			else if(i >= scrollIndex && i < scrollIndex + cards.Length)
			{
				// The card slot is the row index modulo ten, so row 13 reuses the card of row 3.
				LeaderboardCard card = cards[i % cards.Length];
				SetCardInfo(i, leaderboardEntries[i], card);
			}
			else if(i < scrollIndex - 5 && i >= scrollIndex + cards.Length * 2 - 5)
				leaderboardEntries[i].UnloadAvatar();
		}
	}

	protected virtual void SetCardInfo(int index, RiskFriend friend, LeaderboardCard card)
	{
		if(friend == null)
			card.transform.localPosition = Vector3.right * 5000;
		else
		{
			card.transform.localPosition = Vector3.up * GetLeaderboardItemYPos(index);
			card.SetStats(index + 1, friend);
			friend.GetAvatar(card.SetImage);
            card.SetPlayer(friend.UserID == RiskUser.UserID);
		}
	}

    public int GetLeaderboardsCount()
    {
        return leaderboardEntries.Count;
    }

    public float GetLeaderboardItemYPos(int index)
    {
        return -(index * 100 + 150);
    }
}
