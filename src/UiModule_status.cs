/*
 * Shows the current player's status panel: name, avatar, card and troop counts, phase lights, and
 * the next and skip buttons on the button ring. OnUpdate is the refresh entry point. It bails out
 * while the panel is inactive or the announcement tray is open, otherwise repaints from
 * GameManager.game.player and the game mode, then calls OnUpdate_Tray for button-ring visibility
 * and OnUpdateTurnPopup for the turn banner. The Next button goes through OnClickNext, which may
 * ask for confirmation, and then OnConfirmNext advances the game. The phase highlight blinks
 * endlessly through BlinkLightOff and BlinkLightOn.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UiModule_status : UiModule
{
    private TMPro.TextMeshProUGUI txtMode;
    private TMPro.TextMeshProUGUI txtPlayerName;
    private TMPro.TextMeshProUGUI txtCardCount;
    /// <summary>
    /// One light per phase. SetLights and OnUpdate_Tray index it with (int)mode - 1.
    /// </summary>
    private Image[] imgLights = new Image[3];

    private RectTransform playerContainer;
    private Image imgPanelBkg;
    private Image aiPanelBkg;
    private Image imgButtonRing;
    private Image imgTroops;
    private TMPro.TextMeshProUGUI txtTroops;
    /// <summary>
    /// Seconds per fade, so one full blink cycle takes 2 × 0.5 = 1 second.
    /// </summary>
    private float lightBlinkTime = 0.5f;

    public CmpAvatarRing avatar;
    private Button btnNext;
    private Button btnSkip;
    /// <summary>
    /// Created once by SetNextButtonBounce, then paused and resumed rather than rebuilt.
    /// </summary>
    private Tweener btnNextBounce;
    private Tweener btnNextReset;
    private RectTransform btnNextRt;
    private RectTransform trHighlight;
    private Image imgHighlight;
    private CmpTicker phaseTicker;
    private TMPro.TextMeshProUGUI txtTurn;
    private RectTransform turnRt;
    /// <summary>
    /// Killed before each new banner tween so two tweens never drive turnRt at once.
    /// </summary>
    private Tweener turnTween;

    public override void Init()
    {
        playerContainer = Get<RectTransform>(go, "player");
        txtMode = Get<TMPro.TextMeshProUGUI>(go, "player/imgPanelFade/content/txtMode");
        txtPlayerName = Get<TMPro.TextMeshProUGUI>(go, "player/imgPanelBkg/txtName");
        txtCardCount = Get<TMPro.TextMeshProUGUI>(go, "player/imgCards/txtCount");

        imgLights[0] = Get<Image>(go, "player/imgPanelFade/content/imgLight0");
        imgLights[1] = Get<Image>(go, "player/imgPanelFade/content/imgLight1");
        imgLights[2] = Get<Image>(go, "player/imgPanelFade/content/imgLight2");

        imgPanelBkg = Get<Image>(go, "player/imgPanelBkg");
        aiPanelBkg = Get<Image>(go, "player/headRing/aiPanel");
        imgButtonRing = Get<Image>(go, "player/imgButtonRing");
        imgTroops = Get<Image>(go, "player/imgButtonRing/troops");
        txtTroops = Get<TMPro.TextMeshProUGUI>(go, "player/imgButtonRing/troops/txtTroops");
        avatar = Get<CmpAvatarRing>(go, "player/headRing");

        btnNext = Get<Button>(go, "player/imgButtonRing/btnNext");
        btnSkip = Get<Button>(go, "player/imgButtonRing/btnSkip");
        btnSkip.onClick.AddListener(OnClickSkip);
        btnNext.onClick.AddListener(OnClickNext);
        btnNextRt = Get<RectTransform>(btnNext.gameObject, "button/icon");

        trHighlight = Get<RectTransform>(go, "player/imgPanelFade/content/highlight");
        imgHighlight = trHighlight.GetComponent<Image>();
        // Starts the blink loop once. Each fade's OnComplete starts the opposite fade, so the loop
        // never ends.
        BlinkLightOff();

        phaseTicker = Get<CmpTicker>(go, "player/imgPanelFade");
        // The turn banner lives under go's parent, not under go, so it is looked up from the
        // parent object.
        txtTurn = Get<TMPro.TextMeshProUGUI>(go.transform.parent.gameObject, "imgPanelTurn/txtTurn");
        turnRt = txtTurn.transform.parent as RectTransform;
    }

    public void OnUpdate()
    {
        if (!go.activeSelf)
            return;

        if (UiManager.game.announcement.isTrayOpen)
            return;

        phaseTicker.SetText(Data.copy.ui_game_modes[(int)GameManager.game.mode]);
        txtPlayerName.text = GameManager.game.player.name;
        txtPlayerName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.player.idxColor));
        // A non-negative avatarIdx selects a built-in avatar. Otherwise the texture is fetched by
        // URL and applied in the callback.
        if (GameManager.game.player.avatarIdx > -1)
        {
            avatar.SetAvatar(GameManager.game.player);
        }
        else
        {
            Assets.GetAvatarTexture(GameManager.game.player.avatarUrl, tex => { avatar.SetAvatarImage(tex); });
        }
        avatar.SetColor(GameManager.game.player.idxColor);
        txtCardCount.text = GameManager.game.player.cards.Count.ToString();

        // Sprite names end in the player's colour index; for example, colour 2 loads
        // "game_panel_bkg_2".
        imgPanelBkg.sprite = Assets.Get<Sprite>("game_panel_bkg_" + GameManager.game.player.idxColor);
        aiPanelBkg.sprite = Assets.Get<Sprite>("game_circle_smal_" + GameManager.game.player.idxColor);
        imgButtonRing.sprite = Assets.Get<Sprite>("ring_ingame_large_" + GameManager.game.player.idxColor);
        imgTroops.sprite = PackManager.map.spriteTroops[GameManager.game.player.idxColor];
        imgHighlight.sprite = Assets.Get<Sprite>("game_status_light_" + GameManager.game.player.idxColor);

        aiPanelBkg.gameObject.SetActive(GameManager.game.player.isAi);
        // Outside combat the mode value minus one picks the light. Any result outside 0..2 matches
        // no light, so all three fade out.
        SetLights((int)GameManager.game.mode - 1);
        OnUpdate_Tray();
        OnUpdateTurnPopup();
    }

    private void OnUpdate_Tray()
    {
        bool isAi = GameManager.game.player.isAi;

        txtTroops.text = GameManager.game.player.Units.ToString();
        txtTroops.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.player.idxColor));
        if (GameManager.game.mode == GameControl.eMode.none)
        {
            trHighlight.gameObject.SetActive(false);
        }
        else
        {
            trHighlight.gameObject.SetActive(true);
            trHighlight.anchoredPosition = imgLights[(int)GameManager.game.mode - 1].rectTransform.anchoredPosition;
        }

        // The panel is 600 wide for the device player, and for AI players in local single or local
        // group games. It is 500 wide otherwise.
        if (GameManager.game.player.isDevice || (isAi && (Config.setupGameType == Config.eGameSetupType.localSingle || Config.setupGameType == Config.eGameSetupType.localGroup)))
            playerContainer.width(600);
        else
            playerContainer.width(500);

        // With mode none, next and skip are hidden, troops show, and the button ring appears only
        // for the device player.
        if (GameManager.game.mode == GameControl.eMode.none)
        {
            if (isAi)
            {
                btnNext.gameObject.SetActive(false);
                imgTroops.gameObject.SetActive(false);
            }

            btnNext.gameObject.SetActive(false);
            imgTroops.gameObject.SetActive(true);
            imgButtonRing.enabled = true;
            btnSkip.gameObject.SetActive(false);

            if (GameManager.game.player.isDevice)
            {
                imgButtonRing.gameObject.SetActive(true);
            }
            else
            {
                imgButtonRing.gameObject.SetActive(false);
            }
        }
        else
        {
            // On an AI turn, next and troops are hidden. The ring image and the skip
            // (fast-forward) button appear only in local games.
            if (isAi)
            {
                btnNext.gameObject.SetActive(false);
                imgTroops.gameObject.SetActive(false);
                imgButtonRing.gameObject.SetActive(true);
                if (Config.setupGameType == Config.eGameSetupType.localGroup || Config.setupGameType == Config.eGameSetupType.localSingle)
                {
                    imgButtonRing.enabled = true;
                    btnSkip.gameObject.SetActive(true);
                }
                else
                {
                    imgButtonRing.enabled = false;
                    btnSkip.gameObject.SetActive(false);
                }
            }
            else
            {
                btnSkip.gameObject.SetActive(false);
                imgButtonRing.enabled = true;
                // Next appears only for the device player with no units left to place. For
                // example, 0 units shows next and the attack-phase tutorial, while 3 units shows
                // the troop count "3" instead.
                if (GameManager.game.player.isDevice && GameManager.game.player.Units == 0)
                {
                    if (GameManager.game.player.isDevice)
                        UiManager.game.tutorial.Show(Data.tutorial.tutorial_attackPhase, null);
                    btnNext.gameObject.SetActive(true);
                    imgTroops.gameObject.SetActive(false);
                    imgButtonRing.gameObject.SetActive(true);
                }
                else
                {
                    btnNext.gameObject.SetActive(false);
                    if (GameManager.game.player.isDevice)
                    {
                        imgTroops.gameObject.SetActive(true);
                        txtTroops.text = GameManager.game.player.Units.ToString();
                        txtTroops.SetFontOutline(0.5f,UiColors.GetFontOutlineColor(GameManager.game.player.idxColor));
                        imgButtonRing.gameObject.SetActive(true);
                    }
                    else
                    {
                        imgButtonRing.gameObject.SetActive(false);
                    }
                }
            }
            // Bounce hints for the device player: in deploy, bounce once no units remain and fewer
            // than 5 cards are held; in combat, bounce when no map country is highlighted; in
            // fortify, never bounce.
            if (GameManager.game.player.isDevice)
            {
                if (GameManager.game.mode == GameControl.eMode.deploy)
                {
                    SetNextButtonBounce(GameManager.game.playerDevice.Units == 0 && GameManager.game.playerDevice.cards.Count < 5);
                }
                else if (GameManager.game.mode == GameControl.eMode.combat)
                {
                    // Counts highlighted countries across the whole map, not only the player's
                    // own.
                    int c = 0;
                    foreach (CmpCountry country in PackManager.map.countries)
                        if (country.highlighted)
                            c++;
                    SetNextButtonBounce(c == 0);
                }
                else if (GameManager.game.mode == GameControl.eMode.fortify)
                {
                    SetNextButtonBounce(false);
                }
            }
        }
    }

    /// <summary>
    /// Turning the bounce on kills any reset tween, then either builds the endless loop (icon from
    /// x -10 to 15 at y 3, loops -1) or resumes it. Turning it off pauses the loop and eases the
    /// icon to (3, 3) over 0.125 s.
    /// </summary>
    private void SetNextButtonBounce(bool on)
    {
        if (on)
        {
            if (btnNextReset != null)
                btnNextReset.Kill();

            if (btnNextBounce == null)
            {
                btnNextRt.anchoredPosition = new Vector2(-10, 3);
                btnNextBounce = btnNextRt.DOAnchorPos(new Vector2(15, 3), 
                    Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton, "x").SetLoops(-1);
            }
            else
                btnNextBounce.Play();
        }
        else
        {
            if (btnNextBounce != null)
                btnNextBounce.Pause();
            btnNextReset = btnNextRt.DOAnchorPos(Vector3.one * 3, 0.125f, true);
        }
    }

    /// <summary>
    /// Every light is re-skinned for the player's colour. The selected light becomes opaque only if
    /// it is below half alpha, and only then does the highlight jump to it, so repeated calls for
    /// the same phase leave it in place. All other lights go to alpha 0.
    /// </summary>
    private void SetLights(int idxMode)
    {
        for (int i = 0; i < 3; i++)
        {
            imgLights[i].sprite = Assets.Get<Sprite>("game_status_light_" + GameManager.game.player.idxColor);
            if (idxMode == i)
            {
                if (this.imgLights[i].color.a < 0.5f)
                {
                    this.imgLights[i].color = new Color(imgLights[i].color.r, imgLights[i].color.g, imgLights[i].color.b, 1f);
                    trHighlight.anchoredPosition = imgLights[i].GetComponent<RectTransform>().anchoredPosition;
                }
            }
            else
            {
                imgLights[i].color = new Color(imgLights[i].color.r, imgLights[i].color.g, imgLights[i].color.b, 0);
            }
        }
    }

    /// <summary>
    /// Does nothing while inactive. If the units tray is open, this tray closes instead of opening.
    /// </summary>
    public override void OnOpenTray()
    {
        if (!go.activeSelf)
            return;

        if (UiManager.game.units.isOpen)
        {
            CloseTray();
            return;
        }

        base.OnOpenTray();

        UiManager.game.OnUpdateState();

        OnUpdateTurnPopup();
    }

    private void OnUpdateTurnPopup()
    {
        if (GameManager.game != null)
        {
            if (GameManager.game.player.isDevice)
                txtTurn.text = Data.copy.ui_game_yourTurn.copy;
            else
                txtTurn.text = Data.copy.ui_game_opponentTurn.copy;
        }
        // In local group games the banner slides to y 150 over the trayClose duration. Elsewhere
        // it slides to the origin over the trayOpen duration. Both use the trayOpen y curve.
        if (turnTween != null)
            turnTween.Kill();
        
        if (Config.setupGameType == Config.eGameSetupType.localGroup)
        {
            turnTween = turnRt.DOAnchorPos(new Vector2(0, 150), Data.ani.trayClose.duration).SetCurve(Data.ani.trayOpen, "y");
        }
        else
        {
            turnTween = turnRt.DOAnchorPos(Vector2.zero, Data.ani.trayOpen.duration).SetCurve(Data.ani.trayOpen, "y");
        }
    }

    public void Hide()
    {
        go.SetActive(false);
    }

    public override void OnCloseTray()
    {
        base.OnCloseTray();

        if (turnTween != null)
            turnTween.Kill();
    }

    /// <summary>
    /// Counts the current player's owned countries that are highlighted. For example, in combat
    /// with confirmEndPhase on and 2 such countries, a confirmation popup opens. With 0 highlighted
    /// countries, or the setting off, the phase ends at once.
    /// </summary>
    void OnClickNext()
    {
        int nrAttackable = 0;
        foreach (CmpCountry c in GameManager.game.player.countriesOwn)
            if (c.highlighted)
                nrAttackable++;

        if (Settings.confirmEndPhase && GameManager.game.mode == GameControl.eMode.combat && nrAttackable > 0)
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, OnConfirmNext, Data.copy.popup_gameConfirmNextPhaseFromAttack, Data.copy.popup_nextPhaseSettings.copy);
        else if (Settings.confirmEndPhase && GameManager.game.mode == GameControl.eMode.fortify && nrAttackable > 0)
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, OnConfirmNext, Data.copy.popup_gameConfirmNextPhaseFromFortify, Data.copy.popup_nextPhaseSettings.copy);
        else
            OnConfirmNext(UiModule_popup.eResponse.confirm);
    }

    /// <summary>
    /// The phase advances only on confirm, only on the device player's own turn, only with the
    /// units tray closed, and never in mode none, which shows an error popup instead.
    /// </summary>
    void OnConfirmNext(UiModule_popup.eResponse response)
    {
        if (response != UiModule_popup.eResponse.confirm)
            return;

        if (GameManager.game.player != GameManager.game.playerDevice)
            return;

        if (UiManager.game.units.isOpen)
        {
            Debug.LogWarning("You need to confirm the units to move first");
            return;
        }

        if (GameManager.game.mode == GameControl.eMode.none)
        {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameClaimSkip);
            return;
        }

        Data.audio.sfx_GameNextButton.Play();
        // Control state is cleared before Next changes the phase, and the UI is refreshed
        // afterwards so it reflects the new mode.
        UiManager.game.control.Clear();
        GameManager.game.Next(false);
        UiManager.game.OnUpdateState();
    }

    void OnClickSkip()
    {
        // Skip acts only while the current player is an AI, switching the game into fast forward.
        if (GameManager.game.player.isAi)
        {
            GameManager.game.EnterFastForward();
            Data.audio.sfx_GameFastForward.Play();
        }
    }

    void BlinkLightOff()
    {
        imgHighlight.DOFade(0, lightBlinkTime).OnComplete(BlinkLightOn);
    }

    void BlinkLightOn()
    {
        imgHighlight.DOFade(1,lightBlinkTime).OnComplete(BlinkLightOff);
    }
}
