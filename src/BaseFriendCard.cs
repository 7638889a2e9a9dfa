/*
 * Friend-list card that adds a name, an online marker and three buttons to the avatar card. Init
 * must run before SetFriendData or SetAsRequest, because both use the widgets that Init looks up.
 * SetAsRequest switches between a request layout, which shows the add and block buttons, and a
 * normal layout, which shows the aux button. Each button passes the stored friend to parentModule.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AI;
using GameEngine;

public class BaseFriendCard : BaseAvatarCard
{
	private Image bgImage;
	/// <summary>
	/// Shared by all cards and loaded on the first SetAsRequest call.
	/// </summary>
	private static Sprite defaultBg;
	private static Sprite requestBg;

	public UiModule_friendsScrollerBase parentModule;
	

	protected RiskFriend friendData { get; private set; }

	protected TextMeshProUGUI txtName;

	protected HoverButton btnAdd;
	protected HoverButton btnBlock;
	protected HoverButton btnAux;
	protected Image iconOnline;

	public override void Init()
	{
		base.Init();

		this.bgImage = this.gameObject.GetComponent<Image>();
		this.txtName = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "txtName");

		this.btnAdd = Ui_BaseCore.Get<HoverButton>(this.gameObject, "btnAdd");
		this.btnAdd.onClick.AddListener(this.OnAddPressed);

		this.btnBlock = Ui_BaseCore.Get<HoverButton>(this.gameObject, "btnBlock");
		this.btnBlock.onClick.AddListener(this.OnBlockPressed);

		this.btnAux = Ui_BaseCore.Get<HoverButton>(this.gameObject, "btnAux");
		this.btnAux.onClick.AddListener(this.OnAuxPressed);

		SetupHoverButton(this.btnAdd);
		SetupHoverButton(this.btnBlock);
		SetupHoverButton(this.btnAux);

		this.iconOnline = Ui_BaseCore.Get<Image>(this.gameObject, "image/iconOnline");

	}
		
	public void SetFriendData(RiskFriend friend)
	{
		this.friendData = friend;
		this.txtName.text = friend.Name;

		this.iconOnline.enabled = friend.Online;

		// SetImage is the callback that receives the avatar texture, so a null texture shows the
		// missing-avatar image.
		friend.GetAvatar(SetImage);
	}

	public virtual void SetAsRequest(bool requestCard)
	{
		//ensure backgrounds are cached
		if (defaultBg == null)
		{
			defaultBg = Assets.Get<Sprite>("panel_friend_card");
			requestBg = Assets.Get<Sprite>("panel_friendrequest_card");
		}

		this.bgImage.sprite = requestCard ? requestBg : defaultBg;

		this.txtName.color = requestCard ? UiColors.FontFriendCardLight : UiColors.FontFriendCardDark;

		this.btnAdd.gameObject.SetActive(requestCard);
		this.btnBlock.gameObject.SetActive(requestCard);
		this.btnAux.gameObject.SetActive(!requestCard);
	}

	private void OnAddPressed()
	{
		this.parentModule.AcceptFriendRequest(this.friendData);
	}

	private void OnBlockPressed()
	{
		this.parentModule.BlockFriend(this.friendData);
	}

	protected virtual void OnAuxPressed()
	{
		this.parentModule.AuxButton(this.friendData, this.btnAux);
	}
}
