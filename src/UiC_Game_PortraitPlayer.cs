/*
 * Drives one player's portrait. The constructor looks up the name panel, AI badge and avatar ring
 * by child path, and Setup fills them from a Player and leaves the portrait hidden. The pop-in and
 * pop-out methods animate the avatar and the name panel with DOTween. Each animation call first
 * kills the previous call's tweens and starts a fresh list, so pop-in and pop-out can interrupt
 * each other.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class UiC_Game_PortraitPlayer {
	TextMeshProUGUI txtName;
	Image imgBkg;
	Image robotBkg;
	CmpAvatarRing avatar;
	RectTransform avatarRt;

	public GameObject gameObject;

	List<Tweener> tweens;

	Player player;
	int idxColour;
	int idxAvatar;

	bool needPopIn;

	public UiC_Game_PortraitPlayer(GameObject go) {
		gameObject = go;
		txtName = Ui_BaseCore.Get<TextMeshProUGUI>(go, "namePanel/txtName");
		imgBkg = Ui_BaseCore.Get<Image>(go, "namePanel");
		robotBkg = Ui_BaseCore.Get<Image>(go, "shouldersRing/aiPanel");
		avatar = Ui_BaseCore.Get<CmpAvatarRing>(go, "shouldersRing");
		avatarRt = avatar.GetComponent<RectTransform>();
	}

	public void Setup(Player player) {
		if(player != null) {
			txtName.text = player.name;
			txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));

			// An avatarIdx of -1 marks a player whose avatar is loaded from avatarUrl and set by
			// callback when the texture arrives; any other value indexes Data.avatars.
			if(player.avatarIdx == -1) {
				Assets.GetAvatarTexture(player.avatarUrl, tex => {
					avatar.SetAvatarImage(tex);
				});
			} else {
				avatar.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor) player.idxColor, 10);
			}

			avatar.SetColor(player.idxColor);

			imgBkg.sprite = Assets.Get<Sprite>("game_panel_bkg_" + player.idxColor);
			robotBkg.sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);

			robotBkg.gameObject.SetActive(player.isAi);
		}

		// Setup ends with the portrait hidden, even for a null player; Activate or PlayPopin shows
		// it.
		gameObject.SetActive(false);
	}

	public void Activate() {
		gameObject.SetActive(true);
		PlayPopin(DAvatar.AvatarAnimationType.popup);
	}

	public void Deactivate() {
		gameObject.SetActive(false);
	}

	public void PlayPopout() {
		// Must come before the Adds below, because tweens stays null until KillAllTweens first
		// assigns it.
		KillAllTweens();

		if(avatar != null) {
			avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0, false);
		}

		tweens.Add(
			avatarRt.DOAnchorPos(new Vector2(avatarRt.anchoredPosition.x, -70), Data.ani.homePopout.duration, true)
				.SetCurve(Data.ani.homePopout, "y", 0.2f)
		);

		tweens.Add(
			avatarRt.DOScaleX(0, Data.ani.homePopout.duration)
				.SetCurve(Data.ani.homePopout, "scaleX", 0.1f)
		);

		tweens.Add(
			avatarRt.DOScaleY(0, Data.ani.homePopout.duration)
				.SetCurve(Data.ani.homePopout, "scaleY", 0.1f)
		);

		tweens.Add(
			imgBkg.rectTransform.DOAnchorPos(new Vector2(avatarRt.anchoredPosition.x, -150), Data.ani.homePopout.duration, true)
				.SetCurve(Data.ani.homePopout, "y", 0.1f)
		);

		tweens.Add(
			imgBkg.rectTransform.DOScaleX(0, Data.ani.homePopout.duration)
				.SetCurve(Data.ani.homePopout, "scaleX", 0)
		);

		// Only this last tween hides the portrait, so the object stays visible until this tween
		// finishes.
		tweens.Add(
			imgBkg.rectTransform.DOScaleY(0, Data.ani.homePopout.duration)
				.SetCurve(Data.ani.homePopout, "scaleY", 0)
				.OnComplete(() => { gameObject.SetActive(false); })
		);
	}

	public void PlayPopin(DAvatar.AvatarAnimationType animType = DAvatar.AvatarAnimationType.popup, float animDelay = 0.3f) {
		gameObject.SetActive(true);
		KillAllTweens();

		if(avatar != null) {
			avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0, false);
		}

		// Start values are set before each tween is built, so every pop-in plays from the same
		// collapsed state (avatar at y -70, name panel at y -150, both scaled to zero) wherever a
		// previous animation was stopped.
		avatarRt.anchoredPosition = new Vector2(0, -70);

		tweens.Add(
			avatarRt.DOAnchorPos(new Vector2(avatarRt.anchoredPosition.x, 0), Data.ani.homePopin.duration, true)
				.SetCurve(Data.ani.homePopin, "y", 0.1f)
		);

		avatarRt.localScale = new Vector3(0, 0, 1);

		tweens.Add(
			avatarRt.DOScaleX(1, Data.ani.homePopin.duration)
				.SetCurve(Data.ani.homePopin, "scaleX", 0)
		);

		tweens.Add(
			avatarRt.DOScaleY(1, Data.ani.homePopin.duration)
				.SetCurve(Data.ani.homePopin, "scaleY", 0)
		);

		imgBkg.rectTransform.anchoredPosition = new Vector2(imgBkg.rectTransform.anchoredPosition.x, -150);

		tweens.Add(
			imgBkg.rectTransform.DOAnchorPos(new Vector2(imgBkg.rectTransform.anchoredPosition.x, -110), Data.ani.homePopin.duration, true)
				.SetCurve(Data.ani.homePopin, "y", 0)
		);

		imgBkg.rectTransform.localScale = new Vector3(0, 0, 1);

		tweens.Add(
			imgBkg.rectTransform.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0)
		);

		tweens.Add(
			imgBkg.rectTransform.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0)
		);

		needPopIn = true;
	}

	public void PlayAnimation(DAvatar.AvatarAnimationType animType, float delay = 0) {
		avatar.Animation().PlayRandomAnimation(animType, delay, true);
	}

	void KillAllTweens() {
		if(tweens != null) {
			foreach (Tweener t in tweens) {
				// Kill(false) stops each tween where it is without jumping it to its end value.
				t.Kill(false);
			}
		}

		// Assigns a new list rather than clearing the old one, which also covers the first call
		// when the field is still null.
		tweens = new List<Tweener>();
	}

	public void ClearAvatar() {
		avatar.UnloadAvatar();
	}
}
