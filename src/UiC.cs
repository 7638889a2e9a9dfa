using UnityEngine;

/// <summary>
/// Base class that all UI controllers should derive from.
/// A CanvasGroup component is required to inherit the state of the parent's alpha.
/// A RectTransform is required for enabling editor gizmos.
/// </summary>
[RequireComponent (typeof(RectTransform))]
[RequireComponent(typeof(CanvasGroup))]
public class UiC : MonoBehaviour {

	/// <summary>
	/// game is 0, so an unset eState, including _state before construction assigns it, reads as
	/// game.
	/// </summary>
	public enum eState {
		idle			= 1,
		settingsPlayers = 2,
		settingsMap		= 3,
		game			= 0,
		gameEnd			= 4,
    }

    [HideInInspector]
	private eState _state;
    public eState state { get { return _state; } }

    [HideInInspector]
    public Canvas canvas;

    [HideInInspector]
    public bool isActive;

    /// <summary>
    /// Initializes a new instance of the <see cref="UiC"/> class.
    /// </summary>
    /// <param name="state">Screen state, so the ScreenManager will know to transition properly.</param>
    public UiC(eState state)
	{        
		_state = state;
	}

    /// <summary>
    /// Called by the ui manager by default.
    /// Sets the screen as a child of the main canvas.
    /// </summary>
	public virtual void Init()
	{
        // The direct parent must exist and should hold the Canvas. With no parent this throws, and
        // with a parent lacking a Canvas the field stays null.
        canvas = transform.parent.gameObject.GetComponent<Canvas>();
        ((RectTransform)gameObject.transform).anchoredPosition = Vector2.zero;        
    }

    /// <summary>
    /// Enter or show the object.
    /// </summary>
	public virtual void Enter()
	{
		// Activation goes through UiManager rather than SetActive directly, and Exit mirrors it.
		UiManager.SetUiGameObjectActive(gameObject, true);
        isActive = true;
        // force call CmpTranslate to match new enter position
        CmpTranslate[] cmpList = gameObject.GetComponentsInChildren<CmpTranslate>();
        foreach (CmpTranslate cmp in cmpList)
        {
            // GetComponentsInChildren skips inactive objects by default, so this runs after the
            // screen is activated, letting every CmpTranslate snap to its enter position.
            cmp.Check(true, true);
        }
    }

    /// <summary>
    /// Exit/hide the object.
    /// </summary>
	public virtual void Exit()
	{
        UiManager.SetUiGameObjectActive(gameObject, false);
        isActive = false;
    }

    /// <summary>
    /// UNITY FUNCTION
    /// </summary>
    virtual protected void Update() { }

    /// <summary>
    /// Gets a component out of a child game object
    /// </summary>
    /// <example>
    /// var text = Get<TextMeshProUGUI>("Spot_Text");
    /// </example>
    public T Get<T>(string path)
    {
        return Get<T>(gameObject, path);
    }

    public static T Get<T>(GameObject go, string path)
    {
        // The path is relative to this object and uses slash-separated child names. A missing path
        // or component returns default(T), which is null for component types.
        Transform trans = go.transform.Find(path);
        if (trans != null)
        {
            if (trans.GetComponent<T>() != null)
            {
                return trans.GetComponent<T>();

            }
            Debug.Log("Get<T>: the path '"+path+"' does not contain a component of "+typeof(T).Name);
        }
        return default(T);
    }

    /// <summary>
    /// UNITY FUNCTION
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            return;
        }
    }

    private void DrawGizmos(bool isSelected)
    {
        Gizmos.color = Color.cyan;

        //bounding box
        if (!isSelected)
            Gizmos.DrawCube(transform.position, Vector3.one * 24);

        if(canDraw)
        {
            //get bounding box
            Vector2 size = GetSize();

            //draw wire cube encapsulating transform 
            Gizmos.DrawWireCube(transform.position, new Vector3(size.x, size.y));

            //text at top left
            Vector2 textOffset = new Vector2(0f, 64f);
            // This is the top-left corner of the canvas box.
            Vector3 textPos = transform.position + new Vector3(size.x * -0.5f, size.y * 0.5f);
            // This lifts the label 48 units above the corner: 32 from half the offset plus 16 from
            // a quarter.
            Vector3 textPosOffset = textPos + new Vector3(textOffset.x, textOffset.y / 2f)
                                            + Vector3.up * textOffset.y / 4f;

            string columnB = "CC#";

            ToolsGizmo.Text(textPosOffset, columnB +" "+ state.ToString(), false, Color.cyan);

            DrawRuler(Color.cyan, eRulerDir.top, 180f, isSelected);
            DrawRuler(Color.cyan, eRulerDir.bottom, 180f, isSelected);
        }

    }

    public enum eRulerDir
    {
        top, bottom,
    }

    private void DrawRuler(Color color, eRulerDir dir, float offset, bool isSelected)
    {
        //ruler to mark important y offset values
        Vector2 size = GetSize();

        // The offset is given against a 720-unit reference height and scaled to the canvas. An
        // offset of 180 on a canvas 1080 high becomes 270.
        offset = offset / 720f * size.y;
        if(dir == eRulerDir.top)
        {            
            // The top ruler sits offset units down from the top edge, and the bottom ruler sits
            // offset units up from the bottom edge.
            Vector3 A = transform.position + new Vector3(-size.x / 2f, size.y / 2f) + transform.up * -offset;
            Vector3 B = transform.position + new Vector3(size.x / 2f, size.y / 2f) + transform.up * -offset;
            Gizmos.color = color;
            DrawRuler(A,B);
        }
        else if(dir == eRulerDir.bottom)
        {
            Vector3 A = transform.position + new Vector3(-size.x / 2f, -size.y / 2f) + transform.up * offset;
            Vector3 B = transform.position + new Vector3(size.x / 2f, -size.y / 2f) + transform.up * offset;
            Gizmos.color = color;
            DrawRuler(A, B);
        }
    }

    private void DrawRuler(Vector3 A, Vector3 B)
    {
        Gizmos.DrawLine(A, B);
    }

    private Vector2 GetSize()
    {
        //get parent canvas scale
        if (gameObject.transform.parent != null)
        {
            //if has canvas
            GameObject parent = gameObject.transform.parent.gameObject;
            if(parent.GetComponent<Canvas>() != null)
            {
                Canvas canvas = parent.GetComponent<Canvas>();
                // The size is the canvas sizeDelta scaled by the x scale only. A 1920x1080 canvas
                // at scale 0.5 gives 960x540 world units.
                float scale = ((RectTransform)canvas.transform).localScale.x;
                Vector2 size = ((RectTransform)canvas.transform).sizeDelta * scale;
                return size;
            }
        }

        // With no canvas directly above, a 64x64 placeholder size is used.
        return Vector2.one * 64f;
    }

    /// <summary>
    /// This is true only when the direct parent carries a Canvas, the same condition GetSize uses
    /// for a real size.
    /// </summary>
    public bool canDraw
    {
        get
        {
            if (gameObject.transform.parent != null)
            {
                //if has canvas
                GameObject parent = gameObject.transform.parent.gameObject;
                if (parent.GetComponent<Canvas>() != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
