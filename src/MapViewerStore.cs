/*
 * Shows one in-app purchase as a store map card. SetStoreInfo picks one of three layouts: the fake
 * tvOS ad, the premium map, or a pack map. It fills in the texts, calls SetInfo to load the pack
 * and its dice, then calls RefreshMap to switch between the buy and purchased visuals and the auto
 * offer. While the card is the current map, Update counts a timer down and GetNextAvatar cycles
 * through the pack's avatars. Awake looks up its children before calling base.Awake, then runs
 * Update once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MapViewerStore : MapViewerBase
{
	/// <summary>
	/// The purchase on display. It is set only by SetStoreInfo, and RefreshMap and
	/// GetSpecialStoreContentGraphic read it without a null check, so SetStoreInfo must run before
	/// either of them.
	/// </summary>
	private DIap iap;
	public bool IsTutorial { get; private set; }

	private TextMeshProUGUI txtTitle;
	private TextMeshProUGUI txtDescription;

	private CharacterAnimation mapAvatar;
	private DAvatar currentAvatar;
	/// <summary>
	/// Index into Data.avatars of the last avatar picked. It is not reset when the pack changes, so
	/// the next search starts from wherever the previous one stopped.
	/// </summary>
	private int currentAvatarIndex;
	/// <summary>
	/// Seconds until the next avatar change. Zero means load at the next Update; float.MaxValue
	/// means stop cycling until SetInfo loads a different pack.
	/// </summary>
	private float avatarTimer;

	private RawImage diceImage;

	private GameObject clouds;

	private GameObject iapContainer;
	private GameObject iapButton;
	private GameObject iapPurchased;

	private GameObject newPremiumContainer;
	private GameObject newPremiumButton;
	private GameObject newPremiumPurchased;
	private StoreAutoOffer _autoOffer;
	private GameObject tvosAdContainer;

	private RectTransform newPremiumMapPanel;
	private GameObject newPremiumTvOSPanel;

	protected override void Awake()
	{
		// components
		txtTitle = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/txtTitle");
		txtDescription = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/txtDescription");

		// default values
		currentAvatar = null;
		avatarTimer = 0;

		// view components
		iapContainer = BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer/iapContainer").gameObject;
		diceImage = BaseCore.Get<RawImage>(iapContainer, "dice");
		mapAvatar = BaseCore.Get<CharacterAnimation>(iapContainer, "animation");
		clouds = BaseCore.Get<Transform>(iapContainer, "clouds").gameObject;

		iapButton = BaseCore.Get<Transform>(iapContainer, "iapButton").gameObject;
		iapPurchased = BaseCore.Get<Transform>(iapContainer, "iapPurchased").gameObject;

		//tvos ad container
		tvosAdContainer = BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer/mobileTvOSAd").gameObject;

		//New Premium Container
		newPremiumContainer = BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer/mobilePremiumContainer").gameObject;
		// The tvOS premium container is destroyed here, so the premium layout always uses the
		// mobile container.
		Destroy(BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer/tvosPremiumContainer").gameObject);
		
		newPremiumButton = BaseCore.Get<Transform>(newPremiumContainer, "premiumButton").gameObject;
		newPremiumPurchased = BaseCore.Get<Transform>(newPremiumContainer, "premiumPurchased").gameObject;

	    _autoOffer = BaseCore.Get<StoreAutoOffer>(newPremiumContainer, "Auto Offer");
	    // When the offer's countdown ends, OnAutoOfferTimerRanOut brings back the regular premium
	    // button.
	    _autoOffer.OnTimeRanOut += OnAutoOfferTimerRanOut;
	    _autoOffer.Initialize();
		newPremiumMapPanel = BaseCore.Get<RectTransform>(newPremiumContainer, "mapImage/panel2");
		newPremiumTvOSPanel = BaseCore.Get<Transform>(newPremiumContainer, "mapImage/panel3").gameObject;

		//unload avatar preemptively
		mapAvatar.ClearAvatar();

		// default base
		base.Awake();
		// Assigned after base.Awake, so mapImage points at the image inside iapContainer, which a
		// textureOverride later replaces.
		mapImage = BaseCore.Get<RawImage>(gameObject, "MapContainer/flipContainer/iapContainer/mapImage");

		// avoid zero frame for avatar animation
		Update();
	}

	public void SetStoreInfo(DIap iap, bool current)
	{
		this.iap = iap;

		if (current)
		{
			// The ad banner is toggled only for the current card, and it is shown only when that
			// card is the fake tvOS ad.
			UIManager.store.ToggleAdBanner(iap==Data.iap.fakeTvOSAd);
		}

		// load map data
		if (iap==Data.iap.fakeTvOSAd)
		{
			iapContainer.SetActive(false);
			newPremiumContainer.SetActive(false);
			tvosAdContainer.SetActive(true);

			// load map info
			SetInfo(null, current);

			// set UI text
			txtTitle.text = Data.copy.iap_tvosAd_title.copy;
			// Text offsets differ per layout: title 40 and description -30 here, title 50 for
			// premium, and 75 and -60 for packs.
			txtTitle.rectTransform.anchoredPosition = new Vector2(0, 40);
			txtDescription.text = Data.copy.iap_tvosAd_description.copy;
			txtDescription.rectTransform.anchoredPosition = new Vector2(0, -30);

			mapName = string.Empty;
			mapShadow.enabled = false;
		}
		//new premium map only
		else if (iap.displayOnStore)
		{
			if (iap == Data.iap.premium)
			{
				iapContainer.SetActive(false);
				newPremiumContainer.SetActive(true);
				tvosAdContainer.SetActive(false);

				// Raises the map panel to y 150 once tvOS is released; otherwise it sits at y 0.
				newPremiumMapPanel.anchoredPosition = new Vector2(50, Settings.isTvosReleased ? 150 : 0);
				newPremiumTvOSPanel.SetActive(false);
				// load map info
				SetInfo(null, current);

				// set UI text
				txtTitle.text = Data.copy.iap_premium_title.Vars(iap.GetPrice());
				txtTitle.rectTransform.anchoredPosition = new Vector2(0, 50);

				mapName = string.Empty;
				txtDescription.text = string.Empty;
				mapShadow.enabled = false;

			}
			else
			{
				// loadset map info
				iapContainer.SetActive(true);
				newPremiumContainer.SetActive(false);
				tvosAdContainer.SetActive(false);

				// The dice and avatar reload only if this pack differs from the one already loaded
				// (see SetInfo).
				SetInfo(Data.packs[iap.pack], current);
				// set UI text
				txtTitle.text = Data.copy[iap.title].Vars(iap.GetPrice());
				txtTitle.rectTransform.anchoredPosition = new Vector2(0, 75);

				mapName = Data.copy[iap.subtitle].copy;
				txtDescription.text = Data.copy[iap.description].copy;
				txtDescription.rectTransform.anchoredPosition = new Vector2(0, -60);
				// show shadow
				mapShadow.enabled = true;
				// show clouds if necessary
				clouds.SetActive(iap.showClouds);
				// override texture if necessary
				if (iap.textureOverride!=string.Empty)
				{
					mapImage.texture = Assets.Get<Texture2D>(iap.textureOverride);
				}
			}
		}
		// refresh visual result
		RefreshMap();
	}

	public override void SetInfo(DataTypes.Packs map, bool current)
	{
		// Same pack: refresh the base and replay the popup animation if an avatar is showing. New
		// pack: load it, swap the dice texture, and zero the timer so the next Update picks an
		// avatar at once.
		if (mapPack == map)
		{
			// just refresh current avatar
			base.SetInfo(map, current);
			if (IsCurrentMap && currentAvatar != null)
			{
				mapAvatar.gameObject.SetActive(true);
				mapAvatar.PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0, true);
			}
		}
		else
		{
			// load current map
			base.SetInfo(map, current);
			if (map != null)
			{
				// load current dice
				diceImage.texture = Assets.Get<Texture2D>(map.id + "Dice");
				// Falls back to the classic dice when the pack has no texture named id plus
				// "Dice".
				if (diceImage.texture == null) diceImage.texture = Assets.Get<Texture2D>("classicDice");
			}
			// load first avatar immediately
			avatarTimer = 0;
		}
	}

	// refreshes button visibility based on purchase state
	public void RefreshMap()
	{
		// Both button pairs are toggled whatever the layout, because only one container is active
		// at a time.
		iapButton.SetActive(!iap.IsPurchased);
		iapPurchased.SetActive(iap.IsPurchased);
		newPremiumButton.SetActive(!iap.IsPurchased);
		newPremiumPurchased.SetActive(iap.IsPurchased);

		var premiumAutoOffer = AutoOfferManager.GetCurrentOffer();

		// The auto offer replaces the premium button only for an unpurchased premium with an offer
		// available; otherwise the offer is hidden.
		if (iap == Data.iap.premium && !iap.IsPurchased && null != premiumAutoOffer)
		{
			_autoOffer.SetData(premiumAutoOffer);

			newPremiumButton.SetActive(false);
			_autoOffer.gameObject.SetActive(true);
		}
		else
		{
			_autoOffer.gameObject.SetActive(false);
		}
	}

	protected override void Update()
	{
		// only update when current map
		if (!IsCurrentMap) return;

		// manage time
		avatarTimer -= Time.deltaTime;
		// With the timer at 0.01 and deltaTime 0.02 it reaches -0.01, a new avatar is chosen, and
		// the timer resets to 4, giving one avatar every four seconds.
		if (avatarTimer <= 0)
		{
			// load next avatar
			GetNextAvatar();

			// none available
			if (currentAvatar == null)
			{
				mapAvatar.gameObject.SetActive(false);
				// Stops further searches until SetInfo resets the timer.
				avatarTimer = float.MaxValue;
			}

			// start animation
			else
			{
				avatarTimer = 4;
			}
		}
	}

	// check for new avatar
	private void GetNextAvatar()
	{
		// no pack
		if (mapPack == null)
		{
			avatarTimer = float.MaxValue;
			return;
		}

		// make sure we didn't make a full loop
		int avatarCheckedIndex = currentAvatarIndex;

		// Example: avatars of packs [A, B, A], index 0, map pack A. The index steps to 1 (B, keep
		// going), then 2 (A, stop). If no other avatar matches, the loop ends back at the start
		// index.
		do
		{
			// select next avatar
			currentAvatarIndex++;
			if (currentAvatarIndex >= Data.avatars.Length)
				currentAvatarIndex = 0;
		}
		while (currentAvatarIndex != avatarCheckedIndex &&
			Data.avatars[currentAvatarIndex].pack != mapPack.pack);

		// no avatar
		if (Data.avatars[currentAvatarIndex].pack != mapPack.pack)
		{
			currentAvatar = null;
			mapAvatar.gameObject.SetActive(false);
		}

		// animate between avatars
		else
		{
			mapAvatar.gameObject.SetActive(true);
			currentAvatar = Data.avatars[currentAvatarIndex];
			mapAvatar.PopdownToNewAvatar(currentAvatar, Config.AvatarColor.Red, 1);

			// audio
			Data.audio.sfx_UiMapAvatarPop.Play();
		}
	}

	// map select action
	public override void MapPressed()
	{
		// Buying is possible only for an unpurchased purchase while the store screen is active.
		if (iap != null && !iap.IsPurchased &&
			UIManager.current.state == BaseScreen.eState.store)
		{
			Data.audio.sfx_UiMapLockedClick.Play();
			UIManager.store.PurchaseIap(iap, null);
		}
	}

	public void UnloadAvatar()
	{
		mapAvatar.ClearAvatarAndTexture();
	}

	public override void Animate(bool down, bool transition)
	{
		base.Animate(down, transition);

		// ensure we hide the avatar
		// when not current map
		if (!IsCurrentMap)
		{
			// During a transition, hiding is delayed 0.05 seconds. The true argument makes the
			// delay ignore the time scale.
			if (transition)
			{
				// wait a bit for stuff to finish
				DOVirtual.DelayedCall(0.05f, () =>
				{
					mapAvatar.gameObject.SetActive(false);
				}, true);
			}
			else
			{
				mapAvatar.gameObject.SetActive(false);
			}
		}
	}

	//When we have a piece of the map that we only want to show for premium map in special occasions
	public bool IsSpecialStoreContent()
	{
		// && binds tighter than ||, so playStrangers counts regardless of tvOS, while premium
		// counts only once tvOS is released.
		return iap == Data.iap.premium && Settings.isTvosReleased ||
				iap == Data.iap.playStrangers;
	}

	public Image GetSpecialStoreContentGraphic()
	{
		if (iap.IsPurchased)
		{
			// Returns the Image on the last child of whichever premium element matches the
			// purchase state.
			return newPremiumPurchased.transform.GetChild(newPremiumPurchased.transform.childCount - 1).GetComponent<Image>();
		}
		else
		{
			return newPremiumButton.transform.GetChild(newPremiumButton.transform.childCount - 1).GetComponent<Image>();
		}
	}

	private void OnAutoOfferTimerRanOut()
	{
		// Ignored when this card now shows another purchase or premium has been bought, so the
		// button is restored only where the offer had replaced it.
		if (iap == Data.iap.premium && !iap.IsPurchased)
		{
			newPremiumButton.SetActive(true);
			_autoOffer.gameObject.SetActive(false);
		}
	}
}
