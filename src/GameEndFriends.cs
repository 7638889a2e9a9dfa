/*
 * End-of-game tray that shows one card per listed player, each with an invite button and a grey or
 * green tick for friend status. Init builds PLAYERS_MAX cards from one template and caches their
 * widgets in parallel arrays indexed by card. SetupPlayers must be called with the player list
 * before the tray opens, because OnOpenTray reads its length. While the tray is open it listens to
 * RiskUser's friend-change event, and OnFriendsUpdated recomputes every card's state. Clicking
 * invite marks the card, sends a friend request and shows the server's answer in a popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class GameEndFriends : BaseModule
{
    /// <summary>
    /// These are parallel per-card arrays, all indexed by card number and sized to PLAYERS_MAX.
    /// friendsInvited records the invite clicks made since the last SetupPlayers.
    /// </summary>
    GameObject[] goPlayers = new GameObject[GameManager.PLAYERS_MAX];
    CharacterAnimation[] characterAnimations = new CharacterAnimation[GameManager.PLAYERS_MAX];
    AvatarRing[] avatars = new AvatarRing[GameManager.PLAYERS_MAX];
    HoverButton[] btnInvites = new HoverButton[GameManager.PLAYERS_MAX];
    Image[] imgGreyTick = new Image[GameManager.PLAYERS_MAX];
    Image[] imgGreenTick = new Image[GameManager.PLAYERS_MAX];
    bool[] friendsInvited = new bool[GameManager.PLAYERS_MAX];

    Player[] playerFriends;

    ScrollRect scrollRect;
    RectTransform scrollContent;
    LayoutGroup layout;

    public override void Init()
    {
        scrollRect = go.GetComponent<ScrollRect>();
        scrollContent = Get<RectTransform>(go, "scrollContent");
        layout = scrollContent.GetComponent<LayoutGroup>();

        int n;
        // The scene holds a single template card, and the other cards are cloned from it, so every
        // card shares its hierarchy and lookup paths.
        GameObject card0 = Get<Transform>(go, "scrollContent/player0").gameObject;

        for (n = 0; n < GameManager.PLAYERS_MAX; n++)
        {
            GameObject goCard;
            if (n == 0)
            {
                goCard = card0;
            }
            else
            {
                goCard = (GameObject)Object.Instantiate(card0, card0.transform.position, Quaternion.identity);
            }

            // Reparenting and resetting scale keep the clones beside the template. Cards step 338
            // units to the right, so card 3 sits 1014 units from card 0.
            goCard.transform.SetParent(card0.transform.parent);
            goCard.transform.localScale = Vector3.one;
            goCard.transform.localPosition = card0.transform.localPosition + Vector3.right * n * 338f;

            goPlayers[n] = goCard;
            avatars[n] = goPlayers[n].GetComponentInChildren<AvatarRing>();
            characterAnimations[n] = avatars[n].Animation();
            btnInvites[n] = Get<HoverButton>(goCard, "buddyRequest/panel/btnInvite");
            imgGreyTick[n] = Get<Image>(goCard, "buddyRequest/panel/iconGreyTick");
            imgGreenTick[n] = Get<Image>(goCard, "buddyRequest/panel/iconGreenTick");

            // The loop counter is copied so that each listener keeps its own card index instead of
            // the final value of n.
            int idx = n;
            btnInvites[n].onClick.AddListener(delegate
            {
                OnClickInviteFriend(idx);
            });

            // The glow image is removed from every card, the template included.
            Object.Destroy(Get<Image>(goCard, "bkgGlow").gameObject);
        }

        var btnExit = Get<DepressButton>(go, "btnExit");

        btnExit.hover.selectedGraphic = btnExit.GetComponent<Image>();
        // Exit quits the game first and then returns to the home screen.
        btnExit.onClick.AddListener(() =>
        {
            GameManager.Quit();
            UIManager.Goto(BaseScreen.eState.home);
        });
    }

    public override void OnOpenTray()
    {
        base.OnOpenTray();

        ResetScrollRect();
        UIManager.overlay.title.Open(true, Data.copy.ui_gameEnd_friends_title);
        Data.audio.sfx_GamePlayerTrayAppear.Play();
        // The layout group is switched off and turned back on after a quarter second, so it does
        // not arrange the cards during that delay.
        layout.enabled = false;
        DOVirtual.DelayedCall(0.25f, ()=> { layout.enabled = true; });

        // The handler is added on each open and removed in both CloseTray and Exit. Removing a
        // handler that is not attached does nothing, so running both removals raises no error.
        RiskUser.OnFriendsOrNotificationsChanged += OnFriendsUpdated;

        // With four or fewer cards no scroll rect is passed for hover auto-scroll, and with five
        // or more the tray's scroll rect is passed.
        if (playerFriends.Length <= 4)
        {
            UIManager.game.hoverManager.AddAutoScroll(null);
        }
        else
        {
            UIManager.game.hoverManager.AddAutoScroll(scrollRect);
        }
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

    void OnFriendsUpdated()
    {
        // Each card ends in one of three states: friend with a green tick, invited with a grey
        // tick, or neither with the invite button shown. The enabled checks make a tick animate
        // only when it first appears. This assumes playerFriends has no more entries than
        // PLAYERS_MAX.
        for (int n=0;n< playerFriends.Length; n++)
        {
            if (RiskUser.IsRiskUserAFriend(playerFriends[n].userId))
            {
                if (imgGreenTick[n].enabled == false)
                {
                    imgGreenTick[n].enabled = true;
                    imgGreyTick[n].enabled = false;
                    btnInvites[n].gameObject.SetActive(false);
                    AnimateTick(imgGreenTick[n].transform);
                }
            }
            else if (friendsInvited[n])
            {
                if (imgGreyTick[n].enabled == false)
                {
                    imgGreenTick[n].enabled = false;
                    imgGreyTick[n].enabled = true;
                    btnInvites[n].gameObject.SetActive(false);
                    AnimateTick(imgGreyTick[n].transform);
                }
            }
            else
            {
                imgGreenTick[n].enabled = false;
                imgGreyTick[n].enabled = false;
                btnInvites[n].gameObject.SetActive(true);
            }
        }
    }

    public void AnimateTick(Transform tr)
    {
        // The tick pops from zero scale to full size along the toggleTick curve and duration.
        tr.localScale = Vector3.zero;
        tr.DOScale(Vector3.one, Data.ani.toggleTick.duration).SetCurve(Data.ani.toggleTick);
    }

    void ResetScrollRect()
    {
        scrollRect.velocity = Vector2.zero;
        scrollContent.anchoredPosition = Vector3.zero;
    }

    public void SetupPlayers(Player[] playerFriends)
    {
        Debug.Log("SetupPlayers: " + playerFriends.Length);
        this.playerFriends = playerFriends;

        for (int n = 0; n < playerFriends.Length; n++)
        {
            Debug.Log(">> " + playerFriends[n].name);
        }

        // Cards past the list length are hidden. Every card's ticks and invite flag are cleared,
        // and OnFriendsUpdated then applies the current friend state.
        for (int n = 0; n < GameManager.PLAYERS_MAX; n++)
        {
            if (n < playerFriends.Length)
            {
                goPlayers[n].SetActive(true);
                btnInvites[n].gameObject.SetActive(true);
                SetPlayer(n, playerFriends[n]);
            }
            else
            {
                goPlayers[n].SetActive(false);
            }

            imgGreyTick[n].enabled = false;
            imgGreenTick[n].enabled = false;
            btnInvites[n].gameObject.SetActive(true);
            friendsInvited[n] = false;
        }

        OnFriendsUpdated();
    }

    public static bool IsFriendAlready(Player player)
    {
        return RiskUser.IsRiskUserAFriend(player.userId);
    }

    void SetPlayer(int idxCard, Player player)
    {
        if (idxCard >= GameManager.PLAYERS_MAX) return;

        GameObject goCard = goPlayers[idxCard];
        // A card left above y = 0 slides back to the origin using the focus-out curve on its y
        // axis.
        if (goCard.transform.localPosition.y > 0)
        {
            goCard.transform.DOLocalMove(Vector3.zero, Data.ani.playerTrayCardFocusOut.duration).SetCurve(Data.ani.playerTrayCardFocusOut, "y");
        }

        foreach (var txt in goCard.GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            // Texts under imgCards and the one named txtAllyText keep their outline, and every
            // other text gets the player's outline color.
            if (txt.transform.parent.name != "imgCards" && txt.gameObject.name != "txtAllyText")
            {
                txt.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
            }
        }

        Get<TextMeshProUGUI>(goCard, "bkgName/txtName").text = player.name;
        Get<TextMeshProUGUI>(goCard, "bkgRank/txtRank").text = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult).GetCopy();

        // Subtracting 0.4 from alpha makes the four ally-request gradients more transparent than
        // the HSB-derived color.
        Color color = GamePlayers.GetHSB(player.color, 100, -50) - new Color(0, 0, 0, 0.4f);
        for (int i = 1; i < 5; i++)
        {
            Get<Image>(goCard, "bkgAllyRequest/bkgGradientBase_" + i).color = color;
        }

        Transform bkg = Get<Transform>(goCard, "bkg");
        foreach (Transform trChild in bkg)
        {
            Image img = trChild.GetComponent<Image>();
            if (img != null)
            {
                string name = trChild.name;
                Color colorPlayer = Config.colorsCards_Main[player.idxColor];

                // Background children are tinted by name. The base is lerped 85% toward white, so
                // pure red (1,0,0) becomes (1,0.85,0.85). The border takes the full color, and the
                // gradient and label take it at half alpha. Other children are left unchanged.
                if (name.Equals("bkgGradientBase"))
                {
                    img.color = Color.Lerp(colorPlayer, Color.white, 0.85f);
                }
                else if (name.Equals("bkgBorder"))
                {
                    img.color = colorPlayer;
                }
                else if (name.Equals("bkgGradient") || trChild.name.Equals("bkgLabel"))
                {
                    img.color = new Color(colorPlayer.r, colorPlayer.g, colorPlayer.b, 0.5f);
                }
            }
        }

        Get<Image>(goCard, "bkgRank").sprite = Assets.Get<Sprite>("card_ranking_" + player.idxColor);
        Config.SetSpriteColor(Get<Image>(goCard, "bkgName"), player.idxColor);

        Get<Image>(goCard, "shouldersRing/aiPanel").gameObject.SetActive(player.isAi);
        if (player.isAi) Get<Image>(goCard, "shouldersRing/aiPanel").sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);

        // A non-negative avatar index selects a built-in avatar. Otherwise the image is fetched
        // from the URL and applied when the callback fires, while the ring color is set at once.
        if (player.avatarIdx > -1)
        {
            avatars[idxCard].SetAvatar(player);
        }
        else
        {
            Assets.GetAvatarTexture(player.avatarUrl, (Texture2D tex) =>
            {
                avatars[idxCard].SetAvatarImage(tex);
            });
        }
        avatars[idxCard].SetColor(player.idxColor);
    }

    void OnClickInviteFriend(int idxCard)
    {
        if (playerFriends != null && idxCard < playerFriends.Length)
        {
            // Setting the flag before the request lets the OnFriendsUpdated call below show the
            // grey tick straight away. The achievement is counted on click, before the server
            // replies.
            friendsInvited[idxCard] = true;
            RiskFriend rf = new RiskFriend();
            rf.Init(playerFriends[idxCard].userId, playerFriends[idxCard].name, playerFriends[idxCard].rank, playerFriends[idxCard].isOnline, playerFriends[idxCard].avatarIdx, playerFriends[idxCard].avatarUrl);

            RiskUser.AddToFriends(OnServerFriendSearched, rf);
            OnFriendsUpdated();
            Data.achievements.a_makeMPfriend.IncrementAchievement(1, true);
        }
    }

    void OnServerFriendSearched(DServerApi item, int error, RiskFriend friend)
    {
        // A non-negative error is a failure. Codes 320 and 321 open the invalid-name popup with
        // the friend's name and the code, and other codes go to the current screen's HandleError.
        if (error >= 0)
        {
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
            // On success the status string picks the popup: "friends" means already a friend,
            // "confirmed" means a new friend, and any other value means a sent request.
            string status = item.GetItem<string>("status");

            if (status == "friends")
            {
                UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_alreadyARiskFriend, friend.Name);
            }
            else if (status == "confirmed")
            {
                UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_newRiskFriend, friend.Name);
            }
            else
            {
                UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_requestRiskFriend, friend.Name);
            }
        }
    }
}
