/*
 * Shared base that swaps input-field backgrounds between a normal sprite and an error sprite and
 * sets the starting focus. Subclasses must call SetErrorInputFields before SetError runs, because
 * SetError walks the registered array. On each open the error state is cleared and, one frame
 * later, focus moves to the close button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public abstract class UiModule_TextEntryErrorBase : UiModule
{
	protected DepressButton btnClose;

	static Sprite sprBackNormal;
	static Sprite sprBackError;

	public override void Init()
	{
		base.Init();

		// The sprites are static and are loaded by the first instance to initialise; later
		// instances reuse them.
		if (sprBackNormal == null)
		{
			sprBackNormal = Assets.Get<Sprite>("field_txt");
			sprBackError = Assets.Get<Sprite>("field_txt_error");
		}

		// The AutoSelect helper is optional; without it no exit callback is registered.
		AutoSelectOther autoSelect = Get<AutoSelectOther>(go, "Container/AutoSelect");
		if (autoSelect != null)
		{
			autoSelect.ProcessDirectionCallback += OnAutoSelectExit;
		}
	}// End of function Init

	public override void OnOpenTray()
	{
		base.OnOpenTray();

		SetError(false);
		UiManager.current.StartCoroutine(SelectClose());
	}// End of function OnOpenTray
	IEnumerator SelectClose()
	{
		// Waits one frame before setting focus.
		yield return 0;
		UiManager.current.hoverManager.SetFocus(btnClose, false);
	}// End of function SelectClose

	InputField[] inputFields;
	protected void SetErrorInputFields(params InputField[] fields)
	{
		inputFields = fields;
	}// End of function SetErrorInputFields

	bool error;
	protected void SetError(bool error)
	{
		// Unchanged states return early, and the flag starts false, so SetError(false) on the
		// first open leaves the sprites untouched.
		if (this.error == error)
		{
			return;
		}
		this.error = error;

		for (int i = 0; i < inputFields.Length; ++i)
		{
			// Each field's targetGraphic is cast to Image.
			Image image = inputFields[i].targetGraphic as Image;
			image.sprite = error ? sprBackError : sprBackNormal;
		}
	}// End of function SetError

	Selectable OnAutoSelectExit(AutoSelectOther autoSelector, MoveDirection direction)
	{
		// Left and Up go to the close button, Right and Down go to the first registered field, and
		// any other direction returns null.
		switch (direction)
		{
			case MoveDirection.Left:
			case MoveDirection.Up:
				return Get<DepressButton>(go, "Container/btnClose");
			case MoveDirection.Right:
			case MoveDirection.Down:
				if (inputFields != null && inputFields.Length > 0)
				{
					return inputFields[0];
				}
				return null;
		}
		return null;
	}// End of function OnAutoSelectExit
}// End of class UiModule_TextEntryErrorBase
