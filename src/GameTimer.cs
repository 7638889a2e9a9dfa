/*
 * Draws a full-width bar that grows with the share of the turn time used, recolored to the current
 * player's colour, with a background edge and a pulsing highlight that follow the bar's end.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class GameTimer : BaseModule {
	private Image _background;
	private Image _bar;
	private Image _highlight;

	/// <summary>
	/// Unlimited turns always report 60; otherwise the value is clamped at 0, so a 90-second turn
	/// with 100 seconds passed gives 0.
	/// </summary>
	public float timeRemaining {
		get {
			if (GameManager.turnTime == GameManager.eTurnTime.unlimited ) {
				return 60;
			}
			return Mathf.Max(0, GameManager.GetTurnTimeSeconds() - GameManager.game.timePassed);
		}
	}
	
	public override void Init() {
		_background = Get<Image>(go, "imgBkg");
		_bar = Get<Image>(go, "imgBar");
		_bar.rectTransform.sizeDelta = Vector2.zero;
		_highlight = Get<Image>(go, "imgHighlight");
	}

	public override void Exit () {
		base.Exit ();
	}

	public override void Update () {
		base.Update ();

		if (GameManager.game != null) {
			SetTimeBar(Mathf.Min(1, GameManager.game.timePassed / GameManager.GetTurnTimeSeconds()));
		}
	}

	public void OnUpdateState() {
		Config.SetSpriteColor(_bar, GameManager.game.player.idxColor);
	}

	/// <summary>
	/// p 0.25 on a 1000-wide UI gives a 250-wide bar. The highlight alpha follows a sine with a 0.7
	/// s period: 0.5 at the start, 1 at 0.175 s, 0 at 0.525 s.
	/// </summary>
	private void SetTimeBar(float p) {
		const float cHeight = 19;

		float x = p * UIManager.width;
		float y = cHeight;

		_bar.rectTransform.sizeDelta = new Vector2(x, y);
		_background.rectTransform.x(x);
		_highlight.rectTransform.anchoredPosition = new Vector2(x, _highlight.rectTransform.anchoredPosition.y);

		float cMod = 0.7f;
		float time = Time.time % cMod / cMod;
		float alpha = (Mathf.Sin(time * Mathf.PI * 2f) + 1f) / 2f;

		_highlight.color = new Color(1f, 1f, 1f, alpha);
	}
}
