/// <summary>
/// Joins a game by the submitted share key and clears the field on success; otherwise it marks an
/// error and opens a popup. Cancelled or empty input is ignored.
/// </summary>
public class MultiplayerFindGame : TextEntryModule
{
  protected override void ProcessInput(string inputString)
  {
    base.ProcessInput(inputString);
    if (this.inputField.wasCanceled || string.IsNullOrEmpty(inputString))
      return;
    if (UIManager.multiplayerGames.JoinByShareKey(inputString))
      this.inputField.text = string.Empty;
    else
    {
      this.SetError(true);
      UIManager.overlay.popup.Open(OverlayPopup.eType.error, (DTranslation) Data.copy.popup_gameJoinShareIdFailed);
    }
  }
}
