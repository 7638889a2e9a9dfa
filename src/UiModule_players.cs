/*
 * Drives a tray of six player cards. Each card shows a player's stats on its front and flips to
 * either an emoji picker, for the device player, or alliance, ignore and attack-request controls,
 * for everyone else. Init clones one template card into six and wires its buttons, and Enter must
 * run before any handler because it allocates the per-card state arrays. Card index equals the
 * index into GameManager.players. Click handlers and the public network callbacks change those
 * shared flags, then call UpdateAllianceButtons to turn them into a button state. OnUpdate and
 * SetPlayer redraw card contents from the game data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UiModule_players : UiModule
{
	/// <summary>
	/// Seconds that must pass between two attack requests sent about the same card. Enter backdates
	/// attackRequestTimes by this amount so the first request is allowed at once.
	/// </summary>
	const float attackRequestCooldown = 60f;

	/// <summary>
	/// The three faces of a card, each mapped to a child object in playerSides. IFlipAnimation
	/// walks these values to find the one face that is not part of a flip.
	/// </summary>
	public enum eSide
	{
		front,
		smileys,
		alliance,
	}

	/// <summary>
	/// Per-card flags for alliances and for players the device player has ignored. Enter replaces
	/// these arrays with fresh ones, so they are null before the first Enter.
	/// </summary>
	public bool[] allianceExists;
	public bool[] ignoredPlayers;
	/// <summary>
	/// Set by OnIgnored when the card's player has ignored the device player. OnUpdate reads it to
	/// keep that card's flip button hidden.
	/// </summary>
	bool[] ignoredBy;

	ScrollRect scrollRect;
	RectTransform scrollContent;
	/// <summary>
	/// True while a request from the card's player is waiting for the device player's answer.
	/// </summary>
	bool[] pendingRequests;
	/// <summary>
	/// True while the device player's own request to the card's player is waiting for a reply.
	/// </summary>
	bool[] requestSent;
	Vector2 requestPanelInitialPosition;
	/// <summary>
	/// Counts this player's rejected requests. OnClickRejectAlliance offers to block the requester
	/// when the count reaches two.
	/// </summary>
	int[] requestDenials;
	/// <summary>
	/// Card index held for OnCloseBlockPlayerMessage, whose callback receives only the popup
	/// response.
	/// </summary>
	int idxSpammer;
	/// <summary>
	/// Time.time of the last attack request sent about each card.
	/// </summary>
	float[] attackRequestTimes;
	/// <summary>
	/// Time.time of the last emoji broadcast over the network.
	/// </summary>
	float emojiNotificationTime;

	public override void Init()
	{
		// The GameObject holding this module's UI has the ScrollRect. Its scrollContent child
		// parents the cards.
		scrollRect = go.GetComponent<ScrollRect>();
		scrollContent = Get<RectTransform>(go, "scrollContent");

		// player0 is the template for all six cards and also serves as card 0.
		var goPlayer = Get<Transform>(go, "scrollContent/player0").gameObject;
		requestPanelInitialPosition = Get<RectTransform>(goPlayer, "sideFront/allianceRequest").anchoredPosition;

		var btnClose = Get<HoverButton>(go, "btnClose");
		btnClose.hover.canTriggerAutoscroll = false;
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(delegate
			{
				Data.audio.sfx_UiRedCloseButton.Play();
				CloseTray();
			});

		// Card 0 reuses the template and cards 1 to 5 are instantiated from it. Each is
		// re-parented and placed 338 units right of the previous one, so card 3 sits 1014 units
		// right of the template.
		for(int idxCard = 0; idxCard < 6; idxCard++)
		{
			GameObject goPlayerClone;
			
			if(idxCard == 0)
			{
				goPlayerClone = goPlayer;
			}
			else
			{
				goPlayerClone = (GameObject)UnityEngine.Object.Instantiate(goPlayer, goPlayer.transform.position, Quaternion.identity);
			}

			goPlayerClone.transform.SetParent(goPlayer.transform.parent);
			goPlayerClone.transform.localScale = Vector3.one;
			goPlayerClone.transform.localPosition = goPlayer.transform.localPosition + Vector3.right * idxCard * 338;

			// Front Card
			goPlayers[idxCard] = goPlayerClone;
			frontFlipButtons[idxCard] = Get<Transform>(goPlayers[idxCard], "sideFront/btnFlip").gameObject;
			frontFlipButtons[idxCard].transform.SetSiblingIndex(Get<Transform>(goPlayers[idxCard], "sideFront/bkgName").GetSiblingIndex() + 1); // keep flip and alliance request btns on same layer
			frontcardSelectButtons[idxCard] = Get<HoverButton>(goPlayers[idxCard], "sideFront/InvisibleSelect");

			// Alliance Card
			allianceRequestPanels[idxCard] = Get<Transform>(goPlayers[idxCard], "sideFront/allianceRequest").gameObject;
			allianceFlags[idxCard] = Get<Transform>(goPlayers[idxCard], "sideFront/imgAllianceFlag").gameObject;
			allianceButtons[idxCard] = Get<DepressButtonAlliance>(goPlayers[idxCard], "sideAlliance/btnAlliance");
			allianceBGs[idxCard] = Get<CanvasGroup>(goPlayers[idxCard], "sideFront/bkgAllyRequest");
			ignoreToggles[idxCard] = Get<SlideToggle>(goPlayers[idxCard], "sideAlliance/toggleIgnore");

			// attackButtons is a list, so cards must be added in index order for
			// attackButtons[idxCard] to match. Each card has four attack buttons, one for each
			// other player besides the card's own player and the device player in a six-player
			// game.
			attackButtons.Add(new GameObject[4]);
			for(int i = 0; i < 4; i++)
			{
				attackButtons[idxCard][i] = Get<Transform>(goPlayers[idxCard], "sideAlliance/btnAttack" + i).gameObject;
			}

			// Hover
			frontcardSelectButtons[idxCard].hover.isGlowEffect = false;
			frontcardSelectButtons[idxCard].hover.isRotateEffect = false;
			frontcardSelectButtons[idxCard].hover.scaleHover = 1f;
			frontcardSelectButtons[idxCard].hover.scalePulse = 0f;
			Get<Transform>(goPlayerClone, "bkgGlow").gameObject.SetActive(false);
		}

		for(int idxCard = 0; idxCard < 6; idxCard++)
		{
			// SetupCard adds to this dictionary, so it must exist before the three SetupCard calls
			// for the card.
			playerSides[idxCard] = new Dictionary<eSide, GameObject>();

			// Side A: Player info.
			SetupCard(idxCard, eSide.front, goPlayers[idxCard].transform.Find("sideFront").gameObject);

			// Side B: Alliance
			SetupCard(idxCard, eSide.alliance, goPlayers[idxCard].transform.Find("sideAlliance").gameObject);

			// Side C: Smileys
			SetupCard(idxCard, eSide.smileys, goPlayers[idxCard].transform.Find("sideSmileys").gameObject);

			// Start play with A side visible.
			playerSideCurrent[idxCard] = eSide.front;

			// Get avatar.
			avatars[idxCard] = playerSides[idxCard][eSide.front].GetComponentInChildren<CmpAvatarRing>();

			// Get player animation.
			characterAnimations[idxCard] = avatars[idxCard].Animation();
		}
	}

	/// <summary>
	/// Per-card arrays, all six long and filled by Init, indexed the same way as
	/// GameManager.players.
	/// </summary>
	GameObject[] goPlayers = new GameObject[6];
	Dictionary<eSide, GameObject>[] playerSides = new Dictionary<eSide, GameObject>[6];
	/// <summary>
	/// Changed only at the end of IFlipAnimation, so while a flip runs it still names the side
	/// being left.
	/// </summary>
	eSide[] playerSideCurrent = new eSide[6];
	public CharacterAnimation[] characterAnimations = new CharacterAnimation[6];
	CmpAvatarRing[] avatars = new CmpAvatarRing[6];

	GameObject[] frontFlipButtons = new GameObject[6];
	HoverButton[] frontcardSelectButtons = new HoverButton[6];
	GameObject[] allianceRequestPanels = new GameObject[6];

	GameObject[] allianceFlags = new GameObject[6];
	/// <summary>
	/// Holds the running flag tween of each card so ToggleAllianceFlag can finish it before
	/// starting a new one.
	/// </summary>
	Tween[] allianceFlagTweens = new Tween[6];

	DepressButtonAlliance[] allianceButtons = new DepressButtonAlliance[6];
	CanvasGroup[] allianceBGs = new CanvasGroup[6];

	SlideToggle[] ignoreToggles = new SlideToggle[6];
	List<GameObject[]> attackButtons = new List<GameObject[]>();

	/// <summary>
	/// Minimum seconds between network emoji broadcasts. The local emoji still changes on every
	/// click.
	/// </summary>
	float emojiNotificationCooldown = 15f;

	void SetupCard(int idxCard, eSide side, GameObject go)
	{
		// Each side is centred on the card. Its raised or lowered y is later set by SetPlayer.
		var trSide = go.transform as RectTransform;
		trSide.anchoredPosition = Vector2.zero;

		// The lambdas capture the idxCard parameter, which is a separate copy for each call, so
		// every card's handlers act on its own index.
		Get<Button>(go, "btnFlip").onClick.AddListener(() => OnClickFlip(idxCard));

		if(side == eSide.alliance)
		{
			Get<Button>(go, "btnAlliance").onClick.AddListener(() => OnClickAlliance(idxCard));
			Get<Toggle>(go, "toggleIgnore").onValueChanged.AddListener((bool ignore) => OnIgnoreSettingsChanged(idxCard, ignore));

			for(int i = 0; i < 4; i++)
			{
				// The copy is needed because a for-loop variable is shared by all iterations.
				// Without it, every listener would run with i's final value of 4.
				int idxBtn = i;
				Get<Button>(go, "btnAttack" + idxBtn).onClick.AddListener(() => OnClickLetsAttack(idxCard, idxBtn));
			}
		}
		else if(side == eSide.smileys)
		{
			// Eight emoji buttons. SetSmileyListener gives each closure its own index.
			for(int i = 0; i < 8; i++)      
			{
				SetSmileyListener(Get<Button>(go, "grid/btnSmiley" + i), i);
			}
		}
		else if(side == eSide.front)
		{
			Get<Button>(go, "allianceRequest/panel/btnAccept").onClick.AddListener(() => OnClickAcceptAlliance(idxCard));
			Get<Button>(go, "allianceRequest/panel/btnReject").onClick.AddListener(() => OnClickRejectAlliance(idxCard));
		}

		// Each side is registered before SetSideVisible, which looks the side up in playerSides. A
		// second registration of the same side would throw on the duplicate key.
		playerSides[idxCard].Add(side, go);

		if(side != eSide.front)
		{
			SetSideVisible(idxCard, side, false);
		}
		else
		{
			SetSideVisible(idxCard, side, true);
		}
	}

	void SetSmileyListener(Button btn, int idx)
	{
		// Capturing the parameter instead of the caller's loop variable gives each button a fixed
		// emoji index.
		btn.onClick.AddListener(() => OnClickSmiley(idx));
	}

	public override void Enter()
	{
		// Reset alliance buttons
		for(int i = 0; i < 6; i++)
		{
			// Resets the alliance button and request panel of all six cards, including cards with
			// no player this game.
			Get<DepressButtonAlliance>(goPlayers[i], "sideAlliance/btnAlliance").Reset();
			allianceRequestPanels[i].gameObject.SetActive(false);
			allianceFlags[i].SetActive(true);
			// The flag and handshake sprites use the device player's colour, since the flag marks
			// an alliance with the device player.
			allianceFlags[i].GetComponent<Image>().sprite = Assets.Get<Sprite>("flag_" + GameManager.game.playerDevice.idxColor);
			Get<Image>(allianceFlags[i], "imgShake").sprite = Assets.Get<Sprite>("shake_" + GameManager.game.playerDevice.idxColor);
			allianceFlags[i].SetActive(false);
			allianceBGs[i].gameObject.SetActive(false);

			// SetupPlayer is called only for cards that have a player. GetPlayerAtCardIndex would
			// throw for the others.
			if(i < GameManager.players.Length)
			{
                allianceButtons[i].SetupPlayer(GetPlayerAtCardIndex(i));
			}

			ignoreToggles[i].isOn = false;
		}

		foreach(Player player in GameManager.players)
		{
			// -1 means no emoji, which SetPlayer shows by hiding both emoji images.
			player.idxSmiley = -1;
		}

		// reset Alliance
		allianceExists = new bool[6];
		requestSent = new bool[6];
		ignoredPlayers = new bool[6];
		ignoredBy = new bool[6];
		requestDenials = new int[6];
		pendingRequests = new bool[6];
		attackRequestTimes = new float[6];
		// Backdating each time by the full cooldown lets the first request pass the check. For
		// example, at Time.time 100 the stored 40 gives an elapsed 60, which is not under 60.
		for(int i = 0; i < 6; i++)
		{
			attackRequestTimes[i] = Time.time - attackRequestCooldown;
		}
		// Same backdating, so the first emoji after Enter is broadcast.
		emojiNotificationTime = Time.time - emojiNotificationCooldown;
	}

	public override void Exit()
	{
		base.Exit();

		// Sets every card straight to its front with no animation. It also clears the rotations a
		// flip sets on the card's sides, so the next opening starts flat.
		for(int idxCard = 0; idxCard < 6; idxCard++)
		{
			// Make sure all cards are set to their front side
			SetSideVisible(idxCard, eSide.front, true);
			SetSideVisible(idxCard, eSide.smileys, false);
			SetSideVisible(idxCard, eSide.alliance, false);

			// Reset any localEuler from eSide.smileys and eSide.alliance
			playerSides[idxCard][eSide.front].transform.localEulerAngles = Vector3.zero;
			playerSides[idxCard][eSide.smileys].transform.localEulerAngles = Vector3.zero;
			playerSides[idxCard][eSide.alliance].transform.localEulerAngles = Vector3.zero;

			playerSideCurrent[idxCard] = eSide.front;
		}
	}

	public override void OnOpenTray()
	{
		base.OnOpenTray();

        // Other panels are closed or cleared before the cards are refreshed and the title is
        // shown. The scroll is then reset to the first card.
        UiManager.game.units.CloseIfOptional();
		OnUpdate();
		UiManager.game.action.ClearScreen();
		UiManager.overlay.title.Open(true, Data.copy.ui_game_players_title);
		ResetScrollRect();
		Data.audio.sfx_GamePlayerTrayAppear.Play();
	}

	public override void OnCloseTray()
	{
        // Passing null to AddAutoScroll comes before base.OnCloseTray and the title close.
        UiManager.game.hoverManager.AddAutoScroll(null);

		base.OnCloseTray();
		UiManager.overlay.title.Close();
		// make sure all sides are set back to side A
		for(int i = 0; i < 6; i++)
		{
			// Only visible cards that are turned away from the front flip back, with no delay.
			// Flip itself also ignores cards already on the front.
			if(goPlayers[i].activeSelf && playerSideCurrent[i] != eSide.front)
			{
				Flip(i, eSide.front, 0f);
			}
		}

		Data.audio.sfx_GamePlayerTrayDisappear.Play();
	}

	public void ResetScrollRect()
	{
		// stop scroll momentum
		scrollRect.velocity = Vector2.zero;

		// reset to start position
		scrollContent.anchoredPosition = Vector2.zero;
	}

	public void OnUpdate()
	{
		// Returns without refreshing when there is no local player yet or the tray is hidden.
		// Handlers such as OnClickSmiley still call this, so it stays safe to call at any time.
		if(GameManager.game.player == null)
		{
			return;
		}

		if(!go.activeSelf)
		{
			return;
		}

		for(int idxCard = 0; idxCard < 6; idxCard++)
		{
			// Cards past the number of players are hidden. A four-player game shows cards 0 to 3.
			if(idxCard < GameManager.players.Length)
			{
				goPlayers[idxCard].SetActive(true);
				SetPlayer(idxCard, GetPlayerAtCardIndex(idxCard));

                // In net games this runs after SetPlayer and overrides its flip-button choice. The
                // flip button and the invisible select button are always set opposite to each
                // other.
                if (NetworkRisk.isNetGame)
                {
					Player player = GetPlayerAtCardIndex(idxCard);

					Debug.Log("[UiModule_players] OnUpdate | Player Card: " + player + " | Player Card Spectator: " + player.isSpectator
							  + " | Player Device: "+ GameManager.game.playerDevice + " | Player Device Spectator: " + GameManager.game.playerDevice.isSpectator
							  + " | Player Device same as Player: " + (player == GameManager.game.playerDevice));

					// The flip is disabled for AI, offline players, and players who ignored the
					// device player. It is also disabled for spectators other than the device
					// player, and for every card but their own when the device player is
					// spectating.
					if(player.isAi || !player.isOnline || ignoredBy[idxCard]
					   || (player.isSpectator && player != GameManager.game.playerDevice) // disable front card flip button if player is spectator and is not device player
					   || (GameManager.game.playerDevice.isSpectator && player != GameManager.game.playerDevice)) // but also disable all cards except device card if device player is spectator
					{
						frontFlipButtons[idxCard].SetActive(false);
						frontcardSelectButtons[idxCard].enabled = true;
					}
					else
						{
						frontFlipButtons[idxCard].SetActive(true);
						frontcardSelectButtons[idxCard].enabled = false;
					}
				}
			}
			else
			{
				goPlayers[idxCard].SetActive(false);
			}
		}
	}

	void SetPlayer(int idxCard, Player player)
	{
		// Guards the six-element card arrays. The player argument itself is not null-checked.
		if(idxCard < 6)
		{
			int i;
			var go = goPlayers[idxCard];
			var trSides = new Transform[] { go.transform.Find("sideFront"), go.transform.Find("sideAlliance"), go.transform.Find("sideSmileys") };
						// raise card text area if it's the player at device
			foreach (var trSide in trSides)
			{
				// The local player's card sides rise to y 42 and all others return to 0. The
				// position checks stop a tween from restarting on every refresh once a side is
				// already where it should be.
				if(player == GameManager.game.player)
				{
					var pos = trSide.localPosition;

					if(pos.y <= 0f)
					{
						trSide.DOLocalMove(Vector3.up * 42f, Data.ani.playerTrayCardFocusIn.duration).SetCurve(Data.ani.playerTrayCardFocusIn, "y");
					}
				}
				else
				{
					var pos = trSide.localPosition;

					if(pos.y > 0f)
					{
						trSide.DOLocalMove(Vector3.zero, Data.ani.playerTrayCardFocusOut.duration).SetCurve(Data.ani.playerTrayCardFocusOut, "y");
					}
				}
			}
			// Outside net games the flip button is hidden and the select button enabled. In net
			// games this depends on isAi, and OnUpdate sets both buttons again right after.
			if(!NetworkRisk.isNetGame || !player.isAi)
			{
				frontFlipButtons[idxCard].SetActive(false);
				frontcardSelectButtons[idxCard].enabled = true;
			}
			else
			{
				frontFlipButtons[idxCard].SetActive(true);
				frontcardSelectButtons[idxCard].enabled = false;
			}

			// AI and disconnected players are returned to the front side at once.
			if(player.isAi || player.isConnectionLost)
			{
				// set to side A is play is AI or lost connection
				if(playerSideCurrent[idxCard] != eSide.front)
				{
					Flip(idxCard, eSide.front, 0f);
				}
			}

			var troops = GetPlayerTotalUnits(player);
			var countriesOwnership = GetPlayerCountriesOwnershipPercent(player);

			// Text Shadows Colors
			var txtColorShadows = Get<Transform>(go, "sideFront").GetComponentsInChildren<TextMeshProUGUI>(true);
			for (int c = 0; c < txtColorShadows.Length; c++) 
			{
				if (txtColorShadows[c].transform.parent.name != "imgCards" && txtColorShadows[c].gameObject.name != "txtAllyText") 
				{
					if (txtColorShadows[c].gameObject.name == "txtTerritories" || txtColorShadows[c].gameObject.name == "txtTroops") 
					{
						txtColorShadows[c].SetFontColor (UiColors.GetFontOutlineColor (player.idxColor));
					} 
					else 
					{
						txtColorShadows[c].SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
					}
				}
			}
			// Player Name
			Get<TextMeshProUGUI>(go, "sideFront/bkgName/txtName").text = player.name;

			// Countries
			Get<TextMeshProUGUI>(go, "sideFront/ownership/txtOwnership").text = GetPlayerCountriesOwnershipCount(player).ToString() + "/" + PackManager.map.countries.Length;
			Get<TextMeshProUGUI>(go, "sideFront/units/txtUnits").text = troops.ToString();
			Get<TextMeshProUGUI>(go, "sideFront/imgCards/txt").text = player.cards.Count.ToString();

			if (player.isAi) 
			{
				// The AI difficulty enum value indexes the list of robot rank names.
				Get<TextMeshProUGUI> (go, "sideFront/bkgRank/txtRank").text = Data.copy.ui_game_rankNamesRobots.ToArray () [(int)player.ai.difficulty];
			} 
			else 
			{
				Get<TextMeshProUGUI> (go, "sideFront/bkgRank/txtRank").text = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult).GetCopy();
			}

			// Adds 100 to saturation and subtracts 50 from brightness, Photoshop-style, then
			// lowers alpha by 0.4. The result tints gradient images 1 to 4.
			var cGradientGrayPane = GetHSB(player.color, 100f, -50f) - new Color(0f, 0f, 0f, 0.4f);
            for(int i2 = 1; i2 < 5; i2++)
            {
				Get<Image>(go, "sideFront/bkgAllyRequest/bkgGradientBase_" + i2).color = cGradientGrayPane;   
			}
			
			// Tints each side's background children by name. bkgGradientBase is mixed 85% toward
			// white, bkgBorder takes the full colour, and bkgGradient and bkgLabel take the colour
			// at half alpha.
			string[] sidesImages = new string[] { "sideFront/bkg", "sideSmileys/bkg", "sideAlliance/bkg"};
			foreach (var s in sidesImages)
			{
				var bkg = Get<Transform>(go, s);

				foreach (Transform child in bkg)
				{
					var img = child.GetComponent<Image>();
					if(img != null)
					{ 
						var name = child.name;
						var color = Config.colorsCards_Main [player.idxColor];
						if (name.Equals ("bkgGradientBase")) 
						{
							img.color = Color.Lerp (color, Color.white, 0.85f);
						} 
						else if (name.Equals ("bkgBorder")) 
						{
							img.color = color;
						} 
						else if (name.Equals ("bkgGradient") || child.name.Equals ("bkgLabel")) 
						{
							img.color = new Color(color.r,color.g,color.b,0.5f);
						}
					}
				} 
			}
			Get<Image>(go, "sideFront/bkgRank").sprite = Assets.Get<Sprite>("card_ranking_" + player.idxColor);
			Get<Image>(go, "sideFront/bkgName").sprite = Assets.Get<Sprite>("card_label_" + player.idxColor);
			Get<Image>(go, "sideFront/units/troop").sprite = Assets.Get<Sprite>("icon_troopcard_" + player.idxColor);

			// On the emoji side, the child named BkgBorder and every child whose name starts with
			// bkg_TintCorner take the full card colour.
			var bkg2 = Get<Transform>(go, "sideSmileys/bkg");
			foreach (Transform child in bkg2)
			{
				var img = child.GetComponent<Image>();
				if(img != null)
				{ 
					if(child.name.Equals("BkgBorder"))
					{
						img.color = Config.colorsCards_Main[player.idxColor];
					}
				}
			}

			var bkg3 = Get<Transform>(go, "sideSmileys/bkg");
			foreach (Transform child in bkg3)
			{
				var img = child.GetComponent<Image>();
				if(img != null)
				{ 
					if(child.name.StartsWith("bkg_TintCorner"))
					{
						img.color = Config.colorsCards_Main[player.idxColor];
					}
				}
			}

			// Emoji
			if(player.idxSmiley == -1)
			{
				// No emoji chosen, so both emoji images are hidden.
				Get<Transform>(go, "sideFront/imgSmiley").gameObject.SetActive(false);
				Get<Transform>(go, "sideSmileys/imgSmiley").gameObject.SetActive(false);
			}
			else
			{
				Get<Transform>(go, "sideFront/imgSmiley").gameObject.SetActive(true);
				Get<Image>(go, "sideFront/imgSmiley").sprite = Assets.Get<Sprite>("game_smiley_icon_" + player.idxSmiley);
				Get<Transform>(go, "sideSmileys/imgSmiley").gameObject.SetActive(true);
				Get<Image>(go, "sideSmileys/imgSmiley").sprite = Assets.Get<Sprite>("game_smiley_icon_" + player.idxSmiley);
			}


			// Avatar Ring
			Get<Image>(go, "sideFront/shouldersRing/aiPanel").gameObject.SetActive(player.isAi);
			// AI players get a coloured panel over their avatar ring.
			if(player.isAi)
			{
				Get<Image>(go, "sideFront/shouldersRing/aiPanel").sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);
			}

			// Attack buttons
			var maxOtherPlayers = GameManager.players.Length - 2;
			for(i = 0; i < 4; i++)
			{
				var img = Get<Image>(go, "sideAlliance/btnAttack" + i);

				if(i < maxOtherPlayers)
				{
					img.gameObject.SetActive(true);

					var playerAttack = GetPlayerLetsAttackAt(idxCard, i);
					img.sprite = Assets.Get<Sprite>("ring_ingame_large_" + playerAttack.idxColor);
					Get<Image>(go, "sideAlliance/btnAttack" + i + "/button").sprite = Assets.Get<Sprite>("ring_ingame_large_" + playerAttack.idxColor);

					var avatar = Get<RawImage>(go, "sideAlliance/btnAttack" + i + "/button/mask/avatar");

					// Built-in avatars are read from Data.avatars by index. Otherwise the image is
					// requested by URL and the callback sets the texture whenever it runs.
					if(playerAttack.avatarIdx > -1)
					{
						avatar.texture = Data.avatars[playerAttack.avatarIdx].GetThumbnail();
					}
					else
					{
						Assets.GetAvatarTexture(playerAttack.avatarUrl, delegate (Texture2D tex)
						{
							avatar.texture = tex;
						});
					}

					// If no texture is set at this point, the missing-avatar placeholder is shown
					// until the callback replaces it.
					if(avatar.texture == null)
					{
						avatar.texture = Assets.Get<Texture2D>("AvatarMissing");
					}

					// A configured button is still hidden while the device player ignores this
					// card's player.
					img.gameObject.SetActive(!ignoredPlayers[idxCard]);
				}
				else
				{
					img.gameObject.SetActive(false);
				}
			}

			// The card's main avatar uses the same choice between a built-in index and a
			// downloaded image.
			if(player.avatarIdx > -1)
			{
				avatars[idxCard].SetAvatar(player);
			}
			else
			{
				Assets.GetAvatarTexture(player.avatarUrl, delegate (Texture2D tex)
				{
					avatars[idxCard].SetAvatarImage(tex);
				});
			}

			avatars[idxCard].SetColor(player.idxColor);
		}
	}

	public void ClearAllianceButtons()
	{
		// Clears button i's avatar texture on card i for the first four cards only.
		for(int i = 0; i < 4; i++)
		{
			Get<RawImage>(goPlayers[i], "sideAlliance/btnAttack" + i + "/button/mask/avatar").texture = null;
		}
	}

	void ToggleAttackButtons(int idxCard, bool visible)
	{
		// Only the first players-minus-two buttons are switched. Buttons beyond that stay hidden
		// as SetPlayer left them.
		var maxOtherPlayers = GameManager.players.Length - 2;
		for(int i = 0; i < 4; i++)
		{
			if(i < maxOtherPlayers)
			{
				attackButtons[idxCard][i].SetActive(visible);
			}
		}
	}

	// Player flipped his card // button
	void OnClickFlip(int idxCard)
	{
		// The pressed card toggles. From any back side it returns to the front. From the front it
		// opens the emoji side for the device player or the alliance side for others. Every other
		// card flips to its front after 0.15 seconds.
		var player = GetPlayerAtCardIndex(idxCard);
		for(int idx = 0; idx < 6; idx++)
		{
			if(idx == idxCard)
			{
				if(playerSideCurrent[idxCard] != eSide.front)
				{
					// set pressed card back to its front side
					Flip(idxCard, eSide.front, 0f, true);
					UiManager.game.hoverManager.SetFocus(Get<HoverButton>(goPlayers[idxCard], "sideFront/btnFlip"), true);
				}
				else
				{
					if(player.isDevice)
					{
						// open selected player smiley side
						Flip(idxCard, eSide.smileys, 0f, true);
						UiManager.game.hoverManager.SetFocus(Get<HoverButton>(goPlayers[idxCard], "sideSmileys/btnFlip"), true);
					}
					else
					{
						// open selected player alliance side
						Flip(idxCard, eSide.alliance, 0f, true);
						UiManager.game.hoverManager.SetFocus(Get<HoverButton>(goPlayers[idxCard], "sideAlliance/btnFlip"), true);
					}
				}
			}
			else
			{
				// set every other card back to its front side
				Flip(idx, eSide.front, 0.15f, true);
			}
		}
	}

	void OnClickAlliance(int idxCard)
	{
		var player = GetPlayerAtCardIndex(idxCard);
		// A request is sent only when there is no alliance, no request either way, and no ignore.
		// Otherwise, if the button already shows Accepted, the click breaks the alliance. In every
		// case the button is then redrawn.
		if(!allianceExists[idxCard] && !pendingRequests[idxCard] && !requestSent[idxCard] && !ignoredPlayers[idxCard])
		{
			UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.popup_allianceRequestSent, player.name);
			requestSent[idxCard] = true;
			NetworkRisk.SendAllianceRequest(GameManager.game.playerDevice.idxPlayer, player.idxPlayer);
		}
		else if(allianceButtons[idxCard].buttonState == DepressButtonAlliance.eAllianceButtonState.Accepted)
		{
			NetworkRisk.BreakAlliance(GameManager.game.playerDevice.idxPlayer, idxCard);

			OnAllianceBroken(idxCard);
		}

		UpdateAllianceButtons(idxCard);
	}

	void OnClickLetsAttack(int idxCard, int idxBtn)
	{
		// Per-card cooldown. After a send at time 100, a click at 130 gives 30 < 60 and opens the
		// spam popup, while a click at 160 sends.
		if(Time.time - attackRequestTimes[idxCard] < attackRequestCooldown)
		{
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_attackRequestSpam);
			return;
		}

		var player = GetPlayerAtCardIndex(idxCard);
		var playerAttackAt = GetPlayerLetsAttackAt(idxCard, idxBtn);

		// The time is recorded before the request is sent, so the cooldown starts with this send.
		attackRequestTimes[idxCard] = Time.time;
		NetworkRisk.SendAttackRequest(GameManager.game.playerDevice.idxPlayer, player.idxPlayer, playerAttackAt.idxPlayer);
		UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.popup_attackRequestSent, player.name);
		Data.achievements.a_agreeAttackRequest10.IncrementAchievement();
	}

	void OnClickSmiley(int idxSmiley)
	{
		// if the smiley is already on, turn it off
		if(GameManager.game.playerDevice.idxSmiley == idxSmiley)
		{
			idxSmiley = -1;
		}

		var player = GameManager.game.playerDevice;
		player.idxSmiley = idxSmiley;
		Data.achievements.a_emojis10.IncrementAchievement();
		// Every card is redrawn to show the new emoji. The Chromecast display is updated on every
		// click.
		OnUpdate();

		if(UiChromecast.isConnected)
		{
			UiChromecast.game.SetPlayerEmoji(player, idxSmiley);
		}

		// The network broadcast is limited by the cooldown, and clearing an emoji is never
		// broadcast or counted. For example, after a broadcast at 10, a pick at 20 is shown only
		// locally and a pick at 26 is broadcast.
		if(Time.time - emojiNotificationTime < emojiNotificationCooldown)
		{
			return;
		}
		if(idxSmiley >= 0)
		{
			emojiNotificationTime = Time.time;
			NetworkRisk.ShowEmoji(player.idxPlayer, idxSmiley);
		}
	}

	void OnClickAcceptAlliance(int idxCard)
	{
		// Accepting clears both request flags and the denial count before notifying the network.
		// After the flag and button update, focus moves back to the card's flip button.
		allianceExists[idxCard] = true;
		pendingRequests[idxCard] = false;
		requestSent[idxCard] = false;
		ToggleRequestBG(idxCard, false);
		requestDenials[idxCard] = 0;
		NetworkRisk.AcceptAllianceRequest(GameManager.game.playerDevice.idxPlayer, GetPlayerAtCardIndex(idxCard).idxPlayer);
		Data.achievements.a_alliance1.IncrementAchievement();
		Data.achievements.a_alliance25.IncrementAchievement();
		Data.achievements.a_alliance50.IncrementAchievement();

		ToggleAllianceFlag(idxCard);
		UpdateAllianceButtons(idxCard);
		frontFlipButtons[idxCard].GetComponent<Selectable>().Select();
	}

	void OnClickRejectAlliance(int idxCard)
	{
		allianceExists[idxCard] = false;
		ToggleRequestBG(idxCard, false);
		pendingRequests[idxCard] = false;

		// Every second rejection from the same player opens a popup offering to block them. The
		// counter then restarts at 0, so the popup appears again after two more rejections.
		requestDenials[idxCard]++;
		if(requestDenials[idxCard] == 2)
		{
			idxSpammer = idxCard;
			UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, OnCloseBlockPlayerMessage, Data.copy.popup_blockRequester, GetPlayerAtCardIndex(idxCard).name);
			requestDenials[idxCard] = 0;
		}

		NetworkRisk.RejectAllianceRequest(GameManager.game.playerDevice.idxPlayer, GetPlayerAtCardIndex(idxCard).idxPlayer);
		UpdateAllianceButtons(idxCard);
		frontFlipButtons[idxCard].GetComponent<Selectable>().Select();
	}

	void OnCloseBlockPlayerMessage(UiModule_popup.eResponse response)
	{
		// Only an accept response blocks the player: the toggle is set on, the ignore is applied,
		// and the network is told.
		if(response == UiModule_popup.eResponse.accept)
		{
			ignoreToggles[idxSpammer].isOn = true;
			OnIgnoreSettingsChanged(idxSpammer, true);
			NetworkRisk.IgnorePlayer(GameManager.game.playerDevice.idxPlayer, idxSpammer);
		}
	}

	// On ignore setting changed.
	void OnIgnoreSettingsChanged(int idxCard, bool ignore)
	{
		// Any change of the ignore setting clears that player's request state and denial count.
		// Ignoring hides their attack buttons and breaks an existing alliance, while un-ignoring
		// shows the buttons again. The button then reads Blocked while the ignore holds.
		ignoredPlayers[idxCard] = ignore;
		requestDenials[idxCard] = 0;
		pendingRequests[idxCard] = false;
		requestSent[idxCard] = false;

		if(ignore)
		{
			NetworkRisk.IgnorePlayer(GameManager.game.playerDevice.idxPlayer, idxCard);

			ToggleAttackButtons(idxCard, false);

			if(allianceExists[idxCard])
			{
				NetworkRisk.BreakAlliance(GameManager.game.playerDevice.idxPlayer, idxCard);

				OnAllianceBroken(idxCard);
			}
		}
		else
		{
			NetworkRisk.UnIgnorePlayer(GameManager.game.playerDevice.idxPlayer, idxCard);

			ToggleAttackButtons(idxCard, true);
		}

		UpdateAllianceButtons(idxCard);
	}

	public void OnAllianceRequestReceived(int idxCard)
	{
		pendingRequests[idxCard] = true;

		// Requests from an ignored player get no prompt. They are rejected automatically after a
		// random 5 to 9 seconds, since the int form of Random.Range excludes its maximum.
		// pendingRequests stays true, but UpdateAllianceButtons checks the ignore first and shows
		// Blocked.
		if(ignoredPlayers[idxCard])
		{
			DOVirtual.DelayedCall(UnityEngine.Random.Range(5, 10), delegate
				{
					NetworkRisk.RejectAllianceRequest(GameManager.game.playerDevice.idxPlayer, GetPlayerAtCardIndex(idxCard).idxPlayer);
					UpdateAllianceButtons(idxCard);
				});

			return;
		}

		UiManager.game.IncrementPlayerAlertCount(GetPlayerAtCardIndex(idxCard));

		pendingRequests[idxCard] = true;

		var player = GameManager.players[idxCard];
		var hexColorName = Config.hexPlayerColorTooltip[player.idxColor];
		var playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];

		// The notification's accept and reject responses go through the same handlers as the
		// card's own accept and reject buttons.
		UiManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceRequested.Vars(hexColorName, playerColorName), true, true, delegate (UiModule_popup.eResponse response)
		{
			if(response == UiModule_popup.eResponse.accept)
			{
				OnClickAcceptAlliance(idxCard);
			}
			else if(response == UiModule_popup.eResponse.reject)
			{
				OnClickRejectAlliance(idxCard);
			}
		});

		UpdateAllianceButtons(idxCard);
		// The request background with its accept and reject panel pops in on the card's front.
		// ToggleRequestBG returns early if it is already shown.
		ToggleRequestBG(idxCard, true);
	}

	public void OnAllianceRequestAccepted(int idxCard)
	{
		// Replies are dropped unless a request is outstanding in either direction, so a late or
		// repeated reply changes nothing.
		if(!requestSent[idxCard] && !pendingRequests[idxCard])
		{
			return;
		}

		allianceExists[idxCard] = true;
		requestSent[idxCard] = false;
		pendingRequests[idxCard] = false;

		var player = GameManager.players[idxCard];
		var hexColorName = Config.hexPlayerColorTooltip[player.idxColor];
		var playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];

		UiManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceAccepted.Vars(hexColorName, playerColorName));

		ToggleRequestBG(idxCard, false);
		Data.achievements.a_alliance1.IncrementAchievement();
		Data.achievements.a_alliance25.IncrementAchievement();
		Data.achievements.a_alliance50.IncrementAchievement();

		ToggleAllianceFlag(idxCard);
		UpdateAllianceButtons(idxCard);
	}

	public void OnAllianceRequestRejected(int idxCard)
	{
		// Same guard as for acceptance. Here only requestSent is cleared and pendingRequests is
		// left as it was.
		if(!requestSent[idxCard] && !pendingRequests[idxCard])
		{
			return;
		}

		allianceExists[idxCard] = false;
		requestSent[idxCard] = false;

		var player = GameManager.players[idxCard];
		var hexColorName = Config.hexPlayerColorTooltip[player.idxColor];
		var playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];

		UiManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceRejected.Vars(hexColorName, playerColorName));

		UpdateAllianceButtons(idxCard);
	}

	public void OnAllianceBroken(int idxCard)
	{
		// Resetting the denial count means rejections before the break do not count toward the
		// block prompt.
		allianceExists[idxCard] = false;
		requestDenials[idxCard] = 0;

		// allianceExists is already false here, so ToggleAllianceFlag plays the flag's retract
		// animation.
		ToggleAllianceFlag(idxCard);
		UpdateAllianceButtons(idxCard);

		Data.achievements.a_breakAlliance5.IncrementAchievement();
	}

	void UpdateAllianceButtons(int idx)
	{
		// Priority is Blocked, then Accepted, then Requested, then Default. A player who is both
		// ignored and allied shows Blocked.
		if(ignoredPlayers[idx])
		{
			allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Blocked);
		}
		else if(allianceExists[idx])
		{
			allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Accepted);
		}
		else if(requestSent[idx] || pendingRequests[idx])
		{
			allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Requested);
		}
		else
		{
			allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Default);
		}
	}

	public void OnAttackRequest(int idxFromPlayer, int idxAttackPlayer)
	{
		// Attack requests from an ignored player are dropped, with only a log entry.
		if(ignoredPlayers[idxFromPlayer])
		{
			Debug.Log("Player ignored");
			return;
		}

		Player playerFrom = null, playerAttack = null;

		// Both players are matched by idxPlayer. Because the second test is an else-if, equal
		// indices leave playerAttack null, and the method logs an error and returns.
		foreach(var player in GameManager.players)
		{
			if(player.idxPlayer == idxFromPlayer)
			{
				playerFrom = player;
			}
			else if(player.idxPlayer == idxAttackPlayer)
			{
				playerAttack = player;
			}
		}

		if(playerFrom == null || playerAttack == null)
		{
			Debug.LogError("Player not found for attack request");
			return;
		}

		var playerFrom2 = GameManager.players[idxFromPlayer];
		var hexColorName2 = Config.hexPlayerColorTooltip[playerFrom2.idxColor];
		var playerColorName2 = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[playerFrom2.idxColor];
		var playerAttack2 = GameManager.players[idxAttackPlayer];
		var hexColorName3 = Config.hexPlayerColorTooltip[playerAttack2.idxColor];
		var playerColorName3 = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[playerAttack2.idxColor];

		UiManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(playerFrom2.avatarIdx, playerFrom2.avatarUrl, playerFrom2.name, playerFrom2.idxColor, playerAttack2.avatarIdx, playerAttack2.avatarUrl, playerAttack2.name, playerAttack2.idxColor, Data.notifications.gameNotification_attackRequested.Vars(hexColorName2, playerColorName2, playerAttack2.name, hexColorName3, playerColorName3));
	}

	public void OnIgnored(int idxCard, bool ignored)
	{
		// Called when the card's player ignores or un-ignores the device player. Request state is
		// cleared and the request background is hidden instantly.
		pendingRequests[idxCard] = false;
		requestSent[idxCard] = false;
		ToggleRequestBG(idxCard, false, true);

		// While ignored, the card is forced to its front and its flip button is hidden. ignoredBy
		// keeps OnUpdate from showing the button again.
		if(ignored)
		{
			Debug.Log("*** IGNORED ***");

			if(playerSideCurrent[idxCard] != eSide.front)
			{
				Flip(idxCard, eSide.front, 0f);
			}

			ignoredBy[idxCard] = true;

			frontFlipButtons[idxCard].SetActive(false);
			frontcardSelectButtons[idxCard].enabled = true;
		}
		else
		{
			Debug.Log("*** UNIGNORED ***");

			ignoredBy[idxCard] = false;

			frontFlipButtons[idxCard].SetActive(true);
			frontcardSelectButtons[idxCard].enabled = false;
		}

		UpdateAllianceButtons(idxCard);
	}

	public void OnPlayerTradedCards(int idxColor, int bonusTroops)
	{
		Player player = null;
		// The player is found by colour index. The first match is used, and no match returns
		// without a notification.
		for(int i = 0; i < GameManager.players.Length; i++)
		{
			if(GameManager.players[i].idxColor == idxColor)
			{
				player = GameManager.players[i];
				break;
			}
		}

		if(player == null)
		{
			return;
		}

		var hexColorName = Config.hexPlayerColorTooltip[player.idxColor];
		var playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];

		UiManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_cardsTraded.Vars(hexColorName, playerColorName, bonusTroops));
	}

	void ToggleRequestBG(int idxCard, bool visible, bool instant = false)
	{
		// Visibility is judged by whether the background object is active, so asking for the state
		// the card is already in does nothing.
		if(visible)
		{
			if(allianceBGs[idxCard].gameObject.activeSelf)
			{
				return;
			}

			var rtPanel = allianceRequestPanels[idxCard].GetComponent<RectTransform>();
			// Moves the flip button to just below the request panel in sibling order, so the panel
			// draws over it. Hiding restores the order set in Init.
			frontFlipButtons[idxCard].transform.SetSiblingIndex(allianceRequestPanels[idxCard].transform.GetSiblingIndex() - 1);

			// The instant path sets the final state with no tweens.
			if(instant)
			{
				allianceBGs[idxCard].gameObject.SetActive(true);
				rtPanel.height(280f);
				allianceBGs[idxCard].alpha = 1f;
				allianceRequestPanels[idxCard].gameObject.SetActive(true);
				return;
			}

			// fade in BG
			allianceBGs[idxCard].gameObject.SetActive(true);
			allianceBGs[idxCard].alpha = 0f;
			// The background fades in over 0.2 seconds while the panel grows from 0 to 280 in
			// height over the pop animation's duration.
			allianceBGs[idxCard].DOFade(1f, 0.2f);

			allianceRequestPanels[idxCard].gameObject.SetActive(true);

			// panel pop in
			allianceRequestPanels[idxCard].gameObject.SetActive(true);
			rtPanel.height(0f);
			DOVirtual.Float(0f, 280f, Data.ani.game_alliancePanelPop.duration, delegate (float newHeight)
				{
					rtPanel.height(newHeight);
				});
		}
		else
		{
			if(!allianceBGs[idxCard].gameObject.activeSelf)
			{
				return;
			}

			var rtPanel = allianceRequestPanels[idxCard].GetComponent<RectTransform>();
			// Hiding reverses the show. The panel shrinks from 280 to 0 and the background fades
			// out.
			frontFlipButtons[idxCard].transform.SetSiblingIndex(Get<Transform>(goPlayers[idxCard], "sideFront/bkgName").GetSiblingIndex() + 1);

			if(instant)
			{
				rtPanel.height(0f);
				allianceBGs[idxCard].alpha = 0f;
				allianceBGs[idxCard].gameObject.SetActive(false);
				allianceRequestPanels[idxCard].gameObject.SetActive(false);
				return;
			}

			// panel pop out
			rtPanel.height(280f);
			DOVirtual.Float(280f, 0f, Data.ani.game_alliancePanelPop.duration, delegate (float newHeight)
				{
					rtPanel.height(newHeight);
				});

			// fade out BG
			allianceBGs[idxCard].alpha = 1f;
			// Both objects are turned off when the 0.2-second fade ends, whatever the panel
			// tween's duration.
			allianceBGs[idxCard].DOFade(0f, 0.2f).OnComplete(delegate
				{
					allianceBGs[idxCard].gameObject.SetActive(false);
					allianceRequestPanels[idxCard].gameObject.SetActive(false);
				});
		}
	}

	void ToggleAllianceFlag(int idxCard)
	{
		var rtFlag = allianceFlags[idxCard].GetComponent<RectTransform>();

		// Kill(true) completes the running tween before killing it, so its end state applies
		// first, including the deactivation in its OnComplete.
		if(allianceFlagTweens[idxCard] != null)
		{
			allianceFlagTweens[idxCard].Kill(true);
		}

		// Allied cards show the flag and scale it in from 0 to 1 on the drop curve. Otherwise it
		// scales to 0 from its current scale and is then turned off.
		if(allianceExists[idxCard])
		{
			rtFlag.gameObject.SetActive(true);
			rtFlag.localScale = new Vector3(1f, 0f, 1f);

			allianceFlagTweens[idxCard] = rtFlag.DOScaleY(1f, Data.ani.game_allianceFlagDrop.duration).SetCurve(Data.ani.game_allianceFlagDrop, "scaleY_in");
		}
		else
		{
			allianceFlagTweens[idxCard] = rtFlag.DOScaleY(0f, Data.ani.game_allianceFlagDrop.duration).SetCurve(Data.ani.game_allianceFlagDrop, "scaleY_out").OnComplete(delegate
				{
					rtFlag.gameObject.SetActive(false);
				});
		}
	}

	// Flips a player card from its current side to the given side.
	void Flip(int idx, eSide side, float timeDelay, bool setHoverFocus = false)
	{
		// A flip to the side recorded as current does nothing. The animation runs as a coroutine
		// started on UiManager.instance.
		if(playerSideCurrent[idx] == side)
		{
			return;
		}

		Data.audio.sfx_GamePlayerCardFlip.Play();

		var sub = playerSides[idx][playerSideCurrent[idx]];
		var sub2 = playerSides[idx][side];

		UiManager.instance.StartCoroutine(IFlipAnimation(idx, side, timeDelay, goPlayers[idx].transform, sub.transform, sub2.transform));
    }

	IEnumerator IFlipAnimation(int idx, eSide side, float timeDelay, Transform tr, Transform trSubSideA, Transform trSubSideB)
	{
		// Waits the requested delay before anything moves.
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeDelay));

		float tA = 0.15f;
		float tB = 0.25f;

		eSide sideA = playerSideCurrent[idx];
		eSide sideB = side;

		// When the two sides differ there is exactly one other value among the three, so the loop
		// hides it and stops.
		foreach(eSide s in Enum.GetValues(typeof(eSide)))
		{
			if(s != sideA && s != sideB)
			{
				SetSideVisible(idx, s, false);
				break;
			}
		}

		// The target side is turned 180 degrees in advance. Once the card itself has turned 180,
		// the target faces forward and reads correctly.
		trSubSideA.localEulerAngles = Vector3.up * 0f;
		trSubSideB.localEulerAngles = Vector3.up * 180f;
		SetSideVisible(idx, sideA, true);
		SetSideVisible(idx, sideB, false);

		// Timeline: the card lifts to z -30 over 0.15 s, rotates 180 over 0.25 s starting at 0.15,
		// and drops back at 0.4.
		tr.DOLocalMoveZ(-30f, tA);
		tr.DOLocalRotate(new Vector3(0f, 180f, 0f), tB, RotateMode.Fast).SetDelay(tA);
		tr.DOLocalMoveZ(0f, tA).SetDelay(tA + tB);
		// At 0.275 s the card is edge-on, halfway through the turn, so the sides swap here with no
		// visible pop.
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(tA + (tB / 2f)));
		SetSideVisible(idx, sideA, false);
		SetSideVisible(idx, sideB, true);

        // The rotations are zeroed after a further 0.4 seconds. A card at 180 with its side at 180
        // looks the same as both at 0, so the reset does not show. Only then is the new side
        // recorded.
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(tA + tB));
        tr.localEulerAngles = Vector3.zero;		
		trSubSideA.localEulerAngles = Vector3.zero;
		trSubSideB.localEulerAngles = Vector3.zero;

		playerSideCurrent[idx] = sideB;
    }

	void SetSideVisible(int idx, eSide side, bool isVisible)
	{
		// The side must be in playerSides, which SetupCard fills during Init.
		playerSides[idx][side].SetActive(isVisible);
	}

	public Player GetPlayerAtCardIndex(int idxCard)
	{
		// Card index and player index are the same, so an index at or past the player count
		// throws.
		return GameManager.players[idxCard];
	}

	public int GetPlayerCountriesOwnershipCount(Player player)
	{
		int countriesOwnership = 0;

		// Counts countries whose owner is this exact Player object.
		for (int i = 0; i < PackManager.map.countries.Length; i++) 
		{
			if (PackManager.map.countries [i].player == player) 
			{
				countriesOwnership = countriesOwnership + 1;
			}
		}

		return countriesOwnership;
	}

	/// <summary>
	/// Returns a fraction from 0 to 1, not a percentage; for example, 10 of 40 countries gives
	/// 0.25. A map with no countries gives NaN, since 0f/0 is NaN.
	/// </summary>
	public float GetPlayerCountriesOwnershipPercent(Player player)
	{
		float countriesOwnership = (float)GetPlayerCountriesOwnershipCount (player);
		countriesOwnership = countriesOwnership / PackManager.map.countries.Length;
		return countriesOwnership;
	}

	public float GetCountriesOwnershipCount(Player player)
	{
		// Returns the same owned fraction as GetPlayerCountriesOwnershipPercent.
		float countriesOwnership = (float)GetPlayerCountriesOwnershipCount (player);
		countriesOwnership = countriesOwnership / PackManager.map.countries.Length;

		return countriesOwnership;
	}
		
	public int GetPlayerContinentOwnershipCount(Player player)
	{
		return player.continentsOwn.Length;
	}

	public int GetPlayerTotalUnits(Player player)
	{
		// Adds the units in every country this player owns.
		int playerTotalUnits = 0;

		for (int i = 0; i < PackManager.map.countries.Length; i++) 
		{
			if (PackManager.map.countries [i].player == player) 
			{
				playerTotalUnits = playerTotalUnits + PackManager.map.countries [i].units;
			}
		}

		return playerTotalUnits;
	}

	Player GetPlayerLetsAttackAt(int idxCard, int idxButton)
	{
		// Lists the players other than the card's own and the device player, in
		// GameManager.players order, and the button index picks one. With players A, B, C, D,
		// device A and card B, the list is [C, D] and button 1 gives D. Out-of-range indices fall
		// back to the first entry, and an empty list throws.
		var player = GetPlayerAtCardIndex(idxCard);

		var players = new List<Player>();

		foreach(var p in GameManager.players)
		{
			if(p != player && p != GameManager.game.playerDevice) 
			{
				players.Add(p);
			}
		}

		if(idxButton < players.Count)
		{
			return players[idxButton];
		}

		return players[0];
	}

	public void SetAllianceRequestVisible(Player player, bool visible)
	{
		// Treats the player's idxPlayer as the card index.
		allianceRequestPanels[player.idxPlayer].SetActive(visible);
	}

	public static Color GetHSB(Color c, float sPhotoshop, float bPhotoshop)
	{
		// Photoshop-style percentages become fractions added to HSB saturation and brightness. For
		// example, +100 adds 1.0 to saturation and -50 takes 0.5 from brightness.
		HSBColor c2 = new HSBColor(c);

		c2.s += sPhotoshop / 100f;
		c2.b += bPhotoshop / 100f;

		Color retColor = c2.ToColor();
		return retColor;
	}
}
