/*
 * Represents one map region as a MonoBehaviour: its owner, unit count, neighbour links and
 * continent, plus the meshes that show its colour and selection state. The player, units, hovered,
 * selected and highlighted setters copy their value to mirrorCountry, and their inequality checks
 * stop that copying once both sides agree. Owner and selection changes go through UpdateColors,
 * which picks a tint and hands it to the private color property, and that property tweens the
 * tiling mesh's vertex colours. ColourBleed sweeps one static mask sphere, shared by every
 * country, across a conquered region and reports the unit move when the sweep ends.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class Country : MonoBehaviour
{
	public string name = string.Empty;
	public string name_de = string.Empty;
	public string name_fr = string.Empty;
	public string name_es = string.Empty;
	public string name_it = string.Empty;
	[SerializeField]
	public Continent continent;
	public MeshFilter meshFilterTiling;
	public MeshFilter meshFilterHighlight;
	/// <summary>
	/// Created in Start; the hovered setter dereferences it, so hovered must not be set before
	/// Start has run.
	/// </summary>
	private MeshFilter meshFilterHovered;

	public Country mirrorCountry;
	[HideInInspector]
	public GameMapLabelInfo labelApp;
	[HideInInspector]
	public GameMapLabelInfoCast labelCast;
	[HideInInspector]
	public int unitsBattleMoveMax;
	[HideInInspector]
	public Country unitsBattleCountryBase;

	public List<Country> links = new List<Country>();

	public Vector3 posStart = Vector3.zero;
	public Vector3[] _posTroops = new Vector3[0];

	/// <summary>
	/// Built in Start from the bleed shader with the tiling's main texture; oldMaterial keeps the
	/// tiling's original material so the bleed can put it back.
	/// </summary>
	protected Material blendMaterial;
	protected Material oldMaterial;
	private Color _colorPrevious = Color.white;
	private Color _color = Color.white;
	/// <summary>
	/// One mask sphere serves every country, so only one bleed can show at a time; when idle it is
	/// parked at x = 100000 with zero scale.
	/// </summary>
	private static Transform _gameObjectBleedSphere;
	private bool isColourBleeding;
	private Color bleedColor;
	private DG.Tweening.Tween tweenBleedScaleZ;
	private DG.Tweening.Tween tweenBleedScaleX;
	/// <summary>
	/// Owner before the latest player assignment; the bleed's update callback paints the tiling in
	/// this player's tint while the sphere grows.
	/// </summary>
	private Player prevPlayer;

	private static Country[] _activeCountries = new Country[0];
	public int Index 
	{ 
		get
		{ 
			// Returns -1 when this country is not in the loaded map's countries array.
			return Array.IndexOf(PackManager.map.countries,this);
		}
	}
	private static Transform gameObjectBleedSphere {
		get {
			// Found by name once and cached; render queue 2999 draws its child just before the
			// default transparent queue (3000).
			if (_gameObjectBleedSphere == null) {
				_gameObjectBleedSphere = GameObject.Find ("MaskSphere").transform;
                _gameObjectBleedSphere.GetChild(0).GetComponent<MeshRenderer>().material.renderQueue = 3000-1;
			}
			return _gameObjectBleedSphere;
		}
	}
	
	void Start ()
	{
		// Builds a hover outline as a sibling of the highlight mesh, with its own copy of the
		// highlight material and a mesh appended from the tiling mesh.
		GameObject meshHover = new GameObject("MeshHover");
		meshFilterHovered = meshHover.AddComponent<MeshFilter>();
		MeshRenderer meshRendererHover = meshHover.AddComponent<MeshRenderer>();
		meshRendererHover.material = new Material(meshFilterHighlight.gameObject.GetComponent<MeshRenderer>().sharedMaterial);
		meshHover.transform.SetParent(meshFilterHighlight.transform.parent);
		meshHover.transform.localPosition = meshFilterHighlight.transform.localPosition;
		meshHover.transform.localScale = meshFilterHighlight.transform.localScale;
		Mesh combine = new Mesh();
		MeshExtentions.AppendMesh(combine,meshFilterTiling.mesh);
		meshFilterHovered.mesh = combine;
		// Replaces the scale copied from the highlight above with a uniform 1.01.
		meshHover.transform.localScale = Vector3.one * 1.01f;


		// These setters use meshFilterHovered, which is why the hover object is built first.
		selected = false;
		highlighted = false;
		hovered = false;
		isColourBleeding = false;
		SphereCollider collider = gameObject.AddComponent<SphereCollider>();
		collider.center = Vector3.up * -18.0f;
		collider.radius = 40.0f;
		oldMaterial = meshFilterTiling.GetComponent<Renderer>().sharedMaterial;
		blendMaterial = new Material(gameObjectBleedSphere.GetComponent<CountryBleedAsset>().shader);
		blendMaterial.mainTexture = oldMaterial.mainTexture;
	}
	void Update(){
	}
	void OnDrawGizmos(){
		// The label shows link count and name, tinted 30% toward white from the owner's colour, or
		// from magenta when unowned; lines to each link are raised 8 units.
		Color c = (player != null) ? player.color : Color.magenta;
		ToolsGizmo.Text (transform.position, links.Count + "x  " + name,false,Color.Lerp(c,Color.white,0.3f));
		Gizmos.color = ToolsColor.HexToColor_24bit("ff00ff");
		for (int i=0; i<links.Count; i++) {
			if(links[i] != null)
                Gizmos.DrawLine(transform.position + Vector3.up * 8f, links[i].transform.position + Vector3.up * 8f);
		}
		Gizmos.DrawCube (transform.position,Vector3.one * 4f);
	}
	/// <summary>
	/// player is dereferenced at once, so this country needs an owner when called. ResetBleed first
	/// kills any earlier sweep, so that sweep's completion callback never runs (DOTween's Kill does
	/// not fire OnComplete). An AI in fast-forward gets only that reset colour, with no sweep and
	/// no unit-move report.
	/// </summary>
	public void ColourBleed(Country invader, Color oldColor, bool isRPC = false)
	{
		ResetBleed(GetHSB(player.color, 49, 9));
		if (invader.player.isAi && invader.player.ai.time.isFastForward) {
			return;
		}
		Data.audio.sfx_GameCountryBleed.Play ();
		isColourBleeding = true;
		bleedColor = oldColor;
		UpdateColors ();
		// Swaps the material on whichever object GameObjectMirrored returns, which is the mirror
		// when that is the one being shown.
		Renderer renderer = GameObjectMirrored.GetComponent<Country>().meshFilterTiling.GetComponent<Renderer> ();
		renderer.sharedMaterial = blendMaterial;
		renderer.sharedMaterial.color = GetHSB (invader.player.color, 49, 9);
		// The sphere starts at the midpoint between the two countries with zero X and Z scale.
		Vector3 pos = position / 2f + invader.position / 2f;
		gameObjectBleedSphere.position = pos;
		gameObjectBleedSphere.localScale = new Vector3 (0f, 50f, 0);
		Bounds boundsInvaded = gameObject.GetComponent<MeshRenderer>().bounds;
		// Size covers the invaded region's XZ diagonal plus the gap: bounds of 30 × 40 give a
		// diagonal of 50, and at distance 60 maxSize = (25 + 30) × 2 = 110.
		float randius = (Mathf.Sqrt(boundsInvaded.size.x * boundsInvaded.size.x + boundsInvaded.size.z * boundsInvaded.size.z));
		float maxDistance = Vector3.Distance (invader.position, this.position);
		float maxSize = (randius / 2f) + (maxDistance / 2f);
		maxSize *= 2;
		if (UIManagerCast.isConnected) {
			labelCast.ForceVisible (false);
		}
        // X and Z grow together on the same curve; only the X tween carries the callbacks.
        tweenBleedScaleZ = gameObjectBleedSphere.DOScaleZ(maxSize,Data.ani.gameAttackCountryBleed.duration).SetCurve(Data.ani.gameAttackCountryBleed,"scale");
		tweenBleedScaleX = gameObjectBleedSphere.DOScaleX(maxSize, Data.ani.gameAttackCountryBleed.duration).SetCurve(Data.ani.gameAttackCountryBleed,"scale").OnComplete(()=>{
			// On completion, restores the stored material, parks the sphere, repaints with the
			// owner's tint or the empty colour, then sends the move to the cast screen and the
			// network game when those are active.
			renderer.sharedMaterial = oldMaterial;
			gameObjectBleedSphere.localScale = Vector3.zero; gameObjectBleedSphere.position = new Vector3(100000, 0, 0);
			isColourBleeding = false;
			if(player != null) SetVertexColor_Tiling(GetHSB(player.color, 49, 9));
			else SetVertexColor_Tiling(Config.colorEmpty);
			if(UIManagerCast.isConnected)
			{
				UIManagerCast.game.MoveUnits(invader,this);
			}
			if(NetworkRisk.isNetGame)
			{
				NetworkRisk.MoveUnits(invader,this);
			}
		}).OnUpdate(()=>{
            // Keeps the tiling in the previous owner's tint while the sphere grows.
            SetVertexColor_Tiling(GetHSB(prevPlayer.color, 49, 9));
		});
	}
	public void ResetBleed(Color resetColor = default(Color))
	{
		// default(Color) has alpha 0 and becomes white; both stored colours are set so the next
		// color assignment compares against this value.
		if(resetColor.a == 0) resetColor = Color.white;
		_colorPrevious = resetColor;
		_color = resetColor;
		if(tweenBleedScaleX != null)
		{
			tweenBleedScaleX.Kill();
			tweenBleedScaleX = null;
		}
		if(tweenBleedScaleZ != null)
		{
			tweenBleedScaleZ.Kill();
			tweenBleedScaleZ = null;
		}
		isColourBleeding = false;
		// Restores the material on this object's own tiling renderer.
		Renderer renderer = meshFilterTiling.GetComponent<Renderer> ();
		if(oldMaterial != null)
			renderer.sharedMaterial = oldMaterial;
		gameObjectBleedSphere.localScale = Vector3.zero; gameObjectBleedSphere.position = new Vector3(100000, 0, 0);
		isColourBleeding = false;
	}
	#region set get

	private Player _player = null;
	[HideInInspector]
	public Player player
	{
		get
		{
			return _player;
		}
		set
		{
			prevPlayer = _player;
			_player = value;
			// An unowned country cannot stay selected.
			if(value == null) selected = false;
			// In combat with two countries selected, colours are not refreshed here; in every
			// other case they are.
			if (GameManager.game != null && GameManager.game.mode == GameControl.eMode.combat && UIManager.game != null && UIManager.game.input.selectionCount == 2 )
			{ }
			else { UpdateColors (); }
			// The inequality check ends the copy once the mirror already holds the same owner.
			if(mirrorCountry != null && mirrorCountry.player != value) mirrorCountry.player = value;
		}
	}
	private int _units;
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
			if(mirrorCountry != null && mirrorCountry.units != value) mirrorCountry.units = value;
		}
	}

	public Country[] Enemies
	{
		get
		{
			return EnemiesOf(player);
		}
	}
	/// <summary>
	/// Unowned neighbours count as enemies when playerInQuestion is not null; passing null returns
	/// only owned neighbours.
	/// </summary>
	public Country[] EnemiesOf(Player playerInQuestion)
	{
		List<Country> list = new List<Country>();
		Country country;
		for (int i = 0; i < this.links.Count; i++)
		{
			country = this.links[i];
			if (country.player != playerInQuestion)
			{
				list.Add(country);
			}
		}
		return list.ToArray();
	}
	public Country[] FortifyCountries(Player playerInQuestion)
	{
		List<Country> list = new List<Country>();
		Country country;
		for (int i = 0; i < this.links.Count; i++)
		{
			country = this.links[i];
			if (country.player == playerInQuestion)
			{
				list.Add(country);
			}
		}
		return list.ToArray();
	}
	/// <summary>
	/// Same test as EnemiesOf but over every country of this continent; this country is never
	/// included, since it shares its own owner.
	/// </summary>
	public Country[] EnemiesContinent
	{
		get
		{
			List<Country> list = new List<Country>();
			Country country;
			for (int i = 0; i < this.continent.countries.Length; i++)
			{
				country = this.continent.countries[i];
				if (country.player != player)
				{
					list.Add(country);
				}
			}
			return list.ToArray();
		}
	}
	public int CountEnemies
	{
		get
		{
			return Enemies.Length;
		}
	}

	private bool _hovered = false;
	/// <summary>
	/// isChanged lets UpdateTransforms start a lift only on a real change; colours refresh on every
	/// assignment, and the hover mesh is shown exactly while hovered.
	/// </summary>
	public bool hovered
	{
		get
		{
			return _hovered;
		}
		set
		{
			bool isChanged = value != _hovered;
			_hovered = value;
			UpdateColors();
			UpdateTransforms(isChanged);
			meshFilterHovered.gameObject.GetComponent<MeshRenderer>().enabled = value;
			if(mirrorCountry != null && mirrorCountry.hovered != value) mirrorCountry.hovered = value;
		}
	}
	private bool _selected = false;
	public bool selected
	{
		get
		{
			return _selected;
		}
		set
		{
			bool isChanged = value != _selected;
			_selected = value;
			UpdateColors();
			UpdateTransforms(isChanged);
			meshFilterHighlight.gameObject.GetComponent<MeshRenderer>().enabled = value;
			if(mirrorCountry != null && mirrorCountry.selected != value) mirrorCountry.selected = value;
		}
	}
	private bool _highlighted = false;
	public bool highlighted
	{
		get
		{
			return _highlighted;
		}
		set
		{
			bool isChanged = value != _highlighted;
			_highlighted = value;
			UpdateColors();
			UpdateTransforms(isChanged);
			if(mirrorCountry != null && mirrorCountry.highlighted != value) mirrorCountry.highlighted = value;
		}
	}

	/// <summary>
	/// Offsets are relative, so troop spots follow position, which may be the mirror's.
	/// </summary>
	public Vector3[] PosTroops
	{
		get
		{
			Vector3[] list = new Vector3[_posTroops.Length];
			for (int i=0; i<list.Length; i++) {
				list[i] = position + _posTroops[i];
			}
			return list;
		}
	}
	public Vector3 position
	{
		get
		{
			return GameObjectMirrored.transform.position;
		}
	}
	public bool isMirror
	{
		get
		{
			// A mirror's name starts with "#" and it must also have a mirrorCountry.
			return name.IndexOf("#") == 0 && mirrorCountry != null;
		}
	}

	/// <summary>
	/// Shared by all countries; only this class and subclasses can read it, and
	/// IsInsideSelectionArray compares against its first entry.
	/// </summary>
	public static Country[] activeCountries
	{
		protected get
		{
			return _activeCountries;
		}
		set
		{
			_activeCountries = value;
		}
	}

	/// <summary>
	/// On the game screen, a non-mirror country with a mirror tests the last entry of links, so
	/// links must be non-empty then; if that country is in the current selection, the mirror object
	/// stands in.
	/// </summary>
	public GameObject GameObjectMirrored
	{
		get
		{
            if (GameManager.game != null && UIManager.current.state == BaseScreen.eState.game && mirrorCountry != null && !isMirror)
            {
                Country countryMirrorLast = links[links.Count - 1];
                if (IsInsideSelectionArray(countryMirrorLast))
                    return mirrorCountry.gameObject;
            }
			return gameObject;
		}
	}
	#endregion
	#region private
	/// <summary>
	/// Device player: in deploy mode the country must be selected, otherwise it must be the first
	/// selected country. Other players: highlighted countries are counted; with one,
	/// activeCountries[0] must match; with two or more, activeCountries needs at least two entries
	/// and its first must match. With none highlighted the result is false.
	/// </summary>
	private bool IsInsideSelectionArray(Country countryCheck)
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
                if (UIManager.game.input.selectionCount > 0)
                {
                    if (UIManager.game.input.selectedCountries[0] == countryCheck)
                    {
                        return true;
                    }
                }

            }
        }
        else
        {
            int selectedCount = 0;

            foreach (Country country in PackManager.map.countries)
            {
                if (country.highlighted)
                {
                    selectedCount++;
                }
            }
            if (selectedCount == 1)
            {
                if (activeCountries.Length > 0)
                {
                    if (activeCountries[0] == countryCheck)
                    {
                        return true;
                    }
                }
            }
            else if (selectedCount >= 2)
            {
                if (activeCountries.Length >=2)
                {
                    if (activeCountries[0] == countryCheck)
                    {
                        return true;
                    }
                }
            }
            

        }
		return false;
	}
	private string DebugColor(Color color)
	{
		// Wraps the 24-bit hex in a rich-text color tag for log output.
		string hex = ToolsColor.ColorToHex_24bit(color);
		return "<color=#" + hex + ">#" + hex + "</color>";
	}
	public void UpdateColors()
	{
		if (GameManager.game == null) return;
		// During a bleed only the highlight mesh changes; the tiling is driven by the bleed tween.
		if(isColourBleeding)
		{
			SetVertexColor_Highlight(Color.Lerp(Color.white, bleedColor, 0.2f));
			return;
		}
		if (_player != null) {
			Color color = _player.color;
			if ((highlighted || selected ))
			{
				// GetHSB adds 0.49 saturation and 0.09 brightness here; the other branch subtracts
				// 0.04 and 0.40.
				this.color = GetHSB (color, 49, 9);
				if(labelApp != null) labelApp.highlighted = true;
			}
			else
			{
				this.color = GetHSB (color, -4, -40);
				if(labelApp != null) labelApp.highlighted = false;
			}
			SetVertexColor_Highlight(Color.Lerp(Color.white, color, 0.2f));
		}
		else
		{
			// Unowned regions get only the empty colour; the label and highlight mesh keep their
			// last state.
			this.color = Config.colorEmpty;
		}
		
	}
	/// <summary>
	/// Writes to the shared mesh, so every renderer using it changes; a non-mirror also paints its
	/// mirror.
	/// </summary>
	private void SetVertexColor_Highlight(Color color)
	{
		meshFilterHighlight.sharedMesh.SetVertexColor (color);
		if(!isMirror && mirrorCountry != null) mirrorCountry.meshFilterHighlight.sharedMesh.SetVertexColor (color);
	}
	private void SetVertexColor_Tiling(Color color)
	{
		meshFilterTiling.sharedMesh.SetVertexColor (color);
		if(!isMirror && mirrorCountry != null) mirrorCountry.meshFilterTiling.sharedMesh.SetVertexColor (color);
	}
	private Color color
	{
		get
		{
			return _color;
		}
		set
		{
			_colorPrevious = _color;
			_color = value;
			// Only RGB is compared. A changed colour restarts a 1.1 s tween, unaffected by
			// timeScale, from the previous target rather than any colour shown mid-transition; an
			// unchanged colour is written directly.
			if (_colorPrevious.r != value.r || _colorPrevious.g != value.g || _colorPrevious.b != value.b)
			{
				if(tweenColorTransition != null)
				{
					tweenColorTransition.Kill();
					tweenColorTransition = null;
				}
				tweenColorTransition = DOVirtual.Float(0f,1f,1.1f,OnTweenColor);
				tweenColorTransition.isIndependentUpdate = true;
				
			}else
			{
				SetVertexColor_Tiling (value);
			}
		}
	}
	private DG.Tweening.Tween tweenColorTransition;
	/// <summary>
	/// Compares each continent member's owner with this one; an unowned country in a fully unowned
	/// continent also returns true.
	/// </summary>
	public bool OwnerOwnsContinent
	{
		get
		{
			int count = 0;
			foreach(Country country in continent.countries)
			{
				if(country.player == player) count++;
			}
			return count >= continent.countries.Length;
		}
	}
	private void OnTweenColor(float p)
	{
		// p runs 0 to 1; at 0.5 the tiling shows the midpoint between the old and new colour.
		SetVertexColor_Tiling(Color.Lerp(_colorPrevious, color, p));
	}
	/// <summary>
	/// Arguments are percentage points: 49 adds 0.49 to saturation.
	/// </summary>
	private Color GetHSB(Color c, float sPhotoshop, float bPhotoshop)
	{
		HSBColor hsb = new HSBColor (c);
		hsb.s += sPhotoshop/100f;
		hsb.b += bPhotoshop/100f;
		return hsb.ToColor ();

	}
	#endregion
	
	/// <summary>
	/// Runs only on the game screen. Gaining selection moves the region 20 units above posStart;
	/// losing both selection and highlight moves it back. Scale follows the curve toward 1.25 and
	/// is set to 1 when done; a highlight alone starts no move.
	/// </summary>
	private void UpdateTransforms(bool isChanged)
	{
        if (UIManager.current == null || UIManager.current.state != BaseScreen.eState.game) return;
		if(isChanged && selected)
		{
            transform.DOLocalMove(posStart + Vector3.up * 20f, Data.ani.countryActiveIn.duration).SetCurve(Data.ani.countryActiveIn, "up");
			transform.DOScale (Vector3.one * 1.25f, Data.ani.countryActiveIn.duration).SetCurve (Data.ani.countryActiveIn, "scale").OnComplete(() => {
				transform.localScale = Vector3.one;
			});
			
		}else if(!selected && !highlighted)
		{
            transform.DOLocalMove(posStart + Vector3.up * 0f, Data.ani.countryActiveOut.duration).SetCurve(Data.ani.countryActiveOut, "up");
			transform.DOScale (Vector3.one * 1.25f, Data.ani.countryActiveOut.duration).SetCurve (Data.ani.countryActiveOut, "scale").OnComplete(() => {
				transform.localScale = Vector3.one;
			});
			
		}
	}
}
