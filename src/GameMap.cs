/*
 * Builds and drives the map overlay labels and attack arrows. Enter destroys any old labels,
 * briefly activates the template objects, clones one app and one cast label per country and per
 * continent, then hides the templates again and depth-sorts the cast labels. Update ticks
 * whichever app label set is shown, both arrow pools, and the cast labels while a cast game is
 * active. OnUpdateState picks which countries are highlighted from the units panel, the player and
 * the game mode, then copies each country's owner, units and highlight flag into the app label at
 * the same index.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class GameMap : BaseModule
{
    Canvas _canvas;

    GameMapLabelInfo[] _labelsApp;
    GameMapLabelInfoCast[] _labelsCast;
    GameMapContinentInfo[] _labelsAppContinents;
    GameMapContinentInfoCast[] _labelsCastContinents;
    /// <summary>
    /// Arrow pools are built once in Init and reused for every game; the curved pool holds 10
    /// arrows and the flat pool 20.
    /// </summary>
    GameMapArrow[] _arrowsSyncedFlat;
    GameMapArrow[] _arrowsSyncedCurved;

    public GameMapArrow[] arrowsSyncedFlat { get { return _arrowsSyncedFlat; } }
    public GameMapArrow[] arrowsSyncedCurved { get { return _arrowsSyncedCurved; } }

    /// <summary>
    /// The single-argument SetHighlight overload handles none, claimable, deployable, attackOrigin
    /// and fortifyOrigin; attackTarget and fortifyTarget need the selected country and go through
    /// the overload that takes one.
    /// </summary>
    public enum eHighLight { none, claimable, deployable, attackOrigin, attackTarget, fortifyOrigin, fortifyTarget }

    public override void Init()
    {
        // Empty arrays let Enter call Destroy on each set before any labels exist.
        _labelsApp = new GameMapLabelInfo[0];
        _labelsCast = new GameMapLabelInfoCast[0];
        _labelsAppContinents = new GameMapContinentInfo[0];
        _labelsCastContinents = new GameMapContinentInfoCast[0];
        // The 0.7 passed here ends up as each arrow's z scale; GameMapArrow.Create also
        // deactivates the quad template after cloning it.
        _arrowsSyncedCurved = GameMapArrow.Create(go.transform.Find("quadAttackCurved").gameObject, 0.7f, 10);
        _arrowsSyncedFlat = GameMapArrow.Create(go.transform.Find("quadAttackFlat").gameObject, 0.7f, 20);
    }

    public override void Enter()
    {
        base.Enter();
        // Labels from a previous session are destroyed and replaced before rebuilding, so
        // re-entering doesn't pile up clones.
        _labelsApp.Destroy();
        _labelsApp = new GameMapLabelInfo[0];
        _labelsCast.Destroy();
        _labelsCast = new GameMapLabelInfoCast[0];
        _labelsAppContinents.Destroy();
        _labelsAppContinents = new GameMapContinentInfo[0];
        _labelsCastContinents.Destroy();
        _labelsCastContinents = new GameMapContinentInfoCast[0];

        // Templates are activated only while cloning, because a clone of an inactive object starts
        // inactive; they are hidden again once every label exists.
        SetTemplatesVisible(true);

        // Cast labels must be created first: CreateLabel reads _labelsCast[idx], pairing each app
        // label with the cast label of the same country index.
        _labelsCast = _labelsCast.Create<GameMapLabelInfoCast, Country>(CreateLabelCast, PackManager.map.countries);
        _labelsApp = _labelsApp.Create<GameMapLabelInfo, Country>(CreateLabel, PackManager.map.countries);
        _labelsAppContinents = _labelsAppContinents.Create<GameMapContinentInfo, Continent>(CreateContinent, PackManager.map.continents);
        _labelsCastContinents = _labelsCastContinents.Create<GameMapContinentInfoCast, Continent>(CreateContinentCast, PackManager.map.continents);

        SetTemplatesVisible(false);

        DepthSortCastLabels();

        // Moving the map layer to the first sibling makes every other UI under the same parent
        // draw over it.
        go.transform.SetAsFirstSibling();

        // Territory names start hidden on every entry.
        for (int i = 0; i < _labelsApp.Length; i++)
        {
            _labelsApp[i].TerritoryNameVisible(false, 0);
        }
    }

    public override void Exit()
    {
        _labelsApp.Destroy();
        _labelsApp = new GameMapLabelInfo[0];
        _labelsCast.Destroy();
        _labelsCast = new GameMapLabelInfoCast[0];
        _labelsAppContinents.Destroy();
        _labelsAppContinents = new GameMapContinentInfo[0];
        _labelsCastContinents.Destroy();
        _labelsCastContinents = new GameMapContinentInfoCast[0];

        // Templates stay hidden while the module is inactive.
        SetTemplatesVisible(false);
    }

    public override void Update()
    {
        // Only the label set that OnUpdateState made visible is ticked.
        if (PackManager.map.isShowContinents)
        {
            _labelsAppContinents.Update();
        }
        else
        {
            _labelsApp.Update();
        }
        _arrowsSyncedCurved.Update();
        _arrowsSyncedFlat.Update();

        // Cast labels are ticked only on Chromecast and only while the cast game screen is active.
        if (Platform.isChromecast && UIManagerCast.game.isActive)
        {
            _labelsCast.Update();
            _labelsCastContinents.Update();
        }
    }

    public void OnUpdateState()
    {
        // Nothing is changed until a game with a current player exists.
        if (GameManager.game == null || GameManager.game.player == null)
            return;

        // The continents view returns early, so country labels keep their previous owner, units
        // and highlight values until the view switches back.
        if (PackManager.map.isShowContinents)
        {
            _labelsAppContinents.SetVisible(true);
            _labelsApp.SetVisible(false);
            return;
        }
        else
        {
            _labelsAppContinents.SetVisible(false);
            _labelsApp.SetVisible(true);

            // The checks run in priority order: an open units panel wins, then a player not on
            // this device, then the current game mode.
            if (UIManager.game.units.isOpen)
            {
                SetHighlight(true, UIManager.game.units.countries);
            }
            else if (!GameManager.game.player.isDevice)
            {
                // For a player not on this device, the countries from the action selection are
                // highlighted but not marked selected.
                SetHighlight(false, UIManager.game.action.countrySelection);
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
                // Combat: no selection shows possible origins, one selection shows targets of the
                // last selected country, and two selections clear all highlights.
                if (UIManager.game.input.selectionCount == 0)
                {
                    SetHighlight(eHighLight.attackOrigin);
                }
                else if (UIManager.game.input.selectionCount == 1)
                {
                    UIManager.game.map.SetHighlight(eHighLight.attackTarget, UIManager.game.input.selectionLast);
                }
                else if (UIManager.game.input.selectionCount == 2)
                {
                    UIManager.game.map.SetHighlight(eHighLight.none);
                }
            }
            else if (GameManager.game.mode == GameControl.eMode.fortify)
            {
                // Fortify: once any country is selected, targets are shown for the last one.
                if (UIManager.game.input.selectionCount == 0)
                {
                    SetHighlight(eHighLight.fortifyOrigin);
                }
                else
                {
                    SetHighlight(eHighLight.fortifyTarget, UIManager.game.input.selectionLast);
                }
            }

            // Labels are hidden only in combat with both countries selected and the units panel
            // closed; every other state shows them.
            if (!UIManager.game.units.isOpen && GameManager.game.mode == GameControl.eMode.combat && UIManager.game.input.selectionCount == 2)
            {
                SetLabelVisibility(false);
            }
            else
            {
                SetLabelVisibility(true);
            }
        }

        // Labels and countries share indices because both arrays come from
        // PackManager.map.countries in Enter; the bounds check skips labels past the end of the
        // country array.
        for (int i = 0; i < _labelsApp.Length; i++)
        {
            if (i < PackManager.map.countries.Length)
            {
                _labelsApp[i].player = PackManager.map.countries[i].player;
                _labelsApp[i].units = PackManager.map.countries[i].units;
                _labelsApp[i].highlighted = PackManager.map.countries[i].highlighted;
            }
        }
    }

    /// <summary>
    /// The chosen label's icon goes to the second-to-last sibling slot and its units text to the
    /// last (with 50 children, 48 and 49), so the text draws over the icon; every other label goes
    /// back to the sibling indices stored when it was created.
    /// </summary>
    public void SetLabelDepthToTop(GameMapLabelInfo itemTop)
    {
        foreach (var item in _labelsApp)
        {
            if (item == itemTop)
            {
                item.icon.transform.SetSiblingIndex(item.icon.transform.parent.childCount - 1 - 1);
                item.unitsLabel.transform.SetSiblingIndex(item.unitsLabel.transform.parent.childCount - 1);
            }
            else
            {
                item.icon.transform.SetSiblingIndex(item.iconIndex);
                item.unitsLabel.transform.SetSiblingIndex(item.labelIndex);
            }
        }
    }

    public void SetLabelVisibility(bool isVisible)
    {
        foreach (var item in _labelsApp)
        {
            item.SetVisible(isVisible);
        }
    }

    public void SetCastLabelsVisible(bool isVisible)
    {
        foreach (var item in _labelsCast)
        {
            item.ForceVisible(true);
        }
        foreach (var item in _labelsCastContinents)
        {
            item.ForceVisible(true);
        }
    }

    /// <summary>
    /// SetParent keeps the world transform by default, so local scale and rotation are reset to
    /// identity afterwards; the first sibling draws behind the parent's other children and the last
    /// draws in front.
    /// </summary>
    protected void ResetTransform(Transform transform, Transform trParent, bool isFirstSibling)
    {
        transform.SetParent(trParent);
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;
        if (isFirstSibling)
        {
            transform.SetAsFirstSibling();
        }
        else
        {
            transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Clones the icon, units and territory templates under this module, the icon first so it sits
    /// behind and both texts last, and records the icon and units sibling indices that
    /// SetLabelDepthToTop later restores.
    /// </summary>
    GameMapLabelInfo CreateLabel(int idx, Country country)
    {
        GameObject goIcon = go.transform.Find("imgIcon").gameObject;
        GameObject goUnits = go.transform.Find("txtUnits").gameObject;
        GameObject goTerritory = go.transform.Find("txtTerritory").gameObject;
        var imgIcon = GameObject.Instantiate(goIcon).GetComponent<Image>();
        var txtUnits = GameObject.Instantiate(goUnits).GetComponent<TextMeshProUGUI>();
        var txtTerritory = GameObject.Instantiate(goTerritory).GetComponent<TextMeshProUGUI>();

        ResetTransform(imgIcon.transform, go.transform, true);
        ResetTransform(txtUnits.transform, go.transform, false);
        ResetTransform(txtTerritory.transform, go.transform, false);

        var result = new GameMapLabelInfo(go.transform, country, imgIcon, txtUnits, txtTerritory, _labelsCast[idx])
        {
            camera = Camera.main,
            canvas = UIManager.game.canvas,
            iconIndex = imgIcon.transform.GetSiblingIndex(),
            labelIndex = txtUnits.transform.GetSiblingIndex()
        };

        // The territory name follows the user language, and any language without its own field
        // falls back to the default name.
        if (RiskUser.language == DTranslation.eLanguage.de)
            txtTerritory.text = country.name_de;
        else if (RiskUser.language == DTranslation.eLanguage.fr)
            txtTerritory.text = country.name_fr;
        else if (RiskUser.language == DTranslation.eLanguage.es)
            txtTerritory.text = country.name_es;
        else if (RiskUser.language == DTranslation.eLanguage.it)
            txtTerritory.text = country.name_it;
        else
            txtTerritory.text = country.name;

        // The country keeps a reference to its own app label.
        country.labelApp = result;
        return result;
    }

    /// <summary>
    /// Clones the four continent templates, fills the localized name and the bonus, puts both
    /// images behind and both texts in front, then sizes the name image from the name text.
    /// </summary>
    GameMapContinentInfo CreateContinent(int idx, Continent continent)
    {
        GameObject goBonus = go.transform.Find("imgContinentBonus").gameObject;
        GameObject goBonusTxt = go.transform.Find("txtContinentBonus").gameObject;
        GameObject goName = go.transform.Find("imgContinentName").gameObject;
        GameObject goNameTxt = go.transform.Find("txtContinentName").gameObject;

        var bonus = GameObject.Instantiate(goBonus).GetComponent<Image>();
        var txtBonus = GameObject.Instantiate(goBonusTxt).GetComponent<TextMeshProUGUI>();
        var imgName = GameObject.Instantiate(goName).GetComponent<Image>();
        var txtName = GameObject.Instantiate(goNameTxt).GetComponent<TextMeshProUGUI>();

        if (RiskUser.language == DTranslation.eLanguage.de)
            txtName.text = continent.name_de;
        else if (RiskUser.language == DTranslation.eLanguage.fr)
            txtName.text = continent.name_fr;
        else if (RiskUser.language == DTranslation.eLanguage.es)
            txtName.text = continent.name_es;
        else if (RiskUser.language == DTranslation.eLanguage.it)
            txtName.text = continent.name_it;
        else
            txtName.text = continent.name;

        // A bonus of 5 shows as "+5".
        txtBonus.text = "+" + continent.bonus;

        // Canvases are updated after the texts change and before the name text's width is read
        // below.
        Canvas.ForceUpdateCanvases();

        ResetTransform(bonus.transform, go.transform, true);
        ResetTransform(imgName.transform, go.transform, true);
        ResetTransform(txtBonus.transform, go.transform, false);
        ResetTransform(txtName.transform, go.transform, false);

        float size_x = txtName.rectTransform.sizeDelta.x;
        float size_y = imgName.rectTransform.sizeDelta.y;

        // The name image is the text width plus 36, e.g. text 120 wide gives an image 156 wide;
        // its height stays the template's.
        imgName.rectTransform.sizeDelta = new Vector2(size_x + 36, size_y);

        return new GameMapContinentInfo(continent, bonus, txtBonus, imgName, txtName)
        {
            camera = Camera.main,
            canvas = UIManager.game.canvas
        };
    }

    /// <summary>
    /// Clones come from the cast units container rather than this module, with the icon placed
    /// first and the units text last.
    /// </summary>
    GameMapLabelInfoCast CreateLabelCast(int idx, Country country)
    {
        GameObject goContainer = UIManagerCast.game.unitsContainer.gameObject;
        GameObject goIcon = goContainer.transform.Find("imgIcon").gameObject;
        GameObject goUnits = goContainer.transform.Find("txtUnits").gameObject;
        var imgIcon = GameObject.Instantiate(goIcon).GetComponent<Image>();
        var txtUnits = GameObject.Instantiate(goUnits).GetComponent<TextMeshProUGUI>();

        ResetTransform(imgIcon.transform, goContainer.transform, true);
        ResetTransform(txtUnits.transform, goContainer.transform, false);

        return new GameMapLabelInfoCast(imgIcon, txtUnits, country)
        {
            camera = UIManagerCast.camera,
            canvas = UIManagerCast.game.canvas,
        };
    }

    /// <summary>
    /// Clones the cast continent label, then moves its white backdrop, black backdrop, bonus text
    /// and overlay parts into four separate group containers, each part appended last so continents
    /// created later draw over earlier ones within each group.
    /// </summary>
    GameMapContinentInfoCast CreateContinentCast(int idx, Continent continent)
    {
        GameObject goContainer = UIManagerCast.game.transform.Find("ContinentsContainer").gameObject;
        GameObject goLabel = UIManagerCast.game.transform.Find("continentLabel").gameObject;
        var tBGWhite = goContainer.transform.Find("group_BGWhite");
        var tBGBlack = goContainer.transform.Find("group_BGBlack");
        var tBGTxtBonus = goContainer.transform.Find("group_BGTxtBonus");
        var tImgOverlay = goContainer.transform.Find("group_Overlay");

        goLabel = GameObject.Instantiate(goLabel);

        Canvas.ForceUpdateCanvases();

        var result = new GameMapContinentInfoCast(continent, goLabel)
        {
            camera = UIManagerCast.camera,
            canvas = UIManagerCast.game.canvas,
        };

        ResetTransform(goLabel.transform, goContainer.transform, true);
        ResetTransform(result.bgWhite.transform, tBGWhite.transform, false);
        ResetTransform(result.bgBlack.transform, tBGBlack.transform, false);
        ResetTransform(result.txtBonus.transform, tBGTxtBonus.transform, false);
        ResetTransform(result.imgOverlay.transform, tImgOverlay.transform, false);

        return result;
    }

    /// <summary>
    /// Selection sort: each pass takes the remaining label whose country has the smallest z, and
    /// the reversed list runs from largest z to smallest, e.g. z values 3, 1, 2 become 3, 2, 1.
    /// </summary>
    void DepthSortCastLabels()
    {
        List<GameMapLabelInfoCast> itemsFarthest = new List<GameMapLabelInfoCast>(_labelsCast);
        List<GameMapLabelInfoCast> itemsFarthestSorted = new List<GameMapLabelInfoCast>();
        while (itemsFarthest.Count > 0)
        {
            var itemFarthest = itemsFarthest[0];
            for (int i = 0; i < itemsFarthest.Count; i++)
            {
                if (itemsFarthest[i].country.position.z < itemFarthest.country.position.z)
                    itemFarthest = itemsFarthest[i];
            }
            itemsFarthest.Remove(itemFarthest);
            itemsFarthestSorted.Add(itemFarthest);
        }
        itemsFarthestSorted.Reverse();
        // Setting icon i to index i leaves the icons at sibling indices 0 to n-1 in sorted order,
        // so icons of smaller-z countries draw over larger-z ones, and all the texts end up after
        // the icons.
        for (int i = 0; i < itemsFarthestSorted.Count; i++)
        {
            itemsFarthestSorted[i].img.transform.SetSiblingIndex(i);
            itemsFarthestSorted[i].txt.transform.SetSiblingIndex(i + 1);
        }
    }

    /// <summary>
    /// Switches the seven templates that Enter clones and, when casting is enabled and a cast game
    /// exists, the cast templates too.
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

        if (UIManagerCast.isEnabled && UIManagerCast.game != null)
        {
            GameObject goContainer = UIManagerCast.game.unitsContainer.gameObject;
            goContainer.transform.Find("imgIcon").gameObject.SetActive(isVisible);
            goContainer.transform.Find("txtUnits").gameObject.SetActive(isVisible);
            goContainer.transform.parent.transform.Find("continentLabel").gameObject.SetActive(isVisible);
        }
    }

    void SetHighlight(eHighLight type)
    {
        if (PackManager.map == null)
            return;

        // Unowned countries are counted first, so claimable can fall back once none remain: with 0
        // unowned, every country of the current player is highlighted instead.
        int claimableHighlighted = 0;
        if (type == eHighLight.claimable)
        {
            foreach (Country country in PackManager.map.countries)
            {
                if (country.player == null)
                    claimableHighlighted++;
            }
        }

        foreach (Country country in PackManager.map.countries)
        {
            if (type == eHighLight.none)
            {
                country.highlighted = false;
            }
            else if (type == eHighLight.deployable)
            {
                // Deployable means owned by the current player, and only while that player still
                // has units to place.
                country.highlighted = country.player == GameManager.game.player && GameManager.game.player.Units > 0;
            }
            else if (type == eHighLight.claimable)
            {
                country.highlighted = country.player == null || (claimableHighlighted == 0 && country.player == GameManager.game.player);
                country.selected = false;
            }
            else if (type == eHighLight.attackOrigin)
            {
                // An attack origin is an own country with more than one unit and at least one
                // neighbour owned by someone else: 3 units and one foreign link qualifies, 1 unit
                // never does; a selected country that stops qualifying is deselected.
                int countryEnemyCount = 0;
                foreach (Country link in country.links)
                {
                    countryEnemyCount += link.player != GameManager.game.player ? 1 : 0;
                }

                country.highlighted = country.units > 1 && country.player == GameManager.game.player && countryEnemyCount > 0;
                if (!country.highlighted && country.selected)
                    country.selected = false;
            }
            else if (type == eHighLight.fortifyOrigin)
            {
                // A fortify origin is an own country with more than one unit and at least one
                // neighbour also owned by the current player; types not handled here leave
                // highlights unchanged.
                int BorderingEnemyTerritories = 0;
                foreach (Country link in country.links)
                {
                    BorderingEnemyTerritories += link.player == GameManager.game.player ? 1 : 0;
                }

                country.highlighted = country.units > 1 && country.player == GameManager.game.player && BorderingEnemyTerritories > 0;
            }
        }
    }

    /// <summary>
    /// For attackTarget, countries already selected and other countries of the same owner that can
    /// still attack stay highlighted, and the rest light up only if they border the given country
    /// and belong to another player. For fortifyTarget, same-owner countries connected to it light
    /// up, plus the country itself. Any other type clears every highlight.
    /// </summary>
    void SetHighlight(eHighLight type, Country country)
    {
        foreach (Country item in PackManager.map.countries)
        {
            if (type == eHighLight.attackTarget)
            {
                if (UIManager.game.input.selectedCountries.Contains(item) || (item.player == country.player && item.units > 1 && item.CountEnemies > 0))
                {
                    item.highlighted = true;
                    continue;
                }
                item.highlighted = country.links.Contains(item) && item.player != GameManager.game.player;
            }
            else if (type == eHighLight.fortifyTarget)
            {
                var isHighlighted = country.player == item.player && PackManager.IsConnected(country, item);
                item.highlighted = isHighlighted || item == country;
            }
            else
            {
                item.highlighted = false;
            }
        }
    }

    /// <summary>
    /// Highlights exactly the listed countries and marks them selected only when isSelected is
    /// true; an empty list clears every highlight and selection.
    /// </summary>
    void SetHighlight(bool isSelected, params Country[] countries)
    {
        foreach (var country in PackManager.map.countries)
        {
            country.highlighted = countries.Contains(country);
            country.selected = countries.Contains(country) && isSelected;
        }
    }
}
