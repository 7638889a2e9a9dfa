/*
 * Manages a screen's trays, the panels keyed by eTray that slide up or fade in, so that one is
 * open at a time. AddTray registers each panel, hides it and stores its options in several
 * dictionaries that share the same key. OpenTray and CloseTray then animate every registered panel
 * in or out with DOTween, and DoFade fades a shared background Image behind them. Running tweens
 * are kept in lists and killed before the next open or close so animations do not overlap. The
 * object must also be a BaseScreen, because the state property casts this to one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using DG.Tweening;

using System;
using System.Collections.Generic;


public class BaseTray : BaseError{
	[HideInInspector]
	public Image trayBkg;

	/// <summary>
	/// none marks that no tray is open.
	/// </summary>
	public enum eTray {
		none,

		//Game Screen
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

		//Multiplayer screen
		multiplayerFriendsFindGame,
		multiplayerFriendsFriendManager,
		multiplayerFriendsLobbyFriendManager,
		multiplayerFriendsAddFriends,
		multiplayerFriendsInviteFriend,

		settingsAddPassword,
		settingsChangePassword,
		settingsRedeemCode,
		multiplayerGamesFilter,
	}
	
	public eTray currentTray = eTray.none;
	public bool autoscrolls = true;
	
	/// <summary>
	/// Tables filled together by AddTray; OpenTray and CloseTray look up one tray in several of
	/// them by the same key.
	/// </summary>
	Dictionary<eTray, BaseModule> trayModules = new Dictionary<eTray, BaseModule> ();
	Dictionary<eTray, GameObject> trayGameObjects = new Dictionary<eTray, GameObject> ();
	Dictionary<eTray, bool> trayDoFade = new Dictionary<eTray, bool>();
	Dictionary<eTray, bool> trayDarkensAvatars = new Dictionary<eTray, bool>();
	Dictionary<eTray, eTray> trayOnCloseGoto = new Dictionary<eTray, eTray>();

	/// <summary>
	/// Tweens started by the latest OpenTray and CloseTray, kept so the next call can kill them
	/// before starting new ones.
	/// </summary>
	List<Tweener> tweenTraysOpen = new List<Tweener> ();
	List<Tweener> tweenTraysClose = new List<Tweener> ();

	/// <summary>
	/// Smallest sibling index among registered trays, used to keep trayBkg drawn beneath all of
	/// them.
	/// </summary>
	int depthFade = 0;
	/// <summary>
	/// The last DoFade tween and the Image it animates, so a new fade on the same Image can stop
	/// the old one first.
	/// </summary>
	Tweener lastTweenDoFade;
	Image lastTweenImage;

	/// <summary>
	/// The explicit cast throws InvalidCastException if this component is not a BaseScreen.
	/// </summary>
	private BaseScreen.eState state {
		get { return ((BaseScreen)this).state; }
	}

	/// <summary>
	/// Shorter overloads with defaults: no redirect on close, avatars darken, and the tray slides
	/// vertically.
	/// </summary>
	public void AddTray(eTray type, BaseModule module, bool doFadeBkg, GameObject goTray) {
		AddTray(type, module, doFadeBkg, eTray.none, goTray);
	}

	public void AddTray(eTray type, BaseModule module, bool doFadeBkg, eTray typeOnCloseGoto, GameObject goTray) {
		AddTray(type, module, doFadeBkg, true, typeOnCloseGoto, goTray, true);
	}

	public void AddTray(eTray type, BaseModule module, bool doFadeBkg, bool fadeAffectsAvatars, eTray typeOnCloseGoto, GameObject goTray, bool isMoveVertical) {
		// Vertical trays are parked below their resting place by their own height; other trays
		// stay in place but at zero alpha, so they need a CanvasGroup.
		RectTransform rt = goTray.transform as RectTransform;
		if (isMoveVertical) {
			rt.anchoredPosition = -Vector2.up * rt.sizeDelta.y;		
		}
		else {
			rt.anchoredPosition = Vector2.zero;
			rt.gameObject.GetComponent<CanvasGroup>().alpha = 0f;
		}
		module.uiState = (BaseScreen)this;
		module.trayType = type;
		module.isMoveVertical = isMoveVertical;
		// Zero counts as unset here, so the first tray sets the value. For example, trays at
		// sibling indices 5 and then 3 give depthFade 3, and the background moves to index 2.
		depthFade = depthFade == 0 ? goTray.transform.GetSiblingIndex() : Mathf.Min(depthFade, goTray.transform.GetSiblingIndex());
		trayBkg.transform.SetSiblingIndex(Mathf.Max(0, depthFade - 1));
		// Dictionary.Add throws ArgumentException on a repeated key, so each tray type can be
		// registered only once.
		trayGameObjects.Add(type, goTray);
		trayModules.Add (type, module);
		trayDoFade.Add (type, doFadeBkg);
		trayDarkensAvatars.Add (type, fadeAffectsAvatars);
		trayOnCloseGoto.Add (type, typeOnCloseGoto);
	}

	/// <summary>
	/// Shows or hides fadeBkg by tweening its alpha, and darkens or restores every
	/// CharacterAnimation under UIManager.current; completeCallback runs when the alpha tween ends.
	/// </summary>
	public void DoFade(Image fadeBkg, bool isVisible, DataTypes.Ani curve, string curveID, float additionalDelay = 0f, bool affectsAvatars = true, CharacterAnimation avatarException = null, System.Action completeCallback = null) {
		// Stops a fade still running on the same Image, so the two tweens do not fight over its
		// color.
		if (lastTweenDoFade != null && fadeBkg == lastTweenImage && lastTweenDoFade.IsActive()) {
			lastTweenDoFade.Kill();
			lastTweenDoFade = null;
		}
		lastTweenImage = fadeBkg;
		
		if (isVisible) {
			fadeBkg.enabled = true;
			fadeBkg.GetComponent<CanvasGroup>().interactable = true;
			fadeBkg.GetComponent<CanvasGroup>().blocksRaycasts = true;
			
			// The target alpha is 0.6 while the screen is in the game state and 0.8 otherwise.
			lastTweenDoFade = DOTween.ToAlpha(() => fadeBkg.color, x => fadeBkg.color = x, state == BaseScreen.eState.game ? 0.6f : 0.8f, curve.duration).SetCurve(curve, curveID, additionalDelay);
			lastTweenDoFade.OnComplete(() => { if (completeCallback != null) { completeCallback(); } });
			
			if (affectsAvatars && UIManager.current != null) {
				foreach (CharacterAnimation characterAnimation in UIManager.current.GetComponentsInChildren<CharacterAnimation>(true)) {
					if (avatarException == null || avatarException != characterAnimation) {
						characterAnimation.DarkenAvatar(true, curve, curveID, additionalDelay);
					}
				}
			}
		}
		else {
			// On hide, the Image stays enabled and keeps blocking input until the tween completes.
			lastTweenDoFade = DOTween.ToAlpha(() => fadeBkg.color, x => fadeBkg.color = x, 0f, curve.duration).SetCurve(curve, curveID, additionalDelay);
			lastTweenDoFade.OnComplete(() => {
				fadeBkg.enabled = false;
				fadeBkg.GetComponent<CanvasGroup>().interactable = false;
				fadeBkg.GetComponent<CanvasGroup>().blocksRaycasts = false;
				if (completeCallback != null) { completeCallback(); }
				});
			
			// Restoring avatars ignores affectsAvatars and avatarException and touches every
			// avatar.
			if (UIManager.current != null) {
				foreach (CharacterAnimation characterAnimation in UIManager.current.GetComponentsInChildren<CharacterAnimation>(true)) {
					characterAnimation.DarkenAvatar(false, curve, curveID, additionalDelay);
				}
			}
		}
	}

	/// <summary>
	/// Animates the chosen tray in and every other registered tray out, then notifies UIManager,
	/// the tray module and focus, and fades the background. eTray.none closes all trays.
	/// </summary>
	public void OpenTray(eTray type) {
		foreach (Tweener tween in tweenTraysClose) {
			tween.Kill();
		}
		foreach (Tweener tween in tweenTraysOpen) {
			tween.Kill();
		}
		tweenTraysOpen = new List<Tweener> ();

		HoverManager.autoScrollPaused = !autoscrolls;
		
		// An unknown type only logs a warning; by then old tweens are already killed and the
		// auto-scroll flag is already changed.
		if (type != eTray.none) {
			if (!trayModules.ContainsKey (type) || !trayGameObjects.ContainsKey (type)) {
				Debug.LogWarning ("There is no tray of '" + type + "' in the Ui state '" + state + "'");
				return;
			}
		}

		// Reopening the current tray skips OnCloseTray.
		if (currentTray != eTray.none && type != currentTray) {
			trayModules [currentTray].OnCloseTray();
		}

		foreach (var iter in trayGameObjects) {
			RectTransform rt = iter.Value.transform as RectTransform;
			var closeButton = rt.Find("btnClose") != null ? rt.Find("btnClose").GetComponent<Button>() : null;
			
			if (iter.Key == type) {
				UIManager.SetUiGameObjectActive(rt.gameObject, true);
				if (trayModules [iter.Key].isMoveVertical) {
					tweenTraysOpen.Add(DOTween.To(delegate() { return rt.anchoredPosition; }, 
				                              delegate(Vector2 x) { rt.anchoredPosition = x; },
				                              Vector2.up * 0, Data.ani.trayOpen.duration).SetCurve(Data.ani.trayOpen,  "y"));
				}
				else {
					CanvasGroup trayCanvasGroup = iter.Value.gameObject.GetComponent<CanvasGroup>();
					tweenTraysOpen.Add(trayCanvasGroup.DOFade(1, Data.ani.trayOpen.duration).SetCurve(Data.ani.trayOpen,  "noVerticalFade"));
				}
			}
			else {
				if (trayModules [iter.Key].isMoveVertical) {
					// Other trays slide to one screen height below and are deactivated only when
					// their tween finishes.
					tweenTraysOpen.Add(DOTween.To(delegate() { return rt.anchoredPosition; }, 
				                              delegate(Vector2 x) { rt.anchoredPosition = x; },
				                              Vector2.up * -UIManager.height, Data.ani.trayClose.duration).SetCurve(Data.ani.trayClose,  "y")
					                   .OnComplete(delegate() { UIManager.SetUiGameObjectActive(rt.gameObject, false); }));
				}
				else {
					CanvasGroup trayCanvasGroup = iter.Value.gameObject.GetComponent<CanvasGroup>();
					tweenTraysOpen.Add(trayCanvasGroup.DOFade(0, Data.ani.trayClose.duration).SetCurve(Data.ani.trayClose, "noVerticalFade").
					                   OnComplete(delegate() { UIManager.SetUiGameObjectActive(rt.gameObject, false); }));
				}
			}
			if (closeButton != null) {
				closeButton.gameObject.SetActive(iter.Key == type);
			}
		}
		
		currentTray = type;
		if (type != eTray.none) {
			UIManager.current.OnScreenTrayOpen(type);
			trayModules [type].OnOpenTray();
			// Focus goes to the first Selectable in the tray, except for gameStatus.
			if (type != eTray.gameStatus) {
				Selectable[] selectables = trayModules[type].go.GetComponentsInChildren<Selectable>();
				if (selectables.Length > 0) {
					UIManager.current.hoverManager.SetFocus(selectables[0]);
				}
			}
		}
		
		// eTray.none has no entry in trayDoFade, so it falls to the fade-out branch. Vertical
		// trays get a plain white backdrop and other trays a vignette.
		if (trayDoFade.ContainsKey(type) && trayDoFade[type]) {
			if (trayModules [type].isMoveVertical) {
				trayBkg.sprite = Assets.Get<Sprite>("white");
				DoFade(trayBkg, true, Data.ani.trayOpen, "fade", 0, trayDarkensAvatars[type]);
			}
			else {
				trayBkg.sprite = Assets.Get<Sprite>("bkgVignette");
				DoFade(trayBkg, true, Data.ani.trayOpen, "noVerticalFade", 0, trayDarkensAvatars[type]);
			}
		}
		else {
			DoFade(trayBkg, false, Data.ani.trayClose, "fade");	
		}
	}
	
	/// <summary>
	/// If the open tray has a redirect, that tray is opened instead; otherwise every tray is
	/// animated out and the background fades. type must be none or a registered tray, because
	/// trayDoFade[type] is read.
	/// </summary>
	public void CloseTray (eTray type = eTray.none) {
		foreach (Tweener tween in tweenTraysClose) {
			tween.Kill();
		}
		HoverManager.autoScrollPaused = false;
		// The redirect goes through OpenTray, which also calls OnCloseTray for the tray being
		// left.
		if (currentTray != eTray.none && trayOnCloseGoto [currentTray] != eTray.none) {
			OpenTray (trayOnCloseGoto [currentTray]);
		}
		else {
			tweenTraysClose = new List<Tweener> ();
			
			if (currentTray != eTray.none) {
				trayModules [currentTray].OnCloseTray();
			}
			
			foreach (var iter in trayGameObjects) {
				RectTransform rt = iter.Value.transform as RectTransform;
				var closeButton = rt.Find("btnClose") != null ? rt.Find("btnClose").GetComponent<Button>() : null;
				
				if (trayModules [iter.Key].isMoveVertical) {
					tweenTraysClose.Add(DOTween.To(delegate() { return rt.anchoredPosition; }, 
				                              delegate(Vector2 x) { rt.anchoredPosition = x; },
				                              Vector2.up * -UIManager.height, Data.ani.trayClose.duration).SetCurve(Data.ani.trayClose,  "y")
					                    .OnComplete(delegate() { UIManager.SetUiGameObjectActive(rt.gameObject, false); }));
				}
				else {
					CanvasGroup trayCanvasGroup = iter.Value.gameObject.GetComponent<CanvasGroup>();
					tweenTraysClose.Add(trayCanvasGroup.DOFade(0, Data.ani.trayClose.duration).SetCurve(Data.ani.trayClose,  "y")
					                    .OnComplete(delegate() { UIManager.SetUiGameObjectActive(rt.gameObject, false); }));
				}
				if (closeButton != null) {
					closeButton.gameObject.SetActive(false);
				}
			}
			// currentTray is cleared only when a UIManager exists.
			if (UIManager.current != null) {
				currentTray = eTray.none;
			}
			
			// OnScreenTrayClosed is sent only for a registered type, and only after the background
			// finishes fading.
			DoFade(trayBkg, false, Data.ani.trayClose, (type == eTray.none || trayDoFade[type] ? "fade" : "noVerticalFade"), 0f, true,
			       null, () => { if (trayModules.ContainsKey (type)) { UIManager.current.OnScreenTrayClosed(type); } });
		}
	}

	/// <summary>
	/// Empty hooks that subclasses may override.
	/// </summary>
	protected virtual void OnScreenTrayOpen(eTray tray) { }
	protected virtual void OnScreenTrayClosed(eTray tray) { }
}
