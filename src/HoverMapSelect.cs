/*
 * Stands in for a map viewer during keyboard or gamepad navigation: up and down moves page the
 * viewer, submit presses the current map, and other directions use normal navigation. SetMapViewer
 * has to run before any move or submit, since it supplies the viewer and creates the hover helper.
 * The select and deselect handlers are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class HoverMapSelect : Selectable, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    MapViewerBaseComponent mapViewer;
    public HoverSelectable hover;
    DG.Tweening.Tween forceSelectionUpdate;

    protected override void Awake()
    {
        base.Awake();
        this.enabled = false;
        
    }

    public void SetMapViewer(MapViewerBaseComponent viewer)
    {
        mapViewer = viewer;

        hover = new HoverSelectable(this);
        hover.isRotateEffect = false;
    }


    public void OnSelect(BaseEventData eventData)
    {
    }

    public void OnDeselect(BaseEventData eventData)
    {
    }

    public override void OnMove(AxisEventData eventData)
    {
        if(eventData.moveDir == MoveDirection.Down)
        {
            SetSelected(MoveDirection.Down);
        }
        else if (eventData.moveDir == MoveDirection.Up)
        {
            SetSelected(MoveDirection.Up);
        }
        else
        {
            base.OnMove(eventData);
        }
    }

    /// <summary>
    /// Every direction other than Up pages down; OnMove only passes Up or Down.
    /// </summary>
    void SetSelected(MoveDirection direction)
    {
        if (direction == MoveDirection.Up)
        {
            mapViewer.OnUp();
        }
        else
        {
            mapViewer.OnDown();
        }
        
    }

    /// <summary>
    /// Special store content glows at larger hover and pulse scales (1.25 and 2). Anything else
    /// uses the viewer's image container at 1 and 0.75, and then focus is switched on.
    /// </summary>
    void GetGraphicForSelection()
    {
        MapViewerStore viewerStore = mapViewer.GetCurrent() as MapViewerStore;
        if (viewerStore != null && viewerStore.IsSpecialStoreContent()) 
        {
            hover.scaleHover = 1.25f;
            hover.scalePulse = 2f;

            hover.selectedGraphic = viewerStore.GetSpecialStoreContentGraphic();

            hover.hoverManager.glow.Clear();
            hover.hoverManager.glow.Set(hover.selectedGraphic);
        }
        else
        {
            hover.scaleHover = 1f;
            hover.scalePulse = 0.75f;

            hover.selectedGraphic = mapViewer.GetCurrent().imageFlipContainerHack;

            hover.hoverManager.glow.Clear();
            hover.hoverManager.glow.Set(hover.selectedGraphic);
        }

        hover.SetFocus(true);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        // The viewer's object must hold a MapViewerBase in its children.
        MapViewerBase viewerBase = mapViewer.go.GetComponentInChildren<MapViewerBase>();
        viewerBase.MapPressed();
    }
}
