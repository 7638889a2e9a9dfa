using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Button that treats a quick vertical drag on a card as a flip and suppresses the click that would
/// follow it.
/// </summary>
public class MapViewer_selection : Button, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	// how long the try we are concidered scrolling
	private const float maxTouchTime = .5f;
	// how many pixels needs to be scrolled
	private const float minTouchDistance = 100;

	private UiModule_mapViewerBase mapViewer;

	private bool swiped;
	private Vector3 touchPos;
	private float touchTime;

	public void SetMapViewer(UiModule_mapViewerBase viewer) {
		mapViewer = viewer;
	}

	public void OnPointerDown(PointerEventData eventData) {
		swiped = false;
		touchPos = Input.mousePosition;
		touchTime = Time.unscaledTime;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (!swiped) {
			base.OnPointerClick(eventData);
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		// Presses longer than half a second are neither swipes nor flips; the click still goes
		// through.
		if (Time.unscaledTime - touchTime > maxTouchTime) {
			// check if we touched too long
			return;
		} else if ((Input.mousePosition - touchPos).sqrMagnitude > 10000) {
			// or if we moved too far
			swiped = true;
		}

		// Dragging upward shows the previous item, downward the next.
		if (Mathf.Abs((Input.mousePosition - touchPos).y) > minTouchDistance) {
			if ((Input.mousePosition - touchPos).y > 0) {
				mapViewer.OnUp();
			} else {
				mapViewer.OnDown();
			}
		}
	}
}
