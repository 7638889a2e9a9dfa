/*
 * Controls one player slot on the cast lobby screen. A slot is empty, waiting (a spinning
 * placeholder) or active (name panel and avatar ring). SetState switches between these by scaling
 * the placeholder in or out and popping the avatar ring in. Setup fills the slot from a
 * PlayerSelectInfo and does nothing when the same player comes in again with the same colour and
 * avatar. The owning screen calls UpdateSpinner every frame while the slot waits. A pop-in sets a
 * flag that makes the next built-in avatar setup play a popup animation once.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerSelectItemCast
{

    /// <summary>
    /// Public so the screen can check each frame whether this slot is waiting and needs its spinner
    /// turned.
    /// </summary>
    public PlayerSelectItem.eState state = PlayerSelectItem.eState.empty;
    protected PlayerSelectItem.eState prevState = PlayerSelectItem.eState.empty;
    TextMeshProUGUI txtName;
    Image imgBkg;
    Image robotBkg;
    Transform spinner;
    AvatarRing avatar;
    RectTransform avatarRing;
    GameObject gameObject;
    List<Tweener> tweens;

    RectTransform trWaiting;
    PlayerSelectInfo player;

    /// <summary>
    /// Colour and avatar last applied, used by Setup's early exit. Both are -2 when there is no
    /// player, which differs from the -1 custom-avatar marker.
    /// </summary>
    int idxColour;
    int idxAvatar;
    /// <summary>
    /// Set by PlayPopin and cleared by SetupAvatar once the popup animation has played.
    /// </summary>
    bool needPopIn = false;
    /// <summary>
    /// The single scale tween on the waiting placeholder. Each new one kills the last so two never
    /// run together.
    /// </summary>
    Tweener waitTween;

    public PlayerSelectItemCast(GameObject go)
    {
        this.gameObject = go;
        trWaiting = BaseCore.Get<RectTransform>(go, "inactive");
        txtName = BaseCore.Get<TextMeshProUGUI>(go, "waistRing/namePanel/txtName");
        imgBkg = BaseCore.Get<Image>(go, "waistRing/namePanel");
        robotBkg = BaseCore.Get<Image>(go, "waistRing/aiPanel");
        avatar = BaseCore.Get<AvatarRing>(go, "waistRing");
        avatarRing = avatar.GetComponent<RectTransform>();
        spinner = BaseCore.Get<Transform>(go, "inactive/spinner");
        prevState = PlayerSelectItem.eState.empty;
    }

    public void UpdateSpinner()
    {

        // Turns 360 degrees per second whatever the frame rate: at 60 fps each call adds 6
        // degrees.
        spinner.Rotate(0f, 0f, 360f * Time.deltaTime);
    }

    public void Setup(int idx, PlayerSelectInfo player)
    {
        // Compares by reference and against the cached indices, so a changed colour or avatar on
        // the same object still passes.
        if (this.player != null && this.player == player && idxColour == player.idxColor && idxAvatar == player.avatarIdx) return;

        this.player = player;
        if (player != null)
        {
            idxColour = player.idxColor;
            idxAvatar = player.avatarIdx;
        }
        else
        {
            // A null player only resets the cache. The widgets keep their last content.
            idxColour = -2;
            idxAvatar = -2;
        }

        if (player != null)
        {
            avatar.gameObject.SetActive(true);
					
            txtName.text = player.name;

            txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));

            // SetupAvatar reads this.player, so the assignment above must come first.
            SetupAvatar(idx);
            Config.SetSpriteColor(imgBkg, player.idxColor);
            Config.SetSpriteColor(robotBkg, player.idxColor);
            robotBkg.gameObject.SetActive(player.type == PlayerSelectInfo.eType.robot);
            prevState = state;
        }
    }
	
    public void SetupAvatar(int index)
    {
        if (player == null) return;
		
        if (player.avatarIdx == -1)
        {
            // custom avatar
            Assets.GetAvatarTexture(player.avatarUrl, (tex) =>
            {
						
                avatar.SetAvatarImage(tex);
            });
        }
        else
        {
            // in-built avatar
            avatar.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor,index + 1);
            // The popup flag is used only on the built-in path. A custom avatar leaves it set for
            // a later call.
            if (needPopIn)
            {
                avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.3f, true);
                needPopIn = false;
            }
        }     
				
        // Applied after either path, so the colour matches even before a custom texture arrives.
        avatar.SetColor(player.idxColor);
    }

    public void SetState(PlayerSelectItem.eState newState)
    {
        // Transitions run only on a real change, but state is assigned in every case.
        if (newState != state)
        {
            if (newState == PlayerSelectItem.eState.active)
            {
                // Order matters: ActivateActive kills the scale-out tween started just before, so
                // its completion callback, which would hide the whole slot, never runs.
                DeactivateWaiting();
                ActivateActive();
            }
            else if (newState == PlayerSelectItem.eState.waiting)
            {
                // DeactivateActive hides the slot object, and ActivateWaiting turns it back on, so
                // this order leaves it visible.
                DeactivateActive();
                ActivateWaiting();
            }
            else
            {
                // Empty state: the slot hides at once, and the placeholder's scale-out hides it
                // again after 0.2 s.
                DeactivateActive();
                DeactivateWaiting();
            }
        }
        state = newState;
    }
	
    public void UnloadAvatar()
    {
        avatar.UnloadAvatar();
    }
	
	
    public void ActivateWaiting()
    {
        gameObject.SetActive(true);
        trWaiting.gameObject.SetActive(true);
        if (waitTween != null)
        {
            waitTween.Kill();
        }
        // The scale is reset to zero so the grow always starts from nothing, even when a shrink
        // was cut short.
        trWaiting.localScale = Vector3.zero;
        waitTween = trWaiting.DOScale(1, 0.2f);
    }

    public void DeactivateWaiting()
    {
        if (waitTween != null)
        {
            waitTween.Kill();
        }
        trWaiting.localScale = Vector3.one;
        // When the shrink completes, both the placeholder and the whole slot are hidden.
        waitTween = trWaiting.DOScale(0, 0.2f).OnComplete(() =>
        {
            trWaiting.gameObject.SetActive(false);
            gameObject.SetActive(false);
        });
    }
	
	
    public void ActivateActive()
    {
        // The placeholder is hidden at once here, because killing its tween skips the hide in
        // DeactivateWaiting.
        if (waitTween != null)
        {
            waitTween.Kill();
            trWaiting.gameObject.SetActive(false);
        }
			
        gameObject.SetActive(true);
        avatarRing.gameObject.SetActive(true);
        PlayPopin();
    }
	
    public void DeactivateActive()
    {
        avatarRing.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
	
    /// <summary>
    /// Only the avatar ring is hidden on completion. The slot object stays active and the panel
    /// drops to -130.
    /// </summary>
    public void PlayPopout()
    {
        KillAllTweens();
		
        tweens.Add(avatarRing.DOAnchorPos(new Vector2(avatarRing.anchoredPosition.x, -70f), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", 0.2f));
        tweens.Add(avatarRing.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0.1f));
        tweens.Add(avatarRing.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0.1f));

        tweens.Add(imgBkg.rectTransform.DOAnchorPos(new Vector2(avatarRing.anchoredPosition.x, -130f), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", 0.1f));
        tweens.Add(imgBkg.rectTransform.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX"));
        tweens.Add(imgBkg.rectTransform.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY").OnComplete(() =>
        {
            avatarRing.gameObject.SetActive(false);
        }));
    }		
	
    /// <summary>
    /// Same pop-in as the game portrait, with the panel rising from -130 to -80. It also arms the
    /// popup for the next SetupAvatar.
    /// </summary>
    public void PlayPopin()
    {
        KillAllTweens();
		
        avatarRing.anchoredPosition = new Vector2(0, -70f);
        tweens.Add(avatarRing.DOAnchorPos(new Vector2(avatarRing.anchoredPosition.x, 0f), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f));

        avatarRing.localScale = new Vector3(0, 0, 1f);
        tweens.Add(avatarRing.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX"));
        tweens.Add(avatarRing.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY"));

        imgBkg.rectTransform.anchoredPosition = new Vector2(imgBkg.rectTransform.anchoredPosition.x, -130f);
        tweens.Add(imgBkg.rectTransform.DOAnchorPos(new Vector2(imgBkg.rectTransform.anchoredPosition.x, -80f), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y"));

        imgBkg.rectTransform.localScale = new Vector3(0, 0, 1f);
        tweens.Add(imgBkg.rectTransform.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX"));
        tweens.Add(imgBkg.rectTransform.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY"));

        needPopIn = true;
    }
	
    /// <summary>
    /// Kills every stored tween and creates the list on first use, so both pop methods call it
    /// before adding tweens.
    /// </summary>
    private void KillAllTweens()
    {
        if (tweens != null)
        {
            foreach (var tween in tweens)
            {
                tween.Kill();
            }
        }
        tweens = new List<Tweener>();
    }



}
