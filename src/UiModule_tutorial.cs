/*
 * Drives a tutorial overlay: a guide avatar with a speech bubble, a mask rectangle fitted around a
 * UI element, map area or country, and a bouncing arrow beside that mask. Show checks the game
 * mode and the tutorial's seen flag, then after the tutorial's delay runs a callback that calls
 * SetTutorialTarget and fills the text. TutorialTapped either chains to the next tutorial through
 * Show or calls Hide. IsOpen, IsTransitioning and the tutorialClose tween are shared by these
 * methods: IsTransitioning blocks taps while tweens run, and tutorialClose holds whichever delayed
 * call is pending so the next Show or Hide can kill it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;
using DG.Tweening;

public class UiModule_tutorial : UiModule
{
	/// <summary>
	/// Supplies the {2} placeholder of the body text. Show clears it, and SetTutorialTarget sets it
	/// to the continent name before the text is formatted in the same delayed callback.
	/// </summary>
	private string tutorialParam3 = string.Empty;

	private CanvasGroup group;
	private GameObject contentContainer;
	private RectTransform speechBubble;
	private TextMeshProUGUI txtTitle;
	private TextMeshProUGUI txtBody;
	private RectTransform ring;
	private CharacterAnimation guide;
	private RectTransform emptyTarget;
	private RectTransform mask;
	private RectTransform trArrow;
	private Image imgArrow;
	private Image bkg;
	/// <summary>
	/// Set to false for element targets in SetTutorialTarget; read only through AllowMapInput.
	/// </summary>
	private bool allowMapInput;

	private Button btnTutorialBlocker;

	/// <summary>
	/// The pending delayed call: either Show's open callback or Hide's deactivate callback. Killing
	/// it stops a stale callback from undoing the newer call.
	/// </summary>
	private Tween tutorialClose;
	private Tweener arrowBounce;
	/// <summary>
	/// Kept across chained tutorials, because TutorialTapped passes it back into Show, so it runs
	/// once when the last tutorial in a chain hides.
	/// </summary>
	private Action OnTutorialClosed;

	public DTutorial CurrentTutorial { get; private set; }
	public bool IsOpen { get; private set; }
	public bool IsTransitioning { get; private set; }
	/// <summary>
	/// Map input is allowed whenever no tutorial is open; while one is open it needs both a
	/// finished transition and the allowMapInput flag.
	/// </summary>
	public bool AllowMapInput { get { return !this.IsOpen || (!this.IsTransitioning && this.allowMapInput) ; } }
	
	//--------------------------------------------------------------------------
	public override void Init()
	{
		this.group = this.go.GetComponent<CanvasGroup> ();
		this.contentContainer = this.Get<Transform> (this.go, "tutorialContent").gameObject;
		this.speechBubble = this.Get<RectTransform> (this.contentContainer, "speechBubble");
		this.txtTitle = this.Get<TextMeshProUGUI> (this.contentContainer, "speechBubble/txtTitle");
		this.txtBody = this.Get<TextMeshProUGUI> (this.contentContainer, "speechBubble/txtBody");
		this.emptyTarget = this.Get<RectTransform> (this.contentContainer, "emptyTarget");
		this.ring = this.Get<RectTransform> (this.contentContainer, "shouldersRing");
		this.guide = this.Get<CmpAvatarRing> (this.contentContainer, "shouldersRing").Animation ();
		this.mask = this.Get<RectTransform> (this.contentContainer, "mask");
		this.imgArrow = this.Get<Image> (this.contentContainer, "arrowContainer/imgArrow");
		this.trArrow = this.Get<RectTransform> (this.contentContainer, "arrowContainer");
		// The arrow image bounces 15 units along x relative to its container and loops forever (-1
		// loops). SetTutorialTarget only moves and rotates the container, so the bounce follows
		// the arrow's direction.
		this.arrowBounce = this.imgArrow.rectTransform.DOAnchorPos (new Vector2 (15f, 0), Data.ani.tutorial_Arrow.duration).SetCurve(Data.ani.tutorial_Arrow, "bounce").SetLoops (-1);

		this.bkg = this.go.GetComponent<Image> ();

		this.btnTutorialBlocker = this.Get<Button>(this.go,"ButtonBlocker");
		this.btnTutorialBlocker.onClick.AddListener(new UnityAction(this.TutorialTapped));

		// Leaves the module inactive and cleared until the first Show.
		this.Reset ();
	}

	//--------------------------------------------------------------------------
	public override void Update()
	{
		base.Update ();
	}

	//--------------------------------------------------------------------------
	public void Reset()
	{
		this.CurrentTutorial = null;
		this.IsOpen = false;
		this.go.transform.localPosition = Vector3.zero;
		this.go.SetActive (false);
		this.contentContainer.SetActive (false);
	}

	//--------------------------------------------------------------------------
	public void PopUpDownGuide(bool up)
	{
		// Plays the guide's pop-up or pop-down animation, using the argument values passed here
		// for each.
		if (up)
		{
			this.guide.PlayRandomAnimation (DAvatar.AvatarAnimationType.popup, 0.25f, false);
		}
		else
		{
			this.guide.PlayRandomAnimation (DAvatar.AvatarAnimationType.popdown, 0, true);
		}
	}

	//--------------------------------------------------------------------------
	public void Show(DTutorial tutorial, Action tutorialClosed = null)
	{
		// bail if tutorial is off or this is not a local single player game
		if (!Settings.isTutorialGame || Config.setupGameType != Config.eGameSetupType.localSingle)
		{
			return;
		}

		// A tutorial already on screen blocks a new one. TutorialTapped nulls CurrentTutorial
		// before it chains, so that it can get past this check.
		if (this.CurrentTutorial != null || tutorial == null || tutorial.HasBeenSeen)
		{
			return;
		}

		this.guide.SetAvatar (Data.avatars.AVATAR3MGB, Config.AvatarColor.Blue, 8);
		this.guide.preventDarken = true;
		this.tutorialParam3 = string.Empty;

		this.OnTutorialClosed = tutorialClosed;

		this.CurrentTutorial = tutorial;
		// Marked seen now, before the delay runs, so a second Show of the same tutorial during the
		// delay is refused by the HasBeenSeen check.
		this.CurrentTutorial.SetSeen ();

		this.go.SetActive (true);
		this.IsTransitioning = true;

		// Cancels a pending Hide deactivation. Otherwise that callback would deactivate the object
		// and fire OnTutorialClosed while this tutorial is opening.
		if (this.tutorialClose != null)
		{
			this.tutorialClose.Kill();
		}

		this.group.interactable = true;
		this.group.blocksRaycasts = true;

		// Some attack-step tutorials first set the dice tray and battle avatars into the state
		// that the tutorial text describes.
		if (this.CurrentTutorial == Data.tutorial.tutorial_attack7_diceSelection || this.CurrentTutorial == Data.tutorial.tutorial_attack7_diceSelection_tvOS || this.CurrentTutorial == Data.tutorial.tutorial_attack10_blitz)
		{
			UiManager.game.attackTray.ShowDice (0.5f);
			UiManager.game.attackPlayers.HideAvatars ();
		}
		else if (this.CurrentTutorial == Data.tutorial.tutorial_attack5_battleMode || this.CurrentTutorial == Data.tutorial.tutorial_attack13_battleWon)
		{
			UiManager.game.attackTray.HideDice ();
		}
		else if (this.CurrentTutorial == Data.tutorial.tutorial_attack12_outcome)
		{
			UiManager.game.attackTray.HideDice ();
			UiManager.game.attackPlayers.HideAvatars ();
		}

		// Everything visual waits for the tutorial's own delay. If Hide runs first, it kills this
		// call and nothing opens.
		this.tutorialClose = DOVirtual.DelayedCall (this.CurrentTutorial.delay, new TweenCallback (() =>
        {
			this.SetTutorialTarget ();

			// IsOpen is still true when tutorials are chained (Hide was not called), so the guide
			// and bubble slide to the new height instead of popping in again.
			if (this.IsOpen)
			{
				// The guide height is the guidePosition enum value times 250; an enum value of 2,
				// for example, gives y = 500.
				this.ring.DOAnchorPos(new Vector2(this.ring.anchoredPosition.x, (int)tutorial.guidePosition * 250f), Data.ani.tutorial_Avatar_Move.duration).SetCurve(Data.ani.tutorial_Avatar_Move, "pos");
				// In this branch the transition ends when the bubble's move tween completes.
				this.speechBubble.DOAnchorPos(new Vector2(this.speechBubble.anchoredPosition.x, (int)tutorial.guidePosition * 250f), Data.ani.tutorial_SpeechBubble_Move.duration).SetCurve(Data.ani.tutorial_SpeechBubble_Move, "pos").OnComplete(() => this.IsTransitioning = false);

				Data.audio.sfx_UiTutorialTextChanged.Play();
				this.guide.PlayRandomAnimation (DAvatar.AvatarAnimationType.talk, 0.25f, false);
			}
			else
			{
				this.IsOpen = true;
				this.contentContainer.SetActive (true);
				Data.audio.sfx_UiTutorialPop.Play ();

				this.guide.PlayRandomAnimation (DAvatar.AvatarAnimationType.popup, 0.5f, true);
				// On a first open, the ring starts 100 units below its final height and at zero
				// scale. It then rises and grows to full size, and the talk animation begins once
				// the Y scale completes.
				this.ring.anchoredPosition = new Vector2(this.ring.anchoredPosition.x, (int)tutorial.guidePosition * 250f - 100f);
				this.ring.DOAnchorPos(new Vector2(this.ring.anchoredPosition.x, (int)tutorial.guidePosition * 250f), Data.ani.tutorial_Avatar_Show.duration).SetCurve(Data.ani.tutorial_Avatar_Show, "pos");
				this.ring.localScale = new Vector3(0f, 0f, 1);
				this.ring.DOScaleX(1, Data.ani.tutorial_Avatar_Show.duration).SetCurve(Data.ani.tutorial_Avatar_Show, "scaleX");
				this.ring.DOScaleY(1, Data.ani.tutorial_Avatar_Show.duration).SetCurve(Data.ani.tutorial_Avatar_Show, "scaleY").OnComplete(() => this.guide.PlayRandomAnimation(DAvatar.AvatarAnimationType.talk, 0));

				this.speechBubble.anchoredPosition = new Vector2(this.speechBubble.anchoredPosition.x, (int)tutorial.guidePosition * 250f);
				this.speechBubble.localScale = new Vector3(0f, 0f, 1);
				this.speechBubble.DOScaleX(1f, Data.ani.tutorial_SpeechBubble_Show.duration).SetCurve(Data.ani.tutorial_SpeechBubble_Show, "scaleX");
				this.speechBubble.DOScaleY(1f, Data.ani.tutorial_SpeechBubble_Show.duration).SetCurve(Data.ani.tutorial_SpeechBubble_Show, "scaleY");

				UiManager.current.DoFade (this.bkg, true, Data.ani.trayOpen, "fade", 0f, true, this.guide);

				// In the first-open branch, taps are blocked for a fixed one second rather than
				// until a tween completes.
				DOVirtual.DelayedCall(1, new TweenCallback(() => this.IsTransitioning = false));
			}

			// replace placeholders
			this.txtTitle.text = tutorial.copy.Substring(0,tutorial.copy.IndexOf ('\n'));
			// Body placeholders are {0}: the colour name at the player's colour index, {1}: the
			// player name, {2}: tutorialParam3, and {3} and {4}: the two platform action strings.
			this.txtBody.text = string.Format(tutorial.copy.Substring(tutorial.copy.IndexOf ('\n')+1),
				Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor],
				GameManager.game.playerDevice.name,
				this.tutorialParam3,
				DTranslation.GetPlatformAction(false),
				DTranslation.GetPlatformAction(true));
			// The blocker button is enabled only once the content is shown, so TutorialTapped
			// cannot fire during the delay.
			this.btnTutorialBlocker.enabled = true;
			this.btnTutorialBlocker.interactable = true;
		}));

		// Logged as soon as Show is called, before the delay, using the title line of the copy.
		Data.tracking.t_Tutorial.LogEvent ("Tutorial", "Show", tutorial.copy.Substring(0, tutorial.copy.IndexOf ('\n')), null, null);
    }

	//--------------------------------------------------------------------------
	public void Hide()
    {
		if (this.CurrentTutorial != null)
		{
			Debug.Log ("-----> Hide tutorial : " + this.CurrentTutorial.id + ", target: " + this.CurrentTutorial.target);
		}

		// These tutorials restore the battle avatars (and, for battleWon, the dice) that Show hid
		// for them. The avatars come back only after the home pop-out duration.
		if (this.CurrentTutorial == Data.tutorial.tutorial_attack11_rollDice || this.CurrentTutorial == Data.tutorial.tutorial_attack10_blitz || this.CurrentTutorial == Data.tutorial.tutorial_attack12_outcome)
		{
			DOVirtual.DelayedCall(Data.ani.homePopout.duration, () => UiManager.game.attackPlayers.ShowAvatars());
		}
		else if (this.CurrentTutorial == Data.tutorial.tutorial_attack13_battleWon)
		{
			UiManager.game.attackTray.ShowDice (0f);
		}

		// Cleared before the animations start, so a Show made from OnTutorialClosed or elsewhere
		// passes its CurrentTutorial check.
		this.CurrentTutorial = null;
		this.IsTransitioning = true;
		this.IsOpen = false;

		UiManager.current.DoFade (this.bkg, false, Data.ani.trayOpen, "fade");
		// Reverses the open animation: the ring sinks 100 units and shrinks to zero, and the
		// bubble shrinks in half its configured hide duration.
		this.ring.DOAnchorPos(new Vector2(this.ring.anchoredPosition.x, this.ring.anchoredPosition.y - 100f), Data.ani.tutorial_Avatar_Hide.duration).SetCurve(Data.ani.tutorial_Avatar_Hide, "pos");
		this.ring.DOScaleX(0f, Data.ani.tutorial_Avatar_Hide.duration).SetCurve(Data.ani.tutorial_Avatar_Hide, "scaleX");
		this.ring.DOScaleY(0f, Data.ani.tutorial_Avatar_Hide.duration).SetCurve(Data.ani.tutorial_Avatar_Hide, "scaleY");
		this.speechBubble.DOScaleX(0f, Data.ani.tutorial_SpeechBubble_Hide.duration*0.5f).SetCurve(Data.ani.tutorial_SpeechBubble_Hide, "scaleX");
		this.speechBubble.DOScaleY(0f, Data.ani.tutorial_SpeechBubble_Hide.duration*0.5f).SetCurve(Data.ani.tutorial_SpeechBubble_Hide, "scaleY");
		this.imgArrow.DOFade (0f, 0.5f);

		// Kills a still-pending open callback, so a tutorial hidden during its delay never
		// appears.
		if (this.tutorialClose != null)
		{
			this.tutorialClose.Kill ();
		}

		// One second later the object is deactivated and the close callback fires. Show kills this
		// call if a new tutorial starts in the meantime.
		this.tutorialClose = DOVirtual.DelayedCall (1f, new TweenCallback (() =>
		{
			this.IsTransitioning = false;
			this.go.SetActive (false);
			this.contentContainer.SetActive (false);
			if (this.OnTutorialClosed != null)
				this.OnTutorialClosed();
		}));
	}

	//--------------------------------------------------------------------------
	private void SetTutorialTarget()
	{
		// Computes maskTarget in the background's local UI space, then moves the mask and the
		// arrow to it. There are three cases: fixed map halves, a country or continent projected
		// from the 3D map, and a UI RectTransform.
		Rect maskTarget;
		RectTransform target = null;

		var worldTarget = new Vector3[4];

		// check for special targets
		if (this.CurrentTutorial.target == "mapTop")
		{
			// The top half of the background, inset 30 units on the left, right and top. For a
			// centred 1920x1080 rect this gives x -930, y 0, width 1860 and height 510.
			maskTarget = new Rect(this.bkg.rectTransform.rect.min.x + 30, 0, this.bkg.rectTransform.rect.width - 60, this.bkg.rectTransform.rect.height * 0.5f - 30);		}
		else if (this.CurrentTutorial.target == "mapBottom")
		{
			// The mirror of mapTop for the lower half. With the same 1080 height this spans y -510
			// up to 0.
			maskTarget = new Rect(this.bkg.rectTransform.rect.min.x + 30, -this.bkg.rectTransform.rect.height * 0.5f + 30, this.bkg.rectTransform.rect.width - 60, this.bkg.rectTransform.rect.height * 0.5f - 30);
		}
		else if (this.CurrentTutorial.target.StartsWith ("region") || this.CurrentTutorial.target.StartsWith("continent"))
		{
			var bounds = new Bounds();
			CmpCountry country = null;

			// continent
			if (this.CurrentTutorial.target.StartsWith ("continent"))
			{
				// Also stores the continent name for the {2} placeholder of the text formatted
				// after this method returns.
				var continent = UiManager.game.control.lastClaimedContinent;
				this.tutorialParam3 = continent.name;

				foreach (var cmpCountry in continent.countries)
				{
					// The first country seeds the bounds. Encapsulating into a default Bounds
					// would also pull in the world origin.
					if (country == null)
					{
						country = cmpCountry;
						bounds = cmpCountry.GetComponent<MeshRenderer> ().bounds;
					}
					else
					{
						bounds.Encapsulate (cmpCountry.GetComponent<MeshRenderer> ().bounds);
					}
				}
			}
			// country
			else
			{
				// For battleWon, the country picked is the selected country whose owner is not the
				// device player.
				if (this.CurrentTutorial == Data.tutorial.tutorial_attack13_battleWon)
				{
					if (UiManager.game.control.selectionCountries[0].player.isDevice)
					{
						country = UiManager.game.control.selectionCountries[1];
					}
					else
					{
						country = UiManager.game.control.selectionCountries[0];
					}
				}
				else
				{
					// The country id is the text after the first colon, for example "region:X"
					// gives "X". With no colon, IndexOf returns -1, so the whole string is used.
					country = PackManager.GetCountry (this.CurrentTutorial.target.Substring (this.CurrentTutorial.target.IndexOf (':') + 1));
				}

				bounds = country.GetComponent<MeshRenderer> ().bounds;
			}

			// The eight corners of the world-space bounding box. All of them are projected,
			// because a perspective view can make any corner the extreme one on screen.
			var points = new Vector3[]
				{
					// Bottom
					new Vector3 (bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z - bounds.extents.z), // 1
					new Vector3 (bounds.center.x + bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z - bounds.extents.z), // 2
					new Vector3 (bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z + bounds.extents.z), // 3
					new Vector3 (bounds.center.x + bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z + bounds.extents.z), // 4

					// Top
					new Vector3 (bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z), // 1
					new Vector3 (bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z), // 2
					new Vector3 (bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z), // 3
					new Vector3 (bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z)  // 4
				};
			
			var screenPosition = new Vector2[8];

			// Seeded with extreme values so that the first projected point sets each bound.
			var minX = (float)int.MaxValue;
			var maxX = (float)int.MinValue;

			var minY = (float)int.MaxValue;
			var maxY = (float)int.MinValue;

			for (int i = 0; i < points.Length; i++)
			{
				// World point to screen pixels, then to the background's local coordinates, so the
				// rect lands in the same space as the mask offsets.
				RectTransformUtility.ScreenPointToLocalPointInRectangle (bkg.rectTransform, Camera.main.WorldToScreenPoint (points[i]), Camera.main, out screenPosition[i]);
				
				if (screenPosition [i].x < minX) minX = screenPosition [i].x;
				if (screenPosition [i].x > maxX) maxX = screenPosition [i].x;

				if (screenPosition [i].y < minY) minY = screenPosition [i].y;
				if (screenPosition [i].y > maxY) maxY = screenPosition [i].y;
			}

			// Adds 10 units of padding on every side, so the width and height each grow by 20.
			maskTarget = new Rect (minX - 10f, minY - 10f, (maxX - minX) + 20f, (maxY - minY) + 20f);

			if (this.CurrentTutorial == Data.tutorial.tutorial_continentCaptured)
			{
				// The guide goes on top when the highlight's top edge is below y 150, and on the
				// bottom otherwise. The arrow points right unless the highlight starts within 100
				// units of the background's left edge; for a width of 1920, that threshold is
				// -860.
				this.CurrentTutorial.guidePosition = maskTarget.yMax < 150f ?	DTutorial.eGuidePosition.top : DTutorial.eGuidePosition.bottom;
				this.CurrentTutorial.arrowPoints = maskTarget.xMin > -this.bkg.rectTransform.rect.width * 0.5f + 100 ? DTutorial.eArrowPoints.right : DTutorial.eArrowPoints.left;
			}
		}
		// normal target
		else
		{
			// attack battle mode, select correct side
			if (this.CurrentTutorial == Data.tutorial.tutorial_attack5_battleMode)
			{
				if (UiManager.game.attackPlayers.leftPlayer.isDevice)
				{
					target = this.Get<RectTransform> (UiManager.game.attackPlayers.leftContainer.gameObject, "waistRing/ring/tutorial_target");
					this.CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.left;
					UiManager.game.attackPlayers.leftAvatar.preventDarken = true;
					UiManager.game.attackPlayers.rightAvatar.preventDarken = false;

					if (!UiManager.game.attackPlayers.leftAvatar.isActiveAndEnabled)
					{
						UiManager.game.attackPlayers.maskClears [0].SetActive (true);
					}
				}
				else
				{
					target = this.Get<RectTransform> (UiManager.game.attackPlayers.rightContainer.gameObject, "waistRing/ring/tutorial_target");
					this.CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.right;
					UiManager.game.attackPlayers.leftAvatar.preventDarken = false;
					UiManager.game.attackPlayers.rightAvatar.preventDarken = true;

					if (!UiManager.game.attackPlayers.rightAvatar.isActiveAndEnabled)
					{
						UiManager.game.attackPlayers.maskClears [1].SetActive (true);
					}
				}
			}
            //Battle ai ending
            else if (this.CurrentTutorial == Data.tutorial.tutorial_attack6_battleMode)
            {
                if (UiManager.game.attackPlayers.leftPlayer.isDevice)
                {
                    target = this.Get<RectTransform>(UiManager.game.attackPlayers.rightContainer.gameObject, "waistRing/ring/tutorial_target");
                    this.CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.right;
                    UiManager.game.attackPlayers.leftAvatar.preventDarken = false;
                    UiManager.game.attackPlayers.leftAvatar.DarkenAvatar(true, Data.ani.trayOpen, "fade", 0f);
                    UiManager.game.attackPlayers.rightAvatar.DarkenAvatar(false, Data.ani.trayOpen, "fade", 0f);

                    if (!UiManager.game.attackPlayers.rightAvatar.isActiveAndEnabled)
                    {
                        UiManager.game.attackPlayers.maskClears[1].SetActive(true);
                    }
                }
                else
                {
                    target = this.Get<RectTransform>(UiManager.game.attackPlayers.leftContainer.gameObject, "waistRing/ring/tutorial_target");
                    this.CurrentTutorial.arrowPoints = DTutorial.eArrowPoints.left;
                    UiManager.game.attackPlayers.rightAvatar.preventDarken = false;
                    UiManager.game.attackPlayers.leftAvatar.DarkenAvatar(false, Data.ani.trayOpen, "fade", 0f);
                    UiManager.game.attackPlayers.rightAvatar.DarkenAvatar(true, Data.ani.trayOpen, "fade", 0f);

                    if (!UiManager.game.attackPlayers.leftAvatar.isActiveAndEnabled)
                    {
                        UiManager.game.attackPlayers.maskClears[0].SetActive(true);
                    }
                }
            }

			this.allowMapInput = false;

			// A non-empty target string replaces any side chosen above. "btnHelp" resolves to the
			// overlay help button, and any other string is looked up as a path under the game UI
			// object.
			if (!string.IsNullOrEmpty(this.CurrentTutorial.target))
			{
				if (this.CurrentTutorial.target == "btnHelp")
				{
					target = UiManager.overlay.btnHelp.GetComponent<RectTransform> ();
				}
				else
				{
					target = this.Get<RectTransform> (UiManager.game.gameObject, this.CurrentTutorial.target);
				}

				Data.audio.sfx_UiTutorialModalMovement.Play ();
			}

			if (target == null)
			{
				// With no target, the mask fits emptyTarget instead.
				target = this.emptyTarget;
			}

			// GetLocalCorners fills bottom-left, top-left, top-right and bottom-right in that
			// order, so index 0 and index 2 give the rect's opposite corners.
			target.GetLocalCorners (worldTarget);

			for (int i = 0; i < worldTarget.Length; ++i)
			{
				// Brings each corner into UiManager's local space, so targets from different
				// canvases share one frame.
				worldTarget[i] = UiManager.instance.transform.InverseTransformPoint(target.transform.TransformPoint (worldTarget [i]));
			}

			// Pads the target by 15 units on each side, so the width and height each grow by 30.
			maskTarget = new Rect (worldTarget [0].x - 15f, worldTarget [0].y - 15f, worldTarget [2].x - worldTarget [0].x + 30f, worldTarget [2].y - worldTarget [0].y + 30f);
		}

		// On a first open the mask is snapped straight to the target, so the tweens below start
		// with zero distance. Only chained tutorials see the mask glide.
		if (!this.IsOpen)
		{
			this.mask.offsetMin = maskTarget.min;
			this.mask.offsetMax = maskTarget.max;
		}

		DOTween.To (() => this.mask.offsetMin, x => this.mask.offsetMin = x, maskTarget.min, Data.ani.tutorial_Mask.duration).SetCurve(Data.ani.tutorial_Mask, "min");
		DOTween.To (() => this.mask.offsetMax, x => this.mask.offsetMax = x, maskTarget.max, Data.ani.tutorial_Mask.duration).SetCurve(Data.ani.tutorial_Mask, "max");
		

		if (this.IsOpen)
		{
			// While open, the arrow fades out over a quarter of its duration. Only after that fade
			// completes is it moved and rotated, and then it fades back in. "hide" only fades it
			// out and leaves the image enabled.
			switch (this.CurrentTutorial.arrowPoints)
			{
			case DTutorial.eArrowPoints.hide:
					
				this.imgArrow.DOFade (0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
				
				break;
			case DTutorial.eArrowPoints.up:
					
				this.imgArrow.DOFade (0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade").OnComplete (() => {

					this.imgArrow.enabled = true;
					// Arrow placement: up sits 75 units below the mask at 90 degrees, down 75
					// above at -90, left 75 to the right at 180, and right 75 to the left at 0.
					this.trArrow.localPosition = new Vector3(maskTarget.center.x, maskTarget.yMin - 75f, 0f);
					this.trArrow.localEulerAngles = new Vector3 (0f, 0f, 90f);
					
					this.imgArrow.DOFade (1f, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
				});
					
				break;
			case DTutorial.eArrowPoints.down:
					
				this.imgArrow.DOFade (0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade").OnComplete(() => 
				{

					this.imgArrow.enabled = true;
					this.trArrow.localPosition = new Vector3(maskTarget.center.x, maskTarget.yMax + 75f, 0f);
					this.trArrow.localEulerAngles = new Vector3 (0f, 0f, -90f);

					this.imgArrow.DOFade (1f, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
				});
					
				break;
			case DTutorial.eArrowPoints.left:
				this.imgArrow.DOFade (0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade").OnComplete (() => {

					this.imgArrow.enabled = true;
					this.trArrow.localPosition = new Vector3(maskTarget.xMax + 75f, maskTarget.center.y, 0f);
					this.trArrow.localEulerAngles = new Vector3 (0f, 0f, 180f);
					this.imgArrow.DOFade (1f, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
				});
				break;
			case DTutorial.eArrowPoints.right:
					
				this.imgArrow.DOFade (0, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade").OnComplete (() => 
				{

					this.imgArrow.enabled = true;
					this.trArrow.localPosition = new Vector3(maskTarget.xMin - 75f, maskTarget.center.y, 0f);
					this.trArrow.localEulerAngles = new Vector3 (0f, 0f, 0f);

					this.imgArrow.DOFade (1f, Data.ani.tutorial_Arrow.duration / 4f).SetCurve(Data.ani.tutorial_Arrow, "fade");
				});

				break;
			}
		}
		else
		{
			// On a first open the arrow is placed at once from zero alpha and fades in over 0.5
			// seconds. Here "hide" disables the image outright.
			this.imgArrow.color = new Color (1, 1, 1, 0);
			this.imgArrow.DOFade (1, 0.5f);

			switch (this.CurrentTutorial.arrowPoints)
			{
				case DTutorial.eArrowPoints.hide:
					this.imgArrow.enabled = false;
					break;
				case DTutorial.eArrowPoints.up:
					this.imgArrow.enabled = true;
					this.trArrow.localRotation = Quaternion.Euler (0f, 0f, 90f);
					this.trArrow.localPosition = new Vector3 (maskTarget.center.x, maskTarget.yMin - 75f, 0f);
					break;
				case DTutorial.eArrowPoints.down:
					this.imgArrow.enabled = true;
					this.trArrow.localRotation = Quaternion.Euler (0f, 0f, -90f);
					this.trArrow.localPosition = new Vector3 (maskTarget.center.x, maskTarget.yMax + 75f, 0f);
					break;
				case DTutorial.eArrowPoints.left:
					this.imgArrow.enabled = true;
					this.trArrow.localRotation = Quaternion.Euler (0f, 0f, 180f);
					this.trArrow.localPosition = new Vector3 (maskTarget.xMax + 75f, maskTarget.center.y, 0f);
					break;
				case DTutorial.eArrowPoints.right:
					this.imgArrow.enabled = true;
					this.trArrow.localRotation = Quaternion.Euler (0f, 0f, 0f);
					this.trArrow.localPosition = new Vector3 (maskTarget.xMin - 75f, maskTarget.center.y, 0f);
					break;
			}
		}
	}

	/// <summary>
	/// Handles a tap on the full-screen blocker button. Taps are ignored until the current open or
	/// move transition finishes.
	/// </summary>
	void TutorialTapped()
	{
		if (this.IsTransitioning)
		{
			return;
		}

		if (this.CurrentTutorial != null)
		{
			this.CurrentTutorial.SetSeen ();
		}

		// proceed to next tutorial
		if (this.CurrentTutorial == Data.tutorial.tutorial_mapControls)
		{
			UiManager.game.announcement.Open(UiModule_announcement.eType.unitsReceived, GameManager.game.playerDevice, 0,
				new UiModule_annoucementUnitsReceived(GameManager.game.playerDevice, 3, 1, new int[0], new string[0]));
		}
		else if (this.CurrentTutorial == Data.tutorial.tutorial_attack6_battleMode)
        {
            UiManager.game.attackPlayers.leftAvatar.preventDarken = false;
            UiManager.game.attackPlayers.rightAvatar.preventDarken = false;
            UiManager.game.attackPlayers.leftAvatar.DarkenAvatar(false, Data.ani.trayOpen, "fade", 0f);
            UiManager.game.attackPlayers.rightAvatar.DarkenAvatar(false, Data.ani.trayOpen, "fade", 0f);

            UiManager.game.attackPlayers.maskClears[0].SetActive (false);
            UiManager.game.attackPlayers.maskClears[1].SetActive (false);
        }

		// Without a nextTutorial name the overlay hides. Otherwise the next tutorial is looked up
		// by name, and Hide is used when no tutorial has that name.
		if (this.CurrentTutorial == null || string.IsNullOrEmpty (this.CurrentTutorial.nextTutorial))
	    {
		    this.Hide();
	    }
		else
		{
			var nextTutorial = Data.tutorial[this.CurrentTutorial.nextTutorial];
			this.CurrentTutorial = null; // for close caller

			if (nextTutorial == null)
			{
				this.Hide ();
			}
			else
			{
				// Chaining through Show keeps IsOpen true, so the guide slides instead of popping
				// again. The original close callback is handed on so that it fires at the end of
				// the chain.
				this.Show (nextTutorial, this.OnTutorialClosed);
			}
		}
	}
}
