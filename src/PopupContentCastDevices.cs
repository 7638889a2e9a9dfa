/*
 * Lists available cast devices in a pool of ten rows and connects to the one clicked. Init clones
 * the single template row nine times and binds each row's button to its fixed index.
 * OnUpdateDevices fills rows from a device list, keeps each device id in castIds at the same
 * index, and hides the rest. OnOpen refreshes from UIManagerCast.castDevices; a click connects
 * with the stored id and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Google.Cast.RemoteDisplay;

public class PopupContentCastDevices : PopupContent
{
	/// <summary>
	/// Fixed pool size: with more than ten devices, only the first ten get a row.
	/// </summary>
	GameObject[] goItems = new GameObject[10];
	Scrollbar scrollbar;

    string[] castIds = new string[10];

    public override void Init()
	{
		base.Init ();

		goItems [0] = BaseCore.Get<Transform> (gameObject, "Mask/scrollContent/itemCast0").gameObject;
		for (int i = 1; i < goItems.Length; i++) {
			goItems [i] = GameObject.Instantiate(goItems[0].gameObject);
			goItems [i].transform.SetParent (goItems [0].transform.parent);
			goItems [i].transform.localScale = Vector3.one;
		}

		for (int i = 0; i < goItems.Length; i++) {
            castIds[i] = string.Empty;

			// Each listener captures its own copy, so row 3 reports 3 rather than the loop's final
			// value.
			int idx = i;
			Button btn = BaseCore.Get<Button> (goItems [i], "btn");
			btn.onClick.AddListener (() => {
                OnClickItem(idx);
			});
		}
			
		scrollbar = BaseCore.Get<Scrollbar> (gameObject, "Scrollbar");
	}

	public override void OnOpen ()
	{
		base.OnOpen ();

        OnUpdateDevices(UIManagerCast.castDevices);
	}

    public void OnUpdateDevices(IList<CastDevice> castDevices)
	{
        for (int i = 0; i < goItems.Length; i++)
        {
            // Dirty the model components
            TMPro.TextMeshProUGUI name = BaseCore.Get<TMPro.TextMeshProUGUI>(goItems[i], "txtName");
            TMPro.TextMeshProFont fontOriginName = name.font;
            TMPro.TextMeshProUGUI description = BaseCore.Get<TMPro.TextMeshProUGUI>(goItems[i], "txtDescription");
            TMPro.TextMeshProFont fontOriginDesc = description.font;

            if (i < castDevices.Count)
            {
                goItems[i].SetActive(true);
                // Each font is swapped away and restored, so both end with their original fonts;
                // only the reassignment matters.
                name.font = fontOriginDesc;
                name.font = fontOriginName;
                description.font = fontOriginName;
                description.font = fontOriginDesc;
                name.text = castDevices[i].DeviceName;
                    
                string statusString = castDevices[i].Status;
                // An empty status falls back to the Chromecast copy string.
                description.text = statusString == string.Empty ? Data.copy.popup_castChromecast.copy : statusString;

                Debug.Log("Device Status: " + statusString);
					
                // The divider shows on every filled row except the last; with three devices, rows
                // 0 and 1 get a line.
                BaseCore.Get<Image>(goItems[i], "imgLine").enabled = i < castDevices.Count - 1;

                castIds[i] = castDevices[i].DeviceId;
            }
            else
            {
                goItems[i].SetActive(false);
                castIds[i] = string.Empty;
            }
        }

        // Enable depending upon if the items will overflow
        scrollbar.gameObject.SetActive(castDevices.Count > 2);
    }

    /// 
    /// CALLBACKS 
    /// 

    void OnClickItem(int idx)
	{
        // idx is the row index bound in Init, and castIds holds the id written by the latest
        // OnUpdateDevices.
        UIManagerCast.Connect(castIds[idx]);
        UIManager.overlay.popup.Close();
    }
}
