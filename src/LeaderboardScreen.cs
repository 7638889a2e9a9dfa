/*
 * Shows a paged, scrollable leaderboard of up to 500 players plus a separate card for the local
 * player. Enter resets scrolling and requests the player's rank; that callback fills the player
 * card and then requests the first page. Update turns the content offset into a row index, asks
 * for the next page when the view nears the loaded end, and recycles ten pooled cards over the
 * visible rows. Page replies are merged into one entry list, which Exit empties along with loaded
 * avatars.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

//============================================================//
//============================================================//

public class LeaderboardScreen : BaseScreen
{
    //  PRIVATE
    private const int maxEntries = 500;
    private const int entriesPerPage = 100;
    private LeaderboardItem leaderboardCard;
    private LeaderboardItem playerCard;
    private UnityEngine.UI.ScrollRect scrollPanel;
    private RectTransform cardContainer;
    private LeaderboardItem[] cards;
    private List<RiskFriend> leaderboardEntries;
    private List<LeaderboardItem> leaderboardCards;
    /// <summary>
    /// Index of the first visible row, derived from the content offset in Update; -100 is a
    /// sentinel that forces the next Update to rearrange.
    /// </summary>
    private int scrollIndex;
    /// <summary>
    /// Zero-based page currently requested, or -1 when idle; Enter sets 999 so no page loads until
    /// the rank reply arrives.
    /// </summary>
    private int loadingPage;
    private int lastLoadedPage;
    private bool refreshFriends = false;




    //  PUBLIC
    public LeaderboardScreen () : base (eState.leaderboard, false, true) {}



    private bool isLoadingPage {get {return loadingPage >= 0;}}
 
    //============================================================//
    //  INIT
    public override void Init ()
    {
        base.Init();
        // Ten pooled cards are reused for every row: row i always uses cards[i % 10].
        cards = new LeaderboardItem[10];
        scrollPanel = Get<UnityEngine.UI.ScrollRect>("scrollPanel");
        cardContainer = Get<RectTransform>("scrollPanel/Mask/Content");
        leaderboardCard = Get<LeaderboardItem>("scrollPanel/Mask/Content/LeaderboardCard");
        playerCard = Get<LeaderboardItem>("PlayerLeaderboardCard");
        playerCard.Init();



        leaderboardCards = new List<LeaderboardItem>();
        RectTransform cardLayout = leaderboardCard.GetComponent<RectTransform>();
        for (int i=0; i < cards.Length; i++)
        {
            cards[i] = InstantiateCard();
            cards[i].Init();
            cards[i].transform.SetParent(cardContainer);
            cards[i].transform.localScale = Vector3.one;
            cards[i].GetComponent<RectTransform>().offsetMin = cardLayout.offsetMin;
            cards[i].GetComponent<RectTransform>().offsetMax = cardLayout.offsetMax;
            // x = 5000 parks a card off screen; SetCardInfo uses the same value to hide unused
            // cards.
            cards[i].transform.localPosition = Vector3.right * 5000f;

            leaderboardCards.Add(cards[i]);
        }
        
        leaderboardCard.gameObject.SetActive(false);
        leaderboardEntries = new List<RiskFriend>(300);

        Get<UnityEngine.UI.Button>("btnUp").onClick.AddListener(delegate () {
            // Each tap adds 1000 to scroll velocity, clamped to magnitude 3000, so three taps
            // reach the limit.
            scrollPanel.velocity = Vector2.ClampMagnitude(scrollPanel.velocity + (-Vector2.up * 1000f), 3000f);
        });
        Get<UnityEngine.UI.Button>("btnDown").onClick.AddListener(delegate () {
            scrollPanel.velocity = Vector2.ClampMagnitude(scrollPanel.velocity + (Vector2.up * 1000f), 3000f);
        });
    }

    public override void Enter()
    {
        base.Enter();
        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);

        scrollPanel.velocity = Vector2.zero;
        // With y = 100, Update computes floor((100 - 150) / 100) = -1, so the list starts at its
        // top.
        cardContainer.anchoredPosition = Vector2.up * 100f;
        ForceRefreshScroll();
        loadingPage = 999;
        playerCard.gameObject.SetActive(false);
        Data.serverApi.statsUserPosn.Call(OnUserRankLoaded, RiskUser.UserID);	//	response: rank

        Data.tracking.t_Leaderboard.LogScreen(new Dimension[] {
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
        }, null);
        
        HoverLeaderboardSelect navSelector = Get<HoverLeaderboardSelect>("scrollPanel/Mask/Content/NavSelector");
        navSelector.Reset();
        hoverManager.AddAutoScroll(scrollPanel);
        hoverManager.SetFocus(navSelector, true);
        UIManager.overlay.BtnBack.hover.canTriggerAutoscroll = false;
    }


    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);
        loadingPage = -1;
        lastLoadedPage = -1;

        // All entry and card avatar images are released and the list emptied, so the next Enter
        // reloads from page 0.
        foreach(var entry in leaderboardEntries)
        {
            entry.UnloadAvatar();
        }

        foreach(var card in leaderboardCards)
        {
            card.SetImage(null);
        }

        leaderboardEntries.Clear();
        System.GC.Collect();
    }

	public override void OnHelpPressed()
	{
		UIManager.overlay.tooltip.Open(playerCard.transform, RiskUser.IsAdult ? Data.tooltip.ui_profile_rankHelp_O13: Data.tooltip.ui_profile_rankHelp_U13, 0, OverlayTooltip.eEdge.top);
	}

    private LeaderboardItem InstantiateCard ()
    {
        return Instantiate(leaderboardCard);
    }

    void Update()
    {
        base.Update();

        // Rows are 100 units tall after a 150-unit header, e.g. an offset of 1260 gives floor(1110
        // / 100) = 11.
        int newSIndex = Mathf.FloorToInt((cardContainer.anchoredPosition.y - 150f) / 100f);
        if (newSIndex != scrollIndex)
        {
            scrollIndex = newSIndex;
            if (!isLoadingPage)
            {
                // Example: after page 0 is stored lastLoadedPage is 0; once scrollIndex reaches 0,
                // (0 + 100) / 100 = 1 > 0 and page 1 is requested.
                if ((scrollIndex + entriesPerPage) / entriesPerPage > lastLoadedPage)
                {
                    LoadLeaderboardEntry(lastLoadedPage+1);
                }
            }
            RearrangeCards();
        }
    }

    protected void ForceRefreshScroll ()
    {
        scrollIndex = -100;
    }

    protected void LoadLeaderboardEntry (int page)
    {
        if (leaderboardEntries.Count >= maxEntries) {return;}

        loadingPage = page;
        // The page goes out as loadingPage + 1, so page 0 is sent as 1.
        RiskUser.GetLeaderboardEntries(OnLeaderboardEntriesLoaded, loadingPage+1, entriesPerPage);
    }

	private void OnUserRankLoaded ( DServerApi item, int error )
	{
        loadingPage = -1;
		// Error codes are 0 or more and -1 means success; on error the previously stored rank is
		// kept.
		if ( error >= 0 )
		{
			HandleError( error );
		}
		else
		{
			RiskUser.LeaderboardPos	= (int)item.GetItem<long>("posn");
		}

		if ( RiskUser.LeaderboardPos <= 0 )
        {
			playerCard.gameObject.SetActive(false);
		}
		else
        {
            playerCard.gameObject.SetActive(true);
           	playerCard.SetStats ((long)RiskUser.LeaderboardPos, RiskUser.DisplayName, RiskUser.Rank);
            RiskUser.GetProfileAvatar(playerCard.SetImage);
        }

        LoadLeaderboardEntry(0);
    }

	private void OnLeaderboardEntriesLoaded ( int error, List<RiskFriend> entries)
	{
        // if we've already left this screen, return.
        if (UIManager.current != this) {return;}

		if ( error >= 0 && error != 946)
		{
			UIManager.current.HandleError( error );
			return;
		}
		// 946: the page past the last one has no entries.
		if (entries == null) {entries = new List<RiskFriend>();}
        Debug.Log("Leaderboard page loaded. From "+leaderboardEntries.Count+" to "+(leaderboardEntries.Count + entries.Count));

        for (int i=0; i < entries.Count; i++)
        {
            if (leaderboardEntries.Count >= maxEntries) {break;}

            // Rows at or beyond the current count are appended; a page loaded again overwrites its
            // rows in place. Example: page 1, i = 5 targets index 105.
            if (i + (loadingPage * entriesPerPage) >= leaderboardEntries.Count) 
            {
                leaderboardEntries.Add(entries[i]);
            }
            else
            {
                leaderboardEntries[i + (loadingPage * entriesPerPage)] = entries[i];
            }
        }

        if (loadingPage > lastLoadedPage) {lastLoadedPage = loadingPage;}

        // Clearing loadingPage and forcing a refresh lets the next Update lay out the new rows
        // and, if the view is already past the loaded end, ask for the next page.
        loadingPage = -1;
        ForceRefreshScroll();
    }

    private void RearrangeCards ()
    {
    	// Content height is 100 per loaded row plus 350, e.g. 500 rows give 50350.
    	cardContainer.height (leaderboardEntries.Count * 100f + 350f);	//	height of bottom line (footer)

    	// Walks rows from ten before to nineteen after the first visible row; only rows in
    	// [scrollIndex, scrollIndex + 10) get a card, and such rows with no loaded entry have
    	// their card parked off screen.
    	for ( int i=scrollIndex - 10; i < scrollIndex + 20; i++ )
    	{
            if (i < 0) {i = -1;}

            else if (i < scrollIndex + cards.Length && i >= leaderboardEntries.Count)
            {
                SetCardInfo(i, null, cards[i % cards.Length]);
            }
            else if (i >= scrollIndex && i < scrollIndex + cards.Length)
            {
                LeaderboardItem card = cards[i % cards.Length];
                SetCardInfo(i, leaderboardEntries[i], card);
            }
            else if (i < scrollIndex - 5 && i >= scrollIndex + cards.Length + 5)
            {
                leaderboardEntries[i].UnloadAvatar();
            }
        }
    }

    protected virtual void SetCardInfo ( int index, RiskFriend friend, LeaderboardItem card )
    {
        if (friend == null)
        {
            card.transform.localPosition = Vector3.right * 5000f;
            return;
        }
        card.transform.localPosition = Vector3.up * GetLeaderboardItemYPos(index);
       	card.SetStats (index+1, friend);
        friend.GetAvatar (card.SetImage);
        card.SetPlayer(friend.UserID == RiskUser.UserID);
    }

    public int GetLeaderboardsCount ()
    {
        return leaderboardEntries.Count;
    }


    public float GetLeaderboardItemYPos (int index)
    {
        // Row 0 sits at -150 and row 3 at -450; the scrollIndex formula in Update assumes this
        // same spacing.
        return -(index * 100f + 150f);
    }
}
