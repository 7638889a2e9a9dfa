using UnityEngine;

/// <summary>
/// Contains the controls needed to work with friends that are not already in your friend list.
/// </summary>
public class MultiplayerAddFriendItem : BaseAvatarItem 
{
    public      MultiplayerFriendsScrollerBase  parentModule;

    protected   HoverButton                     btnAdd;

    public override void Init()
    {
        base.Init();

        btnAdd = gameObject.Get<HoverButton>("btnAdd");
        btnAdd.onClick.AddListener(OnAddPressed);

        SetupHoverButton(btnAdd);
    }

    /// <summary>
    /// The press passes no user to parentModule, which must be assigned first.
    /// </summary>
    protected virtual void OnAddPressed()
    {
        parentModule.AddFriendsPressed();
    }
}
