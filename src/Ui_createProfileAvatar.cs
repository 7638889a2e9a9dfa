/*
 * Lets the user pick a profile avatar from a horizontal row of cards that Enter rebuilds. The row
 * holds built-in avatars, locked when their pack is not purchased, and one card per linked social
 * network. Social cards go in front of the first locked card, and their images arrive later
 * through LoadAllSocialAvatars and RiskUserChanged. Cards report clicks to CardSelected through a
 * static parentScreen, which shows a preview and reveals Next. Next saves via RiskUser.SetAvatar,
 * and savingAvatar blocks repeat saves and Back until OnAvatarSet routes the user onward. Exit
 * destroys all cards.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Ui_createProfileAvatar : Ui
{
	/// <summary>
	/// A template card inside the scroll content; it is hidden and cloned for every card. The null
	/// check keeps a repeated Init from looking it up again.
	/// </summary>
	private UiCreateProfileAvatarCard cardPrefab;

	private ScrollRect scrollPanel;

	private RectTransform cardContainer;

	/// <summary>
	/// Cards in display order, which also sets their x positions. Filled by CreateCards on Enter
	/// and emptied by DestroyCards on Exit.
	/// </summary>
	private List<UiCreateProfileAvatarCard> cards;

	private ToggleGroup cardToggleGroup;

	private TextMeshProUGUI playerName;

	/// <summary>
	/// Null until a card is chosen. Next only becomes visible after CardSelected sets it, so
	/// OnNextButtonPressed can read it directly.
	/// </summary>
	private UiCreateProfileAvatarCard selectedCard;

	/// <summary>
	/// A placeholder shown at full scale on Enter and tweened to zero on the first selection.
	/// </summary>
	private RectTransform selectedNothing;

	private GameObject selectedImageGameobject;

	private RawImage selectedImage;

	private CharacterAnimation selectedAnimatedAvatar;

	/// <summary>
	/// True from a SetAvatar call until OnAvatarSet or an image error in HandleError, so a second
	/// save or a Back press in that window does nothing.
	/// </summary>
	private bool savingAvatar;

	public Ui_createProfileAvatar()
		: base(eState.createProfileAvatar, useAvatar: false, optimisedMode: false)
	{
	}

	public override void Init()
	{
		base.Init();
		// ResizeAvatar keeps the preview at 1.25 × uiScale whenever the UI scale changes.
		UiManager.uiScaleChanged += ResizeAvatar;
		cards = new List<UiCreateProfileAvatarCard>();
		if (cardPrefab == null)
		{
			cardPrefab = Get<UiCreateProfileAvatarCard>("scrollPanel/Content/AvatarCard");
			cardPrefab.gameObject.SetActive(value: false);
		}
		// Static, so every card can reach CardSelected on the screen that is currently active.
		UiCreateProfileAvatarCard.parentScreen = this;
		scrollPanel = Get<ScrollRect>("scrollPanel");
		cardContainer = Get<RectTransform>("scrollPanel/Content");
		cardToggleGroup = Get<ToggleGroup>("scrollPanel");
		playerName = Get<TextMeshProUGUI>("txtName");
		selectedNothing = Get<RectTransform>("noneSelected");
		selectedImageGameobject = Get<Transform>("SelectedOutline").gameObject;
		selectedImage = Get<RawImage>(selectedImageGameobject, "mask/SelectedAvatar");
		selectedAnimatedAvatar = Get<CharacterAnimation>("SelectedAnimatedAvatar");
		// Controller navigation from these helpers is routed through AutoSelectAboveCards.
		Get<AutoSelectOther>("AutoSelect1").ProcessDirectionCallback = AutoSelectAboveCards;
		Get<AutoSelectOther>("AutoSelect2").ProcessDirectionCallback = AutoSelectAboveCards;
	}

	public override void Enter()
	{
		base.Enter();
		// New users get no back button or cast overlay, so they cannot leave avatar setup this
		// way.
		UiManager.overlay.cast.SetVisible(!RiskUser.NewUser);
		SetBackButtonVisibility(!RiskUser.NewUser);
		SetNextButtonVisibility(visible: false);
		playerName.text = RiskUser.DisplayName;
		scrollPanel.velocity = Vector2.zero;
		// Resets the scroll to the row's start with no leftover momentum.
		cardContainer.anchoredPosition = Vector2.zero;
		selectedCard = null;
		selectedNothing.localScale = Vector3.one;
		selectedImageGameobject.SetActive(value: false);
		selectedAnimatedAvatar.gameObject.SetActive(value: false);
		UiManager.overlay.title.Open(Data.copy.Ui_createProfileAvatar_title);
		CreateCards();
		RiskUser.OnRiskUserChanged = RiskUserChanged;
		// Social images load asynchronously; social cards keep their spinners until
		// OnProfileImagesReturned fills them in.
		RiskUser.LoadAllSocialAvatars(OnProfileImagesReturned, showPopup: true);
		selectedAnimatedAvatar.ClearAvatar();
		Data.tracking.t_Choose_Avatar.LogScreen(new Dimension[]
		{
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		}, null);
		savingAvatar = false;
		// Controller focus starts on the first card's toggle when any cards exist.
		if (cards.Count > 0)
		{
			hoverManager.SetFocus(cards[0].gameObject.GetComponentInChildren<DepressToggle>(), true);
		}
		hoverManager.AddAutoScroll(scrollPanel);
	}

	public override void Exit(eState stateNext, bool isCloseTray)
	{
		// Cards are destroyed here because CreateCards only appends, so the next Enter must start
		// from an empty list.
		DestroyCards();
		selectedAnimatedAvatar.ClearAvatarAndTexture();
		base.Exit(stateNext, isCloseTray);
	}

	public override void OnNextButtonPressed()
	{
		base.OnNextButtonPressed();
		Debug.Log("Selected card. Type: " + selectedCard.cardType.ToString() + ". Index: " + selectedCard.riskImageIndex);
		if (!savingAvatar)
		{
			// A built-in avatar is saved by its index. A social avatar uploads the texture shown
			// in the preview, with a spinner during the upload.
			if (selectedCard.cardType == RiskUser.SocialNetworkID.Risk)
			{
				savingAvatar = true;
				RiskUser.SetAvatar(selectedCard.riskImageIndex, OnAvatarSet);
			}
			else
			{
				savingAvatar = true;
				UiManager.overlay.spinner.Open(closable: true, quittable: true, Data.copy.ui_settings_spinner_processing);
				RiskUser.SetAvatar(selectedCard.cardType, (Texture2D)selectedImage.texture, OnAvatarSet);
			}
		}
	}

	public override void OnBackButtonPressed()
	{
		if (!savingAvatar)
		{
			base.OnBackButtonPressed();
		}
	}

	private void OnAvatarSet(DServerApi item, int error)
	{
		savingAvatar = false;
		UiManager.overlay.spinner.Close();
		// Success is reported as -1.
		if (error != -1)
		{
			HandleError(error);
			return;
		}
		// New users with limited tokens go to the token welcome, other adults to notifications,
		// and under-13 users finish registration and go home. Existing users return to their
		// profile.
		if (RiskUser.NewUser)
		{
			if (Settings.tokensState == TokensState.Limited)
			{
				UiManager.Goto(eState.welcomeTokens, false, true);
			}
			else if (RiskUser.IsAdult)
			{
				UiManager.Goto(eState.welcomeNotifications, false, true);
			}
			else
			{
				RiskUser.SetRegistrationComplete();
				UiManager.Goto(eState.home, false, true);
			}
		}
		else
		{
			UiManager.Goto(eState.profile);
		}
	}

	private void ResizeAvatar()
	{
		// For example, uiScale 0.8 gives a scale of 1.0.
		selectedAnimatedAvatar.transform.localScale = Vector3.one * (1.25f * UiManager.uiScale);
	}

	private void CreateCards()
	{
		// Scanning starts at index 1, so entry 0 is never a card, and entries with a non-empty
		// reference are skipped. firstLockedIndex holds the first locked card's slot, or -1 if
		// none is locked.
		int cardIndex = 0;
		int firstLockedIndex = -1;
		for (int i = 1; i < Data.avatars.Length; i++)
		{
			if (string.IsNullOrEmpty(Data.avatars[i].reference))
			{
				cards.Add(InstantiateCard(RiskUser.SocialNetworkID.Risk));
				cards[cardIndex].riskImageIndex = i;
				cards[cardIndex].SetLocked(!DIap.IsPackPurchased(Data.avatars[i].pack));
				if (firstLockedIndex == -1 && cards[cardIndex].IsLocked())
				{
					firstLockedIndex = cardIndex;
				}
				cards[cardIndex].SetImage(Data.avatars[i].GetThumbnail());
				cardIndex++;
			}
		}
		if (RiskUser.HasFacebook)
		{
			if (firstLockedIndex == -1)
			{
				cards.Add(InstantiateCard(RiskUser.SocialNetworkID.Facebook));
				cards[cards.Count - 1].EnableSpinner();
			}
			else
			{
				// Inserting moves the locked card one place right, and the increment follows it.
				// Example: [A,B,L1] with slot 2 gives [A,B,F,L1] and slot 3; the new card sits at
				// 3-1=2 and gets the spinner. A Google card would then go in at 3.
				cards.Insert(firstLockedIndex, InstantiateCard(RiskUser.SocialNetworkID.Facebook));
				firstLockedIndex++;
				cards[firstLockedIndex - 1].EnableSpinner();
			}
		}
		if (RiskUser.HasGooglePlay)
		{
			if (firstLockedIndex == -1)
			{
				cards.Add(InstantiateCard(RiskUser.SocialNetworkID.GooglePlay));
				cards[cards.Count - 1].EnableSpinner();
			}
			else
			{
				cards.Insert(firstLockedIndex, InstantiateCard(RiskUser.SocialNetworkID.GooglePlay));
				firstLockedIndex++;
				cards[firstLockedIndex - 1].EnableSpinner();
			}
		}
		if (RiskUser.HasGameCenter)
		{
			if (firstLockedIndex == -1)
			{
				cards.Add(InstantiateCard(RiskUser.SocialNetworkID.GameCenter));
				cards[cards.Count - 1].EnableSpinner();
			}
			else
			{
				cards.Insert(firstLockedIndex, InstantiateCard(RiskUser.SocialNetworkID.GameCenter));
				firstLockedIndex++;
				cards[firstLockedIndex - 1].EnableSpinner();
			}
		}
		// Each card takes 220 units and is centred at 200+220j. Three cards give a width of 835,
		// and the third card sits at x=640.
		cardContainer.width(cards.Count * 220f + 175f);
		for (int j = 0; j < cards.Count; j++)
		{
			cards[j].transform.localPosition = new Vector3(j * 220f + 200f, -115f, 0f);
		}
		cardToggleGroup.enabled = true;
	}

	private UiCreateProfileAvatarCard InstantiateCard(RiskUser.SocialNetworkID cardType)
	{
		UiCreateProfileAvatarCard card = Object.Instantiate(cardPrefab);
		card.gameObject.SetActive(value: true);
		card.Init();
		// Local rotation and scale are reset after parenting, so the world-space copy fits the
		// container.
		card.transform.SetParent(cardContainer, worldPositionStays: true);
		card.transform.localRotation = Quaternion.identity;
		card.transform.localScale = Vector3.one;
		card.cardType = cardType;
		card.riskImageIndex = -1;
		card.SetToggleGroup(ref cardToggleGroup);
		card.SetLocked(locked: false);
		return card;
	}

	private void DestroyCards()
	{
		for (int i = 0; i < cards.Count; i++)
		{
			Object.Destroy(cards[i].gameObject);
		}
		cards.Clear();
	}

	private void OnProfileImagesReturned(DServerApi item, int error)
	{
		if (error == -1)
		{
			RiskUserChanged();
		}
		else
		{
			HandleError(error);
		}
	}

	private void RiskUserChanged()
	{
		// Only social cards are refreshed; built-in cards keep their thumbnails.
		for (int i = 0; i < cards.Count; i++)
		{
			if (cards[i].cardType == RiskUser.SocialNetworkID.Facebook)
			{
				cards[i].SetImage(RiskUser.facebookAvatar);
			}
			else if (cards[i].cardType == RiskUser.SocialNetworkID.GooglePlay)
			{
				cards[i].SetImage(RiskUser.googlePlayAvatar);
			}
			else if (cards[i].cardType == RiskUser.SocialNetworkID.GameCenter)
			{
				cards[i].SetImage(RiskUser.gameCenterAvatar);
			}
		}
	}

	public void CardSelected(UiCreateProfileAvatarCard c)
	{
		// Clicking the current card or a locked card changes nothing.
		if (!(selectedCard == c) && !c.IsLocked())
		{
			selectedCard = c;
			SetNextButtonVisibility(visible: true);
			selectedNothing.DOScale(Vector3.zero, Data.ani.nameButtonPopin.duration * 0.5f).SetCurve(Data.ani.trayClose, "fade", Data.ani.nameButtonPopin.duration * 0.25f);
			switch (c.cardType)
			{
			case RiskUser.SocialNetworkID.Risk:
			// None is handled like a built-in card and previews the avatar at riskImageIndex.
			case RiskUser.SocialNetworkID.None:
				selectedImageGameobject.SetActive(value: false);
				selectedAnimatedAvatar.gameObject.SetActive(value: true);
				selectedAnimatedAvatar.PopdownToNewAvatar(Data.avatars[c.riskImageIndex], Config.AvatarColor.Red, 1);
				break;
			default:
				selectedAnimatedAvatar.gameObject.SetActive(value: false);
				selectedImageGameobject.SetActive(value: true);
				switch (c.cardType)
				{
				case RiskUser.SocialNetworkID.Facebook:
					selectedImage.texture = RiskUser.facebookAvatar;
					break;
				case RiskUser.SocialNetworkID.GooglePlay:
					selectedImage.texture = RiskUser.googlePlayAvatar;
					break;
				case RiskUser.SocialNetworkID.GameCenter:
					selectedImage.texture = RiskUser.gameCenterAvatar;
					break;
				}
				// A network whose image has not loaded shows a placeholder. Otherwise
				// RiskUserChanged runs again so the row shows the loaded images.
				if (selectedImage.texture == null)
				{
					selectedImage.texture = Assets.Get<Texture2D>("AvatarMissing");
				}
				else
				{
					OnProfileImagesReturned(null, -1);
				}
				break;
			}
		}
	}

	public override void AndroidBackButton()
	{
		if (RiskUser.NewUser)
		{
			QuitApp();
		}
		else
		{
			base.AndroidBackButton();
		}
	}

	private Selectable AutoSelectAboveCards(AutoSelectOther autoSelector, MoveDirection direction)
	{
		// Up goes to Next when visible, otherwise Back. Right goes to Next, otherwise to the
		// selectable below. Left always goes to Back.
		switch (direction)
		{
		case MoveDirection.Up:
			if (UiManager.overlay.isNextVisible)
			{
				return UiManager.overlay.BtnNext;
			}
			return UiManager.overlay.BtnBack;
		case MoveDirection.Down:
			return autoSelector.FindSelectableOnDown();
		case MoveDirection.Left:
			return UiManager.overlay.BtnBack;
		case MoveDirection.Right:
			if (UiManager.overlay.isNextVisible)
			{
				return UiManager.overlay.BtnNext;
			}
			return autoSelector.FindSelectableOnDown();
		default:
			return null;
		}
	}

	public override void OnControllerShake()
	{
		// A shake plays a random Art or Eat animation, but only while the preview is idle, so an
		// animation already playing is not cut short.
		if (!(selectedAnimatedAvatar == null) && selectedAnimatedAvatar.ani.AnimationName == "idle")
		{
			selectedAnimatedAvatar.PlayRandomAnimation((Random.value > 0.5f) ? DAvatar.AvatarAnimationType.Art : DAvatar.AvatarAnimationType.Eat);
		}
	}

	public override void HandleError(int errorCode)
	{
		// These codes show the no-image popup and clear savingAvatar, so the user can choose again
		// and retry.
		if (errorCode == 233 || errorCode == 931 || errorCode == 216 || errorCode == 265 || errorCode == 270)
		{
			savingAvatar = false;
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.Ui_createProfileAvatar_noImageError);
		}
		else
		{
			base.HandleError(errorCode);
		}
	}
}
