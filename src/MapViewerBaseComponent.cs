/*
 * Drives a vertical carousel built from two map viewer slots. Init clones the scene's map into a
 * second slot. Each SetMapIndex call lets the subclass fill both slots through ValidateMapIndex,
 * swaps which slot counts as current, animates both, and locks the up and down buttons until
 * OnTweenFinished unlocks them. Subclasses supply the clone, the index wrapping and itemsCount,
 * which decides whether scrolling is possible at all. Init must run before Enter, and Enter before
 * any SetMapIndex, because the bounce tweens are first created in Enter.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public abstract class MapViewerBaseComponent : BaseModule
{
    /// <summary>
    /// Raised at the end of every SetMapIndex, after currentMapIndex and the ticker have been
    /// updated.
    /// </summary>
    public System.Action OnRoomIndexUpdated;

    MapViewerBase map1;
    MapViewerBase map2;
    /// <summary>
    /// Selects which of map1 and map2 is CurrentMap. SetMapIndex flips it right after
    /// ValidateMapIndex, so the slot filled as NextMap there becomes CurrentMap afterwards.
    /// </summary>
    bool currentIsOne;

    Button btnUp;
    Button btnDown;
    /// <summary>
    /// Looping bounce tweens that are created once, in the first Enter; later Enter calls only
    /// resume them.
    /// </summary>
    Tweener btnUpBounce;
    Tweener btnDownBounce;

    protected Ticker mapTicker;
    public bool glowSelectNewMap;

    protected abstract MapViewerBase InstantiateMap(MapViewerBase prefab);
    protected abstract void ValidateMapIndex(ref int index, bool directionDown);

    protected MapViewerBase CurrentMap { get { return currentIsOne ? map1 : map2; } }
    protected MapViewerBase NextMap { get { return currentIsOne ? map2 : map1; } }
    public int currentMapIndex { get; protected set; }
    public int itemsCount { get; protected set; }

    public override void Init()
    {
        map1 = Get<MapViewerBase>(go, "Map");
        map2 = InstantiateMap(map1);
        map2.transform.SetParent(map1.transform.parent);
        // The clone is parked two screen heights below, at unit scale and with no rotation. It is
        // placed right after the original among its siblings, so it draws above it.
        map2.transform.localPosition = Vector3.down * UIManager.height * 2;
        map2.transform.localScale = Vector3.one;
        map2.transform.localRotation = Quaternion.identity;
        map2.transform.SetSiblingIndex(map1.transform.GetSiblingIndex() + 1);

        RectTransform rect1 = map1.GetComponent<RectTransform>();
        RectTransform rect2 = map2.GetComponent<RectTransform>();

        // Copying the anchors makes the clone lay out like the original under the same parent.
        rect2.anchorMin = rect1.anchorMin;
        rect2.anchorMax = rect1.anchorMax;

        // With currentIsOne false, map2 is CurrentMap until the first SetMapIndex flips it. An
        // index of -1 means no index has been chosen yet.
        currentIsOne = false;
        currentMapIndex = -1;

        btnUp = Get<Button>(go, "btnUp");
        btnUp.onClick.AddListener(OnUp);
        btnDown = Get<Button>(go, "btnDown");
        btnDown.onClick.AddListener(OnDown);

        mapTicker = Get<Ticker>(go, "bgCountMaps");

        go.GetComponentInChildren<HoverMapSelect>().SetMapViewer(this);
        map1.GetComponent<MapViewerSelection>().SetMapViewer(this);
        map2.GetComponent<MapViewerSelection>().SetMapViewer(this);
    }

    public override void Enter()
    {
        base.Enter();

        if (btnUpBounce == null)
        {
            // The up button bounces toward y -50 and the down button toward y +50. Both loop
            // endlessly using the nextButton curve and duration, and both start paused.
            btnUpBounce = btnUp.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, -50), Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton).SetLoops(-1);
            btnDownBounce = btnDown.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 50), Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton).SetLoops(-1);
            btnUpBounce.Pause();
            btnDownBounce.Pause();
        }
        else
        {
            btnUpBounce.Play();
            btnDownBounce.Play();
        }
        // Sets the buttons from itemsCount, so a first Enter with more than one item also starts
        // the bounce.
        OnTweenFinished();
    }

    public override void Exit()
    {
        base.Exit();

        map1.SetInfo(null, false);
        map2.SetInfo(null, false);

        btnUpBounce.Pause();
        btnDownBounce.Pause();
    }

    public void Reset(int index = 0)
    {
        map1.SetInfo(null, false);
        map2.SetInfo(null, false);
        SetMapIndex(index, false, false);
    }

    protected void SetMapIndex(int index, bool directionDown, bool transition)
    {
        // The subclass may change index, for example wrapping it at the ends. It fills NextMap
        // with the new index and CurrentMap with currentMapIndex, which still holds the old value
        // here.
        ValidateMapIndex(ref index, directionDown);
        currentIsOne = !currentIsOne;

        btnUpBounce.Pause();
        btnDownBounce.Pause();
        // The buttons stay locked while the maps move; OnTweenFinished unlocks them.
        btnUp.interactable = false;
        btnDown.interactable = false;

        CurrentMap.Animate(directionDown, transition);
        NextMap.Animate(directionDown, transition);

        if (transition)
        {
            // With a transition, the buttons unlock after 0.375 of the mapFlip duration rather
            // than at its end. For example, a 0.8 s flip unlocks them after 0.3 s.
            DOVirtual.DelayedCall(Data.ani.mapFlip.duration * 0.375f, OnTweenFinished);
        }
        else
        {
            OnTweenFinished();
        }

        currentMapIndex = index;
        // The ticker shows a 1-based number, so index 0 is displayed as 1.
        SetTickerValue(index + 1);

        if (OnRoomIndexUpdated != null)
            OnRoomIndexUpdated();
    }

    protected virtual void SetTickerValue(int value)
    {
        mapTicker.SetValue(value);
    }

    public void SetMapCount(int index, int max)
    {
        mapTicker.SetValueAndMax(index, max);
    }

    /// <summary> Get the current set pack or whatever item </summary>
    public MapViewerBase GetCurrent()
    {
        // Returns NextMap while it carries the current flag, and CurrentMap otherwise.
        return NextMap != null && NextMap.IsCurrentMap ? NextMap : CurrentMap;
    }

    /// <summary> Get the pack that is visible on the screen </summary>
    public MapViewerBase GetHighlightTarget()
    {
        // Falls back to NextMap when CurrentMap's object is inactive in the hierarchy.
        return CurrentMap.gameObject.activeInHierarchy ? CurrentMap : NextMap;
    }

    protected void OnTweenFinished()
    {
        // With zero or one item, the buttons stay disabled and the tweens are not resumed, so a
        // single map cannot be scrolled.
        if (itemsCount > 1)
        {
            btnUpBounce.Play();
            btnDownBounce.Play();
            btnUp.interactable = true;
            btnDown.interactable = true;
        }
        else
        {
            btnUp.interactable = false;
            btnDown.interactable = false;
        }
    }

    public void OnUp()
    {
        // A disabled button means a move is running or there is nothing to scroll, so the call is
        // dropped. This also covers swipe calls coming from MapViewerSelection.
        if (!btnDown.interactable)
            return;

        Data.audio.sfx_UiMapScroll.Play();
        Settings.mapScrollingTipCounter = 10;
        // Moving up lowers the index and animates with directionDown set to true.
        SetMapIndex(currentMapIndex - 1, true, true);
    }
    public void OnDown()
    {
        if (!btnUp.interactable)
            return;

        Data.audio.sfx_UiMapScroll.Play();
        Settings.mapScrollingTipCounter = 10;
        SetMapIndex(currentMapIndex + 1, false, true);
    }
}
