/*
 * Module for a tray with one text field and a close button. The field's end-of-edit event goes to
 * ProcessInput, which subclasses override; the field is cleared each time the tray opens.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public abstract class TextEntryModule : TextEntryErrorModule {
	protected InputField inputField = null;

	public override void Init() {
		// These are set before base.Init, so SetError and the auto-select callback can use them.
		btnClose = Get<DepressButton>(go, "Container/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(delegate() { Data.audio.sfx_UiRedCloseButton.Play(); CloseTray(); });

		inputField = Get<InputField>(go, "Container/inputField");
		inputField.onEndEdit.AddListener(delegate(string inputString) { ProcessInput(inputString); });

		SetErrorInputFields(inputField);
		
		base.Init();
	}

	public override void OnOpenTray() {
		base.OnOpenTray();
		inputField.text = string.Empty;
	}

	/// <summary>
	/// The base version only clears the error mark.
	/// </summary>
	protected virtual void ProcessInput(string inputString) {
		SetError(false);
	}
}
