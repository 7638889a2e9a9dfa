/*
 * Friend list whose cards are cloned from a template card under the scroll content. The template
 * is hidden after base.Init has made the ten clones, and the card width is widened to 300.
 * Add-friends opens the add-friends tray, and the extra card button blocks the friend.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiModule_friendManager : UiModule_friendsScrollerBase
{
	BaseFriendCard friendCardPrefab;

	public override void Init()
	{
		friendCardPrefab = Get<BaseFriendCard>(go, "scrollPanel/Content/FriendCard");

		base.Init();

		cardWidth = 300;

		friendCardPrefab.gameObject.SetActive(false);
	}
	
	protected override BaseFriendCard InstantiateCard()
	{
		return Object.Instantiate<BaseFriendCard>(friendCardPrefab);
	}
	
	public override void AddFriendsPressed()
	{
		UiManager.current.OpenTray(Ui_BaseTray.eTray.multiplayerFriendsAddFriends);
	}

	public override void AuxButton(RiskFriend friend, HoverButton btnAux)
	{
		BlockFriend(friend);
	}
}
