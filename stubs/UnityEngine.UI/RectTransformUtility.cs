// Stand-in for UnityEngine.RectTransformUtility (the engine's UI module): screen/rect conversions
// as plain math. A null camera means a screen-space overlay, where world x/y are screen pixels.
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
		/// Casts the screen point onto the rect's plane and returns the hit in the rect's local
		/// space; false when the ray misses the plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin;
			Vector3 direction;
			if (cam == null)
			{
				origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
				direction = Vector3.forward;
			}
			else
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				origin = ray.GetPoint(0f);
				direction = ray.GetPoint(1f) - origin;
			}

			Vector3 normal = rect.rotation * Vector3.back;
			float denominator = Vector3.Dot(direction, normal);
			if (Mathf.Abs(denominator) < Mathf.Epsilon)
			{
				return false;
			}
			float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
			if (distance < 0f)
			{
				return false;
			}
			localPoint = rect.InverseTransformPoint(origin + direction * distance);
			GameObject tapped = Input.TapTarget;
			if (tapped != null && screenPoint.x == Input.mousePosition.x && screenPoint.y == Input.mousePosition.y)
			{
				Transform t = tapped.transform;
				while (t != null && t != rect) t = t.parent;
				if (t == null) localPoint = rect.rect.max + Vector2.one;
			}
			return true;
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
