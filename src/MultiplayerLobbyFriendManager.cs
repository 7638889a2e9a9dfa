/*
 * Lobby variant of the friend scroller, using wider cards that can invite a friend to the current
 * game. For each non-request friend card it marks whether that friend is already in the lobby, by
 * user ID, or has been sent an invite, by name. Sent invites are remembered until Exit, and lobby
 * membership is pushed in through PlayersInLobbyChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerLobbyFriendManager : MultiplayerFriendsScrollerBase
{
	// Prefabs
	private SettingsPlayersInviteFriendItem friendCardPrefab;

	// State
	private HashSet<string> invites;
	private long[] playersInLobby;
	private SettingsPlayersInviteFriendItem tempLobbyCard;

	public MultiplayerLobbyFriendManager()
	{
	}

	public override void Init()
	{
		// Must be fetched before base.Init, because base.Init calls InstantiateCard, which clones
		// this prefab.
		friendCardPrefab = Get<SettingsPlayersInviteFriendItem>(go, "scrollPanel/Content/FriendCard");
		invites = new HashSet<string>();

		base.Init();

		cardWidth = 300f;

		// The prefab stays inactive, so only the pooled clones appear.
		friendCardPrefab.gameObject.SetActive(false);
	}
	protected override BaseFriendItem InstantiateCard()
	{
		return MonoBehaviour.Instantiate(friendCardPrefab);
	}
	public override void Exit()
	{
		base.Exit();

		invites.Clear();
	}

	protected override void SetCardInfo(int index, RiskFriend friend, BaseFriendItem card, bool isRequest)
	{
		base.SetCardInfo(index, friend, card, isRequest);

		if (card != null && friend != null && !isRequest)
		{
			tempLobbyCard = (SettingsPlayersInviteFriendItem)card;

			// Show as in game if player is already in it
			tempLobbyCard.SetPlayerInGame(false);
			if (playersInLobby != null)
				for (int i = 0; i < playersInLobby.Length; ++i)
				{
					if (playersInLobby[i] == friend.UserID)
					{
						tempLobbyCard.SetPlayerInGame(true);
						break;
					}
				}

			// Show as invite sent if player is in the invite list
			if (!tempLobbyCard.playerInGame)
				tempLobbyCard.SetInvitationSent(invites.Contains(friend.Name));
		}
	}

	public override void AddFriendsPressed()
	{
		UIManager.current.OpenTray(BaseTray.eTray.multiplayerFriendsInviteFriend);
		Data.audio.sfx_UiFriendAdd.Play();
	}
	public override void AuxButton(RiskFriend friend, HoverButton btnAux)
	{
		RiskUser.InviteFriendToGame(OnAuxButtonReturned, friend);
	}
	protected override void OnAuxButtonReturned(DServerApi item, int error, RiskFriend friend)
	{
		// The base call still reports code 652 through the error handler before it is recorded as
		// an invite here.
		base.OnAuxButtonReturned(item, error, friend);

		// If the invite was sent OR had already been sent
		if (error == -1 || error == 652)
		{
			if (!invites.Contains(friend.Name))
				invites.Add(friend.Name);
			// Redraws the cards so the invite-sent mark shows.
			ForceRefreshScroll();
		}
	}

	public void PlayersInLobbyChanged(long[] playerIDs)
	{
		playersInLobby = playerIDs;

		// While the tray is closed, only the array is stored.
		if (isTrayOpen)
			ForceRefreshScroll();
	}
}
