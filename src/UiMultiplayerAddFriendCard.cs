/*
 * Avatar card with a single add button, which calls AddFriendsPressed on parentModule;
 * parentModule must be assigned before the button is pressed.
 */
using UnityEngine.UI;
using GameEngine;

public class UiMultiplayerAddFriendCard : BaseAvatarCard
{
	public UiModule_friendsScrollerBase parentModule;

	protected HoverButton btnAdd;

	public override void Init()
	{
		base.Init();

		this.btnAdd = Ui_BaseCore.Get<HoverButton>(this.gameObject, "btnAdd");
		this.btnAdd.onClick.AddListener(this.OnAddPressed);

		SetupHoverButton(this.btnAdd);
	}

	protected virtual void OnAddPressed()
	{
		this.parentModule.AddFriendsPressed();
	}
}
