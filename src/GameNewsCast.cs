/*
 * Runs a news ticker: the icon scales in, the background widens to its stored width, and the
 * message then scrolls out to the left. One message occupies the current slot while another can
 * wait in the pending slot. When a scroll ends, a pending message plays next with an icon bounce;
 * otherwise the panel closes and lastNewsTime is stamped for idle timing. While
 * UIManagerCast.isConnected is false, the same sequence is only timed with delayed calls, so the
 * open and closed flags still change. Init must run first, because it looks up the transforms and
 * stores the open width.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System.Collections;

public class GameNewsCast : MonoBehaviour
{
	#region common variables

	private RectTransform rtBG;
	private RectTransform rtIcon;
	private RectTransform rtTxt;

	private TextMeshProUGUI txtMessage;

	#endregion

	#region additional variables

	private DNewsCategory currentCategory;
	private DNewsCategory pendingCategory;

	private string currentMessage;
	private string pendingMessage;

	private float targetWidth;

	private bool isOpen = false;
	private bool isPlayingMessage = false;
	private bool isOpening = false;
	private bool isClosing = false;

	private Tween simulationTween;
	private Tween newsOpenPanelTween;
	private Tween newsOpenBarTween;
	private Tween txtScrollTween;

	private DNewsCategory newsIdle;
	private DNewsCategory idleParent;
	private float lastNewsTime;

	#endregion

	public void Init()
	{
		rtBG = base.gameObject.Get<RectTransform>("bkg");
		rtIcon = base.gameObject.Get<RectTransform>("bkg/iconContainer/icon");
		rtTxt = base.gameObject.Get<RectTransform>("bkg/txtMask/txtMessage");
		txtMessage = rtTxt.GetComponent<TextMeshProUGUI>();

		// The layout width of bkg is kept as the open width before Enter collapses it to 0.
		targetWidth = rtBG.width();
		rtBG.gameObject.SetActive(false);
	}

	public void Enter()
	{
		rtBG.width(0);
		rtBG.gameObject.SetActive(false);

		// Both message slots are cleared so no earlier message plays after entering.
		currentCategory = pendingCategory = null;
		currentMessage = pendingMessage = null;

		SetIdleNews();
	}

	private void SetIdleNews()
	{
	}

	#region set message

	public void SetNewsMessage(DNewsCategory category, Player player, int value=0, string continent="", bool rpcOthers=false)
	{
		if (player == null)
			return;

		SetNewsMessage(category, value, player.name, player.idxColor, continent, rpcOthers);
	}

	public void SetNewsMessage(DNewsCategory category, Continent continent, int value=0, bool rpcOthers=false)
	{
		// An owner is required because the message uses the owner's name and colour.
		if (continent == null || continent.owner == null)
			return;

		SetNewsMessage(category, value, continent.owner.name, continent.owner.idxColor, continent.name, rpcOthers);
	}

	public void SetNewsMessage(DNewsCategory category, Country country, int value=0, bool rpcOthers=false)
	{
		if (country == null)
			return;

		SetNewsMessage(category, value, country.player.name, country.player.idxColor, country.name, rpcOthers);
	}

	public void SetNewsMessage(DNewsCategory category, int value=0, string playerName="", int colorIdx=0, string continent="", bool rpcOthers=false)
	{
	}

	/// <summary>
	/// current picks the slot: true fills the message being shown, false the waiting one. An empty
	/// copy from GetCopy clears that slot, and only a non-empty message is relayed to others when
	/// rpcOthers is set.
	/// </summary>
	private void SetValidatedMessage(bool current, DNewsCategory category, int value, string playerName, int colorIdx, string continent, bool rpcOthers)
	{
		if (current)
		{
			currentCategory = category;
			currentMessage = category.GetCopy(playerName, colorIdx, continent);

			if (string.IsNullOrEmpty(currentMessage))
			{
				currentCategory = null;
				currentMessage = null;
			}
			else if (rpcOthers)
				RPCOthers(category, value, playerName, colorIdx, continent);
		}
		else
		{
			pendingCategory = category;
			pendingMessage = category.GetCopy(playerName, colorIdx, continent);

			if (string.IsNullOrEmpty(pendingMessage))
			{
				pendingCategory = null;
				pendingMessage = null;
			}
			else if (rpcOthers)
				RPCOthers(category, value, playerName, colorIdx, continent);
		}
	}

	private void RPCOthers(DNewsCategory category, int value, string playerName, int colorIdx, string continent)
	{
		NetworkRisk.SendNewsMessage(category, playerName, colorIdx, continent, value);
	}

	#endregion

	private void Update()
	{
		// Idle news starts only while connected, in the game screen, with the panel neither open
		// nor opening, and once idleParent.minTime of unscaled time has passed since the last
		// close.
		if(UIManagerCast.isConnected && UIManager.current.state == BaseScreen.eState.game 
		   && isOpen == false && isOpening == false   
		   && newsIdle != null && UnityEngine.Time.unscaledTime > (lastNewsTime + idleParent.minTime))
		{
            currentCategory = newsIdle;
            // The idle message uses the local player's name and colour and a random country's
            // name.
            currentMessage = newsIdle.GetCopy(GameManager.game.player.name, GameManager.game.player.idxColor, PackManager.GetRandomCountry().name);
            Open();
		}
	}

	private void Open()
	{
		
		// When not connected, nothing is shown; SimulatePlay only waits out the full animation
		// length.
		if(!UIManagerCast.isConnected)
        {
            SimulatePlay(true);
            return;
        }

        rtBG.gameObject.SetActive(true);
		isOpening = true;

		txtMessage.text = string.Empty;

		// Tweens left from an earlier open or close are killed so their callbacks cannot change
		// the flags or width during this open.
		if (simulationTween != null)
			simulationTween.Kill();

		if (newsOpenPanelTween != null)
			newsOpenPanelTween.Kill();

		if (newsOpenBarTween != null)
			newsOpenBarTween.Kill();

		if (txtScrollTween != null)
			txtScrollTween.Kill();

		// The icon restarts from zero scale, while the bar grows from its current width, so an
		// open that interrupts a close continues from where the bar was.
		rtIcon.localScale = new Vector3(0, 0, 1);
		newsOpenPanelTween = rtIcon.DOScale(1, Data.ani.cast_news_icon_in.duration).SetCurve(Data.ani.cast_news_icon_in, "scale").OnComplete(() => {

			newsOpenBarTween = DOVirtual.Float(rtBG.width(), targetWidth, Data.ani.cast_news_bg.duration, newWidth => rtBG.width(newWidth)).OnComplete(() => {
				
				isOpening = false;
				isOpen = true;

				PlayMessage(currentMessage);
			});
		});
	}

	private void SimulatePlay(bool includeOpenning)
	{
		isOpening = false;
		isOpen = true;

		if (simulationTween != null)
			simulationTween.Kill();

		// With the opening included, the wait is icon-in plus bar plus text duration, so 0.3 + 0.5
		// + 4 gives 4.8 seconds; otherwise only the text duration.
		if (includeOpenning)
			simulationTween = DOVirtual.DelayedCall(Data.ani.cast_news_icon_in.duration + Data.ani.cast_news_bg.duration + Data.ani.cast_news_text.duration, FinishedPlaying);
		else
			simulationTween = DOVirtual.DelayedCall(Data.ani.cast_news_text.duration, FinishedPlaying);
	}

	private void PlayMessage(string message)
	{
		txtMessage.text = message;

		// The text starts 50 units to the right of its mask origin.
		rtTxt.anchoredPosition = new Vector2(50, 0);
		Main.CoroutineStart(IPlayMessage());
	}

	private IEnumerator IPlayMessage()
	{
		// Waiting for the end of the frame lets TextMeshPro lay out the new text, so
		// rtTxt.rect.width is current when the scroll target is computed.
		yield return new WaitForEndOfFrame();

		isPlayingMessage = true;
		// The scroll ends past the left edge by the panel width plus the text width plus 50, so
		// targetWidth 600 and a 400-wide text give x = -1050.
		txtScrollTween = rtTxt.DOAnchorPos(new Vector2(-targetWidth - rtTxt.rect.width - 50, 0), Data.ani.cast_news_text.duration).SetCurve(Data.ani.cast_news_text, "x").OnComplete(() => {
			isPlayingMessage = false;
			FinishedPlaying();
		});
	}

	private void FinishedPlaying()
	{
		// A waiting message is promoted to current and played without closing the panel.
		if (pendingCategory != null)
		{
			newsOpenPanelTween = rtIcon.DOScale(1.5f, Data.ani.cast_news_icon_bounce.duration).SetCurve(Data.ani.cast_news_icon_bounce, "scale");

			currentCategory = pendingCategory;
			currentMessage = pendingMessage;
			pendingCategory = null;
			pendingMessage = null;

			if (!UIManagerCast.isConnected) {
                SimulatePlay(false);
				return;
            }
            
            PlayMessage(currentMessage);
		}
		else
		{
			// pendingCategory is already null here, so both slots end up empty before closing.
			currentCategory = pendingCategory = null;
			currentMessage = pendingMessage = null;

			Close();
		}
	}

	private void Close()
	{
		if(!UIManagerCast.isConnected)
        {
            if(simulationTween != null)
                simulationTween.Kill();

            // The offline close waits the bar and icon-out durations, then resets the flags and
            // stamps lastNewsTime; the true argument makes the delay ignore Time.timeScale.
            simulationTween = DOVirtual.DelayedCall(Data.ani.cast_news_bg.duration + Data.ani.cast_news_icon_out.duration, () => {
                isOpen = false;
                isClosing = false;
				
                currentCategory = pendingCategory = null;
                currentMessage = pendingMessage = null;

                lastNewsTime = UnityEngine.Time.unscaledTime;
            }, true);
            return;
        }

        isClosing = true;
        txtMessage.text = string.Empty;

        if (simulationTween != null)
            simulationTween.Kill();

        if (newsOpenPanelTween != null)
            newsOpenPanelTween.Kill();

        if (newsOpenBarTween != null)
            newsOpenBarTween.Kill();

        if (txtScrollTween != null)
            txtScrollTween.Kill();

        // Closing reverses the open: the bar shrinks to zero width, then the icon scales to zero,
        // then the panel is hidden and lastNewsTime is stamped.
        newsOpenBarTween = DOVirtual.Float(rtBG.width(), 0, Data.ani.cast_news_bg.duration, newWidth => rtBG.width(newWidth)).OnComplete(() => {
            newsOpenPanelTween = rtIcon.DOScale(0, Data.ani.cast_news_icon_out.duration).SetCurve(Data.ani.cast_news_icon_out, "scale").OnComplete(() => {
                isOpen = false;
                isClosing = false;
                rtBG.gameObject.SetActive(false);

                lastNewsTime = UnityEngine.Time.unscaledTime;
                currentCategory = pendingCategory = null;
                currentMessage = pendingMessage = null;
            });
        });

			
	}
}
