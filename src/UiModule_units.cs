/*
 * Runs the popup where the player chooses how many units to deploy, attack with or move. Register
 * stores the title, range, cancel flag, callback and countries. Open then confirms at once when
 * min equals max, defers itself while an announcement tray is showing, or shows the slider,
 * camera, arrows and tutorial. While the popup is open, Update previews the slider value on the
 * country labels. Close ends in Clear, which wipes the registration, so Register must run again
 * before the next Open.
 */
using UnityEngine;
using UnityEngine.UI;
using DataTypes;
using DG.Tweening;

public class UiModule_units : UiModule {

    /// <summary>
    /// countUnits is the chosen amount. autoExecuted is true when the value was not picked on the
    /// slider, which happens when min equals max or on a forced close.
    /// </summary>
    public delegate void DOnConfirmUnits(int countUnits,CmpCountry[] countries, bool autoExecuted);

    RectTransform rt;
    TMPro.TextMeshProUGUI txtValue;
    Button btnOk, btnCancel, btnBkg;
    NumberScroller slider;
    Image imgHandle;
    UiMapArrow[]arrowsTransfer;
    float timeOpen;
    DataTypes.Copy registerCopy;
    int registerMin, registerMax;
    DOnConfirmUnits registerOnConfirmUnits;
    public bool isPostponendAfterAnnoucement;
    bool registerIsCancelAble;
    /// <summary>
    /// SetArguments stores these and GetArguments returns them unchanged; nothing else in this
    /// module reads them.
    /// </summary>
    Player[] argsPlayers = new Player[0];

    int[] argsLosses = new int[0];

    public override void Update() {

        base.Update();
        if (UiManager.current.state != Ui.eState.game || GameManager.game == null) return;

        arrowsTransfer.Update();
        if (isOpen) {

            // With two countries, the first label loses the slider value and the second gains it.
            // For example, 10 and 3 units with the slider at 4 show 6 and 7. In deploy with one
            // country, that country gains the value.
            if ((GameManager.game.mode == GameControl.eMode.fortify || GameManager.game.mode == GameControl.eMode.combat) && registerCountries.Length == 2) {
                registerCountries[1].labelApp.units = registerCountries[1].units + slider.SelectedValue;
                registerCountries[0].labelApp.units = registerCountries[0].units - slider.SelectedValue;
            } 
            else if (GameManager.game.mode == GameControl.eMode.deploy && registerCountries.Length == 1) {
                registerCountries[0].labelApp.units = registerCountries[0].units + slider.SelectedValue;
            }
        }
    }

    public override void Init() {

        base.Init();
        // Pool of 20 arrows cloned from the quadAttack child; path pairs beyond 20 get no arrow.
        arrowsTransfer = UiMapArrow.Create(go.transform.Find("quadAttack").gameObject,0.5f, 20);

        rt = go.transform as RectTransform;
        rt.anchoredPosition = Vector2.zero;

        slider = Ui_BaseCore.Get<NumberScroller>(go, "unitsScroller");
        btnOk = Ui_BaseCore.Get<Button>(go, "unitsScroller/btnOk");
        btnCancel = Ui_BaseCore.Get<Button>(go, "unitsScroller/btnCancel");

        btnBkg = Ui_BaseCore.Get<Button>(go, "btnBkg");
        btnOk.onClick.AddListener(OnClickOk);
        btnCancel.onClick.AddListener(OnClickCancel);
        btnBkg.onClick.AddListener(OnClickCancel);
        imgHandle = Ui_BaseCore.Get<Image>(go, "unitsScroller/iconHandle");

    }

    public override void Enter() {

        // Entering only closes the module; the popup appears through Register followed by Open.
        Close();
    }

    public override void Exit() {

        base.Exit();
        Clear();
    }

    public void SetArguments(Player[] players, int[] losses) {

        argsLosses = losses;
        argsPlayers = players;
    }

    public void GetArguments(out Player[] players, out int[] losses) {

        players = argsPlayers;
        losses = argsLosses;
    }

    CmpCountry[] registerCountries = new CmpCountry[0];
    public CmpCountry[] countries {
        get { return registerCountries; }
    }

    /// <summary>
    /// Only stores the request; nothing is shown until Open.
    /// </summary>
    public void Register(Copy title, int min, int max, bool isCancelAble, DOnConfirmUnits OnConfirmUnits, params CmpCountry[] countries) {

        registerIsCancelAble = isCancelAble;
        registerCopy = title;
        registerMin = min;
        registerMax = max;
        registerOnConfirmUnits = OnConfirmUnits;
        registerCountries = countries;

    }

    public void Clear() {

        // Only two-country registrations clear the action selection.
        if (registerCountries.Length == 2) UiManager.game.action.TriggerSelectionClear();

        registerIsCancelAble = true;
        registerCopy = null;
        registerMin = 0;
        registerMax = 0;
        registerOnConfirmUnits = null;
        registerCountries = new CmpCountry[0];
    }
    public void Open() {

        // With no callback registered there is nothing to confirm, so Open does nothing.
        if (registerOnConfirmUnits == null) return;
        timeOpen = Time.time;
         
        if (registerCountries.Length == 2) {
            UiManager.game.action.TriggerArrowsClear(false);
        }

        // While the announcement tray is open the request is kept. Because registerCopy is still
        // set, isOpen keeps reporting true.
        if (UiManager.game.currentTray == Ui_BaseTray.eTray.gameAnnouncement) {

            Debug.Log("Annoucement is open, postpone this units popup till the annoucements are done");
            isPostponendAfterAnnoucement = true;
            return;
        }
        
        isPostponendAfterAnnoucement = false;
        UiManager.game.action.TriggerSelection(true, registerCountries);
        NetworkRisk.RefreshPlayers();
        Update();

        // When there is only one possible value, for example min=max=1, the callback fires at once
        // with autoExecuted true and the popup closes without showing.
        if (registerMin == registerMax) {
            
            Debug.Log("1.) GameUnits: Auto move 1 unit to country as there is nothing to choose from. " + registerCountries[0].units + ":" + registerCountries[0].name);
            OnDisplayUiUnits(registerMin);
            registerOnConfirmUnits(registerMin, registerCountries, true);
            UiManager.game.control.Clear();
            UiManager.game.OnUpdateState();
            Close();
            
        } else {
            UiManager.overlay.title.Open(true, registerCopy,registerMin,registerMax);
            slider.ResetSound();
            slider.MinValue = registerMin;
            // MaxValue is one above registerMax and the selection starts at registerMax. For
            // example, range 1..5 sets Min 1, Max 6 and selected 5.
            slider.MaxValue = registerMax + 1;
            slider.SelectedValue = registerMax;
            // The camera moves after 0.15 s, and the lambda reads registerCountries when it runs,
            // not when Open is called.
            DOVirtual.DelayedCall(0.15f, () => {
                UiManager.game.camera.Set(UiModule_camera.eType.attackPlan, registerCountries);
            });
            go.SetActive(true);
            UiManager.game.map.SetLabelVisibility(true);
            UiManager.game.map.OnUpdate();
            UiManager.game.status.CloseTray();

            if (registerCountries.Length == 2) {
                UiManager.game.action.TriggerArrowsFortify(true, true, registerCountries[0], registerCountries[1]);
                arrowsTransfer.SetupArrowsFortify(registerCountries[0], registerCountries[1]);
            }

            UiManager.game.status.CloseTray();
            btnCancel.gameObject.SetActive(registerIsCancelAble);
            btnBkg.image.color = new Color(0, 0, 0, 0);
            btnBkg.image.DOFade(1, 0.5f);
            imgHandle.sprite = Assets.Get<Sprite>("game_ring_needle_" + GameManager.game.player.idxColor);
            UiManager.game.control.RegisterClickTime();

            if (GameManager.game.mode == GameControl.eMode.deploy) UiManager.game.tutorial.Show(Data.tutorial.tutorial_draft3);
            else if (GameManager.game.mode == GameControl.eMode.combat) UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack14_deployTroops);
            else if (GameManager.game.mode == GameControl.eMode.fortify)UiManager.game.tutorial.Show(Data.tutorial.tutorial_fortify4);


        }
    }

    public void Hide() {

        go.SetActive(false);
        UiManager.overlay.title.Close();
        UiManager.game.action.TriggerArrowsClear(false);
        arrowsTransfer.SetupArrowsHide();

        // Hide keeps the registration. With a title still set, isOpen stays true and the popup
        // counts as postponed.
        if (registerCopy != null) {
            isPostponendAfterAnnoucement = true;
        }
    }
    /// <summary>
    /// When open, the handle and help button are linked up and down with explicit navigation only.
    /// The false branch returns only the help button to automatic navigation.
    /// </summary>
    void SetupHoverNavigation(bool isOpenState) {
        HoverNumberScroller handle = imgHandle.GetComponent<HoverNumberScroller>();
        HoverButton help = UiManager.overlay.btnHelp;
        
        if(isOpenState) {
            Selectable[] selectables = { handle,help };
            foreach (Selectable target in selectables) {
                Navigation nav = target.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnLeft = null;
                nav.selectOnRight = null;
                nav.selectOnUp = null;
                nav.selectOnDown = null;
                if (target == handle)          nav.selectOnUp = help;
                else if (target == help)   nav.selectOnDown = handle;
                target.navigation = nav;
            }
        }
        else { 
            Navigation helpNav = help.navigation;
            helpNav.mode = Navigation.Mode.Automatic;
            help.navigation = helpNav;
        }            
        

    }

    public void Close() {

        go.SetActive(false);
        SetupHoverNavigation(false);

        isPostponendAfterAnnoucement = false;
        UiManager.game.action.TriggerArrowsClear();
        arrowsTransfer.SetupArrowsHide();
        UiManager.game.control.RegisterClickTime();
        UiManager.overlay.title.Close();
        // The status tray reopens only when no tray is showing and no announcements are queued.
        if (UiManager.game.currentTray == Ui_BaseTray.eTray.none && UiManager.game.announcement.countQueue == 0)
            UiManager.game.OpenTray(Ui_BaseTray.eTray.gameStatus);

        GameManager.game.CheckForceTradeCards();

        if (GameManager.game.player.isDevice && GameManager.game.mode == GameControl.eMode.combat) {
            if (GameManager.game.playerDevice.countriesOwn.Length > 1)
                UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack15_attackAgain);
        }

        // Clear runs last, while registerCountries is still intact for its two-country check.
        Clear();
    }

	public void CloseIfOptional() {
	    // Only a registered, cancelable, open popup is closed here, and control and game state are
	    // then reset as well.
	    if (registerCopy != null && registerIsCancelAble && isOpen) {
			Close();
			UiManager.game.control.Clear();
			UiManager.game.OnUpdateState();
		}
	}

    /// <summary>
    /// When the popup is open, or isOpenendBefore is false, a pending callback is answered
    /// automatically with autoExecuted true. It uses max units in deploy and min otherwise. Close
    /// runs in every case.
    /// </summary>
    public void ForceClose(bool isOpenendBefore = true) {

        //forced by devices disjoin from players!
        if (isOpen || isOpenendBefore == false) {

            if (registerOnConfirmUnits!= null) {
                int value = registerMin;
                if(GameManager.game.mode == GameControl.eMode.deploy) {
                    value = registerMax;
                }
                OnDisplayUiUnits(value);
                registerOnConfirmUnits( value, registerCountries, true);
                // Nulled so the callback cannot fire a second time.
                registerOnConfirmUnits = null;
            }
        }
        
        Close();
    }

    /// <summary>
    /// True when the panel is visible or when a request waits for announcements; &amp;&amp; binds
    /// tighter than ||.
    /// </summary>
    public bool isOpen { get { return isPostponendAfterAnnoucement && registerCopy != null || go.activeSelf; } }

    public void ClickOK()
    {
        OnClickOk();
    }

    void OnClickOk() {

        if (registerCountries == null) return;

		// Deploy and fortify titles hide the panel and clear map control before the callback runs.
		// Other titles leave hiding to Close.
		if (registerCopy == Data.copy.ui_game_units_titleDeploy) {
			go.SetActive(false);
			UiManager.game.control.Clear();
			UiManager.game.map.OnUpdate();
		} else if (registerCopy == Data.copy.ui_game_units_titleFortify) {
            Debug.Log("++ !!! Clear selection !!!!");
            go.SetActive(false);
            UiManager.game.control.Clear();
        }

		// The label and the callback get the slider value rounded to the nearest int, while the
		// achievements get it unrounded.
		OnDisplayUiUnits(Mathf.RoundToInt(slider.SelectedValue));
        registerOnConfirmUnits( Mathf.RoundToInt(slider.SelectedValue), registerCountries,false);

        //objectives 
        if (GameManager.game.mode == GameControl.eMode.deploy) {
            Data.achievements.a_draft250.IncrementAchievement(slider.SelectedValue);
            Data.achievements.a_draft1000.IncrementAchievement(slider.SelectedValue);
            Data.achievements.a_draft10000.IncrementAchievement(slider.SelectedValue);
        }

        Data.audio.sfx_GameSliderSelect.Play();
        Close();
    }

	void OnDisplayUiUnits(int amount) {
        // Attack popups show no floating labels. One country gets "+amount"; two countries get
        // "-amount" at the source and "+amount" at the target.
        if(registerCopy == Data.copy.ui_game_units_titleAttack) return;
		
		if (registerCountries.Length == 1) {
			UiManager.game.action.TriggerLabel(true, registerCountries[0].position, "+" + amount, GameManager.game.player.color);
		} else if (registerCountries.Length == 2) {
			UiManager.game.action.TriggerLabel(true, registerCountries[0].position, "-" + amount, GameManager.game.player.color);
			UiManager.game.action.TriggerLabel(true, registerCountries[1].position, "+" + amount, GameManager.game.player.color);
		}
	}

    void OnClickCancel() {

        // Cancel is ignored when the popup is not cancelable or while the camera is tweening; the
        // background button also routes here.
        if (registerIsCancelAble && UiManager.game.camera.isTweening == false) {

            // Deploy and fortify also clear map control; combat only closes.
            if (GameManager.game.mode == GameControl.eMode.deploy || GameManager.game.mode == GameControl.eMode.fortify)
            {
				Debug.Log("Clear Control");
				go.SetActive(false);
				UiManager.game.control.Clear();
				UiManager.game.map.OnUpdate();
			}

            Data.audio.sfx_GameSliderCancel.Play();
            Close();
        }
    }

    void SetPosition(Vector2 pos) {

        rt.anchoredPosition = pos;
    }
}
