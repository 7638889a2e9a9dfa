/*
 * Drives the cast toolbar button: its icon follows the cast connection state, and a click opens
 * the matching popup. Update polls the static cast state on every sixteenth call and passes it to
 * SetState, which swaps sprites and cycles three frames while connecting. A click first makes sure
 * the server's device exclusion list is loaded, showing the spinner while it waits.
 * CastButtonPressed then checks in order: excluded device, free memory, connection state and
 * device count.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class OverlayCastButton : BaseModule {

	public Button btnCast;

	private Image castIcon;

	private Sprite castNotConnected;
	private Sprite castConnecting1;
	private Sprite castConnecting2;
	private Sprite castConnected;

	public bool IsVisible {
		get {
			return go.activeSelf;
		}
	}

	private enum CastState {
		NoDevices,
		Disconnected,
		Connecting,
		Connected
	}
	/// <summary>
	/// Starts as Disconnected so that the SetState(NoDevices) call in Init is not skipped by the
	/// unchanged-state check and the first icon is set.
	/// </summary>
	private CastState state = CastState.Disconnected;

	public override void Init() {
		base.Init ();
		castIcon = Get<Image> (go, "btnCast");
		castIcon.GetComponent<Button> ().onClick.AddListener (OnClickCast);

		castNotConnected = Assets.Get<Sprite> ("icon_cast_ready");
		castConnecting1 = Assets.Get<Sprite> ("icon_cast_connecting1");
		castConnecting2 = Assets.Get<Sprite> ("icon_cast_connecting2");
		castConnected = Assets.Get<Sprite> ("icon_cast_connected");

		SetState (CastState.NoDevices);
	}

	/// <summary>
	/// Counts Update calls between polls. It runs 1..16, and only the call that reaches 16 resets
	/// it and goes on to poll.
	/// </summary>
	private int ticker;
	public override void Update() {
		base.Update ();
		ticker++;
		if (ticker > 15) {
			ticker = 0;
		} else {
			return;
		}

		// The checks are ordered by priority. For example, a session that is connected while
		// devices are still listed shows Connected, and an empty device list only matters when
		// neither connected nor connecting.
		if (UIManagerCast.isConnected) {
			SetState (CastState.Connected);
		} else if (UIManagerCast.isConnecting) {
			SetState (CastState.Connecting);
		} else if (UIManagerCast.castDevices.Count == 0) {
			SetState (CastState.NoDevices);
		} else {
			SetState (CastState.Disconnected);
		}
	}

	public void SetVisible(bool visible) {
		go.SetActive (visible);
	}

	private int connectingTicker = 0;
	private void SetState(CastState newState) {
		// Unchanged states return early, except Connecting, which re-runs on every poll so that
		// the connecting animation advances one frame each time.
		if (state == newState && state != CastState.Connecting) return;
		state = newState;
		switch (state) {
			case CastState.NoDevices:
				SetCastIcon (castNotConnected);
				break;
			case CastState.Disconnected:
				SetCastIcon (castNotConnected);
				break;
			case CastState.Connecting:
				// Cycles 1, 2, 0, 1, ... The first Connecting poll after startup gives 1
				// (castConnecting1), then castConnecting2, then the ready icon, so the icon blinks
				// through three frames.
				connectingTicker = ( connectingTicker + 1) % 3;
				switch (connectingTicker) {
					case 0:
						SetCastIcon (castNotConnected);
						break;
					case 1:
						SetCastIcon (castConnecting1);
						break;
					case 2:
						SetCastIcon (castConnecting2);
						break;
				}
				break;
			case CastState.Connected:
				SetCastIcon (castConnected);
				break;
		}
	}

	private void SetCastIcon(Sprite sprite) {
		castIcon.sprite = sprite;
	}

	void OnClickCast() {
		// The fetch and the spinner happen only while the list has never loaded successfully.
		// After a success, clicks go straight to CastButtonPressed.
		if (!Settings.loadedDeviceExclusionList) {
			UIManager.overlay.spinner.Open(true,true,Data.copy.ui_spinner_multiplayer_connecting,false);
			Data.serverApi.chromecastExclusions.Call (OnExclusionListLoaded);
		} else {
			CastButtonPressed ();
		}
	}

	void CastButtonPressed() {
		if (Settings.deviceExcludedFromCC) {
			PopupContentNoCastDevices.showReconnectText = false;
			UIManager.overlay.popup.Open (OverlayPopup.eType.attention, true, false, null, PopupContent.eContent.noCastDevices, Data.copy.popup_castBadOSVersion);
			return;
		}

		Debug.Log("Is CS: " + UIManagerCast.isConnected );
		if (UIManagerCast.isConnected == false) {

			// Stays 0 if the plugin branch is skipped. That is below the 600 threshold, so the
			// low-memory popup is shown.
			long availableBytes = 0;
			AndroidJavaClass player = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject> ("currentActivity");
			AndroidJavaClass pluginClass = new AndroidJavaClass ("com.zentatix.meminfo.CALVAVEXMemInfo");
			if (pluginClass != null) {
				availableBytes = pluginClass.CallStatic<long> ("getAvailMemory", activity);
				// Converts bytes to megabytes. For example, 734,003,200 bytes / 1024 / 1024 = 700,
				// which passes the 600 check.
				availableBytes = availableBytes / 1024/1024;
			}
			Debug.Log("MEM: " + availableBytes);
			if (availableBytes < 600) {
				PopupContentNoCastDevices.showReconnectText = false;
				UIManager.overlay.popup.Open (OverlayPopup.eType.attention, true, false, null, PopupContent.eContent.noCastDevices, Data.copy.popup_castNotEnoughMemory);
				return;
			}


			// Both branches set the static reconnect flag before opening, so the shared no-devices
			// content shows the text that fits the case that opened it.
			if (UIManagerCast.castDevices.Count == 0) {
				PopupContentNoCastDevices.showReconnectText = true;
				UIManager.overlay.popup.Open (OverlayPopup.eType.attention, true, true, OnClickPopupSearchForCastAgain, PopupContent.eContent.noCastDevices, Data.copy.popup_castNoCastDeviceFound);
			} else {
				UIManager.overlay.popup.Open (OverlayPopup.eType.attention, false, true, OnAttemptToConnectCastReturned, PopupContent.eContent.castDevices, Data.copy.popup_castConnectToDevice);
			}
		} else if (UIManagerCast.castConnected != null) {
			UIManager.overlay.popup.Open (OverlayPopup.eType.attention, false, true, null, PopupContent.eContent.castConnected, Data.copy.popup_castConnected, UIManagerCast.castConnected.DeviceName);
		}

		// Reached on every path except the exclusion and low-memory early returns.
		Data.audio.sfx_UiChromecastClick.Play ();
	}

	void OnExclusionListLoaded (DServerApi item, int error) {
		// The loaded flag is set only when error is -1. The spinner is closed and the click
		// continues either way, so a failed load still opens a popup and the next click fetches
		// again.
		if (error == -1) {
			Settings.loadedDeviceExclusionList = true;
			Settings.ProcessExclusionList (item.GetList("exclusions"));
		}
		UIManager.overlay.spinner.Close ();
		CastButtonPressed ();
	}

	void OnAttemptToConnectCastReturned(OverlayPopup.eResponse response) {
	}

	/// <summary>
	/// Only confirm retries: it closes the popup and repeats the whole click two seconds later. The
	/// true argument lets the delay ignore the time scale.
	/// </summary>
	void OnClickPopupSearchForCastAgain(OverlayPopup.eResponse response) {
		if (response == OverlayPopup.eResponse.confirm) {
			UIManager.overlay.popup.Close ();
			DOVirtual.DelayedCall (2f, OnClickCast, true);
		}
	}
}
