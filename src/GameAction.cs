/*
 * Shows short visual feedback on the game map: particle explosions, floating text labels, the
 * country selection and arrows. Init clones each template into a fixed pool of COUNT_COPIES
 * objects and hides them. The Trigger methods then take the next pooled object in rotation through
 * GetIterative, so an object still playing is reused once the pool wraps. Every Trigger call stops
 * early when the current UI screen is not the game screen, and explosions and non-empty arrow sets
 * are also skipped while an AI player is fast-forwarding. A call is forwarded to NetworkRisk only
 * when isMaster is true and NetworkRisk.isCurrentPlayer holds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// visual game actions (explosions, labels, selections, arrows), mirrored to the cast screen and the network
/// </summary>
public class GameAction : BaseModule
{
    #region VARIABLES
    /// <summary>
    /// Size of every pool. GetIterative wraps at this value, so after eight triggers the same
    /// pooled object comes round again.
    /// </summary>
    private const int COUNT_COPIES = 8;
    private GameObject[] _closeExplosions;
    private GameObject[] _distantExplosions;
    private GameActionLabel[] _labels;
    private GameActionLabel[] _labelsCast;
    /// <summary>
    /// Base particle start sizes keyed by particle system name. Big explosions scale from these
    /// stored values, so a reused pool object never compounds an earlier scaling.
    /// </summary>
    private Dictionary<string, float> _explosionStartSize;
    private Country[] _countrySelection;
    /// <summary>
    /// Rotation position per pool, keyed by the array instance itself, so each pool cycles
    /// independently.
    /// </summary>
    private Dictionary<object, int> _iterator;

    /// <summary>
    /// True when a game tray, tooltip or popup covers the map. Labels are then not drawn, and under
    /// the battle camera explosions switch to the sprite-sheet pool.
    /// </summary>
    private bool isUIOverlapping
    {
        get { return
                UIManager.game.currentTray == BaseTray.eTray.gameCards ||
                UIManager.game.currentTray == BaseTray.eTray.gamePause ||
                UIManager.game.currentTray == BaseTray.eTray.gamePlayers ||
                UIManager.game.currentTray == BaseTray.eTray.gameSettings ||
                UIManager.game.currentTray == BaseTray.eTray.gameAnnouncement ||
                UIManager.overlay.tooltip.isOpen ||
                UIManager.overlay.popup.isOpen;
        }
    }

    private bool isPlayerFastForward
    {
        get { return GameManager.game.player != null && GameManager.game.player.isAi && GameManager.game.player.ai.time.isFastForward; }
    }

    private bool isInvalid
    {
        // Shared guard used by every Trigger method.
        get { return UIManager.current.state != BaseScreen.eState.game; }
    }

    public Country[] countrySelection 
    {
        get { return _countrySelection; }
        protected set { _countrySelection = value; }
    }
    #endregion

    #region INITIALIZATION
    public override void Init()
    {
        //explosion start sizes
        _explosionStartSize = new Dictionary<string, float>();
        // An empty array rather than null, so readers of countrySelection can iterate before any
        // selection arrives.
        _countrySelection = new Country[0];

        //clone out object pools
        _iterator = new Dictionary<object, int>();

        // Must run before CopyAssets below deactivates the template. GetComponentsInChildren skips
        // inactive objects by default, so run later it would find no particle systems.
        var particles = go.transform.Find("goExplosion").gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var p in particles)
            _explosionStartSize.Add(p.name, p.startSize);

        //crossover references
        var goMaster = UIManager.instance.gameObject.transform.Find("Game Screen/Map/txtAction");
        var goCast = UIManagerCast.instance.gameObject.transform.Find("Game Screen Cast/UnitsContainer/txtAction");

        // The component is added to both templates before cloning, so each clone carries its own
        // GameActionLabel for CopyAssets<GameActionLabel> to fetch.
        goMaster.gameObject.AddComponent<GameActionLabel>();
        goCast.gameObject.AddComponent<GameActionLabel>();

        //clone the asset out
        _closeExplosions = CopyAssets(go.transform.Find("goExplosion").gameObject, null);
        _distantExplosions = CopyAssets(go.transform.Find("goExplosionSheet").gameObject, null);
        // Label clones are parented to the template's parent so they sit on the same canvas.
        // Explosions get a null parent and live at the scene root.
        _labels = CopyAssets<GameActionLabel>(goMaster.gameObject, goMaster.parent);
        _labelsCast = CopyAssets<GameActionLabel>(goCast.gameObject, goCast.parent);

        // Clones start hidden and the Trigger methods activate them on demand.
        for (int i = 0; i < COUNT_COPIES; ++i)
        {
            _closeExplosions[i].SetActive(false);
            _distantExplosions[i].SetActive(false);
            _labels[i].gameObject.SetActive(false);
            _labelsCast[i].gameObject.SetActive(false);
        }
    }
    #endregion

    #region CLEARING
    /// <summary>
    /// Labels are ended through Kill rather than just deactivated, so their running tweens stop as
    /// well.
    /// </summary>
    public void ClearScreen()
    {
        foreach (var obj in _closeExplosions)
            if (obj.activeSelf)
                obj.SetActive(false);

        foreach (var obj in _distantExplosions)
            if (obj.activeSelf)
                obj.SetActive(false);

        foreach (var obj in _labels)
            if (obj.gameObject.activeSelf)
                obj.Kill();
    }
    #endregion

    #region CALLS
    public void TriggerExplosion(bool isMaster, Vector3 pos, Color color, bool isBig)
    {
        if (isPlayerFastForward || isInvalid)
            return;
        
        // The sprite-sheet explosions are used only when the last camera type was the battle
        // camera and UI also covers the map. Otherwise the particle explosions are used.
        bool isTether = UIManager.game.camera.lastType == GameCamera.eType.attackBattle;
        bool isUIOver = isTether && isUIOverlapping;

        //play audio
        Data.audio.sfx_GameExplosion.Play();

        //set object
        var go = GetIterative<GameObject>(isUIOver ? _distantExplosions : _closeExplosions);
        
        go.SetActive(true);
        // The height is fixed at 23 whatever pos.y is, so every explosion sits at the same level.
        go.transform.position = new Vector3(pos.x, 23f, pos.z);

        var particles = go.GetComponentsInChildren<ParticleSystem>();
        foreach (var p in particles)
        {
            // Only the rocks system takes the caller's colour. Other systems keep their template
            // colours.
            if (p.name == "explosionRocks")
                p.startColor = color;

            // The size is the stored base times 3 when big, e.g. base 2 gives 6. Systems whose
            // names are not stored keep their current size.
            if (_explosionStartSize.ContainsKey(p.name))
                p.startSize = _explosionStartSize[p.name] * (isBig ? 3f : 1f);

            p.Play();
            p.enableEmission = true;
        }

        //shake camera
        UIManager.game.camera.Shake();

        if (isMaster && NetworkRisk.isCurrentPlayer)
            NetworkRisk.TriggerExplosion(pos, color, isBig);
    }

    public void TriggerLabel(bool isMaster, Vector3 pos, string copy, Color color)
    {
        if (isInvalid)
            return;
        
        //audio
        if (copy.StartsWith("+"))
            Data.audio.sfx_GameUnitDeployed.Play();

        // When UI covers the map no label is shown, but the call is still forwarded below.
        if (!isUIOverlapping)
        {
            //get our next label
            var next = GetIterative<GameActionLabel>(_labels);

            next.gameObject.SetActive(true);
            next.text = copy;
            next.color = color;

            // The main label starts 40 units above pos. The cast label below starts at pos itself
            // and uses the cast camera and canvas.
            next.Tween(pos + Vector3.up * 40f, Camera.main, UIManager.game.canvas, new Vector3(0f, 40f, 30f));

            if (UIManagerCast.game.isActive)
            {
                var nextCast = GetIterative<GameActionLabel>(_labelsCast);

                nextCast.gameObject.SetActive(true);
                nextCast.text = copy;
                nextCast.color = color;

                nextCast.Tween(pos, UIManagerCast.camera, UIManagerCast.game.canvas, new Vector3(0f, 40f, 30f));
            }
        }
        
        if (isMaster && NetworkRisk.isCurrentPlayer)
            NetworkRisk.TriggerLabel(pos, copy, color);
    }

    public void TriggerSelectionClear(bool isMaster)
    {
        TriggerSelection(isMaster, new Country[0]);
    }

    public void TriggerSelection(bool isMaster, params Country[] countries)
    {
        if (isInvalid)
            return;

        if (GameManager.game == null || GameManager.game.player == null || UIManager.current.state != BaseScreen.eState.game)
            return;

        //always clear when deselecting a country
        if (countries.Length == 0)
            TriggerArrowsClear(false);

        // The selection is stored and the map redrawn only when the turn player is not this
        // device's player, or is AI.
        if (GameManager.game.player != GameManager.game.devicePlayer || GameManager.game.player.isAi)
        {
            countrySelection = countries;
            UIManager.game.map.OnUpdateState();
        }

        if (isMaster && NetworkRisk.isCurrentPlayer)
            NetworkRisk.TriggerSelection(countries);
    }

    public void TriggerArrowsClear(bool isMaster)
    {
        // Clearing passes an empty pair list to the main overload. Its fast-forward check blocks
        // only non-empty lists, so a clear still gets through.
        TriggerArrows(isMaster, false, new Country[0][]);
    }

    public void TriggerArrowsFortify(bool isMaster, bool isFlat, Country A, Country B)
    {
        TriggerArrows(isMaster, isFlat, GameMapArrowExtension.GetFortifyPath(A, B));
    }

    public void TriggerArrows(bool isMaster, bool isFlat, Country A)
    {
        if (isPlayerFastForward || isInvalid)
            return;

        //find the targets
        var targets = new List<int>();
        // Pairs A with each linked country owned by another player. For example, links [B own, C
        // enemy, D enemy] give targets [1, 2] and pairs {A,C} and {A,D}.
        for (int i = 0; i < A.links.Count; ++i)
            if (A.links[i].player != A.player)
                targets.Add(i);

        //get the pairs
        var pairs = new Country[targets.Count][];
        for (int i = 0; i < targets.Count; ++i)
            pairs[i] = new Country[2] { A, A.links[targets[i]] };

        TriggerArrows(isMaster, isFlat, pairs);
    }

    public void TriggerArrows(bool isMaster, bool isFlat, Country A, Country B)
    {
        if (isPlayerFastForward || isInvalid)
            return;
        var pairs = new Country[1][];
        pairs[0] = new Country[2] { A, B };

        TriggerArrows(isMaster, isFlat, pairs);
    }

    public void TriggerArrows(bool isMaster, bool isFlat, Country[][] pairs)
    {
        // Fast-forward blocks only non-empty pair lists, so clears still get through.
        if (GameManager.game == null || UIManager.current.state != BaseScreen.eState.game || (isPlayerFastForward && pairs.Length > 0) || isInvalid)
            return;

        if (GameManager.game.player == null || GameManager.game.devicePlayer == null)
            return;

        //filter out mirror pairs for flat arrows
        //otherwise this is just unreadable
        if (isFlat)
        {
            var temp = new List<Country[]>();
            foreach (var pair in pairs)
            {
                // A two-country pair is dropped when both of its ends have a mirror country. All
                // other pairs are kept.
                if (pair.Length == 2 && pair[0].mirrorCountry != null && pair[1].mirrorCountry != null)
                    continue;
                temp.Add(pair);
            }
            pairs = temp.ToArray();
        }

        // For a non-device or AI turn player, the chosen arrow style is shown and the other style
        // hidden. For the local human player, arrows are only hidden here, and only when the list
        // is empty.
        if (GameManager.game.player != GameManager.game.devicePlayer || GameManager.game.player.isAi)
        {
            if (isFlat)
            {
                GameMapArrowExtension.SetupArrows(UIManager.game.map.arrowsSyncedFlat, pairs);
                GameMapArrowExtension.SetupArrowsHide(UIManager.game.map.arrowsSyncedCurved);
            }
            else
            {
                GameMapArrowExtension.SetupArrows(UIManager.game.map.arrowsSyncedCurved, pairs);
                GameMapArrowExtension.SetupArrowsHide(UIManager.game.map.arrowsSyncedFlat);
            }

        }
        else
        {
            if (pairs.Length == 0)
            {
                GameMapArrowExtension.SetupArrowsHide(UIManager.game.map.arrowsSyncedCurved);
                GameMapArrowExtension.SetupArrowsHide(UIManager.game.map.arrowsSyncedFlat);
            }
        }

        // The filtered pairs are what gets sent.
        if (isMaster && NetworkRisk.isCurrentPlayer)
            NetworkRisk.TriggerArrows(isFlat, pairs);
    }
    #endregion

    #region HELPERS
    /// <summary>
    /// Reads component T from each clone. A clone lacking T leaves a null entry.
    /// </summary>
    private T[] CopyAssets<T>(GameObject go, Transform parent)
    {
        var ret = new T[COUNT_COPIES];

        var copies = CopyAssets(go, parent);
        for (int i = 0; i < copies.Length; ++i)
            ret[i] = copies[i].GetComponent<T>();

        return ret;
    }

    private GameObject[] CopyAssets(GameObject go, Transform parent)
    {
        var ret = new GameObject[COUNT_COPIES];

        for (int i = 0; i < COUNT_COPIES; ++i)
        {
            // Each clone takes the template's world position but identity rotation.
            var copy = (GameObject)Object.Instantiate(go, go.transform.position, Quaternion.identity);
            copy.transform.SetParent(parent);
            copy.transform.localScale = go.transform.localScale;
            ret[i] = copy;
        }

        // The template is hidden after cloning so only pool members ever appear.
        go.SetActive(false);

        return ret;
    }

    /// <summary>
    /// Round-robin over a pool. The counter is advanced before reading, so a pool's first call
    /// returns element 1 and the order runs 1 to 7, then 0.
    /// </summary>
    private T GetIterative<T>(T[] array)
    {
        if (!_iterator.ContainsKey(array))
            _iterator.Add(array, 0);

        _iterator[array] = (_iterator[array] + 1) % COUNT_COPIES;

        return array[_iterator[array]];
    }
    #endregion
}
