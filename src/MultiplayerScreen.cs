/*
 * Lobby screen for online games: it runs auto-connect checks when entered, when the app resumes,
 * when the room list changes and when the lobby is joined, and lets the player join a room by
 * share key, invite or room id. A join first asks the player to confirm the token cost, then
 * checks the room still exists before setting the setup type, joining through NetworkManager and
 * moving to the player settings screen. Pending auto-connect is cleared when the screen exits to a
 * different state or once the token prompt answers.
 */
using UnityEngine;
using System;

public class MultiplayerScreen : BaseScreen {
	
	public MultiplayerScreen(eState state):base(state, true, false){
	}

	override public void Init(){
		base.Init();
	}

	override public void Exit(eState stateNext, bool isCloseTray){
		base.Exit(stateNext, isCloseTray);
		
		// Re-entering the same state keeps the pending auto-connect.
		if(stateNext != state) {
			AutoConnect_Clear();
		}
	}
	
	override public void OnBackButtonPressed(){
		base.OnBackButtonPressed();
	}

	public override void Enter(){
		base.Enter ();
		// A valid last online game is set up for reconnect instead of a plain check.
		if(Settings.IsLastOnlineGameValid) {
			Debug.Log("[MultiplayerScreen.Enter] Reconnect | Last Online Game ID: " + Settings.lastOnlineGameId);
			AutoConnect_Setup(Settings.lastOnlineGameId, true);
		} else {
			AutoConnect_Check();
		}
	}

	void OnApplicationPause(bool isPause){
		if(UIManager.current == null || UIManager.current.state == eState.multiplayerGames || UIManager.current.state == eState.multiplayerAutomatch) {
			if(isActive && !isPause){
				AutoConnect_Check();
				OnRoomsChanged();		
			}
		}
	}

	virtual public void OnRoomsChanged(){
		if(isActive) {
			AutoConnect_Check();	
		}
	}

	virtual public void OnJoinedLobby(){
		if(isActive) {
			AutoConnect_Check();	
		}
	}
	
	public bool JoinByShareKey(string shareKey){
		if(shareKey == string.Empty) return false;

		// Upper-casing lets lower-case input match an upper-case share key.
		shareKey = shareKey.ToUpper();
		RoomInfo[] rooms = NetworkManager.rooms;
		foreach(RoomInfo room in rooms){
			// The first matching room is joined as a friends game, with its pack applied first if
			// it has one.
			if(room.GetShareKey() == shareKey){
				CloseTray(BaseTray.eTray.none);
				DataTypes.Packs pack = room.GetPack();
				if(pack != null) {
					PackManager.SetPack(room.GetPack());
				}
				JoinGame(true, room.name);
				return true;
			}
		}
	
		return false;
	}

	public void JoinAfterInvite(string keyPhoton) {
		AutoConnect_Setup(keyPhoton, true);
		
		if(UIManager.current.state.Equals(eState.multiplayerGames)) {
			OnRoomsChanged();
		}
	}
	
	public void JoinGame(bool isFriends, string roomId){
		if(NetworkManager.isConnected){
			// The cost passed depends on whether this is a friends or an online join.
			ContinueWithTokens((isOk) => {
				AutoConnect_Clear();
				if(isOk){
					//check if game id still valid (can be quite time between requests)
					int roomsCount = NetworkManager.rooms.Length;
					bool exists = false;
					for(int i=0; i < roomsCount; i++) {
						if(NetworkManager.rooms[i].name == roomId) {
							exists = true;
						}
					}

					if(exists) {
						Config.setupGameType = isFriends ? Config.eGameSetupType.friendsJoin : Config.eGameSetupType.onlineJoin;
						
						//room hosted by friends?
						if(isFriends){
							NetworkManager.Join(false, NetworkManager.eHostType.friends, roomId);
						}else{
							NetworkManager.Join(false, NetworkManager.eHostType.others, roomId);	
						}
						
						UIManager.Goto(eState.settingsPlayers, true, true);
					} else {
						// The room disappeared while the prompt was open.
						UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.ui_lobby_game_full_info);
					}
				}
				else{
					UIManager.overlay.spinner.Close();	
				}
			}, Data.copy.popup_tokensJoinOk, Settings.GetTokenCost(isFriends ? Config.eGameSetupType.friendsJoin : Config.eGameSetupType.onlineJoin));	
		}
	}
	
	/// <summary>
	/// When online and connected this returns only the detailed Photon state; otherwise it returns
	/// a single warning line.
	/// </summary>
	public string GetOnlineStatusCopy(){
		string s = string.Empty;
		if(NetworkManager.isOnline && NetworkManager.isConnected){
			s = "Status: " + PhotonNetwork.connectionStateDetailed.ToString() + "\n";	
		}
		
		if(!NetworkManager.isOnline){
			s += "\nNo Internet!";
		}else if(!NetworkManager.isConnected){
			s += "\nNot connected to the server";
		}
		return s;
	}
}
