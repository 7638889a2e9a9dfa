/*
 * Fills the friend-message popup with one or two player avatars, a name, info text and optional
 * tick and cross buttons, then opens the shared popup as friendMessage content with the caller's
 * response callback. Init caches child components and sets the two buttons' hover scaling. The
 * short OpenNotificationInfo overload forwards with -1 ids and null second-player fields, which
 * hides the second ring. Avatars come from Data.avatars when no URL is given, otherwise from an
 * asynchronous texture fetch.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Google.Cast.RemoteDisplay;
using TMPro;

public class PopupContentFriendsMessage : PopupContent
{
	Image ring;
	RawImage avatar;
	Image ring2;
	RawImage avatar2;
	TextMeshProUGUI txtName;
	TextMeshProUGUI txtInfo;

	public HoverButton btnOk;
	public HoverButton btnNo;
	public Button btnSkip;
	public AutoSelectOther btnIgnore;

    public override void Init()
	{
		base.Init ();

		txtName = BaseCore.Get<TextMeshProUGUI>(gameObject, "txt/txtName");
		txtInfo = BaseCore.Get<TextMeshProUGUI>(gameObject, "txt/txtInfo");
		ring = BaseCore.Get<Image> (gameObject, "ring");
		avatar = BaseCore.Get<RawImage>(gameObject, "ring/mask/avatar");
		ring2 = BaseCore.Get<Image> (gameObject, "ring2");
		avatar2 = BaseCore.Get<RawImage>(ring2.gameObject, "mask/avatar");

		btnOk = BaseCore.Get<HoverButton>(gameObject, "btnOk");
		btnNo = BaseCore.Get<HoverButton>(gameObject, "btnNo");
		btnSkip = BaseCore.Get<Button>(gameObject, "btnSkip");

		btnOk.hover.canTriggerAutoscroll = false;
		btnNo.hover.canTriggerAutoscroll = false;
		btnOk.hover.scaleHover = 1.4f;
		btnNo.hover.scaleHover = 1.4f;
		btnOk.hover.scalePulse = 3f;
		btnNo.hover.scalePulse = 3f;

		btnIgnore = BaseCore.Get<AutoSelectOther>(gameObject, "btnAutoIgnore");
		btnIgnore.gameObject.SetActive (false);
	}
		
	public void OpenNotificationInfo(long avatarID, string avatarUrl, string name, int colorIdx, string text, bool showTick, bool showCross, System.Action<OverlayPopup.eResponse> callback)
	{
		// A null name2 hides the second ring, so the -1 avatarID2 is never used as an index.
		OpenNotificationInfo (avatarID, avatarUrl, name, colorIdx, -1, null, null, -1, text, showTick, showCross, callback);
	}

	public void OpenNotificationInfo(long avatarID1, string avatarUrl1, string name1, int colorIdx1, long avatarID2, string avatarUrl2, string name2, int colorIdx2, string text, bool showTick, bool showCross, System.Action<OverlayPopup.eResponse> callback)
	{
		txtName.text = name1;

		Config.SetSpriteColor (ring, colorIdx1);

		if (string.IsNullOrEmpty (avatarUrl1)) {
			// Without a URL, the id is cast to int and indexes Data.avatars directly.
			avatar.texture = Data.avatars [(int)avatarID1].GetThumbnail();
		} else {
			// The texture is assigned only in the callback; nothing clears the previous texture
			// beforehand.
			Assets.GetAvatarTexture (avatarUrl1, (Texture2D tex) =>  {
				avatar.texture = tex;
			});
		}

		// The second player shows only when name2 is non-empty; otherwise its other fields are
		// ignored.
		if (string.IsNullOrEmpty (name2)) {
			ring2.gameObject.SetActive (false);
		} else {
			ring2.gameObject.SetActive (true);
			Config.SetSpriteColor (ring2, colorIdx2);
			if (string.IsNullOrEmpty (avatarUrl2)) {
				avatar2.texture = Data.avatars [(int)avatarID2].GetThumbnail ();
			} else {
				Assets.GetAvatarTexture (avatarUrl2, (Texture2D tex) => {
					avatar2.texture = tex;
				});
			}
		}

		txtInfo.text = text;
		btnOk.gameObject.SetActive (showTick);
		btnNo.gameObject.SetActive (showCross);

		// Opening comes last, after every field is set, and the caller's callback goes to the
		// popup.
		UIManager.overlay.popup.Open (OverlayPopup.eType.info, false, false, callback, PopupContent.eContent.friendMessage,
			Data.copy.popup_friendRequest);
	}

    UnityEngine.UI.Selectable OnIgnoreSelect(AutoSelectOther autoSelector, MoveDirection direction)
    {
        // Moving onto the ignore control acts as a skip click; null gives no other selection.
        UIManager.overlay.popup.OnClickSkip();
        return null;
    }
}
