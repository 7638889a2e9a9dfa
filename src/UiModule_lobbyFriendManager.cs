/// <summary>
/// Friend list tray for inviting friends into the current lobby. Each friend card is marked as
/// already in the game when the friend's UserID appears in the last array passed to
/// PlayersInLobbyChanged, or otherwise as invited when the friend's name was recorded after a
/// successful invite call. The invited set is cleared on Exit, and the list is redrawn through
/// ForceRefreshScroll whenever either source changes.
/// </summary>
public class UiModule_lobbyFriendManager : UiModule_friendsScrollerBase
{
    UiSettingsPlayersInviteFriendCard friendCardPrefab;

    /// <summary>
    /// Names of friends invited during this visit. Entries are keyed by RiskFriend.Name, not by
    /// UserID.
    /// </summary>
    System.Collections.Generic.HashSet<string> invites;

    long[] playersInLobby; 

    UiSettingsPlayersInviteFriendCard tempLobbyCard;

    public UiModule_lobbyFriendManager() { }

    public override void Init()
    {
        // The prefab and the invite set are assigned before base.Init, so they are already set if
        // base.Init creates or fills cards.
        friendCardPrefab = Get<UiSettingsPlayersInviteFriendCard>(go, "scrollPanel/Content/FriendCard");
        invites = new System.Collections.Generic.HashSet<string>();

        base.Init();

        cardWidth = 300f;

        friendCardPrefab.gameObject.SetActive(false);
    }

    protected override BaseFriendCard InstantiateCard()
    {
        return UnityEngine.Object.Instantiate(friendCardPrefab);
    }

    public override void Exit()
    {
        base.Exit();

        invites.Clear();
    }

    protected override void SetCardInfo(int index, RiskFriend friend, BaseFriendCard card, bool isRequest)
    {
        base.SetCardInfo(index, friend, card, isRequest); 

        if (card != null && friend != null && !isRequest)
        {
            tempLobbyCard = (UiSettingsPlayersInviteFriendCard)card;
            // Reset first so the in-game state from an earlier call on this card does not carry
            // over when the friend is no longer in the lobby.
            tempLobbyCard.SetPlayerInGame(false);

            if (playersInLobby != null)
            {
                for (int i = 0; i < playersInLobby.Length; i++)
                {
                    if (playersInLobby[i] == friend.UserID)
                    {
                        tempLobbyCard.SetPlayerInGame(true);
                        break;
                    }
                }
            }

            // Invitation-sent state is only applied to friends not already in the game. Friend
            // requests skip all of this.
            if (!tempLobbyCard.playerInGame)
            {
                tempLobbyCard.SetInvitationSent(invites.Contains(friend.Name));
            }
        }
    }

    public override void AddFriendsPressed()
    {
        UiManager.current.OpenTray(Ui_BaseTray.eTray.multiplayerFriendsInviteFriend);

        Data.audio.sfx_UiFriendAdd.Play();
    }

    public override void AuxButton(RiskFriend friend, HoverButton btnAux)
    {
        RiskUser.InviteFriendToGame(OnAuxButtonReturned, friend);
    }

    protected override void OnAuxButtonReturned(DServerApi item, int error, RiskFriend friend)
    {
        base.OnAuxButtonReturned(item, error, friend);

        // Both -1 and 652 count as the friend being invited, so the card switches to its sent
        // state after the refresh.
        if (error == -1 || error == 652)
        {
            if(!invites.Contains(friend.Name))
            {
                invites.Add(friend.Name);
            }

            ForceRefreshScroll();
        }
    }

    /// <summary>
    /// Stores the array as given. The list is redrawn only while the tray is open; otherwise the
    /// new IDs take effect the next time cards are filled.
    /// </summary>
    public void PlayersInLobbyChanged(long[] playerIDs)
    {
        playersInLobby = playerIDs;

        if(isTrayOpen)
        {
            ForceRefreshScroll(); 
        }
    }
}
