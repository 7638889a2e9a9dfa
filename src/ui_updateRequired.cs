/*
 * Screen that blocks play until the app is updated. OK plays a sound and opens the store link.
 * Enter disconnects casting and hides the back, next, token and cast controls. The Android back
 * button quits the app, so the screen leaves no way onward.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;
using I2.Loc;

[RequireComponent(typeof(UIScreen))]
public class Ui_updateRequired : Ui
{
	static UnityEngine.Events.UnityAction cts;
	
	public Ui_updateRequired() : base(eState.updateRequired, false, false)
	{}

	public override void Init()
	{
		base.Init();
		
		HoverButton okBtn = Get<HoverButton>("btnOk");
		okBtn.hover.selectedGraphic = okBtn.GetComponent<Image>();
		okBtn.onClick.AddListener(() =>
		{
			Data.audio.sfx_UiGreenTickButton.Play();
            Main.OpenUrl(Data.moreGamesLinks.link_risk.droidLink, Main.LinkType.RalreliaAppStore);
		});
	}

	public override void Enter()
	{
		base.Enter();
		
		UiChromecast.Disconnect();

		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);
		UiManager.overlay.tokens.SetVisible(false);
		UiManager.overlay.cast.SetVisible(false);
	}

	public override void AndroidBackButton()
	{

		QuitApp();
	}
}
