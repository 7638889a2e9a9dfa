/*
 * Fills a notification popup with one or two player avatars, a name, a message and optional tick
 * and cross buttons, then opens the shared overlay popup with the caller's callback. Init looks up
 * the child elements once, sets the hover behaviour of both buttons and hides the auto-ignore
 * selector. OpenNotificationInfo writes into those references, so it must run after Init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class PopupContent_friendsMessage : PopupContent
{
    Image ring, ring2;
    RawImage avatar, avatar2;
    TextMeshProUGUI txtName, txtInfo;
    [HideInInspector] public HoverButton btnOk, btnNo;
    [HideInInspector] public Button btnSkip;
    [HideInInspector] public AutoSelectOther btnIgnore;

    public override void Init()
    {
        base.Init();

        txtName = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "txt/txtName");
        txtInfo = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "txt/txtInfo");

        ring = Ui_BaseCore.Get<Image>(gameObject, "ring");
        avatar = Ui_BaseCore.Get<RawImage>(gameObject, "ring/mask/avatar");

        ring2 = Ui_BaseCore.Get<Image>(gameObject, "ring2");
        avatar2 = Ui_BaseCore.Get<RawImage>(ring2.gameObject, "mask/avatar");

        btnOk = Ui_BaseCore.Get<HoverButton>(gameObject, "btnOk");
        btnNo = Ui_BaseCore.Get<HoverButton>(gameObject, "btnNo");
        btnSkip = Ui_BaseCore.Get<Button>(gameObject, "btnSkip");

        btnOk.hover.canTriggerAutoscroll = false;
        btnNo.hover.canTriggerAutoscroll = false;

        btnOk.hover.scaleHover = 1.4f;
        btnNo.hover.scaleHover = 1.4f;
        btnOk.hover.scalePulse = 3f;
        btnNo.hover.scalePulse = 3f;

        btnIgnore = Ui_BaseCore.Get<AutoSelectOther>(gameObject, "btnAutoIgnore");
        btnIgnore.gameObject.SetActive(false);
    }

    public void OpenNotificationInfo(long avatarID, string avatarUrl, string name, int colorIdx, string text, bool showTick, bool showCross, System.Action<UiModule_popup.eResponse> callback)
    {
        // This overload sends null for the second name, which hides the second ring, so the -1 id
        // is never used as an avatar index.
        OpenNotificationInfo(avatarID, avatarUrl, name, colorIdx, -1, null, null, -1, text, showTick, showCross, callback);
    }

    public void OpenNotificationInfo(long avatarID1, string avatarUrl1, string name1, int colorIdx1, long avatarID2, string avatarUrl2, string name2, int colorIdx2, string text, bool showTick, bool showCross, System.Action<UiModule_popup.eResponse> callback)
    {
        Debug.Log("Notification popup");
        txtName.text = name1;
        // The ring sprite name is built from the colour index, so colorIdx1 = 3 looks up
        // "ring_ingame_large_3".
        ring.sprite = Assets.Get<Sprite>("ring_ingame_large_" + colorIdx1);
        // With no URL, the avatar comes from the local avatar table, indexed by the id cast to
        // int. With a URL, the texture arrives through a callback, and the previous texture stays
        // on screen until then.
        if (string.IsNullOrEmpty(avatarUrl1))
            avatar.texture = Data.avatars[(int)avatarID1].GetThumbnail();
        else
            Assets.GetAvatarTexture(avatarUrl1, tex => avatar.texture = tex);
        
        // Only name2 decides whether the second ring shows, not its URL or id.
        if (string.IsNullOrEmpty(name2))
        {
            ring2.gameObject.SetActive(false);
        }
        else
        {
            ring2.gameObject.SetActive(true);
            ring2.sprite = Assets.Get<Sprite>("ring_ingame_large_" + colorIdx2);
            if (string.IsNullOrEmpty(avatarUrl2))
                avatar2.texture = Data.avatars[(int)avatarID2].GetThumbnail();
            else
                Assets.GetAvatarTexture(avatarUrl2, tex => avatar2.texture = tex);
        }
        
        txtInfo.text = text;
        btnOk.gameObject.SetActive(showTick);
        btnNo.gameObject.SetActive(showCross);

        // The popup always opens as the info type with the friend-request copy, whatever text was
        // passed. The callback goes straight through to the popup.
        UiManager.overlay.popup.Open(UiModule_popup.eType.info, false, false, callback, eContent.friendMessage, Data.copy.popup_friendRequest);
    }

    /// <summary>
    /// This matches AutoSelectOther's handler shape. It triggers the popup's skip action and
    /// returns no Selectable.
    /// </summary>
    Selectable OnIgnoreSelect(AutoSelectOther autoSelector, MoveDirection direction)
    {
        UiManager.overlay.popup.OnClickSkip();
        return null;
    }
}
