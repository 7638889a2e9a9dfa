/*
 * Moves the map camera rig. The main camera hangs on a tilted pivot: the pivot's position and
 * angles set what it looks at, and the camera's local z sets its distance. A second pivot and
 * camera for the cast display are kept in step by Reset and the idle sequence. Set picks a target
 * for each view type, and the Target overloads turn it into three DOTween tweens. Pan and Zoom
 * move the rig directly and are blocked while those tweens play. Update derives label visibility
 * and opacity from the distance. Init must run first, since every method uses the pivots and
 * cameras it creates.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Game Camera controller
/// </summary>
public class GameCamera : BaseModule
{
	public enum eType{undefined,initial,attackPlan,attackBattle}

	/// <summary>
	/// Camera distances along the pivot's local z: 680 is the zoomed-out view, 420 frames an attack
	/// plan, and 300 is where a released zoom-in settles.
	/// </summary>
	private const float SAFE_DISTANCE_INITIAL = 680f;
	private const float SAFE_DISTANCE_ATTACK_PLAN = 420f;
	private const float SAFE_DISTANCE_ZOOM = 300f;

	public bool showLabels = false;
	public float labelOpacity = 0;

	/// <summary>
	/// View type recorded by the last Set call. It decides whether Pan and Zoom are allowed and
	/// which shake strength Shake uses.
	/// </summary>
	public eType lastType = eType.undefined;
		
	private int _sequenceIdx = 0;
	private string _sequencePackId = null;
	/// <summary>
	/// Time of the last pan or zoom step; Shake does nothing within 0.3 s of it.
	/// </summary>
	private float cameraInteractionTime;
	private float lastZoomOffset;
	private Vector3 _cameraResetPositionCast;
	
	/// <summary>
	/// Pivot position of the zoomed-out view, 80 units toward negative z from the origin.
	/// </summary>
	private Vector3 initialPosition = new Vector3(0,0,0) + Vector3.forward*-80;
	
	private Camera _camera;
	private Camera _cameraChromecast;
	private Transform _pivot;
	private Transform _pivotChromecast;
	private Vector3[] _sequencePath;
	private Tween _moveLocalTween;
	private Tween _moveTween;
	private Tween _rotateTween;
	private Tween _shakeTween;
	
	public static float screenRatioScale{get;private set;}
	/// <summary>
	/// True within 5 units of the zoomed-out distance and of the zoom-in rest distance,
	/// respectively.
	/// </summary>
	private bool isZoomCloseToInitial{get {return Mathf.Abs(_camera.transform.localPosition.z - -SAFE_DISTANCE_INITIAL) < 5f;}}
	private bool isZoomCloseToSafe{get {return Mathf.Abs(_camera.transform.localPosition.z - -SAFE_DISTANCE_ZOOM) < 5f;}}
	/// <summary>
	/// Battle distance comes from the screen aspect: 16:9 or wider gives scale 0 and 285, and 4:3
	/// or narrower gives 1 and 425. For 16:10, (1.6 - 1.778) / (1.333 - 1.778) = 0.4, so the
	/// distance is 285 + 0.4 * 140 = 341. Reading this property also updates the static
	/// screenRatioScale.
	/// </summary>
	private float safeDistanceBattle{get {
			
			Vector2 screenRaioBounds = new Vector2(16f/9f,4f/3f);
			Vector2 safeDistanceBounds= new Vector2(285f,425f);
			
			screenRatioScale = (Screen.width/(float)Screen.height - screenRaioBounds.x)/(screenRaioBounds.y - screenRaioBounds.x);
			screenRatioScale = Mathf.Clamp(screenRatioScale, 0f,1f);
			
			return safeDistanceBounds.x + screenRatioScale * (safeDistanceBounds.y - safeDistanceBounds.x);
		}
	}
	/// <summary>
	/// Pan and zoom work only with the units panel closed, in the initial, attack-plan or undefined
	/// view, and while no move or rotate tween plays.
	/// </summary>
	private bool canTransformCamera {get{return !UIManager.game.units.isOpen && (lastType == eType.attackPlan || lastType == eType.initial || lastType == eType.undefined) && !isTweening;}}

	/// <summary>
	/// The shake tween is not counted, so a shake does not block pan or zoom.
	/// </summary>
	public bool isTweening{get{return (_moveLocalTween != null && _moveLocalTween.IsPlaying()) || (_moveTween != null && _moveTween.IsPlaying()) || (_rotateTween != null && _rotateTween.IsPlaying());}}
	
	public override void Init()
	{
		// Both pivots start at the origin with the same pitch. Each camera is parented with zero
		// local rotation, so it looks along its pivot's forward axis.
		_pivot = new GameObject("pivot").transform;
		_pivot.transform.position = Vector3.zero;
		
		_pivotChromecast = new GameObject("pivot").transform;
		_pivotChromecast.transform.position = Vector3.zero;
		
		_camera = Camera.main;
		_camera.transform.SetParent(_pivot);
		_camera.transform.localEulerAngles = Vector3.zero;
		
		_cameraChromecast = UIManagerCast.camera;
		_cameraChromecast.transform.position = Vector3.zero;
		_cameraChromecast.transform.SetParent(_pivotChromecast);
		_cameraChromecast.transform.localEulerAngles = Vector3.zero;
		
		// Cast camera offset that Reset uses instead of a straight pull-back along z.
		_cameraResetPositionCast = new Vector3(-30f, -40, -715f);
		
		_pivot.transform.eulerAngles = new Vector3(72.3551f,0,0);
		_pivotChromecast.transform.eulerAngles = new Vector3(72.3551f,0,0);
		
	}
    
    public override void Enter()
    {
    	base.Enter();
    	// Enter and Exit both ask for the initial view; if lastType is already initial, Set does
    	// not move the camera.
    	Set(eType.initial);
    	showLabels = false;
    }

    public override void Exit()
    {
    	base.Exit();
    	Set(eType.initial);
    	showLabels = false;
    }

	
	public override void Update()
	{	
		// show or hide country labels..
		if(_camera.transform.localPosition.z - (-SAFE_DISTANCE_INITIAL) > 0){
			showLabels = true;
		} else if (_camera.transform.localPosition.z - (-SAFE_DISTANCE_INITIAL) == 0){
			showLabels = false;
		} else if (showLabels && UIManager.game.units.isOpen){
			showLabels = false;
		}
		// Opacity rises linearly over 260 units: 0 at z = -680, 0.5 at -550, and 1 at -420 or
		// closer.
		labelOpacity = Mathf.Clamp((_camera.transform.localPosition.z - (-SAFE_DISTANCE_INITIAL))/(260f),0,1);
	}
	
	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// Clearing lastType lets the next Set(initial) run, since Set skips a repeated type.
		lastType = eType.undefined;
		_pivot.position = initialPosition;
		_pivotChromecast.position = initialPosition;
		_camera.transform.localPosition = Vector3.forward * -SAFE_DISTANCE_INITIAL;
		_cameraChromecast.transform.localPosition = _cameraResetPositionCast;
		
		if(PackManager.pack != null)
			_camera.backgroundColor = PackManager.pack.colorCamera;
		else
			_camera.backgroundColor = Color.black;

		// Keeps the pitch and zeroes yaw and roll, undoing a sequence wiggle or a battle yaw.
		_pivot.localEulerAngles = new Vector3(_pivot.transform.localEulerAngles.x,0,0);
		_pivotChromecast.localEulerAngles = new Vector3(_pivotChromecast.transform.localEulerAngles.x,0,0);
		
	}
	
	/// <summary>
	/// Initial camera spin
	/// </summary>
	public void StartSequence()
	{
		if(PackManager.pack != null){

			// A second call for the same pack keeps the running path instead of restarting it.
			if(_sequencePackId == PackManager.pack.id)
				return;
			
			_sequencePackId = PackManager.pack.id;
			_sequencePath = PackManager.map.pathCamera;
			_sequenceIdx = 0;
			
			// The pivot starts on the first waypoint; UpdateSequence must then be called each
			// frame to move it.
			_pivot.transform.position = _sequencePath[_sequenceIdx];
			if(UIManagerCast.isEnabled){
				_pivotChromecast.transform.position = _pivot.transform.position;
			}
		}
	}
	
	public void StopSequence()
	{
		//return to initial position
		_sequencePackId = string.Empty;
		_sequencePath = null;
		_sequenceIdx = 0;
		// Reset returns both pivots and cameras to the zoomed-out view; with the path cleared,
		// UpdateSequence stops moving the pivot.
		Reset();
	}
	
	public void UpdateSequence()
	{
		if(_sequencePath != null)
		{
			// Within sqrt(8), about 2.83 units, of the waypoint, the index moves on and wraps
			// after the last one. This call's step still uses the old difference, so the rig heads
			// for the next waypoint from the following call.
			Vector3 tDiff = _pivot.transform.position - _sequencePath[_sequenceIdx];
			if( tDiff.sqrMagnitude <=8){
				_sequenceIdx = (_sequenceIdx+1)%(_sequencePath.Length);
			}
			Vector3 tDir = -tDiff.normalized;		
			// Moves at 24 world units per second toward the waypoint, independent of frame rate.
			Vector3 tmp = tDir*24*Time.deltaTime;
			_pivot.transform.Translate(tmp, Space.World);
			
			if(UIManagerCast.isEnabled){
				_pivotChromecast.transform.position = _pivot.transform.position;
			}
			
			//height
			float tSin2= Time.time%Data.ani.camSequence.duration / Data.ani.camSequence.duration;
			tSin2 = Data.ani.camSequence.curves[0].Evaluate(1f - tSin2);
			Vector2 valueStart2 = new Vector2(-120f,-190f);
			_camera.transform.localPosition = Vector3.forward * (valueStart2.x + tSin2 *(valueStart2.y - valueStart2.x));
			if(UIManagerCast.isEnabled){
				_cameraChromecast.transform.localPosition = Vector3.forward * (valueStart2.x + tSin2 *(valueStart2.y - valueStart2.x));
			}
			
			//rotation
			tSin2= Time.time%Data.ani.camSequenceWiggle.duration / Data.ani.camSequenceWiggle.duration;
			tSin2 = Data.ani.camSequenceWiggle.curves[0].Evaluate(tSin2);
			// Yaw wiggle is the curve value times 11.25 degrees; the pivot's pitch is kept.
			float wiggleAmmount = tSin2 * 22.5f/2f;
			_pivot.transform.localEulerAngles = new Vector3(_pivot.transform.localEulerAngles.x,wiggleAmmount,0);
			if(UIManagerCast.isEnabled){
				_pivotChromecast.transform.localEulerAngles = _pivot.transform.localEulerAngles;
			}
		}
	}
	
	/// <summary>
	/// callback sent from GameControl
	/// </summary>
	public void OnUpdateState()
	{
		// State changes are ignored while the units panel is open.
		if(UIManager.game.units.isOpen)return;
		
		if(GameManager.game.mode == GameControl.eMode.deploy){
			
			Set(eType.initial);
			
		} else if(GameManager.game.mode == GameControl.eMode.combat){
			
			// With two or more countries selected in combat, the view is left as it is.
			if((UIManager.game.input.selectionCount == 0)){
				Set(eType.initial);
			} else if(UIManager.game.input.selectionCount == 1){
				Set(eType.attackPlan, UIManager.game.input.selectedCountries[0]);
			}
			
		} else if(GameManager.game.mode == GameControl.eMode.fortify){
			Set(eType.initial);
		}
	}

	public void Pan(Vector3 offset)
	{
		// Offsets shorter than sqrt(32), about 5.66 units, are ignored. In the zoomed-out view
		// panning is refused, and the pivot and distance snap back instead.
		if(canTransformCamera && offset.sqrMagnitude >=  32){
			
			if(isZoomCloseToInitial){
				_pivot.position = initialPosition;
				_camera.transform.localPosition = Vector3.forward * -SAFE_DISTANCE_INITIAL;
				return;
			}
			
			if(_shakeTween != null && _shakeTween.IsPlaying())_shakeTween.Kill();
			
			Vector3 pivotPosition = _pivot.position + offset;
			// The pivot stays on the y = 0 plane, with x within -640..640 and z within -360..360.
			pivotPosition.x = Mathf.Clamp(pivotPosition.x,-640,640);
			pivotPosition.y = 0;
			pivotPosition.z = Mathf.Clamp(pivotPosition.z,-360,360);
			
			_pivot.position = pivotPosition;
			cameraInteractionTime = Time.time;
		}
	}
	
	public void ReleasePan()
	{
		// After a pan ends near the zoomed-out distance, the rig eases back to the initial
		// position, even if panning was blocked.
		if(isZoomCloseToInitial){
			Target(Data.ani.camModeSnapZoomRelease,initialPosition,SAFE_DISTANCE_INITIAL);
		}
	}
	
	/// <summary>
	/// Zoom the specified offset.
	/// </summary>
	public void Zoom(float offset)
	{
		if(canTransformCamera){
			
			// Zooming out at the initial distance snaps exactly to it and forgets the offset, so a
			// following ReleaseZoom does nothing.
			if(isZoomCloseToInitial && offset < 0){
				_camera.transform.localPosition = Vector3.forward * -SAFE_DISTANCE_INITIAL;
				lastZoomOffset = 0;
				return;
			}
			
			if(_shakeTween != null && _shakeTween.IsPlaying())_shakeTween.Kill();
			
			lastZoomOffset = offset;
			float value = _camera.transform.localPosition.z + offset;
			// Distance is kept between 816 (1.2 * 680) and 150 units.
			value = Mathf.Clamp(value,-SAFE_DISTANCE_INITIAL*1.2f,-150);
			_camera.transform.localPosition = Vector3.forward * value;
			
			// While zooming out, the pivot closes 12 * deltaTime of its gap to initialPosition per
			// call, so zooming out also recentres the map.
			if(offset < 0) _pivot.transform.localPosition += (initialPosition - _pivot.transform.localPosition) * Time.deltaTime *12f;
			cameraInteractionTime = Time.time;
		}
	}
	
	public void ReleaseZoom()
	{
		var ani = Data.ani.camModeSnapZoomRelease;
		
		// The sign of the last zoom step decides the settle. Out returns to the full initial view;
		// in eases only the distance to 300 and leaves the pivot where it is.
		if(lastZoomOffset < 0){
			Target(ani,initialPosition,SAFE_DISTANCE_INITIAL);
		} else if (lastZoomOffset > 0){
			_moveLocalTween = _camera.transform.DOLocalMove(Vector3.forward * - SAFE_DISTANCE_ZOOM, ani.duration).SetCurve(ani,"z");
		}
		lastZoomOffset = 0;
	}
	
	public void DoubleTab(Vector3 pos)
	{
		
		// Whichever rest distance the camera is nearer decides. Nearer 680 zooms in on the tapped
		// point at 420; otherwise the rig returns to the initial view.
		float safetyZoomedInValue = Mathf.Abs(_camera.transform.localPosition.z - -SAFE_DISTANCE_INITIAL);
		float safetyZoomedOutValue = Mathf.Abs(_camera.transform.localPosition.z - -SAFE_DISTANCE_ZOOM);
		
		if(safetyZoomedInValue < safetyZoomedOutValue){
			Target(Data.ani.camModeAttackPlan,pos,SAFE_DISTANCE_ATTACK_PLAN);
			Data.audio.sfx_GameMapZoomIn.Play();
		} else {
			Target(Data.ani.camModeAttackPlan,initialPosition,SAFE_DISTANCE_INITIAL);
		}
		
	}
	
	/// <summary>
	/// Sets the camera type.
	/// </summary>
	public void Set(eType type,params Country[] countries)
	{
		
		// Repeating a type does nothing, except attackPlan, so a new selection re-aims the camera.
		// lastType is recorded even when no branch below matches the country count.
		if(type == lastType && type != eType.attackPlan)return;
		
		if(type == eType.initial){
			Target(Data.ani.camModeInitial,initialPosition,SAFE_DISTANCE_INITIAL);
		
		} else if(type == eType.attackPlan && countries.Length == 1){
			
			// Aims at the mean of the country and its linked countries owned by other players,
			// shifted 64 toward negative z. A country at the origin with such links at (100,0,0)
			// and (0,0,100) gives (33.3,0,33.3), then (33.3,0,-30.7).
			Vector3 C = countries[0].position;
			float segments = 1f;
			
			foreach(Country link in countries[0].links){
				if(link.player != countries[0].player){
					C += link.position;
					// Shows the link as a red debug line for 8 seconds; it does not affect the
					// aim.
					Debug.DrawLine(countries[0].position+Vector3.up*16f,link.position+Vector3.up*16f,Color.red,8);
					segments++;
				}
			}
			
			C.Scale(Vector3.one *(1f/segments));
			
			C += new Vector3(0,0,-64);
			Target(Data.ani.camModeAttackPlan,C,SAFE_DISTANCE_ATTACK_PLAN);
			
		} else if(type == eType.attackPlan && countries.Length == 2){
			Vector3 A = countries[0].position;
			Vector3 B = countries[1].position;
			
			// Both cases aim at the midpoint; pairs 400 or more apart use distance 525, closer
			// pairs 420.
			if(Vector3.Distance(A,B) >= 400){
				Target(Data.ani.camModeAttackPlan,A+(B-A)/2, 525); // enough room to look from the top
			} else {
				Target(Data.ani.camModeAttackPlan,A+(B-A)/2, SAFE_DISTANCE_ATTACK_PLAN); // battle
			}
			
		} else if(type == eType.attackBattle && countries.Length == 2){
			// The battle view uses the aspect-based distance and lowers both points to y = -44.
			Target(Data.ani.camModeAttackBattle,countries[0].position,countries[1].position, safeDistanceBattle, -44);
		}
		
		lastType = type;
	}

	/// <summary>
	/// Is this the attacker on the left side, handing towards the defender on the right side?
	/// </summary>
	public bool IsAttackerLeft(Vector3 A, Vector3 B){
		
		Vector3 C = A+(B-A)/2;
		// P is horizontal and perpendicular to the A-B line, flipped so its z is not negative, as
		// the battle camera's facing is. Example: A = (0,0,0) and B = (10,0,0) give P = (0,0,1), a
		// = 90° and b = 0°. The wrapped difference is positive, so the attacker is on the left.
		Vector3 P = Vector3.Cross(A-B,Vector3.up).normalized;
		if(P.z < 0)P *= -1;
		
		// LookRotation algorithm
		float a = Quaternion.LookRotation(B-A,Vector3.up).eulerAngles.y*Mathf.Deg2Rad;
		float b = Quaternion.LookRotation(P,Vector3.up).eulerAngles.y*Mathf.Deg2Rad;
		
		// Atan2 of the sine and cosine wraps the yaw difference into -π..π, so angles on either
		// side of 0/360 compare correctly.
		float angleToCamerDir = Mathf.Atan2(Mathf.Sin(a-b), Mathf.Cos(a-b));
		return (angleToCamerDir > 0);
	}
	
	/// <summary>
	/// Apply camera shake
	/// </summary>
	public void Shake()
	{
		// No shake within 0.3 s of a pan or zoom step. The battle view shakes with strength 7.5
		// and vibrato 50, other views with 10 and 35, both for 0.5 s with randomness 90.
		if(Time.time - cameraInteractionTime <= 0.3f)return;
		float duration = 0.5f;
		if(lastType == eType.attackBattle){
			_shakeTween = _camera.transform.DOShakePosition(duration, 7.5f , 50, 90f);
		} else {
			_shakeTween = _camera.transform.DOShakePosition(duration, 10f , 35, 90f);
		}
		
	}
	
	
	/// <summary>
	/// Target the specified aniCurve, Position, Direction.
	/// </summary>
	private void Target(DataTypes.Ani aniCurve, Vector3 A, float safeDistance)
	{
		// Single-point targets use pitch 72.5 and yaw 0.
		float rotationX = 72.5f;
		float rotationY = 0;
		Target(aniCurve,A,rotationX,rotationY,safeDistance);
	}
	
	/// <summary>
	/// Target the specified aniCurve, countryA, countryB.
	/// </summary>
	private void Target(DataTypes.Ani aniCurve, Vector3 A, Vector3 B, float safeDistance,float yPosition)
	{
		float rotationX = 50;
		
		// Both points are lowered to the given height before the midpoint is taken, so the pivot
		// ends one unit above that height.
		A.y = yPosition;
		B.y = yPosition;
		
		Vector3 C = A+(B-A)/2;
		Vector3 P = Vector3.Cross(A-B,Vector3.up).normalized;
		if(P.z < 0)P *= -1;
		// Yaw comes from the perpendicular flipped to non-negative z, so the camera looks across
		// the line joining the points, at a shallower 50 degree pitch.
		float rotationY = Quaternion.LookRotation(P,Vector3.up).eulerAngles.y;
		
		Target(aniCurve,C,rotationX,rotationY,safeDistance);
	}
	
	/// <summary>
	/// Target the specified aniCurve, position and rotation.
	/// </summary>
	private void Target(DataTypes.Ani aniCurve, Vector3 C, float rotationX, float rotationY, float safeDistance)
	{
		// Running tweens are killed first, so a new target replaces the old one instead of both
		// driving the rig.
		if(isTweening)KillTweens();
		// Distance, pivot position and pivot rotation all run for the curve's duration; the pivot
		// aims one unit above C.
		_moveLocalTween = _camera.transform.DOLocalMove(Vector3.forward * -safeDistance, aniCurve.duration).SetCurve(aniCurve, "xy");
		_moveTween = _pivot.DOMove(C + Vector3.up, aniCurve.duration).SetCurve(aniCurve, "xy");
		_rotateTween = _pivot.DORotate(new Vector3(rotationX,rotationY,0), aniCurve.duration, RotateMode.Fast).SetCurve(aniCurve, "rotation");
	}
	
	private void KillTweens()
	{
		// Kills the three move and rotate tweens but not the shake.
		_moveTween.Kill();
		_rotateTween.Kill();
		_moveLocalTween.Kill();
	}
	
}
