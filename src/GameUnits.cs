/*
 * Runs a modal unit-count picker for the deploy, combat and fortify modes. A caller first stores a
 * title, a min/max range, a cancel flag, a confirm callback and one or two countries with
 * Register, then calls Open. Open either shows the slider or, when min equals max, confirms at
 * once without showing anything. While the picker is open, Update previews the chosen count on the
 * country labels. OK, cancel, ForceClose and CloseIfOptional all end in Close, which hides the
 * panel, restores tvOS focus and finally calls Clear to drop the registration. If an announcement
 * tray is up, Open only marks itself postponed, and isOpen stays true until the registration is
 * cleared.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class GameUnits : BaseModule
{
    /// <summary>
    /// Set by Open when an announcement tray blocks it, and by Hide while a registration is
    /// pending. Together with a non-null _registerCopy it keeps isOpen true while the panel is
    /// inactive. Close resets it, and so does Open once it gets past the announcement check.
    /// </summary>
    public bool isPostponendAfterAnnoucement = false;

    /// <summary>
    /// autoExecuted is true when the count was picked without the player: the min == max path in
    /// Open, or ForceClose. OnOKClick passes false.
    /// </summary>
    public delegate void DOnConfirmUnits(int countUnits, Country[] countries, bool autoExecuted);
    /// <summary>
    /// Update ignores a tvOS Submit release within 0.25 seconds of this time.
    /// </summary>
    private float _openTime = 0f;
    private int _registerMin = 0;
    private int _registerMax = 0;
    private bool _registerIsCancelable;

    private TMPro.TextMeshProUGUI _valueLabel;
    private Button _okButton;
    private Button _cancelButton;
    private Button _backgroundButton;
    private NumberScroller _slider;
    private Image _handle;
    private GameMapArrow[] _transferArrows;

    private Player[] _playersArguments;
    private int[] _lossesArguments;

    /// <summary>
    /// Besides being the title, a non-null value marks a pending registration. It is also compared
    /// by reference with Data.copy entries to choose per-mode behaviour in OnOKClick and
    /// OnDisplayUiUnits.
    /// </summary>
    private DataTypes.Copy _registerCopy = null;
    private DOnConfirmUnits _registerOnConfirmUnits = null;
    private Country[] _registerCountries;

    #region Properties

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads (postponed &amp;&amp; registered) || panel
    /// active.
    /// </summary>
    public bool isOpen
    {
        get
        {
            return isPostponendAfterAnnoucement && _registerCopy != null || go.activeSelf;
        }
    }

    public Country[] countries
    {
        get
        {
            return _registerCountries;
        }
    }

    #endregion

    #region Base Methods

    public override void Init()
    {
        base.Init();
        // Empty arrays instead of null let the Length checks in Update, Clear and Close run before
        // any Register call.
        _playersArguments = new Player[0];
        _lossesArguments = new int[0];
        _registerCountries = new Country[0];

        _transferArrows = GameMapArrow.Create(go.transform.Find("quadAttack").gameObject, 0.5f, 20);
        rectTransform.anchoredPosition = Vector2.zero;

        _slider = BaseCore.Get<NumberScroller>(go, "unitsScroller");
        _okButton = BaseCore.Get<Button>(go, "unitsScroller/btnOk");
        _cancelButton = BaseCore.Get<Button>(go, "unitsScroller/btnCancel");
        _backgroundButton = BaseCore.Get<Button>(go, "btnBkg");

        _okButton.onClick.AddListener(OnOKClick);
        _cancelButton.onClick.AddListener(OnCancelClick);
        _backgroundButton.onClick.AddListener(OnCancelClick);

        // On tvOS, confirming goes through Submit on the handle in Update, and cancelling through
        // the move-down callback set in Open.
        if (Platform.isTvOS)
        {
            _okButton.Hide();
            _cancelButton.Hide();
        }

        _handle = BaseCore.Get<Image>(go, "unitsScroller/iconHandle");
    }

    public override void Enter()
    {
        Close();
    }

    public override void Exit()
    {
        base.Exit();
        Clear();
    }

    public override void Update()
    {
        base.Update();
        // Update runs every frame and is also called directly from Open so the label preview
        // appears at once.
        if (UIManager.current.state != BaseScreen.eState.game || GameManager.game == null)
            return;

        if (Platform.isTvOS && Time.time - _openTime >= 0.25f && Input.GetButtonUp("Submit") && EventSystem.current.currentSelectedGameObject == _handle.gameObject)
        {
            ClickOK();
        }

        _transferArrows.Update();

        if (isOpen)
        {
            // Only labels change, not Country.units. Example: source 10, target 3, slider at 4
            // gives target label 7 and source label 6.
            if ((GameManager.game.mode == GameControl.eMode.fortify || GameManager.game.mode == GameControl.eMode.combat) && _registerCountries.Length == 2)
            {
                _registerCountries[1].labelApp.units = _registerCountries[1].units + _slider.SelectedValue;
                _registerCountries[0].labelApp.units = _registerCountries[0].units - _slider.SelectedValue;
            }
            else if (GameManager.game.mode == GameControl.eMode.deploy && _registerCountries.Length == 1)
            {
                _registerCountries[0].labelApp.units = _registerCountries[0].units + _slider.SelectedValue;
            }
        }
    }

    public override void Hide()
    {
        base.Hide();
        UIManager.overlay.title.Close();
        UIManager.game.action.TriggerArrowsClear(false);
        _transferArrows.SetupArrowsHide();

        // Hiding with a registration still pending marks it postponed, so isOpen stays true and
        // the registration survives.
        if (_registerCopy != null)
            isPostponendAfterAnnoucement = true;
    }

    #endregion


    /// <summary>
    /// Stores the array references as given; GetArguments hands back those same arrays.
    /// </summary>
    public void SetArguments(Player[] players, int[] losses)
    {
        _lossesArguments = losses;
        _playersArguments = players;
    }

    public void GetArguments(out Player[] players, out int[] losses)
    {
        players = _playersArguments;
        losses = _lossesArguments;
    }

    /// <summary>
    /// Only records the request; nothing is shown until Open. With two countries, Update,
    /// OnDisplayUiUnits and Open treat index 0 as the source and index 1 as the target.
    /// </summary>
    public void Register(DataTypes.Copy title, int min, int max, bool isCancelAble, DOnConfirmUnits OnConfirmUnits, params Country[] countries)
    {
        _registerIsCancelable = isCancelAble;
        _registerCopy = title;
        _registerMin = min;
        _registerMax = max;
        _registerOnConfirmUnits = OnConfirmUnits;
        _registerCountries = countries;
    }

    public void Clear()
    {
        // Runs before the reset because it needs the old country count.
        if (_registerCountries.Length == 2)
            UIManager.game.action.TriggerSelectionClear(true);

        // Resets to cancelable so a later registration starts from the permissive default.
        _registerIsCancelable = true;
        _registerCopy = null;
        _registerMin = 0;
        _registerMax = 0;
        _registerOnConfirmUnits = null;
        _registerCountries = new Country[0];
    }

    public void Open()
    {
        // Without a registered callback there is nothing to confirm, so Open does nothing.
        if (_registerOnConfirmUnits == null)
            return;

        _openTime = Time.time;

        if (_registerCountries.Length == 2)
            UIManager.game.action.TriggerArrowsClear(false);

        // Cover situation of AI attack notifications:
        if (UIManager.game.currentTray == BaseTray.eTray.gameAnnouncement)
        {
            Debug.Log("Annoucement is open, postpone this units popup till the annoucements are done");
            // The registration is kept intact so a later Open call can show it.
            isPostponendAfterAnnoucement = true;
            return;
        }
        isPostponendAfterAnnoucement = false;

        UIManager.game.action.TriggerSelection(true, _registerCountries);

        NetworkRisk.RefreshPlayers();
        Update();

        // On tvOS, focus moves to the slider handle after a 0.25 second delay. Moving down from
        // the handle cancels only when the registration allows cancelling.
        if (Platform.isTvOS && _registerMin != _registerMax)
        {
            SetupHoverNavigation(true);
            _handle.enabled = true;
            DOVirtual.DelayedCall(0.25f, delegate
            {
                EventSystem.current.SetSelectedGameObject(_handle.gameObject);
            });

            UIManager.game.footer.HideFooter();

            if (_registerIsCancelable)
                _handle.GetComponent<HoverNumberScroller>().OnMoveDownCall = OnCancelClick;
            else
                _handle.GetComponent<HoverNumberScroller>().OnMoveDownCall = null;
        }

        // With no choice to make, the callback fires immediately with autoExecuted true and the
        // panel is never activated. Example: min = max = 3 confirms 3 and closes.
        if (_registerMin == _registerMax)
        {
            OnDisplayUiUnits(_registerMin);
            _registerOnConfirmUnits.Invoke(_registerMin, _registerCountries, true);
            UIManager.game.input.Clear();
            UIManager.game.OnUpdateState();
            Close();
            return;
        }

        UIManager.overlay.title.Open(true, _registerCopy, _registerMin, _registerMax);
        _slider.ResetSound();
        _slider.MinValue = _registerMin;
        _slider.MaxValue = _registerMax + 1;
        // The slider starts at the registered maximum, so pressing OK straight away confirms the
        // largest count.
        _slider.SelectedValue = _registerMax;

        // The camera move is delayed 0.15 seconds and framed on the registered countries.
        DOVirtual.DelayedCall(0.15f, delegate
        {
            UIManager.game.camera.Set(GameCamera.eType.attackPlan, _registerCountries);
        });

        go.SetActive(true);
        UIManager.game.map.SetLabelVisibility(true);
        UIManager.game.map.OnUpdateState();
        UIManager.game.status.CloseTray();

        if (_registerCountries.Length == 2)
        {
            UIManager.game.action.TriggerArrowsFortify(true, true, _registerCountries[0], _registerCountries[1]);
            _transferArrows.SetupArrowsFortify(_registerCountries[0], _registerCountries[1]);
        }

        UIManager.game.status.CloseTray();

        if (!Platform.isTvOS)
            _cancelButton.SetVisible(_registerIsCancelable);

        // The background starts fully transparent and fades to opaque over 0.5 seconds.
        _backgroundButton.image.color = new Color(0f, 0f, 0f, 0f);
        _backgroundButton.image.DOFade(1f, 0.5f);
        Config.SetSpriteColor(_handle, GameManager.game.player.idxColor);

        UIManager.game.input.RegisterClickTime();

        // Each mode shows its own tutorial step. On tvOS and standalone the slider's hover control
        // is selected for keyboard or gamepad input.
        if (GameManager.game.mode == GameControl.eMode.deploy)
        {
            if (Platform.isTvOS || Platform.isStandalone)
            {
                _slider.GetComponentInChildren<HoverNumberScroller>(true).Select();
                UIManager.game.tutorial.Show(Data.tutorial.tutorial_draft3_tvOS);
            }
            else
            {
                UIManager.game.tutorial.Show(Data.tutorial.tutorial_draft3);
            }
        }
        else if (GameManager.game.mode == GameControl.eMode.combat)
        {
            if (Platform.isTvOS || Platform.isStandalone)
            {
                _slider.GetComponentInChildren<HoverNumberScroller>(true).Select();
            }
            UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack14_deployTroops);
        }
        else if (GameManager.game.mode == GameControl.eMode.fortify)
        {
            if (Platform.isTvOS || Platform.isStandalone)
            {
                _slider.GetComponentInChildren<HoverNumberScroller>(true).Select();
                UIManager.game.tutorial.Show(Data.tutorial.tutorial_fortify4_tvOS);
            }
            else
            {
                UIManager.game.tutorial.Show(Data.tutorial.tutorial_fortify4);
            }
        }

    }

    /// <summary>
    /// Clear must stay last: the tvOS branch below still reads _registerCountries, which Clear
    /// empties.
    /// </summary>
    public void Close()
    {
        go.SetActive(false);
        SetupHoverNavigation(false);
        isPostponendAfterAnnoucement = false;
        UIManager.game.action.TriggerArrowsClear(true);
        _transferArrows.SetupArrowsHide();
        UIManager.game.input.RegisterClickTime();

        UIManager.overlay.title.Close();

        // The status tray reopens only when no tray is open and no announcements are queued.
        if (UIManager.game.currentTray == BaseTray.eTray.none && UIManager.game.announcement.countQueue == 0)
            UIManager.game.OpenTray(BaseTray.eTray.gameStatus);

        GameManager.game.cards.CheckForceTradeCards();

        if (GameManager.game.player.isDevice && GameManager.game.mode == GameControl.eMode.combat && GameManager.game.devicePlayer.countriesOwn.Length > 1)
            UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack15_attackAgain);
        
        if (Platform.isTvOS)
        {
            if (_registerCountries.Length > 0)
            {
                if (_registerCountries.Last() != null)
                {
                    UIManager.game.map.OnUpdateState();

                    // In combat a best country is clicked on the player's behalf, chaining into
                    // the next attack. When there is none, hover falls back to the country closest
                    // to the last registered one.
                    Country bestCountry = UIManager.game.input.GetBestCountryContinueAfterAttack(_registerCountries);
                    if (bestCountry != null)
                    {
                        UIManager.game.input.countryHover = bestCountry;
                        if (GameManager.game.mode == GameControl.eMode.combat)
                        {
                            UIManager.game.input.Clear();
                            UIManager.game.input.OnClickCountry(bestCountry, bestCountry.transform.position);
                        }
                    }
                    else
                    {
                        bestCountry = UIManager.game.input.GetClosestCountryWorld(_registerCountries.Last().transform.position);

                        if (bestCountry != null)
                        {
                            UIManager.game.input.Clear();
                            UIManager.game.input.countryHover = bestCountry;
                        }
                    }
                }
            }

            UIManager.game.footer.ShowFooter();
            UIManager.game.hoverManager.SetFocus(UIManager.game.GetComponentInChildren<HoverButtonGameMap>(),true);
        }

        Clear();
    }

    /// <summary>
    /// Closes only a pending, cancelable picker, including one that is postponed. The confirm
    /// callback is not invoked.
    /// </summary>
    public void CloseIfOptional()
    {
        if (_registerCopy != null && _registerIsCancelable && isOpen)
        {
            Close();
            UIManager.game.input.Clear();
            UIManager.game.OnUpdateState();
        }
    }

    /// <summary>
    /// Confirms with a default count: the maximum in deploy and the minimum otherwise. For example,
    /// deploy 1..5 gives 5 and fortify 0..7 gives 0. Passing false skips the isOpen check. The
    /// callback is nulled after use so it cannot fire twice.
    /// </summary>
    public void ForceClose(bool isOpenendBefore = true)
    {
        if (isOpen || !isOpenendBefore)
        {
            if (_registerOnConfirmUnits != null)
            {
                int units = _registerMin;
                if (GameManager.game.mode == GameControl.eMode.deploy)
                    units = _registerMax;
                OnDisplayUiUnits(units);
                _registerOnConfirmUnits.Invoke(units, _registerCountries,true);
                _registerOnConfirmUnits = null;
            }
        }
        Close();
    }

    public void ClickOK()
    {
        OnOKClick();
    }


    #region Intern

    /// <summary>
    /// On open, the handle and the help button navigate only to each other: up from the handle,
    /// down from help. On close, only the help button returns to automatic navigation; the handle's
    /// explicit navigation is left as it was.
    /// </summary>
    private void SetupHoverNavigation(bool isOpenState)
    {
        HoverNumberScroller hoverHandle = _handle.GetComponent<HoverNumberScroller>();
        HoverButton hoverHelp = UIManager.overlay.btnHelp;
        if (isOpenState)
        {
            Selectable[] howerControl = new[] { hoverHandle as Selectable, hoverHelp };
            foreach (Selectable sel in howerControl)
            {
                Navigation nav = sel.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnLeft = null;
                nav.selectOnRight = null;
                nav.selectOnUp = null;
                nav.selectOnDown = null;

                if (sel == hoverHandle)
                    nav.selectOnUp = hoverHelp;
                else if (sel == hoverHelp)
                    nav.selectOnDown = hoverHandle;

                sel.navigation = nav;
            }
        }
        else
        {
            Navigation nav = hoverHelp.navigation;
            nav.mode = Navigation.Mode.Automatic;
            hoverHelp.navigation = nav;
        }
    }

    private void OnDisplayUiUnits(int amount)
    {
        // Attack confirmations show no floating label.
        if (_registerCopy == Data.copy.ui_game_units_titleAttack)
            return;

        // One country shows "+n". Two countries show "-n" on the source and "+n" on the target.
        if (_registerCountries.Length == 1)
        {
            UIManager.game.action.TriggerLabel(true, _registerCountries[0].position, "+" + amount, GameManager.game.player.color);
        }
        else if (_registerCountries.Length == 2)
        {
            UIManager.game.action.TriggerLabel(true, _registerCountries[0].position, "-" + amount, GameManager.game.player.color);
            UIManager.game.action.TriggerLabel(true, _registerCountries[1].position, "+" + amount, GameManager.game.player.color);
        }
    }


    private void SetPosition(Vector2 pos)
    {
        rectTransform.anchoredPosition = pos;
    }

    private void OnOKClick()
    {
        // No null check is needed for the callback here: Open only activates the panel after
        // checking the callback, and Close clears it afterwards.
        if (_registerCountries == null)
            return;

        // Deploy and fortify hide the panel and clear input before the callback runs. Other titles
        // stay visible until Close.
        if (_registerCopy == Data.copy.ui_game_units_titleDeploy)
        {
            go.SetActive(false);
            UIManager.game.input.Clear();
            UIManager.game.map.OnUpdateState();
        }
        else if (_registerCopy == Data.copy.ui_game_units_titleFortify)
        {
            go.SetActive(false);
            UIManager.game.input.Clear();
        }

        // The slider value is rounded once for the label and once for the callback, so both
        // receive the same integer.
        OnDisplayUiUnits(Mathf.RoundToInt(_slider.SelectedValue));
        _registerOnConfirmUnits(Mathf.RoundToInt(_slider.SelectedValue), _registerCountries, false);

        // Deploy confirmations add the chosen count to each draft achievement.
        if (GameManager.game.mode == GameControl.eMode.deploy)
        {
            Data.achievements.a_draft250.IncrementAchievement(_slider.SelectedValue);
            Data.achievements.a_draft1000.IncrementAchievement(_slider.SelectedValue);
            Data.achievements.a_draft10000.IncrementAchievement(_slider.SelectedValue);
        }

        Data.audio.sfx_GameSliderSelect.Play();

        Close();
    }

    private void OnCancelClick()
    {
        // Cancelling is ignored when not allowed or while the camera is still tweening.
        if (_registerIsCancelable && !UIManager.game.camera.isTweening)
        {
            if (GameManager.game.mode == GameControl.eMode.deploy || GameManager.game.mode == GameControl.eMode.fortify)
            {
                go.SetActive(false);
                UIManager.game.input.Clear();
                UIManager.game.map.OnUpdateState();
            }

            Data.audio.sfx_GameSliderCancel.Play();

            Close();
        }
    }

    #endregion
}
