using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;

//represents a player
public class Player : PhotonUser {

    public List<Card> cards = new List<Card>();

    public int idxSmiley = -1;

    public int unitsInitial;
    public float timeLastTouch;
    public bool hasSendInactiveWarning = false;
    public int unitsReadOnly;

    public int idxColor;

    public bool isQuit;
    public int countQuitBlessing;


    public bool isSpectator;


    //some of the player may be bots needing a different Controller code to control the game as an offline game to play
    //upon idle from a real user take over by the AI
    #region AI logic

    public AI ai;
    public PhotonPlayer photonPlayer;

    //Stats offline and online
    public AI automatedAi;
    public int statsDefeated;
    public int statsLost;
    public int statsMoved;
    public int statsMovedAutomated;
    public int statsMovedOffline;
    public int statsCountriesConquered;

    public List<Country> countriesConquered = new List<Country>();
    public bool isBlitzMode = true;
    /// <summary>
    /// One counter per die face. Index 0..5 matches the 0-based Die value.
    /// </summary>
    public int[] statsDice = new int[6];

    public Player(string name)
    {
        this.name = name;
    }

    //history tracing of inactivity to turn AI on/of
    public float TimeInactive
    {
        // Uses unscaled time, so pausing or time scaling does not stop the inactivity clock.
        get { return Time.unscaledTime - timeLastTouch; }
    }

    //Wrap unit counter and make it non-destructible when unused
    public int Units
    {
        get { return unitsReadOnly; }
        set
        {
            // unitsInitial is updated when units grow, or when they drop to zero or below (clamped
            // to 0). Plain decreases keep the earlier peak, so unitsInitial holds the last raised
            // total.
            if(value > unitsReadOnly || value <= 0)
            {
                unitsInitial = Mathf.Max(value,0);
            }
            unitsReadOnly = value;
        }
    }

    public int idxPlayer
    {
        get
        {
            if (GameManager.game != null && GameManager.players.Length > 0)
            {
                // Returns -1 if this player is not in GameManager.players.
                return System.Array.IndexOf(GameManager.players, this);
            }
            else
            {
                return 0;
            }
        }
    }

    public Color color
    {
        get {

            // idxColor must be a valid index into Config.colors.
            return Config.colors [idxColor];
        }
    }

    public Sprite spriteRank
    {
        get {
            if (!isAi) { return DPlayerRating.GetRatingFromRank (rank, isAdult).GetMedal (false);}
            else { return Assets.Get<Sprite> ("icon_robot_large"); }
        }
    }

    //count th sum of the players units on the board and his own units
    public int totalUnits{
        get {
            int count = Units;
            foreach (Country c in countriesOwn)
                count += c.units;
            return count;
        }
    }

    public AI currentAI { get {
            // A bot's own AI takes priority over a temporary automation of a human.
            if (isAi) { return ai; }
            else if (IsAutomated) { return automatedAi; }
            return null; }
    }

    public void SetupAI(AI.Type type, AI.Difficulty difficulty)
    {
        ai = AI.CreateAI (type, this,difficulty, AI.Focus.continents);
    }
    public void RemoveAi()
    {
        // Only a bot's own AI is stopped here. An automatedAi, if any, stays.
        if (isAi)
        {
            ai.StopAction();
            ai = null;
        }
    }

    public bool isAi
    {
        get { return ai != null;}
    }

    public bool IsAutomated
    {
        get
        {
            return automatedAi != null;
        }
        set
        {
            // Bots already have an AI, so automation of a bot is ignored.
            if (isAi) { return; }

            if (value != IsAutomated)
            {
                if (value)
                {
                    automatedAi = AI.CreateAI(GameManager.game.GetAutomatedBotType(), this, AI.Difficulty.expert, AI.Focus.continents);
                    UnityEngine.Debug.Log("Assign new bot: " + automatedAi.difficulty);

                    // The new AI only starts acting immediately if it is this player's turn.
                    // Fast-forward is switched off first.
                    if (GameManager.game.player == this)
                    {
                        UnityEngine.Debug.Log("automatedAi: StartAction()");
                        GameManager.game.isFastForward = false;
                        automatedAi.StartAction(false);
                    }
                }
                else
                {
                    automatedAi.StopAction();
                    automatedAi = null;
                }
            }

            // Clearing automation always resets the warning flag, even when automation was already
            // off, so a new inactivity warning can be sent later.
            if(value == false)
            {
                hasSendInactiveWarning = false;
            }
        }
    }

    #endregion

    #region Human player

    public void SetupHuman(bool isHost)
    {
        // Only the host writes its own local Photon data.
        if (isHost) { SetLocalPhotonData(); }
    }

    //Track Stats for high-scores
    public void OnDefeated()
    {
        if (!GameManager.game.playersLost.Contains(this))
        {
            UnityEngine.Debug.Log("<color=#ff0000>Add</color> Defeated <color=#" + ToolsColor.ColorToHex_24bit(color) + ">" + name + "</color>");
            GameManager.game.playersLost.Add(this);
        }
    }



    #endregion

    #region Network player

    public void SetupNet(PhotonPlayer photonPlayer)//host creates network player of the rest of the players via their REMOTE ID and user data
    {
        // Photon user data is read before the reference is stored, so isOnline stays false until
        // setup completes.
        GetPhotonData(photonPlayer);
        this.photonPlayer = photonPlayer;
    }

    public bool isOnline
    {
        get
        {
            // Only players still listed in NetworkManager.players count. An ID of -1 is treated as
            // not online.
            return photonPlayer != null && photonPlayer != null && photonPlayer.ID != -1 && NetworkManager.players.Contains(photonPlayer);
        }
    }

    //a player of an online game who has a server session but is no longer among the connected players
    public bool isConnectionLost
    {
        get
        {
            if (isAi) { return false; }
            if (Config.setupGameType == Config.eGameSetupType.localGroup || Config.setupGameType == Config.eGameSetupType.localSingle) { return false; }//in local games we loose and gain connectitiy as we please

            // A non-empty server session without a live connection means the player dropped, not
            // that they never joined.
            return serverSession != string.Empty && !isOnline;
        }
    }

    //Root condition of the multiplayer system
    //Determine which player is logged in one many devices (for instance same wifi, with the player , android consoleboy and ipad)
    public bool isDevice // is device of user
    {
        get
        {
            if (GameManager.game == null || GameManager.game.player == null) { return false; }
            if (isAi) { return false; }

            if (Config.SetupIsOnline)
            {
                // Online, only the logged-in user's own player belongs to this device.
                if (userId == RiskUser.UserID) { return true; }
            }
            else
            {
                int userCount = 0;
                foreach (Player p in GameManager.players)
                {
                    if (!p.isAi) { userCount++; }
                }

                // With exactly one human in a local game, that human's device is this one,
                // whatever the turn.
                if (userCount == 1) { return true; }

                if (!GameManager.game.player.isAi)
                {
                    // In local multiplayer the device belongs to whoever's turn it is.
                    return GameManager.game.player == this;
                }
                else
                {
                    //Controller takes over
                    //all players are on this device as dequeue only skips AI player and this is the neccessary spectator logic
                    return true;
                }

            }

            return false;

        }
    }

    #endregion

    //backup unique id for the game, using Username is insufficient, as users can coose their names freely as long they don't play on same device
    public string multiplayerId {
        // Combines device and name, so two players with the same name on different devices stay
        // distinct.
        get { return deviceId + "_" + name; }
    }

    //to eqaluate your units and check for braces
    public Country[] countriesOwn
    {
        get
        {
            List<Country> list = new List<Country>();
            // This is rebuilt from the whole map on each access. Repeated use in a loop rescans
            // the map each time.
            foreach (Country c in PackManager.map.countries)
            {
                if (c.player == this)
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }
    }

    //all countries owned by other players
    public Country[] countriesEnemy
    {
        get
        {
            List<Country> list = new List<Country>();
            foreach (Country c in PackManager.map.countries)
            {
                // Includes countries whose player is null, if the map has any.
                if (c.player != this)
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }
    }

    public int countriesOwnPercentage
    {
        get
        {
            int n = PackManager.map.countries.Length;
            // Rounds up, so owning one of 42 countries shows 3%. Any ownership above zero shows at
            // least 1%.
            return countriesOwn.Length == 0 ? 0 : Mathf.CeilToInt((float)countriesOwn.Length / n * 100);
        }
    }

    
    public Continent[] continentsOwn
    {
        get {

            // The owned list is cached once, because the property rescans the map on every call.
            Country[] countriesOwn = this.countriesOwn;
            Continent[] continents = PackManager.map.continents;

            Dictionary<Continent, int> countOwnedByContinent = new Dictionary<Continent, int>();

            List<Continent> continentsOwn = new List<Continent>();

            foreach (Continent c in continents)
            {
                foreach (Country country in c.countries)
                {
                    if (countriesOwn.Contains(country))
                    {
                        if (!countOwnedByContinent.ContainsKey(c)) { countOwnedByContinent.Add(c, 1); }
                        else { countOwnedByContinent[c]++; }
                    }
                }

                // A continent counts only when every one of its countries is owned. Continents
                // with no countries are never counted.
                if (countOwnedByContinent.ContainsKey(c) && countOwnedByContinent[c] == c.countries.Length)
                {
                    continentsOwn.Add(c);
                }
            }

            return continentsOwn.ToArray();
        }
    }

    public int continentsOwnBonus
    {
        get
        {
            int value = 0;
            Continent[] continents = continentsOwn;

            foreach(Continent c in continents)
            {
                value += c.bonus;
            }

            return value;
        }
    }
    
    public float statsTimePlayed
    {
        // Measured from the game start with scaled time, so it is the same for every player and
        // not per-player play time.
        get { return Time.time - GameManager.game.timeStarted; }
    }

    public void TrackDice(params Die[] dice)
    {
        for (int i = 0; i < dice.Length; i++)
        {
            // A die value outside 0..5 would throw IndexOutOfRangeException.
            statsDice[dice[i].value]++;
        }
    }

    public void TrackWon(int unitsDefeated)
    {
        statsDefeated += unitsDefeated;

        // All three troop achievements are incremented by the same amount each time.
        Data.achievements.a_troops1000.IncrementAchievement(unitsDefeated, true);
        Data.achievements.a_troops5000.IncrementAchievement(unitsDefeated, true);
        Data.achievements.a_troops10000.IncrementAchievement(unitsDefeated, true);
    }

    public void TrackLost(int unitsLost)
    {
        statsLost += unitsLost;
    }

    public void TrackMove()
    {
        statsMoved++;

        if (IsAutomated) { statsMovedAutomated++; }
        // Moves by a player without a live connection count as offline, which includes local and
        // AI players.
        if (!isOnline) { statsMovedOffline++; }
    }

    private bool isForcedSkipping = false;

    public bool ForcedSkipStart()
    {
        // Only one forced skip is scheduled at a time. ForcedSkipEnd must be called to allow the
        // next.
        if (!isForcedSkipping)
        {
            isForcedSkipping = true;
            // The last argument makes the 2.5 s delay ignore time scale, so the skip fires even
            // while paused.
            DOVirtual.DelayedCall(2.5f, GameManager.game.ForceNext, true);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void ForcedSkipEnd()
    {
        isForcedSkipping = false;
    }
}
