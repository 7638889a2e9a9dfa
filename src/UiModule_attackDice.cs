/*
 * Plays the dice animation for one attack between a left and a right player. Init builds six dice
 * (indices 0–2 left, 3–5 right) and four shard effects, each with its own material copy, plus a
 * camera that draws only the "Dice" layer over the main camera. ShowDice stops any running
 * sequence held in lastCaroutine and starts IShowDice, so only one coroutine runs at a time. That
 * coroutine waits for the main camera to settle, rolls the dice, pairs them highest against
 * highest, and schedules throws, explosions and avatar reactions. It ends in SetupAttackDiceEnd,
 * which hides the module and returns control to the attack tray and network state. Init must run
 * before ShowDice or SetDiceTextures, since both use the arrays it fills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UiModule_attackDice : UiModule
{
    private CanvasGroup canvasGroup;

    private Transform diceContainer;
    /// <summary>
    /// Filled in Init in the order attack 1–3, then defend 1–3, so index i + 3 is the right-side
    /// die paired with left die i.
    /// </summary>
    private GameObject[] goDice;
    /// <summary>
    /// Only the first two pairs have shards: indices 0–1 belong to left dice 0–1, and indices 2–3
    /// belong to right dice 3–4.
    /// </summary>
    private GameObject[] goShards;
    private Camera cameraDice;
    /// <summary>
    /// One material instance per die, so each die can get its own face texture and intensity
    /// without changing the others.
    /// </summary>
    private Material[] matDice = new Material[6];
    private Vector3[] initPosDice = new Vector3[6];
    private Animation[] animDice = new Animation[6];
    private GameObject[] goGlow = new GameObject[6];
    private Material[] matGlow = new Material[6];
    private Animation[] animShards = new Animation[4];
    private ParticleSystem[] particleShards = new ParticleSystem[4];

    /// <summary>
    /// Non-null while a sequence is running; isInSequence reads this, and SetupAttackDiceEnd uses
    /// it as a guard.
    /// </summary>
    private IEnumerator lastCaroutine;
    /// <summary>
    /// Set at the start of each sequence, passed to OnAttackFinished at the end, then cleared.
    /// </summary>
    private Player lastPlayerDefense;

    public bool IsVisible
    {
        get
        {
            // Checks activation only, unlike isOpen, which also needs full alpha, so this is
            // already true during the fade-in.
            return this.go.activeSelf;
        }
    }

    public override void Init()
    {
        go.transform.localPosition = Vector3.zero;
        this.canvasGroup = go.GetComponent<CanvasGroup>();

        // Dice
        this.diceContainer = Get<Transform>(go, "DiceContainer");
        this.goDice = new GameObject[] {
            Get<Transform>(diceContainer.gameObject, "diceAttack1").gameObject,
            Get<Transform>(diceContainer.gameObject, "diceAttack2").gameObject,
            Get<Transform>(diceContainer.gameObject, "diceAttack3").gameObject,
            Get<Transform>(diceContainer.gameObject, "diceDefend1").gameObject,
            Get<Transform>(diceContainer.gameObject, "diceDefend2").gameObject,
            Get<Transform>(diceContainer.gameObject, "diceDefend3").gameObject
        };
        this.goShards = new GameObject[]
        {
            Get<Transform>(diceContainer.gameObject, "attackShards1").gameObject,
            Get<Transform>(diceContainer.gameObject, "attackShards2").gameObject,
            Get<Transform>(diceContainer.gameObject, "defendShards1").gameObject,
            Get<Transform>(diceContainer.gameObject, "defendShards2").gameObject,
        };

        // The shared materials of die 0 serve as templates; the loop below gives every die, die 0
        // included, a fresh copy, so the asset materials are never written to.
        matDice[0] = new Material(Get<MeshRenderer>(goDice[0], "container/Dice").sharedMaterial);
        matGlow[0] = new Material(Get<MeshRenderer>(goDice[0], "container/quad").sharedMaterial);
        for (int i = 0; i < 6; i++)
        {
            goGlow[i] = Get<Transform>(goDice[i], "container/quad").gameObject;
            matDice[i] = new Material(matDice[0]);
            Get<MeshRenderer>(goDice[i], "container/Dice").sharedMaterial = matDice[i];
            matGlow[i] = new Material(matGlow[0]);
            Get<MeshRenderer>(goDice[i], "container/quad").sharedMaterial = matGlow[i];
            animDice[i] = goDice[i].GetComponent<Animation>();
            initPosDice[i] = goDice[i].transform.localPosition;
        }
        for (int i = 0; i < 4; i++)
        {
            // i < 2 ? i : i + 1 maps shards 0,1 to dice 0,1 and shards 2,3 to dice 3,4. For
            // example, i = 2 takes the depth and rotation of goDice[3], the first defend die, and
            // is placed at y = -125.
            goShards[i].transform.localPosition = new Vector3(0f, -125f, goDice[i < 2 ? i : i + 1].transform.localPosition.z);
            goShards[i].transform.localRotation = goDice[i < 2 ? i : i + 1].transform.localRotation;
            animShards[i] = goShards[i].GetComponent<Animation>();
            particleShards[i] = goShards[i].GetComponentInChildren<ParticleSystem>();
            MeshRenderer[] ar = goShards[i].GetComponentsInChildren<MeshRenderer>(true);
            for (int j = 0; j < ar.Length; j++)
            {
                // The shards use the same material as their die, so the fragments show that die's
                // texture.
                ar[j].sharedMaterial = matDice[i < 2 ? i : i + 1];
            }
        }

        // Camera
        GameObject goCam = new GameObject("CameraDice");
        cameraDice = goCam.AddComponent<Camera>();
        // The camera is a child of the main camera at zero offset, so it shares its view; it
        // renders only the Dice layer and clears depth only, which draws the dice over the
        // existing image.
        cameraDice.transform.SetParent(Camera.main.transform);
        cameraDice.transform.localPosition = Vector3.zero;
        cameraDice.cullingMask = 1 << LayerMask.NameToLayer("Dice");
        cameraDice.clearFlags = CameraClearFlags.Depth;

        // Init rest
        cameraDice.enabled = false;
        // Everything starts hidden and disabled; Show turns the container, the module and the
        // camera back on.
        diceContainer.gameObject.SetActive(false);
        this.go.SetActive(false);
    }

    public void SetDiceTextures(Texture textureDice, Texture textureDiceGlow)
    {
        // Applies one texture pair to all six dice; IShowDice later sets each die's material
        // through UiModule_attackTray.SetDiceTexture.
        for (int i = 0; i < matDice.Length; i++)
        {
            matDice[i].SetTexture("_MainTex", textureDice);
        }
        for (int i = 0; i < matGlow.Length; i++)
        {
            matGlow[i].SetTexture("_MainTex", textureDiceGlow);
        }
    }

    public void ShowDice(bool attackerIsLeft, Player playerLeft, Player playerRight, CmpCountry countryLeft, CmpCountry countryRight, Dice[] diceLeft, Dice[] diceRight, int lossLeft, int lossRight)
    {
        if (lastCaroutine != null)
        {
            UiManager.game.StopCoroutine(lastCaroutine);
        }
        lastCaroutine = IShowDice(attackerIsLeft, playerLeft, playerRight, countryLeft, countryRight, diceLeft, diceRight, lossLeft, lossRight);
        UiManager.game.StartCoroutine(lastCaroutine);
    }

    private IEnumerator IShowDice(bool attackerIsLeft, Player playerLeft, Player playerRight, CmpCountry countryLeft, CmpCountry countryRight, Dice[] diceLeft, Dice[] diceRight, int lossLeft, int lossRight)
    {
        UiManager.game.attackTray.HideDice();
        CmpCountry.activeCountries = new CmpCountry[] { countryLeft, countryRight };

        Vector3 cameraPos;
        // Samples the main camera every 0.1 s and continues only once its position is the same on
        // two samples in a row, so the dice are placed against a camera that has stopped moving.
        do
        {
            cameraPos = Camera.main.transform.position;
            yield return ToolsCoroutine.WaitForRealSeconds(0.1f);
        }
        while (Camera.main.transform.position != cameraPos);

        // Dice Show
        Show();

        // Viewport (0.5, 0.25) is horizontally centred and a quarter of the way up the screen, 125
        // units in front of the camera.
        diceContainer.position = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.25f, 125f));
        // The container is detached so later camera moves don't carry it along; it takes only the
        // camera's yaw, so the dice stay level.
        diceContainer.parent = null;
        diceContainer.rotation = Quaternion.Euler(0f, Camera.main.transform.rotation.eulerAngles.y, 0f);

        // Chosen from isDevice, not from attackerIsLeft: if the left player is the device player,
        // the right player counts as the defense.
        lastPlayerDefense = playerLeft.isDevice ? playerRight : playerLeft;

        List<Dice> listAttack = new List<Dice>(diceLeft);
        // Both sides are sorted descending so slot i pits the i-th highest values against each
        // other. For example, left rolls 2,6,4 become 6,4,2.
        listAttack = listAttack.OrderByDescending(o => o.value).ToList();
        diceLeft = listAttack.ToArray();
        List<Dice> listDefend = new List<Dice>(diceRight);
        listDefend = listDefend.OrderByDescending(o => o.value).ToList();
        diceRight = listDefend.ToArray();

        // Slots with no die are hidden together with their shards; shards exist only for slots 0
        // and 1.
        for (int i = 0; i < 3; i++)
        {
            if (i < diceLeft.Length)
            {
                goDice[i].SetActive(true);
                goDice[i].transform.localPosition = initPosDice[i];
                // The scale falls as screenRatioScale rises: a value of 0 gives 250, and 1 gives
                // 200.
                goDice[i].transform.localScale = Vector3.one * (250f - 50f * UiModule_camera.screenRatioScale);
                goGlow[i].SetActive(false);
                if (i < 2)
                {
                    goShards[i].SetActive(false);
                }
                UiModule_attackTray.SetDiceTexture(matDice[i], diceLeft[i].value, playerLeft.idxColor);
                UiModule_attackTray.SetDiceTexture(matGlow[i], diceLeft[i].value, playerLeft.idxColor);
                // Intensity is reset to 1 on every roll, so a die starts from the same state each
                // time it is shown.
                matDice[i].SetFloat("_Intensity", 1f);
                PlayRandomDiceAnim(animDice[i]);
            }
            else
            {
                goDice[i].SetActive(false);
                if (i < 2)
                {
                    goShards[i].SetActive(false);
                }
            }
        }

        for (int i = 0; i < 3; i++)
        {
            if (i < diceRight.Length)
            {
                goDice[i + 3].gameObject.SetActive(true);
                goDice[i + 3].transform.localPosition = initPosDice[i + 3];
                goDice[i + 3].transform.localScale = Vector3.one * (250f - 50f * UiModule_camera.screenRatioScale);
                goGlow[i + 3].SetActive(false);
                if (i < 2)
                {
                    goShards[i + 2].SetActive(false);
                }
                UiModule_attackTray.SetDiceTexture(matDice[i + 3], diceRight[i].value, playerRight.idxColor);
                UiModule_attackTray.SetDiceTexture(matGlow[i + 3], diceRight[i].value, playerRight.idxColor);
                matDice[i + 3].SetFloat("_Intensity", 1f);
                PlayRandomDiceAnim(animDice[i + 3]);
            }
            else
            {
                goDice[i + 3].SetActive(false);
                if (i < 2)
                {
                    goShards[i + 2].SetActive(false);
                }
            }
        }

        // Gives the roll animations 1.5 s before any result is shown.
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1.5f));

        // Tutorial
        if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack12_outcome.HasBeenSeen)
        {
            UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack12_outcome);
            yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1f));
            while (UiManager.game.tutorial.IsOpen)
            {
                yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.25f));
            }
        }

        // explosionsCreated counts explosions per side, so the one whose count equals that side's
        // loss is flagged as final and shows the "-loss" label.
        int explosionsCreated = 0;
        int leftExplosions = 0;
        int rightExplosions = 0;
        for (int i = 0; i < 3; i++)
        {
            if (i < diceLeft.Length)
            {
                // A die with no opponent in its slot (i at or past the shorter side's count) just
                // shrinks away. Otherwise ties go to the defender: with the attacker on the left,
                // left survives only if strictly higher, so 5 vs 5 explodes the left die.
                if (i >= Mathf.Min(diceLeft.Length, diceRight.Length))
                {
                    this.ShrinkDice(matDice[i], goDice[i].transform);
                }
                else if (attackerIsLeft ? diceLeft[i].value > diceRight[i].value : diceLeft[i].value >= diceRight[i].value)
                {
                    // Pair i is thrown at duration*1.25*i and its explosion fires at
                    // duration*1.25*(i+1). With duration 0.4, pair 0 throws at 0 and explodes at
                    // 0.5, and pair 1 throws at 0.5 and explodes at 1.0.
                    this.ThrowDice(goGlow[i], goDice[i].transform, false, goShards[i], animShards[i], particleShards[i], Data.ani.gameAttackDice.duration * 1.25f * i);
                }
                else
                {
                    this.ThrowDice(goGlow[i], goDice[i].transform, true, goShards[i], animShards[i], particleShards[i], Data.ani.gameAttackDice.duration * 1.25f * i);
                    leftExplosions += 1;
                    CreateExplosion(countryLeft.position, playerLeft.color, (++explosionsCreated) == lossLeft, lossLeft, Data.ani.gameAttackDice.duration * 1.25f * (i + 1));
                    // Removes one figure from the losing side at the same moment as its explosion:
                    // the attacker if the left side attacks, otherwise the defender.
                    DOVirtual.DelayedCall(Data.ani.gameAttackDice.duration * 1.25f * (i + 1), delegate ()
                    {
                        if (attackerIsLeft)
                        {
                            UiManager.game.attackPlayers.DestroyAttacker();
                        }
                        else
                        {
                            UiManager.game.attackPlayers.DestroyDefender();
                        }
                    }, true);
                }
            }
        }
        // Reset so the right side's final explosion is counted against lossRight on its own.
        explosionsCreated = 0;
        for (int i = 0; i < 3; i++)
        {
            if (i < diceRight.Length)
            {
                if (i >= Mathf.Min(diceLeft.Length, diceRight.Length))
                {
                    ShrinkDice(matDice[i + 3], goDice[i + 3].transform);
                }
                else if (attackerIsLeft ? diceLeft[i].value <= diceRight[i].value : diceLeft[i].value < diceRight[i].value)
                {
                    ThrowDice(goGlow[i + 3], goDice[i + 3].transform, false, goShards[i + 2], animShards[i + 2], particleShards[i + 2], Data.ani.gameAttackDice.duration * 1.25f * i);
                }
                else
                {
                    ThrowDice(goGlow[i + 3], goDice[i + 3].transform, true, goShards[i + 2], animShards[i + 2], particleShards[i + 2], Data.ani.gameAttackDice.duration * 1.25f * i);
                    rightExplosions += 1;
                    CreateExplosion(countryRight.position, playerRight.color, (++explosionsCreated) == lossRight, lossRight, Data.ani.gameAttackDice.duration * 1.25f * (i + 1));
                    DOVirtual.DelayedCall(Data.ani.gameAttackDice.duration * 1.25f * (i + 1), delegate ()
                    {
                        if (attackerIsLeft)
                        {
                            UiManager.game.attackPlayers.DestroyDefender();
                        }
                        else
                        {
                            UiManager.game.attackPlayers.DestroyAttacker();
                        }
                    }, true);
                }
            }
        }

        // Waits long enough for the last scheduled throw and explosion to finish, at twice the
        // dice duration plus one second.
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(Data.ani.gameAttackDice.duration * 2f + 1f));
        
        // The battle has ended if the attacker is down to one unit or the defender to zero; the
        // thresholds swap with attackerIsLeft. Reactions play only when selectionCount is 2.
        if (countryLeft.units <= (attackerIsLeft ? 1 : 0) || countryRight.units <= (attackerIsLeft ? 0 : 1))
        {
            if (UiManager.game.control.selectionCount == 2)
            {
                // Left on 1 and right on 0: both avatars play lose.
                if (countryLeft.units == 1 && countryRight.units == 0)
                {
                    UiManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
                    UiManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
                }
                else if (countryRight.units <= (attackerIsLeft ? 0 : 1))
                {
                    UiManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.victory);
                    UiManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
                }
                else
                {
                    UiManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
                    UiManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.victory);
                }
            }
        }
        else if(UnityEngine.Random.value < 0.2f) // 20% chance to play victory/lose based on loss count
        {
            if (lossLeft == lossRight)
            {
                UiManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
                UiManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
            }
            else if (lossLeft < lossRight)
            {
                UiManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.victory);
                UiManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
            }
            else
            {
                UiManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
                UiManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.victory);
            }
        }
        // The defender's country was emptied, so figures are moved toward it; the starting counts
        // are capped at three for the attacker and two for the defender, from current units.
        if ((!attackerIsLeft && countryLeft.units == 0) || (attackerIsLeft && countryRight.units == 0))
        {
            CmpCountry countryAttacker = attackerIsLeft ? countryLeft : countryRight;
            CmpCountry countryDefender = !attackerIsLeft ? countryLeft : countryRight;
            int initialUnitsAttack = Mathf.Min(3, countryAttacker.units - 1);
            int initialUnitsADefend = Mathf.Min(2, countryDefender.units);
            int newUnitsAttack = initialUnitsAttack - (attackerIsLeft ? lossLeft : lossRight) - 1;
            int newUnitsDefend = initialUnitsAttack - (!attackerIsLeft ? lossLeft : lossRight);
            UiManager.game.attackPlayers.MoveFigure(countryAttacker.player, countryDefender.player, initialUnitsAttack, initialUnitsADefend, newUnitsAttack, newUnitsDefend);
        }
        // The conquered country takes on the winner's colour, spreading from the winning country.
        if (!attackerIsLeft && countryLeft.units == 0)
        {
            countryLeft.ColourBleed(countryRight, countryRight.player.color, false);
        }
        else if (attackerIsLeft && countryRight.units == 0)
        {
            countryRight.ColourBleed(countryLeft, countryLeft.player.color, false);
        }
        // When the battle has ended, waits for the colour bleed to finish before continuing.
        if (countryLeft.units <= (attackerIsLeft ? 1 : 0) || countryRight.units <= (attackerIsLeft ? 0 : 1))
        {
            yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(Data.ani.gameAttackCountryBleed.duration));
        }

        // Tutorial
        if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack13_battleWon.HasBeenSeen)
        {
            // Shown only when the device player attacked and emptied the defending country.
            if ((attackerIsLeft ? countryLeft.player.isDevice && countryRight.units <= 0 : countryRight.player.isDevice && countryLeft.units <= 0))
            {
                UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack13_battleWon);
                yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1f));
                while (UiManager.game.tutorial.IsOpen)
                {
                    yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.25f));
                }
            }
        }

        bool isLostBotLeft = (countryLeft.units - lossLeft <= 0) && (playerLeft.countriesOwn.Length <= 1);
        bool isLostBotRight = (countryRight.units - lossRight <= 0) && (playerRight.countriesOwn.Length <= 1);

        // Ends the sequence normally; ForceClose reaches the same teardown from outside.
        SetupAttackDiceEnd();
    }

    private void ShrinkDice(Material diceMat, Transform dice)
    {
        // Scales the die to zero along the "scale" curve, then deactivates it, so it is gone
        // before the next roll resets it.
        dice.DOScale(0f, Data.ani.gameAttackDice.duration).SetCurve(Data.ani.gameAttackDice, "scale", 0f).OnComplete(delegate() 
        {
            dice.gameObject.SetActive(false);
        });
    }

    private void ThrowDice(GameObject glowGO, Transform dice, bool explodes, GameObject goShards, 
        Animation shardsAnim, ParticleSystem dustParticles, float delay)
    {
        // The glow switches on when the throw starts. The die moves to local x,y = 0 at its own
        // depth, and a losing die is swapped for its shards with dust when the move completes. The
        // last argument makes the delay ignore time scale.
        DOVirtual.DelayedCall(delay, delegate ()
        {
            glowGO.SetActive(true);
            dice.DOLocalMove(new Vector3(0f, 0f, dice.localPosition.z), Data.ani.gameAttackDice.duration)
                .SetCurve(Data.ani.gameAttackDice, "x", 0f).OnComplete(delegate ()
                {
                    if (explodes)
                    {
                        dice.gameObject.SetActive(false);
                        goShards.SetActive(true);
                        dustParticles.Play();
                        shardsAnim.Play(PlayMode.StopSameLayer);
                    }
                });
        }, true);
    }

    private void PlayRandomDiceAnim(Animation anim)
    {
        // Starts on idle and switches to Roll1 after a random 0.1–0.5 s, so the dice do not roll
        // in step.
        anim.Play("idle");
        DOVirtual.DelayedCall(UnityEngine.Random.Range(0.1f, 0.5f), delegate ()
        {
            anim.Play("Roll1");
        }, true);
    }

    private void CreateExplosion(Vector3 countryPos, Color playerColor, bool finalExplosionForPlayer, int totalLossesForPlayer, float delay)
    {
        // Each explosion refreshes the player figures, plays the collision sound and triggers the
        // effect; only the final one per side also shows the total loss label.
        DOVirtual.DelayedCall(delay, delegate ()
        {
            UiManager.game.attackPlayers.UpdatePlayers();
            Data.audio.sfx_GameDiceCollision.Play();
            UiManager.game.action.TriggerExplosion(finalExplosionForPlayer, countryPos, playerColor);
            if (finalExplosionForPlayer)
            {
                UiManager.game.action.TriggerLabel(true, countryPos, "-" + totalLossesForPlayer, playerColor);
            }
        }, true);
    }

    private void SetupAttackDiceEnd()
    {
        // The lastCaroutine guard makes repeat calls do nothing, for example ForceClose after the
        // sequence has already ended. The tray dice come back only if the game is not over.
        if (lastCaroutine != null)
        {
            Debug.Log("UiModule_attackDice: SetupEnd");
            UiManager.game.StopCoroutine(lastCaroutine);
            lastCaroutine = null;
            if (!GameManager.IsGameOver)
            {
                UiManager.game.attackTray.ShowDice(0f);
            }
            UiManager.game.attackTray.OnUpdate();
            Hide();

            // Uses the stored defending player, then clears it so it does not carry over into the
            // next attack.
            UiManager.game.attackTray.OnAttackFinished(lastPlayerDefense);
            lastPlayerDefense = null;

            UiManager.game.announcement.CheckQueue();
            NetworkRisk.TriggerSelection();
            NetworkRisk.TriggerArrows(true);
            NetworkRisk.RefreshState();
        }
    }
    
    public bool isOpen
    {
        get
        {
            // Needs full alpha, so this is false during the 0.25 s fade-in and after Hide sets
            // alpha to 0.99.
            return go.activeSelf && canvasGroup.alpha >= 1f;
        }
    }
    public bool isInSequence
    {
        get
        {
            return lastCaroutine != null;
        }
    }

    public void Show()
    {
        Debug.Log("Show Attack Dice");
        go.SetActive(true);
        diceContainer.gameObject.SetActive(true);
        // Fades in over 0.25 s while the game buttons are hidden; isOpen becomes true only when
        // the fade reaches 1.
        canvasGroup.DOFade(1f, 0.25f);
        cameraDice.enabled = true;
        UiManager.game.HideButtons();
    }

    public void Hide()
    {
        // Acts only when fully open, so calling it during the fade-in does nothing.
        if (isOpen)
        {
            diceContainer.gameObject.SetActive(false);
            // Dropping alpha below 1 at once makes isOpen false, so a second Hide during the
            // fade-out does nothing.
            canvasGroup.alpha = 0.99f;
            canvasGroup.DOFade(0f, 0.25f).OnComplete(delegate()
            {
                go.SetActive(false);
            });
            cameraDice.enabled = false;
            // Game buttons come back only when fewer than two countries are selected.
            if (UiManager.game.control.selectionCount < 2)
            {
                UiManager.game.ShowButtons();
            }
        }
    }

    public void ForceClose()
    {
        // Ends any running sequence first, then also checks the announcement queue and hides the
        // view when no sequence was running.
        SetupAttackDiceEnd();
        UiManager.game.announcement.CheckQueue();
        Hide();
    }
}
