/// <summary>
/// Popup content whose Init caches the reconnect text and panel and makes the cast button open an
/// external link; each OnOpen then shows or hides that text and resizes the panel.
/// </summary>
public class PopupContentNoCastDevices : PopupContent
{
	/// <summary>
	/// Read on every OnOpen, so set it before opening: true shows the reconnect text at panel
	/// height 400, false hides it at 325.
	/// </summary>
	public static bool showReconnectText;

	private TMPro.TextMeshProUGUI txtReconnect;

	private UnityEngine.RectTransform panel;

	public PopupContentNoCastDevices()
	{
	}

	public override void Init()
	{
		base.Init();
		this.panel = this.gameObject.GetComponent<UnityEngine.RectTransform>();
		this.txtReconnect = BaseCore.Get<TMPro.TextMeshProUGUI>(base.gameObject, "txtReconnect");
		BaseCore.Get<UnityEngine.UI.Button>(base.gameObject, "btnCast").onClick.AddListener(delegate
		{
			Main.OpenUrl("http://www.chromecast.com/tv", Main.LinkType.External, null);
		});
	}

	public override void OnOpen()
	{
		base.OnOpen();
		this.txtReconnect.enabled = PopupContentNoCastDevices.showReconnectText;
		ExtentionsTransform.height(this.panel, (!PopupContentNoCastDevices.showReconnectText) ? 325f : 400f);
	}

	public override void OnClose()
	{
		base.OnClose();
	}
}
