/*
 * Base for trays with a single text field at "Container/inputField". Init wires the close button
 * and the field's end-edit event to ProcessInput, and registers the field for error tinting.
 * Opening the tray clears the text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class UiModule_TextEntry : UiModule_TextEntryErrorBase
{
	protected InputField inputField;

	public override void Init()
	{
		btnClose = Get<DepressButton>(go, "Container/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(() =>
		{
			Data.audio.sfx_UiRedCloseButton.Play();
			CloseTray();
		});

		inputField = Get<InputField>(go, "Container/inputField");
		inputField.onEndEdit.AddListener(ProcessInput);

		SetErrorInputFields(inputField);

		base.Init();
	}// End of function Init

	public override void OnOpenTray()
	{
		base.OnOpenTray();

		inputField.text = string.Empty;
	}// End of function OnOpenTray

	protected virtual void ProcessInput(string inputString)
	{
		// Subclasses call this first, so each new submission starts with the normal background
		// before they judge the input.
		SetError(false);
	}// End of function ProcessInput
}// End of class UiModule_TextEntry
