/*
 * Drives the attack tray, the panel where a player picks a dice mode and launches an attack
 * between the two selected countries. Selection state is read live from UIManager.game.input: the
 * first selected country is the attacker and the second the defender, and every derived value
 * follows from their unit counts. The usual order is StartBattle to set up sides, camera and
 * starting mode, then OnOpenTray to show the tray, then OnAttackClick to run either a blitz or a
 * single dice roll. A successful roll calls OnConfirmUnitsIfWin to move units. OnAttackFinished
 * then reopens the units panel or moves the selection on. The `lastCoroutine` field holds the
 * delayed finish, and closing, exiting or forcing the tray shut stops it.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameAttackTray : BaseModule
{
    /// <summary>
    /// Blitz is 0 and the dice modes are 1 to 3, so casting a non-blitz mode to int gives its dice
    /// count.
    /// </summary>
    public enum eDiceMode
    {
        blitz,
        dice1x,
        dice2x,
        dice3x
    }

    /// <summary>
    /// Set by StartBattle from the camera. It decides which attackPlayers slot, 0 or 1, shows the
    /// attacker.
    /// </summary>
    public bool isAttackerLeft;

    private eDiceMode _diceMode;

    /// <summary>
    /// Time.time of the last accepted attack click. isAttacking compares against it.
    /// </summary>
    private float _lastTimeOnClickAttack;

    private float _arrowsInitialHeight;

    private bool _diceHidden;

    /// <summary>
    /// Pending IOnAttackFinished coroutine. It is stopped and nulled on close, exit and ForceClose
    /// so a late finish cannot run after the tray is gone.
    /// </summary>
    public IEnumerator lastCoroutine;

    private RectTransform _container;

    private Button _nextButton;

    private Button _previousButton;

    private Button _attackButton;

    private Tweener _nextBounceTween;

    private Tweener _prevBounceTween;

    private HoverAttackDiceSelect _attackDiceSelect;

    private TextMeshProUGUI _modeLabel;

    private RectTransform _splashRect;

    private GameAttackTrayDice _dices;

    /// <summary>
    /// Attacker and defender remembered on tvOS when the tray opens. OnCloseTray uses them to put
    /// the hover back on a device player's country.
    /// </summary>
    private Country[] _lastCountriesBattle;

    private Country _lastCountryAttack;

    private Country _lastCountryDefense;

    private Player _lastPlayerDefense;

    public GameAttackTrayDice dices => _dices;

    public RectTransform splashRect => _splashRect;

    public bool diceHidden => _diceHidden;

    public eDiceMode diceMode => _diceMode;

    /// <summary>
    /// Counts as attacking while the dice sequence runs, and for 2.2 seconds after a click to cover
    /// the gap before the sequence starts.
    /// </summary>
    public bool isAttacking
    {
        get
        {
            if (UIManager.game.attackDices.isInSequence)
            {
                return true;
            }
            if (Time.time - _lastTimeOnClickAttack <= 2.2f)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Dice the attacker would roll now. Example: with 3 units the cap is 2, so dice3x gives 2 and
    /// blitz also gives min(3, 2) = 2. Returns 0 unless exactly two countries are selected.
    /// </summary>
    public int currentDiceCount
    {
        get
        {
            if (UIManager.game.input.selectionCount == 2)
            {
                int units = UIManager.game.input.selectedCountries[0].units;
                if (_diceMode != 0)
                {
                    return Mathf.Min(units - 1, (int)_diceMode);
                }
                return Mathf.Min(3, units - 1);
            }
            return 0;
        }
    }

    private Country countryAttacker
    {
        get
        {
            if (UIManager.game.input.selectionCount == 2)
            {
                return UIManager.game.input.selectedCountries[0];
            }
            return null;
        }
    }

    private Country countryDefendent
    {
        get
        {
            if (UIManager.game.input.selectionCount == 2)
            {
                return UIManager.game.input.selectedCountries[1];
            }
            return null;
        }
    }

    /// <summary>
    /// Modes are listed in cycling order and end with the largest dice count. ValidateDiceMode
    /// relies on that order when it falls back to the last entry. With maxDiceAttack at 0 or below,
    /// the one-element array holds the default value, which is blitz.
    /// </summary>
    private eDiceMode[] diceModesAvailable
    {
        get
        {
            if (maxDiceAttack == 3)
            {
                return new eDiceMode[4]
                {
                    eDiceMode.blitz,
                    eDiceMode.dice1x,
                    eDiceMode.dice2x,
                    eDiceMode.dice3x
                };
            }
            if (maxDiceAttack == 2)
            {
                return new eDiceMode[3]
                {
                    eDiceMode.blitz,
                    eDiceMode.dice1x,
                    eDiceMode.dice2x
                };
            }
            if (maxDiceAttack == 1)
            {
                return new eDiceMode[2]
                {
                    eDiceMode.blitz,
                    eDiceMode.dice1x
                };
            }
            return new eDiceMode[1];
        }
    }

    /// <summary>
    /// An attacker must leave one unit behind, so 4 or more units allow 3 dice, 2 units allow 1,
    /// and 1 unit gives 0.
    /// </summary>
    private int maxDiceAttack
    {
        get
        {
            if (countryAttacker != null)
            {
                return Mathf.Min(3, countryAttacker.units - 1);
            }
            return 0;
        }
    }

    /// <summary>
    /// A defender may roll up to 2 dice, one per unit, with no unit kept back.
    /// </summary>
    private int maxDiceDefend
    {
        get
        {
            if (countryDefendent != null)
            {
                return Mathf.Min(2, countryDefendent.units);
            }
            return 0;
        }
    }

    /// <summary>
    /// Looks up the child objects by path under `go`, then creates the dice helper and wires the
    /// buttons.
    /// </summary>
    public override void Init()
    {
        _lastCountriesBattle = new Country[0];
        _container = Get<RectTransform>(go, "container");
        _modeLabel = Get<TextMeshProUGUI>(go, "container/txtMode");
        _nextButton = Get<Button>(go, "container/hoverSelect/btnNext");
        _previousButton = Get<Button>(go, "container/hoverSelect/btnPrevious");
        _attackButton = Get<Button>(go, "container/hoverSelect/btnAttack");
        _splashRect = (RectTransform)go.transform.Find("container/splash");
        _dices = new GameAttackTrayDice();
        _dices.Initialize(this);
        _nextButton.onClick.AddListener(delegate
        {
            // Using an arrow pushes the tip counter straight to 10, so OnOpenTray never shows the
            // dice-arrow tooltip afterwards.
            if (Settings.diceArrowTipCounter < 10)
            {
                Settings.diceArrowTipCounter = 10;
            }
            OnModeClick(true);
        });
        _previousButton.onClick.AddListener(delegate
        {
            if (Settings.diceArrowTipCounter < 10)
            {
                Settings.diceArrowTipCounter = 10;
            }
            OnModeClick(false);
        });
        _attackButton.onClick.AddListener(OnAttackClick);
        _attackDiceSelect = Get<HoverAttackDiceSelect>(go, "container/hoverSelect");
    }

    /// <summary>
    /// Slides the container back to the origin. `_diceHidden` clears only when the slide completes,
    /// while HideTray sets it at once before sliding 750 units down.
    /// </summary>
    public void ShowTray(float delay = 0f)
    {
        _container.DOAnchorPos(new Vector2(0f, 0f), 0.25f).SetDelay(delay).OnComplete(delegate
        {
            _diceHidden = false;
        });
    }

    public void HideTray()
    {
        _diceHidden = true;
        _container.DOAnchorPos(new Vector2(0f, -750f), 0.25f);
    }

    /// <summary>
    /// Re-checks the dice mode only while this tray is the current one, because unit counts may
    /// have changed.
    /// </summary>
    public void OnUpdateState()
    {
        if (UIManager.game.currentTray == BaseTray.eTray.gameAttackTray)
        {
            ValidateDiceMode();
        }
    }

    /// <summary>
    /// CheckIfCloseTray can close the tray straight away, so nothing below runs for an invalid
    /// selection.
    /// </summary>
    public override void OnOpenTray()
    {
        base.OnOpenTray();
        if (CheckIfCloseTray())
        {
            return;
        }
        ShowTray();
        // Counts tray openings until the tip has been handled. On the fifth opening the counter
        // jumps to 10 and the platform-specific tooltip opens after 0.5 seconds.
        if (Settings.diceArrowTipCounter < 10)
        {
            Settings.diceArrowTipCounter++;
            if (Settings.diceArrowTipCounter == 5)
            {
                Settings.diceArrowTipCounter = 10;
                if (Platform.isTvOS)
                {
                    DOVirtual.DelayedCall(0.5f, delegate
                    {
                        UIManager.overlay.tooltip.Open(Get<RectTransform>(go, "container"), Data.tooltip.tip_diceArrows_TVOS);
                    });
                }
                else
                {
                    DOVirtual.DelayedCall(0.5f, delegate
                    {
                        UIManager.overlay.tooltip.Open(Get<RectTransform>(go, "container"), Data.tooltip.tip_diceArrows);
                    });
                }
            }
        }
        if (countryAttacker != null && countryDefendent != null)
        {
            UIManager.game.camera.Set(GameCamera.eType.attackBattle, new Country[2] { countryAttacker, countryDefendent });
            ValidateDiceMode();
        }
        else
        {
            // The selection lacks an attacker or defender, so it is dropped and the tray closes
            // without showing the battle UI.
            UIManager.game.input.Clear();
            CloseTray();
            return;
        }
        UIManager.game.footer.HideFooter();
        UIManager.game.attackPlayers.Show();
        SetArrowBounce(on: true);
        if (Platform.isTvOS)
        {
            UIManager.game.hoverManager.SetFocus(_attackDiceSelect);
            // Kept so OnCloseTray can restore hover on tvOS.
            _lastCountriesBattle = new Country[2] { countryAttacker, countryDefendent };
        }
    }

    public override void OnCloseTray()
    {
        base.OnCloseTray();
        // Stops a pending finish so it cannot reopen UI after the tray has closed.
        if (lastCoroutine != null)
        {
            Main.CoroutineStop(lastCoroutine);
            lastCoroutine = null;
        }
        UIManager.game.attackDices.Hide();
        // The footer comes back except on tvOS while the units panel is open.
        if (!Platform.isTvOS || !UIManager.game.units.isOpen)
        {
            UIManager.game.footer.ShowFooter();
        }
        // When the hovered country does not belong to a device player, the hover moves to the
        // first remembered battle country that does. If none matches, the hover is left as is.
        if (Platform.isTvOS && !UIManager.game.input.countryHover.player.isDevice)
        {
            Country[] lastCountriesBattle = _lastCountriesBattle;
            foreach (Country country in lastCountriesBattle)
            {
                if (country != null && country.player.isDevice)
                {
                    UIManager.game.input.countryHover = country;
                    break;
                }
            }
        }
        // The player panels stay up while the attack dice are still shown.
        if (!UIManager.game.attackDices.isOpen)
        {
            UIManager.game.attackPlayers.Hide();
        }
        SetArrowBounce(on: false);
    }

    public override void Exit()
    {
        base.Exit();
        if (lastCoroutine != null)
        {
            Main.CoroutineStop(lastCoroutine);
            lastCoroutine = null;
        }
        UIManager.game.input.Clear();
    }

    public override void Update()
    {
        base.Update();
        UIManager.game.attackPlayers.Update();
        _dices.UpdateDice();
    }

    /// <summary>
    /// The first call with on=true builds two endless tweens moving the arrows from ±200 to ±225
    /// along the animation curve. Later calls only play or pause them. A call with on=false before
    /// any tweens exist does nothing.
    /// </summary>
    public void SetArrowBounce(bool on)
    {
        if (_nextBounceTween == null)
        {
            if (on)
            {
                _nextButton.transform.localPosition = new Vector3(200f, _nextButton.transform.localPosition.y, _nextButton.transform.localPosition.z);
                _nextBounceTween = _nextButton.transform.DOLocalMoveX(225f, Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton).SetLoops(-1);
                _previousButton.transform.localPosition = new Vector3(-200f, _previousButton.transform.localPosition.y, _previousButton.transform.localPosition.z);
                _prevBounceTween = _previousButton.transform.DOLocalMoveX(-225f, Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton).SetLoops(-1);
            }
        }
        else if (on)
        {
            _nextBounceTween.Play();
            _prevBounceTween.Play();
        }
        else
        {
            _nextBounceTween.Pause();
            _prevBounceTween.Pause();
        }
    }

    /// <summary>
    /// While results are being processed the tray closes directly. Otherwise it acts only when this
    /// tray is current, going to no tray if the units panel is open and closing itself if not.
    /// </summary>
    public void ForceClose()
    {
        if (GameManager.isProcessingResults)
        {
            CloseTray();
        }
        else if (UIManager.game.currentTray == BaseTray.eTray.gameAttackTray)
        {
            if (lastCoroutine != null)
            {
                Main.CoroutineStop(lastCoroutine);
                lastCoroutine = null;
            }
            if (UIManager.game.units.isOpen)
            {
                UIManager.game.OpenTray(BaseTray.eTray.none);
            }
            else
            {
                CloseTray();
            }
        }
    }

    /// <summary>
    /// Returns true when the tray should not stay open, and closes it if it is current. An open
    /// units panel always keeps it. Otherwise it closes when the attacker has one unit or fewer,
    /// when both countries share an owner, or when no dice are possible.
    /// </summary>
    public bool CheckIfCloseTray()
    {
        bool flag = false;
        if (UIManager.game.units.isOpen)
        {
            flag = false;
        }
        else if (countryAttacker != null && countryDefendent != null)
        {
            if (countryAttacker.units <= 1 || countryAttacker.player == countryDefendent.player || maxDiceAttack == 0)
            {
                flag = true;
            }
        }
        else
        {
            flag = true;
        }
        if (flag)
        {
            if (UIManager.game.currentTray == BaseTray.eTray.gameAttackTray)
            {
                UIManager.game.CloseTray(BaseTray.eTray.none);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing unless exactly two countries are selected. The attacker's player is captured
    /// first so the arrow colours below use the attacker's colour.
    /// </summary>
    public void StartBattle()
    {
        if (UIManager.game.input.selectionCount != 2)
        {
            return;
        }
        Player player = countryAttacker.player;
        UIManager.game.map.OnUpdateState();
        isAttackerLeft = UIManager.game.camera.IsAttackerLeft(countryAttacker.position, countryDefendent.position);
        if (isAttackerLeft)
        {
            UIManager.game.attackPlayers.SetupPlayer(0, countryAttacker);
            UIManager.game.attackPlayers.SetupPlayer(1, countryDefendent);
        }
        else
        {
            UIManager.game.attackPlayers.SetupPlayer(0, countryDefendent);
            UIManager.game.attackPlayers.SetupPlayer(1, countryAttacker);
        }
        Data.audio.sfx_GameBattleBeginZoom.Play();
        UIManager.game.camera.Set(GameCamera.eType.attackBattle, new Country[2] { countryAttacker, countryDefendent });
        // Asks for three dice, and ValidateDiceMode lowers that to the best available. Example:
        // with 3 attacker units the modes are blitz, 1x and 2x, so dice3x is missing and dice2x,
        // the last entry, is chosen.
        ValidateDiceMode(eDiceMode.dice3x);
        Config.SetSpriteColor(_nextButton.image, player.idxColor);
        Config.SetSpriteColor(_previousButton.image, player.idxColor);
        _arrowsInitialHeight = _nextButton.transform.localPosition.y;
    }

    public void ClickAttack()
    {
        OnAttackClick();
    }

    public void ClickMode(bool isNext)
    {
        OnModeClick(isNext);
    }

    public void AttackFinished(Player playerAttacked)
    {
        OnAttackFinished(playerAttacked);
    }

    /// <summary>
    /// A blitz preference stored on the player takes priority over the tray's own current mode.
    /// </summary>
    private void ValidateDiceMode()
    {
        if (GameManager.game.player.isBlitzMode)
        {
            ValidateDiceMode(eDiceMode.blitz);
        }
        else
        {
            ValidateDiceMode(_diceMode);
        }
    }

    /// <summary>
    /// Sets the mode, updates the blitz label and sets the figure and dice counts. It needs both
    /// countries and returns without change if either is missing.
    /// </summary>
    private void ValidateDiceMode(eDiceMode setMode)
    {
        if (!(countryAttacker != null) || !(countryDefendent != null))
        {
            return;
        }
        eDiceMode[] array = diceModesAvailable;
        if (array.Contains(setMode))
        {
            _diceMode = setMode;
        }
        else
        {
            _diceMode = array[array.Length - 1];
        }
        // The blitz label fades in while rising from -40 to 0. Any other mode fades it out and
        // moves it back down to -40.
        if (_diceMode == eDiceMode.blitz)
        {
            _modeLabel.text = Data.copy.ui_game_attack_diceModeBlitz.copy;
            _modeLabel.rectTransform.anchoredPosition = Vector2.up * -40f;
            _modeLabel.DOFade(1f, Data.ani.gameBattleBlitzCopyIn.duration).SetCurve(Data.ani.gameBattleBlitzCopyIn, "alpha");
            _modeLabel.rectTransform.DOAnchorPos(Vector2.up * 0f, Data.ani.gameBattleBlitzCopyIn.duration).SetCurve(Data.ani.gameBattleBlitzCopyIn, "y");
        }
        else
        {
            _modeLabel.DOFade(0f, Data.ani.gameBattleBlitzCopyOut.duration).SetCurve(Data.ani.gameBattleBlitzCopyOut, "alpha");
            _modeLabel.rectTransform.DOAnchorPos(Vector2.up * -40f, Data.ani.gameBattleBlitzCopyOut.duration).SetCurve(Data.ani.gameBattleBlitzCopyOut, "y");
        }
        // Blitz shows the full possible dice count and may trigger the blitz tutorial. The other
        // modes show their own dice count.
        if (_diceMode == eDiceMode.blitz)
        {
            UIManager.game.attackPlayers.SetupFigures(maxDiceAttack, maxDiceDefend);
            _dices.SetDiceCount(maxDiceAttack, isBlitz: true);
            if (maxDiceAttack > 0)
            {
                UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack10_blitz);
            }
        }
        else
        {
            UIManager.game.attackPlayers.SetupFigures((int)_diceMode, maxDiceDefend);
            _dices.SetDiceCount((int)_diceMode);
        }
    }

    /// <summary>
    /// Replaces the whole selection with this one country and marks it selected and highlighted.
    /// </summary>
    private void SelectCountryAfterAttack(Country country)
    {
        (UIManager.game.input.selectedCountries = new Country[1] { country }.ToList())[0].selected = true;
        country.highlighted = true;
        if (Platform.isTvOS)
        {
            UIManager.game.input.countryHover = country;
            UIManager.game.GetComponentInChildren<HoverButtonGameMap>().enabled = true;
        }
    }

    /// <summary>
    /// Every defeat counts toward both general counters, plus either the AI or the human counter
    /// depending on who was beaten.
    /// </summary>
    private void DefeatAchievements(Player playerAttacked)
    {
        Data.achievements.a_defeat25.IncrementAchievement();
        Data.achievements.a_defeat50.IncrementAchievement();
        if (playerAttacked.isAi)
        {
            Data.achievements.a_defeat100ai.IncrementAchievement();
        }
        else
        {
            Data.achievements.a_defeat100human.IncrementAchievement();
        }
    }

    /// <summary>
    /// Callback handed to GameManager Blitz and Attack. It moves countUnits from countries[0] to
    /// countries[1] and overwrites the defender's count. Example: 5 attacking units and countUnits
    /// 3 leave 2 behind and put 3 in the defender's country.
    /// </summary>
    private void OnConfirmUnitsIfWin(int countUnits, Country[] countries, bool isAutoExecute)
    {
        countries[1].units = countUnits;
        countries[0].units -= countUnits;
        if (countries[0].player == countries[1].player)
        {
            UIManager.game.input.Clear();
        }
        // When not auto-executed, the units panel is hidden and the selection moves to the best
        // continuation among the last defence and attack countries, then the attack UI closes and
        // state refreshes.
        if (!isAutoExecute)
        {
            UIManager.game.units.go.SetActive(value: false);
            UIManager.game.input.Clear();
            Country bestCountryContinueAfterAttack = UIManager.game.input.GetBestCountryContinueAfterAttack(new Country[2] { _lastCountryDefense, _lastCountryAttack });
            if (bestCountryContinueAfterAttack != null)
            {
                SelectCountryAfterAttack(bestCountryContinueAfterAttack);
            }
            UIManager.game.CloseAllAttackUi();
            UIManager.game.OnUpdateState();
            UIManager.game.map.OnUpdateState();
        }
        // Reports the attack over the network using the players and unit counts held by the units
        // panel.
        UIManager.game.units.GetArguments(out Player[] players, out int[] units);
        NetworkRisk.Attack(countries[0], countries[1], players[0], players[1], units[0], units[1]);
        NetworkRisk.RefreshState();
    }

    /// <summary>
    /// Cycles through the available modes with wrap-around. Example: with 3 modes at index 0, going
    /// back gives (0 - 1 + 3) % 3 = 2. The chosen blitz state is stored on the player. If the
    /// current mode is no longer available, the mode is just re-validated.
    /// </summary>
    private void OnModeClick(bool isNext)
    {
        eDiceMode[] array = diceModesAvailable;
        if (array.Contains(_diceMode))
        {
            int num = System.Array.IndexOf(array, _diceMode);
            if (isNext)
            {
                ValidateDiceMode(array[(num + 1) % array.Length]);
                GameManager.game.player.isBlitzMode = _diceMode == eDiceMode.blitz;
            }
            else
            {
                ValidateDiceMode(array[(num - 1 + array.Length) % array.Length]);
                GameManager.game.player.isBlitzMode = _diceMode == eDiceMode.blitz;
            }
            if (GameManager.game.player.isBlitzMode)
            {
                Data.audio.sfx_GameSelectBlitz.Play();
            }
            else
            {
                Data.audio.sfx_GameBattleDiceToggle.Play();
            }
        }
        else
        {
            ValidateDiceMode();
        }
        UIManager.game.attackPlayers.UpdatePlayers();
    }

    /// <summary>
    /// Ignores the click if either country or owner is missing, if dice or the units panel are
    /// already up, if the attacker has one unit or fewer, or if the defender has none.
    /// </summary>
    private void OnAttackClick()
    {
        if (countryAttacker == null || countryDefendent == null || countryAttacker.player == null || countryDefendent.player == null || UIManager.game.attackDices.isOpen || UIManager.game.attackDices.isInSequence || UIManager.game.units.isOpen || countryAttacker.units <= 1 || countryDefendent.units == 0)
        {
            return;
        }
        // The countries and defender are saved now because the live selection may change or be
        // cleared during the attack.
        _lastCountryAttack = countryAttacker;
        _lastCountryDefense = countryDefendent;
        _lastPlayerDefense = countryDefendent.player;
        _lastTimeOnClickAttack = Time.time;
        if (_diceMode == eDiceMode.blitz)
        {
            // Blitz flow: an explosion at the midpoint between the two countries, then
            // GameManager.game.Blitz with OnConfirmUnitsIfWin as its callback.
            Country.activeCountries = new Country[2] { countryAttacker, countryDefendent };
            Vector3 position = countryAttacker.position;
            Vector3 position2 = countryDefendent.position;
            UIManager.game.action.TriggerExplosion(isMaster: true, Vector3.Lerp(position, position2, 0.5f), Color.white, isBig: true);
            Data.audio.sfx_GameBattleDiceBlitz.Play();
            if (GameManager.game.Blitz(countryAttacker, countryDefendent, OnConfirmUnitsIfWin))
            {
                NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
                if (GameManager.CheckGameOver())
                {
                    return;
                }
                // Which avatar wins depends on whether the attacker has any spare units left.
                if (countryAttacker.units <= 1)
                {
                    UIManager.game.PlayCharacter(countryAttacker.player, DAvatar.AvatarAnimationType.lose);
                    UIManager.game.PlayCharacter(_lastPlayerDefense, DAvatar.AvatarAnimationType.victory);
                }
                else
                {
                    UIManager.game.PlayCharacter(countryAttacker.player, DAvatar.AvatarAnimationType.victory);
                    UIManager.game.PlayCharacter(_lastPlayerDefense, DAvatar.AvatarAnimationType.lose);
                }
                // When both countries now share an owner, the defender country takes the
                // attacker's colour. The figures then drop from the attacker's count with 0
                // defenders to at least 1 attacker and 1 defender after 0.25 seconds.
                if (countryDefendent.player == countryAttacker.player)
                {
                    _lastCountryDefense.ColourBleed(_lastCountryAttack, _lastCountryAttack.player.color);
                    int attackerCount = Mathf.Min(3, countryAttacker.units - 1);
                    UIManager.game.attackPlayers.SetupFigures(attackerCount, 0);
                    DOVirtual.DelayedCall(0.25f, delegate
                    {
                        UIManager.game.attackPlayers.SetupFigures(Mathf.Max(1, attackerCount - 1), 1);
                    });
                }
                if (lastCoroutine != null)
                {
                    Main.CoroutineStop(lastCoroutine);
                }
                // In the tutorial, on a device player's first won battle, the finish coroutine is
                // passed as the tutorial's callback. The tutorial delay is set to 1 around the
                // Show call and restored right after it.
                if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack13_battleWon.HasBeenSeen && countryAttacker.units > 1 && countryAttacker.player.isDevice)
                {
                    float tutorialDelay = Data.tutorial.tutorial_attack13_battleWon.delay;
                    Data.tutorial.tutorial_attack13_battleWon.delay = 1f;
                    UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack13_battleWon, delegate
                    {
                        lastCoroutine = IOnAttackFinished(_lastPlayerDefense, Data.ani.gameAttackCountryBleed.duration);
                        Main.CoroutineStart(lastCoroutine);
                    });
                    Data.tutorial.tutorial_attack13_battleWon.delay = tutorialDelay;
                }
                else
                {
                    // The finish waits for the country colour-bleed animation to last its full
                    // duration.
                    lastCoroutine = IOnAttackFinished(_lastPlayerDefense, Data.ani.gameAttackCountryBleed.duration);
                    Main.CoroutineStart(lastCoroutine);
                }
            }
            else
            {
                // If Blitz returns false, state is refreshed and the attack finishes at once with
                // no wait.
                NetworkRisk.RefreshState();
                OnAttackFinished(_lastPlayerDefense);
                if (Platform.isTvOS)
                {
                    UIManager.game.input.countryHover = countryAttacker;
                }
            }
            return;
        }
        // Re-validated before rolling because unit counts may have changed since the mode was
        // picked.
        ValidateDiceMode();
        Player player = countryDefendent.player;
        if (_diceMode == eDiceMode.dice1x)
        {
            Data.audio.sfx_GameBattleDice1.Play();
            if (GameManager.game.Attack(countryAttacker, countryDefendent, 1, maxDiceDefend, isShowDice: true, OnConfirmUnitsIfWin))
            {
                NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
            }
            else
            {
                // When Attack returns false, network state refreshes after 1.5 seconds instead of
                // reporting moved units.
                DOVirtual.DelayedCall(1.5f, NetworkRisk.RefreshState);
            }
        }
        else if (_diceMode == eDiceMode.dice2x)
        {
            Data.audio.sfx_GameBattleDice2.Play();
            if (GameManager.game.Attack(countryAttacker, countryDefendent, 2, maxDiceDefend, isShowDice: true, OnConfirmUnitsIfWin))
            {
                NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
            }
            else
            {
                DOVirtual.DelayedCall(1.5f, NetworkRisk.RefreshState);
            }
        }
        else if (_diceMode == eDiceMode.dice3x)
        {
            Data.audio.sfx_GameBattleDice3.Play();
            if (GameManager.game.Attack(countryAttacker, countryDefendent, 3, maxDiceDefend, isShowDice: true, OnConfirmUnitsIfWin))
            {
                NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
            }
            else
            {
                DOVirtual.DelayedCall(1.5f, NetworkRisk.RefreshState);
            }
        }
    }

    /// <summary>
    /// Waits using real seconds, not scaled game time, before finishing the attack.
    /// </summary>
    private IEnumerator IOnAttackFinished(Player playerAttacked, float timeWait)
    {
        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeWait));
        OnAttackFinished(_lastPlayerDefense);
    }

    /// <summary>
    /// Ends an attack. A game over only awards defeat achievements, otherwise the units panel opens
    /// and the map and player panels refresh.
    /// </summary>
    private void OnAttackFinished(Player playerAttacked)
    {
        Data.audio.sfx_GameBattleEndZoom.Play();
        if (GameManager.CheckGameOver())
        {
            DefeatAchievements(_lastPlayerDefense);
            return;
        }
        UIManager.game.footer.HideFooter();
        UIManager.game.units.Open();
        UIManager.game.map.OnUpdateState();
        UIManager.game.attackPlayers.UpdatePlayers();
        // If the defender's country is not the current player's and the attacker can still attack,
        // the state is simply refreshed.
        if (_lastCountryDefense.player != GameManager.game.player && _lastCountryAttack.units > 1)
        {
            UIManager.game.OnUpdateState();
        }
        else if (_lastCountryDefense.player == GameManager.game.player)
        {
            if (GameManager.CheckIfPlayerLost(playerAttacked))
            {
                DefeatAchievements(playerAttacked);
            }
            UIManager.game.input.Clear();
            UIManager.game.CloseAllAttackUi();
            if (_lastCountryDefense.units > 1 && _lastCountryDefense.CountEnemies > 0)
            {
                UIManager.game.input.OnClickCountry(_lastCountryDefense, _lastCountryDefense.transform.position, true);
            }
            else if (_lastCountryAttack.units > 1 && _lastCountryAttack.CountEnemies > 0)
            {
                UIManager.game.input.OnClickCountry(_lastCountryAttack, _lastCountryAttack.transform.position, true);
            }
        }
        else
        {
            // In any other case, such as an attacker left with one unit, the selection is cleared
            // and the attack UI closes.
            UIManager.game.input.Clear();
            UIManager.game.CloseAllAttackUi();
            UIManager.game.OnUpdateState();
        }
    }
}
