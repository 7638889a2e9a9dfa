/*
 * Button that builds a HoverSelectable for itself in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverButton : Button
{

    public HoverSelectable hover;
    
    protected override void Awake()
    {
        base.Awake();
        hover = new HoverSelectable(this);
    }
}
