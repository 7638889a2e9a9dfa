/*
 * A friends scroller that builds 300-wide cards from a template in the scene, opens the
 * add-friends tray and uses each card's extra button to block that friend.
 */
using UnityEngine;

public class MultiplayerFriendManager : MultiplayerFriendsScrollerBase
{
  private BaseFriendItem friendCardPrefab;

  public override void Init()
  {
    this.friendCardPrefab = this.Get<BaseFriendItem>(this.go, "scrollPanel/Content/FriendCard");
    base.Init();
    this.cardWidth = 300f;
    // Deactivates the template card so it stays hidden while InstantiateCard copies it.
    this.friendCardPrefab.gameObject.SetActive(false);
  }

  protected override BaseFriendItem InstantiateCard()
  {
    return Object.Instantiate<BaseFriendItem>(this.friendCardPrefab);
  }

  public override void AddFriendsPressed()
  {
    UIManager.current.OpenTray(BaseTray.eTray.multiplayerFriendsAddFriends);
  }

  /// <summary>
  /// The extra button on a friend card blocks that friend.
  /// </summary>
  public override void AuxButton(RiskFriend friend, HoverButton btnAux)
  {
    this.BlockFriend(friend);
  }
}
