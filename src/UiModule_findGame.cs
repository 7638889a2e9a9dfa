/*
 * Joins a multiplayer game by share key: non-empty text that was not cancelled goes to
 * JoinByShareKey; success clears the field, and failure tints it with the error sprite and opens
 * an error popup.
 */
using UnityEngine;

public class UiModule_findGame : UiModule_TextEntry
{
	protected override void ProcessInput(string inputString)
	{
		base.ProcessInput(inputString);
		if (inputField.wasCanceled) return;

		if (string.IsNullOrEmpty(inputString)) return;

		if (UiManager.multiplayerGames.JoinByShareKey(inputString))
		{
			inputField.text = string.Empty;
		}
		else
		{
			SetError(true);
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameJoinShareIdFailed);
		}
	}// End of function ProcessInput
}
