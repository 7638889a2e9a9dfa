using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Button that stands for the game map itself, so focusing it restores a hovered country.
/// </summary>
public class HoverButtonGameMap : Button
{
    public float timeSinceHover { get { return Time.time - timeOpen; } }
    
    float timeOpen;

    public bool IsFirstMove
    {
        get
        {
            // True only at the very start of a deploy or claim phase, before the player has moved
            // or played time.
            return (GameManager.game.mode == GameControl.eMode.deploy || GameManager.game.mode == GameControl.eMode.claim)
                && ((GameManager.game.player.statsMoved <= 1) && (GameManager.game.player.statsTimePlayed <= 1));
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        timeOpen = Time.time;

        //Automatic state change on selection get partially disabled
        //Avoid jumping to attack/fortify button when they become available
        Navigation newNavigation = navigation;
        // Navigation is turned off while selected so buttons that appear mid-turn can't steal
        // focus. OnDeselect and Update turn it back on.
        newNavigation.mode = Navigation.Mode.None;
        navigation = newNavigation;

        // We don't have a country if one of units, dices, menu level buttons...
        if (UIManager.game.attackTray.isTrayOpen
            || UIManager.game.attackDices.isOpen || UIManager.game.units.isOpen)
        {
            return;
        }


        if (GameManager.game == null || !GameManager.game.player.isDevice)
            return;

        Debug.Log("Restore hovered for " + (UIManager.game.input.countryHover == null ? "null" : UIManager.game.input.countryHover.name));
        // Restore hovered country
        UIManager.game.map.OnUpdateState();

        // Beware this order!
        foreach(Country country in PackManager.map.countries)
        {
            if (country == UIManager.game.input.countryHover)
                country.hovered = true;
            else
                country.hovered = false;
        }
        
        // Additional Check wether the last selected UI element is connected to a worldview.
        Selectable lastSpecialSelectable = UIManager.game.hoverManager.selectableLast;
        if (lastSpecialSelectable != null)
        {
            // Coming from another map-linked control, an existing hover is already valid.
            if (lastSpecialSelectable is HoverAttackDiceSelect
                || lastSpecialSelectable is HoverButtonGameMap
                || lastSpecialSelectable is HoverNumberScroller)
            {
                // We have a highlighted country anyway. Nothing to repair.
                if (UIManager.game.input.countryHover != null)
                    return;
            }
        }

        // Recover some select differently because they could stay on a remote screen position
        string[] sequenceTopBBar = new string[] { "btnPlayers", "btnContinents", "btnNext", "btnCards", "btnMore", "btnHelp" };
        // Top-bar buttons sit far from the map, so the closest country on screen to the button is
        // hovered. This is skipped on the first move.
        if (lastSpecialSelectable != null && !IsFirstMove && sequenceTopBBar.Contains(lastSpecialSelectable.name))
        {
            var country = UIManager.game.input.GetClosestCountryScreen(lastSpecialSelectable.transform.position, true);
            if (country != null)
            {
                Vector2 posUi = HoverManager.GetScreenPos(lastSpecialSelectable.transform.position);
                Vector2 pos3d = HoverManager.GetScreenPos(country.position);

                Debug.Log("Select new country based on lastSelectable beeing: <color=#99ff62>" + lastSpecialSelectable.name + "</color> = " + country.name + " = " + posUi + "/" + pos3d + " dis: " + Vector2.Distance(posUi, pos3d));

                UIManager.game.input.countryHover = country;
                return;
            }
        }

        // Runs on Main rather than this object, so it still runs if this button is deactivated.
        Main.CoroutineStart(IDelayedCheck(0.3f));
    }

    // Use a delayed check if we still don't have any hover. Map could be fully invisible for some time.
    IEnumerator IDelayedCheck(float t)
    {
        yield return new WaitForSeconds(t);

        if (UIManager.current.state != BaseScreen.eState.game)
            yield break;

        Country countryLast = UIManager.game.input.countryHover;
        // A hovered country that is not highlighted can't be used, so the nearest one is picked
        // instead, or focus escapes downward.
        if (countryLast != null && !countryLast.highlighted)
        {
            Country cNew = UIManager.game.input.GetClosestCountryScreen(countryLast.position, true);
            if (cNew != null)
            {
                UIManager.game.input.countryHover = cNew;
            }
            else
            {
                Debug.LogWarning("can't select country at " + countryLast.name + " @: " + t + ", escape down");
                UIManager.game.input.EscapeHoverControl(GameInput.eEscapeDirection.down);
            }
        }
    }


    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        // Enable automatic state change on de-selection (UI navigation)
        Navigation newNavigation = navigation;
        newNavigation.mode = Navigation.Mode.Automatic;
        navigation = newNavigation;

        if (GameManager.game == null || !GameManager.game.player.isDevice)
            return;

        Debug.Log("Clear focus");

        // Leaving the map clears every hover and selection.
        foreach (Country country in PackManager.map.countries)
        {
            country.selected = false;
            country.hovered = false;
        }
        UIManager.game.input.selectedCountries = new List<Country>();
        UIManager.game.OnUpdateState();
    }



    public bool isHovered
    {
        get
        {
            if (Application.isPlaying)
            {
                return EventSystem.current.currentSelectedGameObject != null 
                    && EventSystem.current.currentSelectedGameObject == gameObject;
            }

            return false;
        }
    }

    // Keep automatic UI navigation while not hovered
    public void Update()
    {
        // Automatic navigation is put back whenever this button isn't the current selection,
        // including when focus left without OnDeselect.
        if (!isHovered)
        {
            if (navigation.mode != Navigation.Mode.Automatic)
            {
                Navigation newNavigation = navigation;
                newNavigation.mode = Navigation.Mode.Automatic;
                navigation = newNavigation;
            }
        }
    }
}
