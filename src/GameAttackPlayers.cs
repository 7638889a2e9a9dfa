/*
 * Runs the battle overlay shown while two countries are selected for an attack. It shows two
 * mirrored side panels with avatar, rank and unit ticker, a vignette fade, map arrows, and up to
 * three 3D soldier figures per side placed on the map. Init builds everything once: it clones the
 * attacker panel into the defender panel and one soldier into six, then hides it all. SetupPlayer
 * must fill both indices before Show, because Show does nothing while both sides hold the same
 * player. SetupFigures reads attacker and defender from the game input's two-country selection,
 * and the Destroy and Move methods re-run it with adjusted counts to animate losses and troop
 * movement.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

public class GameAttackPlayers : BaseModule
{
	public GameObject[] maskClears;
	public CharacterAnimation[] characterAnimations;

	public GameMapArrow[] arrowsBattle;
	public GameMapArrow[] arrowsLinked;

	public List<GameObject> attackerFigures;
	public List<GameObject> defenderFigures;

	public Image[] leftAllianceFlags;
	public Image[] leftAllianceIcons;
	public Image[] rightAllianceFlags;
	public Image[] rightAllianceIcons;

	private Image _vignette;
	/// <summary>
	/// Index 0 is the left (attacking) side and index 1 is the right (defending) side, matching
	/// every other two-element array here.
	/// </summary>
	private Country[] _sidePlayers;
	private RectTransform[] _sideRectTransforms;
	/// <summary>
	/// Slots 0–2 are attacker figures using material A, and slots 3–5 are defender figures using
	/// material B.
	/// </summary>
	private GameObject[] _soldierObjects;
	/// <summary>
	/// Each side has its own material copy, so a texture offset set on one figure changes all three
	/// figures of that side but never the other side.
	/// </summary>
	private Material _soldiersAMaterial;
	private Material _soldiersBMaterial;
	private AvatarRing[] _avatars;
	private Ticker[] _unitTickers;
	/// <summary>
	/// Yaw offsets in degrees per figure slot 0–2, added in SetFigurePlacement so figures of one
	/// side don't face identically.
	/// </summary>
	private float[] _randomFigureRotationOffset;

	public Player leftPlayer
	{
		get { return _sidePlayers[0].player; }
	}

	public Player rightPlayer
	{
		get { return _sidePlayers[1].player; }
	}

	public RectTransform leftContainer
	{
		get { return _sideRectTransforms[0]; }
	}

	public RectTransform rightContainer
	{
		get { return _sideRectTransforms[1]; }
	}

	public CharacterAnimation leftAvatar
	{
		get { return characterAnimations[0]; }
	}

	public CharacterAnimation rightAvatar
	{
		get { return characterAnimations[1]; }
	}

	bool isInvalid
	{
		// Show returns early when this is true.
		get { return _sidePlayers[0].player == _sidePlayers[1].player; }
	}

	Country countryAttacker
	{
		// Null unless exactly two countries are selected; the first selection is the attacker and
		// the second the defender.
		get { return UIManager.game != null && UIManager.game.input.selectionCount == 2 ? UIManager.game.input.selectedCountries[0] : null; }
	}

	Country countryDefendent
	{
		get { return UIManager.game != null && UIManager.game.input.selectionCount == 2 ? UIManager.game.input.selectedCountries[1] : null; }
	}

	public override void Init()
	{
		rectTransform.localPosition = Vector3.zero;

		_vignette = Get<Image>(go, "vignette");
		_vignette.enabled = false;

		_sideRectTransforms = new RectTransform[2];
		_sideRectTransforms[0] = (RectTransform)go.transform.Find("playerAttack");
		// The defender panel is a clone of the attacker panel under the same parent, re-anchored
		// to the top-right corner below.
		_sideRectTransforms[1] = (RectTransform)Object.Instantiate(_sideRectTransforms[0].gameObject).transform;
		_sideRectTransforms[1].SetParent(_sideRectTransforms[0].parent);
		_sideRectTransforms[1].localScale = Vector3.one;
		_sideRectTransforms[1].name = "playerDefense";

		_sideRectTransforms[1].anchorMin = new Vector2(1, 1);
		_sideRectTransforms[1].anchorMax = new Vector2(1, 1);

		// Each panel starts offset outward by half its width; ShowAvatars later slides them to x =
		// ±220.
		_sideRectTransforms[0].anchoredPosition = new Vector2(-_sideRectTransforms[0].sizeDelta.x / 2, 0);
		_sideRectTransforms[1].anchoredPosition = new Vector2(_sideRectTransforms[1].sizeDelta.x / 2, 0);

		_avatars = new AvatarRing[2];
		_avatars[0] = _sideRectTransforms[0].GetComponentInChildren<AvatarRing>();
		_avatars[1] = _sideRectTransforms[1].GetComponentInChildren<AvatarRing>();
		_avatars[1].transform.localScale = Vector3.one;
		_avatars[0].SetDirection(false);
		_avatars[1].SetDirection(true);

		maskClears = new GameObject[2];
		characterAnimations = new CharacterAnimation[2];

		leftAllianceFlags = new Image[2];
		leftAllianceIcons = new Image[2];
		rightAllianceFlags = new Image[2];
		rightAllianceIcons = new Image[2];

		maskClears[0] = Get<Transform>(_avatars[0].gameObject, "ring/maskClear").gameObject;
		maskClears[1] = Get<Transform>(_avatars[1].gameObject, "ring/maskClear").gameObject;
		maskClears[0].SetActive(false);
		maskClears[1].SetActive(false);

		characterAnimations[0] = _avatars[0].Animation();
		characterAnimations[1] = _avatars[1].Animation();

		_sidePlayers = new Country[2];
		// One offset per figure slot, so slot indices above 2 would be out of range.
		_randomFigureRotationOffset = new float[] { -15, 5, -7 };
		_unitTickers = new Ticker[2];
		_unitTickers[0] = leftContainer.GetComponentInChildren<Ticker>();
		_unitTickers[0].Init(0, 0);
		_unitTickers[1] = rightContainer.GetComponentInChildren<Ticker>();
		_unitTickers[1].Init(0, 0);

		leftAllianceFlags[0] = Get<Image>(_sideRectTransforms[0].gameObject, "waistRing/allianceFlag_left");
		leftAllianceFlags[1] = Get<Image>(_sideRectTransforms[0].gameObject, "waistRing/allianceFlag_right");
		rightAllianceFlags[0] = Get<Image>(_sideRectTransforms[1].gameObject, "waistRing/allianceFlag_left");
		rightAllianceFlags[1] = Get<Image>(_sideRectTransforms[1].gameObject, "waistRing/allianceFlag_right");
		leftAllianceIcons[0] = Get<Image>(leftAllianceFlags[0].gameObject, "imgShake");
		leftAllianceIcons[1] = Get<Image>(leftAllianceFlags[1].gameObject, "imgShake");
		rightAllianceIcons[0] = Get<Image>(rightAllianceFlags[0].gameObject, "imgShake");
		rightAllianceIcons[1] = Get<Image>(rightAllianceFlags[1].gameObject, "imgShake");
		leftAllianceFlags[0].gameObject.SetActive(false);
		leftAllianceFlags[1].gameObject.SetActive(false);
		rightAllianceFlags[0].gameObject.SetActive(false);
		rightAllianceFlags[1].gameObject.SetActive(false);

		// Setup soldier game objects
		_soldierObjects = new GameObject[6];
		// Template soldier, cloned five times below to make six figures.
		_soldierObjects[0] = go.transform.Find("goSolider0").gameObject;

		for (int i = 1; i < _soldierObjects.Length; i++)
		{
			_soldierObjects[i] = Object.Instantiate<GameObject>(_soldierObjects[0].gameObject);
		}

		// Both side materials are copied from the template's shared material rather than using it
		// directly.
		Material matSoldier = _soldierObjects[0].GetComponent<MeshRenderer>().sharedMaterial;

		_soldiersAMaterial = new Material(matSoldier);
		_soldiersBMaterial = new Material(matSoldier);

		for (int i = 0; i < _soldierObjects.Length; i++)
		{
			_soldierObjects[i].SetActive(false);

			if (i < 3)
			{
				_soldierObjects[i].GetComponent<MeshRenderer>().sharedMaterial = this._soldiersAMaterial;
			}
			else
			{
				_soldierObjects[i].GetComponent<MeshRenderer>().sharedMaterial = this._soldiersBMaterial;
			}

			// Figures are detached to the scene root so they sit at world-space map positions;
			// 0.19 matches scaleActive in SetFigureVisbility.
			_soldierObjects[i].transform.SetParent(null);
			_soldierObjects[i].transform.localScale = Vector3.one * 0.19f;
		}

		// Both arrow sets come from the same quad; Update advances both while active, but Hide
		// only hides arrowsBattle.
		arrowsBattle = GameMapArrow.Create(go.transform.Find("quadAttack").gameObject, 0.7f, 1);
		arrowsLinked = GameMapArrow.Create(go.transform.Find("quadAttack").gameObject, 2.1f, 10);

		Hide();
	}

	public override void Show()
	{
		if (isInvalid)
		{
			return;
		}

		ShowAvatars();

		// Resets the tint to white but keeps the current alpha, so the fade-in continues from
		// wherever an earlier fade-out stopped.
		_vignette.color = new Color(1f, 1f, 1f, _vignette.color.a);
		_vignette.enabled = true;
		_vignette.DOFade(1, 0.5f);

		if (Platform.isTvOS || Platform.isStandalone)
		{
			// The true argument lets GetComponentInChildren find the dice selector even if it is
			// inactive.
			UIManager.game.attackTray.go.GetComponentInChildren<HoverAttackDiceSelect>(true).Select();
		}

		// The tutorial step takes precedence; otherwise the tvOS dice tip is flagged as seen
		// before the delayed open, so it appears at most once.
		if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack5_battleMode.HasBeenSeen)
		{
			UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack5_battleMode, null);
		}
		else if (Platform.isTvOS && !Settings.hasSeenTvOSDiceTip)
		{
			Settings.hasSeenTvOSDiceTip = true;
			DOVirtual.DelayedCall(0.25f, () =>
			{
				UIManager.overlay.tooltip.Open(Data.tooltip.tip_diceArrows_TVOS, Get<RectTransform>(UIManager.game.attackTray.go, "container"), 0, OverlayTooltip.eEdge.top);
			});
		}
	}

	public override void Hide()
	{
		HideFigures();
		HideAvatars();
		// The vignette is disabled only after its fade-out completes.
		_vignette.DOFade(0, 0.5f).OnComplete(() =>
		{
			_vignette.enabled = false;
		});

		HideFigures();

		GameMapArrowExtension.SetupArrowsHide(arrowsBattle);
		UIManager.overlay.tooltip.Close();
	}

	public override void Update()
	{
		base.Update();
		if (go.activeSelf)
		{
			GameMapArrowExtension.Update(arrowsBattle);
			GameMapArrowExtension.Update(arrowsLinked);
		}
	}

	public void SetupPlayer(int idx, Country country)
	{
		_sidePlayers[idx] = country;

		_sideRectTransforms[idx].gameObject.SetActive(true);

		Image imgCircle = Get<Image>(_sideRectTransforms[idx].gameObject, "waistRing/imgCircle");
		Image imgRank = Get<Image>(_sideRectTransforms[idx].gameObject, "waistRing/imgCircle/imgRank");

		// When the device player has this country as the first selection, one unit fewer is
		// displayed: a country with 5 units shows 4.
		bool hasSelectedUnit = country.player.isDevice && UIManager.game.input.selectionCount >= 1 && UIManager.game.input.selectedCountries[0] == country;
		int newUnitValue = country.units;
		int displayedUnitValue = hasSelectedUnit ? newUnitValue - 1 : newUnitValue;
		int unitValue;

		// The second SetText argument is whether the value rises. For example, shown "3" and new 4
		// passes true. Non-numeric text also passes true.
		if (int.TryParse(_unitTickers[idx].currentDisplayedText, out unitValue))
		{
			_unitTickers[idx].SetText(displayedUnitValue.ToString(), unitValue < displayedUnitValue);
		}
		else
		{
			_unitTickers[idx].SetText(displayedUnitValue.ToString(), true);
		}

		// A zero value keeps whatever outline the ticker already had.
		if (displayedUnitValue != 0)
		{
			_unitTickers[idx].SetFontOutline(0.5f, UiColors.GetFontOutlineColor(country.player.idxColor));
		}

		// While the dice or tray are open, only the ticker is refreshed; the panel stays active
		// and its avatar and colours are left as they were.
		if (UIManager.game.attackDices.isOpen || UIManager.game.attackTray.isTrayOpen)
		{
			return;
		}

		Config.SetSpriteColor(imgCircle, country.player.idxColor);

		if (country.player.avatarIdx > -1)
		{
			_avatars[idx].SetAvatar(Data.avatars[country.player.avatarIdx], (Config.AvatarColor)country.player.idxColor);
		}
		else
		{
			Assets.GetAvatarTexture(country.player.avatarUrl, (tex) =>
			{
				_avatars[idx].SetAvatarImage(tex);
			});
		}

		_avatars[idx].SetColor(country.player.idxColor);

		imgRank.sprite = country.player.spriteRank;
		// The panel is left inactive until ShowAvatars activates and slides it in.
		_sideRectTransforms[idx].gameObject.SetActive(false);
	}

	public void UpdatePlayers()
	{
		// Re-applies the stored countries, so SetupPlayer must already have run for both sides.
		SetupPlayer(0, _sidePlayers[0]);
		SetupPlayer(1, _sidePlayers[1]);

		for (int i = 0; i < 2; i++)
		{
			leftAllianceFlags[i].gameObject.SetActive(false);
			rightAllianceFlags[i].gameObject.SetActive(false);
		}
	}

	public void SetupFigures(int countAttack, int countDefend, bool keepOldColours = false)
	{
		// The lists are rebuilt on every call; DestroyDefender and DestroyAttacker read their
		// counts to derive the next state.
		attackerFigures = new List<GameObject>();
		defenderFigures = new List<GameObject>();

		if (countryAttacker != null && countryDefendent != null)
		{
			// Counts above 3 show three figures and counts of 0 or less hide that side. Already
			// visible figures are tweened to their new position instead of snapped.
			for (int i = 0; i < 3; i++)
			{
				if (i < countAttack)
				{
					SetFigurePlacement(countryAttacker, countryDefendent, i, i, countAttack);
					SetFigureVisbility(_soldierObjects[i], true);
					if (!keepOldColours)
					{
						SetFigureTexture(i, countryAttacker.player.idxColor);
					}
					attackerFigures.Add(_soldierObjects[i]);
				}
				else
				{
					SetFigureVisbility(_soldierObjects[i], false);
				}
			}

			for (int i = 0; i < 3; i++)
			{
				if (i < countDefend)
				{
					// Defender figures use slots 3–5 but placement slots 0–2, placed relative to
					// the attacker.
					SetFigurePlacement(countryDefendent, countryAttacker, i + 3, i, countDefend);
					SetFigureVisbility(_soldierObjects[i + 3], true);
					if (!keepOldColours)
					{
						SetFigureTexture(i + 3, countryDefendent.player.idxColor);
					}
					defenderFigures.Add(_soldierObjects[i + 3]);
				}
				else
				{
					SetFigureVisbility(_soldierObjects[i + 3], false);
				}
			}

			Data.audio.sfx_GameBattleTroopPopin.Play();
		}
	}

	public void SetupFigureAndTextures(Mesh meshFigure, Texture textureFigure)
	{
		for (int i = 0; i < _soldierObjects.Length; i++)
		{
			_soldierObjects[i].GetComponent<MeshFilter>().sharedMesh = meshFigure;
			_soldierObjects[i].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", textureFigure);
		}
	}

	public void DestroyDefender()
	{
		// Removes one defender figure and keeps textures. For example, 3 attackers and 2 defenders
		// becomes SetupFigures(3, 1, true); Max stops the count at zero.
		SetupFigures(attackerFigures.Count, Mathf.Max(0, defenderFigures.Count - 1), true);
	}

	public void DestroyAttacker()
	{
		// Removes one attacker figure and re-applies both sides' textures.
		SetupFigures(Mathf.Max(0, attackerFigures.Count - 1), defenderFigures.Count, false);
	}

	public void MoveFigure(Player attackingPlayer, Player defendingPlayer, int initialUnitsAttack, int initialUnitsADefend, int newUnitsAttack, int newUnitsDefend)
	{
		// Shows the initial attacker figures and scales out all defenders. After 0.25 s it shows
		// newUnitsAttack attackers plus defender slot 3.
		SetupFigures(initialUnitsAttack, 0);

		DOVirtual.DelayedCall(0.25f, () =>
		{
			// Trigger troop movement
			SetupFigures(newUnitsAttack, 1);

			// Recolouring all six slots sets both side materials to the attacker's colour, so the
			// figure in the captured country shows as the attacker's.
			for (int j = 0; j < 6; j++)
			{
				SetFigureTexture(j, attackingPlayer.idxColor);
			}
		});
	}

	public void HideFigures()
	{
		foreach (var figure in _soldierObjects)
		{
			figure.SetActive(false);
		}
	}

	public void ShowAvatars()
	{
		// Killing running tweens first stops a pending HideAvatars OnComplete from deactivating
		// the panels after they are shown.
		_sideRectTransforms[0].DOKill();
		_sideRectTransforms[1].DOKill();
		_sideRectTransforms[0].gameObject.SetActive(true);
		_sideRectTransforms[1].gameObject.SetActive(true);
		_sideRectTransforms[0].DOAnchorPos(new Vector2(220, 0), 0.5f, false).SetDelay(0.25f);
		_sideRectTransforms[1].DOAnchorPos(new Vector2(-220, 0), 0.5f, false).SetDelay(0.25f);
	}

	public void HideAvatars()
	{
		// Panels slide outward and are deactivated only when the slide finishes.
		_sideRectTransforms[0].DOAnchorPos(new Vector2(-220, 0), 0.5f, false).OnComplete(() =>
		{
			_sideRectTransforms[0].gameObject.SetActive(false);
		});
		_sideRectTransforms[1].DOAnchorPos(new Vector2(220, 0), 0.5f, false).OnComplete(() =>
		{
			_sideRectTransforms[1].gameObject.SetActive(false);
		});
	}

	public void ForceClose()
	{
		Hide();
	}

	void SetFigureVisbility(GameObject goFigure, bool isVisible)
	{
		// Hidden figures shrink to 0.01 rather than zero before being deactivated.
		float scaleZero = 0.01f;
		float scaleActive = 0.19f;

		// Only figures whose active state changes, or that are still scaling out, are tweened, so
		// calling this again for an already visible figure does not restart its pop-in.
		if (isVisible && !goFigure.activeSelf)
		{
			goFigure.SetActive(true);
			goFigure.transform.localScale = Vector3.one * scaleZero;
			goFigure.transform.DOScale(Vector3.one * scaleActive, Data.ani.gameAttackTrayFiguresIn.duration).SetCurve(Data.ani.gameAttackTrayFiguresIn, "scale");
		}
		else if (goFigure.activeSelf && !isVisible)
		{
			// SetId ties this scale-out tween to the figure, so the third branch can find it with
			// DOTween.Kill.
			goFigure.transform.DOScale(Vector3.one * scaleZero, Data.ani.gameAttackTrayFiguresOut.duration).SetCurve(Data.ani.gameAttackTrayFiguresOut, "scale").SetId(goFigure).OnComplete(() =>
			{
				goFigure.SetActive(false);
			});
		}
		else if (isVisible && DOTween.Kill(goFigure) > 0)
		{
			goFigure.transform.DOScale(Vector3.one * scaleActive, Data.ani.gameAttackTrayFiguresIn.duration).SetCurve(Data.ani.gameAttackTrayFiguresIn, "scale");
		}
	}

	void SetFigurePlacement(Country country, Country countryTarget, int idxTotal, int idx, int count)
	{
		Vector3 posFigureTarget = GetFigurePosition(country, countryTarget, idx, count);

		// Inactive figures are snapped into place so their pop-in starts at the target; visible
		// ones glide there over 0.25 s.
		if (!_soldierObjects[idxTotal].activeSelf)
		{
			_soldierObjects[idxTotal].transform.position = posFigureTarget;
		}
		else
		{
			_soldierObjects[idxTotal].transform.DOMove(posFigureTarget, 0.25f, false);
		}

		Vector3 posCountry = country.transform.position;
		Vector3 posCountry2 = countryTarget.transform.position;
		// The cross product with up gives a horizontal vector perpendicular to the line between
		// the countries.
		Vector3 directionCountry = Vector3.Cross(posCountry - posCountry2, Vector3.up).normalized;

		// Flipping the vector to non-negative z gives both sides the same facing, whichever
		// country is on which side.
		if (directionCountry.z < 0)
		{
			directionCountry = -directionCountry;
		}

		float rotationY = Quaternion.LookRotation(directionCountry, Vector3.up).eulerAngles.y - 90;
		rotationY += _randomFigureRotationOffset[idx];

		// Every figure gets the same fixed 270° X rotation; only the yaw varies.
		_soldierObjects[idxTotal].transform.localEulerAngles = Vector3.up * rotationY + Vector3.right * 270;
	}

	Vector3 GetFigurePosition(Country country, Country countryTarget, int idx, int count)
	{
		float heightY = 24.5f;

		// Used when the country has at least idx + 1 troop positions; otherwise the figure is
		// placed on a circle around the country.
		if (country.PosTroops.Length >= idx + 1)
		{
			// Sort by position to always get the correct soldier at the corrrect position
			List<Vector3> posTroops = new List<Vector3>(country.PosTroops);
			// Sorting by distance to the target makes slot 0 the troop position nearest the
			// opposing country.
			posTroops = posTroops.OrderBy((Vector3 pos) => Vector3.Distance(pos, countryTarget.transform.position)).ToList();

			return new Vector3(posTroops[idx].x, heightY, posTroops[idx].z);
		}

		// Fallback circle, radius 26 and evenly spaced. For count 3, idx 1 sits at 120°; for count
		// 1 the radius is 0, so the figure sits on the country position.
		float radiusXZ = count == 1 ? 0 : 26;
		float currentAngle = idx * (360f / count) * Mathf.Deg2Rad;

		Vector3 soldierLocalPosition = country.position + new Vector3(Mathf.Cos(currentAngle), 0, Mathf.Sin(currentAngle)) * radiusXZ + Vector3.up * 3;
		// Height is always 24.5 in both branches.
		soldierLocalPosition.y = heightY;

		return soldierLocalPosition;
	}

	void SetFigureTexture(int idxSolider, int idxColor)
	{
		Material material = _soldierObjects[idxSolider].GetComponent<MeshRenderer>().sharedMaterial;
		float idxColorFloat = ((float)idxColor);
		// The atlas is 4 columns by 2 rows of 512 px tiles on a 2048×1024 texture. For idxColor 5,
		// mulX = 2 and mulY = 1, so the offset is (0.5, 0.5) with scale (0.25, 0.5).
		float mulX = Mathf.FloorToInt(idxColorFloat / (4 / 2f));
		float mulY = idxColorFloat % (4 / 2f);

		float ratioX = 512 / 2048f;
		float ratioY = 512 / 1024f;
		material.SetTextureOffset("_MainTex", new Vector2(mulX * ratioX, mulY * ratioY));
		material.SetTextureScale("_MainTex", new Vector2(1 / 4f, 1 / (4 / 2f)));
	}
}
