using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Contains the base controls for intialization, data setting, and functionality for Friend Cards <para />
/// Note: This class only intializes the base controls. It cannot be used to create Prefabs themselves. <para />
/// To create a Friend Card Prefab use: CurrentFriendItem for existing friends. RequestFriendItem for incoming friend requests.
/// </summary>
public class BaseFriendItem : BaseAvatarItem 
{
    /// <summary>
    /// Must be assigned before any button is pressed; every handler forwards to it.
    /// </summary>
    public     MultiplayerFriendsScrollerBase   parentModule;
    
    protected  TextMeshProUGUI                  txtName;
    protected  HoverButton                      btnAdd;
    protected  HoverButton                      btnBlock;
    protected  HoverButton                      btnAux;
    protected  Image                            iconOnline;

    private     Image                           bgImage;
    /// <summary>
    /// Both sprites are static and shared by all cards. They are loaded together on the first
    /// SetAsRequest, since only defaultBg is checked.
    /// </summary>
    private     static Sprite                   defaultBg;
    private     static Sprite                   requestBg;

    /// <summary>
    /// The RiskFriend that is currently associated with this card.
    /// </summary>
    protected   RiskFriend                      friendData { get; private set; }


    /// <summary>
    /// Run once per card: each call adds another click listener to every button.
    /// </summary>
    public override void Init()
    {
        base.Init();

        bgImage = gameObject.GetComponent<Image>();
        txtName = gameObject.Get<TextMeshProUGUI>("txtName");

        btnAdd = gameObject.Get<HoverButton>("btnAdd");
        btnAdd.onClick.AddListener(OnAddPressed);

        btnBlock = gameObject.Get<HoverButton>("btnBlock");
        btnBlock.onClick.AddListener(OnBlockPressed);

        btnAux = gameObject.Get<HoverButton>("btnAux");
        btnAux.onClick.AddListener(OnAuxPressed);

        SetupHoverButton(btnAdd);
        SetupHoverButton(btnBlock);
        SetupHoverButton(btnAux);

        iconOnline = gameObject.Get<Image>("image/iconOnline");
    }

    /// <summary>
    /// This method can be used to set the Friend Card up with data found in its associated RiskFriend object. <para />
    /// Note: This defaults the Card to use a Non-Request Card background. Use SetAsRequest to change this per-card.
    /// </summary>
    /// <param name="friend">The RiskFriend object that this card will be associated with.</param>
    public void SetFriendData(RiskFriend friend)
    {
        // Stored first so the button handlers act on this friend. It stays until the next
        // SetFriendData.
        friendData = friend;

        txtName.text = friend.Name;

        iconOnline.enabled = friend.Online;

        // The avatar arrives through the SetImage callback; a missing texture shows the
        // placeholder.
        friend.GetAvatar(SetImage);
    }

    /// <summary>
    /// This method can be used to set this card to use the Request Card Background. <para />
    /// Note: This class assumes that request cards will require to Add/Block buttons. <para />
    /// If Request Cards are given an Aux button, this class will have to be enhanced to properly
    /// update controls when this card is set to work with a friend request.
    /// </summary>
    public virtual void SetAsRequest(bool requestCard)
    {
        if(defaultBg == null)
        {
            defaultBg = Assets.Get<Sprite>("panel_friend_card");
            requestBg = Assets.Get<Sprite>("panel_friendrequest_card");
        }
        bgImage.sprite = (requestCard) ? requestBg : defaultBg;

        txtName.color = (requestCard) ? UiColors.FontFriendCardLight : UiColors.FontFriendCardDark;

        // Request cards show Add and Block; other cards show only Aux.
        btnAdd.gameObject.SetActive(requestCard);
        btnBlock.gameObject.SetActive(requestCard);
        btnAux.gameObject.SetActive(!requestCard);
    }

    #region Buttons Events
    private void OnAddPressed()
    {
        parentModule.AcceptFriendRequest(friendData);
    }

    private void OnBlockPressed()
    {
        parentModule.BlockFriend(friendData);
    }

    /// <summary>
    /// If a Request Card prefab has to include an Aux Button for any reason, it can override this method and work with it as needed.
    /// </summary>
    protected virtual void OnAuxPressed()
    {
        parentModule.AuxButton(friendData, btnAux);
    }
    #endregion
}
