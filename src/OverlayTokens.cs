/*
 * Tracks the player's play tokens for an on-screen counter. Server replies fill the shared
 * Settings values, while spending and timed recharge change Settings.tokens; the counter, the
 * timer text and a local notification then follow. ResyncTimers turns the stored UTC refresh time
 * into a seconds countdown, and Update lowers it by unscaled frame time. When the countdown
 * reaches zero, Recharge grants tokens for every elapsed period and may open the tokens-restored
 * screen. A pulse requested while the counter is hidden is held back until it becomes visible.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class OverlayTokens : BaseModule
{
	private Button tokensButton;
	private Image tokenImage;
	private Image infinityImage;
	private TMPro.TextMeshProUGUI txtToken;
	private TMPro.TextMeshProUGUI txtTimer;
	private bool tokensVisible = false;
	private bool pulseTokens = false;
	private Tweener tokenPulseTween;
	private int tokens { get { return Settings.tokens; } }
	/// <summary>
	/// Seconds until the next recharge. ResyncTimers sets float.MaxValue when tokens are full,
	/// which means no countdown.
	/// </summary>
	public double timeTillRecharge { get; private set; }
	/// <summary>
	/// Whole seconds last written to txtTimer. Update rewrites the text only when the countdown
	/// drops below this, so about once per second: 59.7 shows 59, 59.4 is skipped, and 58.9 shows
	/// 58.
	/// </summary>
	private int timeTillRechargeSeconds = 0;

	public override void Init()
	{
		base.Init();

		go.GetComponent<Button>().onClick.AddListener(() =>
		{
			UIManager.current.AttemptToGoToStore(Data.iap.premium);
		});

		// No countdown runs until ResyncTimers reads the stored refresh time.
		timeTillRecharge = float.MaxValue;

		tokensButton = go.GetComponent<Button>();
		tokenImage = Get<Image>(go, "icon");
		infinityImage = Get<Image>(go, "icon/infinity");
		txtToken = Get<TMPro.TextMeshProUGUI>(go, "icon/txtToken");
		txtTimer = Get<TMPro.TextMeshProUGUI>(go, "icon/txtTimer");

		ResyncTimers();
	}

	public void SetVisible(bool active)
	{
		if(Settings.tokensState == TokensState.Hide)
		{
			active = false;
		}
		tokensVisible = active;
		go.SetActive(active);
		// Premium players get a disabled button, so it no longer opens the store.
		tokensButton.enabled = !Settings.isPremium;
	}

	// return how many tokens you can play
	public int GetTokens()
	{
		if(Settings.tokensState == TokensState.Limited)
		{
			return tokens;
		}
		else
		{
			// Any state other than Limited reports 999, so callers treat tokens as unlimited.
			return 999;   // infinity
		}
	}

	// play game
	public void ConfirmSpendTokens(int numToSpend = 1)
	{
		if(Settings.tokensState != TokensState.Limited)
		{
			return;
		}

		// Premium or an empty balance spends nothing and leaves the timer and notification
		// untouched.
		if(Settings.isPremium || Settings.tokens == 0)
		{
			return;
		}

		// No countdown runs while tokens are full, so spending from full starts a new period from
		// now. With a 600 s period and 5 of 5 tokens, spending one puts the next token 600 s
		// ahead.
		if(Settings.tokens == Settings.maxTokens)
		{
			ResetRefreshTime();
		}

		// Clamped at zero, so spending 3 with 2 left leaves 0.
		Settings.tokens = Mathf.Max(Settings.tokens - numToSpend, 0);
		
		PulseTokens();
		ResyncTimers();
		SetNotification();
	}

	private void ResetRefreshTime()
	{
		Settings.tokenRefreshTime = DateTime.UtcNow.AddSeconds(Settings.tokenGenerationPeriod).Ticks;
	}

	public void UpdateTokenInfo(DServerApi item)
	{
        // The per-mode costs change only when the reply carries them; the fields below are read on
        // every reply.
        if(item.ContainsKey("tokensPerSingle"))
        {
            Settings.tokenCostSingle = (int)item.GetItem<long>("tokensPerSingle");
            Settings.tokenCostPassPlay = (int)item.GetItem<long>("tokensPerPassPlay");
            Settings.tokensCostFriendsCreate = (int)item.GetItem<long>("tokensPerFriendsStart");
            Settings.tokensCostFriendsJoin = (int)item.GetItem<long>("tokensPerFriendsOther");
            Settings.tokensCostStrangersCreate = (int)item.GetItem<long>("tokensPerStrangersStart");
            Settings.tokensCostStrangersJoin = (int)item.GetItem<long>("tokensPerStrangersOther");
        }

        Settings.tokensState = (TokensState)(int)item.GetItem<long>("tokenUseStatus");
        Settings.maxTokens = (int)item.GetItem<long>("maxTokens");
        Settings.tokenGenerationPeriod = (int)item.GetItem<long>("tokenGenerationPeriod");
        Settings.tokensPerPeriod = (int)item.GetItem<long>("tokensPerPeriod");
        Settings.tokens = (int)item.GetItem<long>("tokens");
        // The server sends seconds until the next token. Storing this as absolute UTC ticks lets
        // the countdown be recomputed after a pause.
        Settings.tokenRefreshTime = DateTime.UtcNow.AddSeconds(item.GetItem<long>("timeToNextToken")).Ticks;

		ResyncTimers();
    }

	public void TokenRestoreGranted(DServerApi item)
	{
		Settings.tokens = (int)item.GetItem<long>("tokens");
		Settings.tokenRefreshTime = DateTime.UtcNow.AddSeconds(item.GetItem<long>("timeToNextToken")).Ticks;

		ResyncTimers();
	}

	public void ResyncTimers()
	{
		if(Settings.tokensState == TokensState.Unlimited)
		{
			infinityImage.enabled = true;
			txtToken.enabled = false;
			txtTimer.enabled = false;
		}
		else
		{
			if(tokens == Settings.maxTokens)
			{
				timeTillRecharge = float.MaxValue;
			}
			else
			{
				// This is negative once the refresh time has passed, so the next Update recharges
				// at once.
				timeTillRecharge = (new DateTime(Settings.tokenRefreshTime) - DateTime.UtcNow).TotalSeconds;
			}

			infinityImage.enabled = false;
			txtToken.enabled = true;
			txtToken.text = tokens.ToString();
			txtTimer.enabled = tokens < Settings.maxTokens;
			// The text is cleared and the shown seconds reset to Int32.MaxValue so the next Update
			// rewrites the timer from the new countdown.
			txtTimer.text = string.Empty;
			timeTillRechargeSeconds = Int32.MaxValue;
		}
	}

	private void SetNotification()
	{
		if(Settings.tokensState != TokensState.Limited)
		{
			return;
		}

		// Any earlier reminder is cancelled first, so this method leaves at most one scheduled.
		LocalNotificationManager.CancelTokensNotification();

		if(Settings.tokens < Settings.maxTokens && RiskUser.pushNotifications && RiskUser.IsAdult)
		{
			// Scheduled for the stored refresh time, when the next token is due.
			LocalNotificationManager.ScheduleTokensNotification((int)(new DateTime(Settings.tokenRefreshTime) - DateTime.UtcNow).TotalSeconds);
		}
	}

	public void SetApplicationPaused(bool paused)
	{
		if(!paused)
		{
			// On resume the countdown is rebuilt from the wall clock and the stored refresh time.
			ResyncTimers();
		}
	}

	public override void Update()
	{
		base.Update();

		if(Settings.isPremium)
		{
			return;
		}

		// Replays a pulse that was requested while the counter was hidden.
		if(tokensVisible && pulseTokens)
		{
			PulseTokens();
		}

		if(tokens == Settings.maxTokens)
		{
			return;
		}

		timeTillRecharge -= Time.unscaledDeltaTime;

		if(timeTillRecharge <= 0f)
		{
			Recharge();
		}

		if(timeTillRecharge < timeTillRechargeSeconds)
		{
			timeTillRechargeSeconds = (int)timeTillRecharge;
			txtTimer.text = FormattedTimeTillRecharge();
		}
	}

	private void Recharge()
	{
		if(Settings.tokensState != TokensState.Limited)
		{
			return;
		}
		
		// Counts the whole periods elapsed since the refresh time, plus the one that just ended. A
		// 600 s period reached 1,230 s late gives 1230/600 = 2, plus 1, so 3 periods.
		int periods = (int)((DateTime.UtcNow - new DateTime(Settings.tokenRefreshTime)).TotalSeconds / Settings.tokenGenerationPeriod) + 1;

		// Capped at maxTokens. For example, 2 tokens plus 1 per period over 3 periods, with a
		// maximum of 5, gives min(5, 5) = 5.
		Settings.tokens = Mathf.Min(Settings.tokens + Settings.tokensPerPeriod * periods, Settings.maxTokens);

		PulseTokens();
		ResetRefreshTime();
		
		Debug.Log("Token recharged. Tokens per period = " + Settings.tokensPerPeriod + ". Periods = " + periods);

		ResyncTimers();

		if(UIManager.current != null && RiskUser.isLoggedIn && UIManager.current.state != BaseScreen.eState.tokensRestored)
		{
			// During a game, the game-end screen, player settings, loading or a screen transition,
			// the restored screen is only flagged in Settings.goToTokensRestored instead of being
			// opened.
			if(UIManager.IsTransitioning || UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.gameEnd || UIManager.current.state == BaseScreen.eState.settingsPlayers || UIManager.current.state == BaseScreen.eState.loading)
			{
				Settings.goToTokensRestored = true;
			}
			else
			{
				UIManager.Goto(BaseScreen.eState.tokensRestored, true, true);
			}
		}

		SetNotification();
	}

	private void PulseTokens()
	{
		// Clears the deferred flag. If the counter is hidden, the flag is set again so Update
		// retries once tokensVisible is true.
		pulseTokens = false;

		if(tokensVisible)
		{
			if(tokenPulseTween != null && tokenPulseTween.isPlaying)
			{
				// A running pulse is killed and the scale is reset, so each pulse starts from
				// scale 1.
				tokenPulseTween.Kill();
			}
			tokenImage.transform.localScale = Vector3.one;
			tokenPulseTween = tokenImage.transform.DOScale(1.5f, Data.ani.tokenBounce.duration).SetDelay(Data.ani.tokenBounce.delay).SetEase(Data.ani.tokenBounce.curves[0]);

			txtToken.text = Settings.tokens.ToString();
		}
		else
		{
			pulseTokens = true;
		}
	}

	public string FormattedTimeTillRecharge()
	{
		return ToolsString.SecondsToTimeString((float)timeTillRecharge);
	}

	public void DebugAddToken()
	{
		if(tokens == Settings.maxTokens)
		{
			return;
		}

		Settings.tokens++;
		Recharge();
		ResyncTimers();

		Data.serverApi.sessionSpendToken.Call(null, -1);
	}

	public void DebugRemoveToken()
	{
		if(tokens == 0)
		{
			return;
		}

        ConfirmSpendTokens(1);

        Data.serverApi.sessionSpendToken.Call(null, 1);
	}

	private void OnDebugTokenCallback()
	{
	}
}
