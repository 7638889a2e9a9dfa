/*
 * Runs a modal tutorial overlay. Show checks that a tutorial game is running, marks the tutorial
 * seen, and after the tutorial's delay does three things: it places a mask rectangle over a target
 * (a screen band, the projected bounds of map countries, or a UI RectTransform), it animates the
 * guide avatar, speech bubble and arrow, and it fills in the formatted text. A full-screen blocker
 * button sends taps to TutorialTapped, which either chains to the next tutorial through Show or
 * closes through Hide. Hide animates everything out and, one second later, deactivates the
 * objects, calls the stored close callback and restores controller focus. IsOpen and
 * IsTransitioning are the shared state that gate taps and map input, and Init must run first
 * because it resolves every child reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameTutorial : BaseModule
{
	/// <summary>
	/// Set by Show and invoked from Hide's delayed close. TutorialTapped passes it on unchanged
	/// when it chains, so a whole chain of tutorials shares one callback.
	/// </summary>
	private System.Action OnTutorialClosed;
	private bool _allowMapInput = false;
	public bool IsOpen { get; private set; }
	/// <summary>
	/// True from Show until the move or pop-in animation settles, and from Hide until its delayed
	/// close runs; TutorialTapped ignores taps during both periods.
	/// </summary>
	public bool IsTransitioning { get; private set; }
	/// <summary>
	/// With the overlay closed, map input is always allowed; while it is open, a transition must
	/// not be running and _allowMapInput must also be set.
	/// </summary>
	public bool AllowMapInput { get { return !IsOpen || (!IsTransitioning && _allowMapInput); } }
	public DTutorial CurrentTutorial { get; private set; }
	/// <summary>
	/// Fills the {2} placeholder of the body text. Show clears it, and SetTutorialTarget sets it to
	/// the localized continent name before the text is formatted in the same delayed call.
	/// </summary>
	private string _tutorialParam3;
    
	private CanvasGroup _group;
	private GameObject _contentContainer;
	private RectTransform _speechBubble;
	private TextMeshProUGUI _titleLabel;
	private TextMeshProUGUI _bodyLabel;
	private RectTransform _ring;
    private CharacterAnimation _guide;
    private RectTransform _emptyTarget;
	private RectTransform _mask;
	private RectTransform _arrowRect;
	private Image _arrow;
	private Image _background;
	private Button _tutorialBlockerButton;

	/// <summary>
	/// Holds the pending delayed call from whichever of Show or Hide ran last. Each one kills the
	/// other's call first, so a close scheduled by Hide cannot deactivate an overlay that Show has
	/// just reopened.
	/// </summary>
	private Tween _tutorialCloseTween;
	private Tweener _arrowBounceTween;

	/// <summary>
	/// Controller focus saved by Show on tvOS or standalone; Hide puts it back unless it focuses a
	/// map country instead.
	/// </summary>
	private GameObject _selectedBeforeTutorial;

	/// <summary>
	/// Resolves all child references by path under go, then calls Reset so the overlay starts
	/// hidden; every other method relies on these fields.
	/// </summary>
	public override void Init()
	{
		_tutorialParam3 = string.Empty;
		_group = go.GetComponent<CanvasGroup>();
		_contentContainer = Get<Transform>(go, "tutorialContent").gameObject;
		_speechBubble = Get<RectTransform>(_contentContainer, "speechBubble");
		_titleLabel = Get<TextMeshProUGUI>(_contentContainer, "speechBubble/txtTitle");
		_bodyLabel = Get<TextMeshProUGUI>(_contentContainer, "speechBubble/txtBody");
		_emptyTarget = Get<RectTransform>(_contentContainer, "emptyTarget");
		_ring = Get<RectTransform>(_contentContainer, "shouldersRing");
		_guide = Get<AvatarRing>(_contentContainer, "shouldersRing").Animation();
		_mask = Get<RectTransform>(_contentContainer, "mask");
		_arrow = Get<Image>(_contentContainer, "arrowContainer/imgArrow");
		_arrowRect = Get<RectTransform>(_contentContainer, "arrowContainer");
		// Loops forever (-1), nudging the arrow image 15 units along its local x. The container is
		// rotated to aim the arrow, so the bounce always runs along the direction the arrow
		// points.
		_arrowBounceTween = (Tweener)_arrow.rectTransform.DOAnchorPos(new Vector2(15, 0), Data.ani.tutorial_Arrow.duration).SetCurve(Data.ani.tutorial_Arrow, "bounce").SetLoops(-1);

		_background = go.GetComponent<Image>();
		_tutorialBlockerButton = Get<Button>(go, "ButtonBlocker");
		_tutorialBlockerButton.onClick.AddListener(TutorialTapped);

		Reset();
	}

	/// <summary>
	/// On tvOS and standalone, keeps the blocker button selected while the overlay is up so that a
	/// confirm press reaches TutorialTapped. Development builds add hotkeys that replay tutorials.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if(Platform.isTvOS || Platform.isStandalone)
		{
			if(IsOpen || IsTransitioning)
			{
				if(!UIManager.game.pause.isTrayOpen)// Don't do this if tray open, it will block the tray buttons being selected.
				{
					if(UIManager.current.hoverManager.currentSelected == null || UIManager.current.hoverManager.currentSelected.selectable != _tutorialBlockerButton)
					{
						_tutorialBlockerButton.Select();
					}
				}
			}
		}

		if(Platform.isDevelopment)
		{
			if(Input.GetKeyDown(KeyCode.T))
			{
				// Both lines are needed because Show returns early when tutorial mode is off or
				// the tutorial was already seen.
				Settings.isTutorialGame = true;
				DTutorial.ResetAllTutorials();

				if(go.activeSelf)
					Hide();
				else
					Show(Data.tutorial.tutorial_welcome);
			}
			else if(Input.GetKeyDown(KeyCode.Y))
			{
				Settings.isTutorialGame = true;
				DTutorial.ResetAllTutorials();

				Show(Data.tutorial.tutorial_complete);
			}
		}
	}

	/// <summary>
	/// Some attack tutorials hid the tray or avatars in Show, so those are restored here before the
	/// close animation.
	/// </summary>
	public override void Hide()
	{
		if(CurrentTutorial == Data.tutorial.tutorial_attack11_rollDice || CurrentTutorial == Data.tutorial.tutorial_attack10_blitz || CurrentTutorial == Data.tutorial.tutorial_attack12_outcome)
		{
			DOVirtual.DelayedCall(Data.ani.homePopout.duration, () =>
			{
				UIManager.game.attackPlayers.ShowAvatars();
			});
		}
		else if(CurrentTutorial == Data.tutorial.tutorial_attack13_battleWon)
		{
			UIManager.game.attackTray.ShowTray();
		}

		// Captured now because CurrentTutorial is cleared below, before the delayed callback that
		// reads these flags runs.
		bool isFocusCountryAtEnd = CurrentTutorial == Data.tutorial.tutorial_draft2 ||
								   CurrentTutorial == Data.tutorial.tutorial_attack2 ||
								   CurrentTutorial == Data.tutorial.tutorial_fortify5;

		bool isSelectCountryAtEnd = CurrentTutorial == Data.tutorial.tutorial_attack4 ||
									CurrentTutorial == Data.tutorial.tutorial_fortify2;

		// Clearing this at once lets Show accept a new tutorial during the fade-out, since Show
		// refuses while CurrentTutorial is set.
		CurrentTutorial = null;
		IsTransitioning = true;

		IsOpen = false;
		UIManager.current.DoFade(_background, false, Data.ani.trayOpen, "fade");
		// The ring drops 100 units and shrinks to zero, the reverse of the pop-in in Show that
		// starts it 100 below its resting height.
		_ring.DOAnchorPos(new Vector2(_ring.anchoredPosition.x, _ring.anchoredPosition.y - 100), Data.ani.tutorial_Avatar_Hide.duration).SetCurve(Data.ani.tutorial_Avatar_Hide);
		_ring.DOScaleX(0, Data.ani.tutorial_Avatar_Hide.duration).SetCurve(Data.ani.tutorial_Avatar_Hide, "scaleX");
		_ring.DOScaleY(0, Data.ani.tutorial_Avatar_Hide.duration).SetCurve(Data.ani.tutorial_Avatar_Hide, "scaleY");
		_speechBubble.DOScaleX(0, Data.ani.tutorial_SpeechBubble_Hide.duration * 0.5f).SetCurve(Data.ani.tutorial_SpeechBubble_Hide, "scaleX");
		_speechBubble.DOScaleY(0, Data.ani.tutorial_SpeechBubble_Hide.duration * 0.5f).SetCurve(Data.ani.tutorial_SpeechBubble_Hide, "scaleY");
        _arrow.DOFade(0f, 0.5f);

		if(_tutorialCloseTween!= null)
			_tutorialCloseTween.Kill();

		_tutorialCloseTween = DOVirtual.DelayedCall(1f, () =>
		{
			IsTransitioning = false;
			go.SetActive(false);
			_contentContainer.SetActive(false);

            if(OnTutorialClosed != null)
                OnTutorialClosed();

			if(Platform.isTvOS || Platform.isStandalone)
			{
				if(isFocusCountryAtEnd || isSelectCountryAtEnd)
				{
					// Picks the device player's country with the most units among those holding
					// more than one. For example, with 3, 5 and 1 units, the country with 5 is
					// chosen. If none qualify, nothing is focused and the saved selection is not
					// restored.
					Dictionary<Country, int> countries = new Dictionary<Country, int>();
					foreach(Country country in PackManager.map.countries)
					{
						if(country.player.isDevice && country.units > 1)
						{
							countries.Add(country, country.units);
						}
					}

					if(countries.Count > 0)
					{
						Country country = countries.OrderBy(i => i.Value).ToList().Last().Key;

						if(isFocusCountryAtEnd || isSelectCountryAtEnd)
						{
							UIManager.game.input.countryHover = country;
						}

						UIManager.game.hoverManager.SetFocus(UIManager.game.GetComponentInChildren<HoverButtonGameMap>());

						if(isSelectCountryAtEnd)
						{
							// Select-type tutorials also simulate a click on that country at its
							// world position.
							UIManager.game.input.OnClickCountry(country, country.transform.position);
						}
					}
				}
				else
				{
					// Clearing the selection first makes the EventSystem treat the next call as a
					// change even when the same object is still selected.
					EventSystem.current.SetSelectedGameObject(null);
					EventSystem.current.SetSelectedGameObject(_selectedBeforeTutorial);
				}
				_selectedBeforeTutorial = null;
			}
		});
	}

	/// <summary>
	/// Hides at once, with no animation and no close callback, and recentres the overlay.
	/// </summary>
	public void Reset()
	{
		CurrentTutorial = null;
		IsOpen = false;
		go.transform.localPosition = Vector3.zero;
		go.SetActive(false);
		_contentContainer.SetActive(false);
	}

    public void PopUpDownGuide(bool up)
    {
        if (up)
        {
            _guide.PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.25f, false);
        }
        else
        {
            _guide.PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0f, true);
        }
    }

    /// <summary>
    /// Refuses unless a single-player local tutorial game is running, no tutorial is current, and
    /// this one has not been seen. A chained call therefore needs CurrentTutorial cleared first,
    /// which TutorialTapped does.
    /// </summary>
    public void Show(DTutorial tutorial, System.Action tutorialClosed = null)
	{
		if(!Settings.isTutorialGame)
		{
			return;
		}

		if(Config.setupGameType != Config.eGameSetupType.localSingle)
		{
			return;
		}

		if(CurrentTutorial != null || tutorial == null || tutorial.HasBeenSeen)
		{
			return;
		}

		_guide.SetAvatar(Data.avatars.AVATAR3MGB, Config.AvatarColor.Blue, 8);
		_guide.preventDarken = true;
		_tutorialParam3 = string.Empty;

        OnTutorialClosed = tutorialClosed;


        if (Platform.isTvOS || Platform.isStandalone)
		{
			// Blanks the link on the shared tutorial data itself, so the map-controls step stays
			// out of the chain for later shows too.
			if(tutorial.nextTutorial == "tutorial_mapControls")
				tutorial.nextTutorial = string.Empty;

			// The seen check above ran on the original tutorial; SetSeen below marks the tvOS
			// variant.
			if(tutorial == Data.tutorial.tutorial_attack7_diceSelection)
				tutorial = Data.tutorial.tutorial_attack7_diceSelection_tvOS;

			// Skips the blocker itself, which is already selected when one tutorial chains into
			// the next, so the focus from before the chain is kept.
			if(EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != _tutorialBlockerButton.gameObject)
				_selectedBeforeTutorial = EventSystem.current.currentSelectedGameObject;

			_tutorialBlockerButton.Select();
		}

        CurrentTutorial = tutorial;
		// Marked seen as soon as it is shown, so closing it by any path still stops it from
		// appearing again.
		CurrentTutorial.SetSeen();
		go.SetActive(true);
		IsTransitioning = true;

		if(_tutorialCloseTween != null)
			_tutorialCloseTween.Kill();

		_group.interactable = true;
		_group.blocksRaycasts = true;

        // Attack tutorials rearrange the battle UI first so their targets are on screen when
        // SetTutorialTarget measures them.
        if (CurrentTutorial == Data.tutorial.tutorial_attack7_diceSelection || CurrentTutorial == Data.tutorial.tutorial_attack7_diceSelection_tvOS || CurrentTutorial == Data.tutorial.tutorial_attack10_blitz)
        {
            UIManager.game.attackTray.ShowTray(0.5f);
            UIManager.game.attackPlayers.HideAvatars();
        }
        else if (CurrentTutorial == Data.tutorial.tutorial_attack5_battleMode || CurrentTutorial == Data.tutorial.tutorial_attack13_battleWon)
        {
            UIManager.game.attackTray.HideTray();
        }
        else if(CurrentTutorial == Data.tutorial.tutorial_attack12_outcome)
        {
            UIManager.game.attackTray.HideTray();
            UIManager.game.attackPlayers.HideAvatars();
        }

        // Waits the tutorial's own delay; because the call is stored in _tutorialCloseTween, a
        // Hide before it fires cancels it.
        _tutorialCloseTween = DOVirtual.DelayedCall(CurrentTutorial.delay, () =>
		{
			SetTutorialTarget();
			// Already open means this is a chained step, so the guide and bubble slide to the new
			// height; otherwise they pop in.
			if(IsOpen)
			{
				// The guide position enum's numeric value times 250 gives the y anchor, so
				// neighbouring values sit 250 units apart.
				_ring.DOAnchorPos(new Vector2(_ring.anchoredPosition.x, (float)tutorial.guidePosition * 250), Data.ani.tutorial_Avatar_Move.duration).SetCurve(Data.ani.tutorial_Avatar_Move);
				_speechBubble.DOAnchorPos(new Vector2(_speechBubble.anchoredPosition.x, (float)tutorial.guidePosition * 250), Data.ani.tutorial_SpeechBubble_Move.duration).SetCurve(Data.ani.tutorial_SpeechBubble_Move)
							 .OnComplete(()=> { IsTransitioning = false; });
				Data.audio.sfx_UiTutorialTextChanged.Play();
				_guide.PlayRandomAnimation(DAvatar.AvatarAnimationType.talk, 0.25f);
			}
			else
			{
				IsOpen = true;
				_contentContainer.SetActive(true);

				Data.audio.sfx_UiTutorialPop.Play();
				_guide.PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.5f, true);
				// Starts 100 units below its resting height and rises, together with the scale
				// from zero below.
				_ring.anchoredPosition = new Vector2(_ring.anchoredPosition.x, (float)tutorial.guidePosition * 250 - 100);

				_ring.DOAnchorPos(new Vector2(_ring.anchoredPosition.x, (float)tutorial.guidePosition * 250), Data.ani.tutorial_Avatar_Show.duration).SetCurve(Data.ani.tutorial_Avatar_Show);
				_ring.localScale = new Vector3(0, 0, 1);
                _ring.DOScaleX(1, Data.ani.tutorial_Avatar_Show.duration).SetCurve(Data.ani.tutorial_Avatar_Show, "scaleX");
                _ring.DOScaleY(1, Data.ani.tutorial_Avatar_Show.duration).SetCurve(Data.ani.tutorial_Avatar_Show, "scaleY")
									.OnComplete(() =>
									{
										_guide.PlayRandomAnimation(DAvatar.AvatarAnimationType.talk);
									});

				_speechBubble.anchoredPosition = new Vector2(_speechBubble.anchoredPosition.x, (float)tutorial.guidePosition * 250);
				_speechBubble.localScale = new Vector3(0, 0, 1);
                _speechBubble.DOScaleX(1, Data.ani.tutorial_SpeechBubble_Show.duration).SetCurve(Data.ani.tutorial_SpeechBubble_Show, "scaleX");
                _speechBubble.DOScaleY(1, Data.ani.tutorial_SpeechBubble_Show.duration).SetCurve(Data.ani.tutorial_SpeechBubble_Show, "scaleY");

				UIManager.current.DoFade(_background, true, Data.ani.trayOpen, "fade", 0, true, _guide);
				// Here the transition ends after a fixed second; in the chained branch it ends
				// when the bubble's move completes.
				DOVirtual.DelayedCall(1f, () => { IsTransitioning = false; });
			}

			// The copy's first line is the title and the rest is the body; with no newline,
			// IndexOf returns -1 and Substring throws. For "Hi\nGo {1}", the title is "Hi" and the
			// body shows the player's name.
			_titleLabel.text = tutorial.copy.Substring(0, tutorial.copy.IndexOf('\n'));
			// The placeholders are {0} the player's colour word, {1} the player name, {2}
			// _tutorialParam3, and {3} and {4} the two platform action strings.
			_bodyLabel.text = string.Format(tutorial.copy.Substring(tutorial.copy.IndexOf('\n') + 1),
											Data.copy.ui_game_annoucement_getReadyColour.ToArray()[(int)GameManager.game.devicePlayer.idxColor],
											GameManager.game.devicePlayer.name,
											_tutorialParam3,
											DTranslation.GetPlatformAction(false),
											DTranslation.GetPlatformAction(true));

			// Taps are accepted only after the content is in place.
			_tutorialBlockerButton.enabled = true;
			_tutorialBlockerButton.interactable = true;
		});

		// Logged right away with the title line, not when the delayed content appears.
		Data.tracking.t_Tutorial.LogEvent("Tutorial", "Show", tutorial.copy.Substring(0, tutorial.copy.IndexOf('\n')), null, null);
	}

	/// <summary>
	/// Builds maskTarget in the overlay's local space from CurrentTutorial.target, then moves the
	/// mask and arrow there. When the overlay is first opening they snap; when already open they
	/// animate.
	/// </summary>
	private void SetTutorialTarget()
	{
		//If target is continent or region find bouds of all meshes
		//else get UI updated world corners of target transform
		//pass rect to Mask

		Rect maskTarget;
		RectTransform target = null;
		Vector3[] corners = new Vector3[4];
        
		if (CurrentTutorial.target == "mapTop")
        {
            // Takes the top half of the background, inset 30 on the sides and the middle, assuming
            // a centered pivot. For example, 1920x1080 gives x from -930, width 1860, and y from 0
            // to 510.
            maskTarget = new Rect(_background.rectTransform.rect.min.x + 30, 0, _background.rectTransform.rect.width - 60, _background.rectTransform.rect.height * 0.5f - 30);
        }
        else if (CurrentTutorial.target == "mapBottom")
        {
            // The mirror image of mapTop: y runs from -510 to 0 for a 1080-high background.
            maskTarget = new Rect(_background.rectTransform.rect.min.x + 30, -_background.rectTransform.rect.height * 0.5f + 30, _background.rectTransform.rect.width - 60, _background.rectTransform.rect.height * 0.5f - 30);
        }
        else if (CurrentTutorial.target.StartsWith("region") || CurrentTutorial.target.StartsWith("continent"))
		{
			Bounds b;
			b = new Bounds();
			Country firstCountry = null;
            
			if (CurrentTutorial.target.StartsWith("continent"))
			{
				// Uses the continent last claimed through map input, and stores its localized name
				// for the {2} placeholder.
				Continent continent = UIManager.game.input.lastClaimedContinent;

				//get language name
				if (RiskUser.language == DTranslation.eLanguage.de)
				{
					_tutorialParam3 = continent.name_de;
				}
				else if (RiskUser.language == DTranslation.eLanguage.fr)
				{
					_tutorialParam3 = continent.name_fr;
				}
				else if (RiskUser.language == DTranslation.eLanguage.es)
				{
					_tutorialParam3 = continent.name_es;
				}
				else if (RiskUser.language == DTranslation.eLanguage.it)
				{
					_tutorialParam3 = continent.name_it;
				}
				else
				{
					_tutorialParam3 = continent.name;
				}
				

				// The first mesh seeds the bounds so that the union does not include the origin of
				// a default Bounds. A continent with no countries leaves b as that zero box.
				foreach (Country country in continent.countries)
				{
					if (firstCountry == null)
					{
						firstCountry = country;
						b = country.GetComponent<MeshRenderer>().bounds; //start bounds with first country
					}
					else
					{
						b.Encapsulate(country.GetComponent<MeshRenderer>().bounds); //expand bounds to include next country
					}
				}
			}
			else
			{
				if (CurrentTutorial == Data.tutorial.tutorial_attack13_battleWon)
				{
					// Targets whichever of the two selected countries is not the device player's.
					if (UIManager.game.input.selectedCountries[0].player.isDevice)
					{
						firstCountry = UIManager.game.input.selectedCountries[1];
					}
					else
					{
						firstCountry = UIManager.game.input.selectedCountries[0];
					}
				}
				else
				{
					// Takes the text after the first ':', so "region:X" gives "X"; with no colon,
					// IndexOf's -1 plus 1 keeps the whole string.
					firstCountry = PackManager.GetCountry(CurrentTutorial.target.Substring(CurrentTutorial.target.IndexOf(':') + 1));
				}

				b = firstCountry.GetComponent<MeshRenderer>().bounds;
			}

			// All eight box corners are projected, because under perspective any of them can be
			// the extreme point on screen.
			Vector3[] corners3D = new Vector3[] {
				new Vector3(b.center.x - b.extents.x, b.center.y - b.extents.y, b.center.z - b.extents.z),
				new Vector3(b.center.x + b.extents.x, b.center.y - b.extents.y, b.center.z - b.extents.z),
				new Vector3(b.center.x - b.extents.x, b.center.y - b.extents.y, b.center.z + b.extents.z),
				new Vector3(b.center.x + b.extents.x, b.center.y - b.extents.y, b.center.z + b.extents.z),

				new Vector3(b.center.x - b.extents.x, b.center.y + b.extents.y, b.center.z - b.extents.z),
				new Vector3(b.center.x + b.extents.x, b.center.y + b.extents.y, b.center.z - b.extents.z),
				new Vector3(b.center.x - b.extents.x, b.center.y + b.extents.y, b.center.z + b.extents.z),
				new Vector3(b.center.x + b.extents.x, b.center.y + b.extents.y, b.center.z + b.extents.z)
			};
			Vector2[] corners2D = new Vector2[8];
			float xMin = int.MaxValue;
			float xMax = int.MinValue;
			float yMin = int.MaxValue;
			float yMax = int.MinValue;

			for (int i = 0; i < corners3D.Length; i++)
			{
				// Goes from world to screen through the main camera, then into the background
				// rect's local space, the same space the band rects use.
				RectTransformUtility.ScreenPointToLocalPointInRectangle(_background.rectTransform, Camera.main.WorldToScreenPoint(corners3D[i]),Camera.main, out corners2D[i]);
				if(corners2D[i].x < xMin)
				{
					xMin = corners2D[i].x;
				}
				if (corners2D[i].x > xMax)
				{
					xMax = corners2D[i].x;
				}
				if (corners2D[i].y < yMin)
				{
					yMin = corners2D[i].y;
				}
				if (corners2D[i].y > yMax)
				{
					yMax = corners2D[i].y;
				}
			}
			// Pads 10 on every side; for example, xMin 100 and xMax 300 give x 90 and width 220.
			maskTarget = new Rect(xMin - 10, yMin - 10, xMax - xMin + 20, yMax - yMin + 20);

			if(CurrentTutorial == Data.tutorial.tutorial_continentCaptured)
			{
				// Writes onto the shared tutorial data. The guide goes to the top when the mask's
				// top edge is below 150, and the arrow points right unless the mask starts within
				// 100 of the left edge.
				CurrentTutorial.guidePosition = maskTarget.yMax < 150f ? DTutorial.eGuidePosition.top : DTutorial.eGuidePosition.bottom;
				CurrentTutorial.arrowPoints = maskTarget.xMin > -_background.rectTransform.rect.width * 0.5f + 100f ? DTutorial.eArrowPoints.right : DTutorial.eArrowPoints.left;
			}
		}
		else
		{
			// Battle-mode step 5 points at the device player's avatar ring and step 6 at the
			// opponent's. Step 6 darkens the device side, and a mask clear is turned on when the
			// avatar is inactive.
			if(CurrentTutorial == Data.tutorial.tutorial_attack5_battleMode)
			{
				if(UIManager.game.attackPlayers.leftPlayer.isDevice)
				{
					target = Get<RectTransform>(UIManager.game.attackPlayers.leftContainer.gameObject, "waistRing/ring/tutorial_target");
					CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.left;
					UIManager.game.attackPlayers.leftAvatar.preventDarken = true;
					UIManager.game.attackPlayers.rightAvatar.preventDarken = false;
					if(!UIManager.game.attackPlayers.leftAvatar.isActiveAndEnabled)
						UIManager.game.attackPlayers.maskClears[0].SetActive(true);
				}
				else
				{
					target = Get<RectTransform>(UIManager.game.attackPlayers.rightContainer.gameObject, "waistRing/ring/tutorial_target");
					CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.right;

					UIManager.game.attackPlayers.leftAvatar.preventDarken = false;
					UIManager.game.attackPlayers.rightAvatar.preventDarken = true;
					if(!UIManager.game.attackPlayers.rightAvatar.isActiveAndEnabled)
						UIManager.game.attackPlayers.maskClears[1].SetActive(true);
				}
			}
			else if(CurrentTutorial == Data.tutorial.tutorial_attack6_battleMode)
			{
				if(UIManager.game.attackPlayers.leftPlayer.isDevice)
				{
					target = Get<RectTransform>(UIManager.game.attackPlayers.rightContainer.gameObject, "waistRing/ring/tutorial_target");
					CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.right;

					UIManager.game.attackPlayers.leftAvatar.preventDarken = false;
					UIManager.game.attackPlayers.leftAvatar.DarkenAvatar(true, Data.ani.trayOpen);
					UIManager.game.attackPlayers.rightAvatar.DarkenAvatar(false, Data.ani.trayOpen);
					if(!UIManager.game.attackPlayers.rightAvatar.isActiveAndEnabled)
						UIManager.game.attackPlayers.maskClears[1].SetActive(true);
				}
				else
				{
					target = Get<RectTransform>(UIManager.game.attackPlayers.leftContainer.gameObject, "waistRing/ring/tutorial_target");
					CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.left;

					UIManager.game.attackPlayers.rightAvatar.preventDarken = false;
					UIManager.game.attackPlayers.leftAvatar.DarkenAvatar(false, Data.ani.trayOpen);
					UIManager.game.attackPlayers.rightAvatar.DarkenAvatar(true, Data.ani.trayOpen);
					if(!UIManager.game.attackPlayers.leftAvatar.isActiveAndEnabled)
						UIManager.game.attackPlayers.maskClears[0].SetActive(true);
				}
			}

			// Reset for each UI target; the map-target branches leave the earlier value in place.
			_allowMapInput = false;
			if(!string.IsNullOrEmpty(CurrentTutorial.target))
			{
                if (CurrentTutorial.target == "btnHelp")
                {
                    target = UIManager.overlay.btnHelp.GetComponent<RectTransform>();
                }
                else
                {
                    target = Get<RectTransform>(UIManager.game.gameObject, CurrentTutorial.target);
                }
                
				Data.audio.sfx_UiTutorialModalMovement.Play();
			}

			// With no target string, or a failed lookup, the empty placeholder rect is used.
			if(target == null)
				target = _emptyTarget;

			// GetLocalCorners gives bottom-left at [0] and top-right at [2]. These are brought
			// into the UIManager root space and padded 15 on each side.
			target.GetLocalCorners(corners);
			for (int i = 0; i < corners.Length; i++)
			{
				corners[i] = UIManager.instance.transform.InverseTransformPoint(target.TransformPoint(corners[i]));
			}

			maskTarget = new Rect(corners[0].x - 15, corners[0].y - 15, (corners[2].x - corners[0].x) + 30, (corners[2].y - corners[0].y) + 30);
		}
		
		// On the first open the mask snaps into place, so the tweens below barely move it; when
		// chained it slides from the last target.
		if(!IsOpen)
		{
			_mask.offsetMin = maskTarget.min;
			_mask.offsetMax = maskTarget.max;
		}

		DOTween.To(() => _mask.offsetMin, (x) => _mask.offsetMin = x , maskTarget.min, Data.ani.tutorial_Mask.duration).SetCurve(Data.ani.tutorial_Mask, "min");
		DOTween.To(() => _mask.offsetMax, (x) => _mask.offsetMax = x , maskTarget.max, Data.ani.tutorial_Mask.duration).SetCurve(Data.ani.tutorial_Mask, "max");

		if(IsOpen)
		{
			// Fades the arrow out over a quarter of the arrow duration, then moves it, turns it
			// and fades it back in. With hide, it only fades out.
			switch (CurrentTutorial.arrowPoints)
			{
				case DTutorial.eArrowPoints.hide:
					_arrow.DOFade(0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
					break;
				case DTutorial.eArrowPoints.up:
					_arrow.DOFade(0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade")
						  .OnComplete(() =>
						  {
							  _arrow.enabled = true;
							  // The arrow sits opposite the direction it points. "up" places it 75
							  // below the mask, "left" places it to the right, and so on.
							  _arrowRect.localPosition = new Vector3(maskTarget.center.x, maskTarget.yMin - 75, 0);
							  _arrowRect.localEulerAngles = new Vector3(0, 0, 90);
							  _arrow.DOFade(1, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
						  });
					break;
				case DTutorial.eArrowPoints.down:
					_arrow.DOFade(0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade")
						  .OnComplete(() =>
						  {
							  _arrow.enabled = true;
							  _arrowRect.localPosition = new Vector3(maskTarget.center.x, maskTarget.yMax + 75, 0);
							  _arrowRect.localEulerAngles = new Vector3(0, 0, -90);
							  _arrow.DOFade(1, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
						  });
					break;
				case DTutorial.eArrowPoints.left:
					_arrow.DOFade(0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade")
						  .OnComplete(() =>
						  {
							  _arrow.enabled = true;
							  _arrowRect.localPosition = new Vector3(maskTarget.xMax + 75, maskTarget.center.y, 0);
							  _arrowRect.localEulerAngles = new Vector3(0, 0, 180);
							  _arrow.DOFade(1, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
						  });
					break;
				case DTutorial.eArrowPoints.right:
					_arrow.DOFade(0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade")
						  .OnComplete(() =>
						  {
							  _arrow.enabled = true;
							  _arrowRect.localPosition = new Vector3(maskTarget.xMin - 75, maskTarget.center.y, 0);
							  _arrowRect.localEulerAngles = new Vector3(0, 0, 0);
							  _arrow.DOFade(1, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
						  });
					break;
				default:
					break;
			}
		}
		else
		{
			// On the first open the arrow is placed at once and fades in from zero over half a
			// second.
			_arrow.color = new Color(1, 1, 1, 0);
			_arrow.DOFade(1, 0.5f);
			switch (CurrentTutorial.arrowPoints)
			{
				case DTutorial.eArrowPoints.hide:
					_arrow.enabled = false;
					break;
				case DTutorial.eArrowPoints.up:
					_arrow.enabled = true;
					_arrowRect.localRotation = Quaternion.Euler(0, 0, 90);
					_arrowRect.localPosition = new Vector3(maskTarget.center.x, maskTarget.yMin - 75, 0);
					break;
				case DTutorial.eArrowPoints.down:
					_arrow.enabled = true;
					_arrowRect.localRotation = Quaternion.Euler(0, 0, -90);
					_arrowRect.localPosition = new Vector3(maskTarget.center.x, maskTarget.yMax + 75, 0);
					break;
				case DTutorial.eArrowPoints.left:
					_arrow.enabled = true;
					_arrowRect.localRotation = Quaternion.Euler(0, 0, 180);
					_arrowRect.localPosition = new Vector3(maskTarget.xMax + 75, maskTarget.center.y, 0);
					break;
				case DTutorial.eArrowPoints.right:
					_arrow.enabled = true;
					_arrowRect.localRotation = Quaternion.Euler(0, 0, 0);
					_arrowRect.localPosition = new Vector3(maskTarget.xMin - 75, maskTarget.center.y, 0);
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Ignored during transitions so that a tap cannot skip an animation that is still running.
	/// </summary>
	private void TutorialTapped()
	{
		if(IsTransitioning)
			return;

		if(CurrentTutorial != null)
			CurrentTutorial.SetSeen();

		DTutorial announcementTutorial;
		if(Platform.isTvOS || Platform.isStandalone)
			announcementTutorial = Data.tutorial.tutorial_gameObjective;
		else
			announcementTutorial = Data.tutorial.tutorial_mapControls;

		// The last intro tutorial differs by platform; finishing it opens the units-received
		// announcement for the device player.
		if(CurrentTutorial == announcementTutorial)
		{
			UIManager.game.announcement.Open(GameAnnouncement.eType.unitsReceived, GameManager.game.devicePlayer, 0, new GameAnnouncementUnitsReceived(GameManager.game.devicePlayer, 3, 1, new int[0], new string[0]));
		}
		else if(CurrentTutorial == Data.tutorial.tutorial_attack6_battleMode)
		{
			UIManager.game.attackPlayers.leftAvatar.preventDarken = false;// allow avatar call
			UIManager.game.attackPlayers.rightAvatar.preventDarken = false;// allow avatar call
			// Undoes the avatar darkening and mask clears that SetTutorialTarget set up for the
			// battle-mode steps.
			UIManager.game.attackPlayers.leftAvatar.DarkenAvatar(false, Data.ani.trayOpen);
			UIManager.game.attackPlayers.rightAvatar.DarkenAvatar(false, Data.ani.trayOpen);
			UIManager.game.attackPlayers.maskClears[0].SetActive(false);
			UIManager.game.attackPlayers.maskClears[1].SetActive(false);
		}

		if(CurrentTutorial == null || string.IsNullOrEmpty(CurrentTutorial.nextTutorial))
		{
			Hide();
		}
		else
		{
			// Looks up the next tutorial by name and clears CurrentTutorial so that Show will
			// accept it. If that tutorial was already seen, Show returns and the overlay stays up
			// with no tutorial, so the next tap hides it.
			DTutorial tutorial = Data.tutorial[CurrentTutorial.nextTutorial];
			CurrentTutorial = null;
			if(tutorial == null)
				Hide();
			else
			{
				Show(tutorial, OnTutorialClosed);
			}
		}
	}
}
