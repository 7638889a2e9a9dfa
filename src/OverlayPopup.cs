/*
 * Shows a toast-style panel that slides in with a DOTween animation, with a title and body split
 * from translated copy, optional OK/Cancel/Skip buttons and optional content panels. Init must run
 * first, since it finds every child object and registers the content panels. Open stores the type
 * and the caller's callback, styles and sizes the panel, and may start an auto-close coroutine.
 * Close, the button handlers and that coroutine share _isOpen, isTransitioning, lastTween and
 * lastCaroutine, so a new Open can cut off a pending close or timeout. The callback gets confirm,
 * reject or timeout after Close has begun.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Manages the toast notification that slides up from the bottom of the screen. Simlpy call Open/Close to control behavior.
/// </summary>
public class OverlayPopup : BaseModule
{
	
	RectTransform rt;
	Image imgBkg;
	TextMeshProUGUI txtBody;
	TextMeshProUGUI txtTitle;
	RectTransform rtButtons;
	DepressButton btnOk;
	DepressButton btnCancel;
	Button btnSkip;

	public Action<bool> onPopupOpen;

	Action<eResponse> onButtonClick;

	// helpers
	Tweener lastTween;
	IEnumerator lastCaroutine;
	bool _isOpen;
	bool isTransitioning;
	eType currentType;
	

	public PopupContentNoCastDevices content_noCastDevices;
	public PopupContentCastDevices content_castDevices;
	public PopupContentCastConnected content_castConnected;
	public PopupContentFriendsMessage content_friendsMessage;

	/// <summary>
	/// Maps each content kind to its panel. SetupContent fills it during Init, and GetContent turns
	/// on one entry and turns off the rest.
	/// </summary>
	Dictionary<PopupContent.eContent, PopupContent> dictionaryContents = new Dictionary<PopupContent.eContent, PopupContent>();
	
	public enum eResponse
	{
		confirm,	// Clicked on OK
		reject,		// Clicked on CANCEL/NO
		timeout		// Popup closed itself due to time out (and also when SKIP button is pressed)
	}

	/// <summary>
	/// Declaration order matters: Open compares types numerically, so attention ranks lowest and
	/// info highest.
	/// </summary>
	public enum eType
	{
		attention,
		error,
		info
	}

	#region Setup
	
	public eType CurrentType { get { return currentType; } }

	public string CopyID { get { return copyID; } }


	public override void Init()
	{
		rt = (RectTransform)go.transform;
		rtButtons = (RectTransform)go.transform.Find ("groupButtons");
		btnOk = Get<DepressButton>(go, "groupButtons/btnOk");
		btnCancel = Get<DepressButton>(go, "groupButtons/btnNo");

		btnOk.hover.canTriggerAutoscroll = false;
		btnCancel.hover.canTriggerAutoscroll = false;
		
		btnOk.hover.scaleHover = 1.4f;
		btnCancel.hover.scaleHover = 1.4f;
		
		btnOk.hover.scalePulse = 3;
		btnCancel.hover.scalePulse = 3;
		
		btnSkip = Get<Button>(go, "btnSkip");
		txtTitle = Get<TextMeshProUGUI>(go, "txtTitle");
		txtBody = Get<TextMeshProUGUI>(go, "txtBody");
		imgBkg = Get<Image>(go, "bkg");


		btnOk.onClick.AddListener(OnClickOk);
		btnCancel.onClick.AddListener(OnClickCancel);
		btnSkip.onClick.AddListener(OnClickSkip);

		// Content panels are found by child name under go, so these names must match the prefab
		// hierarchy.
		go.SetActive(false);
		content_noCastDevices = SetupContent <PopupContentNoCastDevices>(PopupContent.eContent.noCastDevices, "contentNoCastDevices");
		content_castDevices = SetupContent<PopupContentCastDevices> (PopupContent.eContent.castDevices, "contentCastDevices");
		content_castConnected = SetupContent<PopupContentCastConnected>(PopupContent.eContent.castConnected, "contentCastConnected");
		content_friendsMessage = SetupContent <PopupContentFriendsMessage>(PopupContent.eContent.friendMessage, "contentFriends");

		// No none entry is registered, so this hides every content panel and calls OnClose on any
		// that were active.
		GetContent(PopupContent.eContent.none);

		// The friends panel has its own buttons, wired to the same handlers so its responses reach
		// the same callback.
		content_friendsMessage.btnOk.onClick.AddListener(OnClickOk);
		content_friendsMessage.btnNo.onClick.AddListener(OnClickCancel);
		content_friendsMessage.btnSkip.onClick.AddListener(OnClickSkip);


	}
	
	public void Open(eType type, DTranslation copy, params object [] arguments)
	{
		Open(type, false, false, null, copy, arguments);
	}

	/// <summary>
	/// Shows only the OK button and routes its response to the given callback.
	/// </summary>
	public void Open(eType type, Action<eResponse> OnClickOk, DTranslation copy, params object [] arguments)
	{
		Open(type, true, false, OnClickOk, copy, arguments);
	}
	
	public void Open(eType type, bool showButtonOk, bool showButtonCancel, Action<eResponse> onClick, DTranslation copy, params object [] arguments)
	{
		Open(type, showButtonOk, showButtonCancel, onClick, PopupContent.eContent.none, copy, arguments);
	}

	string copyID;
	public void Open(eType type, bool showButtonOk, bool showButtonCancel, Action<eResponse> onClick, PopupContent.eContent contentType, DTranslation copy, params object [] arguments)
	{
		// While a popup is open, a new one replaces it only if its type is equal or lower. For
		// example, an attention (0) replaces an open error (1), whose callback first gets timeout.
		// An info (2) arriving over an error is dropped.
		if (_isOpen)
		{
			if (type <= currentType)
			{
				// Send event here as we override teh popup callback
				if (onButtonClick != null) onButtonClick(eResponse.timeout);
			} else
			{
				Debug.Log("Popup supressed!. Type = " + Enum.GetName(typeof(eType), type) + ". copy = "+copy.copy);
				return;
			}
		}

		// Stop closing. Also stops the last caroutine and the last fade tween
		if (lastCaroutine != null)
			UIManager.instance.StopCoroutine(lastCaroutine);
		// Complete runs a pending close tween's OnComplete at once, which deactivates go and
		// raises onPopupOpen(false). That is why go is reactivated below. Stopping the coroutine
		// keeps an old auto-close from closing this popup.
		if (lastTween != null)
			lastTween.Complete();

		// Block Hover Manager access while Popup is open
		if (UIManager.current != null) 
		if (UIManager.current.hoverManager != null)	UIManager.current.hoverManager.EnableFreeze("popup");

		currentType = type;
		_isOpen = true;
		isTransitioning = true;
		go.SetActive(true);
		onButtonClick = onClick;

		if (contentType == PopupContent.eContent.friendMessage) 
		{
			txtTitle.enabled = false;
			txtBody.enabled = false;
		}
		else
		{
			txtTitle.enabled = true;
			txtBody.enabled = true;

			// The first line becomes the title and everything after the first newline becomes the
			// body. For "Saved\nA\nB" the title is "Saved" and the body starts at index 6, giving
			// "A\nB".
			string full = copy.Vars(arguments);
			string[] split = full.Split('\n');
			txtTitle.text = split[0];
			if (split.Length > 1)
				txtBody.text = full.Substring(split[0].Length + 1, full.Length - split[0].Length - 1);
			else
				txtBody.text = string.Empty;

		}

		SetStyle(type);
		SetLayout(type, showButtonOk, showButtonCancel, contentType);

		// Skip appears only when there is no OK or Cancel button, no friends panel, and no
		// link-styled text in the body.
		bool showSkip = contentType != PopupContent.eContent.friendMessage && !showButtonOk && !showButtonCancel && !txtBody.text.Contains("<style=Link>");
		btnSkip.gameObject.SetActive(showSkip);
		

		// Kept for the CopyID property so callers can read which copy is showing.
		copyID = copy.id;

		Data.tracking.t_Popup.LogEvent("Popup", "Show", currentType.ToString() + ": " + txtTitle.text, null, null);

		// Set focus
		if (contentType == PopupContent.eContent.friendMessage && content_friendsMessage.btnOk.gameObject.activeInHierarchy)
			UIManager.current.hoverManager.SetFocus(content_friendsMessage.btnOk, false);
		else if (btnSkip.gameObject.activeInHierarchy)
			UIManager.current.hoverManager.SetFocus(btnSkip, false);
		else if (btnOk.gameObject.activeInHierarchy)
			UIManager.current.hoverManager.SetFocus(btnOk, false);


		// Blocker only for attention popups, info and error are displayed on top, maskless
		if (type == eType.attention)
		if (showButtonOk || showButtonCancel)
		{
			// Only attention popups that have buttons dim the screen behind them.
			UIManager.overlay.FadeScreen(true, Data.ani.popupIn.duration);
		}

		// Slides up to y = -height + 50, using the height SetLayout just set. For example, a
		// height of 300 gives y = -250. The button handlers ignore clicks until OnComplete clears
		// isTransitioning.
		lastTween = DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, Vector2.up * (-rt.sizeDelta.y + 50), Data.ani.popupIn.duration).OnComplete(()=>
		{
			isTransitioning = false;
		})
		.SetCurve(Data.ani.popupIn, "y");



		// Info popups auto-close even when they have buttons. The default is 3 s. Errors use 1.25
		// s plus 0.035 s per body character, so a 100-character body stays 4.75 s. Friends
		// messages stay 6 s.
		if (type == eType.info || (!showButtonOk && !showButtonCancel))
		{
			float timeToClose = 3f;

			if (type == eType.error)
				timeToClose = 1.25f + (0.035f * (float)txtBody.text.Length); // Base + per character
			else if (contentType == PopupContent.eContent.friendMessage)
				timeToClose = 6;


			lastCaroutine = IAutoClose(timeToClose); 
			UIManager.instance.StartCoroutine(lastCaroutine);
		}


		if (onPopupOpen != null)
			onPopupOpen(true);
    }
	
	public override void Update()
	{
		base.Update();
		// Each frame, if no visible OK, Skip or Cancel button has focus, the first visible one in
		// that order is focused. The loop returns as soon as it finds a focused visible button.
		if (isOpen)
		{
			// Auto select at least one button when needed
			List<Selectable> dialogButtons = new List<Selectable> ();

			Selectable[] diaBtns = new Selectable[]
			{
				btnOk,
				btnSkip,
				btnCancel
			};

			foreach (Selectable bt in diaBtns)
			{
				if (bt.gameObject.activeInHierarchy)
				{
					// There's already a selected button. Don't try to select
					if (HoverManager.IsFocused(bt))
						return;

					dialogButtons.Add (bt);
				}
			}

			if (dialogButtons.Count > 0)
				UIManager.current.hoverManager.SetFocus (dialogButtons[0], true);
		}
	}

	/// <summary>
	/// Close does not invoke onButtonClick. Each caller sends its own response after calling it.
	/// </summary>
	public void Close()
	{
		_isOpen = false;
		isTransitioning = true;

		if (lastCaroutine != null)
			UIManager.instance.StopCoroutine(lastCaroutine);

		UIManager.overlay.FadeScreen(false, Data.ani.popupIn.duration);
		// Slides back to the origin, then deactivates the panel and raises onPopupOpen(false) once
		// the motion ends.
		lastTween = DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, Vector2.zero, Data.ani.popupOut.duration)
			.SetCurve(Data.ani.popupOut, "y")
			.OnComplete(()=>
		{
			go.SetActive(false);
			isTransitioning = false;

			if (onPopupOpen != null)
				onPopupOpen(false);

		});


		// Error popups play no closing sound.
		if (currentType == eType.error)
		{ }
		else if (currentType == eType.attention)
			Data.audio.sfx_UiYellowPanelDisappear.Play();

		else if (currentType == eType.info)
			Data.audio.sfx_UiWhitePanelDisappear.Play();


	}


	/// <summary>
	/// Checks if the toast is currently open and displaying a message
	/// </summary>
	public bool isOpen
	{
		get
		{
			// This is false during the closing slide: _isOpen is already cleared even though go is
			// still active.
			return go.activeSelf && _isOpen;
		}

	}


	IEnumerator IAutoClose(float t)
	{

		yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(t));

		// Cleared before Close, because otherwise Close would stop this very coroutine and the
		// timeout callback below would never run.
		lastCaroutine = null;
		Close ();

		if (onButtonClick != null)
			onButtonClick(eResponse.timeout);

	}

	/// <summary>
	/// Replaces only the body, using the same first-newline split as Open. The title and panel
	/// height stay as they were.
	/// </summary>
	public void UpdateCopy(DTranslation copy, params object [] arguments)
	{
		string full = copy.Vars(arguments);
		string[] split = copy.Vars(arguments).Split('\n');
		if (split.Length > 1)
			txtBody.text = full.Substring(split[0].Length + 1, full.Length - split[0].Length - 1);
		else
			txtBody.text = string.Empty;
	}

	

	#endregion

	#region Events

	void OnClickOk()
	{
		// Clicks during the slide in or out are ignored.
		if (isTransitioning)
		{
			return;
		}
		
		Data.audio.sfx_UiYellowYes.Play();

		Data.tracking.t_Popup.LogEvent("Popup", "Button", "OK : " + currentType.ToString() + ": " + txtTitle.text, null, null);

		// Close runs before the callback, so a callback that opens another popup sees _isOpen
		// false. It is neither suppressed nor sent a timeout.
		Close();

		if (onButtonClick != null)
			onButtonClick(eResponse.confirm);
	}

	void OnClickCancel()
	{
		if (isTransitioning)
		{
			return;
		}
		
		Data.audio.sfx_UiYellowNo.Play();

		Data.tracking.t_Popup.LogEvent("Popup", "Button", "Cancel : " + currentType.ToString() + ": " + txtTitle.text, null, null);

		Close();
		
		if (onButtonClick != null)
			onButtonClick(eResponse.reject);
	}

	public void OnClickSkip()
	{
		if (isTransitioning)
		{
			return;
		}
		Close();

		Data.tracking.t_Popup.LogEvent("Popup", "Button", "Skip : " + currentType.ToString() + ": " + txtTitle.text, null, null);

		// Skip reports timeout, the same response as an auto-close.
		if (onButtonClick != null)
			onButtonClick(eResponse.timeout);
	}
	

	/// <summary>
	/// Pass a custom callback to be triggered when the text body link tag is clicked.Should only be called once per instatiation. It will enable link selector if needs to be enabled
	/// </summary>
	public void SetLinkCallback(Action callback, int linkIndex = 0)
	{
		// Reuses the body's LinkSelector if present, otherwise adds one.
		LinkSelector ls = txtBody.GetComponent<LinkSelector>();
		if (ls == null)
			ls = txtBody.gameObject.AddComponent<LinkSelector>();

		ls.enabled = true;
		ls.SetLinkPressedAction(callback, linkIndex);

	}


	/// <summary>
	/// Stops later clicks, skips and timeouts from reaching the stored callback until the next Open
	/// sets a new one.
	/// </summary>
	public void ClearButtonCallback()
	{
		onButtonClick = null;
	}

	#endregion

	#region Helpers

	// Also shows/hides buttons
	void SetLayout(eType type, bool showButtonOk, bool showButtonCancel)
	{
		SetLayout(type, showButtonOk, showButtonCancel, PopupContent.eContent.none);
	}

	void SetLayout(eType type, bool showButtonOk, bool showButtonCancel, PopupContent.eContent contentType)
	{
		// Forces a canvas layout pass so the sizeDelta values read below are current.
		Canvas.ForceUpdateCanvases();

		btnOk.gameObject.SetActive(showButtonOk);
		btnCancel.gameObject.SetActive(showButtonCancel);
		rtButtons.gameObject.SetActive(showButtonOk || showButtonCancel);

		// With no buttons shown, 40 units of extra bottom space take their place.
		float ySpace = rtButtons.gameObject.activeSelf ? 0 : 40;

		float h = 0;
		// Friends messages stack only their own panel, since Open hides the title and body for
		// them.
		if (contentType == PopupContent.eContent.friendMessage)
		{
			h = ArrangeSequence(true, 50, 0, 
				GetContent(PopupContent.eContent.friendMessage).rectTransform);
		} 
		else
		if (contentType != PopupContent.eContent.none)
		{
			Debug.Log("Add content: " + contentType.ToString());
			h = 
				ArrangeSequence(true, 50, ySpace, txtTitle.rectTransform, txtBody.rectTransform, GetContent(contentType).rectTransform, rtButtons);
		}
		else
		{
			GetContent(PopupContent.eContent.none);
			// Vertical
			h = 
				ArrangeSequence(true, 50, ySpace, txtTitle.rectTransform, txtBody.rectTransform, rtButtons);
		}

		
		// Only the height changes. Open's slide target depends on it.
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, h);
		
	}

	void SetStyle(eType type)
	{
		if (type == eType.attention)
		{
			imgBkg.sprite = Assets.Get<Sprite>("panel_toaster_alert");
		} else if (type == eType.error)
		{
			imgBkg.sprite = Assets.Get<Sprite>("panel_toaster_error");
		} else if (type == eType.info)
		{
			imgBkg.sprite = Assets.Get<Sprite>("panel_toaster_notification");
		}

		// setup a current style
		if (type == eType.attention)
		{
			txtTitle.color = UiColors.FontWhite;
			txtTitle.outlineWidth = 0.5f;
			txtTitle.fontSizeMax = 80;
			txtTitle.fontSizeMin = 40;
			
			txtBody.color = UiColors.FontAlertBrown;

			
			txtTitle.rectTransform.sizeDelta = new Vector2 (txtTitle.rectTransform.sizeDelta.x, 150);

		} else
		{

			Color c = type == eType.info ? UiColors.FontInfoBrown : UiColors.FontErrorRed;

			txtTitle.color = c;
			txtTitle.outlineWidth = 0f;
			txtTitle.fontSizeMax = 60;
			txtTitle.fontSizeMin = 44;
			txtBody.color = c;


			txtTitle.rectTransform.sizeDelta = new Vector2 (txtTitle.rectTransform.sizeDelta.x, 100);
		}
	}
	
	/// <summary>
	/// Stacks the active elements from addSizeStart, placing each at -x. Vertical mode then
	/// advances by height + 25; horizontal mode advances by width with no gap. Inactive elements
	/// are skipped. For example, with start 50, a 150 title, a 200 body, buttons off and end 40:
	/// the title goes to -50, the body to -225, and the result is 490, capped at UIManager.height.
	/// </summary>
	float ArrangeSequence(bool isVertical, float addSizeStart, float addSizeEnd, params RectTransform[] elements)
	{
		float x = addSizeStart;
		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i].gameObject.activeSelf)
			{
				if (isVertical)
				{
					elements[i].anchoredPosition = Vector2.up * -x;
					x += elements[i].sizeDelta.y + 25;
				}
				else
				{
					elements[i].anchoredPosition = Vector2.right * -x;
					x += elements[i].sizeDelta.x;
				}
			}
		}
		
		return Mathf.Min(UIManager.height, x + addSizeEnd);
	}




	/// <summary>
	/// Builds the content object with new(), binds it to the named child and initialises it.
	/// Registering the same kind twice throws from Dictionary.Add.
	/// </summary>
	T SetupContent <T>(PopupContent.eContent contentType, string transformName) where T : PopupContent, new()
	{
		T c = new T();
		c.gameObject = go.transform.Find(transformName).gameObject;
		c.Init();
		dictionaryContents.Add(contentType, c);
		return c;
	}

	/// <summary>
	/// Calls OnOpen on the match even if it was already active. OnClose runs only for panels that
	/// were active. Returns null for unregistered kinds such as none.
	/// </summary>
	PopupContent GetContent (PopupContent.eContent contentType)
	{
		foreach(KeyValuePair< PopupContent.eContent, PopupContent> entry in dictionaryContents)
		{
			if (entry.Key== contentType)
			{
				entry.Value.gameObject.SetActive(true);
				entry.Value.OnOpen();
			}
			else
			{
				if (entry.Value.gameObject.activeSelf)
				{
					// Call once Close
					entry.Value.OnClose();
				}
				
				entry.Value.gameObject.SetActive(false);
			}
		}
		
		if (dictionaryContents.ContainsKey(contentType))
			return dictionaryContents[contentType];
		else return null;
	}


	#endregion


}
