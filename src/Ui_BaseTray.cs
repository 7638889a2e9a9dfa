using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;

public class Ui_BaseTray : Ui_BaseError
{
	//===============================
	//Tray Control
	//===============================
	public enum eTray
	{
		none,
		gameStatus,
		gamePlayers,
		gameSettings,
		gameCards,
		gameAttackTray,
		gameAnnouncement,
		gamePause,
		mapSettings,
		endFriends,
		createProfileLogin,
		multiplayerFriendsFindGame,
		multiplayerFriendsFriendManager,
		multiplayerFriendsLobbyFriendManager,
		multiplayerFriendsAddFriends,
		multiplayerFriendsInviteFriend,
		settingsAddPassword,
		settingsChangePassword,
		settingsRedeemCode,
	}

	//For Trays
	[HideInInspector] public Image trayBkg;
	/// <summary>
	/// Zero doubles as "not set yet", so a tray at sibling index 0 leaves the next AddTray free to
	/// take a higher index instead of keeping 0.
	/// </summary>
	private int depthFade;
	private Tweener lastTweenDoFade;
	private Image lastTweenImage;
	Dictionary<eTray, UiModule> trayModules = new Dictionary<eTray, UiModule> (); //For refrencing stuff in modules
	Dictionary<eTray, GameObject> trayGameObjects = new Dictionary<eTray, GameObject> (); //For referencing tray gameObjects
	Dictionary<eTray, bool> trayDoFade = new Dictionary<eTray, bool> (); //Should the screen fade when this tray opens?
	Dictionary<eTray, bool> trayDarkensAvatars = new Dictionary<eTray, bool> (); //Does this tray change the avatars?
	Dictionary<eTray, eTray> trayOnCloseGoto = new Dictionary<eTray, eTray> (); //Once I close, what should I open?
	List<Tweener> tweenTraysOpen = new List<Tweener> (); //Because I want to make them all stop their fly
	List<Tweener> tweenTraysClose = new List<Tweener> (); //Because I want to make them all stop their fly
	public eTray currentTray = eTray.none; //What's the current tray that's opened?
	public bool autoscrolls =true;

	private Ui.eState state
	{
		get {
			return ((Ui)this).state;
		}
	}

	public void AddTray(eTray type, UiModule module, bool doFadeBkg, GameObject goTray)
	{
		AddTray (type,module,doFadeBkg,eTray.none,goTray);
	}


	public void AddTray(eTray type ,UiModule module, bool doFadeBkg, eTray typeOnCloseGoto, GameObject goTray)
	{
		AddTray (type,module,doFadeBkg,true,typeOnCloseGoto,goTray,true);
	}

	/// <summary>
	/// Registers a tray and hides it at once. The module gets a back-reference and its type so it
	/// can call back into this state.
	/// </summary>
	public void AddTray(eTray type ,UiModule module, bool doFadeBkg, bool fadeAffectsAvatars, eTray typeOnCloseGoto, GameObject goTray, bool isMoveVertical)
	{
		//Setup tray stuff
		RectTransform rt = goTray.transform as RectTransform;

		//Move off screen or set alpha to 0
		if (isMoveVertical) {
			// Vertical trays start one height below their anchor and slide up to zero when opened.
			// Fading trays stay in place at alpha 0 and need a CanvasGroup.
			rt.anchoredPosition = -Vector2.up * rt.sizeDelta.y;
		} else {
			rt.anchoredPosition = Vector2.zero;
			rt.gameObject.GetComponent<CanvasGroup> ().alpha = 0f;
		}

		module.uiState = (Ui)this;
		module.trayType = type;
		module.isMoveVertical = isMoveVertical;

		//Setup bkg
		depthFade = depthFade == 0 ? goTray.transform.GetSiblingIndex () : Mathf.Min (depthFade, goTray.transform.GetSiblingIndex());
		// The background goes one sibling below the lowest registered tray so it dims everything
		// behind the trays but never covers one. Example: trays at indices 5 and 3 put it at 2; a
		// tray at 0 clamps it to 0.
		this.trayBkg.transform.SetSiblingIndex (Mathf.Max (0, depthFade - 1));

		//Add things to tray variables
		trayGameObjects.Add (type, goTray);
		trayModules.Add (type, module);
		trayDoFade.Add (type, doFadeBkg);
		trayDarkensAvatars.Add (type,fadeAffectsAvatars);
		trayOnCloseGoto.Add (type, typeOnCloseGoto);
	}


	/// <summary>
	/// Fades a full-screen backdrop in or out and darkens or restores every portrait under the
	/// current UiManager. Undarkening ignores affectsAvatars and the exception.
	/// </summary>
	public void DoFade(Image fadeBkg,bool isVisible, DataTypes.Ani curve, string curveID, float additionalDelay = 0f, bool affectsAvatars = true, CharacterAnimation avatarException = null, System.Action completeCallback = null)
	{
		//If this tweener is already running and you're trying to rerun this tween on the same object, kill old tween
		if (lastTweenDoFade != null && fadeBkg == lastTweenImage && lastTweenDoFade.IsActive()) {
			lastTweenDoFade.Kill ();
			lastTweenDoFade = null;
		}

		//Set last
		lastTweenImage = fadeBkg;

		if (isVisible) {
			//Create Canvas Group
			fadeBkg.enabled = true;
			fadeBkg.GetComponent<CanvasGroup> ().interactable = true;
			fadeBkg.GetComponent<CanvasGroup> ().blocksRaycasts = true;

			// The dim level depends on the state: 0.6 alpha in game, 0.8 elsewhere.
			lastTweenDoFade = DOTween.ToAlpha (() => fadeBkg.color, x => fadeBkg.color = x, this.state == Ui.eState.game ? .6f : .8f, curve.duration).SetCurve (curve, curveID, additionalDelay);
			lastTweenDoFade.OnComplete(() =>
			{
				if(completeCallback != null)
				{
					completeCallback();
				}
			});

			if(affectsAvatars && UiManager.current != null)
			{
				foreach(CharacterAnimation cA in UiManager.current.GetComponentsInChildren<CharacterAnimation>(true))
				{
					// Every portrait darkens except the one exempted, so a speaking character can
					// stay lit.
					if(avatarException == null || avatarException != cA) 
					{
						cA.DarkenAvatar(true, curve, curveID, additionalDelay);
					}
				}
			}
		} else {
			// The image and raycast blocking are switched off only once the fade ends, so the
			// backdrop keeps swallowing clicks while it fades out.
			lastTweenDoFade = DOTween.ToAlpha (() => fadeBkg.color, x => fadeBkg.color = x,0f, curve.duration).SetCurve (curve, curveID, additionalDelay);
			lastTweenDoFade.OnComplete (() => {
				fadeBkg.enabled = false;
				fadeBkg.GetComponent<CanvasGroup>().interactable = false;
				fadeBkg.GetComponent<CanvasGroup>().blocksRaycasts = false;

				if(completeCallback != null)
				{
					completeCallback();
				}
			});

			if(UiManager.current != null)
			{
				foreach(CharacterAnimation cA in UiManager.current.GetComponentsInChildren<CharacterAnimation>(true))
				{
					cA.DarkenAvatar(false, curve, curveID, additionalDelay);
				}
			}
		}	
	}

	/// <summary>
	/// Opens one tray and closes all the others. Passing none closes every tray. An unregistered
	/// type only logs a warning and returns, after the running tray tweens are killed and the
	/// autoscroll flag is set.
	/// </summary>
	public void OpenTray(eTray type)
	{
		//Assumes instant open // anim in
		//Clear open (or animing in) tweenTrays
		foreach (Tweener t in tweenTraysClose) { t.Kill (); }
		// Opening and closing tweens both go in tweenTraysOpen, so the next call cancels any slide
		// still running before new ones start.
		foreach (Tweener t in tweenTraysOpen) { t.Kill (); }
		tweenTraysOpen = new List<Tweener> ();

		//Pause so I can't auto scroll
		HoverManager.autoScrollPaused = !autoscrolls;

		//checks to see if the tray exists
		if (type != eTray.none)
		{
			if (!trayModules.ContainsKey (type) || !trayGameObjects.ContainsKey (type)) 
			{
				Debug.LogWarning ("There is no tray of '" + type.ToString () + "' in the Ui state '" + this.state.ToString () + "'");
				return;
			}
		}

		//checks to see if i have an open tray that i need to close
		if (currentTray != eTray.none && type != currentTray) {
			// Reopening the current tray does not fire OnCloseTray.
			trayModules [currentTray].OnCloseTray ();
		}

		//Open/close each tray that matches up
		foreach (KeyValuePair<eTray,GameObject> kv in trayGameObjects) {
			RectTransform rt = kv.Value.transform as RectTransform;
			Button closeButton = rt.Find("btnClose") != null ? rt.Find("btnClose").GetComponent<Button>() : null;

			//Does this tray match up? If so, open it up :D
			if (kv.Key == type) {
				UiManager.SetUiGameObjectActive(rt.gameObject,true);

				if(trayModules[kv.Key].isMoveVertical)
				{
					tweenTraysOpen.Add (DOTween.To (() => rt.anchoredPosition, x => rt.anchoredPosition = x, Vector2.up * 0f, Data.ani.trayOpen.duration).SetCurve (Data.ani.trayOpen, "y", 0f));
				}
				else
				{
					CanvasGroup cg = kv.Value.gameObject.GetComponent<CanvasGroup>();
					tweenTraysOpen.Add (cg.DOFade (1f, Data.ani.trayOpen.duration).SetCurve (Data.ani.trayOpen, "noVerticalFade", 0f));
				}

			}
			//If not, close them
			else {
				if(trayModules[kv.Key].isMoveVertical)
				{
					tweenTraysOpen.Add (DOTween.To (
						() => rt.anchoredPosition, 
						x => rt.anchoredPosition = x, 
						Vector2.up * -UiManager.height, 
						Data.ani.trayClose.duration).SetCurve (Data.ani.trayClose, "y", 0f)
						.OnComplete(()=>
						{
							// The tray is deactivated only after it has slid fully off screen.
							UiManager.SetUiGameObjectActive(rt.gameObject,false);
						}));
				}
				else
				{
					CanvasGroup cg = kv.Value.gameObject.GetComponent<CanvasGroup>();
					tweenTraysOpen.Add (cg.DOFade (0f, Data.ani.trayClose.duration).SetCurve (Data.ani.trayClose, "noVerticalFade", 0f)
					.OnComplete(()=>
					{
						UiManager.SetUiGameObjectActive(rt.gameObject,false);
					}));
				}
			}

			//Open/close 'close button'
			if (closeButton != null) {
				closeButton.gameObject.SetActive (kv.Key == type);
			}

		}

		//Now open currentTray/moduleType
		currentTray = type;
		if (type != eTray.none) {
			UiManager.current.OnScreenTrayOpen (type);
			trayModules [type].OnOpenTray ();

			//Quick hack: The game status module has no selectables
			if(type != eTray.gameStatus) 
			{
				var selectable = trayModules [type].go.GetComponentsInChildren<Selectable> ();
				if (selectable.Length > 0) {
					UiManager.current.hoverManager.SetFocus (selectable [0], false);
				}
			}
		}

		//Is there fading in this tray?
		//Doesn't include none type
		if (trayDoFade.ContainsKey (type) && trayDoFade [type]) {

			//Yes. Does the tray come from the bottom?
			if(trayModules[type].isMoveVertical)
			{
				//Yes, sets trayBkg image to a white sprite so everything fades to black semi transparently.
				//Does other things in DoFade()
				trayBkg.sprite = Assets.Get<Sprite> ("white");
				DoFade (trayBkg, true, Data.ani.trayOpen, "fade", 0f, trayDarkensAvatars[type], null, null);
			}
			else
			{
				//no, sets trayBkg image to a vignette spriite to give the screen a vignette 
				//Does other things in DoFade()
				trayBkg.sprite = Assets.Get<Sprite> ("bkgVignette");
				DoFade (trayBkg, true, Data.ani.trayOpen, "noVerticalFade", 0f, trayDarkensAvatars[type], null, null);
			}
		} else {
			//No, just fade it all out

			DoFade (trayBkg, false, Data.ani.trayClose, "fade", 0f, true, null, null);
		}
	}

	/// <summary>
	/// When the current tray names a follow-up, that tray opens in place of a plain close.
	/// Otherwise every tray animates out and, after the backdrop fade, the UiManager is told that
	/// the passed type closed.
	/// </summary>
	public void CloseTray(eTray type = eTray.none)
	{
		//Assumes instant close // anim out
		//Clear closing (or animing out) tweenTrays
		foreach (Tweener t in tweenTraysClose) { t.Kill (); }
		// OpenTray pauses autoscroll while a tray that does not autoscroll is open; it resumes
		// once trays close.
		HoverManager.autoScrollPaused = false;

		if (currentTray != eTray.none && trayOnCloseGoto [currentTray] != eTray.none) {
			OpenTray (trayOnCloseGoto [currentTray]);
		}
		else
		{
			//Clear open (or animing in) tweenTrays

			tweenTraysClose = new List<Tweener> ();

			if(currentTray != eTray.none)
			{
				trayModules [currentTray].OnCloseTray ();
			}

			//Open/close each tray that matches up
			foreach (KeyValuePair<eTray,GameObject> kv in trayGameObjects) 
			{
				RectTransform rt = kv.Value.transform as RectTransform;
				Button closeButton = rt.Find("btnClose") != null ? rt.Find("btnClose").GetComponent<Button>() : null;

				if(trayModules[kv.Key].isMoveVertical)
				{
					tweenTraysClose.Add (DOTween.To (
						() => rt.anchoredPosition, 
						x => rt.anchoredPosition = x, 
						Vector2.up * -UiManager.height, 
						Data.ani.trayClose.duration)
						.SetCurve (Data.ani.trayClose, "y", 0f)
						.OnComplete(()=>
						{
							UiManager.SetUiGameObjectActive(rt.gameObject,false);
						}));
				}
				else
				{
					CanvasGroup cg = kv.Value.gameObject.GetComponent<CanvasGroup>();
					tweenTraysClose.Add (cg.DOFade (0f, Data.ani.trayClose.duration)
						.SetCurve (Data.ani.trayClose, "y", 0f)
						.OnComplete(()=>
						{
							UiManager.SetUiGameObjectActive(rt.gameObject,false);
						}));
				}
	
				//Open/close 'close button'
				if (closeButton != null) 
				{
					closeButton.gameObject.SetActive (false);
				}
			}

			//Now open currentTray/moduleType
			if (UiManager.current != null) {
				//Equals enum none
				currentTray = eTray.none;

			}

			// A type other than none must be registered, or the trayDoFade lookup throws.
			DoFade (trayBkg, false, Data.ani.trayClose, (type == eTray.none || trayDoFade [type])? "fade" : "noVerticalFade", 0f, true, null, () =>
			{
				if(trayModules.ContainsKey(type))
					UiManager.current.OnScreenTrayClosed (type);
			});
		}
	}

	protected virtual void OnScreenTrayOpen(eTray tray)
	{
	}

	protected virtual void OnScreenTrayClosed(eTray tray)
	{
	}
}
