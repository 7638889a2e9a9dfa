using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shortcuts for UI objects. Hide, Show and SetVisible switch the component's game object on or
/// off, as BaseModule.Show and Hide do for a module.
/// </summary>
public static class UIExtension
{
	public static void Hide(this Component component)
	{
		component.gameObject.SetActive(false);
	}

	public static void Show(this Component component)
	{
		component.gameObject.SetActive(true);
	}

	public static void SetVisible(this Component component, bool isVisible)
	{
		component.gameObject.SetActive(isVisible);
	}

	public static void SetAlpha(this Graphic graphic, float alpha)
	{
		Color color = graphic.color;
		color.a = alpha;
		graphic.color = color;
	}

	public static void SetColor(this Graphic graphic, Color color)
	{
		graphic.color = color;
	}

	public static void SetWidth(this Graphic graphic, float width)
	{
		graphic.rectTransform.sizeDelta = new Vector2(width, graphic.rectTransform.sizeDelta.y);
	}

	public static void SetHeight(this Graphic graphic, float height)
	{
		graphic.rectTransform.sizeDelta = new Vector2(graphic.rectTransform.sizeDelta.x, height);
	}

	public static void SetFontColor(this TextMeshProUGUI text, Color color)
	{
		text.color = color;
	}

	public static void SetFontOutline(this TextMeshProUGUI text, float width, Color color)
	{
		text.outlineWidth = width;
		text.outlineColor = color;
	}

	/// <summary>
	/// Moves the component's rect along x on its anchors.
	/// </summary>
	public static void SetX(this Component component, float x)
	{
		RectTransform rt = (RectTransform)component.transform;
		rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);
	}

	public static void SetY(this Component component, float y)
	{
		RectTransform rt = (RectTransform)component.transform;
		rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
	}

	public static float GetWidth(this RectTransform rt)
	{
		return rt.rect.width;
	}

	public static void SetScale(this Component component, Vector2 scale)
	{
		component.transform.localScale = new Vector3(scale.x, scale.y, 1f);
	}

	/// <summary>
	/// The component T at path below the object, as BaseCore.Get finds it.
	/// </summary>
	public static T Get<T>(this GameObject go, string path)
	{
		return BaseCore.Get<T>(go, path);
	}
}
