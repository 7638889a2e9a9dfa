/*
 * Holds per-slot player data and the widget that shows one player slot. UiSettingsPlayersPlayer
 * adds a slot type, colour index and bot difficulty to PhotonUser. UiCSettingsPlayersUi finds its
 * child objects by path once in the constructor. Setup then fills name, panels and avatar from a
 * player, SetState switches the slot between active, waiting and hidden, and DOTween tweens
 * animate each switch. PlayPopin sets a flag that makes the next indexed avatar shown by
 * SetupAvatar play a pop-up animation, and UpdateSpinner must be called every frame to turn the
 * waiting spinner.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiSettingsPlayersPlayer : PhotonUser
{
    public enum eType { human, robot, online }                                                  // what type of player is this (robot or human)
    
    public eType type = eType.human;                
    public int idxColor;
    public Ai.eDifficulty botSkill = Ai.eDifficulty.medium;
    
    public Color color
    {
        // Indexes Config.colors directly, so idxColor must be a valid index into that array.
        get {
            return Config.colors[idxColor];
        }
    }
}

public class UiCSettingsPlayersUi
{
    public UiSettingsPlayersUi.eState state;
	protected UiSettingsPlayersUi.eState prevState;
	
    // objects
    private TextMeshProUGUI txtName;
    private Image imgBkg;
    private Image robotBkg;
    private Transform spinner;
    private CmpAvatarRing avatar;
    private RectTransform avatarRing;
    private GameObject gameObject;
    /// <summary>
    /// Created by KillAllTweens, so it stays null until PlayPopin or PlayPopout first runs.
    /// </summary>
    private List<Tweener> tweens;

    // data
    private RectTransform trWaiting;
    private UiSettingsPlayersPlayer player;
    private int idxColour;                                                                      // we need to store this temporarily because modules get recycled and the colour in the avatar object itself will have already changed by the time we want to detech if the colour has changed
    private int idxAvatar;                                                                      // we need to store this temporarily because modules get recycled and the avatar in the avatar object itself will have already changed by the time we want to detech if the avatar has changed
    /// <summary>
    /// Set by PlayPopin and consumed by the next SetupAvatar call that shows an indexed avatar.
    /// </summary>
    private bool needPopIn;
    /// <summary>
    /// The single tween for the waiting panel, kept so a new scale can cancel a pending one.
    /// </summary>
    private Tweener waitTween;

    //=========================================================================================
    // Instance                               
    //=========================================================================================
    public UiCSettingsPlayersUi(GameObject go)
    {
        gameObject = go;
        trWaiting = Ui_BaseCore.Get<RectTransform>(go, "inactive");
        txtName = Ui_BaseCore.Get<TextMeshProUGUI>(go, "waistRing/namePanel/txtName");  
        imgBkg = Ui_BaseCore.Get<Image>(go, "waistRing/namePanel");
        robotBkg = Ui_BaseCore.Get<Image>(go, "waistRing/aiPanel");
        avatar = Ui_BaseCore.Get<CmpAvatarRing>(go, "waistRing");
        avatarRing = avatar.GetComponent<RectTransform>();
        spinner = Ui_BaseCore.Get<Transform>(go, "inactive/spinner");

        prevState = UiSettingsPlayersUi.eState.empty;
    }

    //---------------------------------
    // UpdateSpinner
    //---------------------------------
    public void UpdateSpinner()
    {
        // Turns the spinner 360 degrees per second of frame time, so at 60 frames per second each
        // call adds about 6 degrees.
        spinner.Rotate(0, 0, 360 * Time.deltaTime);
    }

    //---------------------------------
    // Setup
    //---------------------------------
    public void Setup(int idx, UiSettingsPlayersPlayer player)
    {
		// Skips the refresh only when the same player object is passed and its colour and avatar
		// still match the values saved last time, since a recycled slot may hold an object whose
		// fields have changed.
		if (this.player != null && this.player == player && this.idxColour == player.idxColor && this.idxAvatar == player.avatarIdx)
		{			
			// already setup - don't need to do anything
			return;
		}
		
        this.player = player;
		
		// save for detecting changes
		if (player != null)
		{
			idxColour = player.idxColor;
			idxAvatar = player.avatarIdx;
		}
		else
		{
			// -2 marks the absence of a player and lies outside both the -1 custom-avatar value
			// and the valid indices.
			idxColour = -2;
			idxAvatar = -2;
		}
					
        if (player == null)
        {
            // A null player leaves the existing visuals as they are.
            return;
        }

        avatar.gameObject.SetActive(true);

        // bottom image
        txtName.text = player.name;
        txtName.SetFontOutline(.5f, UiColors.GetFontOutlineColor(player.idxColor));
        // index is the slot position, which SetupAvatar passes on plus one.
        SetupAvatar(idx);
        // Sprite names end with the colour index, so colour 3 loads game_panel_bkg_3 and
        // game_circle_smal_3.
        imgBkg.sprite = Assets.Get<Sprite>("game_panel_bkg_" + player.idxColor);
        robotBkg.sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);
        robotBkg.gameObject.SetActive(player.type == UiSettingsPlayersPlayer.eType.robot);
        
		// prevState is updated only when a non-null player is set up.
		prevState = state;
    }

    //---------------------------------
    // SetupAvatar
    //---------------------------------
    public void SetupAvatar(int index)
    {
        if (player == null)
        {
            return;
        }

        // -1 marks an avatar loaded from the player's avatarUrl, and the image is applied whenever
        // the texture callback fires.
        if (player.avatarIdx == -1)
        {
            // custom stored avatar
            Assets.GetAvatarTexture(player.avatarUrl, (texAvatar) =>
            {
                avatar.SetAvatarImage(texAvatar);
            });

        }
        else
        {
            // The slot index is passed one-based, so slot 0 becomes 1. The pop-in check exists
            // only in this branch, so a custom avatar leaves needPopIn set for a later call.
            avatar.SetAvatar((DAvatar)Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, index+1);

            // new colour - play popin animation
            if (needPopIn)
            {
                avatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.3f, true);
                needPopIn = false;
            }
        }

        // Applied in both branches, so the colour is set even if a custom texture has not arrived
        // yet.
        avatar.SetColor(player.idxColor);
    }

    //---------------------------------
    // SetState
    //---------------------------------
    public void SetState(UiSettingsPlayersUi.eState newState)
    {
        // Transitions run only when the state changes, but the field is assigned either way. Any
        // state other than active or waiting hides both parts.
        if (newState != state)
        {
            if (newState == UiSettingsPlayersUi.eState.active)
            {
                // DeactivateWaiting starts a scale-out. ActivateActive then kills that tween, so
                // its completion handler never hides the root, and it hides the waiting panel at
                // once.
                DeactivateWaiting();
                ActivateActive();
            }
            else if (newState == UiSettingsPlayersUi.eState.waiting)
            {
                // DeactivateActive hides the root, and ActivateWaiting reactivates it straight
                // away.
                DeactivateActive();
                ActivateWaiting();
            }
            else
            {
                DeactivateActive();
                DeactivateWaiting();
            }
        }

        state = newState;
    }

    //---------------------------------
    // UnloadAvatar	
    //---------------------------------
    public void UnloadAvatar()
    {
        avatar.UnloadAvatar();
    }

    //---------------------------------
    // ActivateWaiting
    //---------------------------------
    public void ActivateWaiting()
    {
        gameObject.SetActive(true);
        trWaiting.gameObject.SetActive(true);

        // Killing the previous tween stops a pending scale-out from hiding the panel and root
        // after this call.
        if (waitTween != null)
            waitTween.Kill();

        trWaiting.localScale = Vector3.zero;
        waitTween = trWaiting.DOScale(1, .2f);
    }
    
    //---------------------------------
    // DeactivateWaiting
    //---------------------------------
    public void DeactivateWaiting()
    {        
        if (waitTween != null)
            waitTween.Kill();
        
        // Starting from full scale makes the shrink always run the full 0.2 seconds, even if the
        // grow-in was still running.
        trWaiting.localScale = Vector3.one;
        waitTween = trWaiting.DOScale(0, .2f).OnComplete(()=>{ trWaiting.gameObject.SetActive(false); gameObject.SetActive(false); });
    }

    //---------------------------------
    // ActivateActive
    //---------------------------------
    public void ActivateActive()
    {
        // A live wait tween means the waiting panel may still be visible, so it is hidden
        // immediately instead of animated.
        if (waitTween != null)
        {
            waitTween.Kill();
            trWaiting.gameObject.SetActive(false);
        }
        
        gameObject.SetActive(true);        
        avatarRing.gameObject.SetActive(true);
        PlayPopin();
    }

    //---------------------------------
    // DeactivateActive
    //---------------------------------
    public void DeactivateActive()
    {
        avatarRing.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    //---------------------------------
    // PlayPopout
    //---------------------------------
    public void PlayPopout()
    {
        // Clears running avatar and panel tweens so they do not compete with the new ones.
        KillAllTweens();

        // Avatar
        tweens.Add(
            avatarRing.DOAnchorPos(new Vector2(avatarRing.anchoredPosition.x, -70), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", .2f)
        );

        tweens.Add(
            avatarRing.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", .1f)
        );

        tweens.Add(
            avatarRing.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", .1f)
        );

        // Panel
        tweens.Add(
            imgBkg.rectTransform.DOAnchorPos(new Vector2(avatarRing.anchoredPosition.x, -130), Data.ani.homePopout.duration, true).SetCurve(Data.ani.homePopout, "y", .1f)
        );

        tweens.Add(
            imgBkg.rectTransform.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0)
        );

        // Only this last panel tween hides the avatar ring, once the panel has finished scaling to
        // zero.
        tweens.Add(
            imgBkg.rectTransform.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0).OnComplete(()=>{
                avatarRing.gameObject.SetActive(false);
            })
        );
    }

    //---------------------------------
    // PlayPopin
    //---------------------------------
    public void PlayPopin()
    {
        // Kills running tweens, then resets each start pose so every pop-in plays the same way
        // whatever a previous pop-out left. The avatar goes from (0, -70) at zero scale up to y 0
        // at full scale.
        KillAllTweens();

        // Avatar
        avatarRing.anchoredPosition = new Vector2(0, -70); 
        tweens.Add(
            avatarRing.DOAnchorPos(new Vector2(avatarRing.anchoredPosition.x, 0), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", .1f)
        );

        avatarRing.transform.localScale = new Vector3(0, 0, 1);
        tweens.Add(
            avatarRing.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0)
        );

        tweens.Add(
            avatarRing.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0)
        );

        // Panel
        imgBkg.rectTransform.anchoredPosition = new Vector2(imgBkg.rectTransform.anchoredPosition.x, -130);
        // The panel keeps its x and rises from y -130 to -80.
        tweens.Add(
            imgBkg.rectTransform.DOAnchorPos(new Vector2(imgBkg.rectTransform.anchoredPosition.x, -80), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0)
        );

        imgBkg.rectTransform.transform.localScale = new Vector3(0, 0, 1);
        tweens.Add(
            imgBkg.rectTransform.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0)
        );

        tweens.Add(
            imgBkg.rectTransform.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0)
        );

		// Arms the avatar pop-up animation for the next SetupAvatar that shows an indexed avatar.
		needPopIn = true;
	}

    //---------------------------------
    // KillAllTweens	
    //---------------------------------
    private void KillAllTweens()
    {
        if (tweens != null)
        {
            foreach (var tween in tweens)
            {
                tween.Kill();
            }
        }

        // A new list is made even when tweens was null, which is what lets the pop-in and pop-out
        // methods add to it.
        tweens = new List<Tweener>();
    }
}
