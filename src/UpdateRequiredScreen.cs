/*
 * Shows a blocking update screen. Enter drops the cast connection and hides the back, next, token
 * and cast controls. OK opens the app's store link, and the Android back button quits the app.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateRequiredScreen : BaseScreen {

    public UpdateRequiredScreen() : base(eState.updateRequired, false, false) {
    }

    private static UnityEngine.Events.UnityAction bcg;

    public override void Init()
    {
        base.Init();
        var btnOk = Get<HoverButton>("btnOk");
        btnOk.hover.selectedGraphic = btnOk.GetComponent<Image>();
        btnOk.onClick.AddListener(() => {
            Data.audio.sfx_UiGreenTickButton.Play();
            Main.OpenUrl(Data.moreGamesLinks.link_Risk.droidLink, Main.LinkType.RalreliaAppStore, null);
            
        });
    }

    public override void Enter() {
        base.Enter();

        // Disconnects any cast session before the user is sent out to update.
        UIManagerCast.Disconnect();

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);
        
        UIManager.overlay.tokens.SetVisible(false);
        UIManager.overlay.cast.SetVisible(false);
    }

    public override void AndroidBackButton()
    {
        QuitApp();
    }
}
