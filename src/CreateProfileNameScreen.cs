/*
 * Lets the player pick a generated display name from pages the server reserves, then either
 * creates a new account with it or attaches it to the current one. Enter resets the four name
 * buttons and requests a page, and OnPageReturned appends each page to listNames. Each Randomise
 * runs NextName, which reveals the next entry as the bottom button and moves older buttons up,
 * using the orderedNames queue as their top-to-bottom order. Next maps the selected button's text
 * back to its listNames entry and sends that entry's IDs to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

public class CreateProfileNameScreen : BaseScreen
{
	/// <summary>
	/// Page number sent with the next reserve request; it only advances after a page arrives with
	/// results, and ResetScreen does not reset it.
	/// </summary>
	private int idxPage = 1;
	/// <summary>
	/// Index in listNames of the newest entry loaded into a button, or -1 before any is shown; it
	/// shifts down when old entries are trimmed.
	/// </summary>
	private int idxName = -1;
	/// <summary>
	/// Guards GetNames so only one reserve request is pending; the reply clears it.
	/// </summary>
	private bool fetchingNames = false;
	/// <summary>
	/// Set after the first failed or empty reply, so the request is retried once before an error is
	/// reported.
	/// </summary>
	private bool fetchFailedFirstAttempt = false;

	private int namesGeneratedCount = 0;

	private RectTransform noNameSelected;
	private TextMeshProUGUI[] txtNames;
	private DepressToggleScale[] toggleNames;
	private RectTransform[] transformNames;
	private Vector3 togglePositions;
	private RectTransform randomiseIcon;
	private RectTransform btnContaner;

	/// <summary>
	/// Visible buttons from top to bottom, one to four of them; NextName dequeues and re-enqueues
	/// them to give each one its new height.
	/// </summary>
	private Queue<RectTransform> orderedNames;

	/// <summary>
	/// Set after a name-taken error, so the first page that arrives after the reset reveals a name
	/// without the player pressing randomise.
	/// </summary>
	private bool forceShowFirstName = false;

	/// <summary>
	/// Name entries from the server, each a dictionary read through its display, firstID, lastID
	/// and versionID keys.
	/// </summary>
	private List<object> listNames = new List<object>();

	/// <summary>
	/// Chooses between naming an existing account and creating a new one, both on Next and on Back;
	/// the create profile screen sets it to false before opening this screen.
	/// </summary>
	public static bool addingNameToExistingAccount = false;
	
	private HoverButton btnRandom;

	/// <summary>
	/// Button that receives the next name ahead of time while hidden or scaling out; once all four
	/// buttons are in use it cycles 3, 0, 1, 2, 3.
	/// </summary>
	private int spareNameIndex = 3;

	public CreateProfileNameScreen() : base(eState.createProfileName, false, false) { }

    public override void Init()
    {
	    base.Init();

		this.noNameSelected = Get<RectTransform>("noneSelected");

		txtNames = new TextMeshProUGUI[4];
		txtNames[0] = Get<TextMeshProUGUI>("NameBtnContainer/btnName1/Text");
		txtNames[1] = Get<TextMeshProUGUI>("NameBtnContainer/btnName2/Text");
		txtNames[2] = Get<TextMeshProUGUI>("NameBtnContainer/btnName3/Text");
		txtNames[3] = Get<TextMeshProUGUI>("NameBtnContainer/btnName4/Text");

		toggleNames = new DepressToggleScale[4];
		toggleNames[0] = Get<DepressToggleScale>("NameBtnContainer/btnName1");
		toggleNames[1] = Get<DepressToggleScale>("NameBtnContainer/btnName2");
		toggleNames[2] = Get<DepressToggleScale>("NameBtnContainer/btnName3");
		toggleNames[3] = Get<DepressToggleScale>("NameBtnContainer/btnName4");

		transformNames = new RectTransform[4];
		transformNames[0] = Get<RectTransform>("NameBtnContainer/btnName1");
		transformNames[1] = Get<RectTransform>("NameBtnContainer/btnName2");
		transformNames[2] = Get<RectTransform>("NameBtnContainer/btnName3");
		transformNames[3] = Get<RectTransform>("NameBtnContainer/btnName4");

		randomiseIcon = Get<RectTransform>("btnRandomise/under/button/icon");

		btnContaner = Get<RectTransform>("NameBtnContainer");

		// Each toggle reports to ToggleToggled, which rereads all four toggles instead of using
		// the value it is passed.
		for(int i = 0; i < 4; i ++)
		{
			toggleNames[i].onValueChanged.AddListener(ToggleToggled);
			toggleNames[i].hover.scaleHover = 1.1f;
			toggleNames[i].hover.scalePulse = 1.3f;
		}

		btnRandom = Get<HoverButton>("btnRandomise");
		btnRandom.onClick.AddListener(Randomise);

		listNames = new List<object>();
	}

    public override void Enter()
    {
	    base.Enter();

		UIManager.overlay.title.Open(Data.copy.ui_createProfile_generateRiskName_title);

		SetBackButtonVisibility(true);
		SetNextButtonVisibility(false);

		ResetScreen();

		Data.tracking.t_Risk_Username.LogScreen(new Dimension[]{
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
		});
		
		hoverManager.SetFocus();
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
	    base.Exit(stateNext, isCloseTray);

		// Names are dropped on leaving; Enter loads fresh pages through ResetScreen.
		this.listNames.Clear();
    }

    public override void OnBackButtonPressed()
    {
	    // Abort the outstanding server call before leaving; the destination depends on whether the
	    // screen was opened from settings or from sign-up.
	    Server.AbortLastCall();

	    if(addingNameToExistingAccount)
		{
			UIManager.Goto(BaseScreen.eState.settings);
		}
		else
		{
			UIManager.Goto(BaseScreen.eState.createProfile);
		}
    }

	public override void OnNextButtonPressed()
	{
		base.OnNextButtonPressed();

		int nameIndex = -1;
		// Only the first toggle that is on counts; if it has no text, it is switched off and Next
		// is hidden instead of submitting.
		for(int i = 0; i < 4; i ++)
		{
			if(toggleNames[i].isOn)
			{
				if(string.IsNullOrEmpty(this.txtNames[i].text))
				{
					nameIndex = -1;
					toggleNames[i].isOn = false;
					this.SetNextButtonVisibility(false);
				}
				else
				{
					// The entry is found by matching display text, so the first entry with that
					// text is used.
					for(int ii = 0; ii < this.listNames.Count; ii++)
					{
						if(((Dictionary<string,object>)(this.listNames[ii]))["display"] as string == this.txtNames[i].text)
						{
							nameIndex = ii;
							break;
						}
					}
				}

				break;
			}
		}

		// nameIndex stays -1 when nothing is selected or no entry matches the text, and Next is
		// then hidden.
		if(nameIndex <= this.listNames.Count && nameIndex >= 0)
		{
			Server.AbortLastCall();

			var item = (this.listNames[nameIndex] as Dictionary<string, object>);
			UIManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);

			if (addingNameToExistingAccount)
			{
				// The entry's three IDs identify the name to the server; the callback closes the
				// spinner and either moves on or reports the error.
				RiskUser.SetRiskName(item["firstID"], item["lastID"], item["versionID"], OnNameAddedToRiskAccount);
			}
			else
			{
				RiskUser.CreateRiskAccount(item["firstID"], item["lastID"], item["versionID"], string.Empty, OnRiskAccountCreated);
			}
		}
		else
		{
			this.SetNextButtonVisibility(false);
		}
	}

	/// <summary>
	/// Hides all four buttons at zero scale, shows the placeholder, clears the names and flags, and
	/// requests a page. The queue restarts with the first button because NextName always fills that
	/// one first.
	/// </summary>
	private void ResetScreen()
	{
		for(int i = 0; i < 4; i ++)
		{
			txtNames[i].text = string.Empty;
			toggleNames[i].isOn = false;
			transformNames[i].localScale = Vector3.zero;
			toggleNames[i].gameObject.SetActive(false);
		}

		noNameSelected.localScale = Vector3.one;

		this.orderedNames = new Queue<RectTransform>();
		this.orderedNames.Enqueue(transformNames[0]);

		this.fetchingNames = false;
		this.fetchFailedFirstAttempt = false;
		this.spareNameIndex = 3;
		this.idxName = -1;

		this.listNames.Clear();

		txtNames[0].text = txtNames[1].text = txtNames[2].text = txtNames[3].text = string.Empty;
		toggleNames[0].isOn = toggleNames[1].isOn = toggleNames[2].isOn = toggleNames[3].isOn = false;

		GetNames();
	}

	private void Randomise()
	{
		// Clearing the flag lets a failed request started by this round be retried once again.
		fetchFailedFirstAttempt = false;
		NextName();
		Data.audio.sfx_UiRefreshSpinButton.Play();

		// The button is disabled for 0.15 seconds to limit how fast names cycle; OnControllerShake
		// checks the same flag.
		btnRandom.enabled = false;
		DOVirtual.DelayedCall(0.15f, () => {btnRandom.enabled = true;});
	}

	private void GetNames()
	{
		// Skipped while the screen is inactive or a request is pending, so rapid randomising
		// cannot request duplicate pages.
		if(!isActive || fetchingNames)
		{
			return;
		}

		this.fetchingNames = true;
		
		Data.serverApi.nameReserve.Call(this.OnPageReturned, this.idxPage);
	}

	private void OnPageReturned(DServerApi result, int error)
	{
		this.fetchingNames = false;

		List<object> results = null;
		// -1 means success; any other value is an error code.
		if(error == -1)
		{
			results = result.GetList("results");
		}

		// Something has gone wrong
		if(error > 0 || results == null || results.Count == 0)
		{
			// A failed or empty reply is retried once after 0.1 seconds. On the second failure, an
			// empty reply with no error shows the connection popup and resets the screen, which
			// requests again; any other code goes to HandleError.
			if(fetchFailedFirstAttempt)
			{
				fetchFailedFirstAttempt = false;

				if(error == -1)
				{
					UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_serverFailedConnectDatabase, error);
					UIManager.overlay.popup.SetLinkCallback(() => { OnSupportLinkPressed(); });
					this.ResetScreen();
					return;
				}
			}
			else
			{
				fetchFailedFirstAttempt = true;
				DOVirtual.DelayedCall(0.1f, () => {this.GetNames();});
				return;
			}
			
			this.HandleError(error);
			return;
		}

		this.idxPage++;

		// Once 45 names are held, the oldest 15 are dropped and idxName moves back by 15 so it
		// still points at the same entry; for example, idxName 32 of 45 becomes 17 of 30.
		this.listNames.AddRange(results);

		if(this.listNames.Count >= 15 * 3)
		{
			this.listNames.RemoveRange(0, 15);
			this.idxName -= 15;
		}

		// Only fires before any name is shown, which is the case after a name-taken reset.
		if(forceShowFirstName && idxName == -1)
		{
			forceShowFirstName = false;
			NextName();
		}
	}

	/// <summary>
	/// While fewer than four buttons are visible, each call activates the next one. From the fourth
	/// call on, the top button scales out and is recycled as the new bottom button, showing the
	/// name already loaded into it. With a container 300 high the block is 100, so three buttons
	/// sit at offsetMin.y plus 300, 200 and 100.
	/// </summary>
	private void NextName()
	{
		randomiseIcon.DOLocalRotate(new Vector3(0,0,720), Data.ani.nameRandomiseButton.duration, RotateMode.LocalAxisAdd).SetCurve(Data.ani.nameRandomiseButton, "rot", 0);

		// When no loaded entry remains after idxName, nothing is revealed, but the counter and
		// sound still run.
		if(this.idxName < this.listNames.Count - 1)
		{
			int idxNameNext = this.idxName + 1;

			if(idxNameNext == 0)
			{
				// Height is made positive so positions are measured upward from offsetMin.y; the
				// first button starts two blocks up.
				float blockSize = this.btnContaner.height() / 3f;
				if(blockSize < 0)
				{
					blockSize = -blockSize;
				}

				this.toggleNames[0].gameObject.SetActive(true);
				this.txtNames[0].text = (this.listNames[idxNameNext] as Dictionary<string, object>)["display"] as string;

				this.transformNames[0].localPosition = new Vector2(this.transformNames[0].localPosition.x, this.btnContaner.offsetMin.y + (blockSize * 2));
				this.transformNames[0].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration).SetCurve(Data.ani.nameButtonPopin, "scale", 0);
				this.noNameSelected.DOScale(Vector3.zero, Data.ani.nameButtonPopin.duration * 0.5f).SetCurve(Data.ani.trayClose, "fade", Data.ani.nameButtonPopin.duration * 0.25f);
			}

			if(idxNameNext == 1)
			{
				this.transformNames[1].gameObject.SetActive(true);
				this.transformNames[1].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration).SetCurve(Data.ani.nameButtonPopin, "scale", 0).SetDelay(0);
				this.orderedNames.Enqueue(transformNames[1]);

				this.txtNames[1].text = (this.listNames[idxNameNext] as Dictionary<string, object>)["display"] as string;
			}
			else if(idxNameNext == 2)
			{
				this.transformNames[2].gameObject.SetActive(true);
				this.transformNames[2].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration).SetCurve(Data.ani.nameButtonPopin, "scale", 0).SetDelay(0);
				this.orderedNames.Enqueue(transformNames[2]);

				this.txtNames[2].text = (this.listNames[idxNameNext] as Dictionary<string, object>)["display"] as string;
			}
			else if(idxNameNext == 3)
			{
				this.transformNames[3].gameObject.SetActive(true);
				this.transformNames[3].DOScale(Vector3.one, Data.ani.nameButtonPopin.duration).SetCurve(Data.ani.nameButtonPopin, "scale", 0).SetDelay(0);
				this.orderedNames.Enqueue(transformNames[3]);

				this.txtNames[3].text = (this.listNames[idxNameNext] as Dictionary<string, object>)["display"] as string;

				// The fourth button shows entry 3 itself, so the index steps on and entry 4 goes
				// to the spare button.
				idxNameNext++;
			}

			// Another page is requested once the revealed index is within 10 of the end; for
			// example, with 15 names loaded, reaching index 5 fetches more.
			if(idxNameNext >= (this.listNames.Count - 10))
			{
				this.GetNames();
			}

			// With two buttons, the older one tweens up to 2.5 blocks and the new one is placed at
			// 1.5; with three, they are set to 3, 2 and 1.
			if(this.orderedNames.Count == 2)
			{
				float blockSize = this.btnContaner.height() / 3f;
				if(blockSize < 0)
				{
					blockSize = -blockSize;
				}
				
				RectTransform a = this.orderedNames.Dequeue();
				a.DOLocalMoveY(this.btnContaner.offsetMin.y + (blockSize * 2.5f), Data.ani.nameButtonMoveUp.duration);

				RectTransform b = this.orderedNames.Dequeue();
				b.localPosition = new Vector2(b.localPosition.x, this.btnContaner.offsetMin.y + (blockSize * 1.5f));

				this.orderedNames.Enqueue(a);
				this.orderedNames.Enqueue(b);
			}
			else if(this.orderedNames.Count == 3)
			{
				float blockSize = this.btnContaner.height() / 3f;
				if(blockSize < 0)
				{
					blockSize = -blockSize;
				}

				RectTransform a = this.orderedNames.Dequeue();
				a.DOLocalMoveY(this.btnContaner.offsetMin.y + (blockSize * 3f), Data.ani.nameButtonMoveUp.duration);

				RectTransform b = this.orderedNames.Dequeue();
				b.DOLocalMoveY(this.btnContaner.offsetMin.y + (blockSize * 2f), Data.ani.nameButtonMoveUp.duration);

				RectTransform c = this.orderedNames.Dequeue();
				c.localPosition = new Vector2(c.localPosition.x, this.btnContaner.offsetMin.y + (blockSize));

				this.orderedNames.Enqueue(a);
				this.orderedNames.Enqueue(b);
				this.orderedNames.Enqueue(c);
			}
			else if(this.orderedNames.Count > 3)
			{
				float blockSize = this.btnContaner.height() / 3f;
				if(blockSize < 0)
				{
					blockSize = -blockSize;
				}

				// The top button scales out and its toggle is switched off so a hidden button
				// cannot stay selected; it goes to the back of the queue and returns as the bottom
				// button on the next call.
				RectTransform a = this.orderedNames.Dequeue();
				a.DOScaleY(0, Data.ani.nameButtonPopOut.duration).SetDelay(Data.ani.nameButtonPopOut.delay).SetCurve(Data.ani.nameButtonPopOut, "scale", 0);
				a.GetComponentInChildren<Toggle>().isOn = false;

				RectTransform b = this.orderedNames.Dequeue();
				b.DOLocalMoveY(this.btnContaner.offsetMin.y + (blockSize * 3f), Data.ani.nameButtonMoveUp.duration);

				RectTransform c = this.orderedNames.Dequeue();
				c.DOLocalMoveY(this.btnContaner.offsetMin.y + (blockSize * 2f), Data.ani.nameButtonMoveUp.duration);

				RectTransform d = this.orderedNames.Dequeue();
				d.localPosition = new Vector2(d.localPosition.x, this.btnContaner.offsetMin.y + (blockSize));
				d.DOScale(Vector3.one, Data.ani.nameButtonPopin.duration).SetCurve(Data.ani.nameButtonPopin, "scale", 0).SetDelay(0);

				// The spare becomes the index of the button just scaled out, since buttons are
				// recycled in the order 0, 1, 2, 3.
				if(this.spareNameIndex == 3)
				{
					this.spareNameIndex = 0;
				}
				else
				{
					this.spareNameIndex++;
				}

				this.orderedNames.Enqueue(b);
				this.orderedNames.Enqueue(c);
				this.orderedNames.Enqueue(d);
				this.orderedNames.Enqueue(a);
			}
			
			// idxName advances and the spare button gets that entry's text before it is shown.
			// Until all four are visible the spare is button 3, which is still hidden and gets its
			// own text when it appears.
			if(idxNameNext < this.listNames.Count)
			{
				this.idxName = idxNameNext;
				this.txtNames[this.spareNameIndex].text = (this.listNames[idxNameNext] as Dictionary<string, object>)["display"] as string;
			}
		}

		namesGeneratedCount++;
		Data.audio.sfx_UiRiskNameAppear.Play();
	}

	/// <summary>
	/// The first toggle that is on decides: empty text switches it off and hides Next, otherwise
	/// Next is shown; with none on, Next is hidden.
	/// </summary>
	private void ToggleToggled(bool on)
	{
		for(int i = 0; i < 4; i ++)
		{
			if(toggleNames[i].isOn)
			{
				if(this.txtNames[i].text == string.Empty || this.txtNames[i].text == null)
				{
					toggleNames[i].isOn = false;
					this.SetNextButtonVisibility(false);
				}
				else
				{
					this.SetNextButtonVisibility(true);
				}

				Data.audio.sfx_UiRiskNameSelect.Play();

				return;
			}
		}

		this.SetNextButtonVisibility(false);
	}

    private void OnRiskAccountCreated(DServerApi item, int error)
	{
	    UIManager.overlay.spinner.Close();

		// Callbacks treat an error of zero or above as a failure and -1 as success.
		if(error >= 0)
		{
			HandleError(error);
		}
		else
		{
			UIManager.Goto(BaseScreen.eState.createProfileAvatar);
		}
	}

	private void OnNameAddedToRiskAccount(DServerApi item, int error)
	{
		UIManager.overlay.spinner.Close();

		if(error >= 0)
		{
			HandleError(error);
		}
		else
		{
			UIManager.Goto(BaseScreen.eState.settings);
		}
	}

    /// <summary>
    /// A name-taken code shows a popup and resets the screen with forceShowFirstName set, so a
    /// fresh name appears as soon as the next page arrives. Code 21 logs out and, if that succeeds,
    /// requests names again.
    /// </summary>
    public override void HandleError(int errorCode)
    {
	    //Invalid credentials / Not logged in
		if(errorCode == 401)
		{
		    UIManager.Goto(BaseScreen.eState.settings);
		    return;
		}
		//Name in use
		else if(errorCode == 100 || errorCode == 104 || errorCode == 107)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.ui_createProfile_nameTakenError, errorCode);
			forceShowFirstName = true;
			ResetScreen();
		}
		else if(errorCode == 400 || errorCode == 105)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.ui_createProfile_tooManyAttemptsError, errorCode);
		}
		//Incorect password or internal error
		else if(errorCode == 21)
		{
			RiskUser.Logout(OnLogoutReturned);
		}
		else
		{
			base.HandleError(errorCode);
		}
    }

	private void OnLogoutReturned(DServerApi item, int error)
	{
		if(error >= 0)
		{
			HandleError(error);
		}
		else
		{
			GetNames();
		}
	}

	/// <summary>
	/// Shaking is ignored during the 0.15 second cooldown set by Randomise.
	/// </summary>
	public override void OnControllerShake()
	{
		if(btnRandom.enabled)
		{
			Randomise();
		}
	}
}
