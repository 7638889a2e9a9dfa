/*
 * Base for a vertical carousel built from two card objects: map1 from the scene and a copy, map2,
 * that each subclass instantiates. SetMapIndex lets the subclass wrap the index and fill both
 * cards, swaps which card counts as current, and animates one card in and the other out. The
 * up/down buttons stay disabled until most of the flip is done. Swipes from MapViewer_selection
 * and the arrow buttons both end in OnUp or OnDown.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class UiModule_mapViewerBase : UiModule {
	public int currentMapIndex { get; protected set; }
	public int itemsCount { get; protected set; }
	MapViewerMapBase map1;
	MapViewerMapBase map2;
	bool currentIsOne;

	protected MapViewerMapBase CurrentMap {
		get {
			return currentIsOne ? map1 : map2;
		}
	}

	protected MapViewerMapBase NextMap {
		get {
			return currentIsOne ? map2 : map1;
		}
	}

	Button btnUp;
	Button btnDown;
	Tweener btnUpBounce;
	Tweener btnDownBounce;

	protected CmpTicker mapTicker;

	public bool glowSelectNewMap;

	public override void Init() {
		map1 = this.Get<MapViewerMapBase>(go, "Map");
		map2 = InstantiateMap(map1);
		map2.transform.SetParent(map1.transform.parent);
		// The copy is parked two screen heights below until its first flip.
		map2.transform.localPosition = Vector3.down * UiManager.height * 2;
		map2.transform.localScale = Vector3.one;
		map2.transform.localRotation = Quaternion.identity;
		map2.transform.SetSiblingIndex(map1.transform.GetSiblingIndex() + 1);

		RectTransform a = map1.GetComponent<RectTransform>();
		RectTransform b = map2.GetComponent<RectTransform>();

		b.anchorMin = a.anchorMin;
		b.anchorMax = a.anchorMax;

		// This makes map2 CurrentMap and map1 NextMap. An index of -1 means nothing has been shown
		// yet.
		currentIsOne = false;
		currentMapIndex = -1;

		btnUp = this.Get<Button>(go, "btnUp");
		btnUp.onClick.AddListener(OnUp);
		btnDown = this.Get<Button>(go, "btnDown");
		btnDown.onClick.AddListener(OnDown);

		mapTicker = this.Get<CmpTicker>(go, "bgCountMaps");

		go.GetComponentInChildren<HoverMapSelect>().SetMapViewer(this);
		map1.GetComponent<MapViewer_selection>().SetMapViewer(this);
		map2.GetComponent<MapViewer_selection>().SetMapViewer(this);
	}

	protected abstract MapViewerMapBase InstantiateMap(MapViewerMapBase prefab);

	public override void Enter() {
		base.Enter();

		if (btnUpBounce == null) {
			// The bounce tweens are built once, on the first Enter, and loop forever (-1). They
			// stay paused until OnTweenFinished plays them.
			btnUpBounce = btnUp.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, -50f), Data.ani.nextButton.duration, true)
				.SetCurve(Data.ani.nextButton, "x", 0, false)
				.SetLoops(-1);

			btnUpBounce.Pause();

			btnDownBounce = btnDown.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, 50f), Data.ani.nextButton.duration, true)
				.SetCurve(Data.ani.nextButton, "x", 0, false)
				.SetLoops(-1);

			btnDownBounce.Pause();
		} else {
			btnUpBounce.Play();
			btnDownBounce.Play();
		}

		OnTweenFinished();
	}

	public override void Exit() {
		base.Exit();

		map1.SetInfo(null, false);
		map2.SetInfo(null, false);

		btnUpBounce.Pause();
		btnDownBounce.Pause();
	}

	public void Reset(int index = 0) {
		map1.SetInfo(null, false);
		map2.SetInfo(null, false);

		SetMapIndex(index, false, false);
	}

	// index is the index in the overall array. including customs.
	protected void SetMapIndex(int index, bool directionDown, bool transition) {
		ValidateMapIndex(ref index, directionDown);

		// ValidateMapIndex has just marked NextMap as current, so after this toggle the incoming
		// card becomes CurrentMap.
		currentIsOne = !currentIsOne;

		btnUpBounce.Pause();
		btnDownBounce.Pause();

		btnUp.interactable = false;
		btnDown.interactable = false;

		CurrentMap.Animate(directionDown, transition);
		NextMap.Animate(directionDown, transition);

		if (transition) {
			// The buttons come back at 37.5% of the flip duration. An earlier next move is still
			// handled because Animate kills the running tweens.
			DOVirtual.DelayedCall(Data.ani.mapFlip.duration * .375f, OnTweenFinished);
		} else {
			OnTweenFinished();
		}
		
		// This is assigned after ValidateMapIndex, so subclasses can still read the previous index
		// there.
		currentMapIndex = index;

		// The ticker is 1-based: index 0 shows 1.
		SetTickerValue(index + 1);

		if (OnRoomIndexUpdated != null) {
			OnRoomIndexUpdated();
		}
	}

	protected abstract void ValidateMapIndex(ref int index, bool directionDown);

	protected virtual void SetTickerValue(int value) {
		mapTicker.SetValue(value);
	}

	public void SetMapCount(int index, int max) {
		mapTicker.SetValueAndMax(index, max);
	}

	public System.Action OnRoomIndexUpdated;

	public MapViewerMapBase GetCurrent() {
		// Returns whichever card is flagged current, preferring NextMap when both are flagged.
		if (NextMap == null || NextMap.IsCurrentMap == false) {
			return CurrentMap;
		}

		return NextMap;
	}

	public MapViewerMapBase GetHighlightTarget() {
		if (CurrentMap.gameObject.activeInHierarchy) {
			return CurrentMap;
		}

		return NextMap;
	}

	protected void OnTweenFinished() {
		// With one item or none, both buttons stay disabled, which also turns OnUp and OnDown into
		// no-ops.
		if (itemsCount > 1) {
			btnUpBounce.Play();
			btnDownBounce.Play();
			btnUp.interactable = true;
			btnDown.interactable = true;
		} else {
			btnUp.interactable = false;
			btnDown.interactable = false;
		}
	}

	public void OnUp() {
		// Both buttons are toggled together, so checking either one gates navigation.
		if (!btnDown.interactable) {
			return;
		}

		Data.audio.sfx_UiMapScroll.Play();
		Settings.mapScrollingTipCounter = 10;
		// Up means index minus 1, with the cards flipping downward.
		SetMapIndex(currentMapIndex - 1, true, true);
	}

	public void OnDown() {
		if (!btnUp.interactable) {
			return;
		}

		Data.audio.sfx_UiMapScroll.Play();
		Settings.mapScrollingTipCounter = 10;
		SetMapIndex(currentMapIndex + 1, false, true);
	}
}
