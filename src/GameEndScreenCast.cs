/*
 * Shows the end-of-game result for the device player. Setup stores the focused player and a win
 * flag, and Enter reads them after base activation. Enter picks a victory or defeat title and
 * darkness overlay, then fills the name, colours and either an animated character or a profile
 * picture from GameManager's device player. Exit clears the picture and character again. Init must
 * run before Enter, because it looks up every child element Enter writes to.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class GameEndScreenCast : BaseSpinnerScreenCast {

	private Player playerFocus;
	private bool isWinner;

	private TextMeshProUGUI txtTitle;
	private TextMeshProUGUI txtName;
	private Image ringBkg;
	private Image nameBkg;
	private RawImage avatar;
	private CharacterAnimation characterAnimation;
	private GameObject darkness;

	public GameEndScreenCast(): base(BaseScreenCast.eState.gameEnd) {}

	public override void Init () {
		base.Init();
		ringBkg = Get<Image> ("iconRing");
		nameBkg = Get<Image>("bkgName");
		avatar = Get<RawImage>("iconRing/mask/iconAvatar");
		characterAnimation = Get<CharacterAnimation> ("characterAnimation");
		txtTitle = Get<TextMeshProUGUI>("txtTitle");
		txtName = Get<TextMeshProUGUI>("bkgName/text");

		darkness = Get<Transform>("darkness").gameObject;
	}

	public override void Enter() {
		base.Enter();
		// Without an earlier Setup call playerFocus stays null, and only the base activation and
		// translation happen.
		if (playerFocus != null) {

			// title
			if (playerFocus.isDevice && isWinner) {
				// Victory needs both: the focused player is the device player and won. Any other
				// case, including a winning non-device player, shows the defeat title with
				// darkness on.
				txtTitle.text = Data.copy.ui_gameEnd_titleVictory.copy;
				darkness.SetActive(false);
			} else {
				txtTitle.text = Data.copy.ui_gameEnd_titleDefeated.copy;
				darkness.SetActive(true);
			}

			// name
			txtName.text = GameManager.game.devicePlayer.name;
			txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.devicePlayer.idxColor));

			// icon
			Config.SetSpriteColor (ringBkg, GameManager.game.devicePlayer.idxColor);
			Config.SetSpriteColor (nameBkg, GameManager.game.devicePlayer.idxColor);
			// An avatarIdx of -1 or lower means no built-in character, so the ring showing a
			// picture texture is used instead.
			if (GameManager.game.devicePlayer.avatarIdx > -1) {
					ringBkg.gameObject.SetActive(false);
					characterAnimation.gameObject.SetActive(true);
					characterAnimation.SetAvatar (Data.avatars [GameManager.game.devicePlayer.avatarIdx], (Config.AvatarColor) GameManager.game.devicePlayer.idxColor, 1);
					if (playerFocus.isDevice && isWinner)
						characterAnimation.PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, 0.5f, false);
					else
						characterAnimation.PlayRandomAnimation(DAvatar.AvatarAnimationType.lose, 0.5f, false);
			} else {
				ringBkg.gameObject.SetActive(true);
				characterAnimation.gameObject.SetActive(false);
				// The signed-in user's own picture comes from RiskUser, and other players'
				// pictures are fetched by URL. Both assign the texture in a callback rather than
				// returning it.
				if (GameManager.game.devicePlayer.userId == RiskUser.UserID) {
					RiskUser.GetProfileAvatar ((tex) => avatar.texture = tex);
				} else {
					Assets.GetAvatarTexture (GameManager.game.devicePlayer.avatarUrl, (tex) => avatar.texture = tex);
				}
			}
		}
	}
	public override void Exit() {
		base.Exit();
		// Clearing both here lets a later Enter start without the previous player's picture or
		// character.
		avatar.texture = null;
		characterAnimation.ClearAvatarAndTexture();
	}

	/// <summary>
	/// Call before Enter, which reads both values.
	/// </summary>
	public void Setup (Player player, bool isWinner) {
		playerFocus = player;
		this.isWinner = isWinner;
	}
}
