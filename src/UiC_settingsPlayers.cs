/*
 * Player-settings cast screen with six player slots. Init clones the first slot five times, wraps
 * each slot in a controller, and collects every copy entry whose ID starts with the tip prefix.
 * Update spins the indicator of each waiting slot and, every ten seconds, alternates the info area
 * between a random tip and the game-mode group. SetPlayers fills the slots from a list and updates
 * the ticker, and Exit hides all slots. Map changes switch the cast between this screen and idle.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class UiC_settingsPlayers : UiC_settings
{
    private List<string> tips;
    private TextMeshProUGUI txtTip;
    private string tipID = "uiCast_tip_";
    private float tipCycleTime = 10f;
    private float lastTipCycle;

    private RectTransform trGameModes;
    private Vector2 gameModesRestPos;
    private Vector2 tipRestPos;
    private bool showTip;

    /// <summary>
    /// Both arrays hold six entries and match by index: slot i's object and its controller.
    /// </summary>
    private UiCSettingsPlayersUi[] arrayUi = new UiCSettingsPlayersUi[6];
    private GameObject[] goPlayers = new GameObject[6];


    public UiC_settingsPlayers() : base(eState.settingsPlayers)
    {

    }

    public override void Init()
    {
        base.Init();

        goPlayers[0]    = (GameObject)base.gameObject.transform.Find("group/player0").gameObject;
        for (int i = 0; i < 6; ++i)
        {
            if (i > 0)
            {
                // Clones share the first slot's parent. Their scale is reset because SetParent
                // keeps world scale, and they start hidden until SetPlayers uses them.
                goPlayers[i] = (GameObject)GameObject.Instantiate(goPlayers[0], goPlayers[0].transform.position, Quaternion.identity);
                goPlayers[i].transform.SetParent(goPlayers[0].transform.parent);
                goPlayers[i].transform.localScale = Vector3.one;
                goPlayers[i].SetActive(false);
            }
            arrayUi[i] = new UiCSettingsPlayersUi(goPlayers[i]);
        }
        
        txtTip = base.gameObject.transform.Find("txtTip").GetComponent<TextMeshProUGUI>();
        trGameModes = Ui_BaseCore.Get<RectTransform>(this.gameObject, "groupGameTypes");
        gameModesRestPos = trGameModes.anchoredPosition;
        tipRestPos = txtTip.rectTransform.anchoredPosition;

        tips = new List<string>();
        // Every copy entry whose ID begins "uiCast_tip_" becomes a tip, in table order.
        for (int i = 0; i < Data.copy.Length; i++)
        {
            if (Data.copy[i].id.StartsWith(tipID))
            {
                tips.Add(Data.copy[i].copy);
            }
        }
        // showTip starts false, so this first call fades the tip out and the game modes in, then
        // flips the flag for the next cycle.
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

        for (int i = 0; i < goPlayers.Length; ++i)
        {
            // Avatars are unloaded only when the phone UI has moved into the game. Otherwise they
            // stay loaded while the slots are hidden.
            if (UiManager.current != null && UiManager.current.state == Ui.eState.game)
            {
                arrayUi[i].UnloadAvatar();
            }
            goPlayers[i].SetActive(false);
        }
    }

    public void UnloadAvatars()
    {
        for (int i = 0; i < goPlayers.Length; ++i)
        {
            arrayUi[i].UnloadAvatar();
        }
    }

    protected override void Update()
    {
        base.Update();
        for (int i = 0; i < 6; ++i)
        {
            if (arrayUi[i] != null && arrayUi[i].state == UiSettingsPlayersUi.eState.waiting)
            {
                arrayUi[i].UpdateSpinner();
            }
        }

        // This is true once ten seconds have passed since the last cycle, and UpdateTip resets
        // lastTipCycle.
        if (Time.time - tipCycleTime >= lastTipCycle)
        {
            UpdateTip();
        }
    }
    private void UpdateTip()
    {
        // Each branch fades the outgoing element out while sliding it 50 units down. It fades the
        // incoming element in as it slides down from 50 units above its rest position.
        if (showTip)
        {
            // The int overload of Random.Range excludes its upper bound, so any index from 0 to
            // Count-1 can be picked.
            txtTip.text = tips[UnityEngine.Random.Range(0, tips.Count)];
            trGameModes.GetComponent<CanvasGroup>().alpha = 1;
            trGameModes.GetComponent<CanvasGroup>().DOFade(0, Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha", 0f, false);
            trGameModes.anchoredPosition = gameModesRestPos;
            trGameModes.DOAnchorPos(new Vector2(trGameModes.anchoredPosition.x, gameModesRestPos.y - 50), Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "y", 0f, false);
            txtTip.color = Color.clear;
            txtTip.DOFade(1, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha", 0f, false);
            txtTip.rectTransform.anchoredPosition = tipRestPos + new Vector2(0, 50);
            txtTip.rectTransform.DOAnchorPos(tipRestPos, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "y", 0f, false);
        }
        else
        {
            txtTip.color = Color.white;
            txtTip.DOFade(0, Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha", 0f, false);
            txtTip.rectTransform.anchoredPosition = tipRestPos;
            txtTip.rectTransform.DOAnchorPos(new Vector2(tipRestPos.x, tipRestPos.y - 50), Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "y", 0f, false);
            trGameModes.GetComponent<CanvasGroup>().alpha = 0;
            trGameModes.GetComponent<CanvasGroup>().DOFade(1, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha", 0f, false);
            trGameModes.anchoredPosition = gameModesRestPos + new Vector2(0, 50);
            trGameModes.DOAnchorPos(gameModesRestPos, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "y", 0f, false);
        }
        lastTipCycle = Time.time;
        showTip = !showTip;
    }

    public void SetPlayers(List<UiSettingsPlayersPlayer> currentPlayers)
    {
        int countPlayers = 0;
        // The ticker maximum is the list length, and the count covers only named entries. For
        // example, four entries with three names shows 3 of 4: the unnamed entry waits, and slots
        // 4 and 5 are empty.
        int maxPlayers = currentPlayers != null ? currentPlayers.Count : 0;

        for (int i = 0; i < 6; ++i)
        {
            if (currentPlayers != null && i < currentPlayers.Count)
            {
                goPlayers[i].SetActive(true);

                // An entry without a name is an open seat. It shows the waiting spinner and gets
                // no player data.
                if (string.IsNullOrEmpty(currentPlayers[i].name))
                {
                    arrayUi[i].SetState(UiSettingsPlayersUi.eState.waiting);
                    arrayUi[i].Setup(i, null);
                }
                else
                {
                    arrayUi[i].SetState(UiSettingsPlayersUi.eState.active);
                    arrayUi[i].Setup(i, currentPlayers[i]);
                    countPlayers++;
                }

            }
            else
            {
                arrayUi[i].SetState(UiSettingsPlayersUi.eState.empty);
            }
        }

        UpdatePlayerTicker(countPlayers, maxPlayers);
    }
    public void RefreshAvatars()
    {        
        // Runs over all six slots, including empty ones.
        for (int i = 0; i < arrayUi.Length; i++)
        {
            arrayUi[i].SetupAvatar(i);            
        }
    }

    public override void SetMap(DataTypes.Packs pack)
	{
		if (UiChromecast.isConnected == false) return;
        base.SetMap(pack);

		// A null pack sends the cast to idle, and any other pack keeps it on this screen.
		if (pack == null)
            UiChromecast.Goto(eState.idle);
        else
            UiChromecast.Goto(eState.settingsPlayers);
	}
}
