/*
 * Base for tray modules with text fields that can show an error state by swapping the field
 * background sprite. Subclasses register their fields with SetErrorInputFields and set btnClose.
 * On open, the error clears and focus moves to the close button; navigating past the auto-select
 * container moves to the close button or to the first field.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;
using System.Collections.Generic;

public abstract class TextEntryErrorModule : BaseModule {
	protected DepressButton btnClose;
	
	/// <summary>
	/// Static, so the sprites are loaded once and shared by every instance.
	/// </summary>
	static Sprite sprBackNormal;
	static Sprite sprBackError;
	
	InputField[] inputFields;
	bool error = false;

	public override void Init() {
		base.Init();

		if (sprBackNormal == null) {
			sprBackNormal = Assets.Get<Sprite> ("field_txt");
			sprBackError = Assets.Get<Sprite> ("field_txt_error");
		}

		var autoSelectOther = BaseCore.Get<AutoSelectOther>(go, "Container/AutoSelect");
		if (autoSelectOther != null) {
			autoSelectOther.ProcessDirectionCallback += OnAutoSelectExit;
		}
	}

	public override void OnOpenTray() {
		base.OnOpenTray();
		SetError(false);
		// Focus moves through a coroutine that waits one frame before selecting.
		UIManager.current.StartCoroutine(SelectClose());
	}

	IEnumerator SelectClose() {
		yield return 0;
		UIManager.current.hoverManager.SetFocus(btnClose, false);
	}

	protected void SetErrorInputFields(params InputField[] fields) {
		inputFields = fields;
	}

	/// <summary>
	/// A call with an unchanged value returns at once. Otherwise inputFields must already be set,
	/// and every field's target graphic must be an Image.
	/// </summary>
	protected void SetError (bool error) {
		if (this.error == error) {
			return;
		}
		this.error = error;
		for (int i = 0; i < inputFields.Length; ++i) {
			Image image = inputFields[i].targetGraphic as Image;
			image.sprite = error ? sprBackError : sprBackNormal;
		}
	}

	/// <summary>
	/// Left and Up lead to the close button, Right and Down to the first field, and any other
	/// direction returns null.
	/// </summary>
	UnityEngine.UI.Selectable OnAutoSelectExit(AutoSelectOther autoSelector, MoveDirection direction) {
		switch (direction) {
		case MoveDirection.Left:
		case MoveDirection.Up:
			return Get<DepressButton>(go, "Container/btnClose");
		case MoveDirection.Right:
		case MoveDirection.Down:
			if (inputFields != null && inputFields.Length > 0) {
				return inputFields[0];
			}
			break;
		}
		return null;
	}
}
