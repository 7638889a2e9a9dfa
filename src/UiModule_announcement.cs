using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;

public class UiModule_announcement : UiModule
{	
	#region members
	public enum eType
	{
		getReady = 0,
		nextPlayer = 1,
		defeated = 2,
		
		placeCapital = 3,
		secretMission = 4,
		
		cardsReceived = 5,
		cardsSeized = 6,
		cardsSeizedLimit = 7,
		unitsReceived = 8
	}
	
	private RectTransform trGlow;
	private RectTransform trVignette;
	private TextMeshProUGUI txtTitle;
	private TextMeshProUGUI txtDescription;

	private RectTransform trGroupUnitsReceived;
	private Transform trGroupCharacter;
	private Transform trGroupCards;
	private Transform trGroupCountdown;
	private Transform trGroupToken;

	private RectTransform[] cards;
	private CmpTicker timerTicker;
	
	private List<UiModule_annoucementCall> listCalls = new List<UiModule_annoucementCall>();
	private UiModule_annoucementCall lastAnnoucementCall;
	private Tween lastTweenDelayedCall;
	
	
	
	private float rotationSpeed = -0.125f;
	private List<Tweener> ringTweens;
	private Image glow;
	private Color glowColor;
	
	private RectTransform panelRing;
	private RectTransform panelName;
	
	private CmpAvatarRing avatar;

	private RectTransform tokenStartPos;
	private RectTransform tokenPrefab;
	private List<RectTransform> tokens;


	private Image panelRingGlow;
	private Image panelNameGlow;
	private Image panelMedalGlow;


	// gameObjective part 2 cards
	public float part2DelayAdd = 0.2f;
	public float part2FinalScale = 0.35f;

	protected RectTransform rtCardButton;
	protected RectTransform rtCardButtonParent;
	protected TextMeshProUGUI txtCardBtnCount;
	private Tween countTween;
	#endregion

	
	#region manage
	public override void Init()
	{
		base.Init();
		
		trGlow = go.transform.Find("glow") as RectTransform;
		trVignette = go.transform.Find("vignette") as RectTransform;
		trGroupUnitsReceived = (RectTransform)go.transform.Find("groupUnitsReceived");
		trGroupCharacter = go.transform.Find("groupCharacter");
		trGroupCards = go.transform.Find("groupCards");
		trGroupCountdown = go.transform.Find("groupCountdown");
		trGroupToken = go.transform.Find("groupToken");
		
		trGroupCharacter.gameObject.SetActive(false);
		
		avatar = Get<CmpAvatarRing>(go, "groupCharacter/waistRing");
		avatar.Animation().preventDarken = true;
		timerTicker = Get<CmpTicker>(go, "groupCountdown/bkgTimer");
		timerTicker.Init(0,5);
		txtTitle = Get<TextMeshProUGUI>(go, "txtTitle");
		txtDescription = Get<TextMeshProUGUI>(go, "txtDescription");
		glow = Get<Image>(go, "glow");
		glowColor = glow.color;

		tokenStartPos = Get<RectTransform>(go, "groupToken/tokenStartPos");
		tokenPrefab = Get<RectTransform>(go, "groupToken/imgToken");
		tokenPrefab.gameObject.SetActive(false);

		cards = new RectTransform[5];
		for(int i=0;i<5;i++)
		{
			cards[i] = Get<RectTransform>(trGroupCards.gameObject, "imgCard"+i);
		}
	}
	
	public override void Update()
	{
		base.Update();
		trGlow.Rotate(Vector3.forward, -0.125f);
	}
	#endregion
	
	#region queue
	public void Reset()
	{
		if (lastTweenDelayedCall != null) lastTweenDelayedCall.Kill();
		UiManager.game.currentTray = Ui_BaseTray.eTray.none;
		listCalls = new List<UiModule_annoucementCall>();
		lastAnnoucementCall = null;
	}
	public static void VibrateThisPlayer(Player player)
	{
		#if UNITY_ANDROID || UNITY_IOS
		if (NetworkManager.isConnected)
		{
			if (Settings.turnVibration)
			{
				Handheld.Vibrate();
			}
		}
		#endif
	}
	public override void OnOpenTray ()
	{
		base.OnOpenTray();
		GameManager.isPaused = true;
		UiManager.game.hoverManager.SetFocus(null);
		UiManager.game.hoverManager.EnableFreeze("annoucement_");
	}
	public override void OnCloseTray()
	{
		UiManager.game.hoverManager.DisableFreeze("annoucement_");
		base.OnCloseTray();
		GameManager.isPaused = false;
		UiManager.game.OnUpdateState();
		UiManager.overlay.tokens.SetVisible(false);
		
		// Tutorial popups for single and local
		if (GameManager.game.player.isDevice)
		{
			if (Settings.isTutorialGame && Data.tutorial.tutorial_gameObjective.HasBeenSeen)
			{
				UiManager.game.tutorial.Show(Data.tutorial.tutorial_yourTurn);
			}
		}
	}
	
	public int countQueue
	{
		get
		{
			return listCalls.Count;
		}
	}
	public UiModule_annoucementCall currentCall
	{
		get
		{
			if (listCalls.Count > 0)
			{
				return listCalls[0];
			}
			return null;
		}
	}
	public void Open(eType type, Player player)
	{
		Open(type, player, 0);
	}
	public void Open(eType type, Player player, int countCards)
	{
		Open(type, player, countCards, null);
	}
	public void Open(eType type, Player player, int countCards, UiModule_annoucementUnitsReceived unitsReceived)
	{
		if (type == eType.defeated && player.isDevice && UiManager.current.state == Ui.eState.game)
		{
			player.OnDefeated();
			// remote duplicate of this defeated, show defeated combat piopup
			NetworkRisk.ShowAnnoucement(eType.defeated, player);
			
			int countPlayersLeft = 0;
			foreach(Player playerCheck in GameManager.players)
			{
				if (playerCheck.countriesOwn.Length > 0)
				{
					if (playerCheck.isDevice)
					{
						countPlayersLeft++;
					}
				}
			}
			
			if (Config.setupGameType == Config.eGameSetupType.localGroup && countPlayersLeft <= 0)
			{
				UiManager.gameEnd.SetupLost(player);
				return;
			}
		}
		if (UiManager.overlay.popup.isOpen)
		{
			// combat screen has popup open, can't interrupt
			return;
		}
		
		if (UiManager.game.currentTray == Ui_BaseTray.eTray.gamePlayers ||
		    UiManager.game.currentTray == Ui_BaseTray.eTray.gameSettings ||
		    UiManager.game.currentTray == Ui_BaseTray.eTray.gameCards)
		{
			if (type == eType.defeated && UiChromecast.isConnected)
			{
				UiChromecast.game.SetupPlayerDefeated(player, 2);
			}
			return;
		}
		
		AddQueue(type, player, countCards, unitsReceived);
		CheckQueue();
	}
	public void AddQueue(eType type, Player player, int countCards, UiModule_annoucementUnitsReceived unitsReceived)
	{
		// remove old call types that end turn if adding a new one
		if (type == eType.unitsReceived)
		{
			// Find possible incorrect double announcements
			List<UiModule_annoucementCall> temp = new List<UiModule_annoucementCall>();
			foreach(UiModule_annoucementCall call in listCalls)
			{
				if (call.type == eType.unitsReceived)
				{
					temp.Add(call);
				}
			}
			if (temp.Count >= 1)
			{
				Debug.Log("---> Add queue unitsReceived, delete: "+temp.Count+"x");
				// Remove old announcement calls
				foreach(UiModule_annoucementCall tempCall in temp)
				{
					listCalls.Remove(tempCall);
				}
				if (temp.Contains(lastAnnoucementCall)) lastAnnoucementCall = null;
				temp.Clear();
			}
		}
		
		if (lastAnnoucementCall != null && 
		    lastAnnoucementCall.type == type &&
		    lastAnnoucementCall.player == player)
		{
			return;
		}
		
		listCalls.Add(new UiModule_annoucementCall(type, player, countCards, unitsReceived));
		lastAnnoucementCall = listCalls[listCalls.Count -1];
	}
	
	private string debugList
	{
		get
		{
			string output = string.Empty + listCalls.Count + "x: ";
			foreach(UiModule_annoucementCall call in listCalls)
			{
				output += string.Empty + call.type.ToString()+", ";
			}
			return output;
		}
	}
	
	public bool CheckQueue()
	{		
		// this function is called after an announcment closes, must make sure we're in game to use UiManager
		if (UiManager.current.state == Ui.eState.game && 
		    UiManager.game.currentTray != Ui_BaseTray.eTray.gameAnnouncement && 
		    listCalls.Count > 0)
		{
			// Check if getReady is in queue, move it to be first in the queue
			int getReadyIdx = 0;
			for(int i=0;i<listCalls.Count;i++)
			{
				if (listCalls[i].type == eType.getReady)
				{
					getReadyIdx = i;
				}
			}
			if (getReadyIdx != 0)
			{
				UiModule_annoucementCall call = listCalls[getReadyIdx];
				listCalls.RemoveAt(getReadyIdx);
				listCalls.Insert(0, call);
			}
			
			// check if cardsSeized is first and defeated is second; if so swap
			if (listCalls.Count >= 2)
			{
				if (listCalls[0].type == eType.cardsSeizedLimit ||
				    listCalls[0].type == eType.cardsSeized)
				{
					if (listCalls[1].type == eType.defeated)
					{
						UiModule_annoucementCall call1 = listCalls[0];
						UiModule_annoucementCall call2 = listCalls[1];
						listCalls[0] = call2;
						listCalls[1] = call1;
					}
				}
			}
			
			// pull first call from queue and process it
			UiModule_annoucementCall processingCall = listCalls[0];
			listCalls.RemoveAt(0);
			ProcessCall(processingCall);
			return true;
		}
		return false;
	}
	private void ProcessCall(UiModule_annoucementCall call)
	{
		if (UiManager.current.state != Ui.eState.game)
		{
			return;
		}
		
		// Check local and pass device to other player
		if (call.type == eType.unitsReceived && call.player.isDevice)
		{
			VibrateThisPlayer(call.player);
		}
		
		if (UiManager.game.units.isOpen)
		{
			UiManager.game.units.Hide();
		}
		if (UiManager.overlay.title.isOpen)
		{
			UiManager.overlay.title.Close();
		}
		UiManager.game.control.StopPanVelocity();
		
		float timeDuration = 2;

		UiManager.SetUiGameObjectActive(go, true);
		this.go.GetComponent<CanvasGroup>().alpha = 0;
		trGroupCountdown.gameObject.SetActive(false);
		trGroupToken.gameObject.SetActive(false);

		if (call.type == eType.defeated)
		{
			call.player.OnDefeated();

			if (call.player != GameManager.game.playerDevice)
			{
				Data.audio.sfx_GameSomeoneElseIsDefeated.Play();
			}
			if (UiChromecast.isConnected)
			{
				UiChromecast.game.SetupPlayerDefeated(call.player, timeDuration);
			}
			SetupCharacter(call.player, DAvatar.AvatarAnimationType.lose);
			timeDuration += 0.5f;
			SetupTitle(Data.copy.ui_game_annoucement_defeatedTitle.copy);
			txtDescription.text = string.Empty;
		}
		else if (call.type == eType.getReady)
		{
			UiManager.overlay.tokens.SetVisible(true);

			if (call.player.isDevice)
			{
				SetupTitle(Data.copy.ui_game_annoucement_getReadyActiveTitle.copy);
				txtDescription.text = Data.copy.ui_game_annoucement_getReadyActiveBody.copy;
			}
			else
			{
				SetupTitle(Data.copy.ui_game_annoucement_getReadyActiveTitle.copy);
				if (GameManager.game.playerDevice != null)
				{
					int indexOfPlayer = Array.IndexOf(GameManager.players, GameManager.game.player); // player making their turn
					int indexOfDevicePlayer = Array.IndexOf(GameManager.players, GameManager.game.playerDevice); // device player
					int indexOfDevicePlayerNormalized = (indexOfDevicePlayer - indexOfPlayer + GameManager.players.Length) % GameManager.players.Length;
					string position = Data.copy.ui_game_annoucement_getReadyInactivePosition.ToArray()[indexOfDevicePlayerNormalized];
					string playerColor = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor];
					txtDescription.text = Data.copy.ui_game_annoucement_getReadyInactiveBody.Vars(position, GameManager.players.Length, playerColor);
				}
				else
				{
					txtDescription.text = string.Empty;
				}
			}
			timeDuration = SetupGetReady(5);
			Data.audio.sfx_GameGetReady.Play();
		}
		else if (call.type == eType.nextPlayer)
		{
			SetupTitle(Data.copy.ui_game_annoucement_nextPlayerTitle.copy);
			txtDescription.text = Data.copy.ui_game_annoucement_nextPlayerBody.copy;
			SetupCharacter(call.player, DAvatar.AvatarAnimationType.victory);
			Data.audio.sfx_GameNextPlayer.Play();

			if (Config.setupGameType == Config.eGameSetupType.localGroup)
			{
				UiManager.current.SetNextButtonVisibility(true);
				UiManager.game.SetOnNextButtonPressed(CloseAvatar);
				UiManager.game.OpenTray(Ui_BaseTray.eTray.gameAnnouncement);
				UiManager.game.action.ClearScreen();
				DOVirtual.DelayedCall(.25f, () =>
				{
					UiManager.overlay.BtnNext.enabled = true;
					UiManager.current.hoverManager.SetFocus(UiManager.overlay.BtnNext, true);
				});
				return;
			} 
		}
		else if (call.type == eType.secretMission)
		{
			SetupTitle(Data.copy.ui_game_annoucement_secretMissionTitle.copy);
		}
			else if (call.type == eType.placeCapital)
			{
				SetupTitle(Data.copy.ui_game_annoucement_placeCapitalTitle.copy);
				txtDescription.text = Data.copy.ui_game_annoucement_placeCapitalBody.copy;
			}
			else if (call.type == eType.cardsReceived || call.type == eType.cardsSeized || call.type == eType.cardsSeizedLimit)
			{
				timeDuration = 2.25f;
				if (call.type == eType.cardsSeized)
				{
					Data.audio.sfx_GameAnnouncementCardsSeized.Play();
					SetupTitle(Data.copy.ui_game_annoucement_cardsSeized.copy);
				}
				else if (call.type == eType.cardsSeizedLimit)
				{
				Data.audio.sfx_GameAnnouncementCardsSeizedLimit.Play();
					SetupTitle(Data.copy.ui_game_annoucement_cardsSeizedLimit.copy);
				}
				else
				{
				Data.audio.sfx_GameAnnouncementCardsReceived.Play();
					SetupTitle(Data.copy.ui_game_annoucement_cardsReward.copy);
				}
				txtDescription.text = string.Empty;
				SetupCards(call);
				DOVirtual.DelayedCall(timeDuration, UiManager.game.OnUpdateCardCount);
				
				// LOCAL GAME SPECIAL CASES
				if (call.player.isDevice)
				{
					Data.achievements.a_holdTerritoryCards9.SetAchievementValue(call.player.cards.Count, true, true);
					
					if (Settings.isTutorialGame && !Data.tutorial.tutorial_territoryCardReceived.HasBeenSeen)
					{
						UiManager.game.OpenTray(Ui_BaseTray.eTray.gameAnnouncement);
						DOVirtual.DelayedCall(timeDuration, () =>
						{
							UiManager.game.tutorial.Show(Data.tutorial.tutorial_territoryCardReceived, ()=>
							{
								OnClose();
							});
						});
						return;
					}
				}
			}
			else if (call.type == eType.unitsReceived)
			{
				Data.audio.sfx_GameAnnouncementUnitsReceived.Play();
				SetupUnitsReceived(call, timeDuration + 1);
				timeDuration += 1;
			}
		
		if (timeDuration > 0)
		{
			UiManager.game.OpenTray(Ui_BaseTray.eTray.gameAnnouncement);
			UiManager.game.action.ClearScreen();
			
			if (lastTweenDelayedCall != null) 
			{
				lastTweenDelayedCall.Kill();
			}
			lastTweenDelayedCall = DOVirtual.DelayedCall(timeDuration, OnClose);
		}
		else
		{
			OnClose();
		}
	}
	private void OnClose()
	{
		if (UiManager.current.state == Ui.eState.game)
		{
			UiManager.game.SetNextButtonVisibility(false);
		}
		
		if (listCalls.Count > 0)
		{
			DOVirtual.DelayedCall(Data.ani.trayClose.duration, OnCheckQueue);
			UiManager.game.OpenTray(Ui_BaseTray.eTray.none);
		}
		else
		{
			GameManager.isPaused = false;
			// Close tray so when UiManager.game.units open it works
			UiManager.game.ShowButtons();
			CloseTray();
			if (UiManager.game.units.isPostponendAfterAnnoucement)
			{
				UiManager.game.units.Open();
			}
			else
			{
				GameManager.game.CheckForceTradeCards();
			}
		}
	}
	private void OnCheckQueue()
	{
		CheckQueue();
	}
	private void CloseAvatar()
	{
		if (lastTweenDelayedCall != null) lastTweenDelayedCall.Kill();
		avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0, false);
		
		panelRing.DOAnchorPos(new Vector2(0, -150), Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "y", 0.2f);
		panelRing.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0.1f);
		panelRing.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0.1f);
		
		panelName.DOAnchorPos(new Vector2(0, isOnline ? -385 : -350), Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "y", 0.1f);
		panelName.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0);
		panelName.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0);
		
		DOVirtual.DelayedCall(Data.ani.homePopin.duration, () =>
		{
			OnClose(); 
		});
	}
	#endregion
	
	#region characters
	private void SetupTitle(string title)
	{
		txtTitle.text = title;
		Vector3 pos = txtTitle.rectTransform.localPosition;
		txtTitle.rectTransform.localPosition = pos + new Vector3(0, 100, 0);
		txtTitle.rectTransform.DOLocalMove(pos, 0.5f).SetDelay(0.3f);
		
		txtTitle.DOFade(0, 0f).OnComplete(() =>
		{
			txtTitle.DOFade(1, 0.5f).SetDelay(0.3f);
		});
	}
	
	private bool isOnline
	{
		get
		{
			return Config.setupGameType != Config.eGameSetupType.localSingle &&
				Config.setupGameType != Config.eGameSetupType.localGroup;
		}
	}

	private void KillRingTweens()
	{
		if (this.ringTweens == null)
		{
			this.ringTweens = new List<Tweener>();
		}
		else
		{
			for (int i = 0; i < ringTweens.Count; i++)
			{
				if (ringTweens[i] != null)
				{
					ringTweens[i].Kill();
				}
			}
		}
	}

	private void SetupCharacter(Player player, DAvatar.AvatarAnimationType animation)
	{
		trGroupUnitsReceived.gameObject.SetActive(false);
		trGroupCharacter.gameObject.SetActive(true);
		trGroupCards.gameObject.SetActive(false);
		
		TextMeshProUGUI txtName = Get<TextMeshProUGUI>(go,"groupCharacter/imgPanel/txtName");
		Image panelName = Get<Image>(go,"groupCharacter/imgPanel");
		Image panelAI = Get<Image>(go,"groupCharacter/waistRing/aiPanel");
		Image panelOnline = Get<Image>(go, "groupCharacter/imgPanelOnline");
		TextMeshProUGUI txtRank = Get<TextMeshProUGUI>(go, "groupCharacter/imgPanelOnline/txtRank");
		TextMeshProUGUI txtRankNum = Get<TextMeshProUGUI>(go, "groupCharacter/imgPanelOnline/txtRankNum");
		Image imgMedal = Get<Image>(go, "groupCharacter/imgPanelOnline/imgMedal");

		txtName.text = player.name;
		txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
		panelName.sprite = Assets.Get<Sprite>("game_panel_bkg_"+player.idxColor);

		if (player.userId == RiskUser.UserID && isOnline)
		{
			panelOnline.gameObject.SetActive(true);
			panelName.gameObject.SetActive(false);

			panelOnline.sprite = Assets.Get<Sprite>("panel_badge_"+player.idxColor);
			DPlayerRating rating = DPlayerRating.GetRatingFromRank(RiskUser.Rank, RiskUser.IsAdult);
			txtRank.text = player.name;
			txtRank.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
			txtRankNum.text = rating.GetCopy();
			imgMedal.sprite = rating.GetMedal(true);
			imgMedal.rectTransform.localScale = Vector3.one * 1;
		}
		else
		{
			panelOnline.gameObject.SetActive(false);
			panelName.gameObject.SetActive(true);
		}

		if (this.panelRing == null)
		{
			this.panelRing = this.avatar.GetComponent<RectTransform>();
			this.panelName = isOnline ? 
				(RectTransform)go.transform.Find("groupCharacter/imgPanelOnline") : 
				(RectTransform)go.transform.Find("groupCharacter/imgPanel");
		}

		KillRingTweens();

		this.panelRing.anchoredPosition = new Vector2(0, -60);
		this.ringTweens.Add(this.panelRing.DOAnchorPos(new Vector2(0,40), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.2f));
		this.panelRing.localScale = new Vector3(0, 0, 1);
		this.ringTweens.Add(this.panelRing.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0.1f));
		this.ringTweens.Add(this.panelRing.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0.1f));

		this.panelName.anchoredPosition = new Vector2(0, isOnline ? -375 : -260);
		this.ringTweens.Add(this.panelName.DOAnchorPos(new Vector2(0,isOnline ? -275 : -160), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f));
		this.panelName.localScale = new Vector3(0, 0, 1);
		this.ringTweens.Add(this.panelName.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0));
		this.ringTweens.Add(this.panelName.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0));
		
		panelAI.gameObject.SetActive(player.isAi);
		if (player.isAi)
		{
			panelAI.sprite = Assets.Get<Sprite>("game_circle_smal_"+player.idxColor);
		}
		
		if (player.avatarIdx > -1)
		{
			avatar.SetAvatar(player);
			avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0, false);
			if (animation != DAvatar.AvatarAnimationType.popup)
			{
				DOVirtual.DelayedCall(1.25f, () =>
				{
					avatar.Animation().PlayRandomAnimation(animation, 0, false); 
				});
			}
		}
		else
		{
			Assets.GetAvatarTexture(player.avatarUrl, (Texture2D tex) =>
			{
				avatar.SetAvatarImage(tex);
					
			});
		}
		avatar.SetColor(player.idxColor);
	}
	
	private void SetupUnitsReceived(UiModule_annoucementCall call, float timeDuration)
	{
		trGroupUnitsReceived.gameObject.SetActive(true);
		trGroupCharacter.gameObject.SetActive(false);
		trGroupCards.gameObject.SetActive(false);
		
		this.txtTitle.text = string.Empty;
		txtDescription.text = string.Empty;
		
		TextMeshProUGUI txtUnits = Get<TextMeshProUGUI>(trGroupUnitsReceived.gameObject,"txtUnits");
		TextMeshProUGUI txtTitle = Get<TextMeshProUGUI>(trGroupUnitsReceived.gameObject,"txtTitle");
		TextMeshProUGUI txtDetails = Get<TextMeshProUGUI>(trGroupUnitsReceived.gameObject,"txtDetails");
		Image imgHeader = Get<Image>(trGroupUnitsReceived.gameObject,"imgHeader");
		Image imgRing = Get<Image>(trGroupUnitsReceived.gameObject,"imgRing");
		
		int sum = call.unitsReceived.countriesBonus;
		foreach (int continentBonus in call.unitsReceived.continentBonuses)
		{
			sum += continentBonus;
		}
		txtUnits.text = sum.ToString();
		
		CmpTranslate cmpTranslate = txtTitle.GetComponent<CmpTranslate>();
		if (cmpTranslate != null)
		{
			UnityEngine.Object.Destroy(cmpTranslate);
		}
		txtTitle.text = Data.copy.ui_game_unitsReceived_title.Vars(call.player.name);
		txtTitle.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(call.player.idxColor));
		
		imgHeader.sprite = Assets.Get<Sprite>("game_panel_top_" + call.player.idxColor); // panel to the right of the avatar
		imgRing.sprite = Assets.Get<Sprite>("game_ring_needle_" + call.player.idxColor); // waist ring
		
		txtDetails.text = string.Empty;
		if (call.unitsReceived.countriesBonus > 0)
		{
			txtDetails.text += Data.copy.ui_game_unitsReceived_bonusTerritories.Vars(call.unitsReceived.countriesBonus, call.unitsReceived.countriesCount);
		}
		
		for(int i=0;i<call.unitsReceived.continentBonuses.Length;i++)
		{
			txtDetails.text += "\n" + Data.copy.ui_game_unitsReceived_bonusContinent.Vars(call.unitsReceived.continentBonuses[i], call.unitsReceived.continentNames[i]);
			
		}
		
		Canvas.ForceUpdateCanvases();
		trGroupUnitsReceived.sizeDelta = new Vector2(trGroupUnitsReceived.sizeDelta.x,txtDetails.rectTransform.sizeDelta.y+-txtDetails.rectTransform.anchoredPosition.y+287);
		
		if (UiChromecast.isConnected)
		{
			UiChromecast.game.SetupUnitsReceived(timeDuration, txtUnits.text, txtTitle.text, txtDetails.text, call.player.idxColor);
		}

	}

	// returns the total time the get ready annoucement will take including preGame token counter and 5 counter seconds
	private float SetupGetReady(float countSeconds)
	{
		if (UiChromecast.isConnected)
		{
			UiChromecast.game.ShowGetReadySequence();
		}
		
		this.trGroupCountdown.gameObject.SetActive(false);
		this.trGroupToken.gameObject.SetActive(Settings.tokensState != TokensState.Hide);
		
		if (this.panelRing == null)
		{
			this.panelRing = this.avatar.GetComponent<RectTransform>();
		}
		if (this.panelRingGlow == null)
		{
			this.panelRingGlow = Get<Image>(go, "groupCharacter/waistRing/ring/ringWhite");
		}
		if (isOnline)
		{
			this.panelName = Get<RectTransform>(go, "groupCharacter/imgPanelOnline");
			this.panelNameGlow = Get<Image>(go, "groupCharacter/imgPanelOnline/imgPanelOnlineWhite");
		}
		else
		{
			this.panelName = Get<RectTransform>(go, "groupCharacter/imgPanel");
			this.panelNameGlow = Get<Image>(go, "groupCharacter/imgPanel/imgPanelWhite");
		}
		this.panelMedalGlow = Get<Image>(go, "groupCharacter/imgPanelOnline/imgMedalWhite");
		
		this.rotationSpeed = 0;
		this.glowColor.a = 0;
		this.glow.color = this.glowColor;
		
		SetupCharacter(GameManager.game.playerDevice, DAvatar.AvatarAnimationType.idle);
		
		if (Settings.tokensState != TokensState.Hide)
		{
			AnimateTokens();
		}
		else
		{
			AnimateInCharacter();
		}
		
		if (!isOnline)
		{
			DOVirtual.DelayedCall(4, () =>
			{
				this.avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0, true);
				CloseAvatar();
			});
			return 5;
		}
		else
		{
			// Turn off main description text and use ongoing timer|Countdown numbers instead
			this.txtDescription.gameObject.SetActive(false);
			Main.CoroutineStart(IGetReady(countSeconds));
			return countSeconds + 2;
		}
	}

	private void AnimateTokens()
	{
		if (tokens == null)
		{
			tokens = new List<RectTransform>();
		}

		int tokenCost = Settings.GetTokenCost(Config.setupGameType);
		for(int i=0;i<tokenCost;i++)
		{
			if (tokens.Count <= i)
			{
				// Add
				if (i == 0)
				{
					// began with default first one
					tokens.Add(tokenPrefab);
				}
				else
				{
					RectTransform rt = UnityEngine.Object.Instantiate(tokenPrefab);
					rt.SetParent(tokenPrefab.parent);
					rt.localPosition = Vector3.zero;
					rt.localRotation = Quaternion.identity;
					rt.localScale = Vector3.one;
					tokens.Add(rt);
				}
			}

			AnimToken(tokens[i], i);
		}
	}

	private void AnimToken(RectTransform token, int i)
	{
		token.gameObject.SetActive(true);
		token.localPosition = tokenStartPos.localPosition;

		token.DOLocalMoveY(0, Data.ani.preGameToken.duration, true).SetCurve(Data.ani.preGameToken, "y", (2 - Data.ani.preGameToken.duration) + i * 0.1f);
		token.DOLocalMoveX(0, Data.ani.preGameToken.duration, true).SetCurve(Data.ani.preGameToken, "x", (2 - Data.ani.preGameToken.duration) + i * 0.1f)
			.OnStart(()=>
			{
				UiManager.overlay.tokens.ConfirmSpendTokens(1);
			}).OnComplete(()=>
			{
				token.gameObject.SetActive(false);
				if (i == 0)
				{
					AnimateInCharacter();
				}
			});
	}

	private void AnimateInCharacter()
	{
		Data.audio.sfx_UiTokenIntoAvatar.Play();
		this.avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, .025f, false);
		this.avatar.Animation().OverExposeAvatar(1, Data.ani.preGameFlash,"f",0);
		this.panelRingGlow.gameObject.SetActive(true);
		this.panelRingGlow.DOFade(1, Data.ani.preGameFlash.duration).SetCurve(Data.ani.preGameFlash, "f", 0).OnComplete(()=>this.panelRingGlow.gameObject.SetActive(false));
		this.panelNameGlow.gameObject.SetActive(true);
		this.panelNameGlow.DOFade(1, Data.ani.preGameFlash.duration).SetCurve(Data.ani.preGameFlash, "f", 0).OnComplete(()=>this.panelNameGlow.gameObject.SetActive(false));
		this.panelMedalGlow.gameObject.SetActive(true);
		this.panelMedalGlow.DOFade(1, Data.ani.preGameFlash.duration).SetCurve(Data.ani.preGameFlash, "f", 0).OnComplete(()=>this.panelMedalGlow.gameObject.SetActive(false));
		
		DOTween.To(() => this.rotationSpeed, x => this.rotationSpeed = -0.125f - (0.5f * x), 1, Data.ani.backgroundPopin.duration * 0.5f).SetCurve(Data.ani.backgroundPopin, "rotation", 0);
		DOTween.To(() => this.glowColor.a, x => 
		           {
			this.glowColor.a = x;
			this.glow.color = this.glowColor;
		}, 1, Data.ani.backgroundPopin.duration * 0.5f).SetCurve(Data.ani.backgroundPopin, "alpha", 0);
	}
	private IEnumerator IGetReady(float countSeconds)
	{
		timerTicker.SetText(countSeconds.ToString(),true); // remove (s) so ticker works count down properly
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(2));
		this.trGroupCountdown.gameObject.SetActive(true);

		int seconds = (int)(countSeconds);
		while(seconds > 0)
		{
			timerTicker.SetText(seconds.ToString(),false); // remove (s) so ticker works count down properly
			if (seconds == 1)
			{
				this.CloseAvatar();
			}
			yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1));
			seconds--;
		}
		this.trGroupCountdown.gameObject.SetActive(false);
	}
	
	private void SetupCards(UiModule_annoucementCall call)
	{
		trGroupUnitsReceived.gameObject.SetActive(false);
		trGroupCharacter.gameObject.SetActive(false);
		trGroupCards.gameObject.SetActive(true);
		
		Debug.Log("-------- SetupCards "+call.player.cards.Count+"x , call.countCards: "+ call.countCards);

		TextMeshProUGUI txtCount = Get<TextMeshProUGUI>(trGroupCards.gameObject,"imgCard0/txtCount");
		txtCount.gameObject.SetActive(true);
		txtCount.color = Color.white;
		txtCount.text = call.countCards.ToString();
		
		
		rtCardButton = Get<RectTransform>(trGroupCards.gameObject, "btnCards");
		txtCardBtnCount = Get<TextMeshProUGUI>(trGroupCards.gameObject, "imgCards/txtCount");
		RectTransform cardButtonImage = Get<RectTransform>(trGroupCards.gameObject, "imgCards");
		
		txtCardBtnCount.transform.parent.localScale = Vector3.one;
		
		int cardsToLoop = Mathf.Min(call.countCards, 5);

		if (call.player != null)
		{
			txtCardBtnCount.text = (call.player.cards.Count - call.countCards).ToString(); 
		}

		for(int i=0;i<cards.Length;i++)
		{

			RectTransform rt = cards[i];

			if (i < cardsToLoop)
			{
				UiManager.SetUiGameObjectActive(rt.gameObject, true);

				rt.localPosition = new Vector2(0,-500);
				rt.localScale = new Vector3(1, 0, 1);
				rt.GetComponent<Image>().color = Color.white;
				rt.DOLocalMove(Vector3.zero - i * new Vector3(0, 20, 0), Data.ani.cardPopIn.duration).SetCurve(Data.ani.cardPopIn, "y", 0).SetDelay(Data.ani.cardPopIn.delay * i);
				rt.DOScaleY(1, Data.ani.cardPopIn.duration).SetCurve(Data.ani.cardPopIn, "scale", 0).SetDelay(Data.ani.cardPopIn.delay * i);
				rt.DOLocalRotate(new Vector3(0,0,-3*i), Data.ani.cardPopIn.duration, RotateMode.FastBeyond360).SetCurve(Data.ani.cardPopIn, "rot", 0);
				
				float delayTime = Data.ani.cardPopIn.duration + Data.ani.cardPopOut.delay * (cardsToLoop - i) + Data.ani.cardPopIn.delay * cardsToLoop + part2DelayAdd;
				Vector3 endPos = cardButtonImage.localPosition;

				rt.DOScale(Vector3.one * part2FinalScale, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "scale", 0).SetDelay(delayTime);
				DOVirtual.DelayedCall(delayTime + Data.ani.cardPopOut.duration - 0.15f, () =>
				{
					Data.audio.sfx_GameMoveCard.Play();
				});
				rt.DOLocalMove(endPos, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "translate", 0).SetDelay(delayTime).OnComplete(()=>
				{
					IncrementCardCount();
					txtCount.gameObject.SetActive(false);
				});
			}
			else
			{
				UiManager.SetUiGameObjectActive(rt.gameObject, false);
			}
		}

		if (UiChromecast.isConnected)
		{
			string title = string.Empty;
			if (call.type == eType.cardsSeized)
			{
				title = Data.copy.ui_game_annoucement_cardsSeized.copy;
			}
			else if (call.type == eType.cardsSeizedLimit)
			{
				title = Data.copy.ui_game_annoucement_cardsSeizedLimit.copy;
			}
			else
			{
				title = Data.copy.ui_game_annoucement_cardsReward.copy;
			}
			
			UiChromecast.game.SetupCardsReceived(call, title);
		}
	}
	
	private void IncrementCardCount() {
		int currentValue = int.Parse(this.txtCardBtnCount.text);
		this.txtCardBtnCount.text = (currentValue + 1).ToString();
		if (this.countTween != null && this.countTween.IsActive())
		{
			this.countTween.Kill();
		}
		this.txtCardBtnCount.rectTransform.localScale = Vector3.one * 1.5f;
		this.countTween = this.txtCardBtnCount.rectTransform.DOScale(Vector3.one, 0.15f);
	}


	#endregion
}
