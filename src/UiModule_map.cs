/*
 * Builds, places and refreshes the territory and continent labels drawn over the map, once on the
 * app's own canvas and once on the Chromecast game canvas, and decides which territories are
 * highlighted or selected. Enter tears down any earlier labels. It then briefly activates the
 * template objects, clones one label per country and per continent through the DoCreate_
 * factories, and hides the templates again. Cast labels are built before app labels because each
 * app label is handed the cast label at its own index. Update ticks whichever label set is
 * showing, while OnUpdate writes highlight and selection flags onto the map's countries and copies
 * their owner, units and highlight into the app labels.
 */
using System;
using System.Linq;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UiModule_map : UiModule
{
    // UI FIELDS
    Canvas canvas;
    /// <summary>
    /// Filled in Init by cloning the named quads under the module root. Both arrays are ticked
    /// every Update.
    /// </summary>
    public UiMapArrow[] arrowsSyncedFlat;
    public UiMapArrow[] arrowsSyncedCurved;
    /// <summary>
    /// Label arrays start empty rather than null, so Destroy, Update and the foreach loops have an
    /// array to work on before the first Enter.
    /// </summary>
    UiModule_mapUiLabel_App[] labelsApp = new UiModule_mapUiLabel_App[0];
    UiModule_mapUiLabel_Cast[] labelsCast = new UiModule_mapUiLabel_Cast[0];
    UiModule_mapUiContinent_App[] labelsAppContinents = new UiModule_mapUiContinent_App[0];
    UiModule_mapUiContinent_Cast[] labelsCastContinents = new UiModule_mapUiContinent_Cast[0];
    // UI METHODS

    public enum eHighLight { none, claimable, deployable, attackOrigin, attackTarget, fortifyOrigin, fortifyTarget }

    public override void Init()
    {
        // The arrow pools are cloned from child quads found by name under the module root, so
        // those children must exist before Init runs.
        arrowsSyncedCurved = UiMapArrow.Create(go.transform.Find("quadAttackCurved").gameObject, 0.7f, 10);
        arrowsSyncedFlat = UiMapArrow.Create(go.transform.Find("quadAttackFlat").gameObject, 0.7f, 20);
    }

    public override void Enter()
    {
        base.Enter();

        // Setup the labels
        UiModule_mapUi_ArrayExtentions.Destroy(labelsApp);
        // Each set is destroyed and replaced by an empty array before rebuilding, so entering
        // twice does not stack a second copy of every label on the canvas.
        labelsApp = new UiModule_mapUiLabel_App[0];
        UiModule_mapUi_ArrayExtentions.Destroy(labelsCast);
        labelsCast = new UiModule_mapUiLabel_Cast[0];
        UiModule_mapUi_ArrayExtentions.Destroy(labelsAppContinents);
        labelsAppContinents = new UiModule_mapUiContinent_App[0];
        UiModule_mapUi_ArrayExtentions.Destroy(labelsCastContinents);
        labelsCastContinents = new UiModule_mapUiContinent_Cast[0];
        // Instantiate copies the template's active state, so the templates are switched on here to
        // make every clone start active.
        SetTemplatesVisible(true);
        // Must run before the app labels are created, because DoCreate_Label reads labelsCast[idx]
        // for the matching cast label.
        labelsCast = labelsCast.Create(DoCreate_LabelCast, PackManager.map.countries);
        labelsApp = labelsApp.Create(DoCreate_Label, PackManager.map.countries);
        labelsAppContinents = labelsAppContinents.Create(DoCreate_Continent, PackManager.map.continents);
        labelsCastContinents = labelsCastContinents.Create(DoCreate_Continent_Cast, PackManager.map.continents);
        // Only the clones stay visible; the templates go back to being hidden sources.
        SetTemplatesVisible(false);

        // Normalize ordering
        DepthSortCastLabels();
        // Moving the module root to the first sibling makes it draw behind the UI siblings that
        // come after it.
        go.transform.SetAsFirstSibling();

        // Hide labels (to play animation later)
        foreach (UiModule_mapUiLabel_App l in labelsApp)
        {
            l.TerritoryNameVisible(false, 0);
        }
    }

    /// <summary>
    /// Assign labels on the cast map from bottom of stack to top.
    /// This is so they overlap one another in an natural way.
    /// </summary>
    void DepthSortCastLabels()
    {
        // Selection sort on the country's z position: each pass takes the smallest remaining z, so
        // ordered ends up ascending. Ties keep the earliest label because the test is strict. An
        // empty labelsCast makes this a no-op.
        List<UiModule_mapUiLabel_Cast> remaining = new List<UiModule_mapUiLabel_Cast>(labelsCast);
        List<UiModule_mapUiLabel_Cast> ordered = new List<UiModule_mapUiLabel_Cast>();
        while (remaining.Count > 0)
        {
            UiModule_mapUiLabel_Cast furthestBack = remaining[0];
            for (int i = 0; i < remaining.Count; i++)
            {
                // Search for the back most item
                if (remaining[i].country.position.z < furthestBack.country.position.z)
                {
                    furthestBack = remaining[i];
                }
            }
            remaining.Remove(furthestBack);
            ordered.Add(furthestBack);
        }
        // After reversing, the largest z comes first and gets the lowest sibling indices, so it
        // draws underneath. For z values 5, 2 and 9, the order becomes 9, 5, 2, and the label at z
        // 2 draws on top.
        ordered.Reverse();
        for (int i = 0; i < ordered.Count; i++)
        {
            ordered[i].img.transform.SetSiblingIndex(i);
            ordered[i].txt.transform.SetSiblingIndex(i + 1);
        }
    }

    /// <summary>
    /// Shows or hides every template the factories clone from. The cast templates are toggled only
    /// while the cast display is enabled and has a game object.
    /// </summary>
    void SetTemplatesVisible(bool isVisible)
    {
        go.transform.Find("imgContinentBonus").gameObject.SetActive(isVisible);
        go.transform.Find("txtContinentBonus").gameObject.SetActive(isVisible);
        go.transform.Find("imgContinentName").gameObject.SetActive(isVisible);
        go.transform.Find("txtContinentName").gameObject.SetActive(isVisible);
        go.transform.Find("imgIcon").gameObject.SetActive(isVisible);
        go.transform.Find("txtUnits").gameObject.SetActive(isVisible);
        go.transform.Find("txtTerritory").gameObject.SetActive(isVisible);
        if (UiChromecast.isEnabled && UiChromecast.game != null)
        {
            GameObject unitsContainer = UiChromecast.game.unitsContainer.gameObject;
            unitsContainer.transform.Find("imgIcon").gameObject.SetActive(isVisible);
            unitsContainer.transform.Find("txtUnits").gameObject.SetActive(isVisible);
            unitsContainer.transform.parent.transform.Find("continentLabel").gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Builds one app territory label from three clones, namely the unit icon, the unit count and
    /// the territory name, all under the module root. The icon becomes the first sibling so it sits
    /// behind, and both texts go last so they draw above.
    /// </summary>
    public UiModule_mapUiLabel_App DoCreate_Label(int idx, CmpCountry country)
    {
        // First, create the gameObjects for the label
        GameObject go_labelImg = go.transform.Find("imgIcon").gameObject;
        GameObject go_labelTxt = go.transform.Find("txtUnits").gameObject;
        GameObject go_labelTer = go.transform.Find("txtTerritory").gameObject;

        Image img = GameObject.Instantiate(go_labelImg).GetComponent<Image>();
        TextMeshProUGUI txt = GameObject.Instantiate(go_labelTxt).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI ter = GameObject.Instantiate(go_labelTer).GetComponent<TextMeshProUGUI>();

        // Next, prepare their transforms
        ResetTransform(img.transform, go.transform, true);
        ResetTransform(txt.transform, go.transform, false);
        ResetTransform(ter.transform, go.transform, false);

        // Create the controller
        UiModule_mapUiLabel_App l = new UiModule_mapUiLabel_App(go.transform, country, img, txt, ter, labelsCast[idx]);
        l.camera = Camera.main;
        l.canvas = UiManager.game.canvas;

        // Store the initial sibling index for later (we may change them around, so set it the same somewhere else)
        l.idxImg = img.transform.GetSiblingIndex();
        l.idxTxt = txt.transform.GetSiblingIndex();

        ter.text = country.name;

        // Implant this label object onto the country, to be destroyed when the country goes
        country.labelApp = l;

        return l;
    }

    /// <summary>
    /// Builds one continent label for the app canvas from four cloned templates: the bonus badge
    /// and its text, and the name plate and its text.
    /// </summary>
    public UiModule_mapUiContinent_App DoCreate_Continent(int idx, CmpContinent continent)
    {
        // First create a gameObject (from the templates)
        GameObject go_Bonus = go.transform.Find("imgContinentBonus").gameObject;
        GameObject go_BonusTxt = go.transform.Find("txtContinentBonus").gameObject;
        GameObject go_Name = go.transform.Find("imgContinentName").gameObject;
        GameObject go_NameTxt = go.transform.Find("txtContinentName").gameObject;

        Image ctBonus = GameObject.Instantiate<GameObject>(go_Bonus).GetComponent<Image>();
        TextMeshProUGUI ctBonusTxt = GameObject.Instantiate<GameObject>(go_BonusTxt).GetComponent<TextMeshProUGUI>();
        Image ctName = GameObject.Instantiate<GameObject>(go_Name).GetComponent<Image>();
        TextMeshProUGUI ctNameTxt = GameObject.Instantiate<GameObject>(go_NameTxt).GetComponent<TextMeshProUGUI>();

        // Assign props
        ctNameTxt.text = continent.name;
        // For a continent with bonus 5, this shows "+5".
        ctBonusTxt.text = "+" + continent.bonus;
        // Forces pending canvas layout to run, so the text sizes read below reflect the text just
        // assigned.
        Canvas.ForceUpdateCanvases();

        // Next, prepare the transforms (this should happen for the UiModule class too)
        ResetTransform(ctBonus.transform, go.transform, true);
        ResetTransform(ctName.transform, go.transform, true);
        ResetTransform(ctBonusTxt.transform, go.transform, false);
        ResetTransform(ctNameTxt.transform, go.transform, false);

        // The name plate is widened to the name text's width plus 36, keeping its height. A name
        // 120 wide gives a plate 156 wide.
        float w = ctNameTxt.rectTransform.sizeDelta.x;
        float h = ctName.rectTransform.sizeDelta.y;
        ctName.rectTransform.sizeDelta = new Vector2(w + 36, h);

        // Create the controller
        UiModule_mapUiContinent_App l = new UiModule_mapUiContinent_App(continent, ctBonus, ctBonusTxt, ctName, ctNameTxt);
        l.camera = Camera.main;
        l.canvas = UiManager.game.canvas;
        return l;
    }

    /// <summary>
    /// Builds one cast territory label by cloning the icon and unit-count templates inside the cast
    /// units container. The icon becomes the first sibling and the text the last, as on the app
    /// side.
    /// </summary>
    public UiModule_mapUiLabel_Cast DoCreate_LabelCast(int idx, CmpCountry country)
    {
        // First, create the gameObjects for the label
        GameObject go_labelImg = UiChromecast.game.unitsContainer.gameObject.transform.Find("imgIcon").gameObject;
        GameObject go_labelTxt = UiChromecast.game.unitsContainer.gameObject.transform.Find("txtUnits").gameObject;

        // Create labels by copying existing gameObjects
        Image img = GameObject.Instantiate(go_labelImg).GetComponent<Image>();
        TextMeshProUGUI txt = GameObject.Instantiate(go_labelTxt).GetComponent<TextMeshProUGUI>();

        // Next, prepare their transforms
        ResetTransform(img.transform, UiChromecast.game.unitsContainer.transform, true);
        ResetTransform(txt.transform, UiChromecast.game.unitsContainer.transform, false);

        // Create the controller
        UiModule_mapUiLabel_Cast l = new UiModule_mapUiLabel_Cast(img, txt, country);
        l.camera = UiChromecast.camera;
        l.canvas = UiChromecast.game.canvas;
        return l;
    }

    /// <summary>
    /// Clones the cast continent label once. It then splits its parts into separate group
    /// containers, so each group holds one kind of part from every continent and the groups set the
    /// drawing order by layer.
    /// </summary>
    public UiModule_mapUiContinent_Cast DoCreate_Continent_Cast(int idx, CmpContinent continent)
    {
        // First create a gameObject (from the templates)
        GameObject go_cngame = UiChromecast.game.transform.Find("ContinentsContainer").gameObject;
        GameObject go_labelCt = UiChromecast.game.transform.Find("continentLabel").gameObject;
        Transform go_BGWhite = go_cngame.transform.Find("group_BGWhite");
        Transform go_BGBlack = go_cngame.transform.Find("group_BGBlack");
        Transform go_TxtBonus = go_cngame.transform.Find("group_BGTxtBonus");
        Transform go_Overlay = go_cngame.transform.Find("group_Overlay");

        GameObject go_ct = GameObject.Instantiate<GameObject>(go_labelCt);
        Canvas.ForceUpdateCanvases();

        // Create the controller
        UiModule_mapUiContinent_Cast l = new UiModule_mapUiContinent_Cast(continent, go_ct);
        l.camera = UiChromecast.camera;
        l.canvas = UiChromecast.game.canvas;

        ResetTransform(go_ct.transform, go_cngame.transform, true);
        ResetTransform(l.bgWhite.transform, go_BGWhite.transform, false);
        ResetTransform(l.bgBlack.transform, go_BGBlack.transform, false);
        ResetTransform(l.txtBonus.transform, go_TxtBonus.transform, false);
        ResetTransform(l.imgOverlay.transform, go_Overlay.transform, false);

        return l;
    }

    /// <summary>
    /// Reparents with SetParent's default of keeping the world position, then resets local scale to
    /// one and local rotation to zero. Local position is left as it was. A first sibling draws
    /// behind its siblings, and a last sibling draws in front.
    /// </summary>
    protected void ResetTransform(Transform transform, Transform trParent, bool isFirstSibling)
    {
        transform.SetParent(trParent);
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;
        if (isFirstSibling) transform.SetAsFirstSibling();
        else transform.SetAsLastSibling();
    }

    /// <summary>
    /// Raises one app label above all others and returns every other label to the sibling indices
    /// stored at creation.
    /// </summary>
    public void SetDepthToTop_labelApp(UiModule_mapUiLabel_App itemTop)
    {
        // Iterate through the items in the stack
        foreach (UiModule_mapUiLabel_App i in labelsApp)
        {
            if (i == itemTop)
            {
                // Top order for this item
                i.imgIcon.transform.SetSiblingIndex(i.imgIcon.transform.parent.childCount - 1 - 1);
                i.txtUnits.transform.SetSiblingIndex(i.txtUnits.transform.parent.childCount - 1);
            }
            else
            {
                // Sorting order for other items
                i.imgIcon.transform.SetSiblingIndex(i.idxImg);
                i.txtUnits.transform.SetSiblingIndex(i.idxTxt);
            }
        }
    }

    /// <summary>
    /// Same teardown as in Enter, leaving no labels and hidden templates once the module is left.
    /// </summary>
    public override void Exit()
    {
        UiModule_mapUi_ArrayExtentions.Destroy(labelsApp);
        labelsApp = new UiModule_mapUiLabel_App[0];
        UiModule_mapUi_ArrayExtentions.Destroy(labelsCast);
        labelsCast = new UiModule_mapUiLabel_Cast[0];
        UiModule_mapUi_ArrayExtentions.Destroy(labelsAppContinents);
        labelsAppContinents = new UiModule_mapUiContinent_App[0];
        UiModule_mapUi_ArrayExtentions.Destroy(labelsCastContinents);
        labelsCastContinents = new UiModule_mapUiContinent_Cast[0];
        SetTemplatesVisible(false);
    }

    public override void Update()
    {
        // Only one app set is ticked at a time: continent labels in continent mode, otherwise
        // territory labels.
        if (PackManager.map.isShowContinents)
        {
            labelsAppContinents.Update();
        }
        else
        {
            labelsApp.Update();
        }
        arrowsSyncedCurved.Update();
        arrowsSyncedFlat.Update();

        // Update chromecast elements
        if (UiChromecast.game.isActive)
        {
            labelsCast.Update();
            labelsCastContinents.Update();
        }
    }

    public void OnUpdate()
    {
        // Nothing is decided until both a game and a current player exist.
        if (GameManager.game == null) return;
        if (GameManager.game.player == null) return;

        // Continents mode overrides all
        if (PackManager.map.isShowContinents)
        {
            // Continent mode shows only continent labels and skips all highlighting and label
            // syncing below.
            labelsAppContinents.SetVisible(true);
            labelsApp.SetVisible(false);
        }
        else
        {
            labelsAppContinents.SetVisible(false);
            labelsApp.SetVisible(true);

            // Highlight territories
            if (UiManager.game.units.isOpen)
            {
                // Force highlight
                SetHighlight(true, UiManager.game.units.countries);
            }
            else
            {
                // Game controlled
                if (!GameManager.game.player.isDevice)
                {
                    // AI Player is making map selection
                    SetHighlight(false, UiManager.game.action.countrySelection);
                }
                else if (GameManager.game.mode == GameControl.eMode.claim)
                {
                    SetHighlight(eHighLight.claimable);
                }
                else if (GameManager.game.mode == GameControl.eMode.deploy)
                {
                    SetHighlight(eHighLight.deployable);
                }
                else if (GameManager.game.mode == GameControl.eMode.combat)
                {
                    // The selection count drives the combat step: zero picks an origin, one picks
                    // a target next to the last selection, and two clears the highlights. Higher
                    // counts leave the flags as they are.
                    if (UiManager.game.control.selectionCount == 0)
                    {
                        SetHighlight(eHighLight.attackOrigin);
                    }
                    else if (UiManager.game.control.selectionCount == 1)
                    {
                        UiManager.game.map.SetHighlight(eHighLight.attackTarget, UiManager.game.control.selectionLast);
                    }
                    else if (UiManager.game.control.selectionCount == 2)
                    {
                        UiManager.game.map.SetHighlight(eHighLight.none);
                    }
                }
                else if (GameManager.game.mode == GameControl.eMode.fortify)
                {
                    // In fortify, any nonzero selection count is treated as choosing a target from
                    // the last selection.
                    if (UiManager.game.control.selectionCount == 0)
                    {
                        SetHighlight(eHighLight.fortifyOrigin);
                    }
                    else
                    {
                        SetHighlight(eHighLight.fortifyTarget, UiManager.game.control.selectionLast);
                    }
                }
            }

            // Hide labels when territory popup is shown
            if (!UiManager.game.units.isOpen && GameManager.game.mode == GameControl.eMode.combat && UiManager.game.control.selectionCount == 2)
            {
                // App labels are hidden only during combat with two countries selected and the
                // units panel closed.
                SetLabelVisibility(false);
            }
            else
            {
                SetLabelVisibility(true);
            }

            // Update the improved labels, so their territory names aren't hidden
            for (int i = 0; i < labelsApp.Length; i++)
            {
                // Label i is paired with country i by index, and the bound stops the loop if there
                // are more labels than countries.
                if (i < PackManager.map.countries.Length)
                {
                    labelsApp[i].player = PackManager.map.countries[i].player;
                    labelsApp[i].units = PackManager.map.countries[i].units;
                    labelsApp[i].highlighted = PackManager.map.countries[i].highlighted;
                }
            }
        }
    }

    /// <summary>
    /// Sets the highlight flag on every country for modes that need no origin country. The
    /// attackTarget and fortifyTarget types match no branch here and leave the flags unchanged.
    /// </summary>
    void SetHighlight(eHighLight type)
    {
        if (PackManager.map == null)
        {
            return;
        }

        // Counted only in claim mode. It switches the rule from unclaimed countries to the
        // player's own once the board is full.
        int unclaimed = 0;
        if (type == eHighLight.claimable)
        {
            foreach (CmpCountry c in PackManager.map.countries)
            {
                if (c.player == null)
                {
                    unclaimed++;
                }
            }
        }

        foreach (CmpCountry c in PackManager.map.countries)
        {
            if (type == eHighLight.none)
            {
                c.highlighted = false;
            }
            else if (type == eHighLight.deployable)
            {
                // Deployable territories
                c.highlighted = c.player == GameManager.game.player && GameManager.game.player.Units > 0;
            }
            else if (type == eHighLight.claimable) // Claimable territories
            {
                // While 3 countries are unclaimed, only those 3 light up. At 0 unclaimed, every
                // country the player owns lights up. Selection is cleared either way.
                c.highlighted = (c.player == null || (unclaimed == 0 && (c.player == GameManager.game.player)));
                c.selected = false;
            }
            else if (type == eHighLight.attackOrigin)
            {
                // Check if there are any possible attack targets
                int targets = 0;
                foreach (CmpCountry l in c.links)
                {
                    targets += l.player != GameManager.game.player ? 1 : 0;
                }
                // Must have enough units to attack, must be the player territory, and have a target that's neighbouring it
                c.highlighted = c.units > 1 && c.player == GameManager.game.player && targets > 0;
                // A selected origin that no longer qualifies is deselected, so a stale selection
                // cannot remain.
                if (!c.highlighted && c.selected)
                {
                    c.selected = false;
                }
            }
            else if (type == eHighLight.fortifyOrigin)
            {
                // Check if there are any fortification options available
                int friends = 0;
                foreach (CmpCountry l in c.links)
                {
                    friends += l.player == GameManager.game.player ? 1 : 0;
                }
                // Must have enough units to move, must be the player territory, and have a friendly territory neighbouring it
                c.highlighted = c.units > 1 && c.player == GameManager.game.player && friends > 0;
            }
        }
    }

    /// <summary>
    /// Sets highlights relative to a chosen country. Any type other than attackTarget or
    /// fortifyTarget clears every highlight.
    /// </summary>
    void SetHighlight(eHighLight type, CmpCountry country)
    {
        foreach (CmpCountry c in PackManager.map.countries)
        {
            if (type == eHighLight.attackTarget)
            {

                // Countries already in the control selection stay lit.
                if (UiManager.game.control.selectionCountries.Contains(c)) // Original county
                {
                    c.highlighted = true;
                }
                else if (c.player == country.player && c.units > 1 && c.CountEnemies > 0) // Can be an attack destination
                {
                    c.highlighted = true;
                }
                else
                {
                    c.highlighted = country.links.Contains(c) && c.player != GameManager.game.player; // Is a neighbour not owned by the player
                }
            }
            else if (type == eHighLight.fortifyTarget)
            {
                // Is either connected, or same player, or self
                bool isLinked = country.player == c.player && PackManager.IsConnected(country, c);
                c.highlighted = isLinked || c == country; // These countries are highlighted
            }
            else
            {
                c.highlighted = false;
            }
        }
    }

    /// <summary>
    /// Highlights exactly the listed countries and clears all others. Selected mirrors the
    /// highlight only when isSelected is true, and an empty list clears both flags everywhere.
    /// </summary>
    void SetHighlight(bool isSelected, params CmpCountry[] countries)
    {
        foreach (CmpCountry c in PackManager.map.countries)
        {
            c.highlighted = countries.Contains(c);
            c.selected = countries.Contains(c) && isSelected;
        }
    }

    public void SetLabelVisibility(bool isVisible)
    {
        foreach (UiModule_mapUiLabel_App l in labelsApp)
        {
            l.SetVisible(isVisible);
        }
    }

    /// <summary>
    /// Forces visibility on both cast sets, the territory labels and the continent labels together.
    /// </summary>
    public void SetCastLabelsVisible(bool isVisible)
    {
        foreach (UiModule_mapUiLabel_Cast l in labelsCast)
        {
            l.ForceVisible(isVisible);
        }
        foreach (UiModule_mapUiContinent_Cast l in labelsCastContinents)
        {
            l.ForceVisible(isVisible);
        }
    }
}
