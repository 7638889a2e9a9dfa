/*
 * Extension helpers for Unity UI layout. They measure a RectTransform as a screen-space rectangle
 * through its parent canvas, and they refit another RectTransform onto such a rectangle. They also
 * convert lengths between local and world space, and give short accessors for anchoredPosition,
 * sizeDelta and anchors. The Transform-typed overloads cast to RectTransform and forward.
 * InverseTransformRectTransform(Transform, RectTransform) feeds the target's screen measurement
 * into the refitting overload.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;

public static class ExtentionsTransform
{
    //A transform
    public static Rect TransformRectTransform(this Transform transform)
    {
        // The cast throws InvalidCastException for a Transform that is not a RectTransform.
        return TransformRectTransform((RectTransform)transform);
    }
    
    //RectTransform
    public static Rect TransformRectTransform(this RectTransform rectTransform)
    {
        // Start with empty Rec and bail if there is no parent canvas
        var canvas = rectTransform.GetComponentInParent<Canvas>();
        // Without a canvas there is no render mode or camera to convert with, so a zero-sized Rect
        // at the origin is returned.
        if (canvas == null)
        {
            return(default(Rect));
        }
 
        // Get world corners
        var worldCorners = new Vector3[4];
        var screenCorners = new Vector3[2];
        rectTransform.GetWorldCorners(worldCorners);
 
        // Convert to screen points.
        // We only need bottom left (1) and top right (3)
        if (canvas.renderMode == RenderMode.ScreenSpaceCamera ||
            canvas.renderMode == RenderMode.WorldSpace)
        {
            // Screen space camera and world space convert world points with the canvas camera
            screenCorners[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCorners[1]);
            // The returned Rect starts at the first converted point, and its size is the vector to
            // the second point, so a size component is negative when the second point lies left of
            // or below the first.
            screenCorners[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCorners[3]);
        }
        else
        {
            // Screen space overlay converts without a camera
            screenCorners[0] = RectTransformUtility.WorldToScreenPoint(null, worldCorners[1]);
            screenCorners[1] = RectTransformUtility.WorldToScreenPoint(null, worldCorners[3]);
        }
 
        // Return screen rect
        return(new Rect((Vector2)screenCorners[0],(Vector2)(screenCorners[1] - screenCorners[0])));
    }
 
    /// 座標を変換する
    public static void InverseTransformRectTransform(this Transform transform, RectTransform target)
    {
        InverseTransformRectTransform((RectTransform)transform, target.TransformRectTransform());
    }
    
    //we assume that rectCamera belongs to Ui Element attached to Canvas
    //so position of rectCamera is based on world camera, add we will convert this point to RectTransformSpace
    public static void InverseTransformRectTransform(this RectTransform rectTransform, Rect rectCamera)
    {
        // Rotation, scale and local position are reset before the canvas check, so without a
        // canvas or world camera the element keeps only this reset.
        if (rectTransform == null) return;
        rectTransform.transform.localEulerAngles = Vector3.zero;
        rectTransform.transform.localScale       = Vector3.one;
        rectTransform.transform.localPosition    = Vector3.zero;
 
        //find parent canvas
        var canvas = rectTransform.GetComponentInParent<Canvas>();
        if (canvas == null || canvas.worldCamera == null) return;
 
        Vector2[] ScreenPos = new Vector2[4];
        Vector2[] UiPos     = new Vector2[4];
 
        // The corners run min, bottom-right, max, top-left; e.g. a Rect at (10,20) sized 100 by 50
        // gives (10,20), (110,20), (110,70), (10,70).
        ScreenPos[0] = rectCamera.min;
        ScreenPos[1] = rectCamera.min + (Vector2.right * rectCamera.width);
        ScreenPos[2] = rectCamera.max;
        ScreenPos[3] = rectCamera.max - (Vector2.right * rectCamera.width);
 
        //convert from 4 points in camera to rectTransformSpace
        for (int i = 0; i < 4; i++)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, ScreenPos[i], canvas.worldCamera, out UiPos[i]);
        }
 
        //set position, this is abosulte position based on anchor = Vector2(0,0)
        rectTransform.pivot          = Vector2.zero;
        rectTransform.anchorMin      = Vector2.zero;
        rectTransform.anchorMax      = Vector2.zero;
        // The size is the absolute span between the converted min and max points; e.g. local
        // points (-50,-25) and (50,25) give 100 by 50.
        rectTransform.sizeDelta      = new Vector2(Mathf.Abs(UiPos[2].x - UiPos[0].x), Mathf.Abs(UiPos[2].y - UiPos[0].y));
        rectTransform.anchoredPosition = UiPos[3];
    }

    //ワールド空間内のベクトルの長さを求める
    public static float TransformLength( this Transform transform, float length )
    {
        // Maps a local x-axis vector of the given length into world space, so rotation drops out;
        // with a uniform world scale of 2, a length of 3 becomes 6.
        Vector3 zero = transform.TransformPoint(Vector3.zero);
        Vector3 dest = transform.TransformPoint(Vector3.right * length);
        return Vector3.Distance(zero, dest);
    }
    
    //ローカル空間内のベクトルの長さを求める
    public static float InverseTransformLength(this Transform transform, float length)
    {
        // Works the other way: a world x vector is mapped into local space, so with a uniform
        // world scale of 2, a length of 6 becomes 3.
        Vector3 zero = transform.InverseTransformPoint(Vector3.zero);
        Vector3 dest = transform.InverseTransformPoint(Vector3.right * length);
        return Vector3.Distance(zero, dest);
    }
    
    public static void SetRect(this RectTransform rectTransform, float x, float y, float width, float height)
    {
        // The offsets from the anchors are written as left = x, bottom = -height, right = width
        // and top = y.
        rectTransform.offsetMin = new Vector2(x, -height);
        rectTransform.offsetMax = new Vector2(width, y);
    }

    public static void SetAnchors(this RectTransform rectTransform, float minX, float minY, float maxX, float maxY)
    {
        rectTransform.anchorMin = new Vector2(minX, minY);
        rectTransform.anchorMax = new Vector2(maxX, maxY);
    }

    public static float x(this RectTransform rectTransform)
    {
        return rectTransform.anchoredPosition.x;
    }

    public static float y(this RectTransform rectTransform)
    {
        return rectTransform.anchoredPosition.y;
    }

    /// <summary>
    /// Each setter rebuilds the Vector2 from the new value and the current other component, because
    /// a struct property cannot be changed one field at a time.
    /// </summary>
    public static void x(this RectTransform rectTransform, float value)
    {
        rectTransform.anchoredPosition = new Vector2(value, y(rectTransform));
    }

    public static void y(this RectTransform rectTransform, float value)
    {
        rectTransform.anchoredPosition = new Vector2(x(rectTransform), value);
    }

    /// <summary>
    /// sizeDelta equals the real width and height only when the anchors coincide, as after
    /// SetPivotAndAnchors.
    /// </summary>
    public static float width(this RectTransform rectTransform)
    {
        return rectTransform.sizeDelta.x;
    }

    public static float height(this RectTransform rectTransform)
    {
        return rectTransform.sizeDelta.y;
    }

    public static void width(this RectTransform rectTransform, float value)
    {
        rectTransform.sizeDelta = new Vector2(value, height(rectTransform));
    }

    public static void height(this RectTransform rectTransform, float value)
    {
        rectTransform.sizeDelta = new Vector2(width(rectTransform), value);
    }

    /// <summary>
    /// left writes anchoredPosition.x and right writes sizeDelta.x, both through the setters above.
    /// </summary>
    public static void left(this RectTransform rectTransform, float value)
    {
        x(rectTransform, value);
    }

    public static void right(this RectTransform rectTransform, float value)
    {
        width(rectTransform, value);
    }

    /// <summary>
    /// With pivot and both anchors on one normalized point such as (0.5,0.5), anchoredPosition
    /// becomes the pivot's offset from that same point in the parent.
    /// </summary>
    public static void SetPivotAndAnchors(this RectTransform rectTransform, Vector2 vec2)
    {
        rectTransform.pivot = vec2;
        rectTransform.anchorMin = vec2;
        rectTransform.anchorMax = vec2;
    }
    

    public static void SetColor(this Button button, Color color)
    {
        button.image.color = color;
    }
}
