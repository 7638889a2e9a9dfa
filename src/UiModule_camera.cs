/*
 * Drives the main camera and a mirrored Chromecast camera by parenting each to a tilted pivot: the
 * pivot's position and rotation pick what is looked at, and the camera's local z sets the distance
 * from it. Set chooses a framing from the game phase and selected countries, and the Target
 * overloads animate the pivot and camera with DOTween. Pan, Zoom and their Release methods handle
 * touch input, but only while no framing tween is running and the unit panel is closed. The
 * Sequence methods loop the pivot along a pack's camera path, and Update derives label visibility
 * and opacity from the current zoom.
 */
using UnityEngine;
using DG.Tweening;

public class UiModule_camera : UiModule {

	//safe distances
	private const float safeDistance_initial = 680f;
	private const float safeDistance_attackPlan = 420f;
	private const float safeDistance_zoom = 300f;
	/// <summary>
	/// Written as a side effect each time safeDistance_battle is read, so it holds the ratio scale
	/// from the last battle framing.
	/// </summary>
	public static float screenRatioScale { get; private set; }
	/// <summary>
	/// Blends 285 (16:9 or wider) to 425 (4:3 or narrower) by aspect ratio; e.g. 16:10 gives
	/// (1.6−1.778)/(1.333−1.778) ≈ 0.4, so 285 + 0.4·140 ≈ 341.
	/// </summary>
	float safeDistance_battle { get { 
		Vector2 screenRatios = new Vector2(16f/9f, 4f/3f);
		screenRatioScale = ( ( (float)Screen.width/(float)Screen.height ) - screenRatios.x ) / ( screenRatios.y - screenRatios.x );
		screenRatioScale = Mathf.Clamp(screenRatioScale, 0f, 1f);

		Vector2 safeDistances = new Vector2(285f, 425f);
		return safeDistances.x + screenRatioScale * ( safeDistances.y - safeDistances.x);
	} }

	//position variables
	private Vector3 castCamResetPos = new Vector3(-30, -40, -715);
	private Vector3 initialPosition = Vector3.zero + Vector3.forward * -80f;
	private Camera cam;
	private Camera camChromecast;
	private Transform pivot;
	private Transform pivotChromecast;

	// level selection camera movement
    int sequenceIdx;
    /// <summary>
    /// Looped list of pivot waypoints taken from the pack's map; null means no sequence is running.
    /// </summary>
    Vector3[] sequencePath;
    /// <summary>
    /// Id of the pack whose sequence is running, so StartSequence can skip a restart.
    /// </summary>
    string sequencePackId;

    public enum eType{
		undefined,
		initial,
		attackPlan,
		attackBattle,
	}

	//public
	public bool showLabels;
	public float labelOpacity;
	public eType lastType;
    /// <summary>
    /// Read by Shake, which skips shaking within 0.3 seconds of this time.
    /// </summary>
    float cameraInteractionTime; //the time when the user did an interaction with the camera (has carpet shake protection)

	//overrides
	public override void Init (){

		//-- parents
		cam = Camera.main;
		// The camera is parented so that its local z alone acts as the zoom distance, while the
		// pivot carries the pan and rotation.
		pivot = new GameObject("pivot").transform;
		pivot.transform.position = Vector3.zero;

		cam.transform.SetParent(pivot);
		cam.transform.localEulerAngles = Vector3.zero;

		camChromecast = UiChromecast.camera;
		camChromecast.transform.position = Vector3.zero;
		pivotChromecast = new GameObject("pivot").transform;
		pivotChromecast.transform.position = Vector3.zero;

		camChromecast.transform.SetParent(pivotChromecast);
		camChromecast.transform.localEulerAngles = Vector3.zero;
		
		//-- rotations
		pivot.transform.eulerAngles = new Vector3(72.3551f, 0f, 0f);
		pivotChromecast.transform.eulerAngles = new Vector3(72.3551f, 0f, 0f);
	}

	/// <summary>
	/// Restores the zoomed-out view; the cast camera takes a fixed local position rather than the
	/// initial safe distance.
	/// </summary>
	public void Reset () {

		lastType = eType.undefined;
		pivot.position = initialPosition;
		pivotChromecast.position = initialPosition;
		cam.transform.localPosition = Vector3.forward * -safeDistance_initial;
		camChromecast.transform.localPosition = castCamResetPos;

		if(PackManager.pack!=null){
			cam.backgroundColor = PackManager.pack.colorCamera;
		} else {
			cam.backgroundColor = Color.black;
		}

		pivot.transform.localEulerAngles = new Vector3(pivot.transform.localEulerAngles.x, 0, 0);
		pivotChromecast.transform.localEulerAngles = new Vector3(pivotChromecast.transform.localEulerAngles.x, 0, 0);
    }

    /// <summary>
    /// Can be called repeatedly: it returns early while the same pack's path is running. It needs
    /// pathCamera to have at least one point, since the pivot jumps to index 0.
    /// </summary>
    public void StartSequence()
    {
        if (PackManager.pack != null)
        {
            if (sequencePackId == PackManager.pack.id) return;

            sequencePackId = PackManager.pack.id;
            sequencePath = PackManager.map.pathCamera;
            sequenceIdx = 0;
            pivot.transform.position = sequencePath[sequenceIdx];

            if(UiChromecast.isEnabled) {
				pivotChromecast.transform.position = pivot.transform.position;
            }
		}
    }

    /// <summary>
    /// Clearing the pack id lets the next StartSequence restart even for the same pack.
    /// </summary>
    public void StopSequence()
    {
        sequencePackId = string.Empty;
        sequencePath = null;
        sequenceIdx = 0;

        Reset();
    }

    /// <summary>
    /// Meant to be called per frame; it does nothing until StartSequence has set a path.
    /// </summary>
    public void UpdateSequence()
    {
        if (sequencePath != null)
        {
            var dist = pivot.transform.position - sequencePath[sequenceIdx];
            if (dist.sqrMagnitude <= 8)
            {
                // Within about 2.83 units (squared distance 8) the next waypoint is targeted,
                // wrapping to 0 after the last.
                sequenceIdx = (sequenceIdx + 1) % sequencePath.Length;
            }

            // dist points from the waypoint to the pivot, so its negation moves the pivot toward
            // the waypoint at 24 units per second.
            Vector3 dir = -dist.normalized;
            Vector3 off = dir * 24 * Time.deltaTime;
            pivot.transform.Translate(off, Space.World);

            if (UiChromecast.isEnabled)
            {
                pivotChromecast.transform.position = pivot.transform.position;
            }

            float t = (Time.time % Data.ani.camSequence.duration) / Data.ani.camSequence.duration;
            t = Data.ani.camSequence.curves[0].Evaluate(1-t);

            // Camera z runs from −120 (t = 0) to −190 (t = 1), with t taken from the curve played
            // backwards over its duration.
            Vector2 dezoom = new Vector2(-safeDistance_zoom*0.4f, -(safeDistance_initial-safeDistance_zoom)*0.5f);
            cam.transform.localPosition = Vector3.forward * (dezoom.x + t * (dezoom.y - dezoom.x));
            if (UiChromecast.isEnabled) {
				camChromecast.transform.localPosition = Vector3.forward * (dezoom.x + t * (dezoom.y - dezoom.x));
			}

            // The wiggle curve swings the pivot yaw by t·11.25 degrees.
            t = (Time.time % Data.ani.camSequenceWiggle.duration) / Data.ani.camSequenceWiggle.duration;
            t = Data.ani.camSequenceWiggle.curves[0].Evaluate(t);
            float yaw = t * 22.5f / 2f;
            pivot.transform.localEulerAngles = new Vector3(pivot.transform.localEulerAngles.x, yaw, 0);
			if(UiChromecast.isEnabled){
				pivotChromecast.transform.localEulerAngles = pivot.transform.localEulerAngles;
			}
        }
    }

	public override void Enter (){
		base.Enter();
		Set(eType.initial);
		showLabels = false;
	}

	public override void Exit (){
		base.Exit();
		Set(eType.initial);
		showLabels = false;
	}

	/// <summary>
	/// Maps the game mode and selection count to a framing; with two or more selections in combat,
	/// the current framing is left as it is.
	/// </summary>
	public void OnUpdate(){

		//do nothing while in unit panel
		if(UiManager.game.units.isOpen){
			return;
		}

		//game: deploy
		if(GameManager.game.mode == GameControl.eMode.deploy){
			Set(eType.initial);
		}
		//game: attack
		else if(GameManager.game.mode == GameControl.eMode.combat){
			//initial
			if(UiManager.game.control.selectionCount == 0){
				Set(eType.initial);
			}
			//attack plan
			else if(UiManager.game.control.selectionCount == 1){
				Set(eType.attackPlan, UiManager.game.control.selectionCountries[0]);
			}
		}
		//game: fortify
		else if(GameManager.game.mode == GameControl.eMode.fortify){
			Set(eType.initial);
		}

	}

	/// <summary>
	/// Labels show when the camera is nearer than the initial distance and hide exactly at it.
	/// Opacity rises linearly over the first 260 units of zoom-in; e.g. z = −550 gives 130/260 =
	/// 0.5.
	/// </summary>
	public override void Update (){

		//showLabels
		if(cam.transform.localPosition.z - -safeDistance_initial > 0f){
			showLabels = true;
		}
		else if(cam.transform.localPosition.z - -safeDistance_initial == 0f){ //at edge (all labels on - no opacity)
			showLabels = false; //this prevents a problema of missing 1frame when countries are still not animating out
		}
		else {
			if(showLabels && (UiManager.current.currentTray == UiManagerGame.eTray.largeTrayHidden)){
				showLabels = false; //hiding the tray manually won't show the labels
			}
		}

		//labelOpacity
		labelOpacity = Mathf.Clamp(cam.transform.localPosition.z - -safeDistance_initial, 0, 260f) / 260f;

	}

	/// <summary>
	/// Offsets shorter than about 5.66 units (squared length 32) are ignored. While fully zoomed
	/// out, the view is pinned to the initial position instead of panning.
	/// </summary>
	public void Pan(Vector3 offset) { //pan the camera in relation to player touches

		//can not transform?
		if(!canTransformCamera){
			return;
		}

		//any actual offset?
		if(offset.sqrMagnitude < 32f){
			return;
		}

		//isZoomCloseToInitial
		if(isZoomCloseToInitial){
			pivot.position = initialPosition;
			cam.transform.localPosition = Vector3.forward * -safeDistance_initial;
			return;
		}

		//pan the view
		if(tween_shake!=null && tween_shake.IsPlaying()) tween_shake.Kill();
		// Stops any shake first so it doesn't move the camera while panning.
		var pivotPos = pivot.position + offset;
		// Keeps the pivot on the y = 0 plane within x ±640 and z ±360.
		pivotPos.x = Mathf.Clamp(pivotPos.x,  -640f,  640f);
		pivotPos.y = 0f;
		pivotPos.z = Mathf.Clamp(pivotPos.z, -360f,  360f);
		pivot.position = pivotPos;
        cameraInteractionTime = Time.time;
    }

	/// <summary>
	/// Blocks touch control during battle framing, during any framing tween, and while the unit
	/// panel is open.
	/// </summary>
	bool canTransformCamera { get { return (!UiManager.game.units.isOpen && (lastType==eType.attackPlan || lastType==eType.initial || lastType==eType.undefined) && !isTweening); } }

	public void ReleasePan(){

		//needs snaping?
		if(isZoomCloseToInitial){
			Target(Data.ani.camModeSnapZoomRelease, initialPosition, safeDistance_initial);
		}

	}

	/// <summary>
	/// Negative offsets zoom out. At the initial distance, further zoom-out is held there and the
	/// stored direction is cleared so that ReleaseZoom does nothing.
	/// </summary>
	public void Zoom(float offset){

		//can not transform?
		if(!canTransformCamera){
			return;
		}

		//need to zoom out?
		if(isZoomCloseToInitial && (offset<0f)){
			cam.transform.localPosition = Vector3.forward * -safeDistance_initial;
			lastZoomOffset = 0;
			return;
		}

		//proceed
		if(tween_shake!=null && tween_shake.IsPlaying()) tween_shake.Kill();
		lastZoomOffset = offset;
		float zoom = cam.transform.localPosition.z + offset;
		// Camera z stays between −816 (1.2 × initial distance) and −150.
		zoom = Mathf.Clamp(zoom,  -safeDistance_initial*1.2f,  -150f);
		cam.transform.localPosition = Vector3.forward * zoom;

		//if zoom out, move to pivot
		if(offset<0){
			// Each zoom-out frame moves the pivot a fraction 12·deltaTime of the way back to the
			// start, e.g. 0.2 at 60 fps.
			pivot.transform.localPosition += (initialPosition-pivot.transform.localPosition)*Time.deltaTime*12f;
		}
        cameraInteractionTime = Time.time;
    }

    /// <summary>
    /// Sign of the last applied zoom step, used by ReleaseZoom to pick the snap direction.
    /// </summary>
    private float lastZoomOffset;

	public void ReleaseZoom(){

		//how did we do the last operation?
		DataTypes.Ani ani = Data.ani.camModeSnapZoomRelease;

		//need to zoom out?
		if(lastZoomOffset<0f){
			Target(ani, initialPosition, safeDistance_initial);
		}

		//need to zoom in?
		else if(lastZoomOffset>0f){
			// Zoom-in snaps only the distance to 300 and leaves the pivot where it is.
			tween_moveLocal = cam.transform.DOLocalMove(Vector3.forward * -safeDistance_zoom, ani.duration).SetCurve(ani, "z");
		}

		//reset
		lastZoomOffset = 0;

	}

	/// <summary>
	/// Zooms toward whichever preset is farther away; e.g. at z = −600, 80 &lt; 300, so it zooms in
	/// on pos.
	/// </summary>
	public void DoubleTab(Vector3 pos){

		//dist
		float dist_initial = Mathf.Abs(cam.transform.localPosition.z - -safeDistance_initial);
		float dist_attackPlan = Mathf.Abs(cam.transform.localPosition.z - -safeDistance_zoom);

		//do we start zoom in? or zoom out?
		if(dist_initial < dist_attackPlan){
			Target(Data.ani.camModeAttackPlan, pos, safeDistance_attackPlan);
			Data.audio.sfx_GameMapZoomIn.Play();
		}
		else {
			Target(Data.ani.camModeAttackPlan, initialPosition, safeDistance_initial);
		}

	}

	bool isZoomCloseToInitial { get { return (Mathf.Abs(cam.transform.localPosition.z - -safeDistance_initial)<5f); }}
	bool isZoomCloseToSafe { 	get { return (Mathf.Abs(cam.transform.localPosition.z - -safeDistance_zoom)<5f);    }}

	/// <summary>
	/// attackPlan is re-applied even when repeated, so a changed selection can be reframed.
	/// lastType is updated even when no branch matches.
	/// </summary>
	public void Set (eType type, params CmpCountry[] countries){

		//ignore if the same (safe)
		if(type == lastType && type != eType.attackPlan){
			return;
		}

		//--- SET ---
		//initial
		if(type == eType.initial){
			Target(Data.ani.camModeInitial, initialPosition, safeDistance_initial);
		}

		//attackPlan
		else if(type == eType.attackPlan && countries.Length == 1){

			//get center point
			var posA = countries[0].position;
			// Counts the country itself plus each neighbour owned by another player, for
			// averaging.
			var posB = 1f;
			foreach(CmpCountry c in countries[0].links) {
				if(c.player!=countries[0].player) {
					posA += c.position;
					UnityEngine.Debug.DrawLine(countries[0].position + Vector3.up*16f, c.position + Vector3.up*16f, Color.red, 8f);
					posB++;
				}
			}
			// E.g. a country at the origin with enemy neighbours at (30,0,0) and (0,0,60) averages
			// to (10,0,20), then shifts to (10,0,−44).
			posA.Scale(Vector3.one * (1f/posB));

			//apply relation
			posA += Vector3.forward * -64f;

			//position it
			Target(Data.ani.camModeAttackPlan, posA, safeDistance_attackPlan);
		}

		//attackPlan
		else if(type == eType.attackPlan && countries.Length == 2){
			var pos1 = countries[0].position;
			var pos2 = countries[1].position;
			float dist = Vector3.Distance(pos1, pos2);

			// Country pairs 400 or more units apart are framed from 525 instead of 420 so both
			// stay in view.
			if(dist >= 400f){
				Target(Data.ani.camModeAttackPlan, pos1 + (pos2-pos1)/2f, 525);
			} else {
				Target(Data.ani.camModeAttackPlan, pos1 + (pos2-pos1)/2f, safeDistance_attackPlan);
			}
		}

		//attackBattle
		else if(type == eType.attackBattle && countries.Length == 2){
			Target(Data.ani.camModeAttackBattle, countries[0].position, countries[1].position, safeDistance_battle, -44f);
		}
		
		//--- REGISTER ---
		lastType = type;

	}

	/// <summary>
	/// Top-down framing with a fixed tilt and no yaw.
	/// </summary>
	void Target (DataTypes.Ani aniCurve, Vector3 A, float safeDistance){
		float rotationX = 72.5f;
		float rotationY = 0f;
		Target(aniCurve, A, rotationX, rotationY, safeDistance);
	}

	/// <summary>
	/// Frames the midpoint of A and B at a shallower 50° tilt, with a yaw that makes the A–B line
	/// run across the screen.
	/// </summary>
	void Target (DataTypes.Ani aniCurve, Vector3 A, Vector3 B, float safeDistance, float yPosition){
		float rotationX = 50f;

		//adjust
		A.y = yPosition;
		B.y = yPosition;

		//use a point between the two
		Vector3 C = A + (B-A)/2f; //get center point

		//calculate where the camera will be looking based on the A-B relation
		Vector3 perpendicular = Vector3.Cross(A-B, Vector3.up).normalized;
		// Flipping keeps the view direction pointing toward +z, so the camera never turns to face
		// backwards.
		if(perpendicular.z<0){
			perpendicular*=-1f;
		}

		//calculate rotation so we are looking straight forward
		float rotationY = Quaternion.LookRotation(perpendicular, Vector3.up).eulerAngles.y;

		//target
		Target(aniCurve, C, rotationX, rotationY, safeDistance);
	}

    /// <summary>
    /// Wraps the angle between A→B and the view direction into −π..π; e.g. A = (0,0,0), B =
    /// (100,0,0) gives π/2, so true.
    /// </summary>
    public bool IsAttackerLeft(Vector3 A, Vector3 B)
    {
        //calculate where the camera will be looking based on the A-B relation
        Vector3 perpendicular = Vector3.Cross(A - B, Vector3.up).normalized;
        if (perpendicular.z < 0)
        {
            perpendicular *= -1f;
        }

        // atan2 normalized
        var angleAB = Quaternion.LookRotation(B - A, Vector3.up).eulerAngles.y * Mathf.Deg2Rad;
        var anglePerp = Quaternion.LookRotation(perpendicular, Vector3.up).eulerAngles.y * Mathf.Deg2Rad;

        // all angles in radians from -180 to 180 
        var da = Mathf.Atan2(Mathf.Sin(angleAB - anglePerp), Mathf.Cos(angleAB - anglePerp));

        return da > 0;
    }

	/// <summary>
	/// Running tweens are killed first so that a new framing replaces an old one instead of
	/// fighting it.
	/// </summary>
	void Target (DataTypes.Ani aniCurve, Vector3 C, float rotationX, float rotationY, float safeDistance){

		//tweening?
		if(isTweening) {
			KillTweens();
		}

		//do it
		tween_moveLocal = cam.transform.DOLocalMove(Vector3.forward * -safeDistance, aniCurve.duration).SetCurve(aniCurve, "xy");
		// The pivot lands one unit above the target point.
		tween_move = pivot.DOMove(C + Vector3.up, aniCurve.duration).SetCurve(aniCurve, "xy");
		tween_rotate = pivot.DORotate(new Vector3(rotationX, rotationY, 0f), aniCurve.duration, RotateMode.Fast).SetCurve(aniCurve, "rotation");

	}

	/// <summary>
	/// Any one of the three framing tweens still playing counts as tweening.
	/// </summary>
	public bool isTweening { get { return (tween_moveLocal!=null && tween_moveLocal.IsPlaying()) || (tween_move!=null && tween_move.IsPlaying()) || (tween_rotate!=null && tween_rotate.IsPlaying()); } }
	void KillTweens () {
		tween_move.Kill();
		tween_rotate.Kill();
		tween_moveLocal.Kill();
	}

	Tween tween_moveLocal;
	Tween tween_move;
	Tween tween_rotate;

	Tween tween_shake;
	/// <summary>
	/// Battle framing uses weaker strength with more vibrato. The Chromecast shake always uses the
	/// default values and isn't stored, so Pan and Zoom can't stop it.
	/// </summary>
	public void Shake () {

        // No carpet shake if recent interaction by user (0.3 seconds)
        if (Time.time - cameraInteractionTime <= 0.3f)
            return;

        //data
        float duration = 0.5f;

		//do it
		if(lastType == eType.attackBattle){
			tween_shake = cam.transform.DOShakePosition(duration, 7.5f, 50, 90f);
		} else {
			tween_shake = cam.transform.DOShakePosition(duration, 10f, 35, 90f);
		}

		if(UiChromecast.isEnabled){
			UiChromecast.camera.DOShakePosition(duration, 10f, 35, 90f);
		}

	}

}
