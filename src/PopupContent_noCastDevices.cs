/*
 * Shows a notice that no cast devices were found, and its button opens an external page. On each
 * open, a static flag decides whether the reconnect text appears.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Util;

public class PopupContent_noCastDevices : PopupContent
{
    /// <summary>
    /// OnOpen reads this, so set it before the popup opens.
    /// </summary>
    public static bool showReconnectText;
    TextMeshProUGUI txtReconnect;
    RectTransform panel;

    public override void Init()
    {
        base.Init();

        panel = gameObject.GetComponent<RectTransform>();
        txtReconnect = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "txtReconnect");
        Ui_BaseCore.Get<Button>(gameObject, "btnCast").onClick.AddListener(() => { Main.OpenUrl("http://www.chromecast.com/tv", Main.LinkType.External, null); });
    }

    public override void OnOpen()
    {
        base.OnOpen();

        txtReconnect.enabled = showReconnectText;
        // The panel is 400 high with the reconnect text and 325 without it.
        panel.height(showReconnectText ? 400f : 325f);
    }

    public override void OnClose()
    {
        base.OnClose();
    }
}
