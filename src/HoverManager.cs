/*
 * Keeps keyboard and gamepad focus on the Selectables of one BaseScreen by steering Unity's
 * EventSystem selection and keeping a history of focused items. Each frame Update first repairs
 * the selection: it restores the last active item when the selection is lost or inactive, or
 * adopts a selection made elsewhere. It then updates the current HoverSelectable and the glow, and
 * finally eases a ScrollRect's content toward the scroll item. The SetFocus overloads write both
 * the EventSystem selection and the history that selectableLastActive reads back. Screen-distance
 * helpers, a GUI rect placer and editor gizmos use the main camera for their conversions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverManager
{

    #region PUBLIC
    /// <summary>
    /// Static, so pausing stops Update_Scroll in every HoverManager instance at once.
    /// </summary>
    public static bool autoScrollPaused = false;
    #endregion



    #region PRIVATE FIELDS
    private BaseScreen ui;

    /// <summary>
    /// Entries whose selectedGraphic gets a yellow marker in OnDrawGizmos while it is activeSelf.
    /// </summary>
    private List<HoverSelectable> listHovers = new List<HoverSelectable>();
    /// <summary>
    /// Chains built by Find; OnDrawGizmos joins consecutive entries of each chain with green lines.
    /// </summary>
    private List<List<Selectable>> listX = new List<List<Selectable>>();
    /// <summary>
    /// Same chain shape as listX, drawn with red lines.
    /// </summary>
    private List<List<Selectable>> listY = new List<List<Selectable>>();


    private List<HoverFreezeLayer> freezeLayers = new List<HoverFreezeLayer>();

    public HoverSelectable currentSelected;
    public HoverGlow glow;

    private UnityEngine.UI.ScrollRect scrollRect;
    private UnityEngine.UI.Selectable scrollItem;
    #endregion



    #region PUBLIC METHODS

    public HoverManager(BaseScreen ui)
    {
        this.ui = ui;
        this.glow = new HoverGlow();
    }
    /// <summary>
    /// Reset all buttons in game object
    /// </summary>
    public static void ResetForGameObject(GameObject gameObject)
    {
        // GetComponentsInChildren without includeInactive skips components on inactive objects, so
        // their hovers are not reset.
        HoverButton[] hoverButtons = gameObject.GetComponentsInChildren<HoverButton>();
        foreach (var c in hoverButtons)
            c.hover.Reset();
        HoverToggle[] hoverToggles = gameObject.GetComponentsInChildren<HoverToggle>();
        foreach (var c in hoverToggles)
            c.hover.Reset();
    }
    /// <summary>
    /// Appends B to the first chain that holds A but not B. If no chain qualifies, including when
    /// every chain with A already holds B, a new chain [A, B] is added, so the same pair can appear
    /// in more than one chain.
    /// </summary>
    private void Find(List<List<Selectable>> list, Selectable A, Selectable B)
    {
        foreach (var l in list)
        {
            bool hasA = false;
            bool hasB = false;
            foreach (var c in l)
            {
                if (c == A)
                    hasA = true;
                else
                if (c == B)
                    hasB = true;
            }

            if (hasA && !hasB)
            {
                l.Add(B);
                return;
            }
        }
        list.Add(new List<Selectable> { A, B });
    }
    public void Enter()
    {
    }

    public void Exit()
    {
    }

    /// <summary>
    /// Focus repair runs before the selected item and the glow update, and scrolling runs last in
    /// the frame.
    /// </summary>
    public void Update()
    {
        Update_Focus();
        if (currentSelected != null)
        {
            currentSelected.Update();
        }
        glow.Update(false);
        Update_Scroll();
    }

    #region FREEZE LAYERS

    public void EnableFreeze(string key)
    {
    }
    /// <summary>
    /// Get current amount of freeze layers
    /// </summary>
    public int CountFreezeLayers => freezeLayers.Count;

    public void DisableFreezeAll()
    {
    }

    public void DisableFreeze(string key)
    {
    }
    #endregion

    #endregion



    #region PRIVATE METHODS
    /// <summary>
    /// Builds a tree prefix, for example count 3 gives "└ ─ ─ " and count 0 gives an empty string.
    /// </summary>
    private string GetDebugBranchString(int count)
    {
        string res = string.Empty;
        for (int i = 0; i < count; i++)
            res += i == 0 ? "└ " : "─ ";
        return res;
    }

    /// <summary>
    /// Picks the first active Selectable in hierarchy order whose navigation is not None. It does
    /// not check enabled; the overload it calls re-enables the item before selecting it.
    /// </summary>
    public void SetFocus()
    {
        if (!ui.isActive)
            return;

        //Find in active element
        Selectable[] items = ui.gameObject.GetComponentsInChildren<Selectable>();
        foreach (var c in items)
        {
            if (c.gameObject.activeInHierarchy)
            {
                // okay this one
                if (c.navigation.mode != Navigation.Mode.None)
                {
                    SetFocus(c, true);
                    return;
                }
            }
        }

    }
    public void SetFocus(HoverSelectable item)
    {
        if (item == null || !ui.isActive)
            return;
        // The item's canTriggerAutoscroll flag decides whether SetScroll is called.
        SetFocus(item.selectable, item.canTriggerAutoscroll);
    }
    public void SetFocus(Selectable item, bool setScroll = true)
    {
        if (item == null || !ui.isActive)
            return;

        //Fix multiple selectable
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != item.gameObject)
        {
            item.enabled = true;
             EventSystem.current.SetSelectedGameObject(item.gameObject);
        }

        // Recorded even when the EventSystem did not change; the setter ignores it when it already
        // is the newest active entry.
        selectableLastActive = item;
        if (setScroll)
            SetScroll(item);

    }
    /// <summary>
    /// Re set selectable
    /// </summary>
    public void ClearFocus()
    {
        if (currentSelected != null)
        {
            // Only tells the HoverSelectable to drop focus; currentSelected stays assigned and the
            // EventSystem selection is untouched.
            currentSelected.SetFocus(false, false);
        }
    }
    private void Update_Focus()
    {
        // Directional input with no live selection restores the last active item without
        // scrolling. Each branch returns, so at most one correction happens per frame.
        if (Mathf.Abs(Input.GetAxis("Horizontal")) > 0 ||
            Mathf.Abs(Input.GetAxis("Vertical")) > 0 ||
            Input.GetKeyDown(KeyCode.LeftArrow) || 
            Input.GetKeyDown(KeyCode.RightArrow) || 
            Input.GetKeyDown(KeyCode.UpArrow) || 
            Input.GetKeyDown(KeyCode.DownArrow)
            )
        {
            //Set focus when no item
            bool noAnySelectable = EventSystem.current != null && (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy);
            if (EventSystem.current != null && selectableLastActive != null && noAnySelectable)
            {
                SetFocus(selectableLastActive, false);
                return;
            }
        }

        //Unity boullshit when u dont have control and then u have. It just fix some bugs
        if (EventSystem.current != null &&
            selectableLastActive != null &&
            EventSystem.current.currentSelectedGameObject != null &&
            EventSystem.current.currentSelectedGameObject != selectableLastActive.gameObject &&
            EventSystem.current.currentSelectedGameObject.activeInHierarchy    
            )
        {
            // The EventSystem holds an active object other than the recorded one. Once the
            // manualFocusFix delay has passed, that object is adopted as the last active item
            // without scrolling.
            var component = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            if (component != null)
            {
                if (IsContinue("manualFocusFix"))
                {
                    SetFocus(component, false);
                    return;
                }
            }
        }

        //Choose another if select non-active item
        if(EventSystem.current != null &&
           EventSystem.current.currentSelectedGameObject != null &&
           !EventSystem.current.currentSelectedGameObject.activeInHierarchy &&
           selectableLastActive != null)
        {
            // The selection points at an inactive object. Once the notAvailable delay has passed,
            // focus falls back to the newest history entry that is still active.
            if (IsContinue("notAvailable"))
            {
                Debug.Log("<color=#c9ff6b>Fix HoverManager</color>: Fix inactive gameObject '" + EventSystem.current.currentSelectedGameObject.name);
                SetFocus(selectableLastActive, false);
                return;

            }
        }


    }
    private Dictionary<string, float> timesContinueCheck = new Dictionary<string, float>();
    /// <summary>
    /// Only the first call for a key stores Time.time, and nothing resets it. A key therefore
    /// returns false for tDelay seconds after its first check and true on every call after that.
    /// Example: first check at t=10.0 gives false, t=10.2 gives false, t=10.31 and later give true.
    /// </summary>
    private bool IsContinue(string key, float tDelay = 0.3f)
    {
        if (!timesContinueCheck.ContainsKey(key))
        {
            timesContinueCheck.Add(key, Time.time);
        }

        float timeTick = timesContinueCheck[key];
        var delta = Time.time - timeTick;
        if (delta > tDelay)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Get selectable depends to distance to this point on your screen
    /// </summary>
    /// <param name="posWorld">Position in world</param>
    public UnityEngine.UI.Selectable GetCloseSelectable(Vector3 posWorld)
    {
        return GetCloseSelectable(GetScreenPos(posWorld));
    }
    /// <summary>
    /// Get selectable depends to distance to this point on your screen
    /// </summary>
    /// <param name="posScreen">Position on screen</param>
    public UnityEngine.UI.Selectable GetCloseSelectable(Vector2 posScreen)
    {
        // Candidates must be active, enabled and navigable, and distances are measured in the
        // 1280x720 space of GetScreenPos. OrderBy is stable, so on a tie the earlier item in
        // hierarchy order wins. With no candidate the result is null.
        Selectable[] items = ui.gameObject.GetComponentsInChildren<Selectable>();
        Dictionary<Selectable, float> findings = new Dictionary<Selectable, float>();
        foreach (var c in items)
            if (c.gameObject.activeInHierarchy && c.enabled)
            {
                // okay this one
                if (c.navigation.mode != Navigation.Mode.None)
                {
                    var delta = Vector2.Distance(posScreen, GetScreenPos(c.transform.position));
                    findings.Add(c, delta);
                }
            }
        var findings2 = findings.OrderBy(x => x.Value).ToArray();
        if (findings2.Length > 0)
            return findings2.First().Key;
        return null;
    }
    /// <summary>
    /// Convert world pos to screen pos in gui
    /// </summary>
    public static Vector2 GetScreenPos(Vector3 posWorld)
    {
        Vector3 tt = Camera.main.WorldToViewportPoint(posWorld);
        // Viewport coordinates from 0 to 1 are scaled to a fixed 1280x720 space whatever the real
        // resolution: viewport (0.5, 0.25) becomes (640, 180).
        return new Vector2(tt.x * 1280, tt.y * 720);
    }

    /// <summary>
    /// Focus history, newest last; entries may be null or inactive and are skipped when read.
    /// </summary>
    private List<Selectable> _selectableLast = new List<Selectable>();
    /// <summary>
    /// Last item that were selected
    /// </summary>
    public Selectable selectableLastActive
    {
        get
        {
            // Walks back from the newest entry to the first one that still exists and is active in
            // the hierarchy.
            for (int i = _selectableLast.Count - 1; i >= 0; i--)
            {
                if (_selectableLast[i] != null && _selectableLast[i].gameObject.activeInHierarchy)
                    return _selectableLast[i];
            }
            return null;
        }
        set
        {
            // Compared with the getter's result, not the raw last entry, so an item is appended
            // again once newer entries went inactive. Entries are only ever added.
            if (selectableLastActive != value)
            {
                _selectableLast.Add(value);
            }
        }
    }
    /// <summary>
    /// Last item that were selected
    /// </summary>
    public Selectable selectableLast
    {
        get
        {
            // Looks only at the newest entry and returns null when it is null or inactive, without
            // falling back to older entries.
            if (_selectableLast.Count > 0)
            {
                if (_selectableLast.Last() != null && _selectableLast.Last().gameObject.activeInHierarchy)
                    return _selectableLast.Last();
            }
            return null;
        }
    }

    public static bool IsFocused(Selectable item)
    {
        return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == item.gameObject;
    }



    /// <summary>
    /// Returns the top-left corner of a w by h rect centred on a world point and kept inside the
    /// screen. Example: on a 1920x1080 screen, a point at screen (100, 1000) with w=200 and h=100
    /// flips to y=80, shifts to (0, 30), and the clamps leave it there.
    /// </summary>
    private Vector2 GetGuiPos(Vector3 pos, float w, float h)
    {
        Rect screenBox = Camera.main.pixelRect;
        Vector2 camPoint = Camera.main.WorldToScreenPoint(pos);
        // Screen space has its origin at the bottom, so y is flipped to measure from the top.
        camPoint = new Vector2(camPoint.x, screenBox.height - camPoint.y);

        camPoint.x -= w / 2f;
        camPoint.y -= h / 2f;
        camPoint.x = Mathf.Clamp(camPoint.x, 0, screenBox.width - w);
        camPoint.y = Mathf.Clamp(camPoint.y, 0, screenBox.height - h);
        return camPoint;
    }


    #endregion



    #region GIZMOS
    internal void OnDrawGizmos()
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(EventSystem.current.currentSelectedGameObject.transform.position, 2f);
            ToolsGizmo.Text(EventSystem.current.currentSelectedGameObject.transform.position, EventSystem.current.currentSelectedGameObject.name, true, Color.yellow);
        }

        foreach (var c in listHovers)
        {
            if(c.selectedGraphic.gameObject.activeSelf)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(c.selectedGraphic.transform.position, 1.5f);
            }
        }

        Gizmos.color = Color.green;
        foreach (var c in listX)
            for (int i = 0; i < c.Count - 1; i++)
            {
                var p1 = c[i].targetGraphic.gameObject.transform.position;
                var p2 = c[i + 1].targetGraphic.gameObject.transform.position;
                Gizmos.DrawLine(p1, p2);
            }
        Gizmos.color = Color.red;
        foreach (var c in listY)
            for (int i = 0; i < c.Count - 1; i++)
            {
                var p1 = c[i].targetGraphic.gameObject.transform.position;
                var p2 = c[i + 1].targetGraphic.gameObject.transform.position;
                Gizmos.DrawLine(p1, p2);
            }
        
    }
    #endregion


    #region AutoScroll
    public void AddAutoScroll(ScrollRect scrollRect)
    {
    }
    public void SetScroll(Selectable item)
    {
    }
    public void Update_Scroll()
    {
        // Checks activeSelf, not activeInHierarchy, so an item under an inactive parent still
        // drives the scroll.
        if (!autoScrollPaused && this.scrollRect != null && this.scrollItem != null && this.scrollItem.gameObject.activeSelf)
        {
            var anchor = this.scrollRect.content.transform.localPosition;
            // The negated position of the item in the content's local space is the target offset
            // for the content.
            var destination = -this.scrollRect.content.transform.InverseTransformPoint(this.scrollItem.transform.position);
            if(this.scrollRect.horizontal)
            {
                // With pivot.x 0 and width 1000 the range is -750 to -250; with pivot.x 0.5 both
                // bounds are 0, which locks x at 0.
                destination.x = Mathf.Clamp(destination.x,
                    this.scrollRect.content.rect.width * 1.5f * (this.scrollRect.content.pivot.x - 0.5f),
                    this.scrollRect.content.rect.width * 0.5f * (this.scrollRect.content.pivot.x - 0.5f));
            }
            if (this.scrollRect.vertical)
            {
                // With k = height*0.5*(0.5-pivot.y), the range is k to height-k. Height 800 with
                // pivot.y 1 gives -200 to 1000, and pivot.y 0.5 gives 0 to 800.
                destination.y = Mathf.Clamp(destination.y,
                    this.scrollRect.content.rect.height * 0.5f * ((1f - this.scrollRect.content.pivot.y) - 0.5f),
                    (this.scrollRect.content.rect.height) - this.scrollRect.content.rect.height * 0.5f * ((1f - this.scrollRect.content.pivot.y) - 0.5f));
            }
            // Each frame closes 2*deltaTime of the remaining gap, about 3.3% at 60 fps. Disabled
            // axes and z keep their current values.
            var res = new Vector3(
                this.scrollRect.horizontal ? Mathf.Lerp(anchor.x, destination.x, 2f * Time.deltaTime) : anchor.x,
                this.scrollRect.vertical ? Mathf.Lerp(anchor.y, destination.y, 2f * Time.deltaTime) : anchor.y,
            anchor.z);
            this.scrollRect.content.transform.localPosition = res;
        }
    }
    #endregion
}
