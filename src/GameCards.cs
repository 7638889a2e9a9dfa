using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tray that shows the device player's hand in a fan and moves up to three picked cards into match
/// slots to trade for bonus troops.
/// </summary>
public class GameCards : BaseModule {

	//--Variables-----------------------------------------

	private GameObject[] 	cardsGo = new GameObject[12];
	private RectTransform 	matchContainer;
	private RectTransform[] matchSlots = new RectTransform[3];
	/// <summary>
	/// Holds indices into devicePlayer.cards, in pick order, not card objects; position in this
	/// list picks the match slot, so it never holds more than three entries.
	/// </summary>
	public List<int>		cardsMatch = new List<int>();
	/// <summary>
	/// Compared against devicePlayer each update so a switch of viewed player clears the selection
	/// and snaps cards into place.
	/// </summary>
	private Player 			lastPlayer;
	private Button 			btnTrade;
	private Image 			imgNoMatch;
	private TextMeshProUGUI txtBonusTotal;
	private Button 			btnClose;
	private RectTransform 	rtBonus;

	//--General init------------------------------------------

	public override void Init(){

		txtBonusTotal 	= Get<TextMeshProUGUI>(go, "btnTrade/txtBonusTotal");
		btnTrade 		= go.transform.Find("btnTrade").gameObject.AddComponent<Button>();
		btnTrade.onClick.AddListener(OnClickTrade);
		imgNoMatch 		= Get<Image>(go, "imgNoMatch");
		btnClose 		= Get<Button>(go, "btnManualClose");
		(btnClose as HoverButton).hover.selectedGraphic = btnClose.GetComponent<Image>();

		btnClose.onClick.AddListener(()=>{
			Data.audio.sfx_UiRedCloseButton.Play();
			OnClickClose();
		});

		matchContainer = go.transform.Find("slots") as RectTransform;
		matchSlots[0]  = go.transform.Find("slots/slot0") as RectTransform;
		matchSlots[1]  = go.transform.Find("slots/slot1") as RectTransform;
		matchSlots[2]  = go.transform.Find("slots/slot2") as RectTransform;

		rtBonus = go.transform.Find("groupBonus") as RectTransform;

		//Setup cards
		GameObject goCard0 		= go.transform.Find("card0").gameObject;
		Outline outline1 		= Get<Image>(goCard0, "imgCountry").gameObject.AddComponent<Outline>();
		outline1.effectColor 	= Color.black;
		outline1.effectDistance = new Vector2(2, 2);
		cardsGo[0] = goCard0;

		//Instantiate cards for our patterns
		for (int i = 1; i < cardsGo.Length; i++) {
			// Twelve card objects are cloned from card0 up front; a hand larger than
			// cardsGo.Length would not be shown.
			cardsGo[i] = GameObject.Instantiate(goCard0);
			cardsGo[i].transform.SetParent(goCard0.transform.parent);
			cardsGo[i].transform.localScale 		= Vector3.one;
			cardsGo[i].transform.localEulerAngles 	= Vector3.zero;
			cardsGo[i].transform.localPosition 		= Vector3.zero;
		}

		//Setup actions for our patterns
		for (int i = 0; i < cardsGo.Length; i++) {
			
			//Set unique name
			cardsGo[i].name = "card" + i;

			//Add index & button functionality specific to these cards
			int idx = i;
			// idx is copied per iteration so each listener keeps its own card index rather than
			// the final loop value.
			Button btnCard = cardsGo[i].AddComponent<Button>();
			btnCard.onClick.AddListener(() => { OnClickCard(idx); });

		}

	}

	public override void OnCloseTray() {

		base.OnCloseTray();

		//Close title
		UIManager.overlay.title.Close();

		//Update game screen after closure to show new troops and stuff
		UIManager.game.OnUpdateState();

		//If we got bonus troops, store them and update distribution amount to be overwritten rebornly
		GameManager.game.cards.RPCIfGotBonusTroops();

	}

	public override void Enter() {

		base.Enter();

		//Safety check
		if(PackManager.pack == null || GameManager.game == null){ return; }

		//Check matches, update stuff
		OnCheckMatch();

		//Close title
		UIManager.overlay.title.Close();

	}

	public override void OnOpenTray(){

		//Safety check
		if(PackManager.pack == null || GameManager.game == null){ return; }

		//In case of compulsive card trading with too few cards, do not open the tray
		if(GameManager.game.cards.isForcedTradeCards && GameManager.game.devicePlayer.cards.Count <= 4){
			return;
		}

		base.OnOpenTray();

		//Reset bonus troop counter
		GameManager.game.cards.ResetTradedCardsBonusTroopCounter();

		//Title
		if(GameManager.game.cards.isForcedTradeCards){
			UIManager.overlay.title.Open(false, Data.copy.ui_game_cards_titleForcedCardTrade);
		}else{
			UIManager.overlay.title.Open(false, Data.copy.ui_game_cards_title);
		}

		//Audio
		Data.audio.sfx_GameCardsAppear.Play();

		//When in a multiplayer game, in other player cards are clicked in to see whats going on this tray can be opened. Remove active unit if any
		UIManager.game.units.CloseIfOptional();

		//Reset match cards based on bonus and type, when cards are different
		int bonusTroops; int bonusCountry;
		GetBonus(GameManager.game.devicePlayer, out bonusTroops, out bonusCountry);
		// A selection left from an earlier visit that no longer gives a bonus is dropped before
		// the fan is laid out.
		if(bonusTroops == 0 && cardsMatch.Count > 0){
			cardsMatch = new List<int>();
			OnUpdateState();
		}

		//Toggle card match text, only in deploy mode after calc is done and its someones turn
		var active = GameManager.game.mode == GameControl.eMode.deploy && GameManager.game.player.isDevice;
		imgNoMatch.gameObject.SetActive(active);

		//Update cards
		OnUpdateState();

		//Setup bonus display and auto fill a match
		SetupBonus(GameManager.game.devicePlayer, GameManager.isFixedCardValues, GameManager.game.cards.cardBonus);
		if(active){
			// Started on UIManager so the delay keeps running independent of this module; real
			// seconds are used so a paused time scale does not stall it.
			UIManager.instance.StartCoroutine( IAutoFillCards(0.75f) );
		}

		btnClose.Select();
		UIManager.game.tutorial.Show(Data.tutorial.tutorial_cardsTray1, null);

	}

	private IEnumerator IAutoFillCards(float tDelay){
		yield return UIManager.instance.StartCoroutine( ToolsCoroutine.WaitForRealSeconds(tDelay) );
		AutoFillCards();
	}

	/// <summary>
	/// Fills the slots only when nothing is selected, so a player's own picks are never
	/// overwritten. Returns true only when three best cards were found and placed.
	/// </summary>
	private bool AutoFillCards(){
		if(cardsMatch.Count == 0){
			Card[] bestCards = GameManager.game.cards.GetBestCardMatch(GameManager.game.devicePlayer);
			if(bestCards.Length == 3){
				cardsMatch = new List<int>();
				// IndexOf matches by reference; it returns -1 if a best card is not in the hand,
				// and later indexing of cards with -1 would throw.
				cardsMatch.Add( System.Array.IndexOf(GameManager.game.devicePlayer.cards.ToArray(), bestCards[0]) );
				cardsMatch.Add( System.Array.IndexOf(GameManager.game.devicePlayer.cards.ToArray(), bestCards[1]) );
				cardsMatch.Add( System.Array.IndexOf(GameManager.game.devicePlayer.cards.ToArray(), bestCards[2]) );
				Data.audio.sfx_GameMoveCard.Play();
				OnUpdateState();
				return true;
			}
		}
		return false;
	}

	public override void Exit() {
		base.Exit();
		//Clear movement list. Just used to determine what card to move
		cardsMatch = new List<int>();
	}

	//--Setup------------------------------------------

	public void OnUpdateState(){

		//Check for when cards state is set before game is set up
		if(PackManager.pack == null || GameManager.game == null){ return; }

		//If our device player is null, this is an online game state matching request. Do not initialize the gui AT ALL
		if(GameManager.game.devicePlayer == null){
			return;
		}

		//If we have less than 1s until we transfer to server state, don't show new gui state
		if(UIManager.game.timer.timeRemaining <= 1){
			return;
		}

		//Check for other player client
		int i;
		bool changedPlayer = false;
		if(GameManager.game.devicePlayer != lastPlayer){
			lastPlayer 	= GameManager.game.devicePlayer;
			// Indices from another player's hand are meaningless here, so the selection is
			// cleared.
			cardsMatch 	= new List<int>();
			changedPlayer = true;
		}

		//Update cards in fan
		for(i = 0; i < cardsGo.Length; i++){
			if(i < GameManager.game.devicePlayer.cards.Count){
				cardsGo[i].SetActive(true);
				SetCard(cardsGo[i], GameManager.game.devicePlayer.cards[i], GameManager.game.devicePlayer);
			}else{
				cardsGo[i].SetActive(false);
			}
		}

		//If we have been or are playing a game, adjust UI based on match
		TransformCards(changedPlayer);
		if(GameManager.game.devicePlayer == GameManager.game.player && GameManager.game.mode == GameControl.eMode.deploy){
			OnCheckMatch();
		}else{
			btnTrade.gameObject.SetActive(false);
			imgNoMatch.gameObject.SetActive(false);
		}

	}

	private void OnCheckMatch(){

		//Update match
		int bonusTroops; int bonusCountry;
		GetBonus(GameManager.game.devicePlayer, out bonusTroops, out bonusCountry);
		SetupBonus(GameManager.game.devicePlayer, GameManager.isFixedCardValues, bonusTroops);
		// Shown total adds troop and country bonus, e.g. 6 troops plus 2 for an owned country
		// shows "+8".
		txtBonusTotal.text 	= "+" + (bonusTroops + bonusCountry) + "";
		// Trade button and the no-match image are mutually exclusive.
		SetTradeButtonActive(bonusTroops > 0);

	}

	private void SetTradeButtonActive(bool isAvailable){
		if(isAvailable){
			btnTrade.gameObject.SetActive(true);
			imgNoMatch.gameObject.SetActive(false);
		}else{
			btnTrade.gameObject.SetActive(false);
			imgNoMatch.gameObject.SetActive(true);
		}
	}

	//--Direct movement functions-------------

	private void TransformCards(bool doImediate){		

		//Get list of cards currently owned
		List<Card> cards = GameManager.game.devicePlayer.cards;

		//Setup spacing etc.
		int i;
		int activeCount = 0;
		for(int c = 0; c < cardsGo.Length; c++){
			if(cardsGo[c].activeSelf){

				GameObject goCard 		= cardsGo[c];
				RectTransform rtCard 	= goCard.transform as RectTransform;
				Vector2 posTarget 		= Vector2.zero;
				float rotTarget 		= 0;
				Image imgCircle 	= Get<Image>(goCard, "imgCircle");
				DepressButton depress = goCard.GetComponent<DepressButton>();

				// Selected cards go to the slot matching their pick order; the rest are laid out
				// in a centred row.
				if(cardsMatch.Contains(c)){

					//Match state
					int matchIdx = cardsMatch.IndexOf(c);
					RectTransform rtSlot = matchSlots[matchIdx];
					posTarget 	= new Vector2(rtSlot.localPosition.x + matchContainer.localPosition.x, rtSlot.localPosition.y + matchContainer.localPosition.y);
					rotTarget 	= rtSlot.eulerAngles.z;

					//Color dependent on enabled. This is in case of scarcity in card-color
					if(imgCircle.enabled){
						activeCount++;
						// Only the first selected card with a visible circle keeps the player
						// colour; later ones get colour -1, so at most one owned-country bonus
						// reads as active.
						if(activeCount >= 2){
							Config.SetSpriteColor(imgCircle, -1);
						}else{
							Config.SetSpriteColor(imgCircle, GameManager.game.devicePlayer.idxColor);
						}
					}

				}else{

					//Non-match state, put in middle. We need to calculate spacing for these, yuck.
					int count = cards.Count - cardsMatch.Count;
					float cardWidth 	= 205;
					float cardSpacing 	= 10;
					if(activeCount >= 2){
						Config.SetSpriteColor(imgCircle, GameManager.game.devicePlayer.idxColor);
					}

					//Calc width of display based on non-match cards count for spacing
					List<int> indices = new List<int>();
					for(i = 0; i < cards.Count; i++){
						if(!cardsMatch.Contains(i)){
							indices.Add(i);
						}
					}
					// Row width for n cards, e.g. 3 cards: 3*(205+10)-10 = 635, so the first
					// centre is at -635/2+102.5 = -215 and cards step by 215.
					float t = indices.Count * (cardWidth + cardSpacing) - cardSpacing;
					int idx = indices.IndexOf(c);

					float l = (-t/2 + cardWidth/2) + idx * (cardWidth + cardSpacing);
					posTarget = new Vector2(l, 188);
					rotTarget = 0;
					if(imgCircle.enabled){
						Config.SetSpriteColor(imgCircle, GameManager.game.devicePlayer.idxColor);
					}
				}

				//Do transition or snap if to far
				if(doImediate){
					rtCard.anchoredPosition = posTarget;
					rtCard.localEulerAngles = new Vector3(0,0,rotTarget);
					rtCard.localScale = Vector3.one;
				}else if(Vector3.Distance(rtCard.localPosition, new Vector3(posTarget.x, posTarget.y)) > 1){
					rtCard.DOLocalMove(new Vector3(posTarget.x, posTarget.y), Data.ani.tradeCards.duration, false).SetCurve(Data.ani.tradeCards, "xy");
					rtCard.DOLocalRotate(new Vector3(0, 0, rotTarget), Data.ani.tradeCards.duration, RotateMode.Fast).SetCurve(Data.ani.tradeCards, "rotation");
					rtCard.DOScale(Vector3.one, Data.ani.tradeCards.duration).SetCurve(Data.ani.tradeCards, "xy");
				}

			}
		}

	}

	private void SetCard(GameObject goCard, Card card, Player player){

		Image imgCircle 			= Get<Image>(goCard, "imgCircle");
		TextMeshProUGUI txtBonus 	= Get<TextMeshProUGUI>(goCard, "imgCircle/txtBonus");
		TextMeshProUGUI txtCountry 	= Get<TextMeshProUGUI>(goCard, "txtCountry");
		Image imgUnit 				= Get<Image>(goCard, "imgUnit");
		Image imgCountry 			= Get<Image>(goCard, "imgCountry");
		GameObject groupJoker	 	= goCard.transform.Find("groupJoker").gameObject;

		// Bonus circle starts hidden and is shown only when the card's country is owned by the
		// player.
		imgCircle.enabled = false;
		txtBonus.enabled = false;
		if(card.country != null && card.type != Card.eCard.joker){

			//Set country name based on language
			if(RiskUser.language == DTranslation.eLanguage.de){
				txtCountry.text = card.country.name_de;
			}else if(RiskUser.language == DTranslation.eLanguage.fr){
				txtCountry.text = card.country.name_fr;
			}else if(RiskUser.language == DTranslation.eLanguage.es){
				txtCountry.text = card.country.name_es;
			}else if(RiskUser.language == DTranslation.eLanguage.it){
				txtCountry.text = card.country.name_it;
			}else{
				txtCountry.text = card.country.name;
			}

			// A new Sprite is created from the country sheet on each call.
			imgCountry.sprite 		= Sprite.Create(UIManager.game.countrySheet, PackManager.map.spriteRect[PackManager.map.GetMapIndexByName(card.country.name)], Vector2.zero, 1);
			imgCountry.sprite.name 	= card.country.name;
			imgCountry.color = new Color(card.country.player.color.r, card.country.player.color.g, card.country.player.color.b, 0.7f);
			imgCountry.GetComponent<Outline>().effectColor = UiColors.GetFontOutlineColor(card.country.player.idxColor);

			//Set card-bonus
			bool isOwned = System.Array.IndexOf(player.countriesOwn, card.country) != -1;
			if(isOwned){
				//country found in players owned list, so show it.
				txtBonus.enabled = true;
				imgCircle.enabled = true;
				Config.SetSpriteColor(imgCircle, player.idxColor);
			}

		}

		if(card.type == Card.eCard.joker){
			imgUnit.enabled = false;
			txtCountry.text = string.Empty;
			imgCountry.enabled = false;
			groupJoker.SetActive(true);
			Image[] images = groupJoker.GetComponentsInChildren<Image>();
			// More than three joker images means the prefab is off; the method returns with
			// sprites not filled, since cardSprites is read by image index.
			if(images.Length > 3){
				Debug.Log("Sprite issues found "+images.Length+"x instead of 3x");
				return;
			}
			for (int i = 0; i < images.Length; i++) {
				images[i].color = player.color;
				images[i].sprite = Assets.Get<Sprite>(PackManager.pack.cardSprites[i]);
			}
		}else{
			imgUnit.enabled = true;
			// Card types other than joker map to cardSprites at type minus one.
			imgUnit.sprite = Assets.Get<Sprite>(PackManager.pack.cardSprites[(int)card.type-1]);
			groupJoker.SetActive(false);
			imgCountry.enabled = true;
			imgUnit.color = player.color;
		}

	}

	//--Input Listeners------------------------------

	private void OnClickClose(){
		//Check for special case, card trading is forced and thus player cannot simply exit this tray. Display popup
		if(GameManager.game.cards.isForcedTradeCards && GameManager.game.player.cards.Count >= 5){
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameDeployForcedCardTradingErrorOnClose);
		}else{
			Data.audio.sfx_GameCardsDisappear.Play();
			CloseTray();
		}
	}

	private void OnClickCard(int idx){

		Debug.Log("Click card " + idx);

		//Safety check
		if(GameManager.game.devicePlayer == null){ 			return; 	}
		if(GameManager.game.mode != GameControl.eMode.deploy){		return;	}
		if(UIManager.game.currentTray != BaseTray.eTray.gameCards){ return; }
		// Selection is allowed only on the device player's own deploy turn while this tray is
		// open.
		if(GameManager.game.player != GameManager.game.devicePlayer){return;}

		List<Card> cards = GameManager.game.devicePlayer.cards;
		if(!cardsMatch.Contains(idx)){
			// A fourth pick is ignored; clicking a selected card removes it.
			if(cardsMatch.Count < 3){
				cardsMatch.Add(idx);
				Data.audio.sfx_GameMoveCard.Play();
			}
		}else{
			cardsMatch.Remove(idx);
			Data.audio.sfx_GameMoveCard.Play();
		}

		TransformCards(false);
		OnCheckMatch();

	}

	private void OnClickTrade(){

		//Safety check
		if(GameManager.game.player.isDevice && GameManager.game.mode == GameControl.eMode.deploy){

			if(cardsMatch.Count == 3){

				//Card calculation    
				Card[] cards = {GameManager.game.devicePlayer.cards[cardsMatch[0]], GameManager.game.devicePlayer.cards[cardsMatch[1]], GameManager.game.devicePlayer.cards[cardsMatch[2]]};        
				Country countryOwnByPlayer = null;
				// Only the first card whose country the player owns is named in the success popup.
				foreach (var card in cards) {
					if (System.Array.IndexOf(GameManager.game.devicePlayer.countriesOwn, card.country) != -1) {
						countryOwnByPlayer = card.country;
						break;
					}
				}
				int bonusCountry, bonusTroops;
				GameManager.game.cards.GetCardsBonus(out bonusCountry, out bonusTroops, GameManager.game.devicePlayer, cards);
				Debug.Log("Is forced rule: "+GameManager.game.cards.isForcedTradeCards+", cards: "+GameManager.game.devicePlayer.cards.Count+", bonus: "+bonusTroops);

				//If this is a forced situationyet we do not have enough cards to actually do that, display popup instead
				if(GameManager.game.cards.isForcedTradeCards && bonusTroops > 0 && GameManager.game.devicePlayer.cards.Count <= 4){
					UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameDeployForcedCardTradingErrorOnTrade);
					UIManager.instance.StartCoroutine(IAutoClosePanel(1));
					return;
				}

				//Trade
				bool madeTrade = GameManager.game.cards.TradeCards(cards); //True if a succesful trade was made and state was changed. Done before RPC since receaving client should trigger for player making exchange.
				if(madeTrade){

					//Sound
					Data.audio.sfx_GameTradeCards.Play();

					//Reset selected cards
					cardsMatch = new List<int>();

					//Show alert popup
					if(bonusCountry > 0 && countryOwnByPlayer != null){
						UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_gameTradeCardsSuccessBonus, countryOwnByPlayer.name, bonusTroops);
					}else{
						UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_gameTradeCardsSuccess, bonusTroops + bonusCountry);
					}

					//Update win achievements
					Data.achievements.a_card10.IncrementAchievement(1, true);
					Data.achievements.a_card50.IncrementAchievement(1, true);
					Data.achievements.a_card100.IncrementAchievement(1, true);

					//Make cards go back to orignal position
					TransformCards(true);

					//Update ui
					UIManager.game.OnUpdateState();
					
					//RestResponse / NetState: Trigger network to pass state along
					NetworkRisk.RefreshState();

					//Hide cards
					UIManager.instance.StartCoroutine(IAutoClosePanel(1));

				}

			}

		}

	}

	IEnumerator IAutoClosePanel(float tDelay){
		
		yield return UIManager.instance.StartCoroutine( ToolsCoroutine.WaitForRealSeconds(tDelay) );

		//Exit screen or reset cards for new drop off
		if(GameManager.game.cards.isForcedTradeCards && GameManager.game.devicePlayer.cards.Count <= 4){
			//Close card-tray when not done.
			if(UIManager.game.currentTray == BaseTray.eTray.gameCards){
				CloseTray();
			}
		}else{
			if(AutoFillCards()){ yield break; }
			else if(UIManager.game.currentTray == BaseTray.eTray.gameCards && GameManager.game.devicePlayer.cards.Count < 5){
				CloseTray();
			}
		}

	}

	//Gets the trade bonus for the selected cards of the players hand
	private void GetBonus(Player player, out int bonusTroops, out int bonusCountry){

		bonusTroops = 0;//Possible bonus
		bonusCountry = 0;//Bonus for owning countries

		//Only when a full match is selected
		if(cardsMatch.Count == 3){

			//Check if enough cards to match, else it is a safety check for chance the game floor tries to trade when not possible
			if(player.cards.Count > 2){

				Card[] cards = {player.cards[cardsMatch[0]], player.cards[cardsMatch[1]], player.cards[cardsMatch[2]]};
				GameManager.game.cards.GetCardsBonus(out bonusCountry, out bonusTroops, player, cards);

			}else{

				Debug.Log("Safety check: trade in requested but not enough cards.");

			}

		}

	}

	//Sets up the bonus display
	private void SetupBonus(Player player, bool isFixedCardValues, int bonus){
		
		//Safety check when app closes
		if(PackManager.pack == null || GameManager.game == null || GameManager.game.player == null){
			return;
		}

		//vars
		TextMeshProUGUI txtTitle 	= Get<TextMeshProUGUI>(rtBonus.gameObject, "txtTitle");
		Image imgRing 				= Get<Image>(rtBonus.gameObject, "imgRing");
		Image imgHeader 			= Get<Image>(rtBonus.gameObject, "imgHeader");
		Config.SetSpriteColor(imgRing, 	GameManager.game.devicePlayer.idxColor);
		Config.SetSpriteColor(imgHeader,GameManager.game.devicePlayer.idxColor);

		//Setup
		txtTitle.text 		= Data.copy.ui_game_cards_titleBonus.copy;
		txtTitle.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
		Ticker[] tickers 	= {Get<Ticker>(rtBonus.gameObject, "tickerProgressive0"),
							   Get<Ticker>(rtBonus.gameObject, "tickerProgressive1"),
							   Get<Ticker>(rtBonus.gameObject, "tickerProgressive2")};

		//Reset
		imgRing.enabled = false;
		// Fixed mode shows four rows of set values; progressive mode shows three tickers instead.
		for (int i = 0; i < 4; i++) {
			rtBonus.Find("bonusCard"+i).gameObject.SetActive(isFixedCardValues);
		}
		for (int i = 0; i < 3; i++) {
			if(!tickers[i].initialised){
				// Tickers are initialised once and show "--" until a score is set.
				tickers[i].Init(0, 100);
				tickers[i].SetText("--", true);
			}
			tickers[i].gameObject.SetActive(!isFixedCardValues);
		}

		//Show 4 fixed values or 3 progressive ones
		if(isFixedCardValues){

			int[] bonusMaps 		= {10, 4, 6, 8};

			for (int i = 0; i < 4; i++) {
				
				TextMeshProUGUI txtScore 	= Get<TextMeshProUGUI>(rtBonus.gameObject, "bonusCard"+i+"/txtScore");
				TextMeshProUGUI txtLabel 	= Get<TextMeshProUGUI>(rtBonus.gameObject, "bonusCard"+i+"/txtLabel");
				txtScore.text = bonusMaps[i].ToString();

				switch (PackManager.pack.pack){
				case DPack.ePack.pirate:
					txtLabel.text = Data.copy.gameCards_namesPirate.ToArray()[i];
					break;
				default:
					txtLabel.text = Data.copy.gameCards_namesClassic.ToArray()[i];
					break;
				}

				// The ring marks the row whose fixed value equals the current bonus; with no equal
				// value it stays hidden.
				if(bonusMaps[i] == bonus){
					imgRing.enabled = true;
					imgRing.rectTransform.anchoredPosition = new Vector2(-94, (txtLabel.transform.parent as RectTransform).anchoredPosition.y);
				}

			}

			rtBonus.sizeDelta = new Vector2(rtBonus.sizeDelta.x, 435);

		}else{

			rtBonus.sizeDelta = new Vector2(rtBonus.sizeDelta.x, 211);
			imgRing.enabled = true;
			imgRing.rectTransform.anchoredPosition = (tickers[0].transform as RectTransform).anchoredPosition;
			for (int i = 0; i < 3; i++) {
				// Position of the current bonus in the pack's rising table; each ticker shows one
				// step further on, held at the last entry, e.g. table {4,6,8}, current 6: tickers
				// show 6, 8, 8.
				int idx = System.Array.IndexOf(PackManager.pack.cardBonus, GameManager.game.cards.cardBonus);
				int score = PackManager.pack.cardBonus[Mathf.Min(PackManager.pack.cardBonus.Length-1, idx + i)];
				tickers[i].SetText(score.ToString(), false);
				// Tickers after the first that only repeat the top value are hidden.
				if(score == PackManager.pack.cardBonus[PackManager.pack.cardBonus.Length-1] && i > 0){
					tickers[i].gameObject.SetActive(false);
				}
			}

		}

	}
}
