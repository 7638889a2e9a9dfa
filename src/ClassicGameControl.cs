/*
 * Runs the classic rules of the game as a GameControl subclass: claiming empty countries,
 * deploying units, dice combat, blitz attacks, fortifying and passing turns. Each phase has an
 * Execute method that changes countries and units, a Next method that moves the mode from claim to
 * deploy, combat and fortify, and a ForceNext method that finishes a phase for the player. EndTurn
 * closes a turn, hands out a card, picks the next player and calls StartTurn, which grants new
 * units through HandoutUnits, so the two form the loop that drives play. Shared state is the
 * current player, the mode, the dice, the cards and the static NewsStatistics counters behind the
 * news messages.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class ClassicGameControl : GameControl
{
  public ClassicGameControl(int seed, Country[] countries) : base(seed, countries)
  {

  }

  /// <summary>
  /// Bots created for this control play with the classic AI type.
  /// </summary>
  public override AI.Type GetAutomatedBotType() { return AI.Type.classic; }

  /// <summary>
  /// Is called every time a new turn starts.
  /// </summary>
  protected override void StartTurn()
  {
    // Base setup runs first. In a rapid round the turn stops here when the game is already over,
    // before the mode, tutorial or UI are touched.
    base.StartTurn();

    if(GameManager.gameMode == GameManager.eGameMode.rapidRound && GameManager.CheckGameOver())
    {
      return;
    }

    // Every turn started here begins in deploy mode, so units are handed out below.
    mode = eMode.deploy;
    
    // Tutorials are shown only on the device that owns the current player, so other devices in a
    // networked game do not see them.
    if(isDevicePlayer)
    {
      // Show Welcome or Next-Round Tutorial
      if(Data.tutorial.tutorial_welcome.HasBeenSeen)
      {
        UIManager.game.tutorial.Show(Data.tutorial.tutorial_complete);
      }
      else
      {
        UIManager.game.tutorial.Show(Data.tutorial.tutorial_welcome);
      }
    }

    // Reset country selection states
    foreach(Country country in PackManager.map.countries)
    {
      // Clearing both flags on every country drops any highlighting left over from the previous
      // player's turn.
      country.highlighted = false;
      country.selected = false;
    }

    if(mode != eMode.claim)
    {
      // Show "Next Player" notification
      if(Config.setupGameType == Config.eGameSetupType.localGroup && !NetworkManager.isConnected)
      {
        UIManager.game.announcement.Open(GameAnnouncement.eType.nextPlayer, _player);
      }
      
      // HandoutUnits adds the turn's reinforcements to the player's pool before an AI sets up its
      // objectives, so the AI plans with the new units counted.
      HandoutUnits();

      if(_player.isAi)
      {
        // AI objectives are rebuilt each turn from the current map state.
        _player.ai.objectives.Initialize();
      }
    }

    if(Platform.isTvOS)
    {
      // On tvOS the focus is moved back to the last active selectable, since there is no pointer
      // to pick an element.
      UIManager.game.hoverManager.SetFocus(UIManager.game.hoverManager.selectableLastActive, true);
    }

    // Local UI is refreshed before the state is pushed to the network, so both reflect the same
    // mode and player.
    UIManager.game.OnUpdateState();
    NetworkRisk.RefreshState();
  }

  /// <summary>
  /// Claim empty country and set it to one unit, if that is not possible reinforce own country by one unit.
  /// </summary>
  /// <returns><c>true</c>, if claim was executed, <c>false</c> otherwise.</returns>
  /// <param name="country">Country.</param>
  protected override bool ExecuteClaim(Country country)
  {
    // A country the player already owns can only be reinforced, and only once no empty country
    // remains and the player still has spare units; any other owned-country case falls through to
    // false.
    if(country.player == _player)
    {
      // Place a single unit, if no empty countries left
      if(countEmptyCountries == 0 && _player.Units > 0)
      {
        country.units++;
        _player.Units--;
        return true;
      }
    }
    else
    {
      // Claim empty country for 1 unit
      if(country.player == null && _player.Units >= 1)
      {
        country.player = _player;
        country.units  = 1;
        _player.Units--;
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Deploy the specified units in given country.
  /// </summary>
  /// <returns><c>true</c>, if deploy was executed, <c>false</c> otherwise.</returns>
  /// <param name="country">Country.</param>
  /// <param name="countUnits">Count units.</param>
  protected override bool ExecuteDeploy(Country country, int countUnits)
  {
    // No range check is done here on countUnits; the caller is expected to pass a count the player
    // can afford.
    country.units += countUnits;
    _player.Units -= countUnits;

    // The counter tracks consecutive deploys to one continent: two deploys to the same continent
    // give 2, a deploy to another continent resets it to 1 and records that continent.
    if(NewsStatistics.troopsDeployedSingleContinent == 0)
    {
      NewsStatistics.troopsDeployedLastContinent = country.continent;
      NewsStatistics.troopsDeployedSingleContinent++;
    }
    else if(NewsStatistics.troopsDeployedLastContinent == country.continent)
    {
      NewsStatistics.troopsDeployedSingleContinent++;
    }
    else
    {
      NewsStatistics.troopsDeployedLastContinent = country.continent;
      NewsStatistics.troopsDeployedSingleContinent = 1;
    }

    // The news message receives the current streak and continent name, so it can report how many
    // drafts went to that continent in a row.
    UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.draft_continent,
                                           _player, NewsStatistics.troopsDeployedSingleContinent, country.continent.name);

    // The deploy is sent as a single-country array before the local UI refresh.
    NetworkRisk.Deploy(new []{ country });
    UIManager.game.OnUpdateState();

    return true;
  }

  /// <summary>
  /// Attack a specified country.
  /// </summary>
  /// <returns><c>true</c>, if attack was executed, <c>false</c> otherwise.</returns>
  /// <param name="countryBase">Country base.</param>
  /// <param name="countryTarget">Country target.</param>
  /// <param name="countDiceAttack">Count dice attack.</param>
  /// <param name="countDiceDefend">Count dice defend.</param>
  /// <param name="isShowDice">If set to <c>true</c> is show dice.</param>
  /// <param name="OnConfirmUnitsIfWin">On confirm units if win.</param>
  /// <param name="countUnitsMoveAi">Count units move ai.</param>
  protected override bool ExecuteAttack(Country countryBase, Country countryTarget, int countDiceAttack, int countDiceDefend,
                                        bool isShowDice, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi)
  {
    // 1. Check if combination amount of dices is valid
    if(countDiceAttack < 1 || countDiceAttack > Mathf.Min(3, countryBase.units - 1) ||
       countDiceDefend < 1 || countDiceDefend > Mathf.Min(2, Mathf.Max(countryTarget.units, 1)))
    {
      return false;
    }

    // Reset units on default state
    UIManager.game.units.Clear();

    // 2. Roll the dice
    bool isWonBattle = false;
    // isShowConfirm is sent to the network below and says whether a confirm step follows the dice
    // display; it is cleared when the battle is won or no dice are shown.
    bool isShowConfirm = true;
    Player playerBase   = countryBase.player;
    Player playerTarget = countryTarget.player;

    // 3. Display dice in UI
    int lossAttacker = 0, lossDefender = 0;
    // One roll is made with blitz off; the losses come back through the ref arguments for the dice
    // display.
    if(AttackWithDice(countryBase, countryTarget,
                      countDiceAttack, countDiceDefend,
                      ref lossAttacker, ref lossDefender,
                      OnConfirmUnitsIfWin, countUnitsMoveAi, false))
    {
      isShowConfirm = false;
      isWonBattle   = true;
    }

    if(isShowDice)
    {
      // Calculate amount of dice each player has
      List<Die> diceAttack  = new List<Die>();
      // The dice array holds attack dice at indices 0 to 2 and defence dice at 3 and 4, so the
      // first countDiceAttack and countDiceDefend of each block are picked.
      for(int i = 0; i < countDiceAttack; i++)
      {
        diceAttack.Add(_gameDices.dice[i]);
      }

      List<Die> diceDefend = new List<Die>();
      for(int i = 0; i < countDiceDefend; i++)
      {
        diceDefend.Add(_gameDices.dice[i + 3]);
      }
        
      // The dice tray lists the left side first, so when the attacker sits on the right the
      // players, countries, dice and losses are all passed swapped.
      if(UIManager.game.attackTray.isAttackerLeft)
      {
        UIManager.game.attackDices.ShowDice(true, playerBase, playerTarget, countryBase, countryTarget, diceAttack.ToArray(), diceDefend.ToArray(), lossAttacker, lossDefender);
      }
      else
      {
        UIManager.game.attackDices.ShowDice(false, playerTarget, playerBase, countryTarget, countryBase, diceDefend.ToArray(), diceAttack.ToArray(), lossDefender, lossAttacker);
      }
    }
    else
    {
      isShowConfirm = false;
      // Without the dice display the units panel opens straight away.
      UIManager.game.units.Open();
    }

    // One round is reported, with the confirm flag as its only entry.
    NetworkRisk.AttackResult(playerTarget.idxPlayer, 1, new []{ isShowConfirm });

    return isWonBattle;
  }

  /// <summary>
  /// Single dice attack. Called from ExecuteAttack and ExecuteBlitz.
  /// </summary>
  /// <returns><c>true</c>, if attack with dice was executed, <c>false</c> otherwise.</returns>
  /// <param name="countryBase">Country base.</param>
  /// <param name="countryTarget">Country target.</param>
  /// <param name="countDiceAttack">Count dice attack.</param>
  /// <param name="countDiceDefend">Count dice defend.</param>
  protected override bool AttackWithDice(Country countryBase, Country countryTarget,
                                         int countDiceAttack, int countDiceDefend,
                                         ref int lossAttacker, ref int lossDefender,
                                         GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin,
                                         int countUnitsMoveAi,
                                         bool isFromBlitz, int blitzRound = -1)
  {
    // Roll the dice
    if(_gameDices.RollDice(countryBase, countryTarget,
                           ref countDiceAttack, ref countDiceDefend,
                           ref lossAttacker, ref lossDefender,
                           isFromBlitz, blitzRound))
    {
      // Owners are captured before losses are applied, because the target's owner changes below on
      // a takeover.
      Player playerBase   = countryBase.player;
      Player playerTarget = countryTarget.player;
          
      // Step 1: Apply losses
      countryBase.units  -= lossAttacker;
      // Losses are clamped so neither country drops below zero units.
      countryBase.units   = Mathf.Max(0, countryBase.units);
      countryTarget.units -= lossDefender;
      countryTarget.units = Mathf.Max(0, countryTarget.units);

      // Simulation only needs the outcome
      if(_gameDices.isSimulator) { return countryTarget.units == 0; }

      // TakeOver Target Country
      if(countryTarget.units == 0)
      {
        // Conquest achievements are counted only for the player on this device.
        if(isDevicePlayer)
        {
          Data.achievements.a_conquer5.IncrementAchievement();
          Data.achievements.a_conquer10.IncrementAchievement();
          Data.achievements.a_conquer15.IncrementAchievement();
        }

        // Ownership moves to the attacker while the target still has zero units; the units to move
        // in are chosen afterwards through OnConfirmUnitsIfWin.
        countryTarget.player = playerBase;
        playerBase.countriesConquered.Add(countryTarget);
        playerBase.statsCountriesConquered++;
        NetworkRisk.CountriesConquered(playerBase);

        // Step 1: Check if target player lost all countries
        if(playerTarget.countriesOwn.Length == 0)
        {
          // Step 2: Get all cards from opponent
          int countCards = playerTarget.cards.Count;
          playerBase.cards.AddRange(playerTarget.cards);
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.cards_takeFromPlayer, playerBase, playerTarget.cards.Count);

          // Achievement
          if(playerTarget.isAi)
          {
            // Only expert AIs count towards these achievements, with one counter per map pack and
            // the pirate counter shared with the doom pack.
            switch(playerTarget.ai.difficulty)
            {
              case AI.Difficulty.expert:
              {
                if(PackManager.pack == Data.packs.classic)
                {
                  Data.achievements.a_beat5expertAIclassic.IncrementAchievement();
                }
                else if(PackManager.pack == Data.packs.france)
                {
                  Data.achievements.a_beat5expertAIfrance.IncrementAchievement();
                }
                else if(PackManager.pack == Data.packs.pirate || PackManager.pack == Data.packs.doom)
                {
                  Data.achievements.a_beat5expertAIpirate.IncrementAchievement();
                }
              }
              break;
            }
          }

          if(isDevicePlayer)
          {
            // Achievment
            Data.achievements.a_claimCardsEnemy50.IncrementAchievement(playerTarget.cards.Count);

            // Sound
            Data.audio.sfx_GameTerritoryCardsWon.Play();
          }

          // Step 3: Remove cards from player
          playerTarget.cards = new List<Card>();

          // If player is winner, deduct 30s from timer and enforce trade
          if(isDevicePlayer && countCards > 0)
          {
            if(playerBase.cards.Count >= 5)
            {
              GameManager.game.timePassed = Mathf.Max(0.0f, GameManager.game.timePassed - 30);
              NetworkRisk.SyncTime();
              _cards.StartForceTradeCards();

              UIManager.game.announcement.AddQueue(GameAnnouncement.eType.cardsSeizedLimit, playerBase, countCards, null);
            }
            else
            {
              UIManager.game.announcement.AddQueue(GameAnnouncement.eType.cardsSeized, playerBase, countCards, null);
            }
          }
          else if(playerBase.isAi && countCards > 0)
          {
            if(playerBase.cards.Count >= 5)
            {
              GameManager.game.timePassed = Mathf.Max(0.0f, GameManager.game.timePassed - 30);
              NetworkRisk.SyncTime();

              // The AI trades its best match right away and goes back to deploy mode so the bonus
              // troops can be placed before attacking goes on.
              _cards.ResetTradedCardsBonusTroopCounter();
              _cards.TradeCards(_cards.GetBestCardMatch(playerBase));

              mode = eMode.deploy;
              _cards.RPCIfGotBonusTroops();
            }
          }
        }  
        
        // The move must be at least the number of attack dice and at most all but one unit in the
        // base. Example: 3 dice and 10 units in the base give a range of 3 to 9; with 3 dice and 3
        // units left both bounds are 3.
        int countUnitsMin = countDiceAttack;
        int countUnitsMax = Mathf.Max(countDiceAttack, countryBase.units - 1);

        UIManager.game.units.SetArguments(new []{ playerBase, playerTarget }, new []{ lossAttacker, lossDefender });

        // An AI-supplied move count skips the units picker and is clamped to the units the base
        // can give up: a request of 12 from a base of 8 moves 7.
        if(countUnitsMoveAi != 0)
        {
          countUnitsMoveAi = Mathf.Min(countUnitsMoveAi, countryBase.units - 1);
          OnConfirmUnitsIfWin(countUnitsMoveAi, new []{countryBase, countryTarget}, true);
        }
        else
        {
          UIManager.game.units.Register(Data.copy.ui_game_units_titleAttack, countUnitsMin, countUnitsMax, false, OnConfirmUnitsIfWin,
                                              countryBase, countryTarget);
        }

        // News
        NewsStatistics.attackedThisTurn = true;
        // playersAttacked keeps one flag per player index for the turn, and the count of set flags
        // feeds the aggressive-attack message.
        NewsStatistics.playersAttacked[playerTarget.idxPlayer] = true;

        int playersAttackedCount = 0;
        for(int i = 0; i < NewsStatistics.playersAttacked.Length; i++)
        {
          if(NewsStatistics.playersAttacked[i])
          {
            playersAttackedCount++;
          }
        }

        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_aggressive, countryBase, playersAttackedCount);

        // A base left with a single unit counts as a loss for the streak counters and resets the
        // win streak.
        if(countryBase.units == 1)
        {
          NewsStatistics.battleWinStreak = 0;
          NewsStatistics.battleLoseStreak++;
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_loseStreak, countryBase, NewsStatistics.battleLoseStreak);
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_lose, countryBase);
        }
        else if(countryTarget.units == 0)
        {
          NewsStatistics.battleWinStreak++;
          NewsStatistics.battleLoseStreak = 0;
          int playersConqueredLength = countryBase.player.countriesOwn.Length;
          // Share of the map owned after this conquest. Example: 22 of 42 countries gives 0.52,
          // which sends the 50 percent message; only the highest band passed is reported.
          float playersConqueredPercentage = (float)playersConqueredLength / (float)PackManager.map.countries.Length;

          if(playersConqueredPercentage > 0.75f)
          {
            UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.domination_75p, countryBase);
          }
          else if(playersConqueredPercentage > 0.50f)
          {
            UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.domination_50p, countryBase);
          }
          else if(playersConqueredPercentage > 0.25f)
          {
            UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.domination_25p, countryBase);
          }

          // The remaining-countries count is map size minus owned countries, 42 - 22 = 20 in the
          // example above.
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_nearlyWonGame, countryBase, PackManager.map.countries.Length - playersConqueredLength);
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_winStreak, countryBase, NewsStatistics.battleWinStreak);
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_win, countryBase);
        }
        
        return true;
      }
    }
    // False covers both a refused roll and a roll that left the target with units.
    return false;
  }
      
  /// <summary>
  /// Blitz the specified countryBase, countryTarget and OnConfirmUnitsIfWin.
  /// </summary>
  /// <returns><c>true</c>, if blitz was executed, <c>false</c> otherwise.</returns>
  /// <param name="countryBase">Country base.</param>
  /// <param name="countryTarget">Country target.</param>
  /// <param name="OnConfirmUnitsIfWin">On confirm units if win.</param>
  protected override bool ExecuteBlitz(Country countryBase, Country countryTarget, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi)
  {
    bool isWonBattle   = false;

    // Reset units on default state
    if(UIManager.instance != null) { UIManager.game.units.Clear(); }

    Player playerBase   = countryBase.player;
    Player playerTarget = countryTarget.player;

    // Battle power calculation
    int countUnitsBase      = countryBase.units;
    int countUnitsTarget    = countryTarget.units;
    int countUnitsCombined  = countUnitsBase + countUnitsTarget;
    float battlePowerBase   = (float)(countUnitsBase - 1) / (float)countUnitsTarget;
    int lossAttacker = 0, lossDefender = 0;
    int blitzRound = 0;
    int blitzRoundDisplay = 0;

    if(Platform.isDevelopment)
    {
      _gameDices.debug.DebugAddPackage(countryBase, countryTarget);
    }

    // One entry per possible round, all set to failed at first; the round that wins is cleared and
    // sent to the network. The combined unit count serves as the upper bound on rounds.
    bool[] failedBlitzRounds = new bool[countUnitsCombined];
    int blitzLossAttacker = 0, blitzLossDefender = 0;
    for(int i = 0; i < countUnitsCombined; i++) { failedBlitzRounds[i] = true; }
      for(blitzRound = 0; blitzRound < countUnitsCombined; blitzRound++)
      {
        // Dice are recomputed every round from the units left: a base of 2 units rolls 1 die, a
        // target of 1 unit defends with 1.
        int countDiceAttack = Mathf.Min(3, countryBase.units - 1);
        int countDiceDefend = Mathf.Min(2, countryTarget.units);

        int capturedAttacker = 0, capturedDefender = 0;

        blitzRoundDisplay++;
        // Each round reuses AttackWithDice with the blitz flag and round number, so takeover,
        // cards and news handling is the same as a single attack.
        if(AttackWithDice(countryBase, countryTarget,
          countDiceAttack, countDiceDefend,
          ref capturedAttacker, ref capturedDefender,
          OnConfirmUnitsIfWin,
          countUnitsMoveAi, true, blitzRound))
          {
            // Losses of every round are summed for the labels shown after the loop.
            blitzLossAttacker += capturedAttacker;
            blitzLossDefender += capturedDefender;

            // The colour bleed marks the takeover on the map in the conquering player's colour.
            if(!_gameDices.isSimulator) { countryTarget.ColourBleed(countryBase, countryBase.player.color); }
            isWonBattle = true;
            failedBlitzRounds[blitzRound] = false;
            if(Platform.isDevelopment)
            {
              _gameDices.debug.DebugDiceStats(blitzRound, countryBase, countryTarget, countDiceAttack, countDiceDefend, true, capturedAttacker, capturedDefender, this._gameDices.dice);
            }
            // A won round ends the blitz; the units to move were already handled inside
            // AttackWithDice.
            break;
          }
          else
          {
            failedBlitzRounds[blitzRound] = true;
            blitzLossAttacker += capturedAttacker;
            blitzLossDefender += capturedDefender;

            if(Platform.isDevelopment)
            {
              _gameDices.debug.DebugDiceStats(blitzRound, countryBase, countryTarget, countDiceAttack, countDiceDefend, false, capturedAttacker, capturedDefender, this._gameDices.dice);
            }
          }

          // Attacker cannot continue
          if(countryBase.units <= 1)
          {
            if(_gameDices.isSimulator) { return isWonBattle; }

            isWonBattle = false;

            // Track extreme outcome
            if(countUnitsBase >= 5 && (float)countUnitsBase / (float)countUnitsTarget > 2)
            {
              if(countryBase.player == _player || countryTarget.player == _player)
              {
                Debug.LogError("EXTREME CASE");
                Data.tracking.t_extremeDice.LogEvent("Blitz", "Attack", "StartAtt:" + countUnitsBase + "|StartDef:" + countUnitsTarget + "|EndAtt:" + countryBase.units + "|EndDef:" + countryTarget.units);
              }
            }

            break;
          }
        }

        // blitzRoundDisplay holds the number of rounds played, one more than the index of the last
        // round.
        NetworkRisk.AttackResult(playerTarget.idxPlayer, blitzRoundDisplay, failedBlitzRounds);
        NetworkRisk.SyncPlayerTracking(playerBase, playerTarget);

        // Labels show total losses as "-N" in each owner's colour, only when the game UI exists
        // and the side lost something.
        if(UIManager.game != null)
        {
          if(blitzLossAttacker > 0)
          {
            UIManager.game.action.TriggerLabel(true, countryBase.position, "-" + blitzLossAttacker, playerBase.color);
          }

          if(blitzLossDefender > 0)
          {
            UIManager.game.action.TriggerLabel(true, countryTarget.position, "-" + blitzLossDefender, playerTarget.color);
          }
        }

        return isWonBattle;
      }

  /// <summary>
  /// Checks if targed country can be attacked.
  /// </summary>
  /// <returns><c>true</c>, if attacking is allowed, <c>false</c> otherwise.</returns>
  /// <param name="countryBase">Country base.</param>
  /// <param name="countryTarget">Country target.</param>
  protected override bool CanAttack(Country countryBase, Country countryTarget)
  {
    bool canAttack = false;
    // This assigns the current player to the owner of the base country as a side effect before the
    // checks run.
    _player = countryBase.player;
    // Attacking needs combat mode, two different countries with different owners, at least two
    // units in the base, and links in both directions between the countries.
    if(mode == eMode.combat && countryBase != countryTarget && countryBase.player == _player && countryTarget.player != _player &&
      countryBase.units >= 2 && countryBase.links.Contains(countryTarget) && countryTarget.links.Contains(countryBase))
    {
      canAttack = true;
    }
    return canAttack;
  }

  /// <summary>
  /// Fortify unit on player's countries.
  /// </summary>
  /// <returns><c>true</c>, if fortify was executed, <c>false</c> otherwise.</returns>
  /// <param name="countryFrom">Country move from.</param>
  /// <param name="countryTo">Country move to.</param>
  /// <param name="countUnits">Count units.</param>
  protected override bool ExecuteFortify(Country countryFrom, Country countryTo, int countUnits)
  {
    // The move is allowed only when PackManager reports the two countries as connected; the unit
    // count itself is not checked here.
    bool isSuccessful = PackManager.IsConnected(countryFrom, countryTo);
    if(isSuccessful)
    {
      countryFrom.units -= countUnits;
      countryTo.units += countUnits;

      // With the fortify-once rule and time still on the clock, a successful move ends the phase
      // at once through Next.
      if(GameManager.isFortifyOnce && GameManager.game.timeLeft > 0.0f) { this.Next(false); }

      // NEWS
      NewsStatistics.fortiifedThisTurn = true;
      UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.fortify_amass, countryFrom, countUnits);

      // The move is applied locally before it is sent to the network.
      NetworkRisk.Fortify(countryFrom, countryTo, countUnits);

      return true;
    }
    else
    {
      return false;
    }
  }

  protected override bool NextClaim(bool isAutoSetup)
  {
    // Claiming goes on while any empty country or spare unit remains, passing play clockwise each
    // time.
    if(countEmptyCountries > 0 || countSpareUnits > 0)
    {
      // A player whose connection was lost is skipped before the rotation.
      if(_player.isConnectionLost)
      {
        _player.ForcedSkipEnd();
      }

      // Rotate players
      SetPlayer(nextPlayer, "Next:Claim", "Next clockwise order player");

      // During automatic setup the network and UI refresh is left out for each claim.
      if(!isAutoSetup)
      {
        NetworkRisk.RefreshState();
        NetworkRisk.Vibrate(_player);
        UIManager.game.OnUpdateState();
      }

      return true;
    }
    else
    {
      // Switch to DEPLOY mode
      mode = eMode.deploy;

      EndTurn();
      return false;
    }
  }

  protected override bool NextDeploy(bool isAutoSetup)
  {
    // Check if there are too many cards, if more than forced card trading limit, do trade
    if(_player.cards.Count >= 5)
    {
      DOVirtual.DelayedCall(1.5f, ()=>
      {
        ShowWarning(Data.copy.popup_gameDeployExceedCards);
      });

      // Forced for AI
      if(_player.isAi)
      {
        _cards.ResetTradedCardsBonusTroopCounter();
        // An AI trades its best match; on success it stays in deploy with true so the bonus troops
        // can still be placed.
        if(_cards.TradeCards(_cards.GetBestCardMatch(_player)))
        {
          _cards.RPCIfGotBonusTroops();
          return true;
        }
      }
      // Soft Forced for Human
      else
      {
        // A human is sent to the cards tray after one second and kept in deploy; if the tray is
        // already open the method ends with false below.
        if(UIManager.game.currentTray != BaseTray.eTray.gameCards)
        {
          UIManager.instance.StartCoroutine(DelayedOpenTray(BaseTray.eTray.gameCards, 1.0f));
          return false;
        }
      }
    }
    else if(_player.Units == 0)
    {
      // Change state to ATTACK
      mode = eMode.combat;

      if(isDevicePlayer)
      {
        UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack1);
      }

    // NETWORK
      NetworkRisk.RefreshState();
      UIManager.game.OnUpdateState();

      // Leaving deploy ends any forced card trade started in this turn.
      _cards.EndForceTradeCards();

      // NEWS
      if(!NewsStatistics.tradedCardsThisTurn)
      {
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.cards_dontTurnIn, _player);
      }

      return true;
    }
    else
    {
      // Show/Alert: Still have units left
      ShowWarning(Data.copy.popup_gameDeployRemainUnits, _player.Units);
      return false;
    }

    return false;
  }

  protected override bool NextCombat(bool isAutoSetup)
  {
    // Change mode to fortify
    mode = eMode.fortify;

    // NETWORK
    NetworkRisk.RefreshState();
    UIManager.game.OnUpdateState();

    if(Settings.isTutorialGame && isDevicePlayer)
    {
      // The tutorial step depends on whether the device player has a highlighted country to move
      // from and more than one country: if so the first fortify tutorial is shown, otherwise the
      // third.
      if(!Data.tutorial.tutorial_fortify1.HasBeenSeen || !Data.tutorial.tutorial_fortify3.HasBeenSeen)
      {
        int isMoveOption = 0;
        int isCountries  = 0;
        foreach(Country country in PackManager.map.countries)
        {
          if(country.player.isDevice)
          {
            isCountries++;
            if(country.highlighted)
            {
              isMoveOption++;
            }
          }
        }

        if(isMoveOption > 0 && isCountries > 1)
        {
          UIManager.game.tutorial.Show(Data.tutorial.tutorial_fortify1);
        }
        else
        {
          UIManager.game.tutorial.Show(Data.tutorial.tutorial_fortify3);
        }
      }
    }

    // NEWS
    if(!NewsStatistics.attackedThisTurn)
    {
      UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.attack_noAttack, _player);
    }

    return true;
  }

  protected override bool NextFortify(bool isAutoSetup)
  {
    // NEWS
    if(!NewsStatistics.fortiifedThisTurn)
    {
      UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.fortify_skip, _player);
    }

    EndTurn();

    return true;
  }

  protected override void ForceNextClaim()
  {
    // Let's check of there are any open countries left
    List<Country> emptyCountries = new List<Country>();
    foreach(Country country in PackManager.map.countries)
    {
      if(country.player == null)
      {
        emptyCountries.Add(country);
      }
    }

    if(emptyCountries.Count > 0)
    {
      Country countryRandom = emptyCountries[Random.Range(0, emptyCountries.Count)];
      countryRandom.player = _player;
      countryRandom.units  = 1;
      _player.Units--;

      UIManager.game.action.TriggerLabel(true, countryRandom.position, "+1", _player.color);
      UIManager.game.action.TriggerSelection(true, countryRandom);
      UIManager.game.OnUpdateState();
    }
    else
    {
      // Reinforce a random own country
      Country[] countriesOwn = _player.countriesOwn;

      if(countriesOwn.Length > 0 && _player.Units > 0)
      {
        Country countryRandom = countriesOwn[Random.Range(0, countriesOwn.Length)];
        countryRandom.units++;
        _player.Units--;

        UIManager.game.action.TriggerLabel(true, countryRandom.position, "+1", _player.color);
        UIManager.game.action.TriggerSelection(true, countryRandom);
      }
      else
      {
        Debug.Log("Done, nothing left?");
      }
    }

    // Next is called whether or not a unit was placed, so the claim rotation goes on.
    Next(false);
  }

  protected override void ForceNextDeploy()
  {
    // Pending trades and leftover units are resolved before the turn ends.
    ResolveForceTrade();
    EndTurn();
  }

  protected override void ForceNextCombat()
  {
    ResolveForceTrade();

    // An open attack tray is closed before the turn ends so no attack UI stays up for the next
    // player.
    if(UIManager.game.currentTray == BaseTray.eTray.gameAttackTray)
    {
      UIManager.game.CloseAllAttackUi();
    }

    EndTurn();
  }

  protected override void ForceNextFortify()
  {
    EndTurn();
  }

  /// <summary>
  /// End the turn and switch to next player.
  /// </summary>
  protected override void EndTurn()
  {
    // Forced trading is ended first so it does not carry over to the next player.
    _cards.EndForceTradeCards();

    UIManager.game.attackPlayers.HideFigures();

    // Restore units on emptied countries and reset battle moves
    foreach(Country c in PackManager.map.countries)
    {
      // Countries left at zero or fewer units are restored. When a battle move was recorded and
      // the base is still owned by the same player, the country gets that move count, at least 1,
      // and the base is set to 1; otherwise it gets 1.
      if(c.player != null && c.units <= 0)
      {
        if(c.unitsBattleMoveMax > 0 && c.unitsBattleCountryBase != null && c.player == c.unitsBattleCountryBase.player)
        {
          c.units = Mathf.Max(1, c.unitsBattleMoveMax);
          c.unitsBattleCountryBase.units = 1;
        }
        else
        {
          c.units = 1;
        }
      }

      // Battle-move data is cleared on every country, restored or not, so it never reaches the
      // next turn.
      c.unitsBattleMoveMax = 0;
      c.unitsBattleCountryBase = null;
    }

    // A card is drawn only when the player conquered at least one country this turn; an empty pool
    // gives a warning.
    if(_player.countriesConquered.Count > 0)
    {
      Card cardDraw = _cards.cardsPool.Draw();

      if(cardDraw != null)
      {
        _player.cards.Add(cardDraw);

        if(!isSkipUi && isDevicePlayer)
        {
          UIManager.game.announcement.Open(GameAnnouncement.eType.cardsReceived, _player, 1);
        }
      }
      else
      {
        ShowWarning(Data.copy.popup_gameFortifyExceededCards, _player.name);
      }
    }

    // Reset conquered countries
    _player.countriesConquered = new List<Country>();
    NetworkRisk.CountriesConquered(_player);

    // If during the turn connection was lost -> Skip Player
    if(_player.isConnectionLost) { _player.ForcedSkipEnd(); }

    // Achievements
    if(isDevicePlayer)
    {
      // The conquest achievements count within one turn, so they are reset to zero when it ends.
      Data.achievements.a_conquer5.SetAchievementValue(0);
      Data.achievements.a_conquer10.SetAchievementValue(0);
      Data.achievements.a_conquer15.SetAchievementValue(0);
    }

    NewsStatistics.ResetNewsStats();

    // Switch player to next
    if(mode == eMode.claim)
    {
      // During claiming the next player is found counter-clockwise by index. Example: 4 players
      // and current index 0 gives (0 - 1 + 4) % 4 = 3; adding the length keeps the index from
      // going negative.
      int currentPlayerIndex = System.Array.IndexOf(GameManager.players, _player);

      // Counter-clockwise
      SetPlayer(GameManager.players[((currentPlayerIndex - 1) + GameManager.players.Length) % GameManager.players.Length], "EndRound:Claim", "Switch to next player in counter clockwise order");
    }
    else
    {
      UIManagerCast.ResetIdleTime();
      // Outside claiming the next available player is picked and the turn counter goes up.
      SetPlayer(nextPlayer, "EndRound:Attack/Fortify", "Choose next available player");
      _turnsPassed++;
    }

    // TRACKING
    _player.TrackMove();

    // Track turn
    if(isDevicePlayer)
    {
      Data.tracking.t_Game_turn.LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap,
                                         new Dimension[]
                                         {
                                           Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
                                           Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium),
                                           Dimension.Set(DimensionIndexes.GAMEID, DTracking.RoomID),
                                           Dimension.Set(DimensionIndexes.ISHOST, DTracking.isHost),
                                           Dimension.Set(DimensionIndexes.PLAYERPOSITION, DTracking.PlayerPosition)
                                         },
                                         new Metric[]
                                         {
                                           Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
                                           Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
                                           Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
                                           Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed)
                                         });

      // The 15-turn achievement checks the device player's move count.
      if(_player.statsMoved >= 15)
      {
        Data.achievements.a_gameTurns15.IncrementAchievement();
      }
    }

    // Start next (possible AI) turn
    StartTurn();
  }

  /// <summary>
  /// Auto handout units instead of using cards.
  /// </summary>
  protected override void HandoutUnits()
  {
    // Units are only handed out during DEPLOY mode
    if(mode == eMode.deploy)
    {
      // Bonus units based on countries owned by the player (3 own countries = +1 unit, at least 3 units)
      int _countriesBonus = 0;
      int _countriesCount = 0;
      foreach(Country country in PackManager.map.countries)
      {
        // Countries are counted by scanning the whole map for the current player as owner.
        if(country.player == _player && _player != null)
        {
          _countriesCount++;
        }
      }

      _countriesBonus = Mathf.Max(3, Mathf.FloorToInt(_countriesCount / 3));
      _player.Units += _countriesBonus;

      int[] _continentBonuses;
      string[] _continentNames;
      Continent[] continents = GetOwnedContinents(_player);
      _continentBonuses      = new int[continents.Length];
      _continentNames        = new string[continents.Length];
      // Every fully owned continent adds its bonus; bonuses and localized names are stored side by
      // side for the announcement.
      for(int i = 0; i < continents.Length; i++)
      {
        _player.Units += continents[i].bonus;
        _continentBonuses[i] = continents[i].bonus;

        // German, French, Spanish and Italian use their own name fields; every other language uses
        // the default name.
        if(RiskUser.language == DTranslation.eLanguage.de)
        {
          _continentNames[i] = continents[i].name_de;
        }
        else if(RiskUser.language == DTranslation.eLanguage.fr)
        {
          _continentNames[i] = continents[i].name_fr;
        }
        else if(RiskUser.language == DTranslation.eLanguage.es)
        {
          _continentNames[i] = continents[i].name_es;
        }
        else if(RiskUser.language == DTranslation.eLanguage.it)
        {
          _continentNames[i] = continents[i].name_it;
        }
        else
        {
          _continentNames[i] = continents[i].name;
        }
      }

      // The announcement is shown for humans and for AIs that are not fast-forwarding.
      if(!_player.isAi || !_player.ai.time.isFastForward)
      {
        GameAnnouncementUnitsReceived customA = new GameAnnouncementUnitsReceived(_player, _countriesBonus, _countriesCount, _continentBonuses, _continentNames);
        UIManager.game.announcement.Open(GameAnnouncement.eType.unitsReceived, _player, 0, customA);

        // Send to clients
        if(NetworkManager.isConnected && NetworkManager.isHost && UIManager.current.state != BaseScreen.eState.game)
        { // Host is not in game, delay
          DOVirtual.DelayedCall(2.0f, ()=>
            {
              NetworkRisk.ShowReceivedUnits(_player, _countriesBonus, _countriesCount, _continentBonuses, _continentNames);
            });
        }
        else
        {
          NetworkRisk.ShowReceivedUnits(_player, _countriesBonus, _countriesCount, _continentBonuses, _continentNames);
        }
      }

      UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.domination_totalTroops, _player, _player.totalUnits);
      
      // News: LowTroopCount, HighTroopCount
      if(continents.Length > 0)
      {
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.draft_highTroop, continents[UnityEngine.Random.Range(0, continents.Length)], _player.Units);
      }
      else
      {
        Country[] countries = GetOwnedCountries(_player);
        if(countries.Length > 0)
        {
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.draft_highTroop, countries[UnityEngine.Random.Range(0, countries.Length)], _player.Units);
        }
        else
        {
          UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.draft_highTroop, _player, _player.Units);
        }
      }

      UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.draft_lowTroop, _player, _player.Units);
    }
  }

  #region Private
  /// <summary>
  /// Resolves the card force trade forcing.
  /// </summary>
  private void ResolveForceTrade()
  {
    // FORCE TRADE
    _cards.ResetTradedCardsBonusTroopCounter();
    // At five or more cards up to two trades are made, each only when the best match gives a
    // bonus.
    if(_player.cards.Count >= 5)
    {
      if(_cards.GetMinCardsBonus(_player) > 0)
      {
        _cards.TradeCards(_cards.GetBestCardMatch(_player));
      }

      if(_cards.GetMinCardsBonus(_player) > 0)
      {
        _cards.TradeCards(_cards.GetBestCardMatch(_player));
      }
    }

    // Send all bonus card traded troops to player
    _cards.RPCIfGotBonusTroops();
    
    // Units left over are spread one at a time over the player's countries.
    if(_player.Units > 0 && _player.countriesOwn.Length > 0)
    {
      // Find equalized countries
      Country[] countries = _player.countriesOwn;
      float countryUnitAverage = 0;

      foreach(Country country in countries)
      {
        countryUnitAverage += country.units;
      }

      // The average is computed once before deploying. Example: countries with 1, 5 and 6 units
      // average 4.
      countryUnitAverage /= countries.Length;

      // Balance these countries or deploy to random
      for(int i = 0, j = _player.Units; i < j; i++)
      {
        bool isLowest = false;
        foreach(Country country in countries)
        {
          if(country.units < countryUnitAverage || country.units == 1)
          {
            Deploy(country, 1);
            isLowest = true;
            break;
          }
        }

        // Reinforce leftovers random
        if(!isLowest && _player.Units > 0)
        {
          Deploy(countries[Random.Range(0, countries.Length)], 1);
        }
      }
    }

    // Reset trade data
    UIManager.game.cards.cardsMatch = new List<int>();

    // Close tray if open
    UIManager.game.CloseTray(BaseTray.eTray.none);
  }
  #endregion
}
