/*
 * Lobby screen of the cast display. It shows up to six player slots and takes turns between a
 * random tip and the game-mode group. Init clones the one slot in the layout into the other five
 * and wraps each clone in a PlayerSelectItemCast. It then collects every copy entry whose id
 * starts with the tip prefix. SetPlayers maps the incoming list onto the slots by position, and
 * Update turns the waiting spinners and swaps tip and game modes every tipCycleTime seconds.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerSelectScreenCast : SettingsScreenCast
{

    /// <summary>
    /// The slot count is fixed.
    /// </summary>
    const int maxPlayers = 6;
    /// <summary>
    /// Parallel arrays indexed by slot number. Each wrapper drives the GameObject at the same
    /// index.
    /// </summary>
    PlayerSelectItemCast[] arrayUi = new PlayerSelectItemCast[maxPlayers];
    GameObject[] goPlayers = new GameObject[maxPlayers];
    List<string> tips;
		
    /// <summary>
    /// Copy entries with ids starting with this prefix become tips.
    /// </summary>
    string tipID = "uiCast_tip_";
    /// <summary>
    /// Seconds between swaps of the tip and the game-mode group.
    /// </summary>
    float tipCycleTime = 10;
    TextMeshProUGUI txtTip;
    float lastTipCycle;
    RectTransform trGameModes;
    Vector2 gameModesRestPos;
    Vector2 tipRestPos;
    /// <summary>
    /// Says which side the next UpdateTip shows, and flips after every swap.
    /// </summary>
    bool showTip = false;


    public PlayerSelectScreenCast() : base(eState.settingsPlayers)
    {

    }

    public override void Init()
    {
        base.Init();

        // Only slot 0 exists in the layout. Slots 1 to 5 are cloned from it.
        goPlayers[0] = gameObject.transform.Find("group/player0").gameObject;
        for (int i = 0; i < maxPlayers; i++)
        {
            if (i > 0)
            {
                // Clones are made at the original's world position and then reparented under the
                // same group.
                goPlayers[i] = (GameObject)UnityEngine.Object.Instantiate(goPlayers[0], goPlayers[0].transform.position, Quaternion.identity);
                goPlayers[i].transform.SetParent(goPlayers[0].transform.parent);
                // The scale is reset after reparenting so the clones match the original's size.
                goPlayers[i].transform.localScale = Vector3.one;
                goPlayers[i].SetActive(false);
            }
					
            arrayUi[i] = new PlayerSelectItemCast(goPlayers[i]);
        }
		
        txtTip = gameObject.transform.Find("txtTip").GetComponent<TextMeshProUGUI>();
        trGameModes = BaseCore.Get<RectTransform>(gameObject, "groupGameTypes");
        // Rest positions are taken once here. Every swap animates relative to them, so repeated
        // swaps do not drift.
        gameModesRestPos = trGameModes.anchoredPosition;
        tipRestPos = txtTip.rectTransform.anchoredPosition;

        // Add tips
        tips = new List<string>();
        for (int i = 0; i < Data.copy.Length; i++)
        {
            if (Data.copy[i].id.StartsWith(tipID)) tips.Add(Data.copy[i].copy);
        }
        // The first call runs with showTip false: it shows the game modes and sets showTip, so the
        // first tip appears one cycle later.
        UpdateTip();


        playerTicker.Init(0, 0);
    }

    public override void Enter()
    {
        base.Enter();
    }

    public override void Exit()
    {
        base.Exit();
        for (int i = 0; i < goPlayers.Length; i++)
        {
            // Avatars are unloaded only when leaving for the game state. Otherwise the slots are
            // just hidden.
            if (UIManager.current != null && UIManager.current.state == BaseScreen.eState.game)
            {
                arrayUi[i].UnloadAvatar();
            }
            
            goPlayers[i].SetActive(false);
        }

    }

    public void UnloadAvatars()
    {
        for (int i = 0; i < goPlayers.Length; i++)
        {
            arrayUi[i].UnloadAvatar();
        }

    }
	
    protected override void Update()
    {
        base.Update();
			
        for (int i = 0; i < maxPlayers; i++)
        {
            if (arrayUi[i] != null && arrayUi[i].state == PlayerSelectItem.eState.waiting)
            {
                arrayUi[i].UpdateSpinner();
            }
        }

        // With the last swap at 12.0 s and a 10 s cycle, the next swap runs on the first frame at
        // or after 22.0 s.
        if (Time.time - tipCycleTime >= lastTipCycle)
        {
            UpdateTip();
        }

    }
		
    void UpdateTip()
    {
        if (showTip)
        {
            // Random.Range with int bounds excludes the maximum, so the index stays within 0 to
            // Count-1.
            txtTip.text = tips[UnityEngine.Random.Range(0, tips.Count)];
				
            trGameModes.GetComponent<CanvasGroup>().alpha = 1f;
            trGameModes.GetComponent<CanvasGroup>().DOFade(0, Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha");
            trGameModes.anchoredPosition = gameModesRestPos;
            // The outgoing content fades while sliding 50 units down. The incoming one fades in
            // while dropping from 50 above to its rest position.
            trGameModes.DOAnchorPos(new Vector2(trGameModes.anchoredPosition.x, gameModesRestPos.y - 50), Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "y");

            txtTip.color = Color.clear;
            txtTip.DOFade(1, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha");
            txtTip.rectTransform.anchoredPosition = tipRestPos + new Vector2(0, 50);
            txtTip.rectTransform.DOAnchorPos(tipRestPos, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "y");

        }
        else
        {
            txtTip.color = Color.white;
            txtTip.DOFade(0, Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha");
            txtTip.rectTransform.anchoredPosition = tipRestPos;
            txtTip.rectTransform.DOAnchorPos(new Vector2(tipRestPos.x, tipRestPos.y - 50), Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "y");

            trGameModes.GetComponent<CanvasGroup>().alpha = 0;
            trGameModes.GetComponent<CanvasGroup>().DOFade(1, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha");
            trGameModes.anchoredPosition = gameModesRestPos + new Vector2(0, 50);
            trGameModes.DOAnchorPos(gameModesRestPos, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "y");
        }

        // The cycle restarts from the actual swap time, not from the scheduled one.
        lastTipCycle = Time.time;
        showTip = !showTip;
    }

    public void SetPlayers(List<PlayerSelectInfo> currentPlayers)
    {
        int numberOfPlayers = 0;
        // slotCount counts every entry, including unnamed ones, while numberOfPlayers counts only
        // named ones. For 4 entries with one unnamed, the ticker gets 3 of 4, and slots 5 and 6 go
        // empty.
        int slotCount = currentPlayers.Count;
			
        for (int i = 0; i < maxPlayers; i++)
        {
            if (currentPlayers != null && i < currentPlayers.Count)
            {
                goPlayers[i].SetActive(true);
                // An unnamed entry marks a waiting slot. Setup with null clears that slot's cached
                // player.
                if (string.IsNullOrEmpty(currentPlayers[i].name))
                {
                    // SetState comes before Setup: ActivateActive's pop-in arms the popup flag, so
                    // the Setup that follows plays the avatar's popup animation.
                    arrayUi[i].SetState(PlayerSelectItem.eState.waiting);					
                    arrayUi[i].Setup(i, null);
                }
                else
                {
                    arrayUi[i].SetState(PlayerSelectItem.eState.active);
                    arrayUi[i].Setup(i, currentPlayers[i]);
                    numberOfPlayers++;
                }

            }
            else
            {
                // When the slot was waiting or active, this hides its object through the wrapper's
                // deactivate methods.
                arrayUi[i].SetState(PlayerSelectItem.eState.empty);
            }
        }
        UpdatePlayerTicker(numberOfPlayers, slotCount);

    }
	
    public void RefreshAvatars()
    {
        for (int i = 0; i < arrayUi.Length; i++)
        {
            // SetupAvatar returns at once for slots without a player.
            arrayUi[i].SetupAvatar(i);
        }
    }			
			
	
    public override void SetMap(DataTypes.Packs pack)
    {
        if (!UIManagerCast.isConnected) return;
        base.SetMap(pack);
        if (pack == null)
        {
            UIManagerCast.Goto(eState.idle);
        }
        else
        {
            // A null pack sends the cast back to idle. Otherwise the flow goes to this same
            // settingsPlayers state.
            UIManagerCast.Goto(eState.settingsPlayers);
        }
    }

}
