/*
 * Settings tray for a new game: previous/next buttons cycle game mode, card bonus, AI difficulty
 * and turn timer, and a toggle sets auto-setup. Each change writes to GameManager, saves the
 * settings and redraws the labels through UpdateSettings, which also pushes them to the Chromecast
 * view. Init must run first to look up the controls by hierarchy path. The AutoSelect callbacks
 * steer directional input, such as from a controller, between the controls.
 */
using GameExtensions;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Extensions;

public class UiModule_settingsMap : UiModule
{
	private Toggle toggleSetup;

	private GameObject[] gameModeIcons;

	private TMPro.TextMeshProUGUI txtCardTypeValue;

	private TMPro.TextMeshProUGUI txtAiValue;

	private TMPro.TextMeshProUGUI txtTimerValue;

	private Button btnTimerNext;

	private Button btnTimerPrevious;

	private AutoSelectOther timerAutoSelect;

	private DepressButton btnClose;

	public UiModule_settingsMap()
	{
	}

	public override void Init()
	{
		toggleSetup = this.Get<Toggle>(go, "Container/AutoSetup/Toggle");
		// Slot i corresponds to eGameMode value i; UpdateSettings shows only the icon whose index
		// equals the current mode.
		gameModeIcons = new GameObject[3];
		gameModeIcons[0] = this.Get<Transform>(go, "Container/GameMode/Controls/worldDomination").gameObject;
		gameModeIcons[1] = this.Get<Transform>(go, "Container/GameMode/Controls/secretMission").gameObject;
		gameModeIcons[2] = this.Get<Transform>(go, "Container/GameMode/Controls/capitals").gameObject;
		txtCardTypeValue = this.Get<TMPro.TextMeshProUGUI>(go, "Container/CardBonus/Controls/text");
		txtAiValue = this.Get<TMPro.TextMeshProUGUI>(go, "Container/AIDifficulty/Controls/text");
		txtTimerValue = this.Get<TMPro.TextMeshProUGUI>(go, "Container/TurnTimer/Controls/text");
		btnTimerNext = this.Get<Button>(go, "Container/TurnTimer/Controls/btnNext");
		btnTimerPrevious = this.Get<Button>(go, "Container/TurnTimer/Controls/btnPrevious");
		// Game mode, card bonus and AI difficulty buttons are looked up here only to wire them;
		// the timer buttons are kept in fields so OnOpenTray can hide them.
		SetupCycleSet(this.Get<Button>(go, "Container/GameMode/Controls/btnPrevious"), this.Get<Button>(go, "Container/GameMode/Controls/btnNext"), OnClickNextPrev_GameMode);
		SetupCycleSet(this.Get<Button>(go, "Container/CardBonus/Controls/btnPrevious"), this.Get<Button>(go, "Container/CardBonus/Controls/btnNext"), OnClickNextPrev_CardType);
		SetupCycleSet(this.Get<Button>(go, "Container/AIDifficulty/Controls/btnPrevious"), this.Get<Button>(go, "Container/AIDifficulty/Controls/btnNext"), OnClickNextPrev_BotDifficulty);
		SetupCycleSet(btnTimerPrevious, btnTimerNext, OnClickNextPrev_Timer);
		toggleSetup.onValueChanged.AddListener(delegate(bool isOn)
		{
			GameManager.isAutoSetup = isOn;
			Settings.SaveGameSettings();
			UpdateSettings();
		});
		btnClose = this.Get<DepressButton>(go, "Container/btnClose");
		btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
		btnClose.onClick.AddListener(delegate
		{
			Data.audio.sfx_UiRedCloseButton.Play();
			CloseTray();
		});
		// Every tooltip, including inactive ones, is placed at anchored position (75, 0) relative
		// to its parent.
		CmpTooltip[] componentsInChildren = go.GetComponentsInChildren<CmpTooltip>(true);
		foreach (CmpTooltip cmpTooltip in componentsInChildren)
		{
			RectTransform component = cmpTooltip.GetComponent<RectTransform>();
			Vector2 anchoredPosition = component.anchoredPosition;
			anchoredPosition.x = 75f;
			anchoredPosition.y = 0f;
			component.anchoredPosition = anchoredPosition;
		}
		this.Get<AutoSelectOther>(go, "Container/AutoSelect").ProcessDirectionCallback += OnAutoSelectClose;
		this.Get<AutoSelectOther>(go, "Container/AutoSetup/AutoSelect").ProcessDirectionCallback += OnAutoSelectSetup;
		this.Get<AutoSelectOther>(go, "Container/CardBonus/Controls/AutoSelect").ProcessDirectionCallback += OnAutoSelectCards;
		this.Get<AutoSelectOther>(go, "Container/AIDifficulty/Controls/AutoSelect").ProcessDirectionCallback += OnAutoSelectDifficulty;
		timerAutoSelect = this.Get<AutoSelectOther>(go, "Container/TurnTimer/Controls/AutoSelect");
		timerAutoSelect.ProcessDirectionCallback += OnAutoSelectTimer;
	}

	private void SetupCycleSet(Button btnPrevious, Button btnNext, Action<bool> OnNextPrev)
	{
		// Both handlers apply the change, save it and then redraw, so the saved values and the
		// labels stay in step.
		btnPrevious.onClick.AddListener(delegate
		{
			OnNextPrev(false);
			Settings.SaveGameSettings();
			UpdateSettings();
			Data.audio.sfx_UiSettingsButtonToggle.Play();
		});
		btnNext.onClick.AddListener(delegate
		{
			OnNextPrev(true);
			Settings.SaveGameSettings();
			UpdateSettings();
			Data.audio.sfx_UiSettingsButtonToggle.Play();
		});
	}

	private void OnClickNextPrev_GameMode(bool isNext)
	{
		int num = (int)GameManager.gameMode;
		int length = Enum.GetValues(typeof(GameManager.eGameMode)).Length;
		if (isNext)
		{
			// Steps through the enum by position with wraparound; with 3 values, next from 2 gives
			// 0 and previous from 0 gives (0 - 1 + 3) % 3 = 2.
			num = (num + 1) % length;
		}
		else
		{
			num = (num - 1 + length) % length;
		}
		GameManager.gameMode = (GameManager.eGameMode)num;
	}

	private void OnClickNextPrev_BotDifficulty(bool isNext)
	{
		int num = (int)GameManager.botDifficulty;
		int length = Enum.GetValues(typeof(Ai.eDifficulty)).Length;
		if (isNext)
		{
			num = (num + 1) % length;
		}
		else
		{
			num = (num - 1 + length) % length;
		}
		GameManager.botDifficulty = (Ai.eDifficulty)num;
	}

	private void OnClickNextPrev_Timer(bool isNext)
	{
		int num = (int)GameManager.turnTime;
		int length = Enum.GetValues(typeof(GameManager.eTurnTime)).Length;
		if (isNext)
		{
			num = (num + 1) % length;
		}
		else
		{
			num = (num - 1 + length) % length;
		}
		GameManager.turnTime = (GameManager.eTurnTime)num;
		// Online setups may not use an unlimited turn time, so that value is skipped: the timer
		// lands on seconds60 when going forward or minutes8 when going back.
		if (Config.SetupIsOnline && GameManager.turnTime == GameManager.eTurnTime.unlimited)
		{
			if (isNext)
			{
				GameManager.turnTime = GameManager.eTurnTime.seconds60;
			}
			else
			{
				GameManager.turnTime = GameManager.eTurnTime.minutes8;
			}
		}
	}

	private void OnClickNextPrev_CardType(bool isNext)
	{
		// Only two card bonus modes exist, so both directions simply flip the flag.
		GameManager.isFixedCardValues = !GameManager.isFixedCardValues;
	}

	private void UpdateSettings()
	{
		for (int i = 0; i < gameModeIcons.Length; i++)
		{
			gameModeIcons[i].SetActive(i == (int)GameManager.gameMode);
		}
		// The label is looked up by a key built from the enum name, for example "eAiDifficulty_"
		// followed by the current difficulty's name.
		txtAiValue.text = Data.copy["eAiDifficulty_" + Enum.GetName(typeof(Ai.eDifficulty), GameManager.botDifficulty)].copy;
		txtCardTypeValue.text = (GameManager.isFixedCardValues ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy);
		// The timer label is picked by the enum's integer value, so the order of eTurnTime_seconds
		// must match eTurnTime.
		txtTimerValue.text = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime];
		UiChromecast.settingsMap.UpdateFromSettings();
	}

	public override void OnOpenTray()
	{
		base.OnOpenTray();
		UpdateSettings();
		// Setting isOn can fire the toggle listener, which saves the settings and redraws them
		// again.
		toggleSetup.isOn = GameManager.isAutoSetup;
		// In a local single-player setup the turn timer cannot be changed, so its buttons and
		// their navigation target are hidden.
		btnTimerNext.gameObject.SetActive(Config.setupGameType != Config.eGameSetupType.localSingle);
		btnTimerPrevious.gameObject.SetActive(Config.setupGameType != Config.eGameSetupType.localSingle);
		timerAutoSelect.gameObject.SetActive(Config.setupGameType != Config.eGameSetupType.localSingle);
	}

	private Selectable OnAutoSelectClose(AutoSelectOther autoSelector, MoveDirection direction)
	{
		// From the close area, right or down moves to the auto-setup toggle, while left or up
		// stays on the close button.
		switch (direction)
		{
		case MoveDirection.Right:
		case MoveDirection.Down:
			return toggleSetup;
		case MoveDirection.Left:
		case MoveDirection.Up:
			return btnClose;
		default:
			return null;
		}
	}

	private Selectable OnAutoSelectSetup(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectGeneric(autoSelector, direction, toggleSetup, this.Get<Button>(go, "Container/AutoSetup/tip"));
	}

	private Selectable OnAutoSelectCards(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectGeneric(autoSelector, direction, this.Get<Button>(go, "Container/CardBonus/Controls/btnPrevious"), this.Get<Button>(go, "Container/CardBonus/Controls/btnNext"));
	}

	private Selectable OnAutoSelectDifficulty(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectGeneric(autoSelector, direction, this.Get<Button>(go, "Container/AIDifficulty/Controls/btnPrevious"), this.Get<Button>(go, "Container/AIDifficulty/Controls/btnNext"));
	}

	private Selectable OnAutoSelectTimer(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectGeneric(autoSelector, direction, this.Get<Button>(go, "Container/TurnTimer/Controls/btnPrevious"), this.Get<Button>(go, "Container/TurnTimer/Controls/btnNext"));
	}

	/// <summary>
	/// Left and right go to the row's previous and next controls; up and down fall back to the
	/// selector's own search in that direction.
	/// </summary>
	private Selectable AutoSelectGeneric(AutoSelectOther autoSelector, MoveDirection direction, Selectable leftSelectable, Selectable rightSelectable)
	{
		switch (direction)
		{
		case MoveDirection.Left:
			return leftSelectable;
		case MoveDirection.Right:
			return rightSelectable;
		default:
			return autoSelector.FindInDirection(direction);
		}
	}
}
