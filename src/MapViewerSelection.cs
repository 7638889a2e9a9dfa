/*
 * Makes a map slot a button that also reacts to vertical swipes. A press records the pointer
 * position and time. A release within half a second that moved more than 100 pixels vertically
 * scrolls the linked viewer: upward movement calls OnUp and downward movement calls OnDown. A
 * release that moved more than 100 pixels in any direction marks a swipe and suppresses the
 * following click. Slow presses leave the swipe flag false, so they still click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapViewerSelection : Button, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    const float maxTouchTime = 0.5f;
    const float minTouchDistance = 100;

    MapViewerBaseComponent mapViewer;
    bool swiped;
    Vector3 touchPos;
    float touchTime;

    public void SetMapViewer(MapViewerBaseComponent viewer)
    {
        mapViewer = viewer;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        swiped = false;
        touchPos = Input.mousePosition;
        touchTime = Time.unscaledTime;
    }

    public void OnPointerClick(PointerEventData eventData)
    {        
        if (!swiped)
            base.OnPointerClick(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (Time.unscaledTime - touchTime > maxTouchTime)
            return;

        if ((Input.mousePosition - touchPos).sqrMagnitude > 100 * 100)
            swiped = true;

        if (Mathf.Abs((Input.mousePosition - touchPos).y) > minTouchDistance)
        {
            if ((Input.mousePosition - touchPos).y > 0)
                mapViewer.OnUp();
            else
                mapViewer.OnDown();
        }
    }
}
