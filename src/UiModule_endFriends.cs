/*
 * Runs the end-of-game friends tray: up to six player cards, each with an invite button and grey
 * or green tick icons. Init builds the six card slots from one template once, and SetupPlayers
 * must be given the player array before OnOpenTray, which reads its length. While the tray is open
 * it listens for RiskUser friend changes, and OnFriendsUpdated sets each card to one of three
 * states: already a friend, invited, or neither. Clicking invite marks the slot, sends a friend
 * request and records an achievement, and the server callback shows a popup for each outcome.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class UiModule_endFriends : UiModule
{
    /// <summary>
    /// Assigned by SetupPlayers, with index c matching card slot c; null until that call, so
    /// OnOpenTray and OnFriendsUpdated depend on it being set first.
    /// </summary>
    private Player[] playerFriends;
    private GameObject[] goPlayers = new GameObject[6];
    private CharacterAnimation[] characterAnimations = new CharacterAnimation[6];
    private CmpAvatarRing[] avatars = new CmpAvatarRing[6];
    private HoverButton[] btnInvites = new HoverButton[6];
    private Image[] imgGreyTick = new Image[6];
    private Image[] imgGreenTick = new Image[6];
    /// <summary>
    /// Local record of which slots were clicked this session; SetupPlayers clears it, and it shows
    /// the grey tick until the server reports the player as a friend.
    /// </summary>
    private bool[] friendsInvited = new bool[6];
    private ScrollRect scrollRect;
    private RectTransform scrollContent;
    private LayoutGroup layout;

    public UiModule_endFriends() : base() { }

    public override void Init()
    {
        scrollRect = go.GetComponent<ScrollRect>();
        scrollContent = Get<RectTransform>(go, "scrollContent");
        layout = scrollContent.GetComponent<LayoutGroup>();

        GameObject goPlayerTemplate = Get<Transform>(go, "scrollContent/player0").gameObject;
        for (int c = 0; c < 6; c++)
        {
            // Slot 0 reuses the template itself and slots 1 to 5 are clones, so six cards exist
            // after Init whatever the player count.
            GameObject player = (c == 0) ? goPlayerTemplate : (GameObject)Instantiate(goPlayerTemplate, goPlayerTemplate.transform.position, Quaternion.identity);

            player.transform.SetParent(goPlayerTemplate.transform.parent);
            player.transform.localScale = Vector3.one;
            // Each card sits 338 units right of the previous one, e.g. slot 3 lands at the
            // template position plus 1014 on x.
            player.transform.localPosition = goPlayerTemplate.transform.localPosition + (Vector3.right * c * 338);
            goPlayers[c] = player;

            avatars[c] = goPlayers[c].GetComponentInChildren<CmpAvatarRing>();
            characterAnimations[c] = avatars[c].Animation();

            btnInvites[c] = Get<HoverButton>(player, "buddyRequest/panel/btnInvite");
            imgGreyTick[c] = Get<Image>(player, "buddyRequest/panel/iconGreyTick");
            imgGreenTick[c] = Get<Image>(player, "buddyRequest/panel/iconGreenTick");
            
            // Copying the loop variable gives each listener its own slot index; capturing c
            // directly would hand every button the final value 6.
            int idx = c;
            btnInvites[c].onClick.AddListener(() => OnClickInviteFriend(idx));

            // The bkgGlow image is removed from each card, the template included.
            Destroy(Get<Image>(player, "bkgGlow").gameObject);
        }

        DepressButton exitButton = Get<DepressButton>(go, "btnExit");
        exitButton.hover.selectedGraphic = exitButton.GetComponent<Image>();
        exitButton.onClick.AddListener(() =>
        {
            // Quits the game before navigating home.
            GameManager.Quit();
            UiManager.Goto(Ui.eState.home, true, true);
        });

    }

    public override void OnOpenTray() 
    {
        base.OnOpenTray();
        ResetScrollRect();

        UiManager.overlay.title.Open(true, (DTranslation)Data.copy.ui_gameEnd_friends_title);
        Data.audio.sfx_GamePlayerTrayAppear.Play();

        // The layout group is switched off and turned back on 0.25 seconds later, so it lays the
        // cards out again once that delay has passed.
        layout.enabled = false;
        DOVirtual.DelayedCall(0.25f, () =>
        {
            layout.enabled = true;
        });

        // Paired with the removals in CloseTray and Exit; removing a handler that is not
        // subscribed does nothing in C#, so both paths can run.
        RiskUser.OnFriendsOrNotificationsChanged += OnFriendsUpdated;

        // Do not auto scroll playeres if there are 4 or less
        if (playerFriends.Length <= 4) UiManager.game.hoverManager.AddAutoScroll(null);
        else UiManager.game.hoverManager.AddAutoScroll(scrollRect);
    }

    public override void CloseTray()
    {
        base.CloseTray();

        RiskUser.OnFriendsOrNotificationsChanged -= OnFriendsUpdated;
    }

    public override void Exit()
    {
        base.Exit();

        RiskUser.OnFriendsOrNotificationsChanged -= OnFriendsUpdated;
    }

    private void OnFriendsUpdated()
    {
        // Only populated slots are visited, so hidden cards keep whatever state SetupPlayers left
        // them in.
        for (int c = 0; c < playerFriends.Length; c++)
        {
            if (RiskUser.IsRiskUserAFriend(playerFriends[c].userId))
            {
                // The enabled check makes the tick animate only when a card first turns green, not
                // on every later friend-change event.
                if (!imgGreenTick[c].enabled)
                {
                    imgGreenTick[c].enabled = true;
                    imgGreyTick[c].enabled = false;
                    btnInvites[c].gameObject.SetActive(false);

                    AnimateTick(imgGreenTick[c].transform);
                }
            }
            else if (friendsInvited[c])
            {
                // Same guard as above for the pending state: the grey tick pops in once, when an
                // invite is first recorded.
                if (!imgGreyTick[c].enabled)
                {
                    imgGreenTick[c].enabled = false;
                    imgGreyTick[c].enabled = true;
                    btnInvites[c].gameObject.SetActive(false);

                    AnimateTick(imgGreyTick[c].transform);
                }
            }
            else
            {
                // Neither friend nor invited: both ticks hidden and the invite button offered.
                imgGreenTick[c].enabled = false;
                imgGreyTick[c].enabled = false;
                btnInvites[c].gameObject.SetActive(true);
            }
        }
    }

    public void AnimateTick(Transform tr)
    {
        // The tick starts at zero scale and grows to full size along the "scale" channel of the
        // shared toggle-tick curve.
        tr.localScale = Vector3.zero;
        tr.DOScale(Vector3.one, Data.ani.toggleTick.duration).SetCurve(Data.ani.toggleTick, "scale", 0);
    }

    private void ResetScrollRect()
    {
        // Stopping momentum and zeroing the content position makes each opening start at the first
        // card.
        scrollRect.velocity = Vector2.zero;
        scrollContent.anchoredPosition = Vector2.zero;
    }

    public void SetupPlayers(Player[] playerFriends)
    {
        Debug.Log("SetupPlayers: " + playerFriends.Length);
        this.playerFriends = playerFriends;
        for (int c = 0; c < playerFriends.Length; c++)
        {
            Debug.Log(">> " + playerFriends[c].name);
        }

        // Every one of the six slots has its ticks and invited flag cleared, so state from a
        // previous game cannot carry over to new players.
        for (int c = 0; c < 6; c++)
        {
            if (c < playerFriends.Length)
            {
                goPlayers[c].SetActive(true);
                btnInvites[c].gameObject.SetActive(true);
                SetPlayer(c, playerFriends[c]);
            }
            else
            {
                goPlayers[c].SetActive(false);
            }

            imgGreyTick[c].enabled = false;
            imgGreenTick[c].enabled = false;
            btnInvites[c].gameObject.SetActive(true);
            friendsInvited[c] = false;
        }

        // Applies current friend status right away; because the green ticks were just disabled,
        // known friends get the tick animation on setup.
        OnFriendsUpdated();
    }

    public static bool IsFriendAlready(Player player)
    {
        return RiskUser.IsRiskUserAFriend(player.userId);
    }

    private void SetPlayer(int idxCard, Player player)
    {
        // Guards against indexes past the six prebuilt cards.
        if (idxCard < 6)
        {
            // Set card transform
            GameObject goCard = goPlayers[idxCard];
            Vector3 cardPos = goCard.transform.localPosition;
            // A card raised above y = 0 is tweened to local position zero over the focus-out
            // duration, using the curve's y channel.
            if (cardPos.y > 0)
            {
                goCard.transform.DOLocalMove(Vector3.zero, Data.ani.playerTrayCardFocusOut.duration).SetCurve(Data.ani.playerTrayCardFocusOut, "y", .0f);
            }

            // Set player info
            TMPro.TextMeshProUGUI[] texts = goCard.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
            for (int c = 0; c < texts.Length; c++)
            {
                // Text under an imgCards parent and the txtAllyText object keep their outline;
                // every other label gets a 0.5 outline in the player's colour.
                if (!texts[c].transform.parent.name.Equals("imgCards") && !texts[c].gameObject.name.Equals("txtAllyText"))
                {
                    texts[c].SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
                }
            }
            Get<TMPro.TextMeshProUGUI>(goCard, "bkgName/txtName").text = player.name;
            Get<TMPro.TextMeshProUGUI>(goCard, "bkgRank/txtRank").text = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult).GetCopy();

            // Set card color
            Color tintColor = UiModule_players.GetHSB(player.color, 100, -50) - new Color(0, 0, 0, 0.4f);
            for (int c = 1; c < 5; c++)
            {
                Get<Image>(goCard, "bkgAllyRequest/bkgGradientBase_" + c).color = tintColor;
            }
            Transform container = Get<Transform>(goCard, "bkg");
            // Children are tinted by name from the player's card colour. The base is lerped 85%
            // toward white, e.g. pure red (1,0,0) becomes (1,0.85,0.85); the border takes the full
            // colour; gradient and label use it at 0.5 alpha.
            foreach (Transform child in container)
            {
                Image childImage = child.GetComponent<Image>();
                if (childImage != null)
                {
                    string tag = child.name;
                    Color color = Config.colorsCards_Main[player.idxColor];
                    if (tag.Equals("bkgGradientBase"))
                    {
                        childImage.color = Color.Lerp(color, Color.white, 0.85f);
                    }
                    else if (tag.Equals("bkgBorder"))
                    {
                        childImage.color = color;
                    }
                    else if (tag.Equals("bkgGradient") || child.name.Equals("bkgLabel"))
                    {
                        childImage.color = new Color(color.r, color.g, color.b, 0.5f);
                    }
                }
            }
            
            // Rank and name label sprites are chosen by suffixing the player's colour index.
            Get<Image>(goCard, "bkgRank").sprite = Assets.Get<Sprite>("card_ranking_" + player.idxColor);
            Get<Image>(goCard, "bkgName").sprite = Assets.Get<Sprite>("card_label_" + player.idxColor);

            // Set animator circle
            Get<Image>(goCard, "shouldersRing/aiPanel").gameObject.SetActive(player.isAi);
            if (player.isAi) Get<Image>(goCard, "shouldersRing/aiPanel").sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);

            // Set avatar image
            if (player.avatarIdx > -1)
            {
                avatars[idxCard].SetAvatar(player);
            }
            else
            {
                Assets.GetAvatarTexture(player.avatarUrl, tex =>
                {
                    avatars[idxCard].SetAvatarImage(tex);
                });
            }

            avatars[idxCard].SetColor(player.idxColor);
        }
    }

    private void OnClickInviteFriend(int idxCard)
    {
        // Ignores clicks made before SetupPlayers or on a slot beyond the current player count.
        if (playerFriends != null && idxCard < playerFriends.Length)
        {
            // Set before the request so the following OnFriendsUpdated shows the grey tick at
            // once, without waiting for the server.
            friendsInvited[idxCard] = true;
            
            RiskFriend friend = new RiskFriend();
            friend.Init(playerFriends[idxCard].userId, playerFriends[idxCard].name, playerFriends[idxCard].rank, playerFriends[idxCard].isOnline, playerFriends[idxCard].avatarIdx, playerFriends[idxCard].avatarUrl);
            RiskUser.AddToFriends(OnServerFriendSearched, friend);

            OnFriendsUpdated();

            // Counted once per click, regardless of the server's answer.
            Data.achievements.a_makeMPfriend.IncrementAchievement(1);
        }
    }

    private void OnServerFriendSearched(DServerApi item, int error, RiskFriend friend)
    {
        // Zero or above is treated as an error code; a negative value takes the success branch,
        // which reads the server's status string.
        if (error >= 0)
        {
            if (error == 320 || error == 321) // Friend not found
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.error, (DTranslation)Data.copy.popup_friendsInvalidName, friend.Name, error);
            }
            else
            {
                UiManager.current.HandleError(error);
            }
        }
        else
        {
            string status = item.GetItem<string>("status");
            if (status == "friends") //already friends
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.info, (DTranslation)Data.copy.popup_alreadyARiskFriend, friend.Name);
            }
            else if (status == "confirmed") //just confirmed our existing request for friends
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.info, (DTranslation)Data.copy.popup_newRiskFriend, friend.Name);
            }
            else //created 
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.info, (DTranslation)Data.copy.popup_requestRiskFriend, friend.Name);
            }
        }
    }
}
