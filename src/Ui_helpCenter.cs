/*
 * Runs the help center screen: a menu page plus four text pages, troubleshooting, privacy, terms
 * and contact, with one GameObject in pages per enum value in declaration order. OpenPage shows
 * one page, destroys the previous text page's generated content, and for text pages starts the
 * LoadPageContent coroutine. That coroutine splits the page copy on "<split>" into separate text
 * blocks and sizes them one frame at a time. When the content is taller than the screen, it adds
 * invisible selectables down its length so controller focus can step through the scroll.
 * OpenScreenAtPage opens the screen directly at a page, and Exit resets that choice to the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;

public class Ui_helpCenter : Ui
{
    /// <summary>
    /// The declaration order matters: each value indexes pages, and any value at or above
    /// Troubleshooting counts as a scrollable text page.
    /// </summary>
    public enum HelpCenterPages { Menu, Troubleshooting, Privacy, Terms, Contact };
    [SerializeField] private GameObject[] pages;
    private Ui_helpCenter.HelpCenterPages currentPage;
    /// <summary>
    /// Set by OpenScreenAtPage and reset to Menu in Exit; it decides both the first page shown and
    /// whether back returns to the menu.
    /// </summary>
    private Ui_helpCenter.HelpCenterPages openScreenAtPage;
    private TextMeshProUGUI contentTemplate;
    /// <summary>
    /// Clones for the second and later text blocks; UnloadPageContent destroys and clears them.
    /// </summary>
    private List<TextMeshProUGUI> pageContent;
    private ScrollRect currentScrollRect;
    private RectTransform fuckingEsrbSticker;
    private RectTransform screenRect;
    private GameObject selectableTemplate;
    /// <summary>
    /// Invisible focus anchors spaced down long content; rebuilt on each page load and destroyed on
    /// unload.
    /// </summary>
    private List<GameObject> pageScrollSelectables;
    /// <summary>
    /// True only while the privacy page was reached through the link on the terms page, so back
    /// returns to terms.
    /// </summary>
    private bool termsLinkToPrivacy;

    public Ui_helpCenter() : base(eState.helpCenter, false, false) { }

    public override void Init()
    {
        base.Init();

        // The template stays hidden, and only its clones are activated as scroll anchors.
        selectableTemplate = Get<Transform>("SelectionTemplate").gameObject;
        selectableTemplate.SetActive(false);

        // Each menu entry opens its page and logs a tracking screen with user id and premium flag;
        // the contact entry logs nothing.
        Get<Button>("bkgMain/txtTroubleshooting").onClick.AddListener(() => {
            OpenPage(HelpCenterPages.Troubleshooting);
            Data.tracking.t_Help_Center_Troubleshooting.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
        } );
        Get<Button>("bkgMain/txtPrivacy").onClick.AddListener(() => {
            OpenPage(HelpCenterPages.Privacy);
            Data.tracking.t_Help_Center_Privacy_Policy.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
        } );
        Get<Button>("bkgMain/txtTerms").onClick.AddListener(() => {
            OpenPage(HelpCenterPages.Terms);
            Data.tracking.t_Help_Center_Terms_Of_Use.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
        } );
        Get<Button>("bkgMain/txtContact").onClick.AddListener(() => { 
            OpenPage(HelpCenterPages.Contact);
        } );

        fuckingEsrbSticker = Get<RectTransform>("bkgPrivacy/scroller/container/esrbRating");
    }

    private static string[] split;

    public override void Enter()
    {
        base.Enter();

        // Cached here because LoadPageContent measures against the screen's height and width.
        screenRect = this.GetComponent<RectTransform>();
        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);
        UiManager.overlay.cast.SetVisible(false);

        // The menu title is opened only when entering at the menu page.
        if (openScreenAtPage == HelpCenterPages.Menu) UiManager.overlay.title.Open((DTranslation)Data.copy.Ui_settings_btnHelp);
        OpenPage(openScreenAtPage);

        Data.tracking.t_Help_Center.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));

        // The rect fetched from bkgPrivacy/scroller/container/esrbRating is put back at (-150,
        // -100) on every entry.
        fuckingEsrbSticker.anchoredPosition = new Vector2(-150, -100);
    }

    public override void Exit(Ui.eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);
        // The next entry starts at the menu unless OpenScreenAtPage sets a page again first.
        openScreenAtPage = HelpCenterPages.Menu;
    }
    
    protected override void Update()
    {
        base.Update();

        if (currentPage >= HelpCenterPages.Troubleshooting)
        {
            if (Input.GetAxis("Vertical") != 0)
            {
                // The vertical axis is added to velocity every frame, so holding the input keeps
                // speeding up the scroll.
                currentScrollRect.velocity += new Vector2(0, Input.GetAxis("Vertical"));
            }
        }
    }

    public override void OnBackButtonPressed()
    {
        Data.audio.sfx_UiBackButton.Play();
        // Checked first, so the terms-to-privacy detour unwinds before the normal rule of
        // returning to the menu.
        if (termsLinkToPrivacy)
        {
            termsLinkToPrivacy = false;
            OpenPage(HelpCenterPages.Terms);
        }
        else if (openScreenAtPage == HelpCenterPages.Menu && currentPage >= HelpCenterPages.Troubleshooting) OpenPage(HelpCenterPages.Menu);
        else base.OnBackButtonPressed();
    }

    public override void AndroidBackButton()
    {
        OnBackButtonPressed();
    }
    
    private void OpenPage(HelpCenterPages page)
    {
        // The old page's text, clones and anchors are cleared first, so reopening the same page
        // rebuilds it rather than stacking copies.
        if (currentPage >= HelpCenterPages.Troubleshooting) UnloadPageContent(currentPage);
        currentPage = page;
        for (int c = 0; c < pages.Length; c++)
        {
            // Exactly one page is active: the one whose index equals the enum value.
            pages[c].SetActive((int)page == c);
        }

        if (page >= HelpCenterPages.Troubleshooting)
        {
            ScrollRect scroller = pages[(int)page].GetComponentInChildren<ScrollRect>();
            scroller.velocity = Vector2.zero;
            // Resets the scroller's first child, the content, to the top so each page opens at its
            // start.
            scroller.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            currentScrollRect = scroller;
            hoverManager.AddAutoScroll(currentScrollRect);

            StartCoroutine(LoadPageContent(page));
        }
        else currentScrollRect = null;
    }

    public void OpenScreenAtPage(HelpCenterPages page)
    {
        openScreenAtPage = page;
        UiManager.Goto(eState.helpCenter, true, true);
    }

    IEnumerator LoadPageContent(HelpCenterPages page)
    {
        if (pageContent == null) pageContent = new List<TextMeshProUGUI>();

        contentTemplate = Get<TextMeshProUGUI>(pages[(int)page], "scroller/container/txt");
        RectTransform container = (RectTransform)contentTemplate.rectTransform.parent;

        // The container's fitter and layout run only while blocks are added, then are disabled
        // below so the finished layout is frozen.
        container.GetComponent<ContentSizeFitter>().enabled = true;
        container.GetComponent<VerticalLayoutGroup>().enabled = true;

        string copy = null;

        switch (page)
        {
            case HelpCenterPages.Troubleshooting:
                // Handlers are registered on the template's link selector at indices 0 and 1.
                SetupLinkSelector().SetLinkPressedAction(OnTroubleshootingLinkPressed_FollowTheseSteps, 0);
                SetupLinkSelector().SetLinkPressedAction(OnTroubleshootingLinkPressed_ContactSupportTeam, 1);
                copy = Data.help.ui_help_troubleshooting.copy;
                copy += Data.help.ui_help_troubleshooting_chromecast.copy;
                Data.tracking.t_Help_Center_View_Support.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
                break;
            case HelpCenterPages.Privacy:
                SetupLinkSelector().SetLinkPressedAction(OnPrivacyLinkPressed, 0);
                copy = Data.help.ui_help_privacyPolicy.copy;
                Data.achievements.a_clickPrivacyPolicy.IncrementAchievement(1);
                Data.tracking.t_Privacy_Policy.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
                break;
            case HelpCenterPages.Terms:
                SetupLinkSelector().SetLinkPressedAction(OnPrivacyFromTermsPressed, 0);
                copy = Data.help.ui_help_terms.copy;
                Data.tracking.t_Terms_of_Use.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
                break;
            case HelpCenterPages.Contact:
                SetupLinkSelector().SetLinkPressedAction(OnContactUsLinkPressed, 0);
                copy = Data.help.ui_help_contact.copy;
                break;
            default:
                DisableLinkSelector();
                copy = "ERROR";
                break;
        }

        if (split == null) split = new string[] { "<split>" };
        // For example "A<split>B" yields two blocks: A goes into the template and B into a clone;
        // copy with no separator stays a single block.
        string[] copySplit = copy.Split(split, StringSplitOptions.None);

        for (int c = 0; c < copySplit.Length; c++)
        {
            ContentSizeFitter csf;

            if (c == 0)
            {
                contentTemplate.text = copySplit[c];
                csf = contentTemplate.GetComponent<ContentSizeFitter>();
            }
            else
            {
                // Stored at c - 1 because block 0 uses the template rather than a clone.
                pageContent.Add(GameObject.Instantiate<TextMeshProUGUI>(contentTemplate));
                pageContent[c - 1].transform.SetParent(contentTemplate.transform.parent);
                pageContent[c - 1].transform.localPosition = Vector3.zero;
                pageContent[c - 1].transform.localRotation = Quaternion.identity;
                pageContent[c - 1].transform.localScale = Vector3.one;
                pageContent[c - 1].text = copySplit[c];
                csf = pageContent[c - 1].GetComponent<ContentSizeFitter>();
            }

            // Each block's fitter runs for one frame to size that text, then is switched off to
            // keep the size fixed.
            csf.enabled = true;
            yield return 0;
            csf.enabled = false;
        }
        
        yield return 0;
        container.GetComponent<ContentSizeFitter>().enabled = false;
        container.GetComponent<VerticalLayoutGroup>().enabled = false;

        // One more frame lets the frozen content rect report its final height before it is
        // measured.
        yield return 0;

        if (pageScrollSelectables == null) pageScrollSelectables = new List<GameObject>();
        // Anchors start half a screen down and are spaced 0.9 screens apart until a quarter screen
        // past the content end. With a 1000 high screen and 2500 content they land at 500, 1400
        // and 2300, because 3200 is not below 2750.
        if (currentScrollRect.content.rect.height > screenRect.rect.height)
        {
            float scrollStack = screenRect.rect.height * .5f;
            int idx = 0;
            while (scrollStack < (currentScrollRect.content.rect.height + (screenRect.rect.height * .25f)))
            {
                pageScrollSelectables.Add(GameObject.Instantiate<GameObject>(selectableTemplate));
                pageScrollSelectables[idx].SetActive(true);
                pageScrollSelectables[idx].transform.SetParent(contentTemplate.transform.parent);
                pageScrollSelectables[idx].transform.localRotation = Quaternion.identity;
                pageScrollSelectables[idx].transform.localScale = Vector3.one;
                pageScrollSelectables[idx].transform.localPosition = new Vector3(screenRect.rect.width * .5f, -scrollStack, 0);
                idx++;
                scrollStack += screenRect.rect.height * .9f;
            }

            // Focus goes to the first anchor on long pages and to the overlay back button when the
            // content fits on screen.
            hoverManager.SetFocus(pageScrollSelectables[0].GetComponent<InvisibleHoverSelectable>());
        }
        else { hoverManager.SetFocus(UiManager.overlay.BtnBack); }
    }
    
    private TMP_LinkSelector SetupLinkSelector()
    {
        TMP_LinkSelector linkSelector = contentTemplate.GetComponent<TMP_LinkSelector>();
        // The selector is added on first use and reused after that; the Menu/default path only
        // disables it.
        if (linkSelector == null) linkSelector = contentTemplate.gameObject.AddComponent<TMP_LinkSelector>();
        linkSelector.enabled = true;
        return linkSelector;
    }

    private void DisableLinkSelector()
    {
        TMP_LinkSelector linkSelector = contentTemplate.GetComponent<TMP_LinkSelector>();
        if (linkSelector != null) linkSelector.enabled = false;
    }

    private void OnTroubleshootingLinkPressed_FollowTheseSteps()
    {
        // Opens the fixed external troubleshooting link.
        Main.OpenUrl("https://support.google.com/chromecast/answer/2998456", Main.LinkType.External);
    }

    private void OnTroubleshootingLinkPressed_ContactSupportTeam()
    {
        Main.OpenUrl("mailto:support@studio.example?subject=RISK%20-%20Support", Main.LinkType.External);
    }

    private void OnPrivacyLinkPressed()
    {
        // Opens a mail compose with caption, subject and recipient taken from copy data and an
        // empty second argument.
        AndroidSocialGate.SendMail(Data.copy.ui_help_privacyEmailCaption.copy, string.Empty, Data.copy.ui_help_privacyEmailSubject.copy, Data.copy.ui_help_privacyEmailRecipient.copy);
    }

    private void OnContactUsLinkPressed()
    {
        Main.OpenUrl("mailto:support@studio.example?subject=RISK%20-%20Support", Main.LinkType.ExternalRalrelia); 
    }

    private void OnPrivacyFromTermsPressed()
    {
        // Set before switching pages so that back from privacy returns to terms instead of the
        // menu.
        termsLinkToPrivacy = true;
        OpenPage(HelpCenterPages.Privacy);
    }

    private void UnloadPageContent(HelpCenterPages page)
    {
        if (page >= HelpCenterPages.Menu)
        {
            // Clears the page's template text, but only once a template has been looked up by an
            // earlier load.
            if (contentTemplate != null) Get<TextMeshProUGUI>(pages[(int)page], "scroller/container/txt").text = string.Empty;
            if (pageContent != null)
            {
                for (int c = 0; c < pageContent.Count; c++)
                {
                    GameObject.Destroy(pageContent[c].gameObject);
                }
                pageContent.Clear();
            }

            if (pageScrollSelectables != null)
            {
                for (int c = 0; c < pageScrollSelectables.Count; c++)
                {
                    GameObject.Destroy(pageScrollSelectables[c]);
                }
                pageScrollSelectables.Clear();
            }
        }
    }
}
