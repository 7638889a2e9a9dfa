/*
 * Shows a help screen with a menu page and four scrolling text pages, each page a GameObject in
 * the serialized pages array indexed by the enum value. OpenPage activates one page, resets its
 * scroll position, and starts the LoadPageContent coroutine. That coroutine fills the page's text
 * with copy, cloning the text object once per "<split>" chunk, and spaces invisible hover
 * selectables down long pages so controller focus can step through them. OpenScreenAtPage records
 * a starting page before navigating here; Enter opens that page and Exit resets it to the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HelpCenterScreen : BaseScreen
{
  /// <summary>
  /// Each value is also an index into pages, so the array order in the inspector must match:
  /// element 0 is the menu and element 4 is contact.
  /// </summary>
  public enum HelpCenterPages
  {
      Menu = 0,
      Troubleshooting = 1,
      Privacy = 2,
      Terms = 3,
      Contact = 4,
  }

  /// <summary>
  /// Set on every Enter; LoadPageContent uses its size to decide whether a page needs scroll
  /// selectables and where to place them.
  /// </summary>
  private RectTransform screenRect;

  /// <summary>
  /// The page's first "txt" object, which receives the first copy chunk; its clones for later
  /// chunks are kept in pageContent so they can be destroyed on reload.
  /// </summary>
  private TMPro.TextMeshProUGUI contentTemplate;
  private List<TMPro.TextMeshProUGUI> pageContent;

  private GameObject selectableTemplate;
  private List<GameObject> pageScrollSelectables;

  private HelpCenterPages currentPage;
  /// <summary>
  /// The page Enter opens; it is reset to Menu on Exit so a plain navigation here starts at the
  /// menu.
  /// </summary>
  private HelpCenterPages openScreenAtPage;
  private ScrollRect currentScrollRect;
  /// <summary>
  /// True while the privacy page was reached from the terms page's link, so back returns to terms
  /// instead of the menu.
  /// </summary>
  private bool termsLinkToPrivacy;

  private RectTransform fuckingEsrbSticker;

  /// <summary>
  /// Delimiter inside help copy that marks where a new text object starts.
  /// </summary>
  private static string[] split = new string[] {
    "<split>"
  };

  public HelpCenterScreen()
    : base(BaseScreen.eState.helpCenter, false, false)
  {
  }

  #region Unity

  [SerializeField]
  private GameObject[] pages;

  public override void Init()
  {
    base.Init();

    // The template stays inactive; each clone made from it is activated individually.
    selectableTemplate = Get<Transform>("SelectionTemplate").gameObject;
    selectableTemplate.SetActive(false);

    Get<Button>("bkgMain/txtTroubleshooting").onClick.AddListener(delegate()
    {
      OpenPage(HelpCenterPages.Troubleshooting);
      Data.tracking.t_Help_Center_Troubleshooting.LogScreen(
      Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
      Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
    });

    Get<Button>("bkgMain/txtPrivacy").onClick.AddListener(delegate()
    {
      OpenPage(HelpCenterPages.Privacy);
      Data.tracking.t_Help_Center_Privacy_Policy.LogScreen(
      Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
      Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
    });

    Get<Button>("bkgMain/txtTerms").onClick.AddListener(delegate()
    {
      OpenPage(HelpCenterPages.Terms);
      Data.tracking.t_Help_Center_Terms_Of_Use.LogScreen(
      Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
      Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
    });

    Get<Button>("bkgMain/txtContact").onClick.AddListener(delegate()
    {
      OpenPage(HelpCenterPages.Contact);
    });

    fuckingEsrbSticker = Get<RectTransform>("bkgPrivacy/scroller/container/esrbRating");
  }

  #endregion Unity

  public override void Enter()
  {
    base.Enter();

    screenRect = GetComponent<RectTransform>();

    SetBackButtonVisibility(true);
    SetNextButtonVisibility(false);
    UIManager.overlay.cast.SetVisible(false);

    // The title is only opened when the screen starts at the menu.
    if (openScreenAtPage == HelpCenterPages.Menu)
    {
      UIManager.overlay.title.Open(Data.copy.Ui_settings_btnHelp);
    }

    OpenPage(openScreenAtPage);

    Data.tracking.t_Help_Center.LogScreen(
    Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
    Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));

    // Resets the rating sticker under the privacy page to a fixed position on every entry.
    fuckingEsrbSticker.anchoredPosition = new Vector2(-150, -100);

    // Focus starts on the troubleshooting button; when a page is opened, LoadPageContent moves
    // focus a few frames later.
    hoverManager.SetFocus(Get<Button>("bkgMain/txtTroubleshooting").gameObject.GetComponent<HoverButton>());
  }

  public override void Exit(BaseScreen.eState stateNext, bool isCloseTray)
  {
    base.Exit(stateNext, isCloseTray);

    openScreenAtPage = HelpCenterPages.Menu;
  }

  protected override void Update()
  {
    base.Update();

    // Each frame the vertical axis value is added to the scroll velocity, so holding the stick
    // accumulates speed, e.g. an axis of 1 for 10 frames adds 10 units per second.
    if (currentPage != HelpCenterPages.Menu && Input.GetAxis("Vertical") != 0)
    {
      currentScrollRect.velocity += new Vector2(0, Input.GetAxis("Vertical"));
    }
  }

  public override void OnBackButtonPressed()
  {
    Data.audio.sfx_UiBackButton.Play();

    // Checked first so a privacy page opened from terms always returns to terms, even when the
    // screen was entered directly at a page.
    if (termsLinkToPrivacy)
    {
      termsLinkToPrivacy = false;
      OpenPage(HelpCenterPages.Terms);
    }
    else if (openScreenAtPage == HelpCenterPages.Menu && currentPage != HelpCenterPages.Menu)
    {
      // Only when the screen was entered at the menu; a screen opened directly at a page leaves
      // through the base handler instead of showing the menu.
      OpenPage(HelpCenterPages.Menu);
    }
    else
    {
      base.OnBackButtonPressed();
    }
  }

  public override void AndroidBackButton()
  {
    OnBackButtonPressed();
  }

  private void OpenPage(HelpCenterPages page)
  {
    currentPage = page;

    // Activates exactly the page whose index equals the enum value and deactivates every other
    // page.
    for (int i = 0; i < pages.Length; i++)
    {
      pages[i].SetActive((int)page == i);
    }

    if (page != HelpCenterPages.Menu)
    {
      ScrollRect scrollRect = pages[(int)page].GetComponentInChildren<ScrollRect>();
      scrollRect.velocity = Vector2.zero;
      // Moving the scroll rect's first child to zero returns the content to its top before the new
      // copy loads.
      scrollRect.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
      currentScrollRect = scrollRect;

      hoverManager.AddAutoScroll(currentScrollRect);

      // A coroutine is needed because text sizing only settles after layout frames.
      StartCoroutine(LoadPageContent(page));
    }
    else
    {
      currentScrollRect = null;
    }
  }

  public void OpenScreenAtPage(HelpCenterPages page)
  {
    this.openScreenAtPage = page;

    // The page must be stored before navigating, because Enter reads it.
    UIManager.Goto(BaseScreen.eState.helpCenter);
  }

  private IEnumerator LoadPageContent(HelpCenterPages page)
  {
    if (pageContent == null)
    {
      pageContent = new List<TMPro.TextMeshProUGUI>();
    }

    // Clears the template text and destroys clones and selectables left by the previous page load
    // before rebuilding.
    UnloadPageContent(page);

    contentTemplate = BaseCore.Get<TMPro.TextMeshProUGUI>(pages[(int)page], "scroller/container/txt");
    // Container layout is on while the chunks are added so they stack, and is turned off again
    // after sizing so the result stays fixed.
    contentTemplate.rectTransform.parent.GetComponent<ContentSizeFitter>().enabled = true;
    contentTemplate.rectTransform.parent.GetComponent<VerticalLayoutGroup>().enabled = true;

    string copy = null;
    switch (page)
    {
      case HelpCenterPages.Troubleshooting:
        // Link indexes follow their order in the copy: troubleshooting binds two links, 0 and 1,
        // and every other page binds only link 0.
        SetupLinkSelector().SetLinkPressedAction(OnTroubleshootingLinkPressed_FollowTheseSteps, 0);
        SetupLinkSelector().SetLinkPressedAction(OnTroubleshootingLinkPressed_ContactSupportTeam, 1);
        copy = Data.help.ui_help_troubleshooting.copy;
        copy += Data.help.ui_help_troubleshooting_chromecast.copy;
        Data.tracking.t_Help_Center_View_Support.LogScreen(
        Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
        Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
        break;

      case HelpCenterPages.Privacy:
        SetupLinkSelector().SetLinkPressedAction(OnPrivacyLinkPressed, 0);
        copy = Data.help.ui_help_privacyPolicy.copy;

        Data.achievements.a_clickPrivacyPolicy.IncrementAchievement(1);

        Data.tracking.t_Privacy_Policy.LogScreen(
        Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
        Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
        break;

      case HelpCenterPages.Terms:
        SetupLinkSelector().SetLinkPressedAction(OnPrivacyFromTermsPressed, 0);
        copy = Data.help.ui_help_terms.copy;

        Data.tracking.t_Terms_of_Use.LogScreen(
        Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
        Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));
        break;

      case HelpCenterPages.Contact:
        SetupLinkSelector().SetLinkPressedAction(OnContactUsLinkPressed, 0);
        copy = Data.help.ui_help_contact.copy;
        break;

      // Not reached from OpenPage, which only starts this coroutine for pages other than Menu.
      default:
        DisableLinkSelector();
        copy = "ERROR";
        break;
    }

    // With StringSplitOptions.None, "a<split>b" gives ["a","b"], copy without the delimiter gives
    // one chunk, and empty chunks are kept.
    string[] copySplit = copy.Split(split, StringSplitOptions.None);

    for (int i = 0; i < copySplit.Length; i++)
    {
      ContentSizeFitter fitter;

      // Chunk 0 reuses the template; chunk i is stored at pageContent[i - 1] because the template
      // is not in the list.
      if (i == 0)
      {
        contentTemplate.text = copySplit[i];
        fitter = contentTemplate.GetComponent<ContentSizeFitter>();
      }
      else
      {
        pageContent.Add(Instantiate(contentTemplate));
        // Local position, rotation and scale are reset after parenting so each clone lays out like
        // the template.
        pageContent[i - 1].transform.SetParent(contentTemplate.transform.parent);
        pageContent[i - 1].transform.localPosition = Vector3.zero;
        pageContent[i - 1].transform.localRotation = Quaternion.identity;
        pageContent[i - 1].transform.localScale = Vector3.one;

        pageContent[i - 1].text = copySplit[i];
        fitter = pageContent[i - 1].GetComponent<ContentSizeFitter>();
      }

      // The fitter sizes the text during one frame and is then disabled so later layout passes
      // leave that size alone.
      fitter.enabled = true;

      yield return 0;

      fitter.enabled = false;
    }

    // Extra frames let the container finish its layout before it is frozen and before its height
    // is read.
    yield return 0;

    contentTemplate.rectTransform.parent.GetComponent<ContentSizeFitter>().enabled = false;
    contentTemplate.rectTransform.parent.GetComponent<VerticalLayoutGroup>().enabled = false;

    yield return 0;

    if (pageScrollSelectables == null)
    {
      pageScrollSelectables = new List<GameObject>();
    }

    // Only content taller than the screen gets hover selectables; shorter pages focus the back
    // button.
    if (currentScrollRect.content.rect.height > this.screenRect.rect.height)
    {
      // Example with a screen height of 1000 and content height of 2000: selectables go at 500 and
      // 1400, and the loop stops at 2300 because the limit is 2000 + 250 = 2250.
      float scrollStack = this.screenRect.rect.height * 0.5f;
      int idx = 0;

      while (scrollStack < currentScrollRect.content.rect.height + this.screenRect.rect.height * 0.25f)
      {
        pageScrollSelectables.Add(Instantiate(selectableTemplate));
        pageScrollSelectables[idx].SetActive(true);
        pageScrollSelectables[idx].transform.SetParent(contentTemplate.transform.parent);
        pageScrollSelectables[idx].transform.localRotation = Quaternion.identity;
        pageScrollSelectables[idx].transform.localScale = Vector3.one;
        // Each selectable sits at half the screen width and at the negative stack offset, because
        // content runs downward.
        pageScrollSelectables[idx].transform.localPosition = new Vector3(this.screenRect.rect.width * 0.5f, -scrollStack, 0);
        idx++;

        scrollStack += this.screenRect.rect.height * 0.9f;
      }

      hoverManager.SetFocus(pageScrollSelectables[0].GetComponent<InvisibleHoverSelectable>());
    }
    else
    {
      hoverManager.SetFocus(UIManager.overlay.BtnBack);
    }
  }

  /// <summary>
  /// Reuses the template's LinkSelector or adds one, and re-enables it because DisableLinkSelector
  /// may have turned it off.
  /// </summary>
  private LinkSelector SetupLinkSelector()
  {
    LinkSelector selector = contentTemplate.GetComponent<LinkSelector>();
    if (selector == null)
    {
      selector = contentTemplate.gameObject.AddComponent<LinkSelector>();
    }

    selector.enabled = true;

    return selector;
  }

  private void DisableLinkSelector()
  {
    LinkSelector selector = contentTemplate.GetComponent<LinkSelector>();
    if (selector != null)
    {
      selector.enabled = false;
    }
  }

  private void OnTroubleshootingLinkPressed_FollowTheseSteps()
  {
    Main.OpenUrl("https://support.google.com/chromecast/answer/2998456", Main.LinkType.External);
  }

  private void OnTroubleshootingLinkPressed_ContactSupportTeam()
  {
    Main.OpenUrl("mailto:support@studio.example?subject=RISK%20-%20CALVAVEX%20Support", Main.LinkType.External);
  }

  private void OnPrivacyLinkPressed()
  {
    // Builds the mail from copy entries for caption, subject and recipient, with an empty second
    // argument.
    AndroidSocialGate.SendMail(Data.copy.ui_help_privacyEmailCaption.copy, string.Empty, Data.copy.ui_help_privacyEmailSubject.copy, Data.copy.ui_help_privacyEmailRecipient.copy);
  }

  private void OnContactUsLinkPressed()
  {
    Main.OpenUrl("http://helpdesk.example/support/tickets/new", Main.LinkType.ExternalRalrelia);
  }

  private void OnPrivacyFromTermsPressed()
  {
    // The flag is set before opening privacy so the back button can return to terms.
    termsLinkToPrivacy = true;
    OpenPage(HelpCenterPages.Privacy);
  }

  /// <summary>
  /// Clears the given page's text and destroys every clone and selectable from the previous load,
  /// leaving both lists empty for reuse.
  /// </summary>
  private void UnloadPageContent(HelpCenterPages page)
  {
    if (page >= HelpCenterPages.Menu)
    {
      if (contentTemplate != null)
      {
        BaseCore.Get<TMPro.TextMeshProUGUI>(pages[(int)page], "scroller/container/txt").text = string.Empty;
      }

      if (pageContent != null)
      {
        for (int i = 0; i < pageContent.Count; i++)
        {
          Destroy(pageContent[i].gameObject);
        }
        pageContent.Clear();
      }

      if (pageScrollSelectables != null)
      {
        for (int i = 0; i < pageScrollSelectables.Count; i++)
        {
          Destroy(pageScrollSelectables[i]);
        }
        pageScrollSelectables.Clear();
      }
    }
  }
}
