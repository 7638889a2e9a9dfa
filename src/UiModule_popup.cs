/*
 * Shows one toaster popup at a time, built from a title, a body split out of translated copy,
 * optional content panels, and Ok/Cancel/Skip buttons. Open resolves priority against an already
 * open popup, styles and lays out the panel, then slides it in with a tween. Buttons, or an
 * auto-close coroutine, end in Close and report an eResponse to the stored callback. lastTween and
 * lastCaroutine are shared by Open and Close so each call can cancel what the previous one
 * started. Content panels live in a dictionary, and GetContent shows one panel while hiding the
 * rest.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MyUtils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages pop-ups with 2 buttons and responses or information only. Supports custome buttons to some degree.
/// </summary>
public class UiModule_popup : UiModule {

	private RectTransform rt;
	private Image imgBkg;
	private TMPro.TextMeshProUGUI txtBody;
	private TMPro.TextMeshProUGUI txtTitle;
	private RectTransform rtButtons;

	private DepressButton btnOk;
	private DepressButton btnCancel;

	private Button btnSkip;

	public System.Action<bool> onPopupOpen;

	private System.Action<eResponse> onButtonClick;

	private Tweener lastTween;
	private IEnumerator lastCaroutine;


	/// <summary>
	/// Is cleared at the very start of Close, while the panel stays active until the slide-out
	/// finishes. isOpen therefore reports false during that tween.
	/// </summary>
	private bool _isOpen;
	public bool isOpen{
		get {
			return (go.activeSelf && _isOpen);
		}
	}
	/// <summary>
	/// Is true while a slide-in or slide-out runs. All three button handlers ignore clicks during
	/// that time.
	/// </summary>
	private bool isTransitioning;

	private eType currentType;
	public eType CurrentType {
		get {
			return currentType;
		}

	}

	// Custom content stuff
	public enum eResponse {
		confirm, // Or ok
		reject, // Or cancel
		timeout
	}
	public enum eType {
		attention,
		error,
		info
	}
	private Dictionary<PopupContent.eContent,PopupContent> dictionaryContents = new Dictionary<PopupContent.eContent, PopupContent>();
	public PopupContent_noCastDevices content_noCastDevices;
	public PopupContent_castDevices content_castDevices;
	public PopupContent_castConnected content_castConnected;
	public PopupContent_friendsMessage content_friendsMessage;

	public override void Init() {
		rt = (RectTransform)go.transform;

		// Every child looked up here, and every content child in SetupContent, must exist under
		// these names, or initialisation fails.
		rtButtons = (RectTransform)go.transform.Find ("groupButtons");
		btnOk = Get<DepressButton> (go, "groupButtons/btnOk");
		btnCancel = Get<DepressButton> (go, "groupButtons/btnNo");

		btnOk.hover.canTriggerAutoscroll = false;
		btnCancel.hover.canTriggerAutoscroll = false;
		btnOk.hover.scaleHover = 1.4f;
		btnCancel.hover.scaleHover = 1.4f;
		btnOk.hover.scalePulse = 3f;
		btnCancel.hover.scalePulse = 3f;

		btnSkip = Get<Button>(go, "btnSkip");

		txtTitle = Get<TMPro.TextMeshProUGUI> (go, "txtTitle");
		txtBody = Get<TMPro.TextMeshProUGUI> (go, "txtBody");
		imgBkg = Get<Image> (go, "bkg");

		btnOk.onClick.AddListener (OnClickOk);
		btnCancel.onClick.AddListener (OnClickCancel);
		btnSkip.onClick.AddListener (OnClickSkip);

		go.SetActive (false);

		content_noCastDevices = SetupContent<PopupContent_noCastDevices> (PopupContent.eContent.noCastDevices, "contentNoCastDevices");
		content_castDevices = SetupContent<PopupContent_castDevices> (PopupContent.eContent.castDevices, "contentCastDevices");
		content_castConnected = SetupContent<PopupContent_castConnected> (PopupContent.eContent.castConnected, "contentCastConnected");
		content_friendsMessage = SetupContent<PopupContent_friendsMessage> (PopupContent.eContent.friendMessage, "contentFriends");
		// Hide them all now
		GetContent (PopupContent.eContent.none);

		// The friends panel has its own buttons, which reuse the main handlers so their responses
		// and tracking match the standard buttons.
		content_friendsMessage.btnOk.onClick.AddListener(OnClickOk);
		content_friendsMessage.btnNo.onClick.AddListener(OnClickCancel);
		content_friendsMessage.btnSkip.onClick.AddListener(OnClickSkip);
	}

	public void Open (eType type, DTranslation copy, params object[] arguments) {
		Open (type, false, false, null, copy, arguments);
	}

	public void Open(eType type, System.Action<eResponse> OnClickOk, DTranslation copy, params object[] arguments) {
		Open (type, true, false, OnClickOk, copy, arguments);
	}
	public void Open(eType type, bool showButtonOk, bool showButtonCancel, System.Action<eResponse> onClick, DTranslation copy, params object[] arguments) {
		Open (type, showButtonOk, showButtonCancel, onClick, PopupContent.eContent.none, copy, arguments);
	}
	public void Open(eType type, bool showButtonOk, bool showButtonCancel, System.Action<eResponse> onClick, PopupContent.eContent contentType, DTranslation copy, params object[] arguments) {

		// Lower enum values outrank higher ones (attention, then error, then info). For example,
		// an open error popup is replaced by a new attention or error popup, and its callback gets
		// timeout. A new info popup is dropped instead.
		if (_isOpen) {
			if (type <= currentType) {
				if(onButtonClick != null) onButtonClick (eResponse.timeout);
			} else {
				Debug.Log ("Popup supressed!. Type = " + System.Enum.GetName(typeof(eType),type) + ". copy = " + copy.copy);
				return;
			}
		} 

		// Stops the previous auto-close and completes the previous slide, so the old popup's
		// timers cannot close this new popup.
		if (lastCaroutine != null) UiManager.instance.StopCoroutine (lastCaroutine);
		if (lastTween != null) lastTween.Complete(false);

		if (UiManager.current != null && UiManager.current.hoverManager != null) {
			UiManager.current.hoverManager.EnableFreeze ("popup");
		}

		currentType = type;
		_isOpen = true;
		isTransitioning = true;
		go.SetActive (true);

		onButtonClick = onClick;

		if (contentType == PopupContent.eContent.friendMessage) {
			txtTitle.enabled = false;
			txtBody.enabled = false;
		} else {
			
			txtTitle.enabled = true;
			txtBody.enabled = true;
			// The first line of the filled-in copy becomes the title and the remainder becomes the
			// body. For example, "Saved\nAll done\nBye" gives title "Saved" and body "All
			// done\nBye", while copy with no newline leaves the body empty.
			string fullText = copy.Vars (arguments);
			string[] split = fullText.Split ('\n');
			txtTitle.text = split[0];

			if (split.Length > 1) {
				txtBody.text = fullText.Substring (split [0].Length + 1, fullText.Length - split [0].Length - 1);
			} else {
				txtBody.text = string.Empty;
			}
		}

		SetStyle(type);
		SetLayout (type,showButtonOk,showButtonCancel, contentType);

		// Skip is the only way out of a popup with no Ok/Cancel, and it is hidden when the body
		// holds a link. That keeps the link as the focus target.
		bool showSkip = (contentType != PopupContent.eContent.friendMessage && showButtonOk == false && showButtonCancel == false && !txtBody.text.Contains ("<style=Link>"));
		btnSkip.gameObject.SetActive(showSkip);

		copyID = copy.id;
		Data.tracking.t_Popup.LogEvent("Popup","Show",currentType.ToString() + ": " + txtTitle.text);

		// Initial focus prefers the friends Ok button, then Skip, then Ok. Cancel is left for
		// Update to pick up.
		if(contentType == PopupContent.eContent.friendMessage && content_friendsMessage.btnOk.gameObject.activeInHierarchy) {
			UiManager.current.hoverManager.SetFocus(content_friendsMessage.btnOk,false);
		} else if(btnSkip.gameObject.activeInHierarchy) {
			UiManager.current.hoverManager.SetFocus(btnSkip,false);
		} else if(btnOk.gameObject.activeInHierarchy) {
			UiManager.current.hoverManager.SetFocus(btnOk,false);
		}
		if (type == eType.attention) {
			// Yellow pop-up requires user input.
			if (showButtonOk || showButtonCancel) UiManager.overlay.FadeScreen (true, Data.ani.popupIn.duration);
		}


		// Slides the panel to a y of 50 minus its height, using the height SetLayout just
		// computed.
		lastTween = DOTween.To (
			() => rt.anchoredPosition,
			x => rt.anchoredPosition = x,
			Vector2.up * ( -rt.sizeDelta.y + 50),
			Data.ani.popupIn.duration
		).OnComplete (
			() => {
				isTransitioning = false;
			}
		);
		lastTween.SetCurve (Data.ani.popupIn, "y");

		// Info popups or popups without buttons auto-close
		if (type == eType.info || (!showButtonOk && !showButtonCancel)) {
			float t = 3f;
			if (type == eType.error) {
				// Scales with body length. For example, a 100-character error body stays 1.25 +
				// 100 × 0.035 = 4.75 seconds.
				t = 1.25f + (txtBody.text.Length) * 0.035f;
			} else if(contentType == PopupContent.eContent.friendMessage) {
				t = 6f;
			}
			lastCaroutine = IAutoClose(t);
			UiManager.instance.StartCoroutine (lastCaroutine);
		}

		if (onPopupOpen != null) onPopupOpen.Invoke(true);
	}

	public override void Update() {
		base.Update ();
		if(isOpen) {
			// Keeps focus inside the popup: if a visible button already has focus nothing changes,
			// otherwise the first visible one in Ok, Skip, Cancel order is focused.
			Selectable[] popupButtons = new Selectable[]{btnOk, btnSkip, btnCancel};
			List<Selectable> enabledButtons = new List<Selectable>();
			foreach(Selectable ss in popupButtons) {
				if(ss.gameObject.activeInHierarchy) {
					if(HoverManager.IsFocused(ss)) {
						return;
					}
					enabledButtons.Add(ss);
				}
			}
			if(enabledButtons.Count > 0) UiManager.current.hoverManager.SetFocus(enabledButtons[0]);
		}
	}

	public void Close() {
		_isOpen = false;
		isTransitioning = true;
		if (lastCaroutine != null) UiManager.instance.StopCoroutine (lastCaroutine);

		// Unfades the screen on every close, although Open only fades it for attention popups with
		// buttons.
		UiManager.overlay.FadeScreen (false, Data.ani.popupIn.duration);

		lastTween = DOTween.To (
			() => rt.anchoredPosition,
			x => rt.anchoredPosition = x,
			Vector2.zero,
			Data.ani.popupOut.duration
		).OnComplete (
			() => {
				// Deactivation and the onPopupOpen(false) notice wait for the slide-out, so
				// listeners hear of the close only once the panel is gone.
				go.SetActive (false);
				isTransitioning = false;
				if (onPopupOpen != null) onPopupOpen.Invoke(false);
			}
		);
		lastTween.SetCurve (Data.ani.popupOut, "y");

		if (currentType == eType.error) {
		} else if (currentType == eType.attention) {
			Data.audio.sfx_UiYellowPanelDisappear.Play ();
		} else if (currentType == eType.info) {
			Data.audio.sfx_UiWhitePanelDisappear.Play ();
		}

	}

	IEnumerator IAutoClose(float t) {
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(t));
		// Is cleared before Close so that Close does not try to stop the coroutine that is calling
		// it.
		lastCaroutine = null;
		Close ();
		// Runs after Close, so a callback that opens another popup finds _isOpen false and skips
		// the priority check.
		if(onButtonClick != null) onButtonClick(eResponse.timeout);
	}

	/// <summary>
	/// Updates the copy while a popup is open. Get it back with Popup.CopyID
	/// </summary>
	/// <param name="copy">Copy.</param>
	/// <param name="arguments">Arguments.</param>
	public void UpdateCopy(DTranslation copy, params object[] arguments) {
		string fullText = copy.Vars (arguments);
		// Only the body is replaced, with the text after the first line. The title and layout keep
		// the values Open gave them.
		string[] split = copy.Vars (arguments).Split ('\n');
		if (split.Length > 1) {
			txtBody.text = fullText.Substring (split [0].Length + 1, fullText.Length - split [0].Length - 1);
		} else {
			txtBody.text = string.Empty;
		}
	}

	private string copyID;
	public string CopyID {
		get {
			return copyID;
		}
	}

	void OnClickOk() {
		if (isTransitioning == true) {
			return;
		}
		Data.audio.sfx_UiYellowYes.Play ();
		Data.tracking.t_Popup.LogEvent("Popup","Button","OK : " + currentType.ToString() + ": " + txtTitle.text);
		// Close runs before the callback, so the callback can open a follow-up popup without being
		// treated as replacing this one.
		Close ();
		if(onButtonClick != null) onButtonClick(eResponse.confirm);
	}

	void OnClickCancel() {
		if (isTransitioning == true) {
			return;
		}
		Data.audio.sfx_UiYellowNo.Play ();
		Data.tracking.t_Popup.LogEvent("Popup","Button","Cancel : " + currentType.ToString() + ": " + txtTitle.text);
		Close ();
		if (onButtonClick != null) onButtonClick (eResponse.reject);
	}

	public void OnClickSkip() {
		if (isTransitioning == true) {
			return;
		}
		// Unlike Ok and Cancel, Skip plays no sound. It reports timeout, the same response an
		// auto-close gives.
		Close ();
		Data.tracking.t_Popup.LogEvent("Popup","Button","Skip : " + currentType.ToString() + ": " + txtTitle.text);
		if (onButtonClick != null) onButtonClick (eResponse.timeout);
		
	}

	/// <summary>
	/// If the text contains a <style=Link> it can be turned into a button and clickable.
	/// This will add a TMP_LinkSelector on the body text element and add a listener that will trigger when the link is pressed
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="linkIndex">Link index (if there are more links).</param>
	public void SetLinkCallback(System.Action callback, int linkIndex = 0) {

		// Reuses the selector already on the body text, or adds one the first time, so repeated
		// calls do not stack components.
		TMP_LinkSelector linkComponent = txtBody.GetComponent<TMP_LinkSelector> ();
		if (linkComponent == null) {
			linkComponent = txtBody.gameObject.AddComponent<TMP_LinkSelector> ();
		}
		linkComponent.enabled = true;
		linkComponent.SetLinkPressedAction (callback, linkIndex);
	}

	/// <summary>
	/// If the popup previously created a link and need a new one without deleting the popup, call this before creating a new link
	/// </summary>
	public void ClearButtonCallback () {
		onButtonClick = null;
	}

	private void SetLayout(eType type, bool showButtonOk, bool showButtonCancel) {
		SetLayout (type, showButtonOk, showButtonCancel, PopupContent.eContent.none);
	}
	private void SetLayout(eType type, bool showButtonOk, bool showButtonCancel, PopupContent.eContent contentType) {
		// Forces a canvas rebuild so the text sizes read by ArrangeSequence reflect the copy set
		// just before.
		Canvas.ForceUpdateCanvases ();
		btnOk.gameObject.SetActive (showButtonOk);
		btnCancel.gameObject.SetActive (showButtonCancel);

		rtButtons.gameObject.SetActive (showButtonOk || showButtonCancel);
		// Without buttons, 40 units of bottom padding are added in place of the button row.
		float addY = (rtButtons.gameObject.activeSelf)? 0f : 40;

		float newH = 0;

		if (contentType == PopupContent.eContent.friendMessage) {
			// Friend messages stack only their own panel, because their title and body text are
			// disabled.
			newH = ArrangeSequence (true, 50f, 0f, GetContent(PopupContent.eContent.friendMessage).rectTransform);
		} else if (contentType != PopupContent.eContent.none) {
			Debug.Log ("Add content: " + contentType.ToString ());
			newH = ArrangeSequence (true, 50f, addY, 
				txtTitle.rectTransform, 
				txtBody.rectTransform,
				GetContent (contentType).rectTransform,
				rtButtons);
		} else {
			// Hide any content
			GetContent(PopupContent.eContent.none);
			newH = ArrangeSequence (true, 50f, addY, 
				txtTitle.rectTransform, 
				txtBody.rectTransform,
				rtButtons);
		}

		rt.sizeDelta = new Vector2 (rt.sizeDelta.x, newH);
	}

	private void SetStyle(eType type) {
		if (type == eType.attention) {
			imgBkg.sprite = Assets.Get<Sprite> ("panel_toaster_alert");
		} else if (type == eType.error) {
			imgBkg.sprite = Assets.Get<Sprite> ("panel_toaster_error");
		} else if (type == eType.info) {
			imgBkg.sprite = Assets.Get<Sprite> ("panel_toaster_notification");
		}

		if (type == eType.attention) {
			
			txtTitle.color = UiColors.FontWhite;
			txtTitle.outlineWidth = 0.5f;
			txtTitle.fontSizeMax = 80f;
			txtTitle.fontSizeMin = 40f;

			txtBody.color = UiColors.FontAlertBrown;

			txtTitle.rectTransform.sizeDelta = new Vector2(txtTitle.rectTransform.sizeDelta.x, 150);
			
		} else {
			Color c = (type == eType.info)? UiColors.FontInfoBrown : UiColors.FontErrorRed;
			txtTitle.color = c;
			txtTitle.outlineWidth = 0f;
			txtTitle.fontSizeMax = 60f;
			txtTitle.fontSizeMin = 44f;

			txtBody.color = c;
			txtTitle.rectTransform.sizeDelta = new Vector2(txtTitle.rectTransform.sizeDelta.x, 100);

		}
	}

	/// <summary>
	/// Stacks active elements from an offset of addSizeStart. Vertically, each element adds its
	/// height plus a 25-unit gap. For example, a 150 title and 80 body with the buttons hidden give
	/// 50, then 225, then 330, plus 40 = 370. The result is capped at the screen height.
	/// </summary>
	private float ArrangeSequence(bool isVertical, float addSizeStart, float addSizeEnd, params RectTransform[] elements) {
		float returnSize = addSizeStart;
		for (int i = 0; i < elements.Length; i++) {
			// Inactive elements take no space, which is why the button row's active state must be
			// set before arranging.
			if (elements [i].gameObject.activeSelf) {
				if (isVertical) {
					elements [i].anchoredPosition = Vector2.up * (-returnSize);
					returnSize += elements [i].sizeDelta.y + 25f;
				} else {
					elements [i].anchoredPosition = Vector2.right * (-returnSize);
					returnSize += elements [i].sizeDelta.x;
				}
			}
		}
		returnSize += addSizeEnd;
		return Mathf.Min (UiManager.height, returnSize);
	}

	T SetupContent<T>(PopupContent.eContent contentType, string transformName) where T : PopupContent, new() {
		T content = new T ();
		content.gameObject = go.transform.Find (transformName).gameObject;
		content.Init ();
		// Dictionary.Add throws on a duplicate content type, so each type can be set up only once.
		dictionaryContents.Add (contentType, content);
		return content;
	}

	/// <summary>
	/// Shows the requested panel and calls its OnOpen, even if it was already open. Every other
	/// panel is hidden. Returns null for types with no entry, such as none.
	/// </summary>
	PopupContent GetContent(PopupContent.eContent contentType) {
		foreach (KeyValuePair<PopupContent.eContent,PopupContent> kvp in dictionaryContents) {
			if (kvp.Key == contentType) {
				kvp.Value.gameObject.SetActive (true);
				kvp.Value.OnOpen ();
			} else {
				if (kvp.Value.gameObject.activeSelf)
					kvp.Value.OnClose ();
				kvp.Value.gameObject.SetActive (false);
			}
		}
		return (dictionaryContents.ContainsKey (contentType)) ? dictionaryContents [contentType] : null;
	}

}
