/*
 * Holds the five filters (setup, game mode, card bonus, AI difficulty and turn timer) that the
 * multiplayer game list checks rooms against. Init loads the selections from Settings, finds the
 * widgets and wires each row's previous and next buttons. Each press cycles one field, calls
 * Settings.SaveGameSettings, redraws the labels and plays a click. The IsValid methods test one
 * RoomInfo against the current selections. SaveFilters, run by Apply and by Clear, is the only
 * place the selections are copied back into Settings, so the fields and Settings can differ while
 * the tray is open.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MultiplayerFilters : BaseModule
{
  /// <summary>
  /// The current selections, where value 0 (All) means no filtering on that property. Init sets
  /// them from Settings and the cycle handlers change them.
  /// </summary>
  private MultiplayerFilters.FilterSetup _setup;
  private MultiplayerFilters.FilterGameMode _gameMode;
  private MultiplayerFilters.FilterCardBonus _cardBonus;
  private MultiplayerFilters.FilterDifficulty _difficulty;
  private MultiplayerFilters.FilterTurnTimer _turnTime;
  /// <summary>
  /// These labels and containers are looked up once in Init by path, and UpdateSettings and
  /// UpdateGameMode write to them.
  /// </summary>
  private TextMeshProUGUI _setupLabel;
  private RectTransform _gameModeContainer;
  private Image _gameModeShadow;
  private Image _gameModeBackground;
  private TextMeshProUGUI _gameModeLabel;
  private RectTransform _gameModeAllContainer;
  private Tooltip _gameModeHelp;
  private TextMeshProUGUI _cardBonusLabel;
  private TextMeshProUGUI _difficultyLabel;
  private TextMeshProUGUI _turnTimeLabel;
  private DepressButton _applyButton;

  /// <summary>
  /// The cycle handlers step through these enums by integer value modulo the member count. Every
  /// filter enum must therefore keep values 0 to n-1 with no gaps, with All at 0.
  /// </summary>
  public enum FilterSetup
  {
    All = 0,
    Auto = 1,
    Manual = 2
  }

  public enum FilterGameMode
  {
    All = 0,
    WorldDomination = 1,
    RapidRound = 2,
    RapidPercentage = 3
  }

  public enum FilterCardBonus
  {
    All = 0,
    Fixed = 1,
    Progressive = 2
  }

  public enum FilterDifficulty
  {
    All = 0,
    Easy = 1,
    Medium = 2,
    Hard = 3,
    Expert = 4
  }

  /// <summary>
  /// These members are mapped to GameManager.eTurnTime one at a time in IsValidTurnTime and
  /// GetTurnTimeText, not by number.
  /// </summary>
  public enum FilterTurnTimer
  {
    All = 0,
    Seconds60 = 1,
    Seconds90 = 2,
    Seconds120 = 3,
    Minutes3 = 4,
    Minutes5 = 5,
    Minutes8 = 6
  }

  /// <summary>
  /// Read-only views of the current selections. They include changes not yet copied into Settings.
  /// </summary>
  public MultiplayerFilters.FilterSetup setup => this._setup;

  public MultiplayerFilters.FilterGameMode gameMode => this._gameMode;

  public MultiplayerFilters.FilterCardBonus cardBonus => this._cardBonus;

  public MultiplayerFilters.FilterDifficulty difficulty => this._difficulty;

  public MultiplayerFilters.FilterTurnTimer turnTime => this._turnTime;

  /// <summary>
  /// Loads the selections and finds every widget that later methods use, so it has to run before
  /// them. Labels are not filled here; OnOpenTray fills them through UpdateSettings.
  /// </summary>
  public override void Init()
  {
    this._setup = Settings.filterSetup;
    this._gameMode = Settings.filterGameMode;
    this._cardBonus = Settings.filterCardBonus;
    this._difficulty = Settings.filterDifficulty;
    this._turnTime = Settings.filterTurnTime;
    this._setupLabel = this.Get<TextMeshProUGUI>("Container/AutoSetup/Controls/text");
    this._gameModeContainer = this.Get<RectTransform>("Container/GameMode/Controls/Mode");
    this._gameModeShadow = this.Get<Image>("Container/GameMode/Controls/Mode/Shadow");
    this._gameModeBackground = this.Get<Image>("Container/GameMode/Controls/Mode/Background");
    this._gameModeLabel = this.Get<TextMeshProUGUI>("Container/GameMode/Controls/Mode/Label");
    this._gameModeAllContainer = this.Get<RectTransform>("Container/GameMode/Controls/All");
    this._gameModeHelp = this.Get<Tooltip>("Container/GameMode/tip");
    this._cardBonusLabel = this.Get<TextMeshProUGUI>("Container/CardBonus/Controls/text");
    this._difficultyLabel = this.Get<TextMeshProUGUI>("Container/AIDifficulty/Controls/text");
    this._turnTimeLabel = this.Get<TextMeshProUGUI>("Container/TurnTimer/Controls/text");
    // Both buttons of a row share one handler. The bool passed to it chooses the direction, with
    // true meaning next.
    this.SetupCycleSet(this.Get<Button>("Container/AutoSetup/Controls/btnPrevious"), this.Get<Button>("Container/AutoSetup/Controls/btnNext"), new System.Action<bool>(this.OnSetupClick));
    this.SetupCycleSet(this.Get<Button>("Container/GameMode/Controls/btnPrevious"), this.Get<Button>("Container/GameMode/Controls/btnNext"), new System.Action<bool>(this.OnGameModeClick));
    this.SetupCycleSet(this.Get<Button>("Container/CardBonus/Controls/btnPrevious"), this.Get<Button>("Container/CardBonus/Controls/btnNext"), new System.Action<bool>(this.OnCardBonusClick));
    this.SetupCycleSet(this.Get<Button>("Container/AIDifficulty/Controls/btnPrevious"), this.Get<Button>("Container/AIDifficulty/Controls/btnNext"), new System.Action<bool>(this.OnDifficultyClick));
    this.SetupCycleSet(this.Get<Button>("Container/TurnTimer/Controls/btnPrevious"), this.Get<Button>("Container/TurnTimer/Controls/btnNext"), new System.Action<bool>(this.OnTimerClick));
    // The apply button highlights its own Image on hover, and pressing it runs OnApplyClick.
    this._applyButton = this.Get<DepressButton>(this.go, "Container/btnClose");
    this._applyButton.hover.selectedGraphic = this._applyButton.GetComponent<Image>();
    this._applyButton.onClick.AddListener(new UnityAction(this.OnApplyClick));
    // The true argument includes inactive children. Every tooltip under this module, hidden or
    // not, is therefore placed at anchored position (75, 0), replacing what the layout set.
    foreach (Tooltip tooltip in this.go.GetComponentsInChildren<Tooltip>(true))
    {
      RectTransform rectTransform = tooltip.GetComponent<RectTransform>();
      Vector2 anchoredPosition = rectTransform.anchoredPosition;
      anchoredPosition.x = 75f;
      anchoredPosition.y = 0.0f;
      rectTransform.anchoredPosition = anchoredPosition;
    }
    // Directional navigation: the outer AutoSelect sends every move to the apply button. Each
    // row's AutoSelect maps left and right to that row's previous and next buttons.
    this.Get<AutoSelectOther>("Container/AutoSelect").ProcessDirectionCallback += new AutoSelectOther.ProcessDirectionDelegate(this.OnAutoSelectClose);
    this.Get<AutoSelectOther>("Container/AutoSetup/Controls/AutoSelect").ProcessDirectionCallback += new AutoSelectOther.ProcessDirectionDelegate(this.OnAutoSelectSetup);
    this.Get<AutoSelectOther>("Container/GameMode/Controls/AutoSelect").ProcessDirectionCallback += new AutoSelectOther.ProcessDirectionDelegate(this.OnAutoSelectGameMode);
    this.Get<AutoSelectOther>("Container/CardBonus/Controls/AutoSelect").ProcessDirectionCallback += new AutoSelectOther.ProcessDirectionDelegate(this.OnAutoSelectCards);
    this.Get<AutoSelectOther>("Container/AIDifficulty/Controls/AutoSelect").ProcessDirectionCallback += new AutoSelectOther.ProcessDirectionDelegate(this.OnAutoSelectDifficulty);
  }

  /// <summary>
  /// Redraws the labels each time the tray opens, so they show the current selections, including
  /// those reset by Clear.
  /// </summary>
  public override void OnOpenTray()
  {
    base.OnOpenTray();
    this.UpdateSettings();
  }

  /// <summary>
  /// Returns false only when all five selections are All. For example, only difficulty set to Hard
  /// gives true.
  /// </summary>
  public bool HasFilters()
  {
    bool flag = true;
    if (this._setup == MultiplayerFilters.FilterSetup.All && this._gameMode == MultiplayerFilters.FilterGameMode.All && this._cardBonus == MultiplayerFilters.FilterCardBonus.All && this._difficulty == MultiplayerFilters.FilterDifficulty.All && this._turnTime == MultiplayerFilters.FilterTurnTimer.All)
      flag = false;
    return flag;
  }

  /// <summary>
  /// Rooms in either rapid mode pass whatever the setup filter is. Otherwise All passes any room,
  /// Auto passes rooms whose setup is auto, and Manual passes the rest.
  /// </summary>
  public bool IsValidSetup(RoomInfo info)
  {
    bool flag = false;
    if (info.GetGameMode() == GameManager.eGameMode.rapidRound || info.GetGameMode() == GameManager.eGameMode.rapidPercentage)
      flag = true;
    else if (this._setup == MultiplayerFilters.FilterSetup.All || info.GetIsSetupAuto() && this._setup == MultiplayerFilters.FilterSetup.Auto || !info.GetIsSetupAuto() && this._setup == MultiplayerFilters.FilterSetup.Manual)
      flag = true;
    return flag;
  }

  /// <summary>
  /// All passes every room. Any other selection passes only rooms whose GameManager mode is the
  /// matching one, so a room with none of the three listed modes passes only under All.
  /// </summary>
  public bool IsValidGameMode(RoomInfo info)
  {
    bool flag = false;
    if (this._gameMode == MultiplayerFilters.FilterGameMode.All || info.GetGameMode() == GameManager.eGameMode.worldDomination && this._gameMode == MultiplayerFilters.FilterGameMode.WorldDomination || info.GetGameMode() == GameManager.eGameMode.rapidRound && this._gameMode == MultiplayerFilters.FilterGameMode.RapidRound || info.GetGameMode() == GameManager.eGameMode.rapidPercentage && this._gameMode == MultiplayerFilters.FilterGameMode.RapidPercentage)
      flag = true;
    return flag;
  }

  /// <summary>
  /// Fixed passes rooms that report fixed cards, and Progressive passes every room that does not.
  /// </summary>
  public bool IsValidCardBonus(RoomInfo info)
  {
    bool flag = false;
    if (this._cardBonus == MultiplayerFilters.FilterCardBonus.All || info.GetIsCardsFixed() && this._cardBonus == MultiplayerFilters.FilterCardBonus.Fixed || !info.GetIsCardsFixed() && this._cardBonus == MultiplayerFilters.FilterCardBonus.Progressive)
      flag = true;
    return flag;
  }

  /// <summary>
  /// Each selection other than All matches one AI.Difficulty value. A room whose difficulty is none
  /// of the four passes only under All.
  /// </summary>
  public bool IsValidDifficulty(RoomInfo info)
  {
    bool flag = false;
    if (this._difficulty == MultiplayerFilters.FilterDifficulty.All || info.GetDifficulty() == AI.Difficulty.easy && this._difficulty == MultiplayerFilters.FilterDifficulty.Easy || info.GetDifficulty() == AI.Difficulty.medium && this._difficulty == MultiplayerFilters.FilterDifficulty.Medium || info.GetDifficulty() == AI.Difficulty.hard && this._difficulty == MultiplayerFilters.FilterDifficulty.Hard || info.GetDifficulty() == AI.Difficulty.expert && this._difficulty == MultiplayerFilters.FilterDifficulty.Expert)
      flag = true;
    return flag;
  }

  /// <summary>
  /// As with setup, rapid-mode rooms pass whatever timer is selected. Otherwise each timer
  /// selection matches exactly one GameManager.eTurnTime value; for example, Minutes3 passes only
  /// rooms reporting minutes3.
  /// </summary>
  public bool IsValidTurnTime(RoomInfo info)
  {
    bool flag = false;
    if (info.GetGameMode() == GameManager.eGameMode.rapidRound || info.GetGameMode() == GameManager.eGameMode.rapidPercentage)
      flag = true;
    else if (this._turnTime == MultiplayerFilters.FilterTurnTimer.All || info.GetTurnTime() == GameManager.eTurnTime.seconds60 && this._turnTime == MultiplayerFilters.FilterTurnTimer.Seconds60 || info.GetTurnTime() == GameManager.eTurnTime.seconds90 && this._turnTime == MultiplayerFilters.FilterTurnTimer.Seconds90 || info.GetTurnTime() == GameManager.eTurnTime.seconds120 && this._turnTime == MultiplayerFilters.FilterTurnTimer.Seconds120 || info.GetTurnTime() == GameManager.eTurnTime.minutes3 && this._turnTime == MultiplayerFilters.FilterTurnTimer.Minutes3 || info.GetTurnTime() == GameManager.eTurnTime.minutes5 && this._turnTime == MultiplayerFilters.FilterTurnTimer.Minutes5 || info.GetTurnTime() == GameManager.eTurnTime.minutes8 && this._turnTime == MultiplayerFilters.FilterTurnTimer.Minutes8)
      flag = true;
    return flag;
  }

  /// <summary>
  /// Resets every filter to All and writes them to Settings. It does not call
  /// Settings.SaveGameSettings or redraw the labels; that happens on the next button press or
  /// OnOpenTray.
  /// </summary>
  public void Clear()
  {
    this._setup = MultiplayerFilters.FilterSetup.All;
    this._gameMode = MultiplayerFilters.FilterGameMode.All;
    this._cardBonus = MultiplayerFilters.FilterCardBonus.All;
    this._difficulty = MultiplayerFilters.FilterDifficulty.All;
    this._turnTime = MultiplayerFilters.FilterTurnTimer.All;
    this.SaveFilters();
  }

  /// <summary>
  /// Wires one row. Each click runs these steps in order: change the field, save the game settings,
  /// redraw the labels, then play the toggle sound. The two lambdas differ only in the direction
  /// they pass.
  /// </summary>
  private void SetupCycleSet(Button btnPrevious, Button btnNext, System.Action<bool> OnNextPrev)
  {
    btnPrevious.onClick.AddListener(() =>
    {
      OnNextPrev(false);
      Settings.SaveGameSettings();
      this.UpdateSettings();
      Data.audio.sfx_UiSettingsButtonToggle.Play();
    });
    btnNext.onClick.AddListener(() =>
    {
      OnNextPrev(true);
      Settings.SaveGameSettings();
      this.UpdateSettings();
      Data.audio.sfx_UiSettingsButtonToggle.Play();
    });
  }

  /// <summary>
  /// Redraws every label from the fields, then asks the settings map to refresh itself from
  /// Settings.
  /// </summary>
  private void UpdateSettings()
  {
    this._setupLabel.text = this.GetSetupText();
    this._cardBonusLabel.text = this.GetCardBonusText();
    this._difficultyLabel.text = this.GetDifficultyText();
    this._turnTimeLabel.text = this.GetTurnTimeText();
    this.UpdateGameMode();
    UIManagerCast.settingsMap.UpdateFromSettings();
  }

  /// <summary>
  /// Maps the selection to its display copy. A value outside the enum yields an empty string.
  /// </summary>
  private string GetSetupText()
  {
    string str = string.Empty;
    switch (this._setup)
    {
      case MultiplayerFilters.FilterSetup.All:
        str = Data.copy.ui_gameSelect_Filters_All.copy;
        break;
      case MultiplayerFilters.FilterSetup.Auto:
        str = Data.copy.eSetup_auto.copy;
        break;
      case MultiplayerFilters.FilterSetup.Manual:
        str = Data.copy.eSetup_manual.copy;
        break;
    }
    return str;
  }

  /// <summary>
  /// All hides the coloured mode badge and shows the All element. A specific mode colours the
  /// badge, sets its label text and outline, and shows it instead. The help tooltip id follows the
  /// selection in every listed case, and a value outside the enum leaves the display unchanged.
  /// </summary>
  private void UpdateGameMode()
  {
    switch (this._gameMode)
    {
      case MultiplayerFilters.FilterGameMode.All:
        this._gameModeContainer.Hide();
        this._gameModeAllContainer.Show();
        this._gameModeHelp.id = Data.tooltip.ui_gameSelect_Filters_GameMode_AllHelp.id;
        break;
      case MultiplayerFilters.FilterGameMode.WorldDomination:
        Config.SetGameModeColour(this._gameModeBackground, GameManager.eGameMode.worldDomination);
        this._gameModeLabel.text = Data.copy.eGameMode_worldDomination.copy;
        this._gameModeLabel.outlineColor = (Color32) Config.GetGameModeOutlineColor(GameManager.eGameMode.worldDomination);
        this._gameModeContainer.Show();
        this._gameModeAllContainer.Hide();
        this._gameModeHelp.id = Data.tooltip.ui_gameSelect_Filters_GameMode_WorldDominationHelp.id;
        break;
      case MultiplayerFilters.FilterGameMode.RapidRound:
        Config.SetGameModeColour(this._gameModeBackground, GameManager.eGameMode.rapidRound);
        this._gameModeLabel.text = Data.copy.eGameMode_rapidRound.copy;
        this._gameModeLabel.outlineColor = (Color32) Config.GetGameModeOutlineColor(GameManager.eGameMode.rapidRound);
        this._gameModeContainer.Show();
        this._gameModeAllContainer.Hide();
        this._gameModeHelp.id = Data.tooltip.ui_gameSelect_Filters_GameMode_RapidRoundHelp.id;
        break;
      case MultiplayerFilters.FilterGameMode.RapidPercentage:
        Config.SetGameModeColour(this._gameModeBackground, GameManager.eGameMode.rapidPercentage);
        this._gameModeLabel.text = Data.copy.eGameMode_rapidPercentage.copy;
        this._gameModeLabel.outlineColor = (Color32) Config.GetGameModeOutlineColor(GameManager.eGameMode.rapidPercentage);
        this._gameModeContainer.Show();
        this._gameModeAllContainer.Hide();
        this._gameModeHelp.id = Data.tooltip.ui_gameSelect_Filters_GameMode_RapidPercentageHelp.id;
        break;
    }
  }

  /// <summary>
  /// Uses the same mapping as GetSetupText, here for card bonus; Fixed and Progressive use their
  /// own card-value copy.
  /// </summary>
  private string GetCardBonusText()
  {
    string str = string.Empty;
    switch (this._cardBonus)
    {
      case MultiplayerFilters.FilterCardBonus.All:
        str = Data.copy.ui_gameSelect_Filters_All.copy;
        break;
      case MultiplayerFilters.FilterCardBonus.Fixed:
        str = Data.copy.eCardValue_fixed.copy;
        break;
      case MultiplayerFilters.FilterCardBonus.Progressive:
        str = Data.copy.ecCardValue_progressive.copy;
        break;
    }
    return str;
  }

  private string GetDifficultyText()
  {
    string str = string.Empty;
    switch (this._difficulty)
    {
      case MultiplayerFilters.FilterDifficulty.All:
        str = Data.copy.ui_gameSelect_Filters_All.copy;
        break;
      case MultiplayerFilters.FilterDifficulty.Easy:
        str = Data.copy.eAiDifficulty_easy.copy;
        break;
      case MultiplayerFilters.FilterDifficulty.Medium:
        str = Data.copy.eAiDifficulty_medium.copy;
        break;
      case MultiplayerFilters.FilterDifficulty.Hard:
        str = Data.copy.eAiDifficulty_hard.copy;
        break;
      case MultiplayerFilters.FilterDifficulty.Expert:
        str = Data.copy.eAiDifficulty_expert.copy;
        break;
    }
    return str;
  }

  /// <summary>
  /// Each timer entry indexes the eTurnTime_seconds copy list by the int value of the matching
  /// GameManager.eTurnTime. The order of that list must therefore follow that enum.
  /// </summary>
  private string GetTurnTimeText()
  {
    string str = string.Empty;
    switch (this._turnTime)
    {
      case MultiplayerFilters.FilterTurnTimer.All:
        str = Data.copy.ui_gameSelect_Filters_All.copy;
        break;
      case MultiplayerFilters.FilterTurnTimer.Seconds60:
        str = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.seconds60];
        break;
      case MultiplayerFilters.FilterTurnTimer.Seconds90:
        str = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.seconds90];
        break;
      case MultiplayerFilters.FilterTurnTimer.Seconds120:
        str = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.seconds120];
        break;
      case MultiplayerFilters.FilterTurnTimer.Minutes3:
        str = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.minutes3];
        break;
      case MultiplayerFilters.FilterTurnTimer.Minutes5:
        str = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.minutes5];
        break;
      case MultiplayerFilters.FilterTurnTimer.Minutes8:
        str = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.minutes8];
        break;
    }
    return str;
  }

  /// <summary>
  /// The only place the selections are written back to Settings. Clear and OnApplyClick call it.
  /// </summary>
  private void SaveFilters()
  {
    Settings.filterSetup = this._setup;
    Settings.filterGameMode = this._gameMode;
    Settings.filterCardBonus = this._cardBonus;
    Settings.filterDifficulty = this._difficulty;
    Settings.filterTurnTime = this._turnTime;
  }

  /// <summary>
  /// Wraps in both directions using the member count. With three members, previous from All (0)
  /// gives (0 - 1 + 3) % 3 = 2, which is Manual. Next from Manual gives (2 + 1) % 3 = 0, which is
  /// All. Adding length before the modulo keeps the value from going negative.
  /// </summary>
  private void OnSetupClick(bool isNext)
  {
    int setup = (int) this._setup;
    int length = Enum.GetValues(typeof (MultiplayerFilters.FilterSetup)).Length;
    this._setup = !isNext ? (MultiplayerFilters.FilterSetup) ((setup - 1 + length) % length) : (MultiplayerFilters.FilterSetup) ((setup + 1) % length);
  }

  /// <summary>
  /// Uses the same wraparound over four values: next from RapidPercentage (3) gives (3 + 1) % 4 =
  /// 0, which is All.
  /// </summary>
  private void OnGameModeClick(bool isNext)
  {
    int gameMode = (int) this._gameMode;
    int length = Enum.GetValues(typeof (MultiplayerFilters.FilterGameMode)).Length;
    this._gameMode = !isNext ? (MultiplayerFilters.FilterGameMode) ((gameMode - 1 + length) % length) : (MultiplayerFilters.FilterGameMode) ((gameMode + 1) % length);
  }

  private void OnCardBonusClick(bool isNext)
  {
    int cardBonus = (int) this._cardBonus;
    int length = Enum.GetValues(typeof (MultiplayerFilters.FilterCardBonus)).Length;
    this._cardBonus = !isNext ? (MultiplayerFilters.FilterCardBonus) ((cardBonus - 1 + length) % length) : (MultiplayerFilters.FilterCardBonus) ((cardBonus + 1) % length);
  }

  private void OnDifficultyClick(bool isNext)
  {
    int difficulty = (int) this._difficulty;
    int length = Enum.GetValues(typeof (MultiplayerFilters.FilterDifficulty)).Length;
    this._difficulty = !isNext ? (MultiplayerFilters.FilterDifficulty) ((difficulty - 1 + length) % length) : (MultiplayerFilters.FilterDifficulty) ((difficulty + 1) % length);
  }

  /// <summary>
  /// There are seven members, so previous from All gives (0 - 1 + 7) % 7 = 6, which is Minutes8.
  /// </summary>
  private void OnTimerClick(bool isNext)
  {
    int turnTime = (int) this._turnTime;
    int length = Enum.GetValues(typeof (MultiplayerFilters.FilterTurnTimer)).Length;
    this._turnTime = !isNext ? (MultiplayerFilters.FilterTurnTimer) ((turnTime - 1 + length) % length) : (MultiplayerFilters.FilterTurnTimer) ((turnTime + 1) % length);
  }

  /// <summary>
  /// Calls ApplyFilters on the game list before the selections are copied into Settings, then
  /// closes the tray.
  /// </summary>
  private void OnApplyClick()
  {
    Data.audio.sfx_UiRedCloseButton.Play();
    UIManager.multiplayerGames.ApplyFilters();
    this.SaveFilters();
    this.CloseTray();
  }

  /// <summary>
  /// Any of the four directions lands on the apply button, and every other direction returns null.
  /// </summary>
  private Selectable OnAutoSelectClose(AutoSelectOther autoSelector, MoveDirection direction)
  {
    switch (direction)
    {
      case MoveDirection.Left:
      case MoveDirection.Up:
      case MoveDirection.Right:
      case MoveDirection.Down:
        return this._applyButton;
      default:
        return null;
    }
  }

  /// <summary>
  /// Looks up this row's buttons by path on each navigation event instead of caching them.
  /// </summary>
  private Selectable OnAutoSelectSetup(AutoSelectOther autoSelector, MoveDirection direction)
  {
    return this.AutoSelectGeneric(autoSelector, direction, this.Get<Button>(this.go, "Container/AutoSetup/Controls/btnPrevious"), this.Get<Button>(this.go, "Container/AutoSetup/Controls/btnNext"));
  }

  private Selectable OnAutoSelectGameMode(AutoSelectOther autoSelector, MoveDirection direction)
  {
    return this.AutoSelectGeneric(autoSelector, direction, this.Get<Button>(this.go, "Container/GameMode/Controls/btnPrevious"), this.Get<Button>(this.go, "Container/GameMode/Controls/btnNext"));
  }

  private Selectable OnAutoSelectCards(AutoSelectOther autoSelector, MoveDirection direction)
  {
    return this.AutoSelectGeneric(autoSelector, direction, this.Get<Button>(this.go, "Container/CardBonus/Controls/btnPrevious"), this.Get<Button>(this.go, "Container/CardBonus/Controls/btnNext"));
  }

  private Selectable OnAutoSelectDifficulty(AutoSelectOther autoSelector, MoveDirection direction)
  {
    return this.AutoSelectGeneric(autoSelector, direction, this.Get<Button>(this.go, "Container/AIDifficulty/Controls/btnPrevious"), this.Get<Button>(this.go, "Container/AIDifficulty/Controls/btnNext"));
  }

  /// <summary>
  /// Left and right go to the given buttons. Up, down and any other direction are left to the
  /// selector's own search.
  /// </summary>
  private Selectable AutoSelectGeneric(
    AutoSelectOther autoSelector,
    MoveDirection direction,
    Selectable leftSelectable,
    Selectable rightSelectable)
  {
    switch (direction)
    {
      case MoveDirection.Left:
        return leftSelectable;
      case MoveDirection.Right:
        return rightSelectable;
      default:
        return autoSelector.FindInDirection(direction);
    }
  }
}
