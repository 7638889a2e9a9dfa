/*
 * Drives the battle overlay: two side panels, one per country in the fight, each with an avatar
 * ring, rank, unit counter and alliance flags, plus six 3D soldier figures standing on the map,
 * three per side, a fading vignette and map arrows. Init builds everything once by cloning the
 * attack panel into a defense panel and one soldier into six, then hides the module. Callers fill
 * both sides with SetupPlayer before Show, because Show and UpdatePlayers read the stored
 * countries. SetupFigures and the battle steps built on it place figures only while exactly two
 * countries are selected in the game control, taking the first as attacker and the second as
 * defender.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;

using UnityEngine.SceneManagement;

public class UiModule_attackPlayers : UiModule
{
    Image imgVignette;

    public UiMapArrow[] arrowsBattle;
    public UiMapArrow[] arrowsLinked;
    /// <summary>
    /// Slot 0 feeds the left panel and slot 1 the right; both must be set before Show or
    /// UpdatePlayers, which dereference them.
    /// </summary>
    CmpCountry[] sidePlayers = new CmpCountry[2];

    RectTransform[] sideRectTransforms = new RectTransform[2];
    /// <summary>
    /// Slots 0-2 are attacker figures drawing with matSoldiersA and slots 3-5 defender figures
    /// drawing with matSoldiersB.
    /// </summary>
    GameObject[] goSoliders = new GameObject[6];
    /// <summary>
    /// Each side owns one material copy, so a texture offset set through any figure recolours all
    /// three figures of that side at once.
    /// </summary>
    Material matSoldiersA;
    Material matSoldiersB;
    public List<GameObject> attackerFigures;
    public List<GameObject> defenderFigures;
    public GameObject[] maskClears = new GameObject[2];

    CmpAvatarRing[] avatars = new CmpAvatarRing[2];
    public CharacterAnimation[] characterAnimations = new CharacterAnimation[2];
    public Image[] leftAllianceFlags = new Image[2];
    public Image[] leftAllianceIcons = new Image[2];
    public Image[] rightAllianceFlags = new Image[2];
    public Image[] rightAllianceIcons = new Image[2];

    CmpTicker[] unitTickers = new CmpTicker[2];
    /// <summary>
    /// Yaw offsets in degrees, indexed by a figure's slot within its side, so that slot must stay
    /// below 3.
    /// </summary>
    float[] randomFigureRotationOffset = new float[] {
        -15, 5, -7
    };
    public Player leftPlayer { get { return sidePlayers[0].player; } }
    public Player rightPlayer { get { return sidePlayers[1].player; } }
    public RectTransform leftContainer { get { return sideRectTransforms[0]; } }
    public RectTransform rightContainer { get { return sideRectTransforms[1]; } }
    public CharacterAnimation leftAvatar { get { return characterAnimations[0]; } }
    public CharacterAnimation rightAvatar { get { return characterAnimations[1]; } }

    /// <summary>
    /// True when both panels hold the same player; Show then returns without opening.
    /// </summary>
    private bool isInvalid { get { return sidePlayers[0].player == sidePlayers[1].player; } }
    /// <summary>
    /// Null unless exactly two countries are selected; the attacker is the first selection and the
    /// defender the second.
    /// </summary>
    private CmpCountry countryAttacker { get { if (UiManager.game != null && UiManager.game.control.selectionCount == 2) return UiManager.game.control.selectionCountries[0]; return null; } }
    private CmpCountry countryDefendent { get { if (UiManager.game != null && UiManager.game.control.selectionCount == 2) return UiManager.game.control.selectionCountries[1]; return null; } }

    public override void Init()
    {
        go.transform.localPosition = Vector3.zero;
        imgVignette = Get<Image>(go, "vignette");
        imgVignette.enabled = false;
        sideRectTransforms[0] = (RectTransform)go.transform.Find("playerAttack");
        // The clone copies the whole child hierarchy, so every child path looked up below exists
        // under both panels.
        sideRectTransforms[1] = (RectTransform)GameObject.Instantiate(sideRectTransforms[0].gameObject).transform;

        sideRectTransforms[1].SetParent(sideRectTransforms[0].parent);
        sideRectTransforms[1].localScale = Vector3.one;
        sideRectTransforms[1].name = "playerDefense";
        // The clone is re-anchored at its parent's top-right, and the two panels start offset by
        // half their width to opposite sides.
        sideRectTransforms[1].anchorMin = new Vector2(1, 1);
        sideRectTransforms[1].anchorMax = new Vector2(1, 1);
        sideRectTransforms[0].anchoredPosition = new Vector2(-sideRectTransforms[0].sizeDelta.x / 2, 0);
        sideRectTransforms[1].anchoredPosition = new Vector2(sideRectTransforms[1].sizeDelta.x  / 2, 0);

        avatars[0] = sideRectTransforms[0].GetComponentInChildren<CmpAvatarRing>();
        avatars[1] = sideRectTransforms[1].GetComponentInChildren<CmpAvatarRing>();
        avatars[1].transform.localScale = Vector3.one;
        avatars[0].SetDirection(false);
        avatars[1].SetDirection(true);
        maskClears[0] = Get<Transform>(avatars[0].gameObject, "ring/maskClear").gameObject;
        maskClears[1] = Get<Transform>(avatars[1].gameObject, "ring/maskClear").gameObject;
        maskClears[0].SetActive(false);
        maskClears[1].SetActive(false);

        characterAnimations[0] = avatars[0].Animation();
        characterAnimations[1] = avatars[1].Animation();

        // Both counters start at zero, so the first SetupPlayer call counts up from 0.
        unitTickers[0] = leftContainer.GetComponentInChildren<CmpTicker>();
        unitTickers[0].Init(0, 0);
        unitTickers[1] = rightContainer.GetComponentInChildren<CmpTicker>();
        unitTickers[1].Init(0, 0);

        
        leftAllianceFlags[0] = Get<Image>(sideRectTransforms[0].gameObject, "waistRing/allianceFlag_left");
        leftAllianceFlags[1] = Get<Image>(sideRectTransforms[0].gameObject, "waistRing/allianceFlag_right");
        rightAllianceFlags[0] = Get<Image>(sideRectTransforms[1].gameObject, "waistRing/allianceFlag_left");
        rightAllianceFlags[1] = Get<Image>(sideRectTransforms[1].gameObject, "waistRing/allianceFlag_right");

        leftAllianceIcons[0] = Get<Image>(leftAllianceFlags[0].gameObject, "imgShake");
        leftAllianceIcons[1] = Get<Image>(leftAllianceFlags[1].gameObject, "imgShake");
        rightAllianceIcons[0] = Get<Image>(rightAllianceFlags[0].gameObject, "imgShake");
        rightAllianceIcons[1] = Get<Image>(rightAllianceFlags[1].gameObject, "imgShake");

        leftAllianceFlags[0].gameObject.SetActive(false);
        leftAllianceFlags[1].gameObject.SetActive(false);
        rightAllianceFlags[0].gameObject.SetActive(false);
        rightAllianceFlags[1].gameObject.SetActive(false);

        goSoliders[0] = go.transform.Find("goSolider0").gameObject;
        for(int i = 1; i < goSoliders.Length; i++)
        {
            // Five clones join the template, filling all six slots.
            goSoliders[i] = GameObject.Instantiate(goSoliders[0].gameObject);
        }

        // Copying the shared material twice keeps per-side colour changes off the original asset.
        Material sharedMaterial = goSoliders[0].GetComponent<MeshRenderer>().sharedMaterial;
        matSoldiersA = new Material(sharedMaterial);
        matSoldiersB = new Material(sharedMaterial);
        
        for(int i = 0; i < goSoliders.Length; i++)
        {
            goSoliders[i].SetActive(false);
            if (i < 3)
            {
                goSoliders[i].GetComponent<MeshRenderer>().sharedMaterial = matSoldiersA;
            }
            else
            {
                goSoliders[i].GetComponent<MeshRenderer>().sharedMaterial = matSoldiersB;
            }
            // Figures are detached from the UI so they can be placed at world positions on the
            // map; 0.19 matches the full size used by SetFigureVisbility.
            goSoliders[i].transform.SetParent(null);
            goSoliders[i].transform.localScale = Vector3.one * 0.19f;
        }

        arrowsBattle = UiMapArrow.Create(go.transform.Find("quadAttack").gameObject, 0.7f, 1);
        arrowsLinked = UiMapArrow.Create(go.transform.Find("quadAttack").gameObject, 2.1f, 10);
        
        // Init ends hidden, with the vignette fading out and no figures shown.
        Hide();
    }

    public override void Update()
    {
        base.Update();
        // Arrows advance only while the module's object is active.
        if (go.activeSelf)
        {   
            arrowsBattle.Update();
            arrowsLinked.Update();
        }
    }

        
    /// <summary>
    /// Stores the country for the side, updates its counter, then, unless the dice or tray is open,
    /// refreshes the circle, avatar, colour and rank. It finishes by deactivating the panel, but on
    /// the early return the panel stays active.
    /// </summary>
    public void SetupPlayer(int idx, CmpCountry country)
    {
        sidePlayers[idx] = country;

        sideRectTransforms[idx].gameObject.SetActive(true);

        Image imgCircle = Get<Image>(sideRectTransforms[idx].gameObject, "waistRing/imgCircle");
        Image imgRank = Get<Image>(sideRectTransforms[idx].gameObject, "waistRing/imgCircle/imgRank");

        // True when the country belongs to the device's own player and is the first selection; its
        // counter then shows one unit less, e.g. 5 units displays 4.
        bool isArmyMove = country.player.isDevice && UiManager.game.control.selectionCount >= 1 && UiManager.game.control.selectionCountries[0] == country;

        int targetUnits = country.units;
        int destUnits = isArmyMove ? targetUnits - 1 : targetUnits;

        int currentText;

        // The second argument is true when the shown number is below the new one (3 to 5 gives
        // true, 5 to 4 false) and also when the shown text is not a number.
        if (int.TryParse(unitTickers[idx].currentDisplayedText, out currentText))
        {
            unitTickers[idx].SetText( destUnits.ToString(), currentText < destUnits );
        }
        else
        {
            unitTickers[idx].SetText( destUnits.ToString(), true );
        }

        // A zero count leaves the previous outline colour in place.
        if (destUnits != 0)
        {
            unitTickers[idx].SetFontOutline(0.5f, UiColors.GetFontOutlineColor(country.player.idxColor));
        }

        if (UiManager.game.attackDice.isOpen || UiManager.game.attackTray.isTrayOpen)
            return;

        imgCircle.sprite = Assets.Get<Sprite>("game_circle_smal_" + country.player.idxColor);

        // A non-negative index picks a built-in avatar. Otherwise the image loads from the
        // player's URL, and the callback may set it after this method has returned.
        if(country.player.avatarIdx > -1)
        {
            avatars[idx].SetAvatar(Data.avatars[country.player.avatarIdx], (Config.AvatarColor)country.player.idxColor, 5);
        }
        else
        {
            Assets.GetAvatarTexture(country.player.avatarUrl, (tex) => {
                avatars[idx].SetAvatarImage(tex);
            });
        }
        avatars[idx].SetColor(country.player.idxColor);

        imgRank.sprite = country.player.spriteRank;

        sideRectTransforms[idx].gameObject.SetActive(false);
    }

    /// <summary>
    /// Re-runs SetupPlayer for both stored countries and turns off all four alliance flags.
    /// </summary>
    public void UpdatePlayers()
    {
        SetupPlayer(0, sidePlayers[0]);
        SetupPlayer(1, sidePlayers[1]);
        
        for(int i = 0; i < 2; i++)
        {
            leftAllianceFlags[i].gameObject.SetActive(false);
            rightAllianceFlags[i].gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Rebuilds both figure lists on each call. Counts above 3 show three figures, and slots past
    /// the count shrink away. With keepOldColours the side materials keep their current offset. If
    /// the selection is not exactly two countries, the lists stay empty and no figure changes.
    /// </summary>
    public void SetupFigures(int countAttack, int countDefend, bool keepOldColours = false)
    {
        attackerFigures = new List<GameObject>();
        defenderFigures = new List<GameObject>();

        if (countryAttacker != null && countryDefendent != null)
        {
            for(int i = 0; i < 3; i++)
            {
                if (i < countAttack)
                {   
                    // Setup the positions of Attacking nations
                    
                    SetFigurePlacement(countryAttacker, countryDefendent, i, i, countAttack);
                    SetFigureVisbility(goSoliders[i], true);
                    
                    if (!keepOldColours)
                    {
                        SetFigureTexture(i, countryAttacker.player.idxColor);
                    }

                    attackerFigures.Add(goSoliders[i]);
                }
                else
                {
                    SetFigureVisbility(goSoliders[i], false);
                }
            }
            for(int i = 0; i < 3; i++)
            {
                if (i < countDefend)
                {
                    // Setup the positions of Defending nations
                    SetFigurePlacement(countryDefendent, countryAttacker, i + 3, i, countDefend);
                    SetFigureVisbility(goSoliders[i + 3], true);
                    
                    if (!keepOldColours)
                    {
                        SetFigureTexture(i + 3, countryDefendent.player.idxColor);
                    }
                    
                    defenderFigures.Add(goSoliders[i + 3]);
                }
                else
                {
                    SetFigureVisbility(goSoliders[i + 3], false);
                }
            }

            // The pop-in sound plays on every call that reaches the loops, even when no figure
            // changes.
            Data.audio.sfx_GameBattleTroopPopin.Play();
        }
    }

    /// <summary>
    /// After Init only two materials exist, so the texture is set on matSoldiersA three times and
    /// on matSoldiersB three times.
    /// </summary>
    public void SetupFigureAndTextures(Mesh meshFigure, Texture textureFigure)
    {
        for(int i = 0; i < goSoliders.Length; i++)
        {
            goSoliders[i].GetComponent<MeshFilter>().sharedMesh = meshFigure;
            goSoliders[i].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", textureFigure);
        }
    }

    private void SetFigureVisbility(GameObject goFigure, bool isVisible)
    {
        float scaleMin = 0.01f;
        float scaleMax = 0.19f;
        // Only a change of state, or a figure still shrinking, animates, so calling again with the
        // same visibility does not restart the pop-in or pop-out.
        if (isVisible && !goFigure.activeSelf)
        {
            goFigure.SetActive(true);
            goFigure.transform.localScale = Vector3.one * scaleMin;
            goFigure.transform.DOScale(Vector3.one * scaleMax, Data.ani.gameAttackTrayFiguresIn.duration)
                .SetCurve(Data.ani.gameAttackTrayFiguresIn, "scale");
        }
        else if (goFigure.activeSelf && !isVisible)
        {
            goFigure.transform.DOScale(Vector3.one * scaleMin, Data.ani.gameAttackTrayFiguresOut.duration)
                .SetCurve(Data.ani.gameAttackTrayFiguresOut, "scale")
                .SetId(goFigure)
                .OnComplete(() =>
                {
                    goFigure.SetActive(false);
                });
        }
        else if (isVisible && DOTween.Kill(goFigure) > 0)
        {
            goFigure.transform.DOScale(Vector3.one * scaleMax, Data.ani.gameAttackTrayFiguresIn.duration)
                .SetCurve(Data.ani.gameAttackTrayFiguresIn, "scale");
        }
    }

    /// <summary>
    /// Inactive figures jump to their spot and active ones glide there over 0.25 s; yaw comes from
    /// the line between the two countries.
    /// </summary>
    private void SetFigurePlacement(CmpCountry country, CmpCountry countryTarget, int idxTotal, int idx, int count)
    {
        Vector3 pos = GetFigurePosition(country, countryTarget, idx, count);
        
        if (!goSoliders[idxTotal].activeSelf)
        {
            goSoliders[idxTotal].transform.position = pos;
        }
        else
        {
            goSoliders[idxTotal].transform.DOMove(pos, 0.25f);
        }

        Vector3 A = country.transform.position;
        Vector3 B = countryTarget.transform.position;
        // Example: A at (0,0,0) and B at (10,0,0) give C = (0,0,-1), flipped to (0,0,1). Its
        // heading is 0, so the yaw is -90, and slot 0 adds -15 for -105. Swapping A and B negates
        // C and the flip undoes that, so both sides get the same base yaw.
        Vector3 C = Vector3.Cross(A - B, Vector3.up).normalized;
        
        if (C.z < 0)
            C *= -1;
            
        float angY = Quaternion.LookRotation(C, Vector3.up).eulerAngles.y - 90;


        angY += randomFigureRotationOffset[idx];
        
        goSoliders[idxTotal].transform.localEulerAngles = Vector3.up * angY + Vector3.right * 270;
    }

    /// <summary>
    /// With enough predefined troop spots, the idx-th nearest spot to the target is used. Otherwise
    /// figures are spread on a circle of radius 26 around the country, and a single figure sits at
    /// the centre. Height is always 24.5.
    /// </summary>
    private Vector3 GetFigurePosition(CmpCountry country, CmpCountry countryTarget, int idx, int count)
    {
        float h = 24.5f;

        if (country.PosTroops.Length >= idx + 1)
        {
            List<Vector3> posTroops = new List<Vector3>(country.PosTroops);
            posTroops = posTroops.OrderBy(new System.Func<Vector3, float>((pos) => {
                return Vector3.Distance(pos, countryTarget.transform.position);
            })).ToList();
            
            return new Vector3( posTroops [ idx ].x, h, posTroops [ idx ].z);
        }
        else
        {
            float dist = count == 1 ? 0 :  26.0f;
            // For count 3 and idx 1 the angle is 120 degrees, giving an offset of about (-13, 0,
            // 22.5).
            float ang = (idx * (360.0f / count)) * Mathf.Deg2Rad;

            Vector3 pos = country.position + new Vector3 (Mathf.Cos(ang), 0, Mathf.Sin(ang)) * dist + Vector3.up*3;
            // Overwrites the height, so the upward offset added above has no effect.
            pos.y = h;
            return pos;
        }
    }

    /// <summary>
    /// Selects a cell of the figure atlas, which is four cells wide and two high. Example: idxColor
    /// 5 gives column 2 and row 1, so the offset is (0.5, 0.5) with scale (0.25, 0.5). The change
    /// lands on the side's shared material.
    /// </summary>
    private void SetFigureTexture(int idxSolider, int idxColor)
    {
        Material sharedMaterial = goSoliders[idxSolider].GetComponent<MeshRenderer>().sharedMaterial;

        float idx = idxColor;
        float x = Mathf.FloorToInt(idx / 2);
        float y = idx % 2;
        sharedMaterial.SetTextureOffset("_MainTex", new Vector2(x * 512.0f / 2048.0f, y * 512.0f / 1024.0f));
        sharedMaterial.SetTextureScale("_MainTex", new Vector2(0.25f, 0.5f));
    }
    
    /// <summary>
    /// Example: 3 attackers and 2 defenders lead to SetupFigures(3, 1, true); the count never drops
    /// below zero.
    /// </summary>
    public void DestroyDefender()
    {
        SetupFigures(attackerFigures.Count, Mathf.Max(0, defenderFigures.Count - 1), true);
    }

    /// <summary>
    /// Unlike DestroyDefender this passes false, so both sides' colours are reapplied from the
    /// current selection.
    /// </summary>
    public void DestroyAttacker()
    {
        SetupFigures(Mathf.Max(0, attackerFigures.Count - 1), defenderFigures.Count, false);
    }

    /// <summary>
    /// First shows the starting attackers with no defenders. After 0.25 s it shows the new attacker
    /// count and one defender, then paints all six figures in the attacker's colour. Because
    /// materials are shared per side, the remaining defender figure takes that colour too.
    /// </summary>
    public void MoveFigure(Player attackingPlayer, Player defendingPlayer, int initialUnitsAttack, int initialUnitsADefend, int newUnitsAttack, int newUnitsDefend)
    {
        SetupFigures(initialUnitsAttack, 0, false);
        DOVirtual.DelayedCall(0.25f, () => {
            SetupFigures(newUnitsAttack, 1, false);
            
            for(int i = 0; i < 6; i++)
            {
                SetFigureTexture(i, attackingPlayer.idxColor);
            }
        }); 

    }
    /// <summary>
    /// Deactivates at once, with no shrink animation.
    /// </summary>
    public void HideFigures()
    {
        foreach (GameObject item in goSoliders)
        {
            item.SetActive(false);
        }
    }
    public void ShowAvatars()
    {
        // Killing the panel tweens stops a running HideAvatars slide before its OnComplete can
        // switch the panel off again.
        sideRectTransforms[0].DOKill();
        sideRectTransforms[1].DOKill();
        sideRectTransforms[0].gameObject.SetActive(true);
        sideRectTransforms[1].gameObject.SetActive(true);
        
        // After a 0.25 s delay, both panels slide over 0.5 s to 220 units inward from their
        // anchors.
        sideRectTransforms[0].DOAnchorPos(new Vector2(220 , 0), 0.5f).SetDelay(0.25f);
        sideRectTransforms[1].DOAnchorPos(new Vector2(-220, 0), 0.5f).SetDelay(0.25f);        
    }

    public void HideAvatars()
    {
        // Each panel deactivates only once its 0.5 s slide-out has finished.
        sideRectTransforms[0].DOAnchorPos(new Vector2(-220, 0), 0.5f).OnComplete(()=>
        {
            sideRectTransforms[0].gameObject.SetActive(false);
        });
        
        sideRectTransforms[1].DOAnchorPos(new Vector2(220, 0), 0.5f).OnComplete(()=>
        {
            sideRectTransforms[1].gameObject.SetActive(false);
        });
    }

    public void Show()
    {
        // fade in bkg
        if (isInvalid) return; //lets prevent this accidentally emerging through other paths of clicking country
        
        ShowAvatars();
        
        // Resets the tint to white while keeping the current alpha, so the fade resumes from
        // wherever a previous fade left it.
        imgVignette.color = new Color(1, 1, 1, imgVignette.color.a);
        imgVignette.enabled = true;
        imgVignette.DOFade(1.0f, 0.5f);
        
        // In a tutorial game the battle-mode hint shows only until it has been seen.
        if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack5_battleMode.HasBeenSeen)
        {
            UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack5_battleMode);
        }
    }

    /// <summary>
    /// Hides the figures at once, while the panels and vignette animate out over 0.5 s. The battle
    /// arrows are hidden and any open tooltip is closed.
    /// </summary>
    public void Hide()
    {
        // fade out bkg
        HideFigures();
        HideAvatars();
        
        imgVignette.DOFade(0, 0.5f).OnComplete(() => {
            imgVignette.enabled = false;
        });

        HideFigures();
        arrowsBattle.SetupArrowsHide();
        UiManager.overlay.tooltip.Close();
    }

    /// <summary>
    /// Same effect as Hide.
    /// </summary>
    public void ForceClose()
    {
        Hide();
    }
}
