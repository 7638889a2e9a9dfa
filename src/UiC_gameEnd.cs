/*
 * End-of-game cast screen built on the spinning glow. Setup stores the focused player and whether
 * they won, and Enter reads both: the title and the darkness overlay depend on that pair. The
 * name, color-keyed sprites and avatar come from the device player of the current game. A player
 * with an avatar index gets an animated character playing a victory or lose animation. Anyone else
 * gets a ring whose texture arrives through a callback. Exit clears both avatar displays so the
 * next Enter starts blank.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiC_gameEnd : UiC_spinningGlow
{
    private Player playerFocus = null;
    private bool isWinner = false;

    private TextMeshProUGUI txtTitle = null;
    private TextMeshProUGUI txtName = null;
    private Image ringBkg = null;
    private Image nameBkg = null;
    private RawImage avatar = null;
    private CharacterAnimation characterAnimation = null;
    private GameObject darkness = null;

    public UiC_gameEnd() : base(eState.gameEnd)
    {
        
    }
    public override void Init()
    {
        base.Init();

        ringBkg = Get<Image>("iconRing");
        nameBkg = Get<Image>("bkgName");
        avatar = Get<RawImage>("iconRing/mask/iconAvatar");
        characterAnimation = Get<CharacterAnimation>("characterAnimation");
        txtTitle = Get<TextMeshProUGUI>("txtTitle");
        txtName = Get<TextMeshProUGUI>("bkgName/text");

        darkness = Get<Transform>("darkness").gameObject;
    }
    public override void Enter()
    {
        base.Enter();

        // With no focused player set, Enter changes nothing, and the screen keeps whatever content
        // it had before.
        if (playerFocus != null)
        {
            // The victory title shows only when the focused player is the device player and won.
            // Every other case shows the defeated title with the darkness overlay on.
            if (playerFocus.isDevice && isWinner)
            {
                txtTitle.text = Data.copy.ui_gameEnd_titleVictory.copy;
                darkness.SetActive(false);
            }
            else
            {
                txtTitle.text = Data.copy.ui_gameEnd_titleDefeated.copy;
                darkness.SetActive(true);
            }

            txtName.text = GameManager.game.playerDevice.name;
            txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.playerDevice.idxColor));

            // Sprite names end in the color index, so index 2 loads "ring_ingame_large_2" and
            // "game_panel_bkg_2".
            ringBkg.sprite = Assets.Get<Sprite>("ring_ingame_large_" + GameManager.game.playerDevice.idxColor);
            nameBkg.sprite = Assets.Get<Sprite>("game_panel_bkg_" + GameManager.game.playerDevice.idxColor);

            // An index of 0 or more selects an entry in Data.avatars. An index of -1 or lower
            // falls back to the picture avatar inside the ring.
            if (GameManager.game.playerDevice.avatarIdx > -1)
            {
                ringBkg.gameObject.SetActive(false);
                characterAnimation.gameObject.SetActive(true);

                characterAnimation.SetAvatar((DAvatar)Data.avatars[GameManager.game.playerDevice.avatarIdx], (Config.AvatarColor)GameManager.game.playerDevice.idxColor);

                if (playerFocus.isDevice && isWinner)
                {
                    characterAnimation.PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, ignoreIdle:false);
                }
                else
                {
                    characterAnimation.PlayRandomAnimation(DAvatar.AvatarAnimationType.lose, ignoreIdle: false);
                }
            }
            else
            {
                ringBkg.gameObject.SetActive(true);
                characterAnimation.gameObject.SetActive(false);

                // The local user's own picture comes from the profile, and any other player's is
                // fetched by URL. In both cases the texture is assigned in the callback.
                if (GameManager.game.playerDevice.userId == RiskUser.UserID)
                {
                    RiskUser.GetProfileAvatar((tex) => { avatar.texture = tex; });
                }
                else
                {
                    Assets.GetAvatarTexture(GameManager.game.playerDevice.avatarUrl, (tex) => { avatar.texture = tex; });
                }
            }   
        }
    }
    public override void Exit()
    {
        base.Exit();
        avatar.texture = null;
        characterAnimation.ClearAvatarAndTexture();
    }

    /// <summary>
    /// Must be called before Enter for the title and avatar to reflect this player.
    /// </summary>
    public void Setup(Player player, bool isWinner)
    {
        this.playerFocus = player;
        this.isWinner = isWinner;
    }
}
