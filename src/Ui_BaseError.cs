/*
 * Maps a numeric error code to what the user sees. That can be an error popup whose text depends
 * on the code and on whether the network reports online, a switch to the update-required screen, a
 * maintenance popup, or nothing at all. Codes not matched in HandleError fall to ErrorNotHandled,
 * which shows a generic popup with a support link unless the code is one of three ignored ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class Ui_BaseError : Ui_BaseCore
{
	/// <summary>
	/// Subclasses may override this; database-link errors add the support link only while online,
	/// and offline they show the no-connection text instead.
	/// </summary>
	public virtual void HandleError( int errorCode )
	{
		if( errorCode == (int)eErrorType.dbNoConnection ||
			errorCode == (int)eErrorType.dbLinkFailure )
		{
			if( NetworkManager.isOnline )
			{
				UiManager.overlay.popup.Open( UiModule_popup.eType.error, Data.copy.error_serverFailedConnectDatabase, errorCode );
				UiManager.overlay.popup.SetLinkCallback( OnSupportLinkPressed, 0 );
			}
			else
			{
				UiManager.overlay.popup.Open( UiModule_popup.eType.error, Data.copy.error_noConnection, errorCode );
			}
		}
		else if( errorCode == (int)eErrorType.serverTimeout )
		{
			if( NetworkManager.isOnline )
			{
				UiManager.overlay.popup.Open( UiModule_popup.eType.error, Data.copy.error_serverTimedOut, errorCode );
			}
			else
			{
				UiManager.overlay.popup.Open( UiModule_popup.eType.error, Data.copy.error_noConnection, errorCode );
			}
		}
		else if( errorCode == (int)eErrorType.appVersionOutdated ||
				 errorCode == (int)eErrorType.versionMismatch )
		{
			// Goto ignores every later request once updateRequired is current, so this screen
			// cannot be left through Goto.
			UiManager.Goto( Ui.eState.updateRequired );
		}
		else if( errorCode == (int)eErrorType.maintenance )
		{
			ShowMaintenanceModeError();
		}
		else if( errorCode == (int)eErrorType.invalidSSL )
		{
			return;
		}
		else
		{
			ErrorNotHandled( errorCode );
		}
	}

	void ErrorNotHandled( int errorCode )
	{
		if( errorCode == (int)eErrorType.logoutNotLoggedIn )
		{
			return;
		}	

		if( errorCode == (int)eErrorType.accountUpgratingIsInProgress )
		{
			return;
		}

		if( errorCode == (int)eErrorType.calvavexAuthFailed )
		{
			// this means no go back address or no address, so we leave the default popup
			return;
		}
		
		UiManager.overlay.popup.Open( UiModule_popup.eType.error, Data.copy.error_unhandled, errorCode );
		UiManager.overlay.popup.SetLinkCallback( OnSupportLinkPressed, 0 );
	}

	protected void ShowMaintenanceModeError()
	{
		UiManager.overlay.popup.Open( UiModule_popup.eType.attention, true, false, null, Data.copy.error_serverMaintenance, (int)eErrorType.maintenance );
	}

	//this can be a popup open or Transparent web open
	protected void OnSupportLinkPressed( System.Action<UiModule_popup.eResponse> responseCallback = null )
	{
		// Clears the popup's button callbacks, then opens a support mail link through Main and
		// passes responseCallback along.
		UiManager.overlay.popup.ClearButtonCallback();
		Main.OpenUrl( "mailto:support@studio.example?subject=RISK%20Support", Main.LinkType.ExternalRalrelia, responseCallback );
	}
}
