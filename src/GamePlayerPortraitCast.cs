/*
 * Drives one player's portrait on the game screen, made of a name panel, an avatar ring and an AI
 * badge. The constructor finds these child widgets under the given GameObject by path. Setup fills
 * them from a Player and leaves the object hidden, and Activate or PlayPopin then shows it with a
 * grow-and-rise animation. PlayPopout runs the reverse animation and hides the object when its
 * last tween finishes. Each pop animation first kills the tweens kept by the one before, so the
 * two never drive the same transforms at once.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GamePlayerPortraitCast
{
    TextMeshProUGUI txtName;
    Image imgBkg;
    Image robotBkg;
    AvatarRing avatar;
    RectTransform avatarRt;
    public GameObject gameObject;
    /// <summary>
    /// Tweens started by the latest pop animation. It stays null until the first KillAllTweens
    /// call, which creates the list.
    /// </summary>
    List<Tweener> tweens;
    Player player;
    int idxColour;
    int idxAvatar;
    bool needPopIn = false;

    public GamePlayerPortraitCast(GameObject go)
    {
        this.gameObject = go;

        txtName = BaseCore.Get<TextMeshProUGUI>(go, "namePanel/txtName");
        imgBkg = BaseCore.Get<Image>(go, "namePanel");
        robotBkg = BaseCore.Get<Image>(go, "shouldersRing/aiPanel");
        avatar = BaseCore.Get<AvatarRing>(go, "shouldersRing");
        // Cached so the pop animations can move and scale the ring's rect directly.
        avatarRt = avatar.GetComponent<RectTransform>();
    }
	
    public void Setup(Player player)
    {
        // A null player leaves every widget as it was, but the portrait is still hidden at the
        // end.
        if (player != null)
        {
					
            txtName.text = player.name;
					
            txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
            // An index of -1 marks a custom avatar loaded from the player's URL. Any other value
            // indexes Data.avatars.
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
                avatar.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, 10);
				
            }
            // Runs for both avatar paths, so the ring colour follows the player even for custom
            // images.
            avatar.SetColor(player.idxColor);

            // Sprite names are built from the colour index: colour 3 loads game_panel_bkg_3 and
            // game_circle_smal_3.
            imgBkg.sprite = Assets.Get<Sprite>("game_panel_bkg_" + player.idxColor);
            robotBkg.sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);
            robotBkg.gameObject.SetActive(player.isAi);
        }
        // Setup always ends with the portrait hidden, and Activate or PlayPopin shows it again.
        gameObject.SetActive(false);
    }
	
	
    public void Activate()
    {
        gameObject.SetActive(true);
        PlayPopin();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void PlayPopout()
    {
        // Stops any pop-in still running and starts an empty tween list before this animation adds
        // to it.
        KillAllTweens();
        if (avatar != null)
        {
            avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0f, false);
        }
		
        // The avatar drops to y -70 while shrinking to zero. Each channel takes its own curve from
        // Data.ani.homePopout over the same duration.
        tweens.Add(avatarRt.DOAnchorPos(new Vector2(avatarRt.anchoredPosition.x, -70f), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", 0.2f));
        tweens.Add(avatarRt.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0.1f));
        tweens.Add(avatarRt.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0.1f));

        tweens.Add(imgBkg.rectTransform.DOAnchorPos(new Vector2(avatarRt.anchoredPosition.x, -150f), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", 0.1f));
        tweens.Add(imgBkg.rectTransform.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX"));
        // Completing this panel Y-scale tween is what hides the portrait. If PlayPopin kills the
        // tweens first, this callback never runs and the portrait stays visible.
        tweens.Add(imgBkg.rectTransform.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY").OnComplete(() =>
        {
            gameObject.SetActive(false);
        }));
    }
	
	
    public void PlayPopin(DAvatar.AvatarAnimationType animType = DAvatar.AvatarAnimationType.popup, float animDelay = 0.3f)
    {
        // The object is activated before the tweens are built, so Activate's own SetActive call is
        // repeated here on purpose for direct callers.
        gameObject.SetActive(true);
        KillAllTweens();

        if (avatar != null)
        {
            avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0f, false);
        }

        // Start poses are set before each tween, so a pop-in always begins from the same pose
        // wherever a popout stopped. The tween target then reads the freshly set x of 0.
        avatarRt.anchoredPosition = new Vector2(0, -70f);
        tweens.Add(avatarRt.DOAnchorPos(new Vector2(avatarRt.anchoredPosition.x, 0f), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f));

        avatarRt.localScale = new Vector3(0, 0, 1f);
        tweens.Add(avatarRt.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX"));
        tweens.Add(avatarRt.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY"));

        // The panel keeps its current x and rises from -150 to -110.
        imgBkg.rectTransform.anchoredPosition = new Vector2(imgBkg.rectTransform.anchoredPosition.x, -150f);
        tweens.Add(imgBkg.rectTransform.DOAnchorPos(new Vector2(imgBkg.rectTransform.anchoredPosition.x, -110f), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y"));

        imgBkg.rectTransform.localScale = new Vector3(0, 0, 1f);
        tweens.Add(imgBkg.rectTransform.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX"));
        tweens.Add(imgBkg.rectTransform.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY"));

        needPopIn = true;
    }

    /// <summary>
    /// Unlike the pop methods, this call passes its delay through and true as the last argument.
    /// </summary>
    public void PlayAnimation(DAvatar.AvatarAnimationType animType, float delay = 0)
    {
        avatar.Animation().PlayRandomAnimation(animType, delay, true);
    }


    /// <summary>
    /// Kills every stored tween and replaces the list. This is also where the list is first
    /// created, so both pop methods call it before adding tweens.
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

	
    public void ClearAvatar()
    {
        avatar.UnloadAvatar();
    }

}
