// Stand-in for UnityEngine.RectTransformUtility (the engine's UI module): screen/rect conversions
// as plain math. To WorldToScreenPoint a null camera means a screen-space overlay, where world x/y
// are screen pixels; the UI here is screen-space, so a screen point falls on the UI root's rectangle.
// The scene has no layout (its objects sit where placeholders start), so at the point of the host's
// tap only the tapped object and those that hold it are under the pointer: any other rect finds
// that point outside itself.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
			{
				return new Vector2(worldPoint.x, worldPoint.y);
			}
			return cam.WorldToScreenPoint(worldPoint);
		}

		/// <summary>
		/// The screen point on the rect, in the rect's local space, as for a screen-space UI: its root
		/// rectangle spans the screen, whatever a world camera frames (the camera is not used). The
		/// point is cast along the root's forward onto the rect's plane; false when it misses.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Transform top = rect;
			while (top.parent != null) top = top.parent;
			RectTransform root = top as RectTransform;
			Vector3 onScreen = new Vector3(screenPoint.x, screenPoint.y, 0f);
			if (root != null && root.rect.width > 0f && root.rect.height > 0f)
			{
				Rect r = root.rect;
				onScreen = root.TransformPoint(new Vector3(r.xMin + r.width * screenPoint.x / Screen.width, r.yMin + r.height * screenPoint.y / Screen.height, 0f));
			}
			Vector3 direction = (root != null ? root.rotation : Quaternion.identity) * Vector3.forward;
			Vector3 origin = onScreen - direction * 100f;

			Vector3 normal = rect.rotation * Vector3.back;
			float denominator = Vector3.Dot(direction, normal);
			float distance = Mathf.Abs(denominator) < Mathf.Epsilon ? -1f : Vector3.Dot(rect.position - origin, normal) / denominator;
			bool hit = distance >= 0f;
			if (hit) localPoint = rect.InverseTransformPoint(origin + direction * distance);
			GameObject tapped = Input.TapTarget;
			if (tapped != null && screenPoint.x == Input.mousePosition.x && screenPoint.y == Input.mousePosition.y)
			{
				Transform t = tapped.transform;
				while (t != null && t != rect) t = t.parent;
				if (t == null) localPoint = rect.rect.max + Vector2.one;
			}
			return hit;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			Vector2 localPoint;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out localPoint))
			{
				return false;
			}
			return rect.rect.Contains(localPoint);
		}
	}
}
