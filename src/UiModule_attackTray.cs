/*
 * Drives the attack panel shown while two countries are selected. The first selected country is
 * read as the attacker and the second as the defender, and each of those properties re-reads the
 * live selection. Arrow buttons cycle between blitz and one-, two- or three-dice modes, and
 * ValidateDiceMode clamps the choice to what the attacker's units allow before updating the mode
 * label, the battle figures and three wobbling 3D dice. Clicking attack hands the battle to
 * GameManager, with OnPipe_OnConfirmUnitsIfWin as the callback that moves units and reports the
 * attack through NetworkRisk. That callback and the end-of-battle code clear the selection, so the
 * countries and the defender are first copied into last_ fields. OnAttackFinished, run either
 * directly or from the lastCaroutine coroutine, works from those copies.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class UiModule_attackTray : UiModule
{
  /// <summary>
  /// Modes the attacker can pick from right now: blitz plus one dice mode for each allowed die. For
  /// example, an attacker with 3 units has maxDiceAttack 2, which gives {blitz, dice1x, dice2x}.
  /// With 1 unit or no selection, maxDiceAttack is 0 or less and only blitz is offered. The last
  /// element is always the largest mode allowed, which ValidateDiceMode relies on.
  /// </summary>
  private eDiceMode[] diceModesAvailable
  {
    get
    {
      if (maxDiceAttack == 3) return new eDiceMode[] { eDiceMode.blitz, eDiceMode.dice1x, eDiceMode.dice2x, eDiceMode.dice3x };
      if (maxDiceAttack == 2) return new eDiceMode[] { eDiceMode.blitz, eDiceMode.dice1x, eDiceMode.dice2x };
      if (maxDiceAttack == 1) return new eDiceMode[] { eDiceMode.blitz, eDiceMode.dice1x };
      else return new eDiceMode[] { eDiceMode.blitz };
    }
  }
  public bool isAttackerLeft = false;

  /// <summary>
  /// Each non-blitz value equals its number of dice. The code casts diceMode to int to get the dice
  /// count, so these numbers must not change.
  /// </summary>
  public enum eDiceMode
  {
    blitz = 0,
    dice1x = 1,
    dice2x = 2,
    dice3x = 3,
  }

  // UI
  private RectTransform container;
  private Button btnNext;
  private Button btnPrevious;
  private Button btnAttack;
  private Tween nextBounce;
  private Tween prevBounce;
  private HoverAttackDiceSelect attackDiceSelect;
  private TextMeshProUGUI txtMode;
  private RectTransform rtSplash;
  /// <summary>
  /// The mode persists across openings of the tray and is re-clamped by ValidateDiceMode whenever
  /// the attacker's units change.
  /// </summary>
  private eDiceMode diceMode;
  /// <summary>
  /// Starts at 0, so isAttacking also reports true during the first 2.2 seconds of game time,
  /// before any click.
  /// </summary>
  private float last_timeOnClickAttack = 0f;
  private Material hoverDiceOutlineMaterial;

  /// <summary>
  /// For example, with 3 attacker units: dice1x gives min(2,1)=1, dice2x gives 2, and dice3x gives
  /// min(2,3)=2. Blitz and any other value use the full min(3, units-1).
  /// </summary>
  public int currentDiceCount
  {
    get
    {
      if (UiManager.game.control.selectionCount == 2)
      {
        int countItems = UiManager.game.control.selectionCountries[0].units;
        switch (diceMode)
        {
          case eDiceMode.dice1x: return Mathf.Min(countItems - 1, 1);
          case eDiceMode.dice2x: return Mathf.Min(countItems - 1, 2);
          case eDiceMode.dice3x: return Mathf.Min(countItems - 1, 3);
          case eDiceMode.blitz: return Mathf.Min(3, countItems - 1);
          default: return Mathf.Min(3, countItems - 1);
        }
      }
      else return 0;
    }
  }

  private CmpCountry countryAttacker
  {
    get
    {
      if (UiManager.game.control.selectionCount == 2) return UiManager.game.control.selectionCountries[0];
      else return null;
    }
  }

  private CmpCountry countryDefendent
  {
    get
    {
      if (UiManager.game.control.selectionCount == 2) return UiManager.game.control.selectionCountries[1];
      else return null;
    }
  }

  /// <summary>
  /// The attacker must keep one unit behind, so at most units-1 dice are allowed, capped at 3. With
  /// 5 units this gives 3, and with 1 unit it gives 0.
  /// </summary>
  private int maxDiceAttack
  {
    get
    {
      if (countryAttacker != null) return Mathf.Min(3, countryAttacker.units - 1);
      else return 0;
    }
  }

  /// <summary>
  /// The defender rolls up to 2 dice, one per unit, with no unit held back.
  /// </summary>
  private int maxDiceDefend
  {
    get
    {
      if (countryDefendent != null) return Mathf.Min(2, countryDefendent.units);
      else return 0;
    }
  }

  /// <summary>
  /// Number of dice currently requested by SetDiceCount. While this is 0 or less, Update_Dice skips
  /// the wobble animation.
  /// </summary>
  private int diceCount = 0;

  #region Dice
  private Vector3[] diceInitialPos = new Vector3[3];
  private Vector3[] diceInitialEul = new Vector3[3];
  private GameObject[] diceGameObjects = new GameObject[3];
  /// <summary>
  /// Tracks which dice have been told to show. SetDiceCount starts a scale tween only when a die's
  /// state flips, so repeated calls with the same count do not restart the animation.
  /// </summary>
  private bool[] isVisbleDice = new bool[] {
      false, false, false };
  private bool diceHidden = false;
  #endregion

  public override void Init()
  {
    container = Get<RectTransform>(go, "container");

    txtMode = Get<TextMeshProUGUI>(go, "container/txtMode");
    btnNext = Get<Button>(go, "container/hoverSelect/btnNext");
    btnPrevious = Get<Button>(go, "container/hoverSelect/btnPrevious");
    btnAttack = Get<Button>(go, "container/hoverSelect/btnAttack");
    rtSplash = (RectTransform)go.transform.Find("container/splash");

    Init_Dice();

    // Using either arrow raises the tip counter to 10, which stops OnOpenTray from counting toward
    // the arrow tooltip.
    btnNext.onClick.AddListener(delegate
    {
      if (Settings.diceArrowTipCounter < 10) Settings.diceArrowTipCounter = 10;
      OnClickMode(true);
    });
    btnPrevious.onClick.AddListener(delegate
    {
      if (Settings.diceArrowTipCounter < 10) Settings.diceArrowTipCounter = 10;
      OnClickMode(false);
    });
    btnAttack.onClick.AddListener(OnClickAttack);
    attackDiceSelect = Get<HoverAttackDiceSelect>(go, "container/hoverSelect");
  }

  /// <summary>
  /// Runs the clamp on every call while this tray is current. Because of that, unit changes or the
  /// player's saved blitz flag are applied without waiting for a button click.
  /// </summary>
  public void OnUpdate()
  {
    if (UiManager.game.currentTray == Ui_BaseTray.eTray.gameAttackTray)
    {
      ValidateDiceMode();
    }
  }

  public override void OnOpenTray()
  {
    base.OnOpenTray();

    #region Check if we should exit
    // CheckIfCloseTray has already closed the tray when it returns true, so nothing else here
    // should run.
    if (CheckIfCloseTray()) return;
    #endregion

    ShowDice();

    // Counts openings while the counter is below 10. On the fifth opening it jumps to 10 and shows
    // the arrow tooltip half a second later. From then on this block is skipped as long as the
    // counter stays at 10 or above.
    if (Settings.diceArrowTipCounter < 10)
    {
      Settings.diceArrowTipCounter++;
      if (Settings.diceArrowTipCounter == 5)
      {
        Settings.diceArrowTipCounter = 10;
        DOVirtual.DelayedCall(0.5f, () =>
        {
          UiManager.overlay.tooltip.Open(Get<RectTransform>(go, "container"), Data.tooltip.tip_diceArrows, 0.0f, UiModule_tooltip.eEdge.top);
        });
      }
    }

    // If the selection no longer holds both countries, the selection is cleared and the tray
    // closes before any buttons or players are shown.
    if (countryAttacker != null && countryDefendent != null)
    {
      UiManager.game.camera.Set(UiModule_camera.eType.attackBattle, new CmpCountry[] { countryAttacker, countryDefendent });
      ValidateDiceMode();
    }
    else
    {
      UiManager.game.control.Clear();
      CloseTray();
      return;
    }

    UiManager.game.HideButtons();
    UiManager.game.attackPlayers.Show();
    SetArrowBounce(true);
  }

  /// <summary>
  /// The looping tweens are built only on the first call with on set to true, which places the
  /// arrows at x = ±200 and swings them out to ±225 for ever. Later calls only resume or pause
  /// those tweens. A call with on set to false before they exist does nothing.
  /// </summary>
  public void SetArrowBounce(bool on)
  {
    if (nextBounce == null)
    {
      if (on)
      {
        btnNext.transform.localPosition = new Vector3(200, btnNext.transform.localPosition.y, btnNext.transform.localPosition.z);
        nextBounce = btnNext.transform.DOLocalMoveX(200 + 25, Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton, "x").SetLoops(-1);
        btnPrevious.transform.localPosition = new Vector3(-200, btnPrevious.transform.localPosition.y, btnPrevious.transform.localPosition.z);
        prevBounce = btnPrevious.transform.DOLocalMoveX(-200 - 25, Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton, "x").SetLoops(-1);
      }
    }
    else
    {
      if (on)
      {
        nextBounce.Play();
        prevBounce.Play();
      }
      else
      {
        nextBounce.Pause();
        prevBounce.Pause();
      }
    }
  }

  public override void OnCloseTray()
  {
    base.OnCloseTray();

    // Stops a pending end-of-battle coroutine, so OnAttackFinished does not run after the tray has
    // closed.
    if (lastCaroutine != null)
    {
      Main.CoroutineStop(lastCaroutine);
      lastCaroutine = null;
    }
    UiManager.game.attackDice.Hide();
    UiManager.game.ShowButtons();
    // The battle figures stay up while the dice sequence is still open, because that sequence
    // still uses them.
    if (UiManager.game.attackDice.isOpen == false)
    {
      UiManager.game.attackPlayers.Hide();
    }
    SetArrowBounce(false);
  }

  /// <summary>
  /// While results are being processed, the tray closes without any check. Otherwise it acts only
  /// if the attack tray is current. If the units tray is open, OpenTray(none) is called instead of
  /// closing only this tray.
  /// </summary>
  public void ForceClose()
  {
    if (GameManager.isProcessingResults)
    {
      CloseTray();
    }
    else
    if (UiManager.game.currentTray == Ui_BaseTray.eTray.gameAttackTray)
    {
      if (lastCaroutine != null)
      {
        Main.CoroutineStop(lastCaroutine);
        lastCaroutine = null;
      }
      if (UiManager.game.units.isOpen)
      {
        UiManager.game.OpenTray(Ui_BaseTray.eTray.none);
      }
      else
      {
        CloseTray();
      }
    }
  }

  /// <summary>
  /// Returns true when the attack cannot go ahead and closes the tray if it is current. An open
  /// units tray always keeps it. Otherwise it exits when the selection does not hold two countries,
  /// when the attacker has one unit or fewer, when both countries share an owner, or when no attack
  /// dice are allowed.
  /// </summary>
  public bool CheckIfCloseTray()
  {
    bool isExiting = false;

    if (UiManager.game.units.isOpen) isExiting = false;
    else
    if (countryAttacker != null && countryDefendent != null)
    {
      if (countryAttacker.units <= 1 || countryAttacker.player == countryDefendent.player
                                     || maxDiceAttack == 0)
      {
        isExiting = true;
      }
    }
    else
    {
      isExiting = true;
    }

    if (isExiting)
    {
      if (UiManager.game.currentTray == Ui_BaseTray.eTray.gameAttackTray)
      {
        UiManager.game.CloseTray(Ui_BaseTray.eTray.none);
      }
      return true;
    }
    else return false;
  }

  public override void Exit()
  {
    base.Exit();
    if (lastCaroutine != null)
    {
      Main.CoroutineStop(lastCaroutine);
      lastCaroutine = null;
    }
    // Clears the selection, so the attacker and defender properties read null after exit.
    UiManager.game.control.Clear();
  }

  public override void Update()
  {
    base.Update();
    UiManager.game.attackPlayers.Update();
    // Pulses the outline alpha: a maps t from -1..1 to 0..1, so the alpha runs from .25 (t = -1)
    // to 1.0 (t = 1). Because this is a sharedMaterial, the change reaches every renderer that
    // uses that material.
    float t = HoverSelectable.GetSin(speed: 2, size: 5);
    float a = ((t + 1) / 2);
    hoverDiceOutlineMaterial.color = new Color(1f, 1f, 1f, .25f + a * .75f);
    this.Update_Dice();
  }

  #region Dice
  void Init_Dice()
  {
    // Each die gets its own copy of the die and glow materials. Without the copies, the per-die
    // texture offsets set in SetDiceTexture would overwrite each other through one shared
    // material.
    Material diceMaterial = ((MeshRenderer)go.transform.Find("container/hoverSelect/dice0").gameObject.GetComponent(typeof(MeshRenderer))).sharedMaterial;
    Material diceGlowMaterial = ((MeshRenderer)go.transform.Find("container/hoverSelect/dice0/glow").gameObject.GetComponent(typeof(MeshRenderer))).sharedMaterial;
    for (int i = 0; i < 3; i++)
    {
      diceGameObjects[i] = go.transform.Find("container/hoverSelect/dice" + i).gameObject;

      ((MeshRenderer)diceGameObjects[i].GetComponent(typeof(MeshRenderer))).sharedMaterial = new Material(diceMaterial);
      ((MeshRenderer)diceGameObjects[i].transform.GetChild(0).GetComponent(typeof(MeshRenderer))).sharedMaterial = new Material(diceGlowMaterial);

      // The rest position and rotation are stored here because Update_Dice computes each frame's
      // wobble as an offset from them.
      diceInitialPos[i] = diceGameObjects[i].transform.localPosition;
      diceInitialEul[i] = diceGameObjects[i].transform.localEulerAngles;
      // Dice start hidden and small. isVisbleDice starts all false, so the first SetDiceCount
      // scales each requested die in from near zero.
      diceGameObjects[i].SetActive(false);
      diceGameObjects[i].transform.localScale = Vector3.one * 0.10f;
    }
    hoverDiceOutlineMaterial = ((MeshRenderer)diceGameObjects[0].transform.Find("outline").GetComponent(typeof(MeshRenderer))).sharedMaterial;
    hoverDiceOutlineMaterial.hideFlags = HideFlags.HideInHierarchy;
    SetDiceOutline(false);
  }
  public void SetDiceOutline(bool isVisible)
  {
    if (isVisible) return;
    foreach (GameObject dice in this.diceGameObjects)
    {
      GameObject goOutline = dice.transform.Find("outline").gameObject;
      if (goOutline.activeSelf != isVisible)
      {
        goOutline.SetActive(isVisible);
      }
    }
  }
  public void SetDiceTextures(Texture textureDice, Texture textureDiceGlow)
  {
    foreach (GameObject dice in this.diceGameObjects)
    {
      ((MeshRenderer)dice.GetComponent(typeof(MeshRenderer))).sharedMaterial.SetTexture("_MainTex", textureDice);
      ((MeshRenderer)dice.transform.GetChild(0).GetComponent(typeof(MeshRenderer))).sharedMaterial.SetTexture("_MainTex", textureDiceGlow);
    }
  }
  /// <summary>
  /// Idle wobble. Each die has its own phase offsets and periods, so the three dice drift out of
  /// step. With m = 2, for example, die 0 moves sideways every 1.2 s and vertically every 1.8 s,
  /// while the blitz factor of 6 shortens both periods sixfold. Dice stay still while hidden by
  /// HideDice or when none are requested.
  /// </summary>
  void Update_Dice()
  {
    if (diceHidden) return;

    if (diceCount <= 0) return;
    float m = 2;

    float[] posOffsets = new float[] { 0.1f * m, 0.35f * m, 0.21f * m };
    float[] posMod1 = new float[] { 0.6f * m, 0.7f * m, 0.8f * m };
    float[] posMod2 = new float[] { 0.9f * m, 1.2f * m, 1f * m };

    m = 2;

    float[] rotOffsets = new float[] { 0.25f * m, 0.15f * m, 0.7f * m };
    float[] rotMod1 = new float[] { 1.5f * m, 1.56f * m, 1.7f * m };
    float[] rotMod2 = new float[] { 1.5f * m, 1.56f * m, 1.7f * m };

    float speedMultiplier = diceMode == eDiceMode.blitz ? 6f : 1f;
    for (int i = 0; i < 3; i++)
    {
      if (diceGameObjects[i].activeSelf)
      {
        float value1 = (Time.time * speedMultiplier);
        // The % result keeps the sign of a negative value1 - offset early on. Sine is periodic, so
        // the curve stays continuous. The position swings up to 3 units sideways and 4 up, and the
        // rotation up to 6 and 10 degrees.
        float p1 = Mathf.Sin(((value1 - posOffsets[i]) % posMod1[i] / posMod1[i]) * Mathf.PI * 2);
        float p2 = Mathf.Sin(((value1 - posOffsets[i]) % posMod2[i] / posMod2[i]) * Mathf.PI * 2);
        diceGameObjects[i].transform.localPosition = diceInitialPos[i] +
                                                     Vector3.right * (p1 * 3) +
                                                     Vector3.up * (p2 * 4);
        float v2_v1 = Mathf.Sin(((value1 - rotOffsets[i]) % rotMod1[i] / rotMod1[i]) * Mathf.PI * 2);
        float z1 = Mathf.Sin(((value1 - rotOffsets[i]) % rotMod2[i] / rotMod2[i]) * Mathf.PI * 2);
        diceGameObjects[i].transform.localEulerAngles = diceInitialEul[i] +
                                                        Vector3.right * (v2_v1 * 6) +
                                                        Vector3.up * (z1 * 10);
      }
    }

    // The blitz splash turns by a fixed 0.25 degrees per call, not scaled by frame time.
    rtSplash.Rotate(Vector3.forward, -.25f);
  }

  /// <summary>
  /// Shows the first count dice and hides the rest. Their faces come from diceValues[i] - 1 in the
  /// local player's colour row, so dice 0..2 always show faces 6, 5 and 2. The glow child and the
  /// rotating splash are active only in blitz mode.
  /// </summary>
  void SetDiceCount(int count, bool isBlitz = false)
  {
    this.diceCount = count;
    rtSplash.gameObject.SetActive(isBlitz);

    float sizeStart = 0.0001f;
    float sizeEnd = 6;
    int[] diceValues = new int[] { 6, 5, 2, 5, 4, 1 };
    for (int i = 0; i < 3; i++)
    {
      bool isVisible = i < count;
      int idxValue = diceValues[i] - 1;

      UiModule_attackTray.SetDiceTexture(this.diceGameObjects[i], idxValue, GameManager.game.player.idxColor);
      UiModule_attackTray.SetDiceTexture(this.diceGameObjects[i].transform.GetChild(0).gameObject, idxValue);
      diceGameObjects[i].transform.GetChild(0).gameObject.SetActive(isBlitz);

      if (isVisible && !isVisbleDice[i])
      {
        isVisbleDice[i] = true;
        // DOKill stops any scale-out still running on this die. Otherwise it would shrink the die
        // again while the scale-in plays.
        this.diceGameObjects[i].transform.DOKill();
        this.diceGameObjects[i].SetActive(true);
        this.diceGameObjects[i].transform.localScale = Vector3.one * sizeStart;
        this.diceGameObjects[i].transform.DOScale(Vector3.one * sizeEnd, Data.ani.gameAttackTrayDiceIn.duration).SetCurve(Data.ani.gameAttackTrayDiceIn, "scale");
      }
      else
      if (!isVisible && isVisbleDice[i])
      {
        isVisbleDice[i] = false;
        // The flag is cleared at once, so a show request during the scale-out is not skipped, and
        // the GameObject is left active at near-zero scale rather than deactivated.
        this.diceGameObjects[i].transform.DOScale(Vector3.one * sizeStart, Data.ani.gameAttackTrayDiceOut.duration).SetCurve(Data.ani.gameAttackTrayDiceOut, "scale");
      }
    }
  }

  static public void SetDiceTexture(GameObject go, int idxValue)
  {
    SetDiceTexture(go, idxValue, 0);
  }

  static public void SetDiceTexture(GameObject go, int idxValue, int idxColor)
  {
    Material m = ((MeshRenderer)go.GetComponent(typeof(MeshRenderer))).sharedMaterial;
    SetDiceTexture(m, idxValue, idxColor);
  }

  /// <summary>
  /// Selects one cell of a sprite sheet by UV offset, with a horizontal scale of 4/3. For example,
  /// idxValue 5 gives x = 3 × 170.66667 / 1024 ≈ 0.5, and idxColor 2 gives y = -320 / 1024 =
  /// -0.3125.
  /// </summary>
  static public void SetDiceTexture(Material mat, int idxValue, int idxColor)
  {
    mat.SetTextureScale("_MainTex", new Vector2(1.0f / 3.0f * 4, 1));
    float x = (float)(idxValue - 2) * 170.66667f / 1024;
    float y = (float)idxColor * -160f / 1024f;
    mat.SetTextureOffset("_MainTex", new Vector2(x, y));
  }
  #endregion

  /// <summary>
  /// Sets up a battle between the two selected countries: places attacker and defender on the
  /// screen sides chosen by the camera, zooms in, and requests three dice, which ValidateDiceMode
  /// then reduces to what the attacker's units allow.
  /// </summary>
  public void StartBattle()
  {
    if (UiManager.game.control.selectionCount != 2) return;

    Player playerAttacking = countryAttacker.player;
    Player playerDefending = countryDefendent.player;

    UiManager.game.map.OnUpdate();
    isAttackerLeft = UiManager.game.camera.IsAttackerLeft(countryAttacker.position, countryDefendent.position);
    if (isAttackerLeft)
    {
      UiManager.game.attackPlayers.SetupPlayer(0, countryAttacker);
      UiManager.game.attackPlayers.SetupPlayer(1, countryDefendent);
    }
    else
    {
      UiManager.game.attackPlayers.SetupPlayer(0, countryDefendent);
      UiManager.game.attackPlayers.SetupPlayer(1, countryAttacker);
    }
    Data.audio.sfx_GameBattleBeginZoom.Play();
    UiManager.game.camera.Set(UiModule_camera.eType.attackBattle, new CmpCountry[] { countryAttacker, countryDefendent });
    ValidateDiceMode(eDiceMode.dice3x);

    // The arrow sprites are chosen by the attacker's colour index, so their names must exist for
    // every colour.
    btnNext.image.sprite = Assets.Get<Sprite>("game_btnArrow_" + playerAttacking.idxColor);
    btnPrevious.image.sprite = Assets.Get<Sprite>("game_btnArrow_Left_" + playerAttacking.idxColor);

    // hover
    this.arrowsInitialHeight = btnNext.transform.localPosition.y;
  }
  float arrowsInitialHeight = 0;

  /// <summary>
  /// A saved blitz flag on the local player takes priority over the stored diceMode.
  /// </summary>
  void ValidateDiceMode()
  {
    if (GameManager.game.player.isBlitzMode)
    {
      ValidateDiceMode(eDiceMode.blitz);
    }
    else ValidateDiceMode(diceMode);
  }

  /// <summary>
  /// Modes that are not available fall back to the last, and therefore largest, available mode. For
  /// example, dice3x with 3 attacker units becomes dice2x. The label fades in for blitz and out
  /// otherwise, and then the figures and dice are rebuilt to the resulting count.
  /// </summary>
  void ValidateDiceMode(eDiceMode setMode)
  {
    if (countryAttacker != null && countryDefendent != null)
    {
      eDiceMode[] diceModes = diceModesAvailable;
      if (diceModes.Contains(setMode))
      {
        diceMode = setMode;
      }
      else
      {
        diceMode = diceModes[diceModes.Length - 1];
      }

      if (diceMode == eDiceMode.blitz)
      {
        txtMode.text = Data.copy.ui_game_attack_diceModeBlitz.copy;
        txtMode.rectTransform.anchoredPosition = Vector2.up * -40f;
        txtMode.DOFade(1f, Data.ani.gameBattleBlitzCopyIn.duration).SetCurve(Data.ani.gameBattleBlitzCopyIn, "alpha");
        txtMode.rectTransform.DOAnchorPos(Vector2.up * 0f, Data.ani.gameBattleBlitzCopyIn.duration).SetCurve(Data.ani.gameBattleBlitzCopyIn, "y");
      }
      else
      {
        txtMode.DOFade(0f, Data.ani.gameBattleBlitzCopyOut.duration).SetCurve(Data.ani.gameBattleBlitzCopyOut, "alpha");
        txtMode.rectTransform.DOAnchorPos(Vector2.up * -40f, Data.ani.gameBattleBlitzCopyOut.duration).SetCurve(Data.ani.gameBattleBlitzCopyOut, "y");
      }

      if (diceMode == eDiceMode.blitz)
      {
        // Blitz shows as many figures and dice as maxDiceAttack allows, and the blitz tutorial is
        // shown only when at least one die is possible.
        UiManager.game.attackPlayers.SetupFigures(maxDiceAttack, maxDiceDefend, hasSpawned: false);
        SetDiceCount(maxDiceAttack, isBlitz: true);
        if (maxDiceAttack > 0)
        {
          UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack10_blitz);
        }
      }
      else
      {
        // The enum value is used directly as the dice count here, which only works because the
        // values equal their dice counts.
        UiManager.game.attackPlayers.SetupFigures((int)diceMode, maxDiceDefend, hasSpawned: false);
        SetDiceCount((int)diceMode);
      }
    }

  }

  /// <summary>
  /// Callback passed to GameManager.Blitz and Attack. It moves countUnits from countries[0] to
  /// countries[1]. For example, with 8 attacking units and countUnits 5, the second country gets 5
  /// and the first keeps 3. When auto-execution is off, it also closes the units UI and selects a
  /// country to continue from, chosen from the last_ copies because the live selection is cleared
  /// first. It always ends by sending the attack through NetworkRisk with the players and counts
  /// taken from the units module.
  /// </summary>
  private void OnPipe_OnConfirmUnitsIfWin(int countUnits, CmpCountry[] countries, bool isAutoExecute)
  {
    // set attacker
    countries[1].units = countUnits;
    countries[0].units -= countUnits;
    // clear selection if same player
    if (countries[0].player == countries[1].player)
    {
      UiManager.game.control.Clear();
    }
    if (isAutoExecute == false)
    {
      UiManager.game.units.go.SetActive(false);
      UiManager.game.control.Clear();

      CmpCountry selectAfter = UiManager.game.control.GetBestCountryContinueAfterAttack(new CmpCountry[] { this.last_countryDefense, this.last_countryAttack });
      if (selectAfter != null) this.SelectCountryAfterAttack(selectAfter);

      UiManager.game.CloseAllAttackUi();

      UiManager.game.OnUpdateState();
      UiManager.game.map.OnUpdate();
    }

    int[] argUnits;
    Player[] argPlayers;
    UiManager.game.units.GetArguments(out argPlayers, out argUnits);
    NetworkRisk.Attack(countries[0], countries[1],
      argPlayers[0],
      argPlayers[1],
      argUnits[0],
      argUnits[1]
      );
    NetworkRisk.RefreshState();
  }

  /// <summary>
  /// Replaces the selection with a single country and sets its selected and highlighted flags
  /// directly on the country.
  /// </summary>
  private void SelectCountryAfterAttack(CmpCountry country)
  {
    var control = UiManager.game.control;
    control.selectionCountries = new List<CmpCountry> { country };

    country.selected = true;
    country.highlighted = true;
  }

  /// <summary>
  /// Steps through the available modes with wrap-around. For example, with three modes, going back
  /// from index 0 gives (0 - 1 + 3) % 3 = 2. The result is saved as the player's blitz flag, so
  /// later ValidateDiceMode calls keep it. If the current mode is no longer available, the mode is
  /// only re-clamped, without a sound.
  /// </summary>
  public void OnClickMode(bool isNext)
  {
    eDiceMode[] diceModes = diceModesAvailable;
    if (diceModes.Contains(diceMode))
    {
      // Get Index
      int idxMode = Array.IndexOf(diceModes, diceMode);
      if (isNext)
      {
        this.ValidateDiceMode(diceModes[(idxMode + 1) % diceModes.Length]);
        GameManager.game.player.isBlitzMode = diceMode == eDiceMode.blitz;
      }
      else
      {
        this.ValidateDiceMode(diceModes[(idxMode - 1 + diceModes.Length) % diceModes.Length]);
        GameManager.game.player.isBlitzMode = diceMode == eDiceMode.blitz;
      }
      if (GameManager.game.player.isBlitzMode)
      {
        Data.audio.sfx_GameSelectBlitz.Play();
      }
      else
      {
        Data.audio.sfx_GameBattleDiceToggle.Play();
      }
    }
    else this.ValidateDiceMode();

    UiManager.game.attackPlayers.UpdatePlayers();
  }

  public void ClickAttack(){
    this.OnClickAttack();
  }

  private void OnClickAttack()
  {
    // Refuses to start while a selection country or its owner is missing, while dice are rolling,
    // while the units tray is open, or while the attacker cannot attack or the defender is empty.
    if (this.countryAttacker == null || this.countryDefendent == null ||
        countryAttacker.player == null || countryDefendent.player == null)
    {
      return;
    }

    if (UiManager.game.attackDice.isOpen || UiManager.game.attackDice.isInSequence)
    {
      return;
    }

    if (UiManager.game.units.isOpen)
    {
      return;
    }

    if (countryAttacker.units <= 1 || countryDefendent.units == 0)
    {
      return;
    }

    // These copies outlive the selection, which the win callback and OnAttackFinished clear. The
    // click time also starts the 2.2 s window read by isAttacking.
    last_countryAttack = countryAttacker;
    last_countryDefense = countryDefendent;
    last_playerDefense = countryDefendent.player;
    last_timeOnClickAttack = Time.time;

    if (diceMode == eDiceMode.blitz)
    {
      CmpCountry.activeCountries = new CmpCountry[] { countryAttacker, countryDefendent };
      Vector3 p1 = countryAttacker.position;
      Vector3 p2 = countryDefendent.position;
      // The explosion is placed halfway between the two countries.
      UiManager.game.action.TriggerExplosion(true, p1 + ((p2 - p1) / 2), Color.white, true);

      Data.audio.sfx_GameBattleDiceBlitz.Play();
      Player player1 = countryAttacker.player;
      Player player2 = countryDefendent.player;
      bool hasWon = GameManager.game.Blitz(countryAttacker, countryDefendent, OnPipe_OnConfirmUnitsIfWin);

      if (hasWon)
      {
        // After a won blitz, all attacker units but one are reported as moved before the units
        // tray opens. The game-over check stops everything else here.
        NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
        if (GameManager.CheckGameOver()) return;

        // A winning attacker that has only one unit left plays the lose animation, and the
        // defender plays victory.
        if (countryAttacker.units <= 1)
        {
          UiManager.game.PlayCharacter(countryAttacker.player, DAvatar.AvatarAnimationType.lose);
          UiManager.game.PlayCharacter(last_playerDefense, DAvatar.AvatarAnimationType.victory);
        }
        else
        {
          UiManager.game.PlayCharacter(countryAttacker.player, DAvatar.AvatarAnimationType.victory);
          UiManager.game.PlayCharacter(last_playerDefense, DAvatar.AvatarAnimationType.lose);
        }
        // >>>> SAME PLAYER ---------------------------

        if (countryDefendent.player == countryAttacker.player)
        {
          last_countryDefense.ColourBleed(last_countryAttack, last_countryAttack.player.color, false);
          int attackerCount = Mathf.Min(3, countryAttacker.units - 1);
          UiManager.game.attackPlayers.SetupFigures(attackerCount, 0, hasSpawned: false);
          DOVirtual.DelayedCall(0.25f, () =>
          {
            UiManager.game.attackPlayers.SetupFigures(Mathf.Max(1, attackerCount - 1), 1, hasSpawned: false);
          });
        }
        // <<<< SAME PLAYER ---------------------------

        if (lastCaroutine != null)
        {
          Main.CoroutineStop(lastCaroutine);
        }
        if (Settings.isTutorialGame && Data.tutorial.tutorial_attack13_battleWon.HasBeenSeen == false && countryAttacker.units > 1
        && countryAttacker.player.isDevice)
        {
          // The tutorial is shown with a 1 s delay. The configured delay is put back straight
          // after Show returns, and the finish coroutine starts only from the tutorial's callback.
          float initDelay = Data.tutorial.tutorial_attack13_battleWon.delay;
          Data.tutorial.tutorial_attack13_battleWon.delay = 1f;
          UiManager.game.tutorial.Show(Data.tutorial.tutorial_attack13_battleWon, delegate
          {
            // Wait for front units to fall in
            lastCaroutine = IOnAttackFinished(last_playerDefense, Data.ani.gameAttackCountryBleed.duration);
            Main.CoroutineStart(lastCaroutine);
          });
          Data.tutorial.tutorial_attack13_battleWon.delay = initDelay;
        }
        else
        {
          // Wait for front units to fall in
          lastCaroutine = IOnAttackFinished(last_playerDefense, Data.ani.gameAttackCountryBleed.duration);
          Main.CoroutineStart(lastCaroutine);
        }
      }
      else
      {
        NetworkRisk.RefreshState();
        OnAttackFinished(last_playerDefense);
      }
    }
    else
    {
      // The mode is re-clamped before rolling, so the dice count passed to Attack never exceeds
      // what the attacker's units now allow.
      ValidateDiceMode();
      Player player2 = countryDefendent.player;
      if (diceMode == eDiceMode.dice1x)
      {
        Data.audio.sfx_GameBattleDice1.Play();
        bool hasWon = GameManager.game.Attack(countryAttacker, countryDefendent, 1, maxDiceDefend, isBlitz: true, OnPipe_OnConfirmUnitsIfWin);
        if (hasWon)
        {
          NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
        }
        else
        {
          // On a loss, the state refresh waits 1.5 s instead of running at once.
          DOVirtual.DelayedCall(1.5f, NetworkRisk.RefreshState);
        }
      }
      else
      if (diceMode == eDiceMode.dice2x)
      {
        Data.audio.sfx_GameBattleDice2.Play();
        bool hasWon = GameManager.game.Attack(countryAttacker, countryDefendent, 2, maxDiceDefend, isBlitz: true, OnPipe_OnConfirmUnitsIfWin);
        if (hasWon)
        {
          NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
        }
        else
        {
          DOVirtual.DelayedCall(1.5f, NetworkRisk.RefreshState);
        }
      }
      else
      if (diceMode == eDiceMode.dice3x)
      {
        Data.audio.sfx_GameBattleDice3.Play();
        bool hasWon = GameManager.game.Attack(countryAttacker, countryDefendent, 3, maxDiceDefend, isBlitz: true, OnPipe_OnConfirmUnitsIfWin);
        if (hasWon)
        {
          NetworkRisk.AttackPreUnitsMoved(countryAttacker, countryDefendent, countryAttacker.units - 1);
        }
        else
        {
          DOVirtual.DelayedCall(1.5f, NetworkRisk.RefreshState);
        }
      }
    }
  }

  /// <summary>
  /// Pending end-of-battle coroutine. OnCloseTray, ForceClose and Exit stop it, and a new blitz win
  /// stops it before starting another.
  /// </summary>
  public System.Collections.IEnumerator lastCaroutine;
  private CmpCountry last_countryAttack;
  private CmpCountry last_countryDefense;
  private Player last_playerDefense;
  private CmpCountry[] lastCountriesBattle = new CmpCountry[0];

  /// <summary>
  /// Waits timeWait seconds through UiManager's coroutine runner, then finishes the attack with the
  /// stored defender.
  /// </summary>
  private System.Collections.IEnumerator IOnAttackFinished(Player playerAttacked, float timeWait)
  {
    yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeWait));
    this.OnAttackFinished(last_playerDefense);
  }

  /// <summary>
  /// Ends a battle from the last_ copies. On game over it only counts defeat achievements.
  /// Otherwise it opens the units tray and then branches. If the defending country is not the local
  /// player's and the attacker has more than one unit, the state is only updated. If the defending
  /// country belongs to the local player, the attack UI closes and the defending or attacking
  /// country is reselected if it still has more than one unit and enemies nearby. In any other case
  /// the UI closes and the state is updated.
  /// </summary>
  public void OnAttackFinished(Player playerAttacked)
  {
    Data.audio.sfx_GameBattleEndZoom.Play();

    if (GameManager.CheckGameOver()) 
    {
      this.DefeatAchievements(last_playerDefense);
      return;
    }

    UiManager.game.HideButtons();
    UiManager.game.units.Open();
    UiManager.game.map.OnUpdate();
    UiManager.game.attackPlayers.UpdatePlayers();

    // The check uses the defending country's owner after the battle, which may have changed during
    // the battle.
    if (last_countryDefense.player != GameManager.game.player && last_countryAttack.units > 1)
    {
      UiManager.game.OnUpdateState();
      return;
    }
    else
    if (last_countryDefense.player == GameManager.game.player)
    {
      if(GameManager.CheckIfPlayerLost(playerAttacked))
      {
        this.DefeatAchievements(playerAttacked);
      }
      UiManager.game.control.Clear();
      UiManager.game.CloseAllAttackUi();

      if (last_countryDefense.units > 1 && last_countryDefense.CountEnemies > 0)
      {
        Debug.Log("<color=#00ff00>Manually select Defense: " + last_countryDefense.name + "</color>");
        UiManager.game.control.OnClickCountry(last_countryDefense, last_countryDefense.transform.position, true);
      }
      else
      if (last_countryAttack.units > 1 && last_countryAttack.CountEnemies > 0)
      {
        Debug.Log("<color=#00ff00>Manually select Attack: " + last_countryAttack.name + "</color>");
        UiManager.game.control.OnClickCountry(last_countryAttack, last_countryAttack.transform.position, true);
      }
    }
    else
    {
      UiManager.game.control.Clear();
      UiManager.game.CloseAllAttackUi();
      UiManager.game.OnUpdateState();
    }
  }

  private void DefeatAchievements(Player playerAttacked)
  {
    // Every call increases both general defeat counters by one, plus either the AI or the human
    // counter depending on the defeated player.
    Data.achievements.a_defeat25.IncrementAchievement(1, show: true);
    Data.achievements.a_defeat50.IncrementAchievement(1, show: true);
    if (playerAttacked.isAi)
    {
      Data.achievements.a_defeat100ai.IncrementAchievement(1, show: true);
    }
    else
    {
      Data.achievements.a_defeat100human.IncrementAchievement(1, show: true);
    }
  }

  /// <summary>
  /// True while the dice sequence runs or within 2.2 seconds of the last attack click. For example,
  /// with a click at 10.0 s, it stays true until 12.2 s.
  /// </summary>
  public bool isAttacking
  {
    get
    {
      if (UiManager.game.attackDice.isInSequence)
      {
        return true;
      }

      if (Time.time - last_timeOnClickAttack <= 2.2f)
      {
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Stops the wobble at once and slides the dice panel 750 units down over 0.25 s.
  /// </summary>
  public void HideDice()
  {
    Debug.Log("Hide Dice");
    this.diceHidden = true;
    container.DOAnchorPos(new Vector2(0, -750), 0.25f);
  }

  /// <summary>
  /// The wobble resumes only when the slide back completes, that is after delay + 0.25 s, so the
  /// dice do not animate while moving.
  /// </summary>
  public void ShowDice(float delay = 0f)
  {
    Debug.Log(">> ShowDice attackTray "+delay);
    container.DOAnchorPos(new Vector2(0, 0), 0.25f)
    .SetDelay(delay)
    .OnComplete(()=>
    {
      this.diceHidden = false;
    });
  }
}
