/*
 * Runs the avatar-picking step of profile creation as a horizontal strip of cards: one for each
 * built-in avatar, plus one for each linked Facebook or Google Play account. Enter builds the
 * cards, then hooks RiskUser changes and asks for the social images, which fill the social cards
 * when they arrive. CardSelected records the choice and previews it, either as an animated
 * character or as a static texture. Next saves the choice through RiskUser.SetAvatar, and
 * OnAvatarSet sends the player on. The savingAvatar flag blocks Next and Back while a save is
 * pending, and Exit destroys the cards so each Enter starts fresh.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class CreateProfileAvatarScreen : BaseScreen {
	CreateProfileAvatarItem cardPrefab;
	ScrollRect scrollPanel;
	RectTransform cardContainer;
	List<CreateProfileAvatarItem> cards;
	TextMeshProUGUI playerName;
	ToggleGroup cardToggleGroup;
	CreateProfileAvatarItem selectedCard;
	RectTransform selectedNothing;
	RawImage selectedImage;
	GameObject selectedImageGameobject;
	CharacterAnimation selectedAnimatedAvatar;
	/// <summary>
	/// True from the moment a save is sent until OnAvatarSet or a handled error clears it; while
	/// set, Next and Back do nothing.
	/// </summary>
	bool savingAvatar;


	public CreateProfileAvatarScreen() : base(eState.createProfileAvatar, false, false) { }

	//Called when game is launched
	public override void Init() {
		base.Init();
		// The subscription is made once here rather than in Enter, so it is not added again on
		// each visit.
		UIManager.uiScaleChanged += ResizeAvatar;
		cards = new List<CreateProfileAvatarItem> ();
		// Card prefab is turned off, check in UNITY that it is not a child of anything
		if (cardPrefab == null) { 
			// The template card is looked up only on the first Init and then hidden;
			// InstantiateCard clones it and turns each clone on.
			cardPrefab = Get<CreateProfileAvatarItem>("scrollPanel/Content/AvatarCard");
			cardPrefab.gameObject.SetActive (false);
		} 
		// The static back-reference lets the card items report clicks to CardSelected.
		CreateProfileAvatarItem.parentScreen = this;

		scrollPanel = Get<ScrollRect> ("scrollPanel");
		cardContainer = Get<RectTransform> ("scrollPanel/Content");
		cardToggleGroup = Get<ToggleGroup> ("scrollPanel");
		playerName = Get<TextMeshProUGUI> ("txtName");
		selectedNothing = Get<RectTransform> ("noneSelected");
		selectedImageGameobject = Get<Transform> ("SelectedOutline").gameObject;
		selectedImage = selectedImageGameobject.Get<RawImage>("mask/SelectedAvatar");
		selectedAnimatedAvatar = Get<CharacterAnimation> ("SelectedAnimatedAvatar");
		Get<AutoSelectOther> ("AutoSelect1").ProcessDirectionCallback = AutoSelectAboveCards;
		Get<AutoSelectOther> ("AutoSelect2").ProcessDirectionCallback = AutoSelectAboveCards;
	}

	public override void Enter()
	{
		base.Enter ();

		// Changes visibility for next/back buttons
		UIManager.overlay.cast.SetVisible(!RiskUser.NewUser);
		SetBackButtonVisibility (!RiskUser.NewUser);
		SetNextButtonVisibility (false);

		playerName.text = RiskUser.DisplayName;
		scrollPanel.velocity = Vector2.zero;
		// Scrolling back to the start matters because CreateCards lays cards out from x = 200 in
		// the container.
		cardContainer.anchoredPosition = Vector2.zero;
		selectedCard = null;
		selectedNothing.localScale = Vector3.one;
		selectedImageGameobject.SetActive (false);
		selectedAnimatedAvatar.gameObject.SetActive (false);
		UIManager.overlay.title.Open (Data.copy.Ui_createProfileAvatar_title);


		// CREATE THE CARDS
		CreateCards();
		RiskUser.OnRiskUserChanged = RiskUserChanged;

		RiskUser.LoadAllSocialAvatars (OnProfileImagesReturned, true);
		selectedAnimatedAvatar.ClearAvatar();

		Data.tracking.t_Choose_Avatar.LogScreen (
			new Dimension[] {
				Dimension.Set (DimensionIndexes.USERID, RiskUser.UserID.ToString())
				, Dimension.Set (DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
			}, null
		  );

		savingAvatar = false;

		// Focus the first card
		if (cards.Count > 0) hoverManager.SetFocus (cards [0].gameObject.GetComponentInChildren<DepressToggle> ());
		hoverManager.AddAutoScroll (scrollPanel);
	}

	public override void Exit (BaseScreen.eState stateNext, bool isCloseTray)
	{
		DestroyCards();
		selectedAnimatedAvatar.ClearAvatarAndTexture ();
		base.Exit (stateNext, isCloseTray);
	}

	public override void OnNextButtonPressed() {
		base.OnNextButtonPressed ();
		// This logs selectedCard before anything else; in this file the Next button is only made
		// visible by CardSelected, which sets selectedCard.
		Debug.Log ("Selected card. Type: " +selectedCard.cardType+ ". Index: " + selectedCard.riskImageIndex);
		if(savingAvatar)
			return;
		
		// Built-in avatars are saved by their index into Data.avatars with no spinner; social
		// avatars upload the texture now shown in the preview, under a modal spinner.
		if(selectedCard.cardType == RiskUser.SocialNetworkID.Risk) { // Images without authentication
			savingAvatar = true;
			RiskUser.SetAvatar (selectedCard.riskImageIndex, OnAvatarSet);
		}
		else { // Images from social networks
			savingAvatar = true;
			UIManager.overlay.spinner.Open(true,true, Data.copy.ui_settings_spinner_processing);
			RiskUser.SetAvatar (selectedCard.cardType, (Texture2D)selectedImage.texture, OnAvatarSet);
		}
	}


	public override void OnBackButtonPressed() {
		if (!savingAvatar) {
			base.OnBackButtonPressed ();
		}
	}

	/// <summary>
	/// Runs on both success and failure; savingAvatar is cleared so Next and Back work again, and an
	/// error goes to HandleError instead of moving on.
	/// </summary>
	void OnAvatarSet(DServerApi item, int error) {
		savingAvatar = false;
		UIManager.overlay.spinner.Close ();
		if (error != -1) {
			HandleError (error);
			return;
		}

		// New users go on to tokens, then notifications if adult; otherwise registration is marked
		// complete here before going home. Existing users go back to the profile screen.
		if (RiskUser.NewUser) {
			if(Settings.tokensState == TokensState.Limited)
				UIManager.Goto (eState.welcomeTokens, false, true);
			else if (RiskUser.IsAdult)
				UIManager.Goto (eState.welcomeNotifications, false, true);
			else {
				RiskUser.SetRegistrationComplete ();
				UIManager.Goto (eState.home, false, true);
			}
		}
		else {
			UIManager.Goto (BaseScreen.eState.profile, true, true);
		}
	}


	// IMPLEMENTATION -----------------------------------------------------
	void ResizeAvatar() {
		// For example, a uiScale of 0.8 gives a local scale of 1.25 × 0.8 = 1.0.
		selectedAnimatedAvatar.transform.localScale = Vector3.one * ( 1.25f * UIManager.uiScale );

	}

	void CreateCards() {
		int index = 0;
		int firstLocked = -1;

		// Entry 0 of Data.avatars is skipped because the loop starts at 1.
		for (int i = 1; i < Data.avatars.Length; i++) {
			// If it has a social reference, ignore it. It will be shown as its social counterchart
			if (!string.IsNullOrEmpty (Data.avatars [i].reference))
				continue;

			// Here index always equals cards.Count - 1, since only this loop has added cards so
			// far.
			cards.Add (InstantiateCard (RiskUser.SocialNetworkID.Risk));
			cards [index].riskImageIndex = i;
			cards [index].SetLocked (!DIap.IsPackPurchased (Data.avatars [i].pack));

			// firstLocked keeps the list position of the first card whose pack is not purchased,
			// so social cards can go in ahead of the locked ones.
			if (firstLocked == -1 && cards [index].IsLocked ())
				firstLocked = index;

			cards [index].SetImage (Data.avatars[i].GetThumbnail());
			index ++;
		}
		// Social images
		if (RiskUser.HasFacebook) {
			if (firstLocked == -1) {
				cards.Add (InstantiateCard (RiskUser.SocialNetworkID.Facebook));
				cards [cards.Count-1].EnableSpinner ();
			}
			else {
				// For example, if cards 0 and 1 are unlocked and card 2 is locked, Facebook is
				// inserted at 2 and firstLocked moves to 3, so cards[2] is the new card and Google
				// Play goes in at 3.
				cards.Insert (firstLocked, InstantiateCard (RiskUser.SocialNetworkID.Facebook));
				firstLocked ++;
				cards [firstLocked-1].EnableSpinner ();
			}
		}

		// Social images
		if (RiskUser.HasGooglePlay) {
			if (firstLocked == -1) {
				cards.Add (InstantiateCard (RiskUser.SocialNetworkID.GooglePlay));
				cards [cards.Count-1].EnableSpinner ();
			}
			else {
				cards.Insert (firstLocked, InstantiateCard (RiskUser.SocialNetworkID.GooglePlay));
				firstLocked ++;
				cards [firstLocked-1].EnableSpinner ();
			}
		}


		// Cards are 220 units apart. With 3 cards the width is 3 × 220 + 175 = 835, and they sit
		// at x = 200, 420 and 640, y = -115.
		cardContainer.width( cards.Count * 220 + 175);
		for(int i = 0; i < cards.Count; i++) {
			cards[i].transform.localPosition = new Vector3(i*220 + 200, -150 + 35, 0);
		}
		cardToggleGroup.enabled = true;
	}




	CreateProfileAvatarItem InstantiateCard(RiskUser.SocialNetworkID cardType) {
		CreateProfileAvatarItem card = Instantiate<CreateProfileAvatarItem>(cardPrefab);
		card.gameObject.SetActive (true);
		card.Init ();
		// worldPositionStays is true here, so rotation and scale are reset right after parenting.
		card.transform.SetParent(cardContainer, true);
		card.transform.localRotation = Quaternion.identity;
		card.transform.localScale = Vector3.one;

		card.cardType = cardType;
		// Only the built-in cards get a real index, which CreateCards writes after this call;
		// social cards keep -1.
		card.riskImageIndex = -1;
		card.SetToggleGroup(ref cardToggleGroup);
		card.SetLocked (false);

		return card;
	}

	/// <summary>
	/// The cards go with their objects but the list object stays, so Init's allocation is reused on
	/// the next Enter.
	/// </summary>
	void DestroyCards() {
		for (int i = 0; i < cards.Count; i++)
			Destroy (cards [i].gameObject);
		cards.Clear ();
	}

	void OnProfileImagesReturned(DServerApi item, int error) {
		if (error == -1) {
			RiskUserChanged ();
		} else {
			HandleError (error);
		}
	}

	/// <summary>
	/// Pushes the current RiskUser social textures into every social card; built-in cards are left
	/// alone.
	/// </summary>
	void RiskUserChanged() {
		for (int i = 0; i < cards.Count; i++) {
			if (cards [i].cardType == RiskUser.SocialNetworkID.Facebook) {
				cards [i].SetImage (RiskUser.facebookAvatar);
			}else if (cards [i].cardType == RiskUser.SocialNetworkID.GooglePlay) {
				cards [i].SetImage (RiskUser.googlePlayAvatar);
			}else if (cards [i].cardType == RiskUser.SocialNetworkID.GameCenter) {
				cards [i].SetImage (RiskUser.gameCenterAvatar);
			}
		}
	}

	public void CardSelected(CreateProfileAvatarItem c) {
		// Clicking the card already chosen, or any locked card, changes nothing.
		if (selectedCard == c || c.IsLocked ())
			return;
		
		selectedCard = c;
		SetNextButtonVisibility (true);

		// Shrinks the "none selected" placeholder to zero; Enter sets it back to full scale.
		TweenerExtentions.SetCurve (selectedNothing.DOScale (Vector3.zero, Data.ani.nameButtonPopin.duration * 0.5f), Data.ani.trayClose, "fade", Data.ani.nameButtonPopin.duration*.25f);
		// Shows animated avatar
		if(c.cardType == RiskUser.SocialNetworkID.Risk) {
			selectedImageGameobject.SetActive (false);
			selectedAnimatedAvatar.gameObject.SetActive (true);
			selectedAnimatedAvatar.PopdownToNewAvatar(Data.avatars [c.riskImageIndex], Config.AvatarColor.Red);
		}
		// Shows static image
		else {
			selectedAnimatedAvatar.gameObject.SetActive (false);
			selectedImageGameobject.SetActive (true);

			switch(c.cardType) {
			case RiskUser.SocialNetworkID.Facebook: 	selectedImage.texture = RiskUser.facebookAvatar; break;
			case RiskUser.SocialNetworkID.GooglePlay: selectedImage.texture = RiskUser.googlePlayAvatar; break;
			case RiskUser.SocialNetworkID.GameCenter: selectedImage.texture = RiskUser.gameCenterAvatar; break;
			}

			// A social account with no texture yet shows a fallback asset; otherwise the social
			// cards are refreshed with the loaded textures.
			if(selectedImage.texture == null)
				selectedImage.texture = Assets.Get<Texture2D>("AvatarMissing");
			else
				OnProfileImagesReturned(null, -1);
		}

	}

	public override void AndroidBackButton ()
	{
		// For a new user still in onboarding, the hardware back button quits the app instead of
		// going back.
		if (RiskUser.NewUser) {
			QuitApp ();
		} else {
			base.AndroidBackButton ();
		}
	}

	/// <summary>
	/// Gives the two auto-select objects their navigation. Up and Right prefer the Next button when
	/// it is visible; Left always goes to Back.
	/// </summary>
	Selectable AutoSelectAboveCards(AutoSelectOther autoSelector, UnityEngine.EventSystems.MoveDirection direction) {
		switch (direction) {
		case UnityEngine.EventSystems.MoveDirection.Up:
			if (UIManager.overlay.isNextVisible)
				return UIManager.overlay.BtnNext;
			else
				return UIManager.overlay.BtnBack;

		case UnityEngine.EventSystems.MoveDirection.Down:
			return autoSelector.FindSelectableOnDown ();

		case UnityEngine.EventSystems.MoveDirection.Left:
			return UIManager.overlay.BtnBack;

		case UnityEngine.EventSystems.MoveDirection.Right:
			if (UIManager.overlay.isNextVisible)
				return UIManager.overlay.BtnNext;
			else
				return autoSelector.FindSelectableOnDown ();
		}
		return null;
	}



	public override void OnControllerShake ()
	{
		// On shake, play a random animation

		if(selectedAnimatedAvatar != null && selectedAnimatedAvatar.ani.AnimationName == "idle") {
			selectedAnimatedAvatar.PlayRandomAnimation((Random.value > 0.5f)? DAvatar.AvatarAnimationType.talk : DAvatar.AvatarAnimationType.idle);
		}
	}

	public override void HandleError (int errorCode)
	{
		// These codes show the screen's own no-image popup and release the save lock; every other
		// code goes to the base handler.
		if (errorCode == 233 || errorCode == 931 || errorCode == 216 || errorCode == 265 || errorCode == 270) {
			savingAvatar = false;
			UIManager.overlay.popup.Open (OverlayPopup.eType.error, Data.copy.Ui_createProfileAvatar_noImageError);
		} else {
			base.HandleError (errorCode);
		}
	}
}
