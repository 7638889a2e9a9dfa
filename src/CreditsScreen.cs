/*
 * Credits screen that connects each social, studio and game-icon button, found by path under the
 * screen, to a handler that opens a fixed external address through Main.OpenUrl. Init must run
 * before any button reacts, because it attaches every listener. Enter hides the overlay help and
 * sets the back button when the screen is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsScreen : BaseScreen
{
    Button fbButton;
    Button twitterButton;
    Button calvavexButton;

    public CreditsScreen() : base (eState.credits, true, false)
    {
    }

    public override void Init()
    {
        base.Init();

        // Each path must match the screen's hierarchy, because the onClick of the returned button
        // is used at once.
        this.Get<Button>("btnFacebook/button").onClick.AddListener(FBClicked);
        this.Get<Button>("btnTwitter/button").onClick.AddListener(TwitterClicked);
        this.Get<Button>("ring").onClick.AddListener(CALVAVEXClicked);
        this.Get<Button>("GameIcons/iconDS").onClick.AddListener(DSClicked);
        this.Get<Button>("GameIcons/iconTD").onClick.AddListener(TDClicked);
        this.Get<Button>("GameIcons/iconOML").onClick.AddListener(OMLClicked);
        this.Get<Button>("GameIcons/iconOMD").onClick.AddListener(OMDClicked);
        this.Get<Button>("GameIcons/iconOMJ").onClick.AddListener(OMJClicked);
        this.Get<Button>("GameIcons/iconOMB").onClick.AddListener(OMBClicked);
        this.Get<Button>("GameIcons/iconOTTTD").onClick.AddListener(OTTTDClicked);
    }

	public override void Enter ()
	{
		base.Enter ();
        UIManager.overlay.SetHelpVisible(false);
        // Visibility is set to false and then to true, so the screen ends with the back button
        // shown.
        SetBackButtonVisibility(false);
        SetBackButtonVisibility(true);
	}

    void FBClicked()
    {
		// Each handler only forwards a fixed address with LinkType.External and keeps no state, so
		// the handlers can run in any order.
		Main.OpenUrl("http://links.example/facebook", Main.LinkType.External);
    }

    public void TwitterClicked()
    {	
		Main.OpenUrl("http://links.example/twitter", Main.LinkType.External);
    }

    public void CALVAVEXClicked()
    {
		Main.OpenUrl("http://links.example/studio", Main.LinkType.External);
    }

    public void DSClicked()
    {
		Main.OpenUrl("http://links.example/game1", Main.LinkType.External);
    }

    void TDClicked()
    {
		Main.OpenUrl("http://links.example/game2", Main.LinkType.External);
    }

    public void OMLClicked()
    {
        Main.OpenUrl("http://links.example/game3", Main.LinkType.External);
    }

    public void OMDClicked()
    {
        Main.OpenUrl("http://links.example/game4", Main.LinkType.External);
    }

    public void OMJClicked()
    {
		Main.OpenUrl("http://links.example/game5", Main.LinkType.External);
    }

    public void OMBClicked()
    {
		Main.OpenUrl("http://links.example/game6", Main.LinkType.External);
    }

    public void OTTTDClicked()
    {
		Main.OpenUrl("http://links.example/game7", Main.LinkType.External);
    }
}
