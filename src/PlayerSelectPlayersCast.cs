/*
 * Drives one player slot on a selection screen: it binds a player's name, colour-tinted panels and
 * avatar to child objects looked up by path, and animates the slot between empty, waiting and
 * active looks with DOTween. SetState picks which hide/show pair to run on each change. The
 * waiting look scales a spinner panel in and out, while the active look pops the avatar ring and
 * name panel in from below. Ring and panel tweens share one list, so each new pop-in or pop-out
 * kills the previous set; the waiting scale tween is held on its own so it can be cut short. The
 * constructor must run first, since the other methods rely on the children it caches.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class PlayerSelectPlayersCast  {
	public PlayerSelectPlayers.eState state;
	private TextMeshProUGUI txtName;
	private Image imgBkg;
	private Image robotBkg;
	private Transform spinner;
	private AvatarRing avatar;
	private RectTransform avatarRing;
	private GameObject gameObject;
	private List<Tweener> tweens;
	private RectTransform trWaiting;
	private PlayerSelectPlayerInfo player;
	private int idxColour;
	private int idxAvatar;
	/// <summary>
	/// Set by PlayPopin and cleared by SetupAvatar after it plays the popup animation once; only
	/// indexed avatars consume it, so a URL avatar leaves it set.
	/// </summary>
	private bool needPopIn;
	private Tweener waitTween;
	protected PlayerSelectPlayers.eState prevState;
	
	public PlayerSelectPlayersCast(GameObject go) {
		this.gameObject = go;
		this.trWaiting = global::BaseCore.Get<RectTransform>(go, "inactive");
		this.txtName = global::BaseCore.Get<TextMeshProUGUI>(go, "waistRing/namePanel/txtName");
		this.imgBkg = global::BaseCore.Get<Image>(go, "waistRing/namePanel");
		this.robotBkg = global::BaseCore.Get<Image>(go, "waistRing/aiPanel");
		this.avatar = global::BaseCore.Get<AvatarRing>(go, "waistRing");
		this.avatarRing = this.avatar.GetComponent<RectTransform>();
		this.spinner = global::BaseCore.Get<Transform>(go, "inactive/spinner");
		this.prevState = PlayerSelectPlayers.eState.empty;
	}
	
	public void UpdateSpinner() {
		// Turns the spinner 360 degrees per second of frame time, so it keeps spinning only if
		// called every frame.
		this.spinner.Rotate(0f, 0f, 360f * Time.deltaTime);
	}
	
	public void Setup(int idx, PlayerSelectPlayerInfo player) {
		// Skips rebuilding when the same player object comes back with unchanged colour and avatar
		// indices; a changed index on the same object still rebuilds.
		if (this.player != null && this.player == player && this.idxColour == player.idxColor && this.idxAvatar == player.avatarIdx) {
			return;
		}
		this.player = player;
		if (player != null) {
			this.idxColour = player.idxColor;
			this.idxAvatar = player.avatarIdx;
		}
		else {
			// -2 is stored for an empty slot; the early return above also needs a stored player,
			// so the next non-null player always rebuilds.
			this.idxColour = -2;
			this.idxAvatar = -2;
		}
		if (player == null) {
			return;
		}
		this.avatar.gameObject.SetActive(true);
		this.txtName.text = player.name;
		this.txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
		this.SetupAvatar(idx);
		// Sprite names are built from the colour index, e.g. colour 3 gives "game_panel_bkg_3".
		this.imgBkg.sprite = Assets.Get<Sprite>("game_panel_bkg_" + player.idxColor);
		this.robotBkg.sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);
		this.robotBkg.gameObject.SetActive(player.type == PlayerSelectPlayerInfo.eType.robot);
		this.prevState = this.state;
	}
	
	public void SetupAvatar(int index) {
		if (this.player == null) {
			return;
		}
		// Index -1 means the picture comes from avatarUrl and is applied when the texture callback
		// fires, possibly after this method returns. Otherwise the index selects an entry in
		// Data.avatars and the slot number is passed one-based.
		if (this.player.avatarIdx == -1) {
			Assets.GetAvatarTexture(this.player.avatarUrl, (Action<Texture2D>)delegate(Texture2D tex) {
				avatar.SetAvatarImage(tex);
			});
		}
		else {
			this.avatar.SetAvatar((DAvatar)Data.avatars[this.player.avatarIdx], (Config.AvatarColor)this.player.idxColor, index + 1);
			if (this.needPopIn) {
				this.avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.3f, true);
				this.needPopIn = false;
			}
		}
		this.avatar.SetColor(this.player.idxColor);
	}
	
	public void SetState(PlayerSelectPlayers.eState newState) {
		// Transitions run only on an actual change, so repeating the current state leaves running
		// tweens alone.
		if (newState != this.state) {
			if (newState == PlayerSelectPlayers.eState.active) {
				// Order matters: DeactivateWaiting starts a shrink whose completion would hide the
				// slot, and ActivateActive then kills it without completing, so the slot stays
				// visible.
				this.DeactivateWaiting();
				this.ActivateActive();
			}
			else if (newState == PlayerSelectPlayers.eState.waiting) {
				// DeactivateActive hides the whole slot, which ActivateWaiting shows again.
				this.DeactivateActive();
				this.ActivateWaiting();
			}
			else {
				this.DeactivateActive();
				this.DeactivateWaiting();
			}
		}
		this.state = newState;
	}
	
	public void UnloadAvatar() {
		this.avatar.UnloadAvatar();
	}
	
	public void ActivateWaiting() {
		this.gameObject.SetActive(true);
		this.trWaiting.gameObject.SetActive(true);
		if (waitTween != null) {
			waitTween.Kill(false);
		}
		// Scale is reset to zero before tweening to one over 0.2 s, so the panel always grows from
		// nothing even if a killed tween left it part-way.
		this.trWaiting.localScale = Vector3.zero;
		this.waitTween = this.trWaiting.DOScale(1f, 0.2f);
	}
	
	public void DeactivateWaiting() {
		if (waitTween != null) {
			this.waitTween.Kill(false);
		}
		this.trWaiting.localScale = Vector3.one;
		// On completion both the waiting panel and the whole slot are hidden; a later Kill(false)
		// on this tween stops the callback from running.
		this.waitTween = this.trWaiting.DOScale(0f, 0.2f).OnComplete(delegate {
			trWaiting.gameObject.SetActive(false);
			gameObject.SetActive(false);
		});
	}
	
	public void ActivateActive() {
		if (waitTween != null) {
			this.waitTween.Kill(false);
			this.trWaiting.gameObject.SetActive(false);
		}
		this.gameObject.SetActive(true);
		this.avatarRing.gameObject.SetActive(true);
		this.PlayPopin();
	}
	
	public void DeactivateActive() {
		this.avatarRing.gameObject.SetActive(false);
		this.gameObject.SetActive(false);
	}
	
	public void PlayPopout() {
		// Kills the previous set first so old tweens stop driving the same transforms.
		this.KillAllTweens();
		this.tweens.Add(this.avatarRing.DOAnchorPos(new Vector2(this.avatarRing.anchoredPosition.x, -70f), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", 0.2f, false));
		this.tweens.Add(this.avatarRing.DOScaleX(0f, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0.1f, false));
		this.tweens.Add(this.avatarRing.DOScaleY(0f, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0.1f, false));
		this.tweens.Add(this.imgBkg.rectTransform.DOAnchorPos(new Vector2(this.avatarRing.anchoredPosition.x, -130f), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", 0.1f, false));
		this.tweens.Add(this.imgBkg.rectTransform.DOScaleX(0f, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0f, false));
		// Only this last tween hides the ring when it finishes.
		this.tweens.Add(this.imgBkg.rectTransform.DOScaleY(0f, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0f, false).OnComplete(delegate {
			avatarRing.gameObject.SetActive(false);
		}));
	}
	
	public void PlayPopin() {
		this.KillAllTweens();
		// The ring starts at (0, -70) at zero scale and rises to y 0 while growing to full size;
		// the name panel goes from y -130 to -80, keeping its x.
		this.avatarRing.anchoredPosition = new Vector2(0f, -70f);
		this.tweens.Add(this.avatarRing.DOAnchorPos(new Vector2(this.avatarRing.anchoredPosition.x, 0f), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f, false));
		this.avatarRing.localScale = new Vector3(0f, 0f, 1f);
		this.tweens.Add(this.avatarRing.DOScaleX(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0f, false));
		this.tweens.Add(this.avatarRing.DOScaleY(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0f, false));
		this.imgBkg.rectTransform.anchoredPosition = new Vector2(this.imgBkg.rectTransform.anchoredPosition.x, -130f);
		this.tweens.Add(this.imgBkg.rectTransform.DOAnchorPos(new Vector2(this.imgBkg.rectTransform.anchoredPosition.x, -80f), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0f, false));
		this.imgBkg.rectTransform.localScale = new Vector3(0f, 0f, 1f);
		this.tweens.Add(this.imgBkg.rectTransform.DOScaleX(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0f, false));
		this.tweens.Add(this.imgBkg.rectTransform.DOScaleY(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0f, false));
		// Makes the next SetupAvatar play a popup animation on the avatar.
		this.needPopIn = true;
	}
	
	private void KillAllTweens() {
		if (this.tweens != null) {
			foreach (Tweener current in this.tweens) {
				current.Kill(false);
			}
		}
		// A fresh list each time; the field stays null until the first pop-in or pop-out.
		this.tweens = new List<Tweener>();
	}
}
