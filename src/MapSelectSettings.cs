/*
 * Drives a settings tray where the player cycles game mode, card bonus, AI difficulty and turn
 * timer and toggles auto setup, all held as static state on GameManager. Init must run before the
 * tray opens, since it resolves child controls by path and wires the buttons, the toggle and the
 * directional navigation callbacks. Each change follows one path: a handler alters GameManager,
 * Settings.SaveGameSettings stores it, then UpdateSettings reapplies the lock rules in
 * CheckLockCriteria and redraws the labels and the shared settingsMap. Those lock rules can
 * overwrite values. OnOpenTray runs the same refresh whenever the tray is shown.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MapSelectSettings : BaseModule
{
    Toggle _setupToggle;
    Image _gameModeShadow;
    Image _gameModeBackground;
    TextMeshProUGUI _gameModeLabel;
    Tooltip _gameModeHelp;
    TextMeshProUGUI _cardBonusLabel;
    Button _cardBonusPreviousButton;
    Button _cardBonusNextButton;
    /// <summary>
    /// Kept as a field so SetCardBonusLockState can change its visibility together with the arrows
    /// when the card bonus is locked or unlocked.
    /// </summary>
    AutoSelectOther _cardBonusAutoSelect;
    TextMeshProUGUI _difficultyLabel;
    TextMeshProUGUI _turnTimeLabel;
    Button _turnTimePreviousButton;
    Button _turnTimeNextButton;
    AutoSelectOther _turnTimeAutoSelect;
    DepressButton _closeButton;

    public MapSelectSettings() : base() { }

    public override void Init()
    {
        _setupToggle = Get<Toggle>("Container/AutoSetup/Toggle");
        _gameModeShadow = Get<Image>("Container/GameMode/Controls/Mode/Shadow");
        _gameModeBackground = Get<Image>("Container/GameMode/Controls/Mode/Background");
        _gameModeLabel = Get<TextMeshProUGUI>("Container/GameMode/Controls/Mode/Label");
        _gameModeHelp = Get<Tooltip>("Container/GameMode/tip");
        _cardBonusLabel = Get<TextMeshProUGUI>("Container/CardBonus/Controls/text");
        _cardBonusPreviousButton = Get<Button>("Container/CardBonus/Controls/btnPrevious");
        _cardBonusNextButton = Get<Button>("Container/CardBonus/Controls/btnNext");
        _difficultyLabel = Get<TextMeshProUGUI>("Container/AIDifficulty/Controls/text");
        _turnTimeLabel = Get<TextMeshProUGUI>("Container/TurnTimer/Controls/text");
        _turnTimePreviousButton = Get<Button>("Container/TurnTimer/Controls/btnPrevious");
        _turnTimeNextButton = Get<Button>("Container/TurnTimer/Controls/btnNext");
        // The listener stores the new value, saves and refreshes, so toggle clicks pass through
        // the same lock rules as the cycle buttons.
        _setupToggle.onValueChanged.AddListener(OnSetupClick);

        // Each pair goes through SetupCycleSet, which passes false for previous and true for next.
        // The handler only changes GameManager, and the shared lambdas add saving, refresh and the
        // sound.
        SetupCycleSet(Get<Button>("Container/GameMode/Controls/btnPrevious"), Get<Button>("Container/GameMode/Controls/btnNext"), OnGameModeClick);
        SetupCycleSet(Get<Button>("Container/CardBonus/Controls/btnPrevious"), Get<Button>("Container/CardBonus/Controls/btnNext"), OnCardBonusClick);
        SetupCycleSet(Get<Button>("Container/AIDifficulty/Controls/btnPrevious"), Get<Button>("Container/AIDifficulty/Controls/btnNext"), OnDifficultyClick);
        SetupCycleSet(_turnTimePreviousButton, _turnTimeNextButton, OnTurnTimeClick);

        _closeButton = Get<DepressButton>(go, "Container/btnClose");
        _closeButton.hover.selectedGraphic = _closeButton.GetComponent<Image>();
        _closeButton.onClick.AddListener(OnCloseClick);

        // Passing true includes inactive children, so every Tooltip under the tray, hidden or not,
        // is moved to anchored position (75, 0).
        foreach(Tooltip info in go.GetComponentsInChildren<Tooltip>(true))
        {
            RectTransform infoRect = info.GetComponent<RectTransform>();
            Vector2 infoLocalPosition = infoRect.anchoredPosition;
            infoLocalPosition.x = 75f;
            infoLocalPosition.y = 0;
            infoRect.anchoredPosition = infoLocalPosition;
        }

        // Each AutoSelectOther asks its callback which Selectable to move to for a given
        // direction.
        Get<AutoSelectOther>("Container/AutoSelect").ProcessDirectionCallback += OnAutoSelectClose;
        Get<AutoSelectOther>("Container/AutoSetup/AutoSelect").ProcessDirectionCallback += OnAutoSelectSetup;
        Get<AutoSelectOther>("Container/AIDifficulty/Controls/AutoSelect").ProcessDirectionCallback += OnAutoSelectDifficulty;
        _cardBonusAutoSelect = Get<AutoSelectOther>("Container/CardBonus/Controls/AutoSelect");
        _cardBonusAutoSelect.ProcessDirectionCallback += OnAutoSelectCards;
        _turnTimeAutoSelect = Get<AutoSelectOther>("Container/TurnTimer/Controls/AutoSelect");
        _turnTimeAutoSelect.ProcessDirectionCallback += OnAutoSelectTimer;
    }

    public override void OnOpenTray()
    {
		base.OnOpenTray();
        // Assigning isOn raises onValueChanged only when the value differs. OnSetupClick then
        // writes the same value back, so GameManager ends up unchanged apart from a save.
        _setupToggle.isOn = GameManager.isAutoSetup;
        UpdateSettings();
    }

    void SetupCycleSet(Button btnPrevious, Button btnNext, Action<bool> OnNextPrev)
    {
        btnPrevious.onClick.AddListener(() =>
        {
            OnNextPrev(false);
            Settings.SaveGameSettings();
            UpdateSettings();
            Data.audio.sfx_UiSettingsButtonToggle.Play();
        });
        btnNext.onClick.AddListener(() =>
        {
            OnNextPrev(true);
            Settings.SaveGameSettings();
            UpdateSettings();
            Data.audio.sfx_UiSettingsButtonToggle.Play();
        });
    }

    /// <summary>
    /// CheckLockCriteria runs first because it can overwrite isAutoSetup, turnTime and
    /// isFixedCardValues, and the labels below must show the forced values.
    /// </summary>
    void UpdateSettings()
    {
        CheckLockCriteria();
        UpdateGameMode();
        // The key is built from the member name in lower case, so a member named Hard reads
        // eAiDifficulty_hard. Every member needs a matching copy entry.
        _difficultyLabel.text = Data.copy["eAiDifficulty_" + Enum.GetName(typeof(AI.Difficulty), GameManager.botDifficulty).ToLower()].copy;
        _cardBonusLabel.text = GameManager.isFixedCardValues ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy;
        // The enum's integer value indexes the copy array. The eTurnTime members must therefore be
        // numbered from 0 in the same order as eTurnTime_seconds, or the label is wrong or the
        // index is out of range.
        _turnTimeLabel.text = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime];
        // Runs last so the map reads values that the lock rules have already corrected.
        UIManagerCast.settingsMap.UpdateFromSettings();
    }

    /// <summary>
    /// Checks for edge cases where the user has no control over the settings.
    /// e.g.
    /// Rapid
    ///     Auto setup is forced.
    /// </summary>
    public void CheckLockCriteria()
    {
        // Rapid modes force auto setup and lock its toggle. The turn timer is then fixed: 60
        // seconds for a local single-player game, unlimited otherwise. Both are locked because the
        // player can't change them here.
        if (GameManager.gameMode == GameManager.eGameMode.rapidRound || GameManager.gameMode == GameManager.eGameMode.rapidPercentage)
        {
            GameManager.isAutoSetup = true;
            GameManager.turnTime = Config.setupGameType == Config.eGameSetupType.localSingle ? GameManager.eTurnTime.seconds60 : GameManager.eTurnTime.unlimited;
            // Passing false locks the control: it is dimmed to 0.4 alpha and stops reacting to
            // input.
            SetSetupLockState(false);
            SetTurnTimeLockState(false);
        }
        else
        {
            // Outside the rapid modes, a local single-player game forces an unlimited turn time
            // and locks it, while other setup types can change it.
            if (Config.setupGameType == Config.eGameSetupType.localSingle)
            {
                GameManager.turnTime = GameManager.eTurnTime.unlimited;
                SetTurnTimeLockState(false);
            }
            else
            {
                SetTurnTimeLockState(true);
            }

            // Auto setup is left to the player in every non-rapid mode.
            SetSetupLockState(true);
        }

        // Only rapidRound forces fixed card values; rapidPercentage leaves the card bonus
        // unlocked.
        if (GameManager.gameMode == GameManager.eGameMode.rapidRound)
        {
            GameManager.isFixedCardValues = true;
            SetCardBonusLockState(false);
        }
        else
        {
            SetCardBonusLockState(true);
        }
    }

    void UpdateGameMode()
    {
        // Re-synced here because CheckLockCriteria may just have forced isAutoSetup to true.
        _setupToggle.isOn = GameManager.isAutoSetup;
        Config.SetGameModeColour(_gameModeBackground, GameManager.gameMode);
        // Unlike the difficulty key, the game mode name keeps its original casing.
        _gameModeLabel.text = Data.copy["eGameMode_" + Enum.GetName(typeof(GameManager.eGameMode), GameManager.gameMode)].copy;
        _gameModeLabel.outlineColor = Config.GetGameModeOutlineColor(GameManager.gameMode);

        // A mode without a case keeps the tooltip id that was set before.
        switch(GameManager.gameMode)
        {
            case GameManager.eGameMode.worldDomination:  _gameModeHelp.id = Data.tooltip.Ui_settingsMap_GameMode_WorldDominationHelp.id; break;
            case GameManager.eGameMode.rapidRound: _gameModeHelp.id = Data.tooltip.Ui_settingsMap_GameMode_RapidRoundHelp.id; break;
            case GameManager.eGameMode.rapidPercentage: _gameModeHelp.id = Data.tooltip.Ui_settingsMap_GameMode_RapidPercentageHelp.id; break;
        }
    }

    /// <summary>
    /// Expects a CanvasGroup on the toggle's object, since GetComponent otherwise returns null and
    /// the alpha write throws. Disabling the Toggle component stops input while the toggle stays
    /// visible.
    /// </summary>
    void SetSetupLockState(bool isEnabled)
    {
        CanvasGroup group = _setupToggle.GetComponent<CanvasGroup>();
        float alpha = isEnabled ? 1f : 0.4f;
        group.alpha = alpha;
        _setupToggle.enabled = isEnabled;
    }

    /// <summary>
    /// Dims both arrows the same way as SetSetupLockState and disables them. The row's
    /// AutoSelectOther visibility follows the lock state.
    /// </summary>
    void SetCardBonusLockState(bool isEnabled)
    {
        CanvasGroup groupPrevious = _cardBonusPreviousButton.GetComponent<CanvasGroup>();
        CanvasGroup groupNext = _cardBonusNextButton.GetComponent<CanvasGroup>();
        float alpha = isEnabled ? 1f : 0.4f;
        groupPrevious.alpha = alpha;
        groupNext.alpha = alpha;
        _cardBonusPreviousButton.enabled = isEnabled;
        _cardBonusNextButton.enabled = isEnabled;
        _cardBonusAutoSelect.SetVisible(isEnabled);
    }

    void SetTurnTimeLockState(bool isEnabled)
    {
        CanvasGroup groupPrevious = _turnTimePreviousButton.GetComponent<CanvasGroup>();
        CanvasGroup groupNext = _turnTimeNextButton.GetComponent<CanvasGroup>();
        float alpha = isEnabled ? 1f : 0.4f;
        groupPrevious.alpha = alpha;
        groupNext.alpha = alpha;
        _turnTimePreviousButton.enabled = isEnabled;
        _turnTimeNextButton.enabled = isEnabled;
        _turnTimeAutoSelect.SetVisible(isEnabled);
    }

    void OnSetupClick(bool isOn)
    {
        GameManager.isAutoSetup = isOn;
        Settings.SaveGameSettings();
        UpdateSettings();
    }

    void OnGameModeClick(bool isNext)
    {
        // Cycling wraps in both directions and assumes members numbered from 0 without gaps. For
        // three members, previous from 0 gives (0 - 1 + 3) % 3 = 2, and next from 2 gives 0.
        // Adding total keeps the left operand non-negative, because C# % keeps the sign of the
        // left operand.
        int current = (int)GameManager.gameMode;
        int total = Enum.GetValues(typeof(GameManager.eGameMode)).Length;

        if (isNext) current = (current + 1) % total;
        else current = (current - 1 + total) % total;

        GameManager.gameMode = (GameManager.eGameMode)current;
    }

    void OnCardBonusClick(bool isNext)
    {
        // The setting has only two states, so both directions just flip it.
        GameManager.isFixedCardValues = !GameManager.isFixedCardValues;
    }

    void OnDifficultyClick(bool isNext)
    {
        // Same wrap-around as OnGameModeClick.
        int current = (int)GameManager.botDifficulty;
        int total = Enum.GetValues(typeof(AI.Difficulty)).Length;

        if (isNext) current = (current + 1) % total;
        else current = (current - 1 + total) % total;

        GameManager.botDifficulty = (AI.Difficulty)current;
    }

    void OnTurnTimeClick(bool isNext)
    {
        int current = (int)GameManager.turnTime;
        int total = Enum.GetValues(typeof(GameManager.eTurnTime)).Length;

        if (isNext) current = (current + 1) % total;
        else current = (current - 1 + total) % total;

        GameManager.turnTime = (GameManager.eTurnTime)current;

        // Online setups skip unlimited: landing on it moves to seconds60 when going forward and to
        // minutes8 when going back.
        if (Config.SetupIsOnline && GameManager.turnTime == GameManager.eTurnTime.unlimited)
        {
            if (isNext) GameManager.turnTime = GameManager.eTurnTime.seconds60;
            else GameManager.turnTime = GameManager.eTurnTime.minutes8;
        }
    }

    void OnCloseClick()
    {
        Data.audio.sfx_UiRedCloseButton.Play();
        CloseTray();
    }

    /// <summary>
    /// Right or down moves to the auto setup toggle, and left or up stays on the close button. Any
    /// other direction returns null.
    /// </summary>
    Selectable OnAutoSelectClose(AutoSelectOther autoSelector, MoveDirection direction)
    {
        switch(direction)
        {
            case MoveDirection.Right:
            case MoveDirection.Down: return _setupToggle;
            case MoveDirection.Left:
            case MoveDirection.Up: return _closeButton;
            default: return null;
        }
    }

    Selectable OnAutoSelectSetup(AutoSelectOther autoSelector, MoveDirection direction)
    {
        // Left goes to the toggle and right to the auto setup tip button, which is looked up again
        // on each call.
        return AutoSelectGeneric(autoSelector, direction, _setupToggle, Get<Button>(go, "Container/AutoSetup/tip"));
    }

    Selectable OnAutoSelectCards(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectGeneric(autoSelector, direction, Get<Button>(go, "Container/CardBonus/Controls/btnPrevious"), Get<Button>(go, "Container/CardBonus/Controls/btnNext"));
    }

    Selectable OnAutoSelectDifficulty(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectGeneric(autoSelector, direction, Get<Button>(go, "Container/AIDifficulty/Controls/btnPrevious"), Get<Button>(go, "Container/AIDifficulty/Controls/btnNext"));
    }

    Selectable OnAutoSelectTimer(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectGeneric(autoSelector, direction, Get<Button>(go, "Container/TurnTimer/Controls/btnPrevious"), Get<Button>(go, "Container/TurnTimer/Controls/btnNext"));
    }

    /// <summary>
    /// Left and right map to the row's two controls, while up and down fall back to the selector's
    /// own FindInDirection search.
    /// </summary>
    Selectable AutoSelectGeneric(AutoSelectOther autoSelector, MoveDirection direction, Selectable leftSelectable, Selectable rightSelectable)
    {
        switch (direction)
        {
            case MoveDirection.Left: return leftSelectable;
            case MoveDirection.Right: return rightSelectable;
            default: return autoSelector.FindInDirection(direction);
        }
    }
}
