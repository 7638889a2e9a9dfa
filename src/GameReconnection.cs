using UnityEngine;

/// <summary>
/// Popup-driven flow for rejoining a dropped online game; each popup's answer either restarts Start
/// or leaves to the home screen.
/// </summary>
public class GameReconnection {

	public GameReconnection(){}

	public void Start(){

		//Safety check
		if(UIManager.current.state != BaseScreen.eState.game){
			return;
		}

		//Set setting false, game pauses and user wont be able to refresh or go back - so when this is the case, the state is still disconnected
		Settings.gameInProgress = false;

		//Display ui (BLOCKING)
		GameManager.isPaused = true;
		// Single-button blocking popup; its reject answer leads to a confirmation before leaving.
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, false, true, OnConfirmButtonsSingle, Data.copy.popup_gameDroppedOutReconnectingPopup);

		//Reconnect
		UIManager.game.AutoConnect_Setup(Settings.lastOnlineGameId, false);

		//Tracking
		Data.tracking.t_Game_reconnect.LogEvent(null, null, DTracking.GameType +": "+ DTracking.CurrentMap,
			new Dimension[]{
			Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
			Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium),
			Dimension.Set(DimensionIndexes.GAMEID, DTracking.RoomID),
			Dimension.Set(DimensionIndexes.ISHOST, DTracking.isHost),
			Dimension.Set(DimensionIndexes.PLAYERPOSITION, DTracking.PlayerPosition)},
			new Metric[]{
			Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
			Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
			Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
			Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed)}
		);

	}

	public void TimeOut(){
		// The reconnecting popup and spinner are closed first so the two-option failure popup
		// replaces them.
		UIManager.overlay.popup.Close();
		UIManager.overlay.spinner.Close();
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnConfirmButtonsDouble, Data.copy.popup_gameDroppedOutReconnectingFailedPopup);
	}

	//--Abort --------------------------------

	private void CancelReconnection(){
		Settings.gameInProgress = false;
		UIManager.overlay.spinner.Close();
		GameManager.session.Leave();
		// Session is left before going home so the dropped game is not kept open.
		UIManager.Goto(BaseScreen.eState.home, true, true);
	}

	//--Input events--------------------------

	//Overlay options exit bt-Back or Rejoin

	//Confirm from
	//1: single-option popup:  Go menu. display back again question
	//2: two-option popup:     Rejoin, go to menu
	//3: back-again popup:     Confirmed back : to menu
	//   back-again popup:     Rejected back : restart reconnection

	private void OnConfirmButtonsSingle(OverlayPopup.eResponse response){
		if(response == OverlayPopup.eResponse.reject){
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnConfirmResponse, Data.copy.popup_gameDroppedOutReconnectingPopupAreYouSure);
		}
	}

	private void OnConfirmButtonsDouble(OverlayPopup.eResponse response){
		if(response == OverlayPopup.eResponse.confirm){
			// Start is re-entered, reopening the reconnecting popup and attempt.
			Start();
		}else{
			CancelReconnection();
		}
	}

	private void OnConfirmResponse(OverlayPopup.eResponse response){
		if(response == OverlayPopup.eResponse.confirm){
			CancelReconnection();
		}else{
			Start();
		}
	}

}
