/*
 * Drives one player slot in a lobby player-select list, showing one of three child panels (empty,
 * waiting, active) and animating between them with DOTween. Assigning the state property shows the
 * panel whose index matches the enum value and hides the other two, so the order of goStates must
 * match eState. Setup is then called with the slot's player data to fill the active panel and show
 * or hide the remove and randomise buttons. Button clicks hand the slot back to
 * UIManager.settingsPlayers, and Exit hides everything and unloads the avatar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;

public class PlayerSelectItem
{
    public enum eState
    {
        empty = 0,
        waiting = 1,
        active = 2
    }

    private GameObject itemGameObject;
    /// <summary>
    /// Indexed by the integer value of eState, so 0 is empty, 1 is waiting and 2 is active.
    /// </summary>
    private GameObject[] goStates = new GameObject[3];
    public Button btnRemove;
    private Button btnRandom;
    private TextMeshProUGUI txtName;
    private TextMeshProUGUI txtRank;
    private Image imgRobot;
    private Image imgRank;
    private Image imgBkg;
    private RectTransform randomIcon;
    private Image randomIconImage;
    private Transform spinner;
    private AvatarRing avatar;
    /// <summary>
    /// Layout position of the active panel, read once in the constructor, so each pop-in tweens
    /// back to it even if an earlier tween was cut off mid-way.
    /// </summary>
    private Vector3 activeRestPos;
    /// <summary>
    /// Mirrors the last value passed to ActivateRemoveButton, not whether the button is currently
    /// visible.
    /// </summary>
    public bool removeEnabled;

    private Tweener removeBtnTween;
    /// <summary>
    /// Holds the active panel's X-scale tween; DeactivateState and the re-activation check in
    /// ActivateState test it to see whether an active-panel animation is running.
    /// </summary>
    private Tweener activeTween;
    private Tweener waitingTween;
    private Tweener emptyTween;

    private eState _state;
    public eState prevState;

    /// <summary>
    /// True until Setup has shown an active player once, so the avatar pop-up plays only on a
    /// slot's first fill rather than on every refresh.
    /// </summary>
    private bool initialSetup = true;
    private float popUpDelay = -0.1f;

    public PlayerSelectItem(GameObject go)
    {
        itemGameObject = go;
        goStates[0] = BaseCore.Get<Transform>(go, "stateEmpty").gameObject;
        goStates[1] = BaseCore.Get<Transform>(go, "stateWaiting").gameObject;
        goStates[2] = BaseCore.Get<Transform>(go, "stateActive").gameObject;
        activeRestPos = BaseCore.Get<RectTransform>(go, "stateActive").anchoredPosition;
        btnRemove = BaseCore.Get<Button>(go, "btnRemove");
        btnRandom = BaseCore.Get<Button>(goStates[2], "btnRandom");
        txtName = BaseCore.Get<TextMeshProUGUI>(goStates[2], "txtName");
        txtRank = BaseCore.Get<TextMeshProUGUI>(goStates[2], "txtRank");
        imgRobot = BaseCore.Get<Image>(goStates[2], "iconRobot");
        imgRank = BaseCore.Get<Image>(goStates[2], "iconRank");
        imgBkg = goStates[2].GetComponent<Image>();
        avatar = BaseCore.Get<AvatarRing>(goStates[2], "headRing");
        spinner = BaseCore.Get<Transform>(goStates[1], "iconSpinner");
        randomIcon = BaseCore.Get<RectTransform>(goStates[2], "btnRandom/icon");
        randomIconImage = randomIcon.GetComponent<Image>();
        randomIconImage.SetAlpha(1);

        btnRemove.onClick.AddListener(OnClickRemove);
        btnRandom.onClick.AddListener(OnClickRandomise);
        btnRandom.enabled = true;

        // Going through the property shows the empty panel and hides the others before any player
        // data arrives.
        state = eState.empty;
        initialSetup = true;
    }

    void OnClickRemove()
    {
        // Arms the pop-up animation for whichever player next fills this slot.
        initialSetup = true;
        UIManager.settingsPlayers.Remove(this);
        Data.audio.sfx_UiLobbyRemovePlayer.Play();
    }

    void OnClickRandomise()
    {
        UIManager.settingsPlayers.Randomise(this);
        Data.audio.sfx_UiLobbyRefreshPlayer.Play();

        // The icon is reset close to zero and then turned a further 360 degrees, so each click
        // gives exactly one full turn whatever angle a previous click left it at.
        randomIcon.localEulerAngles = new Vector3(0, 0, 0.1f);
        randomIcon.DOLocalRotate(new Vector3(0, 0, 360.0f), Data.ani.nameRandomiseButton.duration, RotateMode.LocalAxisAdd)
            .SetCurve(Data.ani.nameRandomiseButton, "rot", 0.0f);

        // play pop up animation
        avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, -0.6f);

        // Online, the button is disabled for 1.25 seconds so repeated clicks can't send requests
        // faster than that; the null check guards the delayed callback if the button is gone by
        // then.
        if (Config.SetupIsOnline && NetworkManager.isJoined && NetworkManager.room != null)
        {
            btnRandom.enabled = false;
            DOVirtual.DelayedCall(1.25f, () =>
            {
                if (btnRandom != null)
                {
                    btnRandom.enabled = true;
                }
            }); // enable button after a delay
        }
    }

    public void UpdateSpinner()
    {
        // Turns at 360 degrees per real second regardless of Time.timeScale; it only moves if the
        // owner calls this every frame.
        spinner.Rotate(0, 0, 360 * Time.unscaledDeltaTime);
    }

    public void Setup(bool canRemove, bool canRandomise, int idx, PlayerSelectInfo player)
    {
        // The first slot (idx 0) never gets a remove button, and empty slots never do.
        ActivateRemoveButton(state != eState.empty && canRemove && idx != 0);
        btnRandom.gameObject.SetActive(state == eState.active && canRandomise);

        if (state == eState.active)
        {
            // name
            txtName.text = player.name;
            txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));

            // refresh their avatar image
            if (player.avatarIdx == -1)
            {
                // custom external avatar - download it
                Assets.GetAvatarTexture(player.avatarUrl, (tex) =>
                {
                    avatar.SetAvatarImage(tex);
                });
            }
            else
            {
                // The slot index is passed one-based, so slot 0 is given 1.
                avatar.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, idx + 1);

                // play random animation only during initial setup
                if (initialSetup)
                {
                    avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, popUpDelay);
                }
            }

            initialSetup = false;

            // set their headring color
            avatar.SetColor(player.idxColor);

            // set image background color
            Config.SetSpriteColor(imgBkg, player.idxColor);

            // ranking
            if (player.type == PlayerSelectInfo.eType.robot)
            {
                // robot skill
                string[] strSkills = Data.copy.ui_game_rankNamesRobots.copy.Trim().Split(',');
                // The robot rank names come from one comma-separated string; for example, with
                // three names, botSkill 2 picks the third, and a skill beyond the list's length
                // would throw.
                txtRank.text = strSkills[(int)player.botSkill];
                imgRobot.enabled = true;
                imgRank.enabled = false;
            }
            else
            {
                // player rank
                DPlayerRating rating = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult);
                txtRank.text = rating.GetCopy();
                imgRobot.enabled = false;
                imgRank.enabled = true;
                imgRank.sprite = rating.GetMedal(false);
            }
        }
        else
        {
            // Any non-active refresh re-arms the pop-up so the next player shown here animates in.
            initialSetup = true;
        }
    }

    public void ActivateState(int i, bool forced = false)
    {
        GameObject activeState = goStates[i];

        // states are already activated
        if (activeState.activeSelf && !forced && activeTween != null)
        {
            // sneaky edge case - prevent animation from the intro stopping the object's transition
            if (goStates[0].activeSelf || goStates[1].activeSelf || goStates[2].activeSelf)
            {
                if (goStates[0].activeSelf)
                {
                    DeactivateState(0, true, true);
                }
                else if (goStates[1].activeSelf)
                {
                    DeactivateState(1, true, true);
                }
                else if (goStates[1].activeSelf)
                {
                    DeactivateState(1, true, true);
                }
            }
        }

        activeState.SetActive(true);

        if (i == 0)
        {
            // empty state
            Image img = activeState.GetComponent<Image>();
            // Restores full alpha, since hiding this panel fades its image to 0.
            img.color = Color.white;
        }
        else if (i == 1)
        {
            // waiting state
            RectTransform stateWaiting = activeState.GetComponent<RectTransform>();
            stateWaiting.DOKill();
            // Killing old tweens first and starting from scale zero makes the pop-in restart
            // cleanly even if a pop-out was still running.
            stateWaiting.localScale = Vector3.zero;

            stateWaiting.DOScale(1.0f, Data.ani.lobbyWaitingPopIn.duration)
                .SetCurve(Data.ani.lobbyWaitingPopIn, "scale", 0.0f);
        }
        else if (i == 2)
        {
            // active state
            RectTransform stateActive = activeState.GetComponent<RectTransform>();
            stateActive.DOKill();
            if (activeTween != null)
            {
                activeTween.Kill();
                activeTween = null;
            }

            Vector3 activePos = activeRestPos;
            // The panel starts 50 units below its current position and tweens up to activeRestPos
            // while growing from zero width and height.
            stateActive.anchoredPosition = stateActive.anchoredPosition - new Vector2(0, 50);
            stateActive.DOAnchorPos(activePos, Data.ani.lobbyActivePopIn.duration)
                .SetCurve(Data.ani.lobbyActivePopIn, "posY", 0.0f);

            stateActive.localScale = new Vector3(0, 0, 1);

            stateActive.DOScaleY(1.0f, Data.ani.lobbyActivePopIn.duration)
                .SetCurve(Data.ani.lobbyActivePopIn, "scaleY", 0.0f);

            // Only the X-scale tween is kept; the Y and position tweens run for the same duration
            // and are stopped by DOKill on the transform.
            activeTween = stateActive.DOScaleX(1.0f, Data.ani.lobbyActivePopIn.duration)
                .SetCurve(Data.ani.lobbyActivePopIn, "scaleX", 0.0f);
        }
    }

    public void DeactivateState(int i, bool isForced = false, bool instant = false)
    {
        GameObject activeState = goStates[i];
        // A forced call hides the panel at once, so the activeSelf check below then returns early
        // and the instant flag has no further effect.
        if (isForced)
        {
            activeState.SetActive(false);
        }

        if (!activeState.activeSelf)
        {
            return;
        }

        if (removeBtnTween != null)
        {
            // Hiding any visible panel also jumps a running remove-button tween to its end and
            // hides the button.
            removeBtnTween.Kill(true);
            btnRemove.gameObject.SetActive(false);
        }

        if (activeTween != null)
        {
            activeTween.Kill();
            activeTween = null;
        }

        if (i == 0)
        {
            // empty state
            Image img = activeState.GetComponent<Image>();
            img.DOKill();

            if (instant)
            {
                activeState.SetActive(false);
            }
            else
            {
                // The panel stays active while its image fades over 0.3 seconds and is hidden only
                // when the fade completes.
                img.DOFade(0, 0.3f).OnComplete(() =>
                {
                    activeState.SetActive(false);
                });
            }
        }
        else if (i == 1)
        {
            // waiting state
            RectTransform stateWaiting = activeState.GetComponent<RectTransform>();
            stateWaiting.DOKill();
            stateWaiting.localScale = Vector3.one;

            if (instant)
            {
                activeState.SetActive(false);
            }
            else
            {
                stateWaiting.DOScale(0, Data.ani.lobbyWaitingPopOut.duration)
                .SetCurve(Data.ani.lobbyWaitingPopOut, "scale", 0.0f, true)
                .OnComplete(() =>
                {
                    activeState.SetActive(false);
                });
            }
        }
        else if (i == 2)
        {
            // active state
            RectTransform stateActive = activeState.GetComponent<RectTransform>();
            stateActive.DOKill();

            if (activeTween != null)
            {
                activeTween.Kill();
                activeTween = null;
            }

            if (instant)
            {
                activeState.SetActive(false);
            }
            else
            {
                // Scale is set to full first so the pop-out always shrinks from full size, even if
                // a pop-in was interrupted.
                stateActive.localScale = new Vector3(1, 1, 1);

                stateActive.DOScaleY(0.0f, Data.ani.lobbyActivePopOut.duration)
                    .SetCurve(Data.ani.lobbyActivePopOut, "scaleY", 0.0f, true);

                activeTween = stateActive.DOScaleX(0.0f, Data.ani.lobbyActivePopOut.duration)
                    .SetCurve(Data.ani.lobbyActivePopOut, "scaleX", 0.0f, true)
                    .OnComplete(() =>
                    {
                        activeState.SetActive(false);
                    });
            }
        }
    }

    public void ActivateRemoveButton(bool isOn)
    {
        removeEnabled = isOn;

        if (removeBtnTween != null)
        {
            // Completing the previous tween first lets an unfinished hide reach its end state, so
            // the visibility checks below see where the button finally ends up.
            removeBtnTween.Kill(true);
        }

        if (isOn)
        {
            // off -> on
            if (btnRemove.gameObject.activeSelf)
            {
                // Already shown, so the pop-in is not replayed.
                return;
            }

            btnRemove.gameObject.SetActive(true);
            RectTransform btnTrans = btnRemove.GetComponent<RectTransform>();
            btnTrans.localScale = Vector3.zero;

            removeBtnTween = btnTrans.DOScale(1.0f, Data.ani.lobbyRemoveBtnPopIn.duration)
                .SetCurve(Data.ani.lobbyRemoveBtnPopIn, "scaleOn", 0.0f);
        }
        else if (!isOn)
        {
            // on -> off
            if (!btnRemove.gameObject.activeSelf)
            {
                // Already hidden, so there is nothing to animate out.
                return;
            }

            RectTransform btnTrans = btnRemove.GetComponent<RectTransform>();
            btnTrans.localScale = Vector3.one;

            removeBtnTween = btnTrans.DOScale(0.0f, Data.ani.lobbyRemoveBtnPopIn.duration)
                .SetCurve(Data.ani.lobbyRemoveBtnPopIn, "scaleOff", 0.0f, true)
                .OnComplete(() =>
                {
                    btnRemove.gameObject.SetActive(false);
                });
        }
    }

    public eState state
    {
        get { return _state; }
        set
        {
            _state = value;

            // Panels are handled in index order, activating the matching one and animating the
            // rest out.
            for (int i = 0; i < goStates.Length; i++)
            {
                if (i == (int)value)
                {
                    ActivateState(i);
                }
                else
                {
                    DeactivateState(i);
                }
            }

            // Set after the panels switch, so it holds the state just assigned.
            prevState = _state;
        }
    }

    public void Exit()
    {
        // Forced deactivation hides each panel immediately without fades.
        for (int i = 0; i < 3; i++)
        {
            DeactivateState(i, true, true);
        }

        if (activeTween != null)
        {
            activeTween.Kill();
            activeTween = null;
        }
        
        // The setter re-activates the empty panel, so the loop below hides all three again; the
        // slot ends logically empty but with nothing visible.
        state = eState.empty;
        foreach (GameObject go in goStates)
        {
            go.SetActive(false);
        }
        avatar.UnloadAvatar();
    }
}
