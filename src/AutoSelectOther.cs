/*
 * Turns this Selectable into a pass-through during keyboard or gamepad navigation: when a
 * directional move reaches it, it asks ProcessDirectionCallback for a replacement and selects that
 * one a frame later. FindInDirection exposes the built-in neighbour lookups, so a callback can
 * carry on in the same direction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AutoSelectOther : Selectable
{
    public delegate Selectable ProcessDirectionDelegate(AutoSelectOther autoSelector, MoveDirection direction);
    public ProcessDirectionDelegate ProcessDirectionCallback;

    Selectable target;

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        AxisEventData axisData = eventData as AxisEventData;

        // Pointer clicks and direct Select calls carry no AxisEventData, so only navigation moves
        // trigger the hand-off.
        if (axisData != null && ProcessDirectionCallback != null)
        {
            target = ProcessDirectionCallback(this, axisData.moveDir);
            if (target != null)
            {
                StartCoroutine(AutoSelect(target));
            }
        }
    }

    IEnumerator AutoSelect(Selectable target)
    {
        yield return 0; //must wait 1 frame...
        target.Select();
    }

    public Selectable FindInDirection(MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Down:
                return FindSelectableOnDown();
            case MoveDirection.Left:
                return FindSelectableOnLeft();
            case MoveDirection.Right:
                return FindSelectableOnRight();
            case MoveDirection.Up:
                return FindSelectableOnUp();
        }

        return null;
    }

}
