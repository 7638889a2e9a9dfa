/*
 * Drives one player slot in the lobby player list by switching among three child panels (empty,
 * waiting, active) with DOTween pop-in and pop-out animations. Setting state activates the panel
 * whose index matches the enum value and deactivates the other two. Setup then fills the active
 * panel from a player record and shows or hides the remove and randomise buttons. ActivateState,
 * DeactivateState and ActivateRemoveButton share the tween handles, so a pop-out still running on
 * the active panel is completed before a new pop-in starts. Exit forces every panel off at once
 * and unloads the avatar.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UiSettingsPlayersUi
{
	/// <summary>
	/// The values are used directly as indices 0, 1 and 2 into goStates, so their order must match
	/// the order the constructor fills that array.
	/// </summary>
	public enum eState
	{
		empty,
		waiting,
		active
	}

	public bool removeEnabled;

	private GameObject[] goStates = new GameObject[3];

	public Button btnRemove;

	private Button btnRandom;

	private TextMeshProUGUI txtName;

	private TextMeshProUGUI txtRank;

	private Image imgRobot;

	private Image imgRank;

	private Image imgBkg;

	private RectTransform randomIcon;

	private Transform spinner;

	private CmpAvatarRing avatar;

	/// <summary>
	/// This is captured once in the constructor, before anything moves the panel. Each pop-in of
	/// the active panel slides it back to this position.
	/// </summary>
	private Vector3 activeRestPos;

	private Tweener removeBtnTween;

	private Tweener activeTween;

	/// <summary>
	/// This is true while activeTween holds the active panel's pop-out, so that ActivateState(2)
	/// knows it must complete that tween before popping the panel in again.
	/// </summary>
	private bool activeTweenIsPopOut;

	private Tweener waitingTween;

	private Tweener emptyTween;

	private eState _state;

	public eState prevState;

	/// <summary>
	/// When true, the next active Setup with a built-in avatar plays the popup animation. It is
	/// re-armed whenever the slot is empty, waiting or removed.
	/// </summary>
	private bool initialSetup = true;

	private float popUpDelay = -0.1f;

	public eState state
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			// Each panel is visited once. For example, setting waiting (1) activates index 1 and
			// deactivates indices 0 and 2.
			for (int i = 0; i < goStates.Length; i++)
			{
				if (i == (int)value)
				{
					ActivateState(i);
				}
				else
				{
					DeactivateState(i);
				}
				prevState = _state;
			}
		}
	}

	public UiSettingsPlayersUi(GameObject go)
	{
		goStates[0] = Ui_BaseCore.Get<Transform>(go, "stateEmpty").gameObject;
		goStates[1] = Ui_BaseCore.Get<Transform>(go, "stateWaiting").gameObject;
		goStates[2] = Ui_BaseCore.Get<Transform>(go, "stateActive").gameObject;
		activeRestPos = Ui_BaseCore.Get<RectTransform>(go, "stateActive").anchoredPosition;
		btnRemove = Ui_BaseCore.Get<Button>(go, "btnRemove");
		btnRandom = Ui_BaseCore.Get<Button>(goStates[2], "btnRandom");
		txtName = Ui_BaseCore.Get<TextMeshProUGUI>(goStates[2], "txtName");
		txtRank = Ui_BaseCore.Get<TextMeshProUGUI>(goStates[2], "txtRank");
		imgRobot = Ui_BaseCore.Get<Image>(goStates[2], "iconRobot");
		imgRank = Ui_BaseCore.Get<Image>(goStates[2], "iconRank");
		imgBkg = goStates[2].GetComponent<Image>();
		avatar = Ui_BaseCore.Get<CmpAvatarRing>(goStates[2], "headRing");
		spinner = Ui_BaseCore.Get<Transform>(goStates[1], "iconSpinner");
		randomIcon = Ui_BaseCore.Get<RectTransform>(goStates[2], "btnRandom/icon");
		btnRemove.onClick.AddListener(OnClickRemove);
		btnRandom.onClick.AddListener(OnClickRandomise);
		// Running the setter shows the empty panel. DeactivateState returns early for the other
		// panels if they are already inactive, so no pop-out plays.
		state = eState.empty;
		initialSetup = true;
	}

	private void OnClickRemove()
	{
		// Re-arming the flag makes the next player placed in this slot get the avatar popup.
		initialSetup = true;
		UiManager.settingsPlayers.Remove(this);
		Data.audio.sfx_UiLobbyRemovePlayer.Play();
	}

	private void OnClickRandomise()
	{
		UiManager.settingsPlayers.Randomise(this);
		Data.audio.sfx_UiLobbyRefreshPlayer.Play();
		// The icon is reset near zero before a full additive turn, so every click ends at the same
		// angle whatever the previous rotation was.
		randomIcon.localEulerAngles = new Vector3(0f, 0f, 0.1f);
		randomIcon.DOLocalRotate(new Vector3(0f, 0f, 360f), Data.ani.nameRandomiseButton.duration, RotateMode.LocalAxisAdd).SetCurve(Data.ani.nameRandomiseButton, "rot", 0f, false);
		avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, -0.6f);
	}

	public void UpdateSpinner()
	{
		// This turns the spinner once per second of unscaled time, so it keeps spinning when
		// Time.timeScale is zero. It only advances when the owner calls it each frame.
		spinner.Rotate(0f, 0f, 360f * Time.unscaledDeltaTime);
	}

	public void Setup(bool canRemove, bool canRandomise, int idx, UiSettingsPlayersPlayer player)
	{
		// The remove button is never offered on an empty slot or on index 0. For example, a
		// waiting slot at index 2 with canRemove shows it.
		ActivateRemoveButton(state != eState.empty && canRemove && idx != 0);
		((Component)btnRandom).gameObject.SetActive(state == eState.active && canRandomise);
		if (state == eState.active)
		{
			txtName.text = player.name;
			txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
			// An avatarIdx of -1 means a custom image fetched from avatarUrl. It is applied in the
			// callback, and the popup animation is not played for it.
			if (player.avatarIdx == -1)
			{
				Assets.GetAvatarTexture(player.avatarUrl, delegate(Texture2D tex)
				{
					avatar.SetAvatarImage(tex);
				});
			}
			else
			{
				avatar.SetAvatar((DAvatar)Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, idx + 1);
				if (initialSetup)
				{
					avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, popUpDelay);
				}
			}
			// The flag is cleared after any active Setup, including the URL branch, so later
			// refreshes of the same occupant do not replay the popup.
			initialSetup = false;
			avatar.SetColor(player.idxColor);
			imgBkg.sprite = Assets.Get<Sprite>("panel_lobby_" + player.idxColor);
			if (player.type == UiSettingsPlayersPlayer.eType.robot)
			{
				// Robot rank names come from a single comma-separated copy string indexed by
				// botSkill. For example, with three names and botSkill 1, the second name is
				// shown.
				string[] array = Data.copy.ui_game_rankNamesRobots.copy.Trim().Split(new char[1] { ',' });
				txtRank.text = array[(int)player.botSkill];
				imgRobot.enabled = true;
				imgRank.enabled = false;
			}
			else
			{
				// Human players show the rating text and medal derived from their rank and the
				// isAdult flag. The robot icon is hidden.
				DPlayerRating ratingFromRank = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult);
				txtRank.text = ratingFromRank.GetCopy();
				imgRobot.enabled = false;
				imgRank.enabled = true;
				imgRank.sprite = ratingFromRank.GetMedal();
			}
		}
		else
		{
			initialSetup = true;
		}
	}

	public void ActivateState(int i, bool forced = false)
	{
		GameObject obj = goStates[i];
		// Kill(true) completes the pending pop-out, and its OnComplete deactivates the panel. That
		// lets the pop-in below run from a finished state instead of being skipped.
		if (i == 2 && activeTweenIsPopOut && activeTween != null)
		{
			activeTween.Kill(true);
			activeTween = null;
			activeTweenIsPopOut = false;
		}
		// The panel is not re-popped when it is already shown and has a tween handle, unless
		// forced is set.
		if (obj.activeSelf && !forced && activeTween != null && (goStates[0].activeSelf || goStates[1].activeSelf || goStates[2].activeSelf))
		{
			return;
		}
		obj.SetActive(true);
		if (i == 0)
		{
			// This restores the full alpha that DeactivateState(0) faded to zero.
			Image component = obj.GetComponent<Image>();
			((Graphic)component).color = Color.white;
		}
		else if (i == 1)
		{
			RectTransform component2 = obj.GetComponent<RectTransform>();
			((Transform)component2).localScale = Vector3.zero;
			((Component)component2).transform.DOScale(1f, Data.ani.lobbyWaitingPopIn.duration).SetCurve(Data.ani.lobbyWaitingPopIn, "scale", 0f, false);
		}
		else if (i == 2)
		{
			RectTransform component3 = obj.GetComponent<RectTransform>();
			if (activeTween != null)
			{
				activeTween.Kill(true);
				activeTween = null;
			}
			Vector2 to = activeRestPos;
			// The panel starts 50 units below its rest position and moves up, while X and Y scale
			// grow from zero on separate curve keys.
			component3.anchoredPosition -= new Vector2(0f, 50f);
			component3.DOAnchorPos(to, Data.ani.lobbyActivePopIn.duration, false).SetCurve(Data.ani.lobbyActivePopIn, "posY", 0f, false);
			((Component)component3).transform.localScale = new Vector3(0f, 0f, 1f);
			((Transform)component3).DOScaleY(1f, Data.ani.lobbyActivePopIn.duration).SetCurve(Data.ani.lobbyActivePopIn, "scaleY", 0f, false);
			activeTweenIsPopOut = false;
			// Only the X-scale tween is kept in activeTween. It is the handle the kill and pop-out
			// logic checks.
			activeTween = ((Transform)component3).DOScaleX(1f, Data.ani.lobbyActivePopIn.duration).SetCurve(Data.ani.lobbyActivePopIn, "scaleX", 0f, false);
		}
	}

	public void DeactivateState(int i, bool isForced = false, bool instant = false)
	{
		GameObject activeState = goStates[i];
		// A forced call hides the panel immediately, so the activeSelf check below returns and no
		// animation plays.
		if (isForced)
		{
			activeState.SetActive(false);
		}
		if (!activeState.activeSelf)
		{
			return;
		}
		// Deactivating any visible panel completes the remove button's tween and hides the button.
		if (removeBtnTween != null)
		{
			removeBtnTween.Kill(true);
			((Component)btnRemove).gameObject.SetActive(false);
		}
		if (i == 0)
		{
			// The empty panel fades out over 0.3 seconds before it is deactivated, unless instant
			// is set.
			Image component = activeState.GetComponent<Image>();
			if (instant)
			{
				activeState.SetActive(false);
			}
			else
			{
				((Graphic)component).DOFade(0f, 0.3f).OnComplete(delegate
				{
					activeState.SetActive(false);
				});
			}
		}
		else if (i == 1)
		{
			RectTransform component2 = activeState.GetComponent<RectTransform>();
			((Transform)component2).localScale = Vector3.one;
			if (instant)
			{
				activeState.SetActive(false);
			}
			else
			{
				((Component)component2).transform.DOScale(0f, Data.ani.lobbyWaitingPopOut.duration).SetCurve(Data.ani.lobbyWaitingPopOut, "scale", 0f, true).OnComplete(delegate
				{
					activeState.SetActive(false);
				});
			}
		}
		else
		{
			if (i != 2)
			{
				return;
			}
			RectTransform component3 = activeState.GetComponent<RectTransform>();
			// Any running pop-in is completed before the pop-out, so the two never fight over the
			// scale.
			if (activeTween != null)
			{
				activeTween.Kill(true);
				activeTween = null;
			}
			if (instant)
			{
				activeState.SetActive(false);
				return;
			}
			((Transform)component3).localScale = new Vector3(1f, 1f, 1f);
			((Transform)component3).DOScaleY(0f, Data.ani.lobbyActivePopOut.duration).SetCurve(Data.ani.lobbyActivePopOut, "scaleY", 0f, true);
			activeTweenIsPopOut = true;
			activeTween = ((Transform)component3).DOScaleX(0f, Data.ani.lobbyActivePopOut.duration).SetCurve(Data.ani.lobbyActivePopOut, "scaleX", 0f, true).OnComplete(delegate
			{
				activeState.SetActive(false);
			});
		}
	}

	public void ActivateRemoveButton(bool isOn)
	{
		// The requested value is recorded even when an early return below skips the animation.
		removeEnabled = isOn;
		if (removeBtnTween != null)
		{
			// Completing a running pop-out fires its OnComplete and hides the button, so the
			// activeSelf check below sees the finished state.
			removeBtnTween.Kill(true);
		}
		if (isOn)
		{
			if (((Component)btnRemove).gameObject.activeSelf)
			{
				return;
			}
			((Component)btnRemove).gameObject.SetActive(true);
			RectTransform component = ((Component)btnRemove).GetComponent<RectTransform>();
			((Transform)component).localScale = Vector3.zero;
			removeBtnTween = component.DOScale(1f, Data.ani.lobbyRemoveBtnPopIn.duration).SetCurve(Data.ani.lobbyRemoveBtnPopIn, "scaleOn", 0f, false);
		}
		else if (!isOn)
		{
			if (!((Component)btnRemove).gameObject.activeSelf)
			{
				return;
			}
			RectTransform component3 = ((Component)btnRemove).GetComponent<RectTransform>();
			((Transform)component3).localScale = Vector3.one;
			// Both directions read the lobbyRemoveBtnPopIn curve set, using the "scaleOn" and
			// "scaleOff" keys.
			removeBtnTween = ((Transform)component3).DOScale(0f, Data.ani.lobbyRemoveBtnPopIn.duration).SetCurve(Data.ani.lobbyRemoveBtnPopIn, "scaleOff", 0f, true).OnComplete(delegate
			{
				((Component)btnRemove).gameObject.SetActive(false);
			});
		}
	}

	public void Exit()
	{
		// Every panel is hidden at once, with no animation.
		for (int i = 0; i < 3; i++)
		{
			DeactivateState(i, true, true);
		}
		if (activeTween != null)
		{
			activeTween.Kill(true);
			activeTween = null;
		}
		// The setter re-activates the empty panel, so the loop after it hides all three panels
		// again.
		state = eState.empty;
		GameObject[] array = goStates;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(false);
		}
		avatar.UnloadAvatar();
	}
}
