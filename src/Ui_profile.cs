/*
 * Shows the player's profile screen: name, rank, class medal, avatar and a scrolling list of play
 * statistics read from RiskUser. Init looks up every child object by path once and wires the
 * button listeners, so it has to run before Enter, which reads the fields it fills. Enter
 * refreshes every value each time the screen opens, resets the scroll when arriving from home or
 * settings, and advances a scrolling-tip counter in Settings that Exit can also close off.
 * Win-rate and dice bars are drawn by SetFakeSliderValue, which stretches a fill Image's anchorMax
 * rather than using a Slider component.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Ui_profile : Ui
{
    private ScrollRect scrollPanel;

    private GameObject scrollContent;
    private GameObject sectionProfile;
    private GameObject sectionPlayCounts;
    private GameObject sectionWinRateOnline;
    private GameObject sectionWinRateFriends;
    private GameObject sectionWinRatePass;
    private GameObject sectionWinRateSingle;
    private GameObject sectionAchievements;
    private GameObject sectionSoldiers;
    private GameObject sectionStreaks;
    private GameObject sectionMaps;
    private GameObject sectionSpeed;
    private GameObject sectionDice;

    private CmpAvatarRing avatar;

    private TMPro.TextMeshProUGUI txtName;
    private TMPro.TextMeshProUGUI txtClass;
    private TMPro.TextMeshProUGUI txtRank;
    private TMPro.TextMeshProUGUI titleRank;
    private Image iconClass;
    private Button btnRename;
    private Button btnSettings;
    private CmpTooltip rankTooltip;

    private TMPro.TextMeshProUGUI txtGamesPlayed;
    private TMPro.TextMeshProUGUI txtHoursPlayed;
    private Image onlineSlider;
    private TMPro.TextMeshProUGUI txtOnlineWins;
    private TMPro.TextMeshProUGUI txtOnlineLosses;
    private Image friendsSlider;
    private TMPro.TextMeshProUGUI txtFriendsWins;
    private TMPro.TextMeshProUGUI txtFriendsLosses;
    private Image passSlider;
    private TMPro.TextMeshProUGUI txtPassWins;
    private TMPro.TextMeshProUGUI txtPassLosses;
    private Image singleSlider;
    private TMPro.TextMeshProUGUI txtSingleWins;
    private TMPro.TextMeshProUGUI txtSingleLosses;
    private TMPro.TextMeshProUGUI txtSoldiersDefeated;
    private TMPro.TextMeshProUGUI txtSoldiersLost;
    private Image soldierSlider;
    private TMPro.TextMeshProUGUI txtWinStreak;
    private TMPro.TextMeshProUGUI txtLoseStreak;
    private TMPro.TextMeshProUGUI txtFastestWinTime;
    private TMPro.TextMeshProUGUI txtFastestWinMoves;
    private TMPro.TextMeshProUGUI txtSlowestWinTime;
    private TMPro.TextMeshProUGUI txtSlowestWinMoves;
    private Image[] diceSliders;
    private TMPro.TextMeshProUGUI[] dicePercentages;
    private GameObject btnAchievements;
    private GameObject btnLeaderboard;


    /// <summary>
    /// Registers this screen under eState.profile; the two flags are passed to the Ui base
    /// unchanged.
    /// </summary>
    public Ui_profile()
        : base(eState.profile, true, false)
    {
    }

    public override void Init()
    {
        base.Init();

        scrollPanel = Get<ScrollRect>("scrollRect");

        // The sections are looked up under scrollContent, so their paths are relative to it;
        // renaming or moving an object in the hierarchy breaks these lookups.
        scrollContent = Get<Transform>("scrollRect/scrollContent").gameObject;
        sectionProfile = scrollContent.Get<Transform>("sectionProfile").gameObject;
        sectionPlayCounts = scrollContent.Get<Transform>("sectionPlayCounts").gameObject;
        sectionWinRateOnline = scrollContent.Get<Transform>("sectionWinRateOnline").gameObject;
        sectionWinRateFriends = scrollContent.Get<Transform>("sectionWinRateFriends").gameObject;
        // The object's name here is sectionWinRatePassPlay, which differs from the field name.
        sectionWinRatePass = scrollContent.Get<Transform>("sectionWinRatePassPlay").gameObject;
        sectionWinRateSingle = scrollContent.Get<Transform>("sectionWinRateSingle").gameObject;
        sectionAchievements = scrollContent.Get<Transform>("sectionAchievements").gameObject;
        sectionSoldiers = scrollContent.Get<Transform>("sectionSoldiers").gameObject;
        sectionStreaks = scrollContent.Get<Transform>("sectionStreaks").gameObject;
        sectionMaps = scrollContent.Get<Transform>("sectionMaps").gameObject;
        sectionSpeed = scrollContent.Get<Transform>("sectionSpeed").gameObject;
        sectionDice = scrollContent.Get<Transform>("sectionDice").gameObject;

        // InitProfile and InitStats both add listeners to btnRename, btnSettings and
        // btnChangeAvatar, so each of those buttons ends up with a navigation listener and a sound
        // listener.
        InitProfile();
        InitStats();
    }


    public override void Enter()
    {
        base.Enter();

        UiManager.overlay.cast.SetVisible(true);
        // The back button is hidden and then shown again at once, and the same pair repeats one
        // second later in the delayed call at the end of Enter.
        SetBackButtonVisibility(false);
        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);

        // The scroll is reset only when arriving from home or settings; returning from any other
        // screen, such as the leaderboard or avatar creation, keeps the previous scroll position.
        if (UiManager.last == eState.home || UiManager.last == eState.settings)
        {
            scrollPanel.velocity = Vector2.zero;
            scrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        EnterProfile();
        EnterStats();

        // Counter values below 10 count visits, and 10 means the tip is finished. For example, the
        // counter goes 0 to 1 on the first visit and 1 to 2 on the second; on the third visit it
        // reaches 3, the tip opens, and the counter jumps to 10 so the tip never shows again.
        if (Settings.profileScrollingTipCounter < 10)
        {
            Settings.profileScrollingTipCounter++;

            if (Settings.profileScrollingTipCounter == 3)
            {
                Settings.profileScrollingTipCounter = 10;
                UiManager.overlay.tooltip.Open(Get<RectTransform>("scrollTipAnchor"), Data.tooltip.tip_scrollProfile, 0.5f, UiModule_tooltip.eEdge.top);
            }
        }

        {
            // The analytics dimensions carry the user id and the premium flag, both converted to
            // strings.
            Dimension[] dims = new Dimension[]
            {
                Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
            };

            Data.tracking.t_Risk_Profile.LogScreen(dims, null);
        }

        // Hands the scroll panel to hoverManager's auto-scroll so hover-driven navigation can
        // scroll the list.
        hoverManager.AddAutoScroll(scrollPanel);
        DOVirtual.DelayedCall(1.0f, () =>
        {
            SetBackButtonVisibility(false);
            SetBackButtonVisibility(true);
        });
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        if (Settings.profileScrollingTipCounter < 10)
        {
            // If the content has moved more than 1000 units up before the tip was shown, the
            // player has already found the scrolling, so the counter is set to 10 and the tip is
            // suppressed.
            if (scrollContent.transform.localPosition.y > 1000.0f)
            {
                Settings.profileScrollingTipCounter = 10;
            }
        }

        base.Exit(stateNext, isCloseTray);
    }

    /// <summary>
    /// Back always goes to home, whichever screen opened the profile.
    /// </summary>
    public override void OnBackButtonPressed()
    {
        UiManager.Goto(eState.home);
    }

    #region Intialization

    private void InitProfile()
    {
        avatar = sectionProfile.Get<CmpAvatarRing>("shouldersRing");

        txtName = sectionProfile.Get<TMPro.TextMeshProUGUI>("txtUserName");
        iconClass = sectionProfile.Get<Image>("ContainerRank/iconClass");
        txtClass = sectionProfile.Get<TMPro.TextMeshProUGUI>("ContainerRank/txtClass");
        txtRank = sectionProfile.Get<TMPro.TextMeshProUGUI>("ContainerRank/txtRank");
        titleRank = sectionProfile.Get<TMPro.TextMeshProUGUI>("ContainerRank/titleRank");

        rankTooltip = sectionProfile.Get<CmpTooltip>("ContainerRank/tipRank");


        {
            // Disables the glow effect for this button only; its sound listener is added later, in
            // InitStats.
            HoverButton button = sectionProfile.Get<HoverButton>("btnChangeAvatar");
            button.onClick.AddListener(() =>
            {
                UiManager.Goto(eState.createProfileAvatar);
            });
            button.hover.isGlowEffect = false;
        }

        btnRename = sectionProfile.Get<Button>("btnRename");
        // The rename and settings buttons both open settings and set Ui_settings.fromProfile.
        btnRename.onClick.AddListener(() =>
        {
            UiManager.Goto(eState.settings);
            Ui_settings.fromProfile = true;
        });
        btnSettings = sectionProfile.Get<Button>("btnSettings");
        btnSettings.onClick.AddListener(() =>
        {
            UiManager.Goto(eState.settings);
            Ui_settings.fromProfile = true;
        });
    }

    private void EnterProfile()
    {
        txtName.text = RiskUser.DisplayName;

        // The leaderboard position is shown only for adults with a positive position; everyone
        // else sees "---". The format groups thousands and always shows at least one digit, so
        // 12345 becomes "12,345".
        if (RiskUser.IsAdult && RiskUser.LeaderboardPos > 0)
        {
            txtRank.text = RiskUser.LeaderboardPos.ToString("###,##0");
        }
        else
        {
            txtRank.text = "---";
        }

        // The class label and medal both come from one rating looked up from rank and the adult
        // flag.
        DPlayerRating rating = DPlayerRating.GetRatingFromRank(RiskUser.Rank, RiskUser.IsAdult);
        txtClass.text = rating.GetCopy();
        iconClass.sprite = rating.GetMedal();

        // A Risk avatar is set at once from Data.avatars and plays a random popup animation.
        // Otherwise the profile image is requested, and the texture is applied only when the
        // callback fires.
        if (RiskUser.usesRiskAvatar)
        {
            avatar.SetAvatar(Data.avatars[RiskUser.RiskAvatarID]);
			avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup);
        }
        else
        {
            RiskUser.GetProfileAvatar((Texture2D tex) =>
            {
                avatar.SetAvatarImage(tex);
            });
        }

        // Non-adults get no rename button, and the rank tooltip switches to the O13 or U13 help
        // text.
        btnRename.gameObject.SetActive(RiskUser.IsAdult);

        rankTooltip.id = RiskUser.IsAdult ? Data.tooltip.ui_profile_rankHelp_O13.id : Data.tooltip.ui_profile_rankHelp_U13.id;
    }

    private void InitStats()
    {
        {
            // Each stat section uses Left and Right child groups for its two values.
            txtGamesPlayed = sectionPlayCounts.Get<TMPro.TextMeshProUGUI>("Left/value");
            txtHoursPlayed = sectionPlayCounts.Get<TMPro.TextMeshProUGUI>("Right/value");
        }

        {
            onlineSlider = sectionWinRateOnline.Get<Image>("Slider/Fill");
            txtOnlineWins = sectionWinRateOnline.Get<TMPro.TextMeshProUGUI>("Slider/valueWon");
            txtOnlineLosses = sectionWinRateOnline.Get<TMPro.TextMeshProUGUI>("Slider/valueLost");
        }

        {
            friendsSlider = sectionWinRateFriends.Get<Image>("Slider/Fill");
            txtFriendsWins = sectionWinRateFriends.Get<TMPro.TextMeshProUGUI>("Slider/valueWon");
            txtFriendsLosses = sectionWinRateFriends.Get<TMPro.TextMeshProUGUI>("Slider/valueLost");
        }

        {
            passSlider = sectionWinRatePass.Get<Image>("Slider/Fill");
            txtPassWins = sectionWinRatePass.Get<TMPro.TextMeshProUGUI>("Slider/valueWon");
            txtPassLosses = sectionWinRatePass.Get<TMPro.TextMeshProUGUI>("Slider/valueLost");
        }

        {
            singleSlider = sectionWinRateSingle.Get<Image>("Slider/Fill");
            txtSingleWins = sectionWinRateSingle.Get<TMPro.TextMeshProUGUI>("Slider/valueWon");
            txtSingleLosses = sectionWinRateSingle.Get<TMPro.TextMeshProUGUI>("Slider/valueLost");
        }

        {
            txtSoldiersDefeated = sectionSoldiers.Get<TMPro.TextMeshProUGUI>("Left/value");
            txtSoldiersLost = sectionSoldiers.Get<TMPro.TextMeshProUGUI>("Right/value");

            soldierSlider = sectionSoldiers.Get<Image>("soldier/Fill");
        }

        {
            txtWinStreak = sectionStreaks.Get<TMPro.TextMeshProUGUI>("Left/value");
            txtLoseStreak = sectionStreaks.Get<TMPro.TextMeshProUGUI>("Right/value");
        }

        {
            txtFastestWinTime = sectionSpeed.Get<TMPro.TextMeshProUGUI>("Left/valueTime");
            txtFastestWinMoves = sectionSpeed.Get<TMPro.TextMeshProUGUI>("Left/valueMoves");
            txtSlowestWinTime = sectionSpeed.Get<TMPro.TextMeshProUGUI>("Right/valueTime");
            txtSlowestWinMoves = sectionSpeed.Get<TMPro.TextMeshProUGUI>("Right/valueMoves");
        }

        {
            // There is one slot per die face; the loop below fills both arrays from objects named
            // Slider1 to Slider6.
            diceSliders = new Image[6];
            dicePercentages = new TMPro.TextMeshProUGUI[6];
        }

        {
            btnAchievements = sectionAchievements.Get<Transform>("btnAchievements").gameObject;
            btnLeaderboard = sectionAchievements.Get<Transform>("btnLeaderboards").gameObject;

            // The rotate effect is turned off on both achievement-section buttons.
            btnAchievements.GetComponent<HoverButton>().hover.isRotateEffect = false;
            btnLeaderboard.GetComponent<HoverButton>().hover.isRotateEffect = false;

            // Controller navigation inside the achievements section is routed through
            // AutoSelectAchievements.
            sectionAchievements.Get<AutoSelectOther>("AutoSelect").ProcessDirectionCallback += AutoSelectAchievements;

        }


        for (int i = 0; i < 6; i++)
        {
            diceSliders[i] = sectionDice.Get<Image>("Slider" + (i + 1) + "/Fill");
            dicePercentages[i] = sectionDice.Get<TMPro.TextMeshProUGUI>("Slider" + (i + 1) + "/value");
        }


        sectionAchievements.Get<Button>("btnLeaderboards").onClick.AddListener(() =>
        {
            UiManager.Goto(eState.leaderboard);
            Data.audio.sfx_UiHomeBlueButtons.Play();
        });

        sectionAchievements.Get<Button>("btnAchievements").onClick.AddListener(() =>
        {
            Data.audio.sfx_UiHomeBlueButtons.Play();
            // The achievements button opens the Google Play achievements UI directly.
            GooglePlayManager.Instance.ShowAchievementsUI();
        });

        sectionProfile.Get<Button>("btnSettings").onClick.AddListener(() =>
        {
            Data.audio.sfx_UiHomeBlueButtons.Play();
        });

        sectionProfile.Get<Button>("btnChangeAvatar").onClick.AddListener(() =>
        {
            Data.audio.sfx_UiHomeClickProfile.Play();
        });

        sectionProfile.Get<Button>("btnRename").onClick.AddListener(() =>
        {
            Data.audio.sfx_UiSmallButton.Play();
        });

               
    }

    /// <summary>
    /// Unsubscribes itself from the Game Center dismissal event, so each subscription runs once. It
    /// then releases the "cheevos" hover freeze and re-enables the back button.
    /// </summary>
    private void UnFreezeAchievements()
    {
        GameCenterManager.OnGameCenterViewDismissed -= UnFreezeAchievements;

        hoverManager.DisableFreeze("cheevos");
        UiManager.backButtonEnabled = true;
    }

    #endregion

    #region Entering

    private void EnterStats()
    {
        // The online win-rate section is shown only to adults.
        sectionWinRateOnline.gameObject.SetActive(RiskUser.IsAdult);

        if (RiskUser.IsAdult)
        {
            // The achievements button needs Google Play and a connected state. Because the
            // leaderboard button is always active for adults, the achievements section is shown
            // for every adult.
            btnAchievements.SetActive(RiskUser.HasGooglePlay && GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED);
            btnLeaderboard.SetActive(true);
           
            sectionAchievements.gameObject.SetActive(btnAchievements.activeSelf || btnLeaderboard.activeSelf);
        }
        else
        {
            sectionAchievements.gameObject.SetActive(false);
        }


        {
            txtGamesPlayed.text = RiskUser.gamesPlayed.ToString("###,##0");
            txtHoursPlayed.text = RiskUser.hoursPlayed.ToString("###,##0");
        }

        {
            // The win ratio is wins divided by total games, so 3 wins and 1 loss gives 0.75. With
            // no games played, 0/0 gives NaN, which SetFakeSliderValue turns into an empty bar.
            SetFakeSliderValue(onlineSlider, (float)RiskUser.winsOnline / (float)(RiskUser.winsOnline + RiskUser.lossesOnline));
            txtOnlineWins.text = RiskUser.winsOnline.ToString("###,##0");
            txtOnlineLosses.text = RiskUser.lossesOnline.ToString("###,##0");
        }

        {
            SetFakeSliderValue(friendsSlider, (float)RiskUser.winsFriends / (float)(RiskUser.winsFriends + RiskUser.lossesFriends));
            txtFriendsWins.text = RiskUser.winsFriends.ToString("###,##0");
            txtFriendsLosses.text = RiskUser.lossesFriends.ToString("###,##0");
        }

        {
            SetFakeSliderValue(passSlider, (float)RiskUser.winsPassAndPlay / (float)(RiskUser.winsPassAndPlay + RiskUser.lossesPassAndPlay));
            txtPassWins.text = RiskUser.winsPassAndPlay.ToString("###,##0");
            txtPassLosses.text = RiskUser.lossesPassAndPlay.ToString("###,##0");
        }

        {
            SetFakeSliderValue(singleSlider, (float)RiskUser.winsSingleplayer / (float)(RiskUser.winsSingleplayer + RiskUser.lossesSingleplayer));
            txtSingleWins.text = RiskUser.winsSingleplayer.ToString("###,##0");
            txtSingleLosses.text = RiskUser.lossesSingleplayer.ToString("###,##0");
        }

        {
            txtSoldiersDefeated.text = RiskUser.soldiersDefeated.ToString("###,##0");
            txtSoldiersLost.text = RiskUser.soldiersLost.ToString("###,##0");

            // The soldier fill uses the share of soldiers defeated. NaN from 0/0 becomes 0, and
            // shares under 0.75 are scaled by 0.75, so 0.6 draws as 0.45 while 0.8 stays 0.8.
            float v = (float)RiskUser.soldiersDefeated / (float)(RiskUser.soldiersDefeated + RiskUser.soldiersLost);
            if (float.IsNaN(v))
            {
                v = 0.0f;
            }
            if (v < 0.75f)
            {
                v *= 0.75f;
            }
            soldierSlider.fillAmount = v;

        }

        {
            txtWinStreak.text = RiskUser.winStreak.ToString("###,##0");
            txtLoseStreak.text = RiskUser.loseStreak.ToString("###,##0");
        }

        {
            // Fastest and slowest wins are stored in seconds and formatted as time strings; the
            // move counts use thousand grouping.
            txtFastestWinTime.text = ToolsString.SecondsToTimeString(RiskUser.fastestWin);
            txtFastestWinMoves.text = RiskUser.leastMoves.ToString("###,##0");
            txtSlowestWinTime.text = ToolsString.SecondsToTimeString(RiskUser.slowestWin);
            txtSlowestWinMoves.text = RiskUser.mostMoves.ToString("###,##0");
        }

        {

            // The largest of the six roll fractions is found first. It is raised by 0.1 and
            // clamped to 1, and every bar is scaled against that value. For example, with a
            // maximum of 0.3, ar becomes 0.4, so a 0.3 face fills 0.75 and a 0.1 face fills 0.25.
            // At a maximum of 0.9 or more, ar is 1 and the bars show raw fractions. If all rolls
            // are zero, ar is 0.1 and every bar is 0.
            float ar = 0;
            for (int i = 0; i < 6; i++)
            {
                if (RiskUser.GetDiceRoll(i) > ar)
                {
                    ar = RiskUser.GetDiceRoll(i);
                }
            }

            ar = Mathf.Clamp01(ar + 0.1f);

            for (int i = 0; i < 6; i++)
            {
                SetFakeSliderValue(diceSliders[i], RiskUser.GetDiceRoll(i) / ar);
                // The percentage is floored, so 0.187 shows as "18%".
                dicePercentages[i].text = Mathf.FloorToInt(RiskUser.GetDiceRoll(i) * 100f).ToString() + '%';

                //flip the position values that had flip the Left right
                dicePercentages[i].rectTransform.localScale = new Vector3(1f/diceSliders[i].rectTransform.localScale.x, dicePercentages[i].rectTransform.localScale.y, dicePercentages[i].rectTransform.localScale.z);
            }
        }

    }

    /// <summary>
    /// NaN becomes 0. Values below 0.025 become 0 and the image is disabled. Values from 0.025 up
    /// to 0.15 are raised to 0.15 so small shares stay visible, and larger values pass through
    /// unchanged. The fill then spans from the parent's left edge to the value's fraction of its
    /// width.
    /// </summary>
    private void SetFakeSliderValue(Image s, float value)
    {
        if (float.IsNaN(value))
        {
            value = 0.0f;
        }

        if (value < 0.025f)
        {
            value = 0.0f;
        }
        else if (value < 0.15f)
        {
            value = 0.15f;
        }

        s.rectTransform.anchorMax = new Vector2(value, 1.0f);
        s.rectTransform.left(0.0f);
        s.enabled = value > 0.0f;
    }

    #endregion
    /// <summary>
    /// On Down, focus prefers the achievements button, then the leaderboard button, then the
    /// default search. Left, Up and Right use the plain directional search, and any other direction
    /// returns null.
    /// </summary>
    private Selectable AutoSelectAchievements(AutoSelectOther autoSelector, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Down:
                if (btnAchievements.activeSelf)
                    return btnAchievements.GetComponent<Selectable>();
                if (btnLeaderboard.activeSelf)
                    return btnLeaderboard.GetComponent<Selectable>();
                return autoSelector.FindSelectableOnDown();
            case MoveDirection.Left:
            case MoveDirection.Up:
            case MoveDirection.Right:
                return autoSelector.FindInDirection(direction);
        }
        return null;
    }
}
