/*
 * Turns touch and mouse input on the game map into camera pans, pinch or scroll zooms and country
 * clicks during a turn. Update damps any leftover pan velocity for a drift effect, then reads
 * touches; a released tap must pass isClickable, which compares it with the press position stored
 * by SetMouseDown, before it reaches OnClickCountry. OnClickCountry branches on the game mode
 * (claim, deploy, combat, fortify), filling selectionCountries and then opening the units popup or
 * starting a battle. Two RegisterControlRelease instances watch the zoom and pan gestures and call
 * the camera's release callbacks once input has stopped for more than 0.15 s. Clear resets the
 * selection and highlight flags on the map's countries, but does nothing while the units popup is
 * open.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiModule_control : UiModule {
	public enum eEscapeDirection { up, down, sides }
	
	//this is the plane controlling the panning of the stuff	
	private Plane planeGround;
	/// <summary>
	/// Last pan offset passed to the camera; Update eases it toward zero, so the camera keeps
	/// drifting briefly after a drag ends.
	/// </summary>
	private Vector3 panVelocity;
	/// <summary>
	/// Velocity state owned by SmoothDamp; it must persist between calls for the damping to be
	/// smooth.
	/// </summary>
	private Vector3 panDamp;
	/// <summary>
	/// Holds zero to two countries: in combat index 0 is the attacker and index 1 the target, in
	/// fortify the source and then the destination.
	/// </summary>
	public List<CmpCountry> selectionCountries = new List<CmpCountry>();
	public CmpContinent lastClaimedContinent;
	private HoverButtonGameMap buttonHoverMap;
	
	public RegisterControlRelease registerControlZoom;
	private RegisterControlRelease registerControlPan;
	
	public UiModule_control() {
		// Horizontal plane through the origin (y = 0), used by GetTouch_Ground to turn touch
		// points into world positions.
		this.planeGround = new Plane(Vector3.up, Vector3.zero);
	}
	
	public override void Enter() {
		base.Enter();
		this.timeLastClickedCountry = 0;
		// New trackers are built on every Enter; they must exist before Clear runs below, because
		// Clear calls Reset on both.
		this.registerControlZoom = new RegisterControlRelease(UiManager.game.camera.ReleaseZoom, 0.15f);
		this.registerControlPan = new RegisterControlRelease(UiManager.game.camera.ReleasePan, 0.15f);
		if (this.buttonHoverMap == null) {
			// Looked up once and cached for later Enters.
			this.buttonHoverMap = UiManager.game.gameObject.GetComponentInChildren<HoverButtonGameMap>();
		}
		this.Clear();
		// Starts the 0.1 s click throttle from the moment the module is entered.
		RegisterClickTime();
	}
	
	private Vector3 mousePositionPrevious = Vector3.zero;
	
	public override void Exit() { 
		base.Exit();
		StopPanVelocity();
	}
	
	public void OnUpdate() {
	}
	
	public void StopPanVelocity() {
		this.panVelocity = Vector3.zero;
	}
	
	public override void Update() {
		if (Input.GetMouseButton(0) || Input.touchCount > 0) {
			NetworkRisk.PingActivityTouch();
		}
		// While the camera tweens, neither the drift nor any touch is handled, so taps made during
		// a tween are dropped.
		if (UiManager.game.camera.isTweening) { return; }
		
		if (this.panVelocity != Vector3.zero) {
			this.panVelocity = Vector3.SmoothDamp(this.panVelocity, Vector3.zero, ref panDamp, 0.25f);
			UiManager.game.camera.Pan(this.panVelocity);
		}
		Process_Touches();
	}
	
	/// <summary>
	/// Raycasts the screen point onto the y = 0 plane; returns Vector3.zero if the ray misses. The
	/// result is the target for a double-tap zoom.
	/// </summary>
	private Vector3 GetGroundClick(Vector3 screenPos) {
		Plane plane = new Plane(Vector3.up, 0);
		Ray ray = Camera.main.ScreenPointToRay(screenPos);
		float enter = 0f;
		if (plane.Raycast(ray, out enter)) {
			return ray.GetPoint(enter);
		}
		return Vector3.zero;
	}
	
	public void EscapeHoverControl(eEscapeDirection direction) {}
    
    /// <summary>
    /// Keeps only device-owned countries with more than one unit. With two left, the one with more
    /// units wins, and on a tie the second (3 vs 5 gives the 5; 4 vs 4 gives the second). With
    /// none, or more than two, it returns null.
    /// </summary>
    public CmpCountry GetBestCountryContinueAfterAttack(params CmpCountry[] countries) {
        List<CmpCountry> countriesCanMove = new List<CmpCountry>();
        foreach (CmpCountry country in countries) {
            if (country.player.isDevice && country.units > 1) {
                countriesCanMove.Add(country);
            }
        }
		
		//pick best country
        if (countriesCanMove.Count == 2) {
            return (countriesCanMove[0].units > countriesCanMove[1].units) ? countriesCanMove[0] : countriesCanMove[1];
        }
        else if (countriesCanMove.Count == 1) {
            return countriesCanMove[0];
        }
        return null;
    }
	
	private void Process_Mouse() {
		// Skips when the pointer is over UI or any touch is active, so mouse and touch are not
		// both handled.
		if (UiManager.GetHit(Input.mousePosition) || Input.touchCount > 0) { return; }
		
		// Raw scroll is scaled by 750 before zooming.
		float mouseScroll = Input.GetAxis("Mouse ScrollWheel") * 50f * 15f;
		if (Mathf.Abs(mouseScroll) > 0) {
			UiManager.game.camera.Zoom(mouseScroll);
			this.registerControlZoom.isTouch = true;
		}
		else {
			this.registerControlZoom.isTouch = false;
		}
		
		if (Input.GetMouseButton(0)) {
			Vector3 changeInPos = Input.mousePosition - this.mousePositionPrevious;
			// Screen vertical movement becomes world z and y is zeroed, so the pan stays
			// horizontal; the delta is negated before it is passed to Pan.
			changeInPos.z = changeInPos.y;
			changeInPos.y = 0;
			this.panVelocity = -changeInPos;
			UiManager.game.camera.Pan(this.panVelocity);
			
			// A squared length of 2 means a move of at least about 1.41 pixels.
			if (changeInPos.sqrMagnitude >= 2) {
				this.registerControlPan.isTouch = true;
			}
		}
		else {
			this.registerControlPan.isTouch = false;
		}
		
		if (Input.GetMouseButtonDown(0)) {
			this.SetMouseDown(Input.mousePosition);
		}
		if (Input.GetMouseButtonUp(0)) {
			if (this.isClickable) {
				this.OnClickCountry(PackManager.GetCountry(Input.mousePosition), GetGroundClick(Input.mousePosition));
			}
		}
		// Stored last so the next call measures movement since this one.
		this.mousePositionPrevious = Input.mousePosition;
		
	}
	
	//this checks short inputs to see if we are going to advance and handles longer presses as well
	private void Process_Touches() {
		bool selfIsZoomTouch = false;
		bool selfIsPanTouch = false;
		
		if (Input.touchCount > 0) {
			// A single touch off the UI pans or taps; a two-touch pinch is handled in the else
			// branch.
			if (!UiManager.GetHit(Input.touches[0].position) && Input.touchCount == 1) {
				if (UiManager.GetHit(Input.touches[0].position)) {  return;  }
				if (Input.touches[0].phase == TouchPhase.Began) {
					this.SetMouseDown(Input.mousePosition);
				}
				
				if (Input.touches[0].phase == TouchPhase.Ended) {
					if (this.isClickable) {
						this.OnClickCountry(PackManager.GetCountry(Input.touches[0].position), GetGroundClick(Input.touches[0].position));
					}
				}
				
				if (Input.touches[0].phase == TouchPhase.Moved) {
					// The previous point is rebuilt from the rescaled delta, and both points are
					// projected on the ground, so the offset is in world units and follows the
					// finger.
					Vector3 prevPos = this.GetTouch_Ground(Input.touches[0].position - GetTouch_DeltaPosition(Input.touches[0]));
					Vector3 currPos = this.GetTouch_Ground(Input.touches[0].position);
					Vector3 offset = prevPos - currPos;
					offset.y = 0;
					this.panVelocity = offset;
					UiManager.game.camera.Pan(this.panVelocity);
					
					//really minimum MUST be below this to invoke this input otherwise its not registered
					if (offset.sqrMagnitude >= 2) {
						selfIsPanTouch = true;
					}
				}
			}
			else if (Input.touchCount == 2 && !UiManager.GetHit(Input.touches[0].position) && !UiManager.GetHit(Input.touches[1].position)) {
				// Store both touches.
		        Touch touchZero = Input.touches[0]; 
				Touch touchOne = Input.touches[1];
				 
				float touchOffset = 0;
				if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved) {
					
					// Find the position in the previous frame of each touch.
					float distance = Vector2.Distance(touchZero.position, touchOne.position);
					float distancePrev = Vector2.Distance(touchZero.position - GetTouch_DeltaPosition(touchZero), touchOne.position - GetTouch_DeltaPosition(touchOne));
					
					// Change in finger spacing in inches (via dpi) times 20, then scaled by camera
					// height / 50, so zoom is faster when higher. Example: spreading 40 px at 160
					// dpi gives 0.25 × 20 = 5, and at camera y 100 that becomes 10.
					touchOffset = (distance - distancePrev) / UiManager.dpi * 20f;
					touchOffset *= Camera.main.transform.position.y / 100f * 2f;
					
					// The sound plays on every call in which a pinch touch moved.
					Data.audio.sfx_GameMapZoomIn.Play();
					UiManager.game.camera.Zoom(touchOffset);
					selfIsZoomTouch = true;
				}
			}
		}
		
		// Written on every call, so a call without a gesture sets false, which lets the tracker
		// fire its release once 0.15 s have passed.
		registerControlZoom.isTouch = selfIsZoomTouch;
		registerControlPan.isTouch = selfIsPanTouch;
	}
	
	/// <summary>
	/// Rescales deltaPosition by frame time over touch time. Example: 0.033 / 0.016 ≈ 2.06 doubles
	/// the delta. With timeScale 0 the factor is fixed at 2; a NaN or infinite ratio falls back to
	/// 1.
	/// </summary>
	private static Vector2 GetTouch_DeltaPosition(Touch touch) {
		float magnitude = Time.deltaTime / touch.deltaTime;
		if (Time.timeScale == 0.0f) {
			magnitude = 2.0f;
		} else if (float.IsNaN(magnitude) || float.IsInfinity(magnitude)) {
			magnitude = 1.0f;
		}
		return touch.deltaPosition * magnitude;
	}
	
	private Vector3 GetTouch_Ground(Vector2 posTouch) {
		// Converts pixels to viewport 0..1 coordinates for ViewportPointToRay.
		Vector2 normal = new Vector2(posTouch.x / Screen.width, posTouch.y / Screen.height);
		Ray r = Camera.main.ViewportPointToRay(new Vector3(normal.x, normal.y, 0));
		float enter = 0.0f;
		if (this.planeGround.Raycast(r, out enter)) {
			return r.GetPoint(enter);
		}
		return Vector3.zero;
	}
		
	/// <summary>
	/// isIgnoreActiveFactors skips the tween, open-popup and still-attacking guards below.
	/// </summary>
	public void OnClickCountry(CmpCountry country, Vector3 posGround, bool isIgnoreActiveFactors = false) {
		//only the device player can select countries
		if (GameManager.game.player != GameManager.game.playerDevice) { country = null; }
		// A mirror country is swapped for the country it mirrors.
		if (country != null && country.mirrorCountry != null && country.isMirror) { country = country.mirrorCountry; }
		
		//break checking for any factor that will cause a problem with selection
		if (UiManager.game.attackDice.isOpen || UiManager.game.attackDice.isInSequence) { return; }
		if (country == null || !country.highlighted) {
			// A double tap is an empty or unhighlighted click with no selection within 0.6 s of
			// the last one, e.g. clicks at 10.0 and 10.5 s. The time is stored even when no zoom
			// happens.
			if (this.selectionCount == 0) {
				if (Time.time - this.timeLastClickedCountry <= 0.6f && UiManager.game.camera.lastType != UiModule_camera.eType.attackBattle && !UiManager.game.camera.isTweening) {
					UiManager.game.camera.DoubleTab(posGround);
				}
				this.timeLastClickedCountry = Time.time;
			}
		}
		if (!isIgnoreActiveFactors) {
			if (UiManager.game.camera.isTweening) { return; }
		}
		
		if (GameManager.game.player != GameManager.game.playerDevice) { return; }
		
		if (GameManager.game.mode == GameControl.eMode.claim) {
			if (country == null) {
				return;
			}
			
			// Claim reports success; only then are the label and selection shown and the turn
			// advanced.
			if (GameManager.game.Claim(country)) {
				UiManager.game.action.TriggerLabel(true, country.position, "+1", GameManager.game.player.color);
				UiManager.game.action.TriggerSelection(true, new CmpCountry[]{country});
				GameManager.game.Next();
				UiManager.game.OnUpdateState();
			}
		}
		else if (GameManager.game.mode == GameControl.eMode.deploy) {
			// Deploy needs the player's own country and units left; the popup offers 1 up to all
			// remaining units, and its callback deploys to that country.
			if (country != null && GameManager.game.player.Units > 0 && country.player == GameManager.game.player) {

				Data.audio.sfx_GameTerritorySelect.Play();

				int minUnits = 1;
				int maxUnits = GameManager.game.player.Units;
				UiManager.game.units.Register(Data.copy.ui_game_units_titleDeploy, minUnits, maxUnits, true, this.OnPipe_ConfirmedUnitsDeploy, country);
				UiManager.game.units.Open();
			}
			else {
				// Any other click closes the units popup.
				UiManager.game.units.Close();
			}
		}
		else if (GameManager.game.mode == GameControl.eMode.combat) {
			if (UiManager.game.units.isOpen && !isIgnoreActiveFactors) { return; }
			if (UiManager.game.attackTray.isAttacking && !isIgnoreActiveFactors) {
				Debug.Log("Cancel attack country click, still attacking " + UiManager.game.attackTray.isAttacking);
				return;
			}
			if (UiManager.game.camera.isTweening && !isIgnoreActiveFactors) { return; }
			
			// A click on empty or unhighlighted ground cancels; if an attacker and a target were
			// both chosen, the players tray and arrows are closed too.
			if (country == null || !country.highlighted) {
				if (UiManager.game.attackTray.isTrayOpen || UiManager.game.attackDice.isTrayOpen || UiManager.game.attackPlayers.isTrayOpen) {
					Debug.Log("Click, attackTray: " + UiManager.game.attackTray.isTrayOpen);
					Debug.Log("Click, attackDice: " + UiManager.game.attackDice.isTrayOpen);
					Debug.Log("Click, attackPlayers: " + UiManager.game.attackPlayers.isTrayOpen);
				}
				if (this.selectionCountries.Count == 2) {
					UiManager.game.attackPlayers.ForceClose();
					UiManager.game.action.TriggerArrowsClear();
				}
				this.Clear();
				UiManager.game.action.TriggerSelectionClear();
				UiManager.game.OnUpdateState();
				UiManager.game.attackTray.CheckIfCloseTray();
				return;
			}
			
			Data.audio.sfx_GameTerritorySelect.Play();
			//first selection
			if (selectionCountries.Count == 0) {
				// The first attack selection must be the player's own country with more than one
				// unit; otherwise the selection is cleared.
				if (country.player == GameManager.game.player && country.units > 1) {
					country.selected = true;
					selectionCountries.Add(country);
				}
				else {
					this.Clear();
				}
				UiManager.game.OnUpdateState();
				UiManager.game.action.TriggerSelection(true, selectionCountries.ToArray());
				if (GameManager.game.player.isDevice) {
					UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack5, null);
				}
				return;
			}
			//second selection (if allow)
			else if (selectionCountries.Count >= 1) {
				//clicking the same attack country again keeps the selection
				if (country.player.isDevice && selectionCountries.Count == 1 && country == selectionCountries[0]) {
				}
				//this will reset the selected country if they are a part of the same player and have more units and the initial is not telegraphing escape
				else if (country.player == GameManager.game.player && country.units > 1 && country.CountEnemies > 0) {
					this.Clear();
					country.selected = true;
					selectionCountries.Add(country);
				}
				//its an enemy and the countries are connected and neither is attacking IE no 3 way battles
				else if (country.player != GameManager.game.player && selectionCountries[0].links.Contains(country)) {
					// The attacker is taken before Clear, because Clear replaces the list; the
					// list is then rebuilt as attacker and target, every other country is
					// unselected and unhighlighted, and the battle starts.
					CmpCountry countryA = selectionCountries[0];
					this.Clear();
					countryA.selected = true;
					selectionCountries.Add(countryA);
					country.selected = true;
					selectionCountries.Add(country);
					foreach (CmpCountry cx in PackManager.map.countries) {
						if (!selectionCountries.Contains(cx)) {
							cx.selected = false;
							cx.highlighted = false;
						}
					}
					UiManager.game.attackTray.StartBattle();
				}
				//otherwise just clear
				else {
					this.Clear();
				}
				UiManager.game.OnUpdateState();
				UiManager.game.attackTray.CheckIfCloseTray();
				UiManager.game.action.TriggerSelection(true, selectionCountries.ToArray());
			}
		}
		else if (GameManager.game.mode == GameControl.eMode.fortify) {
			Debug.Log("Click Fortify " + (country == null ? "null" : country.name));
			// In fortify, clicking empty ground clears everything.
			if (country == null) {
				this.Clear();
				UiManager.game.OnUpdateState();
				UiManager.game.action.TriggerSelectionClear();
				return;
			}
			
			Data.audio.sfx_GameTerritorySelect.Play();
			//first selection
			if (this.selectionCountries.Count == 0) {
				// Unlike combat, the first fortify pick must also be highlighted.
				if (country.player == GameManager.game.player && country.units > 1 && country.highlighted) {
					country.selected = true;
					this.selectionCountries.Add(country);
				}
				else {
					this.Clear();
				}
				UiManager.game.OnUpdateState();
				UiManager.game.action.TriggerSelection(true, selectionCountries.ToArray());
				if (GameManager.game.player.isDevice) {
					UiManager.game.tutorial.Show(Data.tutorial.tutorial_fortify2, null);
				}
			}
			//second selection (if allow)
			else if (this.selectionCountries.Count == 1) {
				// Clicking an unhighlighted country or the source again cancels the fortify
				// selection.
				if (!country.highlighted || country == this.selectionCountries[0]) {
					Debug.Log("nope not highlighted");
					CmpCountry extra = (country == this.selectionCountries[0]) ? country : null;
					this.Clear();
					UiManager.game.OnUpdateState();
					return;
				}
				
				UiManager.game.OnUpdateState();
				this.selectionCountries.Add(country);
				
				selectionCountries[0].selected = true;
				selectionCountries[1].selected = true;
				UiManager.game.map.OnUpdate();
				
				int minUnits = 1;
				// Upper bound is the source's units minus one, at least 1: 5 units gives 4, and 1
				// unit gives 1.
				int maxUnits = Mathf.Max(1, this.selectionCountries[0].units-1);
				UiManager.game.units.Register(Data.copy.ui_game_units_titleFortify, minUnits, maxUnits, 
				                  true, this.OnPipe_ConfirmedUnitsFortify, 
				                  this.selectionCountries[0],
				                  country);
				UiManager.game.units.Open();
				
				this.Clear();
			}
		}
		
	}
	
	/// <summary>
	/// The popup returns the countries given to Register; deploy uses index 0 and fortify moves
	/// from index 0 to index 1. isAutoExecute is not read.
	/// </summary>
	private void OnPipe_ConfirmedUnitsDeploy(int countUnits, CmpCountry[] countries, bool isAutoExecute) {
		GameManager.game.Deploy(countries[0], countUnits);
	}
	
	private void OnPipe_ConfirmedUnitsFortify(int countUnits, CmpCountry[] countries, bool isAutoExecute) {
		GameManager.game.Fortify(countries[0], countries[1], countUnits);
	}
	
	/// <summary>
	/// timeLastClickedCountry times double taps; timeLastClicked times the click throttle.
	/// </summary>
	private float timeLastClickedCountry = 0;
	private float timeLastClicked;
	
	public void RegisterClickTime() {
		this.timeLastClicked = Time.time;
	}
	
	//this makes sure you cant press too fast
	private bool isClickable {
		// Returns true only when the dice are closed, more than 0.1 s has passed since the last
		// accepted click and the pointer is near the press position, a radius that scales with dpi
		// (about 31.5 px at 160 dpi). A true result stamps a new click time, so an immediate
		// second read returns false.
		get {
			if (UiManager.game.attackDice.isOpen) { return false; }
			
			// Uses the first touch if any, otherwise the mouse.
			Vector2 posTouch = (Input.touchCount > 0) ? Input.touches[0].position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			bool isSameDistance = Vector2.Distance(lastClickedPos, posTouch) <= 0.19685039f * UiManager.dpi;
			bool isSameTime = (Time.time - this.timeLastClicked > 0.1f);
			if (isSameTime && isSameDistance) {
				RegisterClickTime(); 
				return true;
			}
			return false;
		}
	}
	
	private void SetMouseDown(Vector3 pos) {
		this.SetMouseDown(new Vector2(pos.x, pos.y));
	}
	
	private void SetMouseDown(Vector2 pos) {
		this.lastClickedPos = pos;
	}
	
	private Vector2 lastClickedPos = Vector2.zero;

	//Reset all the selected countries
	public void Clear() {
		// While the units popup is open nothing is reset, trackers included.
		if (UiManager.game.units.isOpen) { return; } //prevent reset if popup
		
		this.registerControlZoom.Reset();
		this.registerControlPan.Reset();
		this.StopPanVelocity();
		// Without a map the trackers and drift are reset, but the selection list is kept.
		if (PackManager.map == null) { return; }
		foreach (CmpCountry r in PackManager.map.countries) {
			r.selected = false;
			r.highlighted = false;
		}
		// A new list is assigned instead of clearing the old one.
		this.selectionCountries = new List<CmpCountry>();
		UiManager.game.map.OnUpdate();
	}
	
	public int selectionCount {
		get {
			return this.selectionCountries.Count;
		}
	}
	
	public CmpCountry selectionLast {
		get {
			if (this.selectionCountries.Count > 0) {
				return this.selectionCountries[this.selectionCountries.Count-1];
			}
			return null;
		}
	}
}

/// <summary>
/// Debounces the end of a gesture: setting true stamps the time, and setting false fires the
/// callback only once more than timeCheckConfirm seconds have passed and the camera isn't tweening.
/// Until then the release stays pending, and later false writes can still fire it. Example: true at
/// 2.00 s, false at 2.10 does nothing, false at 2.16 fires and clears it.
/// </summary>
public class RegisterControlRelease {
	
	private float _isTouchTime;
	private System.Action onReleaseCall;
	private float timeCheckConfirm;
	private bool _isTouch;
	
	public RegisterControlRelease(System.Action onReleaseCall, float timeCheckConfirm) {
		this.onReleaseCall = onReleaseCall;
		this.timeCheckConfirm = timeCheckConfirm;
	}
	
	public bool isTouch {
		set {
			if (value) {
				this._isTouchTime = Time.time;
				this._isTouch = true;
			}
			else if (!value && _isTouch && !UiManager.game.camera.isTweening) {
				if (Time.time - this._isTouchTime > this.timeCheckConfirm) {
					this.onReleaseCall.Invoke();
					_isTouch = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Drops any pending release without calling back.
	/// </summary>
	public void Reset() {
		this._isTouchTime = 0;
		this._isTouch = false;
	}
}
