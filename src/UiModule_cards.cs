/*
 * Runs the card-trading tray. It shows the device player's hand as up to twelve card views cloned
 * from one template, lets that player pick up to three cards into match slots, and trades them for
 * bonus troops. Init builds the views and buttons once. Opening the tray, card clicks and trades
 * all go through OnUpdate and TransformCards for layout, and through OnCheckMatch for the bonus
 * readout. The shared state is cardsMatch, which holds hand indices and is cleared on exit, when
 * the device player changes, after a trade, and when an existing selection yields no troops.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using TMPro;

public class UiModule_cards : UiModule
{
	/// <summary>
	/// Parent of the match slots; TransformCards adds its local position to a slot's local position
	/// to get a selected card's target.
	/// </summary>
	RectTransform matchContainer;

	/// <summary>
	/// Device player seen by the previous OnUpdate; when it differs, the selection is dropped and
	/// cards snap into place instead of tweening.
	/// </summary>
	Player lastPlayer;

	/// <summary>
	/// Fixed pool of twelve views; OnUpdate activates only as many as the hand holds, so cards past
	/// the twelfth are not shown.
	/// </summary>
	GameObject[] cardsGo = new GameObject[12];
	/// <summary>
	/// Slot n receives the card whose index is at position n of cardsMatch.
	/// </summary>
	RectTransform[] matchSlots = new RectTransform[3];

	/// <summary>
	/// Indices into playerDevice.cards in the order they were picked, not Card references;
	/// OnClickCard never lets it grow past three.
	/// </summary>
	public List<int> cardsMatch = new List<int>();
	Button btnTrade, btnClose;
	Image imgNoMatch;

	TextMeshProUGUI txtBonusTotal;
	RectTransform rtBonus;

	public override void Init()
	{
		txtBonusTotal = Get<TextMeshProUGUI>(go, "btnTrade/txtBonusTotal");

		// The trade button component is added here at runtime, so OnClickTrade is its only
		// listener.
		btnTrade = go.transform.Find("btnTrade").gameObject.AddComponent<Button>();
		btnTrade.onClick.AddListener(OnClickTrade);
		imgNoMatch = Get<Image>(go, "imgNoMatch");

		// The cast requires the close button's component to be a HoverButton. The close sound
		// plays before OnClickClose runs, so it still plays when a forced trade refuses the close.
		btnClose = Get<Button>(go, "btnManualClose");
		(btnClose as HoverButton).hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(() => {
			Data.audio.sfx_UiRedCloseButton.Play();
			OnClickClose();
		});

		matchContainer = (RectTransform)go.transform.Find("slots");
		matchSlots[0] = (RectTransform)go.transform.Find("slots/slot0");
		matchSlots[1] = (RectTransform)go.transform.Find("slots/slot1");
		matchSlots[2] = (RectTransform)go.transform.Find("slots/slot2");
		rtBonus = (RectTransform)go.transform.Find("groupBonus");

		// Create card prototype
		GameObject card0 = go.transform.Find("card0").gameObject;
		var imgOccupied = Get<Image>(card0, "imgCountry");
		var outlineOccupied = imgOccupied.gameObject.AddComponent<Outline>();
		outlineOccupied.effectColor = Color.black;
		outlineOccupied.effectDistance = new Vector2(2, 2);
		cardsGo[0] = card0;
		// Starts at 1 because the template itself fills slot 0. After reparenting, each clone's
		// scale, rotation and position are reset so layout starts from a neutral transform.
		for (int i = 1; i < cardsGo.Length; i++) {
			cardsGo[i] = Instantiate(card0);
			cardsGo[i].transform.SetParent(card0.transform.parent);
			cardsGo[i].transform.localScale = Vector3.one;
			cardsGo[i].transform.localEulerAngles = Vector3.zero;
			cardsGo[i].transform.localPosition = Vector3.zero;
		}
		for (int i = 0; i < cardsGo.Length; i++) {
			cardsGo[i].name = "card" + i;
			// Copied into a local so that each click delegate captures its own index rather than
			// the single shared loop variable.
			int idx = i;
			Button btn = cardsGo[i].AddComponent<Button>();
			btn.onClick.AddListener(delegate { OnClickCard(idx); });
		}
	}



	public override void OnCloseTray()
	{
		// After closing, the tray refreshes game state and then asks the game to send its
		// bonus-troops RPC.
		base.OnCloseTray();
		UiManager.overlay.title.Close();
		UiManager.game.OnUpdateState();
		GameManager.game.RPCIfGotBonusTroops();
	}

	public override void Enter()
	{
		base.Enter();
		if (PackManager.pack == null || GameManager.game == null) return;

		OnCheckMatch();
		UiManager.overlay.title.Close();
	}

	public override void OnOpenTray()
	{
		if (PackManager.pack == null || GameManager.game == null) return;
		// During a forced trade with four or fewer cards in hand, the tray does not open at all
		// and nothing below runs.
		if (GameManager.game.isForcedTradeCards && GameManager.game.playerDevice.cards.Count <= 4) { return; }

		base.OnOpenTray();
		Debug.Log("Open Cards tray");
		GameManager.game.ResetTradedCardsBonusTroopCounter();

		if (GameManager.game.isForcedTradeCards) {
			UiManager.overlay.title.Open(false, Data.copy.ui_game_cards_titleForcedCardTrade);
		} else {
			UiManager.overlay.title.Open(false, Data.copy.ui_game_cards_title);
		}

		Data.audio.sfx_GameCardsAppear.Play();
		UiManager.game.units.CloseIfOptional();

		// Recomputes the bonus for a selection still held from before. A non-empty selection worth
		// no troops is dropped and the layout is redrawn.
		CalculateBonusForPlayer(GameManager.game.playerDevice, out var bonusTroops, out var bonusCountry);
		if (bonusTroops == 0 && cardsMatch.Count > 0) {
			cardsMatch = new List<int>();
			OnUpdate();
		}

		// Initial guess for the no-match panel: shown only in the deploy phase on the device
		// player's turn. OnUpdate and OnCheckMatch then set it from the actual selection.
		bool doOpenPanelNoMatch = GameManager.game.mode == GameControl.eMode.deploy && GameManager.game.player.isDevice;
		imgNoMatch.gameObject.SetActive(doOpenPanelNoMatch);

		OnUpdate();
		// Runs after OnUpdate, so this call, which uses the game's current card bonus, replaces
		// the ring position OnCheckMatch set from the selection's troops.
		SetupBonus(GameManager.game.playerDevice, GameManager.isFixedCardValues, GameManager.game.cardBonus);

		if (doOpenPanelNoMatch) {
			// Only on the device player's deploy turn does the best match get picked
			// automatically, 0.75 seconds after opening.
			UiManager.instance.StartCoroutine(IAutoFillCards(0.75f));
		}

		btnClose.Select();

		UiManager.game.tutorial.Show(Data.tutorial.tutorial_cardsTray1, null);
	}



	// Wait for automatic selection of best cards when entering game
	IEnumerator IAutoFillCards(float tDelay)
	{
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(tDelay));
		AutoFillCards();
	}

	// Select best cards when entering game
	bool AutoFillCards()
	{
		// Fills only an empty selection, so it never overrides cards the player picked. It needs
		// GetBestCardMatch to return exactly three cards. The boolean lets IAutoClosePanel keep
		// the tray open while another trade is possible.
		if (cardsMatch.Count == 0) {
			Card[] bestCardPair = GameManager.game.GetBestCardMatch(GameManager.game.playerDevice);
			if (bestCardPair.Length == 3) {
				cardsMatch = new List<int>();
				// Maps each suggested Card back to its index in the hand, because cardsMatch
				// stores indices.
				cardsMatch.Add(System.Array.IndexOf(GameManager.game.playerDevice.cards.ToArray(), bestCardPair[0]));
				cardsMatch.Add(System.Array.IndexOf(GameManager.game.playerDevice.cards.ToArray(), bestCardPair[1]));
				cardsMatch.Add(System.Array.IndexOf(GameManager.game.playerDevice.cards.ToArray(), bestCardPair[2]));

				Data.audio.sfx_GameMoveCard.Play();
				OnUpdate();
				return true;
			}
		}
		return false;
	}

	public override void Exit()
	{
		base.Exit();
		// Selection indices are not kept between visits to the tray.
		cardsMatch = new List<int>();
	}

	public void OnUpdate()
	{
		if (PackManager.pack == null || GameManager.game == null) return;
		if (GameManager.game.playerDevice == null) return;

		// With one second or less of turn time left, the whole refresh is skipped and the views
		// keep their previous state.
		if (UiManager.game.timeRemaining <= 1.0f) return;

		// Clear the match when the device player changed
		bool clearMatch = false;
		if (GameManager.game.playerDevice != lastPlayer) {
			lastPlayer = GameManager.game.playerDevice;
			cardsMatch = new List<int>();
			clearMatch = true;
		}

		// Reset all active cards
		for (int i = 0; i < cardsGo.Length; i++) {
			// View i shows hand card i; views with no matching card are hidden and skipped by
			// TransformCards.
			if (i < GameManager.game.playerDevice.cards.Count) {
				cardsGo[i].SetActive(true);
				SetCard(cardsGo[i], GameManager.game.playerDevice.cards[i], GameManager.game.playerDevice);
			} else {
				cardsGo[i].SetActive(false);
			}
		}

		// Set match cards in place
		TransformCards(clearMatch);

		// Trade controls appear only when the device player is the active player in the deploy
		// phase; otherwise both the trade button and the no-match image are hidden.
		if (GameManager.game.playerDevice == GameManager.game.player && GameManager.game.mode == GameControl.eMode.deploy) {
			OnCheckMatch();
		} else {
			btnTrade.gameObject.SetActive(false);
			imgNoMatch.gameObject.SetActive(false);
		}
	}

	void OnCheckMatch()
	{
		Debug.Log("[OnCheckMatch] Game: " + GameManager.game);
		Debug.Log("[OnCheckMatch] Player: " + GameManager.game.playerDevice);

		// The label shows troops plus country bonus; for example, 8 troops and a country bonus of
		// 2 display "+10". Only the troops decide whether trading is allowed.
		CalculateBonusForPlayer(GameManager.game.playerDevice, out int bonusTroops, out int bonusCountry);

		SetupBonus(GameManager.game.playerDevice, GameManager.isFixedCardValues, bonusTroops);
		txtBonusTotal.text = "+" + (bonusTroops + bonusCountry);

		// Has match
		SetTradeButtonActive(bonusTroops > 0);
	}

	void SetTradeButtonActive(bool isAvailable)
	{
		// The trade button and the no-match image are mutually exclusive.
		if (isAvailable) {
			btnTrade.gameObject.SetActive(true);
			imgNoMatch.gameObject.SetActive(false);
		} else {
			btnTrade.gameObject.SetActive(false);
			imgNoMatch.gameObject.SetActive(true);
		}
	}



	void TransformCards(bool doImediate)
	{
		List<Card> cardsMyPlayer = GameManager.game.playerDevice.cards;

		// Counts selected cards whose bonus circle is enabled, walking them in hand order rather
		// than selection order.
		int j = 0;
		for (int i = 0; i < cardsGo.Length; i++) {
			if (cardsGo[i].activeSelf) {
				GameObject goCard = cardsGo[i];
				RectTransform rtCard = (RectTransform)goCard.transform;

				Vector2 posTarget = Vector2.zero;
				float rotTarget = 0;

				Image imgCircle = Get<Image>(goCard, "imgCircle");
				DepressButton btn = goCard.GetComponent<DepressButton>();

				if (cardsMatch.Contains(i)) {
					// Set position of cards in match
					int matchIdx = cardsMatch.IndexOf(i);
					RectTransform currRtCard = matchSlots[matchIdx];
					posTarget = new Vector2(currRtCard.localPosition.x + matchContainer.localPosition.x ,currRtCard.localPosition.y + matchContainer.localPosition.y);

					rotTarget = currRtCard.eulerAngles.z;

					if (imgCircle.enabled) {
						j++;
						// The first circled selected card keeps the player colour; any later
						// circled selected card turns gray.
						if (j >= 2) {
							// Second set of matching cards (2 or 3)
							imgCircle.sprite = Assets.Get<Sprite>("game_cards_circleBonusl_gray");
						} else {
							// First set of matching cards
							imgCircle.sprite = Assets.Get<Sprite>("game_cards_circleBonusl_" + GameManager.game.playerDevice.idxColor);
						}
					}
				} else {
					// Set position of cards not in match
					int currCardLength = cardsMyPlayer.Count - cardsMatch.Count;
					float cardSpacingTotal = 205f;
					float cardSpacing = 10f;

					if (j >= 2) {
						imgCircle.sprite = Assets.Get<Sprite>("game_cards_circleBonusl_" + GameManager.game.playerDevice.idxColor);
					}

					// Rebuilt for each card so the card's position among the unselected ones can
					// be looked up.
					List<int> cardsNotMatch = new List<int>();
					for (int k = 0; k < cardsMyPlayer.Count; k++) {
						if (!cardsMatch.Contains(k)) {
							cardsNotMatch.Add(k);
						}
					}

					float curTotalWidth = cardsNotMatch.Count * (cardSpacingTotal + cardSpacing) - cardSpacing;
					int idxCurCardNotMatch = cardsNotMatch.IndexOf(i);
					float startX = (-curTotalWidth / 2) + (cardSpacingTotal / 2) + idxCurCardNotMatch * (cardSpacingTotal + cardSpacing);

					posTarget = new Vector2(startX, 188f);
					rotTarget = 0;

                    if (imgCircle.enabled)
                    {
                        imgCircle.sprite = Assets.Get<Sprite>("game_cards_circleBonusl_" + GameManager.game.playerDevice.idxColor);
                    }
				}

				// Tween to target state
				if (doImediate) {
					rtCard.anchoredPosition = posTarget;
					rtCard.localEulerAngles = new Vector3(0,0,rotTarget);
					rtCard.localScale = Vector3.one;
				} else {
					// Cards already within one unit of their target are left alone, so tweens on
					// cards that are in place are not restarted. The tweens take their duration
					// and curves from Data.ani.tradeCards.
					if (Vector3.Distance(rtCard.localPosition, new Vector3(posTarget.x, posTarget.y)) > 1.0f) {
						rtCard.DOLocalMove(new Vector3(posTarget.x, posTarget.y), Data.ani.tradeCards.duration).SetCurve(Data.ani.tradeCards, "xy");
						rtCard.DOLocalRotate(new Vector3(0, 0, rotTarget), Data.ani.tradeCards.duration).SetCurve(Data.ani.tradeCards, "rotation");
						rtCard.DOScale(Vector3.one, Data.ani.tradeCards.duration).SetCurve(Data.ani.tradeCards, "xy");
					}
				}
			}
		}
	}

	void SetCard(GameObject goCard, Card card, Player player)
	{
		Image imgCircle = Get<Image>(goCard, "imgCircle");
		TextMeshProUGUI txtBonusCircle = Get<TextMeshProUGUI>(goCard, "imgCircle/txtBonus");
		TextMeshProUGUI txtBonus = Get<TextMeshProUGUI>(goCard, "txtCountry");
		Image imgUnit = Get<Image>(goCard, "imgUnit");
		Image imgCountry = Get<Image>(goCard, "imgCountry");

		GameObject goJoker = goCard.transform.Find("groupJoker").gameObject;

		// The circle is reset on every call and re-enabled below only for a country the given
		// player owns.
		txtBonusCircle.enabled = false;
		imgCircle.enabled = false;

		if (card.country != null && card.type != Card.eType.joker) {
			txtBonus.text = card.country.name;
			// A new sprite is cut from the country texture on each call, using the map's sprite
			// rectangle for the card's country.
			imgCountry.sprite = Sprite.Create(UiManager.game.GetCountry(), PackManager.map.spriteRect[PackManager.map.GetMapIndexByName(card.country.name)], Vector2.zero, 1);
			imgCountry.sprite.name = card.country.name;
			// Tinted with the owning player's colour at 0.7 alpha.
			imgCountry.color = new Color(card.country.player.color.r, card.country.player.color.g, card.country.player.color.b, 0.7f);
			imgCountry.GetComponent<Outline>().effectColor = UiColors.GetFontOutlineColor(card.country.player.idxColor);

			bool hasCountry = System.Array.IndexOf(player.countriesOwn, card.country) != -1;
			if (hasCountry) {
				txtBonusCircle.enabled = true;
				imgCircle.enabled = true;

				imgCircle.sprite = Assets.Get<Sprite>("game_cards_circleBonusl_" + player.idxColor);
			}
		}

		if (card.type == Card.eType.joker) {
			imgUnit.enabled = false;
			txtBonus.text = string.Empty;
			imgCountry.enabled = false;
			goJoker.SetActive(true);

			// The joker shows its three child images, using the first three pack card sprites and
			// the player colour. With more than three children it only logs and returns, leaving
			// them unset.
			Image[] jokerSprite = goJoker.GetComponentsInChildren<Image>();
			if (jokerSprite.Length > 3) {
				Debug.Log("Sprite issues found " + jokerSprite.Length + "x instead of 3x");
				return;
			}

			for (int i = 0; i < jokerSprite.Length; i++) {
				jokerSprite[i].color = player.color;
				jokerSprite[i].sprite = Assets.Get<Sprite>(PackManager.pack.cardSprites[i]);
			}
		} else {
			imgUnit.enabled = true;
			// A card type value of 1 maps to cardSprites[0], so non-joker types are offset by one
			// into the sprite list.
			imgUnit.sprite = Assets.Get<Sprite>(PackManager.pack.cardSprites[(int)card.type - 1]);
			goJoker.SetActive(false);
			imgCountry.enabled = true;
			imgUnit.color = player.color;
		}
	}

	void OnClickClose()
	{
		// Checks the active player's hand, not the device player's. With five or more cards under
		// the forced rule, closing is refused with an error popup.
		if (GameManager.game.isForcedTradeCards && GameManager.game.player.cards.Count >= 5) {
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameDeployForcedCardTradingErrorOnClose);
			return;
		}
		Data.audio.sfx_GameCardsDisappear.Play();
		CloseTray();
	}

	void OnClickCard(int idx)
	{
		Debug.Log("Click card " + idx);
		// Clicks count only for the device player on its own turn, in the deploy phase, and while
		// this tray is open.
		if (GameManager.game.playerDevice == null) return;
		if (GameManager.game.mode != GameControl.eMode.deploy) return;
		if (UiManager.game.currentTray != Ui_BaseTray.eTray.gameCards) return;
		if (GameManager.game.player != GameManager.game.playerDevice) return;

		// Select / deselect cards
		List<Card> playerCards = GameManager.game.playerDevice.cards;
		if (!cardsMatch.Contains(idx)) {
			// A fourth pick is ignored silently, with no sound; clicking a card that is already
			// selected deselects it.
			if (cardsMatch.Count < 3) {
				cardsMatch.Add(idx);
				Data.audio.sfx_GameMoveCard.Play();
			}
		} else {
			cardsMatch.Remove(idx);
			Data.audio.sfx_GameMoveCard.Play();
		}

		// Tweens the layout and then refreshes the bonus and the trade button.
		TransformCards(false);
		OnCheckMatch();
	}

	void OnClickTrade()
	{
		// Send trade request
		if (GameManager.game.player.isDevice) {
			if (GameManager.game.mode == GameControl.eMode.deploy) {
				if (cardsMatch.Count == 3) {
					// Card references are taken from the hand here, before TradeCards runs.
					var cardsTraded = new Card[3] { GameManager.game.playerDevice.cards[cardsMatch[0]], GameManager.game.playerDevice.cards[cardsMatch[1]], GameManager.game.playerDevice.cards[cardsMatch[2]] };

					// The first traded card, in selection order, whose country the device player
					// owns; it is used only to name the country in the success popup.
					CmpCountry goalCountry = null;
					foreach (var goalCard in cardsTraded) {
						if (System.Array.IndexOf(GameManager.game.playerDevice.countriesOwn, goalCard.country) != -1) {
							goalCountry = goalCard.country;
							break;
						}
					}

					//Calculate bonus of cards traded
					GameManager.game.GetCardsBonus(out var bonusCountry, out var bonusTroops, GameManager.game.playerDevice, cardsTraded);

					Debug.Log("Is forced rule: " + GameManager.game.isForcedTradeCards + ", cards: " + GameManager.game.playerDevice.cards.Count + ", bonus: " + bonusTroops);
					// Forced to trade
					if (GameManager.game.isForcedTradeCards && bonusTroops > 0 && GameManager.game.playerDevice.cards.Count <= 4) {
						UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameDeployForcedCardTradingErrorOnTrade);
						UiManager.instance.StartCoroutine(IAutoClosePanel(1));
						return;
					}

					// On success the selection is cleared. The country popup reports troops only,
					// while the plain popup reports troops plus country bonus.
					if (GameManager.game.TradeCards(cardsTraded)) {
						Data.audio.sfx_GameTradeCards.Play();

						cardsMatch = new List<int>();
						if (bonusCountry > 0 && goalCountry != null) {
							UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.popup_gameTradeCardsSuccessBonus, goalCountry.name, bonusTroops);
						} else {
							UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.popup_gameTradeCardsSuccess, bonusTroops + bonusCountry);
						}

						// Achievement count
						Data.achievements.a_card10.IncrementAchievement();
						Data.achievements.a_card50.IncrementAchievement();
						Data.achievements.a_card100.IncrementAchievement();

						// Snaps the cards back without the selection, then refreshes game and
						// network state.
						TransformCards(true);
						UiManager.game.OnUpdateState();
						NetworkRisk.RefreshState();

						//Wait before closing the trade tray so the player can see his cards
						UiManager.instance.StartCoroutine(IAutoClosePanel(1));
					}
				}
			}
		}
	}

	IEnumerator IAutoClosePanel(float tDelay)
	{
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(tDelay));

		// After the delay, a forced trade with four or fewer cards closes the tray. Otherwise the
		// best next match is filled in if there is one and the tray stays open; failing that, the
		// tray closes once fewer than five cards remain.
		if (GameManager.game.isForcedTradeCards && GameManager.game.playerDevice.cards.Count <= 4) {
			// Close automatically if there is a forced trade available
			if (UiManager.game.currentTray == Ui_BaseTray.eTray.gameCards) CloseTray();
		} else {
			// Keep trading as long as possible
			if (AutoFillCards()) yield break;

			// Close tray
			if (UiManager.game.currentTray == Ui_BaseTray.eTray.gameCards && GameManager.game.playerDevice.cards.Count < 5) CloseTray();
		}
	}



	/// <summary>
	/// Both results stay zero unless exactly three cards are selected. GetCardsBonus takes the
	/// country out parameter first and the troops out parameter second.
	/// </summary>
	void CalculateBonusForPlayer(Player player, out int bonusTroops, out int bonusCountry)
	{
		bonusTroops = 0;
		bonusCountry = 0;

		if (cardsMatch.Count == 3) {
			if (player.cards.Count > 2) {
				Card[] goalCards = new Card[3] { player.cards[cardsMatch[0]], player.cards[cardsMatch[1]], player.cards[cardsMatch[2]] };

				GameManager.game.GetCardsBonus(out bonusCountry, out bonusTroops, player, goalCards);
			} else {
				Debug.Log("Safety check: trade in requested but not enough cards.");
			}
		}
	}

	void SetupBonus(Player player, bool isFixedCardValues, int bonus)
	{
		if (PackManager.pack == null || GameManager.game == null || GameManager.game.player == null) return;

		TextMeshProUGUI txtTitle = Get<TextMeshProUGUI>(rtBonus.gameObject, "txtTitle");
		Image imgRing = Get<Image>(rtBonus.gameObject, "imgRing");
		Image imgHeader = Get<Image>(rtBonus.gameObject, "imgHeader");

		imgRing.sprite = Assets.Get<Sprite>("game_ring_needle_" + player.idxColor);
		imgHeader.sprite = Assets.Get<Sprite>("game_panel_top_" + player.idxColor);

		txtTitle.text = Data.copy.ui_game_cards_titleBonus.copy;
		txtTitle.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));

		CmpTicker[] tickerBonus = new CmpTicker[3] {
				Get<CmpTicker>(rtBonus.gameObject, "tickerProgressive0"),
				Get<CmpTicker>(rtBonus.gameObject, "tickerProgressive1"),
				Get<CmpTicker>(rtBonus.gameObject, "tickerProgressive2")
			};

		imgRing.enabled = false;
		// Fixed mode shows four value rows; dynamic mode shows three tickers instead.
		for (int j = 0; j < 4; j++) rtBonus.Find("bonusCard" + j).gameObject.SetActive(isFixedCardValues);

		for (int i = 0; i < 3; i++) {
			// A ticker is initialised only on its first use and starts out showing "--".
			if (!tickerBonus[i].initialised) {
				tickerBonus[i].Init(0, 100);
				tickerBonus[i].SetText("--", true);
			}
			tickerBonus[i].gameObject.SetActive(!isFixedCardValues);
		}

		//Fixed cards - Infantry 4, Cavalry 6, Artillery 8, Joker 10
		if (isFixedCardValues) {
			// Row 0 is the joker (10), then 4, 6 and 8, matching the order of the pack's card
			// names. The ring sits on the row whose value equals the bonus; for example, a bonus
			// of 6 selects row 2. A bonus that matches no row leaves the ring hidden.
			int[] cardValues = new int[4] { 10, 4, 6, 8 };
			for (int i = 0; i < cardValues.Length; i++) {
				TextMeshProUGUI txtScore = Get<TextMeshProUGUI>(rtBonus.gameObject, "bonusCard" + i + "/txtScore");
				TextMeshProUGUI txtLabel = Get<TextMeshProUGUI>(rtBonus.gameObject, "bonusCard" + i + "/txtLabel");

				txtScore.text = cardValues[i].ToString();
				switch (PackManager.pack.pack) {
					case DPack.ePack.pirate:
						txtLabel.text = Data.copy.gameCards_namesPirate.ToArray()[i];
						break;
					default:
						txtLabel.text = Data.copy.gameCards_namesClassic.ToArray()[i];
						break;
				}

				if (cardValues[i] == bonus) {
					imgRing.enabled = true;
					imgRing.rectTransform.anchoredPosition = new Vector2(-94, ((RectTransform)txtLabel.transform.parent).anchoredPosition.y);
				}
			}

			// Panel height grows to 435 to fit four rows; dynamic mode uses 211.
			rtBonus.sizeDelta = new Vector2(rtBonus.sizeDelta.x, 435);
		}
		//Dynamic cards
		else {
			rtBonus.sizeDelta = new Vector2(rtBonus.sizeDelta.x, 211);
			imgRing.enabled = true;
			imgRing.rectTransform.anchoredPosition = ((RectTransform)tickerBonus[0].transform).anchoredPosition;
			for (int i = 0; i < 3; i++) {
				// Looks up where the game's current bonus sits in the pack's progression. The
				// tickers show that value and the next two, clamped to the last entry. For a
				// progression of 4, 6, 8, 10, 12 with a current value of 4, they show 4, 6 and 8.
				int idxBonus = System.Array.IndexOf(PackManager.pack.cardBonus, GameManager.game.cardBonus);
				int textBonus = PackManager.pack.cardBonus[Mathf.Min(PackManager.pack.cardBonus.Length - 1, idxBonus + i)];


				tickerBonus[i].SetText(textBonus.ToString(), false);
				// Tickers after the first whose value equals the final entry in the progression
				// are hidden.
				if (textBonus == PackManager.pack.cardBonus[PackManager.pack.cardBonus.Length - 1] && i > 0) {
					tickerBonus[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
