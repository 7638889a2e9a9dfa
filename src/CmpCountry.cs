/*
 * Each country on the map keeps its owner, unit count and neighbour links, and draws its own
 * vertex colours and select or hover motion. Setting player, units, hovered, selected or
 * highlighted copies the value to mirrorCountry. Colour changes go through the private color
 * property, which tweens the tiling mesh toward the new colour. ColourBleed grows one shared mask
 * sphere from the midpoint between invader and target, using a blend material, and then puts the
 * original material back. Start must run before any bleed, because it creates blendMaterial and
 * captures oldMaterial.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;

using UnityEngine;

public class CmpCountry : MonoBehaviour
{
    #region Inspector

    new public string name = string.Empty;
    /// <summary>
    /// Used by EnemiesContinent and OwnerOwnsContinent to scan the sibling countries.
    /// </summary>
    [SerializeField] public CmpContinent continent;
    /// <summary>
    /// Neighbouring countries; Enemies and FortifyCountries filter them by owner, and
    /// GameObjectMirrored checks the last entry.
    /// </summary>
    public List<CmpCountry> links = new List<CmpCountry>();
    /// <summary>
    /// Second copy of this country; the property setters push their values to it.
    /// </summary>
    public CmpCountry mirrorCountry;

    public Vector3 posStart = Vector3.zero;
    /// <summary>
    /// Offsets relative to the country; PosTroops adds the current position to each one.
    /// </summary>
    public Vector3[] _posTroops = new Vector3[] { };

    public MeshFilter meshFilterTiling;
    public MeshFilter meshFilterHighlight;
    /// <summary>
    /// Created in Start rather than serialized; its renderer is enabled only while hovered.
    /// </summary>
    MeshFilter meshFilterHovered;

    #endregion

    #region Variables

    [HideInInspector] public UiModule_mapUiLabel_App labelApp;
    [HideInInspector] public UiModule_mapUiLabel_Cast labelCast;

    /// <summary>
    /// Start and end points of the colour tween; ResetBleed sets both at once, with no tween.
    /// </summary>
    Color _colorPrevious = Color.white,
          _color = Color.white;

    /// <summary>
    /// CmpContinent.Init clears both battle fields to 0 and null.
    /// </summary>
    [HideInInspector] public int unitsBattleMoveMax;
    [HideInInspector] public CmpCountry unitsBattleCountryBase;

    /// <summary>
    /// Static, so one array is shared by every country; IsInsideSelectionArray reads it when the
    /// current player is not the device.
    /// </summary>
    static CmpCountry[] _activeCountries = new CmpCountry[] { };

    #endregion

    public int Index
    {
        get
        {
            // Linear search; Array.IndexOf returns -1 if this country is not in the map's array.
            return Array.IndexOf(PackManager.map.countries, this);
        }
    }

    #region Unity

    void Start()
    {
        // Builds the hover overlay: a copy of the tiling mesh with its own copy of the highlight
        // material, placed next to the highlight mesh.
        GameObject go = new GameObject("MeshHover");
        meshFilterHovered = go.AddComponent<MeshFilter>();
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.material = new Material(meshFilterHighlight.gameObject.GetComponent<MeshRenderer>().sharedMaterial);

        go.transform.SetParent(meshFilterHighlight.transform.parent);
        go.transform.localPosition = meshFilterHighlight.transform.localPosition;
        go.transform.localScale = meshFilterHighlight.transform.localScale;

        Mesh mesh = new Mesh();
        MeshExtentions.AppendMesh(mesh, meshFilterTiling.mesh);
        meshFilterHovered.mesh = mesh;
        // Replaces the highlight scale copied above, so the overlay sits just outside the tiling
        // surface.
        go.transform.localScale = Vector3.one * 1.01f;

        // These assignments run the setters, which refresh colours and transforms and hide the
        // highlight and hover renderers.
        selected = false;
        highlighted = false;
        hovered = false;

        isColourBleeding = false;

        // Pick collider centred 18 units below the pivot with radius 40.
        SphereCollider c = gameObject.AddComponent<SphereCollider>();
        c.center = Vector3.up * -18f;
        c.radius = 40f;

        // The unbleached material is kept so ResetBleed and the bleed completion callback can
        // restore it; the blend material uses the bleed asset's shader with the same texture.
        oldMaterial = meshFilterTiling.GetComponent<Renderer>().sharedMaterial;
        blendMaterial = new Material(gameObjectBleedSphere.GetComponent<CmpCountryBleedAsset>().shader);
        blendMaterial.mainTexture = oldMaterial.mainTexture;
    }

    void Update()
    {
    }

    void OnDrawGizmos()
    {
        // Unowned countries draw their gizmo label in magenta.
        Color color = (player != null) ? player.color : Color.magenta;

        ToolsGizmo.Text(transform.position, "" + links.Count + "x  " + name, false, Color.Lerp(color, Color.white, 0.3f));

        Gizmos.color = ToolsColor.HexToColor_24bit("ff00ff");

        for (int i = 0; i < links.Count; i++)
        {
            if (links[i] != null)
                Gizmos.DrawLine(transform.position + Vector3.up * 8, links[i].transform.position + Vector3.up * 8);
        }

        Gizmos.DrawCube(transform.position, Vector3.one * 4);
    }

    #endregion

    #region Bleed

    [HideInInspector]
    public Player player
    {
        get
        {
            return _player;
        }
        set
        {
            // prevPlayer keeps the outgoing owner, whose colour the bleed tween repaints during
            // OnUpdate.
            prevPlayer = _player;
            _player = value;

            // A country that loses its owner cannot stay selected.
            if (value == null)
                selected = false;

            // With two selected countries in combat, the colour refresh is skipped here.
            if (GameManager.game != null && GameManager.game.mode == GameControl.eMode.combat && UiManager.game.control.selectionCount == 2)
            {
            }
            else
                UpdateColors();

            // The inequality check ends the recursion once the mirror's setter calls back into
            // this one.
            if (mirrorCountry != null && mirrorCountry.player != value)
                mirrorCountry.player = value;
        }
    }

    /// <summary>
    /// Plays the capture animation; player must already be set to the invader, since its colour is
    /// read first.
    /// </summary>
    public void ColourBleed(CmpCountry invader, Color oldColor, bool isRPC = false)
    {
        // Kills any bleed still running and sets the new owner's tint directly.
        ResetBleed(GetHSB(player.color, 49, 9));

        // Fast-forwarding AI gets the colour reset only, with no sound or animation.
        if (invader.player.isAi && invader.player.ai.isFastForward)
            return;

        Data.audio.sfx_GameCountryBleed.Play();

        isColourBleeding = true;
        // While bleeding, UpdateColors tints the highlight 20% toward this colour.
        bleedColor = oldColor;

        UpdateColors();

        // Uses whichever copy is currently displayed, so a bleed on a shown mirror swaps the
        // mirror's material.
        Renderer r = GameObjectMirrored.GetComponent<CmpCountry>().meshFilterTiling.GetComponent<Renderer>();
        r.sharedMaterial = blendMaterial;
        r.sharedMaterial.color = GetHSB(invader.player.color, 49, 9);

        // Sphere starts midway; with this at (0,0,0) and the invader at (100,0,0) it sits at
        // (50,0,0).
        Vector3 posBleed = position / 2 + invader.position / 2;
        gameObjectBleedSphere.position = posBleed;
        // Height stays 50 while X and Z grow from zero.
        gameObjectBleedSphere.localScale = new Vector3(0, 50, 0);

        // Half the XZ diagonal plus half the distance, doubled: bounds 30 by 40 give diagonal 50,
        // so a distance of 100 gives (25+50)*2 = 150.
        Bounds bounds = gameObject.GetComponent<MeshRenderer>().bounds;
        float sizeA = Mathf.Sqrt(bounds.size.x * bounds.size.x + bounds.size.z * bounds.size.z);
        float sizeB = Vector3.Distance(invader.position, position);
        float size = sizeA / 2 + sizeB / 2;
        size *= 2;

        if (UiChromecast.isConnected)
        {
            labelCast.ForceVisible(false);
        }

        // Both tweens are stored so ResetBleed can kill them; only the X tween carries the
        // completion callback.
        tweenBleedScaleZ = gameObjectBleedSphere.DOScaleZ(size, Data.ani.gameAttackCountryBleed.duration).SetCurve(Data.ani.gameAttackCountryBleed, "scale");
        tweenBleedScaleX = gameObjectBleedSphere.DOScaleX(size, Data.ani.gameAttackCountryBleed.duration).SetCurve(Data.ani.gameAttackCountryBleed, "scale").OnComplete(() =>
        {
            // Restores the material, parks the shared sphere far off the map and repaints the
            // tiling for the current owner.
            r.sharedMaterial = oldMaterial;
            gameObjectBleedSphere.localScale = Vector3.zero;
            gameObjectBleedSphere.position = new Vector3(100000, 0, 0);
            isColourBleeding = false;

            if (player != null)
            {
                SetVertexColor_Tiling(GetHSB(player.color, 49, 9));
            }
            else
            {
                SetVertexColor_Tiling(Config.colorEmpty);
            }

            // The unit move is sent to the cast screen and the network only after the animation
            // ends.
            if (UiChromecast.isConnected)
            {
                UiChromecast.game.MoveUnits(invader, this);
            }

            if (NetworkRisk.isNetGame)
            {
                NetworkRisk.MoveUnits(invader, this);
            }
        }).OnUpdate(() =>
        {
            // Each tween update paints the tiling vertices in the previous owner's tint.
            SetVertexColor_Tiling(GetHSB(prevPlayer.color, 49, 9));
        });
    }

    /// <summary>
    /// default(Color) has alpha 0, so calling with no argument, or with any colour whose alpha is
    /// 0, resets to white.
    /// </summary>
    public void ResetBleed(Color resetColor = default(Color))
    {
        if (resetColor.a == 0)
            resetColor = Color.white;

        _colorPrevious = resetColor;
        _color = resetColor;

        if (tweenBleedScaleX != null)
        {
            tweenBleedScaleX.Kill();
            tweenBleedScaleX = null;
        }

        if (tweenBleedScaleZ != null)
        {
            tweenBleedScaleZ.Kill();
            tweenBleedScaleZ = null;
        }

        isColourBleeding = false;

        // Restores the material on this object's tiling renderer, not on the mirrored one.
        Renderer r = meshFilterTiling.GetComponent<Renderer>();

        if (oldMaterial != null)
            r.sharedMaterial = oldMaterial;

        // Hides the shared sphere, which can also cut short another country's bleed.
        gameObjectBleedSphere.localScale = Vector3.zero;
        gameObjectBleedSphere.position = new Vector3(100000, 0, 0);
        isColourBleeding = false;
    }

    static Transform _gameObjectBleedSphere;
    /// <summary>
    /// Found by name on first use and cached in a static field for all countries; render queue 2999
    /// is set once on the child's material.
    /// </summary>
    static Transform gameObjectBleedSphere
    {
        get
        {
            if (_gameObjectBleedSphere == null)
            {
                _gameObjectBleedSphere = GameObject.Find("MaskSphere").transform;
                _gameObjectBleedSphere.GetChild(0).GetComponent<MeshRenderer>().material.renderQueue = 2999;
            }

            return _gameObjectBleedSphere;
        }
    }

    bool isColourBleeding;
    Color bleedColor;
    Tween tweenBleedScaleZ;
    Tween tweenBleedScaleX;
    Player prevPlayer;

    #endregion

    #region Variables

    [HideInInspector]
    public int units
    {
        get
        {
            return _units;
        }
        set
        {
            _units = value;

            // Same mirror sync as player; the inequality guard stops the recursion.
            if (mirrorCountry != null && mirrorCountry.units != value)
                mirrorCountry.units = value;
        }
    }

    Player _player;
    int _units;
    bool _hovered;
    bool _selected;
    bool _highlighted;

    #endregion

    #region Aids

    public CmpCountry[] Enemies
    {
        get
        {
            return EnemiesOf(player);
        }
    }

    /// <summary>
    /// Neighbours whose owner differs, unowned ones included; passing null returns the owned
    /// neighbours.
    /// </summary>
    public CmpCountry[] EnemiesOf(Player playerInQuestion)
    {
        List<CmpCountry> countries = new List<CmpCountry>();

        foreach (CmpCountry c in links)
        {
            if (c.player != playerInQuestion)
                countries.Add(c);
        }

        return countries.ToArray();
    }

    /// <summary>
    /// Neighbours with the same owner; passing null returns the unowned neighbours.
    /// </summary>
    public CmpCountry[] FortifyCountries(Player playerInQuestion)
    {
        List<CmpCountry> countries = new List<CmpCountry>();
        foreach (CmpCountry c in links)
        {
            if (c.player == playerInQuestion)
                countries.Add(c);
        }
        return countries.ToArray();
    }

    /// <summary>
    /// Same-continent countries with a different owner; this country never qualifies because its
    /// owner matches itself.
    /// </summary>
    public CmpCountry[] EnemiesContinent { get
        {
            List<CmpCountry> ec = new List<CmpCountry>();
            foreach (CmpCountry c in continent.countries)
                if (c.player != player)
                    ec.Add(c);
            return ec.ToArray();
        }
    }

    public int CountEnemies
    {
        get
        {
            return Enemies.Length;
        }
    }

    public bool hovered
    {
        get
        {
            return _hovered;
        }
        set
        {
            // isChanged lets UpdateTransforms raise the country only on a real change.
            bool isChanged = (value != _hovered);
            _hovered = value;
            UpdateColors();
            UpdateTransforms(isChanged);
            meshFilterHovered.gameObject.GetComponent<MeshRenderer>().enabled = value;

            if (mirrorCountry != null && mirrorCountry.hovered != value)
                mirrorCountry.hovered = value;
        }
    }

    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            bool isChanged = (value != _selected);
            _selected = value;
            UpdateColors();
            UpdateTransforms(isChanged);
            // Only selection shows the highlight mesh; the highlighted flag changes colour and
            // motion but not this renderer.
            meshFilterHighlight.gameObject.GetComponent<MeshRenderer>().enabled = value;

            if (mirrorCountry != null && mirrorCountry.selected != value)
                mirrorCountry.selected = value;
        }
    }

    public bool highlighted
    {
        get
        {
            return _highlighted;
        }
        set
        {
            bool isChanged = (value != _highlighted);
            _highlighted = value;
            UpdateColors();
            UpdateTransforms(isChanged);
            if (mirrorCountry != null && mirrorCountry.highlighted != value)
                mirrorCountry.highlighted = value;
        }
    }

    public Vector3[] PosTroops
    {
        get
        {
            Vector3[] pos = new Vector3[_posTroops.Length];

            for (int i = 0; i < pos.Length; i++)
            {
                pos[i] = position + _posTroops[i];
            }

            return pos;
        }
    }

    public Vector3 position {
        get
        {
            // Follows the displayed copy, so troop positions and the bleed midpoint move to the
            // mirror when it is shown.
            return GameObjectMirrored.transform.position;
        }
    }

    public bool isMirror
    {
        get
        {
            // A mirror is named with a leading "#" and has a counterpart.
            return name.IndexOf("#") == 0 && mirrorCountry != null;
        }
    }

    public static CmpCountry[] activeCountries
    {
        protected get { return _activeCountries; }
        set
        {
            _activeCountries = value;
        }
    }

    #endregion

    public GameObject GameObjectMirrored
    {
        get
        {
            // During play, a primary country with a mirror shows the mirror when its last link
            // passes IsInsideSelectionArray.
            if (GameManager.game != null && UiManager.current.state == Ui.eState.game && mirrorCountry != null && !isMirror)
            {
                CmpCountry c = links[links.Count - 1];

                if (IsInsideSelectionArray(c))
                {
                    return mirrorCountry.gameObject;
                }
            }

            return gameObject;
        }
    }

    /// <summary>
    /// For the device player: in deploy the check is whether the country is selected, otherwise
    /// whether it is the first selected country. For other players, all highlighted countries on
    /// the map are counted; one needs a non-empty active array and two or more need at least two
    /// entries, and both compare against its first entry.
    /// </summary>
    bool IsInsideSelectionArray(CmpCountry countryCheck)
    {
        if (GameManager.game.player.isDevice)
        {
            if (GameManager.game.mode == GameControl.eMode.deploy)
            {
                if (countryCheck.selected)
                {
                    return true;
                }
            }
            else
            {
                if (UiManager.game.control.selectionCount > 0 && UiManager.game.control.selectionCountries[0] == countryCheck)
                {
                    return true;
                }
            }
        }
        else
        {
            int countHighlighteds = 0;

            foreach (CmpCountry c in PackManager.map.countries)
            {
                if (c.highlighted)
                    countHighlighteds++;
            }

            if (countHighlighteds == 1 && activeCountries.Length > 0)
            {
                if (activeCountries[0] == countryCheck)
                {
                    return true;
                }
            }
            else if (countHighlighteds >= 2 && activeCountries.Length >= 2)
            {
                if (activeCountries[0] == countryCheck)
                {
                    return true;
                }
            }
        }

        return false;
    }

    string DebugColor(Color color)
    {
        string id = ToolsColor.ColorToHex_24bit(color);
        return "<color=#" + id + ">#" + id + "</color>";
    }

    public void UpdateColors()
    {
        if (GameManager.game == null)
            return;

        if (isColourBleeding)
        {
            SetVertexColor_Highlight(Color.Lerp(Color.white, bleedColor, 0.2f));
        }
        else if (_player != null)
        {
            Color colorPlayer = _player.color;

            // Highlighted or selected gets saturation +49 and brightness +9; idle gets -4 and -40,
            // in percent.
            if (highlighted || selected)
            {
                color = GetHSB(colorPlayer, 49, 9);
                if (labelApp != null) labelApp.highlighted = true;
            }
            else
            {
                color = GetHSB(colorPlayer, -4, -40);
                if (labelApp != null) labelApp.highlighted = false;

            }

            // The highlight mesh is tinted 20% from white toward the owner's colour.
            SetVertexColor_Highlight(Color.Lerp(Color.white, colorPlayer, 0.2f));
        }
        else
        {
            color = Config.colorEmpty;
        }
    }

    void SetVertexColor_Highlight(Color color)
    {
        MeshExtentions.SetVertexColor(meshFilterHighlight.sharedMesh, color);
        if (!isMirror && mirrorCountry != null)
        {
            MeshExtentions.SetVertexColor(mirrorCountry.meshFilterHighlight.sharedMesh, color);
        }
    }

    void SetVertexColor_Tiling(Color color)
    {
        MeshExtentions.SetVertexColor(meshFilterTiling.sharedMesh, color);
        if (!isMirror && mirrorCountry != null)
        {
            MeshExtentions.SetVertexColor(mirrorCountry.meshFilterTiling.sharedMesh, color);
        }
    }

    Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _colorPrevious = _color;
            _color = value;

            // Only RGB is compared; on a change the running tween restarts from the old colour,
            // otherwise the colour is written straight away.
            if ((_colorPrevious.r != value.r) || (_colorPrevious.g != value.g) || (_colorPrevious.b != value.b))
            {
                if (tweenColorTransition != null)
                {
                    tweenColorTransition.Kill();
                    tweenColorTransition = null;
                }

                tweenColorTransition = DOVirtual.Float(0, 1, 1.1f, OnTweenColor);
                // Independent update keeps the transition running whatever Time.timeScale is.
                tweenColorTransition.isIndependentUpdate = true;
            }
            else
            {
                SetVertexColor_Tiling(value);
            }
        }
    }

    public bool OwnerOwnsContinent
    {
        get
        {
            int countPlayer = 0;

            foreach (CmpCountry c in continent.countries)
            {
                if (c.player == player)
                    countPlayer++;
            }

            // True when every country on the continent has this country's owner, including when
            // both are unowned.
            return countPlayer >= continent.countries.Length;
        }
    }

    void OnTweenColor(float p)
    {
        // p runs from 0 to 1 over 1.1 seconds, blending from _colorPrevious to _color.
        SetVertexColor_Tiling(Color.Lerp(_colorPrevious, color, p));
    }

    Tween tweenColorTransition;

    /// <summary>
    /// The offsets are percentages added to HSB saturation and brightness: 49 adds 0.49 to s.
    /// </summary>
    Color GetHSB(Color c, float sPhotoshop, float bPhotoshop)
    {
        HSBColor colorHSB = new HSBColor(c);
        colorHSB.s += sPhotoshop / 100f;
        colorHSB.b += bPhotoshop / 100f;

        return colorHSB.ToColor();
    }

    void UpdateTransforms(bool isChanged)
    {
        if (UiManager.current == null || UiManager.current.state != Ui.eState.game)
            return;

        // Entering selection lifts the country 20 units and scales it along the curve, then snaps
        // the scale back to one.
        if (isChanged && selected)
        {
            transform.DOLocalMove(posStart + Vector3.up * 20, Data.ani.countryActiveIn.duration).SetCurve(Data.ani.countryActiveIn, "up");
            transform.DOScale(Vector3.one * 1.25f, Data.ani.countryActiveIn.duration).SetCurve(Data.ani.countryActiveIn, "scale").OnComplete(() =>
            {
                transform.localScale = Vector3.one;
            });
        }
        else if (!selected && !highlighted)
        {
            transform.DOLocalMove(posStart + Vector3.up * 0, Data.ani.countryActiveOut.duration).SetCurve(Data.ani.countryActiveOut, "up");
            transform.DOScale(Vector3.one * 1.25f, Data.ani.countryActiveOut.duration).SetCurve(Data.ani.countryActiveOut, "scale").OnComplete(() =>
            {
                transform.localScale = Vector3.one;
            });
        }
    }

    #region Aids

    protected Material blendMaterial;
    protected Material oldMaterial;

    #endregion
}

/// <summary>
/// Sits on the mask sphere; Start reads its shader to build each country's blend material.
/// </summary>
public class CmpCountryBleedAsset : MonoBehaviour
{
    public Shader shader;
}
