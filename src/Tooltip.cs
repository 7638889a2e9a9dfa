/*
 * Help icon that turns into a clickable button, opens the shared tooltip overlay with itself as
 * the argument and shows an active sprite until OnCloseToolTip restores the normal or light
 * sprite. In the scene view it draws a label and icon only when an orthographic camera is zoomed
 * in close.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public bool useLightIcon;
    public OverlayTooltip.eEdge eEdge;
    /// <summary>
    /// Static sprites are loaded once by the first tooltip and shared by every instance.
    /// </summary>
    static Sprite sprNormal;
    static Sprite sprLight;
    static Sprite sprActive;

    HoverButton btn;
    Image img;
    public string id = string.Empty;
    public RectTransform target;
    [HideInInspector]
    public RectTransform parent;

    private void Start()
    {
        if (sprNormal == null)
        {
            sprNormal = Assets.Get<Sprite>("icon_tooltip_off");
            sprLight = Assets.Get<Sprite>("icon_tooltip_light");
            sprActive = Assets.Get<Sprite>("icon_tooltip_on");
        }

        //hitArea
        GameObject goHit = new GameObject("hitArea");
        goHit.transform.SetParent(gameObject.transform);
        goHit.transform.localPosition = Vector3.zero;
        goHit.transform.localScale = new Vector3(1.25f,1.25f,1);
        Image imgHit = goHit.AddComponent<Image>();
        imgHit.sprite = Assets.Get<Sprite>("white");
        imgHit.color = Color.clear;

        img = GetComponent<Image>();
        // The Image and HoverButton are added if missing, so the component works on a bare object.
        if (img == null)
        {
            img = gameObject.AddComponent<Image>();
        }
        img.sprite = (useLightIcon)? sprLight:sprNormal;
        // Native size is applied before aspect preservation, so the icon keeps its sprite's size
        // and shape.
        img.SetNativeSize();
        img.preserveAspect = true;

        btn = GetComponent<HoverButton>();
        if (btn == null)
        {
            btn = gameObject.AddComponent<HoverButton>();
        }
        btn.targetGraphic = img;
        btn.onClick.AddListener(OnClickToolip);
        // Cached so the overlay can read the icon's parent.
        parent = this.transform.parent as RectTransform;
    }

    void OnClickToolip()
    {
        UIManager.overlay.tooltip.Open(this);
        Data.audio.sfx_UiClickHelp.Play();
        // Stays active until the overlay calls OnCloseToolTip.
        img.sprite = sprActive;
    }

    public void OnCloseToolTip()
    {
        img.sprite = (useLightIcon)? sprLight:sprNormal;
    }

    private void OnDrawGizmos()
    {
        if (IsCloseZoom)
        {
            var pos = this.transform.position;
            Gizmos.color = Color.yellow;
            ToolsGizmo.Text(pos + Vector3.up * 8, ".....Tip:" , false, Gizmos.color);
            Gizmos.DrawIcon(pos, "gizmo_icon_info", false);
        }
    }

    public static bool IsCloseZoom
    {
        get {
            // Close zoom means the orthographic view is at most 1800 units tall, e.g.
            // orthographicSize 900 gives 1800 and counts as close.
            float zoomLevel = 1800;
            bool useOrtho = Camera.current != null && Camera.current.orthographic;
            if (useOrtho)
            {   
                return Camera.current.orthographicSize * 2 <= zoomLevel;
            }
            // Perspective cameras or no current camera never count as close.
            return false;
        }
    }
}
