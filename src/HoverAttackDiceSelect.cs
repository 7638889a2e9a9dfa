/*
 * Acts as the attack tray's focus point for keyboard or gamepad play. Selecting it turns on hover
 * focus, the bouncing arrow and the dice outline, and deselecting turns them off. Left and right
 * moves switch the tray's click mode, down closes the attack UI, and submit attacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverAttackDiceSelect : Selectable, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    public HoverSelectable hover;

    protected override void Awake()
    {
        base.Awake();
        // Disabled in Awake before OnEnable can run, so it never registers as an active Selectable
        // for other controls' automatic navigation.
        this.enabled = false;
        hover = new HoverSelectable(this);
    }

    public void OnSelect(BaseEventData eventData)
    {
        hover.SetFocus(true);
        UIManager.game.attackTray.SetArrowBounce(true);
        UIManager.game.attackTray.dices.SetDiceOutline(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        hover.SetFocus(false);
        UIManager.game.attackTray.SetArrowBounce(false);
        UIManager.game.attackTray.dices.SetDiceOutline(false);
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (UIManager.game.attackTray.lastCoroutine != null)
        {
            Debug.Log("Still " + UIManager.game.attackTray.lastCoroutine);
        }
        else if(eventData.moveDir == MoveDirection.Left)
        {
            UIManager.game.attackTray.ClickMode(false);
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            UIManager.game.attackTray.ClickMode(true);
        }
        else if (eventData.moveDir == MoveDirection.Down)
        {
            Close();
        }
        else
        {
            base.OnMove(eventData);
        }
    }

    void Close()
    {
        // Deselects every country the device player does not own. If one remains, the list is cut
        // to it and the attack UI closes, e.g. [own A, enemy B] becomes [A].
        Country selected = null;
        foreach (var country in UIManager.game.input.selectedCountries)
        {
            country.selected = country.player.isDevice;
            if(country.player.isDevice)
                selected = country;
        }
        if (selected != null)
        {
            UIManager.game.input.selectedCountries = new List<Country>(){selected};
            UIManager.game.CloseAllAttackUi();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        UIManager.game.attackTray.ClickAttack();
    }
}
