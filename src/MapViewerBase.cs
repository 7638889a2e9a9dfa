/*
 * Base behaviour for a map card that flips vertically in and out of view. Awake looks up the child
 * parts and routes clicks to the subclass's MapPressed. SetInfo records whether this card is
 * current and loads the pack thumbnail; Animate then brings a current card to center or sends
 * another one a quarter screen away and hides it, tweened or at once, also setting the background
 * color.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public abstract class MapViewerBase : MonoBehaviour
{
    private  CanvasGroup canvasGroup;
    private  Transform flipContainer;

    private TextMeshProUGUI txtName;
    public UnityEngine.UI.RawImage mapImage;
    protected UnityEngine.UI.Image mapShadow;

    public DataTypes.Packs mapPack { get; protected set; }
    public bool IsCurrentMap { get; protected set; }

    private Tweener moveTween;
    private Tweener rotTween;

    private UnityEngine.UI.Button btn;

    public UnityEngine.UI.Image imageFlipContainerHack;

    protected virtual void Awake () 
    {
        canvasGroup = BaseCore.Get<CanvasGroup>(gameObject, "MapContainer");
        flipContainer = BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer");
        mapImage      = BaseCore.Get<UnityEngine.UI.RawImage>(gameObject, "MapContainer/flipContainer/mapImage");
        mapShadow = BaseCore.Get<UnityEngine.UI.Image>(gameObject, "MapContainer/mapShadow");

        btn = GetComponent<UnityEngine.UI.Button>();
        btn.onClick.AddListener (MapPressed);
        imageFlipContainerHack = flipContainer.GetComponent<UnityEngine.UI.Image>();
    }

    public string mapName 
    {
        get 
        {
            if (txtName == null) {GetTxtName();}
            return txtName.text;
        }
        protected set 
        {
            if (txtName == null) {GetTxtName();}
            txtName.text = value;
        }
    }

    // retrieved when first needed rather than during Awake.
    private void GetTxtName () 
    {
        txtName  = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/txtName");
        TranslationComponent t = txtName.GetComponent<TranslationComponent>();
        // Any TranslationComponent on the label is destroyed before the name is used, so the label
        // only shows what mapName assigns.
        if (t != null) {Destroy(t);}
    }

    public virtual void SetInfo (DataTypes.Packs map, bool current)
    {
        IsCurrentMap = current;
        // IsCurrentMap is updated even when the pack is unchanged; only the thumbnail reload is
        // skipped. A null pack keeps the previous texture.
        if (mapPack == map) {return;}

        mapPack = map;
        if (map != null)
        {
            mapImage.texture = Assets.Get<Texture2D>("textureThumbnail_"+map.id);
        }
    }

    public virtual void Animate (bool down, bool transition)
    {
        // Running move and rotate tweens are killed first so a new flip does not compete with one
        // still running.
        if (moveTween != null)  { moveTween.Kill(); }
        if (rotTween != null)   { rotTween.Kill();  }

        if (IsCurrentMap)
        {
            btn.interactable = true;
            gameObject.SetActive(true);
            if (transition)
            {
                if (down)
                {
                    // The incoming card starts a quarter screen away on its entry side, below
                    // center when down is true, e.g. -270 for a 1080-unit height; a card already
                    // on that side keeps its position.
                    if (transform.localPosition.y > 0f) {transform.localPosition = Vector3.up * -UIManager.height * 0.25f;}
                }
                else
                {
                    if (transform.localPosition.y < 0f) {transform.localPosition = Vector3.up * UIManager.height * 0.25f;}
                }
                
                moveTween = transform.DOLocalMoveY(0f, Data.ani.mapFlip.duration, true).SetCurve(Data.ani.mapFlip, "y", 0f, true);
                // The flip starts rotated -90 degrees on X when moving down, +90 otherwise, and
                // turns back to flat.
                flipContainer.localRotation = Quaternion.Euler(Vector3.right * 90f * (down ? -1f : 1f));
                rotTween = flipContainer.DOLocalRotate(Vector3.zero, Data.ani.mapFlip.duration, RotateMode.Fast).SetCurve(Data.ani.mapFlip, "rot", 0f, true);
                
        
                canvasGroup.DOKill();
                canvasGroup.alpha = 0f;
                canvasGroup.DOFade(1f, Data.ani.mapFlip.duration).SetCurve(Data.ani.mapFlip, "alpha", 0f, true);

                // Background tweens to the pack's color, or the classic pack's when no pack is
                // set.
                UIManager.background.SetBgColor(mapPack == null ? Data.packs.classic.bgColor : mapPack.bgColor, Data.ani.mapFlip.duration);
            }
            else
            {
                canvasGroup.DOKill();
                transform.localPosition = Vector3.zero;
                flipContainer.localRotation = Quaternion.identity;
                canvasGroup.alpha = 1f;
                UIManager.background.SetBgColor(mapPack == null ? Data.packs.classic.bgColor : mapPack.bgColor, 0f);
            }
        }
        else
        {
            if (transition)
            {
                canvasGroup.DOKill();
                // The outgoing card moves the other way, up a quarter screen when down is true,
                // and rotates to +90 so it folds away opposite the incoming card.
                moveTween = transform.DOLocalMoveY(UIManager.height * (down ? 0.25f : -0.25f), Data.ani.mapFlip.duration, true).SetCurve(Data.ani.mapFlip, "y");
                rotTween = flipContainer.DOLocalRotate(Vector3.right * 90f * (down ? 1f : -1f), Data.ani.mapFlip.duration, RotateMode.Fast).SetCurve(Data.ani.mapFlip, "rot");
                canvasGroup.alpha = 1f;
                canvasGroup.DOFade(0f, Data.ani.mapFlip.duration).SetCurve(Data.ani.mapFlip, "alpha").OnComplete(delegate ()
                {
                    // Deactivates only if the card did not become current again while fading, so a
                    // quick reverse flip is not hidden.
                    if (!IsCurrentMap) {gameObject.SetActive(false);}
                });
                btn.interactable = false;
            }
            else
            {
                // Without a transition the card is parked above center, fully transparent, and
                // disabled at once.
                transform.localPosition = Vector3.up * UIManager.height * 0.25f;
                flipContainer.localRotation = Quaternion.identity;
                canvasGroup.alpha = 0f;
                gameObject.SetActive(false);
                btn.interactable = false;
            }
        }
    }

    protected abstract void Update();
    public abstract void MapPressed ();
}
