/*
 * Draws a pulsing glow behind a hovered UI element, and optionally behind a second element, by
 * copying each Image or RawImage under it onto a shared glow material. Set or Update drives Format
 * once per glow. Format rebuilds one empty child per Graphic only when the target changes or the
 * cache is cleared, and it lays out and colours those copies on every call. A text target also
 * gets a white fill and an outline, which are undone when the target goes away. Enter and Exit
 * destroy the copies and drop both targets, then show or hide the containers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class HoverGlow
{
    Graphic target;
    /// <summary>
    /// Holds the target that the container's children were last built for; when it is null or
    /// differs from target, Format rebuilds them.
    /// </summary>
    Graphic targetCached;
    GameObject gameObjectContainer;
    /// <summary>
    /// The text that currently has the hover colour and outline, kept with its original colour so
    /// the colour can be put back.
    /// </summary>
    TextMeshProUGUI targetFont;
    Color origTargetFontColor;

    /// <summary>
    /// The extra fields run a second, independent glow through the same Format code.
    /// </summary>
    Graphic extraTarget;
    Graphic extraTargetCached;
    GameObject extraGameObjectContainer;

    /// <summary>
    /// Static, so every instance shares one colour, and its alpha is overwritten on each Format
    /// call.
    /// </summary>
    static Color glowColor = Color.white;
    /// <summary>
    /// Loaded lazily and shared by all instances, so setting its colour pulses every glow at once.
    /// </summary>
    static Material _material;
    Material material
    {
        get 
        {
            if (_material == null)
            {
                _material = Resources.Load<Material>("hoverGlow");
            }
            return _material;
        }
    }
    /// <summary>
    /// Passing true drops both caches, which forces the children to be rebuilt, for example after
    /// the number of graphics under a target changes.
    /// </summary>
    public void Update(bool isClearCache = false)
    {
        if (isClearCache == true)
        {
            targetCached = null;
            extraTargetCached = null;
        }
        Format(false);
        Format(true);
    }
    public void Set(Graphic item, Graphic extraItem = null)
    {
        target = item;
        extraTarget = extraItem;
        Format(false);
        Format(true);
    }
    public void Enter()
    {
        // Clear nulls both targets, so glow only comes back after a later Set.
        Clear();
        if (gameObjectContainer != null) gameObjectContainer.SetActive(true);
        if (extraGameObjectContainer != null) extraGameObjectContainer.SetActive(true);
    }
    public void Exit()
    {
        Clear();
        if (gameObjectContainer != null) gameObjectContainer.SetActive(false);
        if (extraGameObjectContainer != null) extraGameObjectContainer.SetActive(false);
    }
	public void Clear()
    {
        target = null;
        targetCached = null;
        ClearContainer(gameObjectContainer);

        extraTarget = null;
        extraTargetCached = null;
        ClearContainer(extraGameObjectContainer);
    }
    /// <summary>
    /// Children are collected first because DestroyImmediate removes them at once, and destroying
    /// inside the childCount loop would skip every other child.
    /// </summary>
    void ClearContainer(GameObject container)
    {
        if (container == null) return;

        List<GameObject> bin = new List<GameObject>();
        for (int i = 0; i < container.transform.childCount; i++)
        {
            bin.Add(container.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < bin.Count; i++)
        {
            GameObject.DestroyImmediate(bin[i]);
        }
    }

    void Format(bool isExtraGlow)
    {
        // Runs only in play mode and only while a UIManager exists, because the container name
        // reads its state.
        if (false == Application.isPlaying) return;
        if (UIManager.current == null) return;

        // These locals shadow the fields, so new references are written back to the fields
        // explicitly below.
        Graphic target = isExtraGlow ? extraTarget : this.target;
        Graphic targetCached = isExtraGlow ? extraTargetCached : this.targetCached;
        GameObject gameObjectContainer = isExtraGlow ? extraGameObjectContainer : this.gameObjectContainer;


        if (target == null)
        {
            // With no target the glow is hidden, and for the main glow any text styling is
            // restored.
            if (gameObjectContainer != null && gameObjectContainer.activeSelf == true) gameObjectContainer.SetActive(false);

            if (isExtraGlow == false && this.targetFont != null)
            {
                this.targetFont.color = this.origTargetFontColor;
                this.targetFont.SetFontOutline(0, this.targetFont.outlineColor);
                this.targetFont = null;
            }
        }
        else
        {
            // By default this includes the target's own Graphic and only the children that are
            // active.
            Graphic[] levels = target.GetComponentsInChildren<Graphic>();
            

            if (target.gameObject.activeSelf == false) return;

            // Children are rebuilt only here, one empty object per graphic level; layout below
            // reuses them on later calls.
            if (target != targetCached || targetCached == null)
            {
                targetCached = target;
                if (isExtraGlow == true)
                {
                    this.extraTargetCached = targetCached;
                }
                else
                {
                    this.targetCached = targetCached;
                }

                if (gameObjectContainer == null) 
                {
                    gameObjectContainer = new GameObject("container");

                    if (isExtraGlow == true)
                    {
                        this.extraGameObjectContainer = gameObjectContainer;
                    }
                    else
                    {
                        this.gameObjectContainer = gameObjectContainer;
                    }
                }
                if (gameObjectContainer.activeSelf == false) gameObjectContainer.SetActive(true);
                gameObjectContainer.name = "____"+target.name+"@"+UIManager.current.state.ToString()+"_"+levels.Length+"x "+(isExtraGlow == true ? "ExtraGlow" : "NormalGlow");

                ClearContainer(gameObjectContainer);

                for (int i = 0; i < levels.Length; i++)
                {
                    GameObject child = new GameObject("child"+i+"__"+target.name+"_"+levels[i].name);
                    child.transform.parent = gameObjectContainer.transform;
                    child.transform.localScale = Vector3.one;
                    child.transform.localEulerAngles = Vector3.zero;
                    child.transform.localPosition = Vector3.zero;
                }

                // Only the main glow styles text. A previous text target is restored before the
                // new one saves its colour and gets a white fill and outline; Rebuild applies the
                // change right away.
                if (isExtraGlow == false && this.targetFont != target)
                {
                    if (this.targetFont != null)
                    {
                        this.targetFont.color = this.origTargetFontColor;
                        this.targetFont.SetFontOutline(0, this.targetFont.outlineColor);
                        this.targetFont = null;
                    }

                    this.targetFont = target as TextMeshProUGUI;
                    if (this.targetFont != null)
                    {
                        this.origTargetFontColor = this.targetFont.color;
                        this.targetFont.color = Color.white;
                        this.targetFont.SetFontOutline(0.5f, ToolsColor.HexToColor_24bit("4e79b5ff"));
                        this.targetFont.Rebuild(CanvasUpdate.PreRender);
                    }
                }
            }

            // If the number of levels no longer matches the children, layout is skipped until the
            // cache is cleared and the children are rebuilt.
            if (levels.Length == gameObjectContainer.transform.childCount)
            {
                // The target's scale and rotation are set to identity while the child rects are
                // measured, then reapplied to both the target and the container after the loop.
                Vector3 origTargetScale = new Vector3(target.transform.localScale.x, target.transform.localScale.y, target.transform.localScale.z);
                Vector3 origTargetEulerAngles = new Vector3(target.transform.localEulerAngles.x, target.transform.localEulerAngles.y, target.transform.localEulerAngles.z);
                target.transform.localScale = Vector3.one;
                target.transform.localEulerAngles = Vector3.zero;

                gameObjectContainer.transform.parent = target.transform.parent;
                gameObjectContainer.transform.localPosition = target.transform.localPosition;
                gameObjectContainer.transform.localScale = Vector3.one;
                gameObjectContainer.transform.localEulerAngles = Vector3.zero;
                // Places the container just before the target so it draws behind it; for example,
                // target index 3 gives index 2, and index 0 stays 0.
                gameObjectContainer.transform.SetSiblingIndex(Mathf.Max(0, target.transform.GetSiblingIndex() - 1));

                for (int i = 0; i < levels.Length; i++)
                {
                    GameObject go = gameObjectContainer.transform.GetChild(i).gameObject;
                    Graphic component = null;

                    if (levels[i].isActiveAndEnabled == false) continue;
                    // Inactive graphics are skipped, and so are masks and masked children.
                    if (levels[i].GetComponent<Mask>() != null || levels[i].transform.parent.GetComponent<Mask>() != null) continue;

                    // Sprites named "white" get no copy. A new Image copies the sprite and its
                    // settings only when first added; otherwise the existing copy, possibly null,
                    // is reused.
                    if (levels[i] as Image)
                    {
                        Image image = levels[i] as Image;
                        if (image.sprite != null && image.sprite.name != "white")
                        {
                            Image newImage;
                            if (levels[i].transform.localScale.magnitude > 0 && AddElement<Image>(go, levels[i], out newImage))
                            {
                                component = newImage;
                                ((Image)component).sprite = image.sprite;
                                ((Image)component).material = material;
                                ((Image)component).type = image.type;
                                ((Image)component).preserveAspect = image.preserveAspect;
                            }
                            else
                            {
                                component = go.GetComponent<Image>();
                            }
                        }
                        else
                        {
                            component = go.GetComponent<Image>();
                        }
                    }
                    else if (levels[i] as RawImage)
                    {
                        RawImage rawImage = levels[i] as RawImage;
                        RawImage newRawImage;
                        if (rawImage.texture != null && AddElement<RawImage>(go, levels[i], out newRawImage))
                        {
                            component = newRawImage;
                            ((RawImage)component).texture = rawImage.texture;
                            ((RawImage)component).material = material;
                        }
                        else
                        {
                            component = go.GetComponent<RawImage>();
                        }
                    }

                    if (component != null)
                    {
                        // Turning off raycasts keeps the glow from taking pointer events meant for
                        // the element.
                        component.raycastTarget = false;

                        float expandSize = 4.0f;

                        Rect shapeRect = levels[i].rectTransform.TransformRectTransform();
                        // X grows by 4 on each side, so a width of 100 becomes 108. The y edges
                        // move with the opposite sign, which enlarges the rect only if its height
                        // is negative, that is, if its y axis runs downward.
                        shapeRect.xMin -= expandSize;
                        shapeRect.xMax += expandSize;
                        shapeRect.yMin += expandSize;
                        shapeRect.yMax -= expandSize;
                        // Shifts the centre by the size times the pivot, with y negated, before
                        // mapping the rect back into the copy's space.
                        shapeRect.center += Vector2.Scale(shapeRect.size, new Vector2(levels[i].rectTransform.pivot.x, -levels[i].rectTransform.pivot.y));

                        component.rectTransform.InverseTransformRectTransform(shapeRect);

                        component.rectTransform.pivot = levels[i].rectTransform.pivot;

                        // Copying alpha and active state makes the copy follow the original's
                        // fades and visibility.
                        component.canvasRenderer.SetAlpha(levels[i].canvasRenderer.GetAlpha());
                        if (levels[i].gameObject.activeInHierarchy != component.gameObject.activeSelf)
                        {
                            component.gameObject.SetActive(levels[i].gameObject.activeInHierarchy);
                        }
                    }
                }

                target.transform.localScale = origTargetScale;
                target.transform.localEulerAngles = origTargetEulerAngles;
                gameObjectContainer.transform.localScale = origTargetScale;
                gameObjectContainer.transform.localEulerAngles = origTargetEulerAngles;
                gameObjectContainer.transform.localPosition = target.transform.localPosition;

                if (gameObjectContainer.activeSelf != target.gameObject.activeInHierarchy)
                {
                    gameObjectContainer.SetActive(target.gameObject.activeInHierarchy);
                }

                // Maps the sine into 0..1 if GetSin returns -1..1, giving alpha from 0 to 0.8.
                float size = (HoverSelectable.GetSin(1f, 5f) + 1) / 2f;
                glowColor.a = size * 0.8f;
                this.material.color = glowColor;
            }
        }
    }
    /// <summary>
    /// Adds a T only when go lacks one and the graphic is a T, and then returns true. Otherwise it
    /// returns go's existing T, which may be null, and false.
    /// </summary>
    bool AddElement<T>(GameObject go, Graphic graphic, out T component) where T : Graphic
    {
        if (go.GetComponent<T>() == null && graphic as T != null)
        {
            component = go.AddComponent<T>();    
            return true;
        }

        component = go.GetComponent<T>();
        return false;
    }
}
