/*
 * Turns player input on the game map into camera moves and game actions. There are three input
 * paths: mouse on editor and standalone builds, touch on other platforms, and directional focus
 * stepping on tvOS. Update runs every frame: it eases leftover pan velocity and then hands off to
 * ProcessHover, ProcessMouse or ProcessTouches, which pan and zoom the camera and route a released
 * tap, click or Submit press into OnClickCountry. OnClickCountry branches on the game mode to
 * build selectedCountries, set the selected and highlighted flags on countries, and open the units
 * picker, whose confirm callbacks call Deploy or Fortify. Enter must run before input is
 * processed, because Clear resets the zoom and pan trackers that Enter creates.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameInput : BaseModule 
{
	/// <summary>
	/// Picks where focus leaves the map in EscapeHoverControl: up or down moves it to the nearest
	/// UI element at that screen edge, and sides jumps to a country from the opposite side of the
	/// screen.
	/// </summary>
	public enum eEscapeDirection { up, down, sides };

	/// <summary>
	/// Step gate for tvOS stick navigation: a step happens only while this is false and then sets
	/// it, and a held stick clears it again once 0.25 s pass since _isHoverCountryTime, so holding
	/// repeats steps about every 0.25 s.
	/// </summary>
	private bool _isHoverCountry;
    private float _isHoverCountryTime;
    /// <summary>
    /// Throttles the focus recovery checks in ProcessHover to at most once every 0.5 s.
    /// </summary>
    private float _lastUnfreezeAllDetect;
    /// <summary>
    /// Time of the last click on empty or unhighlighted map with nothing selected; a second such
    /// click within 0.6 s zooms the camera with DoubleTab.
    /// </summary>
    private float _timeLastClickedCountry;
    /// <summary>
    /// isClickable rejects any release that comes within 0.1 s of this time.
    /// </summary>
    private float _timeLastClicked;
	/// <summary>
	/// Ordered selection: in combat index 0 is the attacker and 1 the target, in fortify 0 is the
	/// source and 1 the destination. Clear replaces the list rather than emptying it, so a
	/// reference held elsewhere keeps the old contents.
	/// </summary>
	public List<Country> selectedCountries;
	public Continent lastClaimedContinent;
	/// <summary>
	/// Horizontal plane through the origin, used by GetTouchGround to turn touch points into world
	/// positions.
	/// </summary>
	private Plane _planeGround;
	/// <summary>
	/// Camera pan applied per frame; once input stops, Update eases it to zero, and _panDamp holds
	/// the SmoothDamp velocity state.
	/// </summary>
	private Vector3 _panVelocity;
	private Vector3 _panDamp;
	private Vector3 _mousePositionPrevious;
	/// <summary>
	/// Cached map focus button; ProcessHover only moves between countries while this button has
	/// focus.
	/// </summary>
	private HoverButtonGameMap _hoverMapButton;
	
	private GameInputControlRelease _registerControlZoom;
	private GameInputControlRelease _registerControlPan;

	private Country _countryHover;
    /// <summary>
    /// The setter first clears the hovered flag on the previous country. Assigning null keeps the
    /// stored country and moves focus down off the map. A country that is neither highlighted nor
    /// selected is swapped for the nearest highlighted hoverable country by world distance, or
    /// focus escapes down if there is none.
    /// </summary>
    public Country countryHover 
	{
		get { return _countryHover; }
		set 
		{
			if (_countryHover != null) _countryHover.hovered = false;

            if (value == null)
			{
				EscapeHoverControl(eEscapeDirection.down);
            }
            else if (value != null)
            {
                if (!value.highlighted && !value.selected)
				{
					Debug.LogWarning("COUNTRY NOT FOCUSABLE " + value.name + ", " + (value.highlighted ? "yesHighlighted" : "noHighlighted") + ", " + (value.selected ? "yesSelected" : "noSelected"));
					Country closest = GetClosestCountryWorld(value.transform.position);
					if(closest == null) EscapeHoverControl(eEscapeDirection.down);
					else 
					{
						_countryHover = closest;
						_countryHover.hovered = true;
					}
                }
                else
                {
					if (_countryHover != null)
					{
						// Raises both ends 8 units so the debug line draws above the map surface.
						Vector3 ppos = _countryHover.transform.position + Vector3.up * 8;
						Vector3 pos = value.transform.position + Vector3.up * 8;
						Debug.DrawLine(ppos, pos, Color.yellow, 5f);
						Debug.DrawLine(ppos, ppos + Vector3.up * 2, Color.yellow, .5f);
					}
					_countryHover = value;
                    if(_countryHover != null) _countryHover.hovered = true;
				}
            }
		}
	}

	public int selectionCount { get { return selectedCountries.Count; } }

	/// <summary>
	/// Returns the most recently added country, or null when nothing is selected.
	/// </summary>
	public Country selectionLast 
	{
		get 
		{
			if (selectedCountries.Count > 0) return selectedCountries[selectedCountries.Count - 1];
			return null;
		}
	}

	/// <summary>
	/// Reading this has a side effect: a true result records the click time, so a second read in
	/// the same frame returns false. The pointer must be within 0.19685039 × dpi pixels of where it
	/// went down, which tells a tap from a drag; for example, dpi 320 gives a radius of about 63
	/// px.
	/// </summary>
	private bool isClickable 
	{
		get 
		{
			if(UIManager.game.attackDices.isOpen) return false;

			// Uses the first touch when there is one, otherwise the mouse.
			Vector2 pos = Input.touchCount > 0 ? Input.touches[0].position :  new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			bool isDistance = Vector2.Distance(_lastClickedPosition, pos) <= 0.19685039f * UIManager.dpi;
			bool isTime = Time.time - _timeLastClicked > .1f;
			if(isTime && isDistance) 
			{
				RegisterClickTime();
				return true;
			}
			return false;
		}
	}
	private Vector2 _lastClickedPosition;

	public GameInput() 
	{
		// Only state that does not depend on UIManager is set here; the UI-bound setup happens in
		// Enter.
		_planeGround = new Plane(Vector3.up, Vector3.zero);
		selectedCountries = new List<Country>();
        _mousePositionPrevious = Vector3.zero;
		_lastClickedPosition = Vector2.zero;
	}

	public override void Enter() 
	{
		base.Enter();

		_timeLastClickedCountry = 0;
		// New release trackers are built on every Enter around the camera's ReleaseZoom and
		// ReleasePan, each passed 0.15.
		_registerControlZoom = new GameInputControlRelease(UIManager.game.camera.ReleaseZoom, 0.15f);
		_registerControlPan = new GameInputControlRelease(UIManager.game.camera.ReleasePan, 0.15f);
		
		if(_hoverMapButton == null) _hoverMapButton = UIManager.game.gameObject.GetComponentInChildren<HoverButtonGameMap>();

        // Clear resets the trackers, so it has to run after they are created.
        Clear();
        // Stamping the time makes any release within 0.1 s of entering fail isClickable.
        RegisterClickTime();
	}

	public override void Exit() 
	{
		base.Exit();

        // Writing the field directly bypasses the setter, so no focus escape runs; the next
        // ProcessHover then picks the country nearest the screen centre.
        if(Platform.isTvOS) _countryHover = null;
		StopPanVelocity();
	}

	public override void Update() 
	{
		if(Input.GetMouseButton(0) || Input.touchCount > 0) NetworkRisk.PingActivityTouch();    //this lets menu know you are touching the screen (for timeouts)
		
		// While the camera tweens, nothing below runs: there is no pan decay and no input
		// handling.
		if(UIManager.game.camera.isTweening) return;
        if (_panVelocity != Vector3.zero) 
		{
			// Eases to zero over a 0.25 s smooth time. During a drag, ProcessMouse and
			// ProcessTouches overwrite the velocity each frame, so the decay acts only as inertia
			// after release.
			_panVelocity = Vector3.SmoothDamp(_panVelocity, Vector3.zero, ref _panDamp, .25f);
			UIManager.game.camera.Pan(_panVelocity);
		}

		// Only one input path runs per frame: tvOS focus stepping, mouse on editor and standalone,
		// and touch everywhere else.
		if(Platform.isTvOS) ProcessHover();
		else if (Platform.isEditor || Platform.isStandalone) ProcessMouse();
		else ProcessTouches();
	}

	public void OnUpdateState() 
	{
    }

	public void StopPanVelocity()
    {
        _panVelocity = Vector3.zero;
    }

	/// <summary>
	/// The world-position overloads convert to screen space with HoverManager.GetScreenPos, then
	/// call the scoring overload.
	/// </summary>
	public Country GetClosestCountryScreen(Vector3 posWorld, bool isIgnoreCurrent) 
    {
        Vector2 pos = HoverManager.GetScreenPos(posWorld);
        return GetClosestCountryScreen(pos, Vector2.zero, isIgnoreCurrent);
    }
    public Country GetClosestCountryScreen(Vector3 posWorld)
    {
        return GetClosestCountryScreen(posWorld, Vector2.zero, false);
    }
    public Country GetClosestCountryScreen(Vector3 posWorld, Vector2 direction) 
	{
        Vector2 pos = HoverManager.GetScreenPos(posWorld);
        return GetClosestCountryScreen(pos, direction, false);
    }
    /// <summary>
    /// Scores each highlighted hoverable country and returns the highest score, or null. The
    /// current hover is skipped unless isIgnoreCurrent is true. With a non-zero direction, only
    /// countries within 50° of it qualify. Score is 16d + 2ad, where d = 1 − distance/700 and a = 1
    /// − angle/50°, each clamped to 0..1. For example, 350 px straight ahead scores 9, while 140 px
    /// at 40° scores 13.12, so distance dominates.
    /// </summary>
    public Country GetClosestCountryScreen(Vector2 viewport, Vector2 direction, bool isIgnoreCurrent)
    {
        float angle = Mathf.Atan2(direction.y, direction.x);
        float halfFOV = 50;

        Country[] countries = GetHoverableCountries();
        Dictionary<Country, float> countryAttraction = new Dictionary<Country, float>();
        foreach (Country c in countries)
        {
            if(isIgnoreCurrent || c != countryHover)
            {
                if (c.highlighted)
                {
                    Vector2 pos = HoverManager.GetScreenPos(c.position);
                    Vector2 dir = (viewport - pos).normalized;

                    // Bearing from the origin point to the candidate; dir points the other way, so
                    // adding π turns it around.
                    float closerAngle = Mathf.Atan2(dir.y, dir.x) + Mathf.PI;
                    // With no direction, the candidate's own bearing is used, so the angle
                    // difference is 0, every candidate passes and only distance ranks them.
                    if (direction.magnitude == 0f) angle = closerAngle;

                    // Wraps the difference into −π..π before taking its absolute value, so
                    // bearings of 350° and 10° differ by 20°, not 340°.
                    float angleDifference = Mathf.Abs(Mathf.Atan2(Mathf.Sin(closerAngle - angle), Mathf.Cos(closerAngle - angle)));
                    if (direction.magnitude <= 0f || angleDifference <= halfFOV * Mathf.Deg2Rad)
                    {
                        float distance = Vector2.Distance(viewport, pos);

                        float anglePercent = 1f - Mathf.Clamp(angleDifference / (halfFOV * Mathf.Deg2Rad), 0f, 1f);
                        float distancePercent = 1f - Mathf.Clamp(distance / 700f, 0f, 1f);

                        float distanceImportance = distancePercent * 16f;
                        float angleImportance = anglePercent * 2f * distancePercent;
                        float total = distanceImportance + angleImportance;

                        // Maps the 1280×720 reference coordinates to real pixels at depth 60, only
                        // to draw debug lines.
                        Vector3 worldpos1 = Camera.main.ScreenToWorldPoint(new Vector3(viewport.x / 1280f * Screen.width, viewport.y / 720f * Screen.height, 60));
                        Vector3 worldpos2 = Camera.main.ScreenToWorldPoint(new Vector3(pos.x / 1280f * Screen.width, pos.y / 720f * Screen.height, 60));
                        Debug.DrawLine(worldpos1, worldpos2, Color.yellow, 5);

                        Debug.DrawLine(worldpos1, worldpos1 + Vector3.up * 2, Color.yellow, 1.5f);

                        countryAttraction.Add(c, total);
                    }
                }
            }
        }

        // Ascending sort, so Last gives the highest score.
        KeyValuePair<Country, float>[] sortedByValuesCountries = countryAttraction.OrderBy(x => x.Value).ToArray();
        if (sortedByValuesCountries.Length > 0) return sortedByValuesCountries.Last().Key;
        return null;
    }
	/// <summary>
	/// Score is 4 × (1 − distance/700), so the nearest highlighted country wins; every country 700
	/// or more world units away scores 0.
	/// </summary>
	public Country GetClosestCountryWorld(Vector3 origin) 
	{
		Country[] countries = GetHoverableCountries();
        Dictionary<Country, float> countryAttraction = new Dictionary<Country, float>();
        foreach (Country c in countries)
        {
            if (c.highlighted)
            {
                float distance = Vector3.Distance(origin, c.position);
                float distancePercent = 1f - Mathf.Clamp(distance / 700f, 0f, 1f);
                float distanceImportance = distancePercent * 4f;
                countryAttraction.Add(c, distanceImportance);
            }
        }

        KeyValuePair<Country, float>[] sortedByValuesCountries = countryAttraction.OrderBy(x => x.Value).ToArray();
        if (sortedByValuesCountries.Length > 0) return sortedByValuesCountries.Last().Key;
        return null;
    }

	public void EscapeHoverControl(eEscapeDirection direction)
	{
		// Does nothing on platforms other than tvOS.
		if (Platform.isTvOS) 
		{
			Debug.Log("Escape control: " + direction);

			if(direction == eEscapeDirection.up) 
			{
				// Keeps the hovered country's screen x (or the centre, 640) and pins y to the top
				// edge (720) to find the nearest UI element there.
				Vector2 pos;
				if (countryHover != null) pos = HoverManager.GetScreenPos(countryHover.transform.position);
				else pos = new Vector2(640, 720);
				pos.y = 720;
                UIManager.game.hoverManager.SetFocus(UIManager.game.hoverManager.GetCloseSelectable(pos), true);
			}
			else if(direction == eEscapeDirection.down) 
			{
				Vector2 pos;
				if(countryHover != null) pos = HoverManager.GetScreenPos(countryHover.transform.position);
				else pos = new Vector2(640, 0);
				pos.y = 0;
				UIManager.game.hoverManager.SetFocus(UIManager.game.hoverManager.GetCloseSelectable(pos), true);
            }
			else if(direction == eEscapeDirection.sides)
			{
				// Searches inward from the opposite edge: a hover on the right half searches
				// rightward from x = 0, and one on the left half searches leftward from x = 1280.
				// The result goes through the countryHover setter.
				if(countryHover != null) 
				{
					Vector2 pos = HoverManager.GetScreenPos(countryHover.transform.position);
					if(pos.x > 640) countryHover = GetClosestCountryScreen(new Vector2(0, pos.y), Vector2.right, false);
					else countryHover = GetClosestCountryScreen(new Vector2(1280, pos.y), Vector2.left, false);
				}
			}
		}
	}

	/// <summary>
	/// Keeps only device-owned countries with more than one unit. With two left it returns the one
	/// with more units (the second on a tie), so 3 and 5 units gives the 5. With one left it
	/// returns that one; with none or more than two, null.
	/// </summary>
	public Country GetBestCountryContinueAfterAttack(params Country[] countries) 
	{
		List<Country> viableCountries = new List<Country>();
		foreach(Country country in countries) 
		{
			if(country.player.isDevice && country.units > 1) viableCountries.Add(country);
        }

		if(viableCountries.Count == 2) return viableCountries[0].units > viableCountries[1].units ? viableCountries[0] : viableCountries[1];
		if(viableCountries.Count == 1) return viableCountries[0];
		return null;
	}

	public void OnClickCountry(Country country, Vector3 posGround, bool isIgnoreActiveFactors = false) 
	{
		// When it is not the device player's turn, the country is dropped: only the double-tap
		// check below can still act, and the method returns at the player check.
		if (GameManager.game.player != GameManager.game.devicePlayer) country = null;
		// Clicks on a mirror country act on the country it mirrors.
		if (country != null && country.mirrorCountry != null && country.isMirror) country = country.mirrorCountry;
		if (UIManager.game.attackDices.isOpen || UIManager.game.attackDices.isInSequence) return;

		
		if (country == null || country.highlighted == false) 
		{
			if (selectionCount == 0) 
			{
				// A double tap on empty map zooms, except in the attack-battle camera or
				// mid-tween; the time is recorded either way.
				if (Time.time - _timeLastClickedCountry <= .6f && UIManager.game.camera.lastType != GameCamera.eType.attackBattle && !UIManager.game.camera.isTweening) 
				{
					UIManager.game.camera.DoubleTab(posGround);
				} 
				_timeLastClickedCountry = Time.time;
			}
		}

		// isIgnoreActiveFactors lets callers skip the tween, open-picker and attack-in-progress
		// checks.
		if (!isIgnoreActiveFactors && UIManager.game.camera.isTweening) return;

		if(GameManager.game.player != GameManager.game.devicePlayer) 
        {
			return;
        }

		if (GameManager.game.mode == GameControl.eMode.claim) 
		{
			if (country == null) return;
			// Claim's result decides whether to show feedback and advance the turn. On tvOS the
			// hover then moves to the best-scoring country near the claimed one, with the current
			// hover counted.
			if (GameManager.game.Claim(country)) 
			{
				UIManager.game.action.TriggerLabel(true, country.position, "+1", GameManager.game.player.color);
				UIManager.game.action.TriggerSelection(true, new Country[] { country });
				GameManager.game.Next();
				UIManager.game.OnUpdateState();

				if(Platform.isTvOS && countryHover != null) countryHover = GetClosestCountryScreen(countryHover.position, true);
            }
		}
		else if (GameManager.game.mode == GameControl.eMode.deploy) 
		{
			// Opens the units picker with a range from 1 to the player's remaining units;
			// confirming calls OnPipeConfirmedUnitsDeploy with this country.
			if (country != null && GameManager.game.player.Units > 0 && country.player == GameManager.game.player) 
			{
				Data.audio.sfx_GameTerritorySelect.Play();

				int countMin = 1;
				int countMax = GameManager.game.player.Units;
				UIManager.game.units.Register(Data.copy.ui_game_units_titleDeploy, countMin, countMax, true, OnPipeConfirmedUnitsDeploy, new Country[] { country });
                UIManager.game.units.Open();
            }
			else 
			{
				UIManager.game.units.Close();
			}
		}
		else if (GameManager.game.mode == GameControl.eMode.combat) 
		{
			if (UIManager.game.units.isOpen && !isIgnoreActiveFactors) return;
            if (UIManager.game.attackTray.isAttacking && !isIgnoreActiveFactors) 
			{
				Debug.Log("Cancel attack country click, still attacking " + UIManager.game.attackTray.isAttacking);
				return;
			}
			if (UIManager.game.camera.isTweening && !isIgnoreActiveFactors) return;

			// A click off any highlighted country cancels the whole combat selection, including
			// the attack arrows when an attacker and target were chosen.
			if (country == null || country.highlighted == false) 
			{ 
				if (UIManager.game.attackTray.isTrayOpen || UIManager.game.attackDices.isTrayOpen || UIManager.game.attackPlayers.isTrayOpen) 
				{ 
					Debug.Log("Click, attackTray: " + UIManager.game.attackTray.isTrayOpen);
					Debug.Log("Click, attackDice: " + UIManager.game.attackDices.isTrayOpen);
					Debug.Log("Click, attackPlayers: " + UIManager.game.attackPlayers.isTrayOpen);
				}
				
				if(selectedCountries.Count == 2) 
				{ 
					UIManager.game.attackPlayers.ForceClose();
					UIManager.game.action.TriggerArrowsClear(true);
				}

				Clear();
				
				UIManager.game.action.TriggerSelectionClear(true);
				UIManager.game.OnUpdateState();
				UIManager.game.attackTray.CheckIfCloseTray();

                if(Platform.isTvOS) EscapeHoverControl(eEscapeDirection.down);

			}
			else 
			{
				Data.audio.sfx_GameTerritorySelect.Play();

				if (selectedCountries.Count == 0) 
				{
					// A first pick must be an own country with more than one unit; any other pick
					// just clears.
					if (country.player == GameManager.game.player && country.units > 1) 
					{
						country.selected = true;
						if (Platform.isTvOS) countryHover = country;
						selectedCountries.Add(country);
                    }
					else 
					{
						Clear();
					}
					UIManager.game.OnUpdateState();
					UIManager.game.action.TriggerSelection(true, selectedCountries.ToArray());
				
					if(GameManager.game.player.isDevice) UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack5);
				}
				else if (selectedCountries.Count >= 1) 
				{
					// Clicking the only selected country again deselects it on tvOS and keeps it
					// hovered; other platforms just get the state refresh below.
					if (country.player.isDevice && selectedCountries.Count == 1 && country == selectedCountries[0]) 
					{
						if(Platform.isTvOS) 
						{
							Debug.Log("Previous selection already the same country: " + country.name + ", clear and only hover the country instead");
							Clear();
                            UIManager.game.OnUpdateState();
							country.selected = false;
							countryHover = country;
						}
					}
                    else 
					{
						// Another own country that can attack replaces the current attacker.
						if (country.player == GameManager.game.player && country.units > 1 && country.CountEnemies > 0) 
						{
							Clear();
							country.selected = true;
							if (Platform.isTvOS) countryHover = country;
							selectedCountries.Add(country);
						}
						else if(country.player != GameManager.game.player && selectedCountries[0].links.Contains(country)) 
						{
							Country attack = selectedCountries[0];
							Clear();
							attack.selected = true;
							selectedCountries.Add(attack);
                            country.selected = true;
                            if (Platform.isTvOS) countryHover = country;
							selectedCountries.Add(country);

							foreach(Country c in PackManager.map.countries) 
							{
								if(!selectedCountries.Contains(c)) 
								{
									c.selected = false;
									c.highlighted = false;
								}
							}

							UIManager.game.attackTray.StartBattle();
						}
						else 
						{
							Clear();
						}
					}
					
					UIManager.game.OnUpdateState();
					UIManager.game.attackTray.CheckIfCloseTray();
					UIManager.game.action.TriggerSelection(true, selectedCountries.ToArray());
				}
			}
		}
		else if (GameManager.game.mode == GameControl.eMode.fortify) 
		{
			// In fortify, a click on empty map cancels the selection.
			if (country == null) 
			{
				Clear();
                UIManager.game.OnUpdateState();
				UIManager.game.action.TriggerSelectionClear(true);
				return;
			}

			Data.audio.sfx_GameTerritorySelect.Play();

			if (selectedCountries.Count == 0) 
			{
				// The source must be highlighted, owned and hold more than one unit.
				if (country.player == GameManager.game.player && country.units > 1 && country.highlighted) 
				{
					country.selected = true;
					selectedCountries.Add(country);
				}
				else 
				{
					Clear();
				}
				UIManager.game.OnUpdateState();
				UIManager.game.action.TriggerSelection(true, selectedCountries.ToArray());
				
				if(GameManager.game.player.isDevice) UIManager.game.tutorial.Show(Data.tutorial.tutorial_fortify2);
			}
			else if (selectedCountries.Count == 1) 
			{
				// Clicking an unhighlighted country or the source again cancels; on tvOS the hover
				// stays on the source.
				if (country.highlighted == false || country == selectedCountries[0]) 
				{
					Country keepHovered = country == selectedCountries[0] ? country : null;
                    Clear();
					UIManager.game.OnUpdateState();

					if (Platform.isTvOS && keepHovered != null)
					{
                        countryHover = keepHovered;
                    }

					return;
				}

				UIManager.game.OnUpdateState();
				selectedCountries.Add(country);
				selectedCountries[0].selected = true;
				selectedCountries[1].selected = true;
				UIManager.game.map.OnUpdateState();

				// The range is 1 to source units − 1, kept at least 1; with 4 units, 1 to 3 can
				// move. Confirming calls OnPipeConfirmedUnitsFortify with [source, destination].
				int countMin = 1;
				int countMax = Mathf.Max(1, selectedCountries[0].units - 1);
				UIManager.game.units.Register(Data.copy.ui_game_units_titleFortify, countMin, countMax, true, OnPipeConfirmedUnitsFortify, new Country[] { selectedCountries[0], country });
				UIManager.game.units.Open();

				// If the picker is open by this point, Clear returns at once, so the selection and
				// flags stay while the player picks a count.
				Clear();
			}
		}
	}

	public void RegisterClickTime() 
	{
		_timeLastClicked = Time.time;
	}

	public void Clear() 
	{
		// Does nothing while the units picker is open, so a pending deploy or fortify keeps its
		// countries.
		if (UIManager.game.units.isOpen) return;

		_registerControlZoom.Reset();
		_registerControlPan.Reset();
		StopPanVelocity();

		// Without a loaded map, only the input state above is reset.
		if (PackManager.map == null) return;

		foreach (Country country in PackManager.map.countries) 
		{
			country.selected = false;
			country.highlighted = false;
		}
		selectedCountries = new List<Country>();
		UIManager.game.map.OnUpdateState();
	}

	/// <summary>
	/// Intersects the screen ray with the y = 0 plane and returns Vector3.zero when the ray misses
	/// it.
	/// </summary>
	private Vector3 GetGroundClick(Vector3 screenPos) 
	{
		Plane p = new Plane(Vector3.up, 0);
		Ray r = Camera.main.ScreenPointToRay(screenPos);
		float d;
		if (p.Raycast(r, out d)) {
			return r.GetPoint(d);
		}
		return Vector3.zero;
	}

	// HOVER ======
	private void ProcessHover() 
	{
		if(GameManager.game == null || GameManager.game.player == null) return;	

        // Focus recovery runs only with no popup, tooltip or tutorial open and no tray other than
        // game status. It lifts frozen hover layers and moves focus back to the map if the
        // selected object is inactive.
        if (!UIManager.overlay.popup.isOpen)
        { 
			if (UIManager.game.currentTray == BaseTray.eTray.none || UIManager.game.currentTray == BaseTray.eTray.gameStatus)
           { 
				if (!UIManager.overlay.tooltip.isOpen && !UIManager.game.tutorial.IsOpen && Time.time - _lastUnfreezeAllDetect > .5f) 
				{	
					_lastUnfreezeAllDetect = Time.time;

					if(UIManager.game.hoverManager.CountFreezeLayers > 0) 
					{	
						Debug.Log("<color=#e4ff64>Unfreeze all</color>");
						UIManager.game.hoverManager.DisableFreezeAll();
                    }

					if (UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null && !UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.activeInHierarchy) 
					{
						Debug.Log("<color=#e4ff64>Assign focus to map</color>");

						UIManager.game.hoverManager.SetFocus(UIManager.game.GetComponentInChildren<HoverButtonGameMap>(), true);
                    }
				}
			}
		}

		if (UIManager.game.units.isOpen == true) return;
		// Acts only after the map button has held focus for over 0.2 s, so the press that brought
		// focus to the map does not also step or submit.
		if (!(_hoverMapButton.isHovered && _hoverMapButton.enabled) || _hoverMapButton.timeSinceHover <= .2f) return;

		if (GameManager.game.player != GameManager.game.devicePlayer) 
        {
			EscapeHoverControl(eEscapeDirection.down);
			return;
        }

		if (countryHover == null) 
		{
			// With no hover, picks the country nearest the screen centre in 1280×720 reference
			// coordinates, with the current hover counted.
			countryHover = GetClosestCountryScreen(new Vector2(640, 360), Vector2.zero, true);

			if(countryHover == null) EscapeHoverControl(eEscapeDirection.down);
			return;
		}
		if (countryHover != null) 
		{
			// Reads stick axes; in the editor each arrow key press adds one unit of direction.
			Vector2 direction = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
			if(Platform.isEditor) 
			{
				if(Input.GetKeyDown(KeyCode.DownArrow)) direction.y--;
				if(Input.GetKeyDown(KeyCode.UpArrow)) direction.y++;
				if(Input.GetKeyDown(KeyCode.RightArrow)) direction.x++;
				if(Input.GetKeyDown(KeyCode.LeftArrow)) direction.x--;
			}

			if (Input.GetButtonDown("Submit")) 
			{
				if(countryHover != null) OnClickCountry(countryHover, countryHover.transform.position);
			}

			// Stick deflection below 0.5 counts as released, which resets the step gate.
			if (direction.magnitude > .5f) 
			{
				if(_isHoverCountry)
				{
					if(Time.time - _isHoverCountryTime >= .25f) 
					{	
						_isHoverCountryTime = Time.time;
						_isHoverCountry = false;
                    }
                }
				else
				{
					if (!_isHoverCountry)
					{
						_isHoverCountry = true;
						Country nextCountry = GetClosestCountryScreen(countryHover.transform.position, direction);

						if(nextCountry != null) 
							countryHover = nextCountry;
                        else if(nextCountry == null) 
						{
							// When no country lies in the direction, a mainly vertical push leaves
							// the map up or down, except in combat with an attacker chosen; a
							// mainly horizontal push jumps sides.
							if((Mathf.Abs(direction.y) > Mathf.Abs(direction.x)) && countryHover != null) 
							{
								if(selectionCount != 1 || GameManager.game.mode != GameControl.eMode.combat) 
								{
									if(direction.y < 0) EscapeHoverControl(eEscapeDirection.down);
									else EscapeHoverControl(eEscapeDirection.up);
								}
							}
							
							if(Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) 
								EscapeHoverControl(eEscapeDirection.sides);
						}
					}
				}
			}
			else 
			{
				_isHoverCountry = false;
				_isHoverCountryTime = Time.time;
            }
        }
	}

	/// <summary>
	/// In combat with exactly one country selected, only the attacker and its linked countries
	/// owned by other players can be hovered, each listed once; otherwise every map country can.
	/// </summary>
	private Country[] GetHoverableCountries() 
	{
		List<Country> countries = new List<Country>();
		if (GameManager.game.mode == GameControl.eMode.combat && selectionCount == 1) {
			countries.Add(selectedCountries[0]);
			foreach (Country c in selectedCountries[0].links) {
				if(c.player != selectedCountries[0].player && !countries.Contains(c)) countries.Add(c);
			}
		}
		else 
		{
			countries.AddRange(PackManager.map.countries);
        }
		return countries.ToArray();
	}
	// ===========

	private void ProcessMouse() 
	{
		// The mouse is ignored over UI or whenever touches are present.
		if(UIManager.GetHit(Input.mousePosition) || Input.touchCount > 0) return;
		
		//zoom
		float zoom = Input.GetAxis("Mouse ScrollWheel") * 15 * 50;
		if(Mathf.Abs(zoom) > 0) 
		{
			UIManager.game.camera.Zoom(zoom);
			_registerControlZoom.isTouch = true;
		}
		else _registerControlZoom.isTouch = false;

		if (Input.GetMouseButton(0)) 
		{
			// Screen x and y deltas map to ground x and z, negated so the map follows the cursor;
			// movement under √2 px is not counted as a pan.
			Vector3 delta = Input.mousePosition - _mousePositionPrevious;
			delta.z = delta.y;
			delta.y = 0;
			_panVelocity = -delta;

			UIManager.game.camera.Pan(_panVelocity);

			if(delta.sqrMagnitude >= 2) _registerControlPan.isTouch = true;
		}
		else _registerControlPan.isTouch = false;

		if(Input.GetMouseButtonDown(0)) SetMouseDown(Input.mousePosition);
		if(Platform.isRelease || !Platform.isDevelopment) 
		{
			// A release counts as a click only in release or non-development builds, and only if
			// isClickable passes.
			if (Input.GetMouseButtonUp(0) && isClickable) OnClickCountry(PackManager.GetCountry(Input.mousePosition), GetGroundClick(Input.mousePosition));
        }
		_mousePositionPrevious = Input.mousePosition;
	}

	private void ProcessTouches() 
	{
		bool isRegisterZoom = false;
		bool isRegisterPan = false;

		if (Input.touchCount > 0) 
		{
			// Only single touches off the UI tap or pan; two touches off the UI pinch-zoom.
			if (!UIManager.GetHit(Input.touches[0].position) && Input.touchCount == 1)
			{
                if (UIManager.GetHit(Input.touches[0].position)) return;

				if (Input.touches[0].phase == TouchPhase.Began) SetMouseDown(Input.mousePosition);
				if(!Platform.isDevelopment) 
				{
					if (Input.touches[0].phase == TouchPhase.Ended && isClickable) 
					{
						OnClickCountry(PackManager.GetCountry(Input.touches[0].position), GetGroundClick(Input.touches[0].position));
					}
				}
				if (Input.touches[0].phase == TouchPhase.Moved) 
				{
					// Projecting both points onto the ground makes the pan match the finger's
					// movement in world units at any zoom.
					Vector3 prevPosition = GetTouchGround(Input.touches[0].position - GetTouchDeltaPosition(Input.touches[0]));
					Vector3 currPosition = GetTouchGround(Input.touches[0].position);
					Vector3 delta = prevPosition - currPosition;
					delta.y = 0;
					_panVelocity = delta;
					UIManager.game.camera.Pan(_panVelocity);
					if(delta.sqrMagnitude >= 2) isRegisterPan = true;
				}
			}
			else if(Input.touchCount == 2 && !UIManager.GetHit(Input.touches[0].position) && !UIManager.GetHit(Input.touches[1].position)) 
			{
				Touch touchZero = Input.touches[0];
				Touch touchOne = Input.touches[1];
				float zoom = 0;
				if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved) 
				{
					float prevDistance = Vector2.Distance(touchZero.position, touchOne.position);
					float currDistance = Vector2.Distance(touchZero.position - GetTouchDeltaPosition(touchZero), touchOne.position - GetTouchDeltaPosition(touchOne));
					// Converts the change in finger spread to inches via dpi, multiplies by 20,
					// then by camera height / 50; it is positive when the fingers spread. At
					// height 100, one inch of spread gives 40.
					zoom = ((prevDistance - currDistance)/UIManager.dpi) * 20;
					zoom *= Camera.main.transform.position.y/100 * 2;	//change speed based on zoom distance (far away, faster, zoomed clpse, slower)

					Data.audio.sfx_GameMapZoomIn.Play();
					UIManager.game.camera.Zoom(zoom);
					isRegisterZoom = true;
				}
			}
		}
		// Both trackers are written every frame and read false when there was no gesture.
		_registerControlZoom.isTouch = isRegisterZoom;
		_registerControlPan.isTouch = isRegisterPan;
	}
	
	private Vector2 GetTouchDeltaPosition(Touch touch) 
	{
		// Rescales the touch delta from the touch's sample interval to the frame time; for
		// example, a 0.033 s frame with a 0.016 s touch delta roughly doubles it.
		float compare = Time.deltaTime/touch.deltaTime;
		// Uses 2 when time is paused and 1 when the ratio is NaN or infinite, such as a touch
		// deltaTime of 0.
		if(Time.timeScale == 0) compare = 2;
		else if(float.IsNaN(compare) || float.IsInfinity(compare)) compare = 1;
		
		if(Platform.isEditor && Platform.isAndroid) compare *= 1.3f;

		return touch.deltaPosition * compare;
	}
	private Vector3 GetTouchGround(Vector2 posTouch) 
	{
		// Converts pixels to viewport fractions, then casts onto the ground plane; returns
		// Vector3.zero on a miss.
		Vector2 pos = new Vector2(posTouch.x / Screen.width, posTouch.y / Screen.height);
		Ray ray = Camera.main.ViewportPointToRay(new Vector3(pos.x, pos.y, 0));
		float distance = 0;
		if(_planeGround.Raycast(ray, out distance)) 
		{
			return ray.GetPoint(distance);
		}
		return Vector3.zero;
	}

	// PIPES =======
	private void OnPipeConfirmedUnitsDeploy(int countUnits, Country[] countries, bool isAutoExecute) 
	{
		// countries[0] is the clicked country registered with the picker; isAutoExecute is not
		// used.
		GameManager.game.Deploy(countries[0], countUnits);
	}

	private void OnPipeConfirmedUnitsFortify(int countUnits, Country[] countries, bool isAutoExecute)
	{
		// Order matters: countries[0] is the source and countries[1] the destination.
		GameManager.game.Fortify(countries[0], countries[1], countUnits);
	}
	// =============

	private void SetMouseDown(Vector3 pos) 
	{
		SetMouseDown(new Vector2(pos.x, pos.y));
	}

	private void SetMouseDown(Vector2 pos) 
	{
		// The press position that isClickable measures the release distance against.
		_lastClickedPosition = pos;
	}
}
