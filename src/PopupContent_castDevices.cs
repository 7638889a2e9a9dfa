/*
 * Shows up to ten cast devices in a scrolling list and connects to the one the user clicks. Init
 * turns one template row into ten rows and ties each button to its row index. OnOpen and
 * OnUpdateDevices fill the rows from a device list and store each row's device id in a parallel
 * array, which OnClickItem reads to connect. Init must run first, because it fills both arrays and
 * the scrollbar reference.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Google.Cast.RemoteDisplay;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class PopupContent_castDevices : PopupContent
{
    Scrollbar scrollbar;
    GameObject[] goItems = new GameObject[10];
    string[] castIds = new string[10];

    public override void Init()
    {
        base.Init();

        goItems[0] = Ui_BaseCore.Get<Transform>(gameObject, "Mask/scrollContent/itemCast0").gameObject;
        for (int a = 1; a < goItems.Length; ++a)
        {
            // The clones are reparented under the template's parent so that all ten rows sit in
            // the same scroll content.
            goItems[a] = Instantiate(goItems[0].gameObject);
            goItems[a].transform.SetParent(goItems[0].transform.parent);
            goItems[a].transform.localScale = Vector3.one;
        }

        for (int a = 0; a < goItems.Length; ++a)
        {
            castIds[a] = string.Empty;
            // This copies the index for the lambda. A C# for-loop variable is shared across
            // iterations, so capturing a directly would hand every listener the final value, 10.
            int idx = a;
            Button btn = Ui_BaseCore.Get<Button>(goItems[a], "btn");
            btn.onClick.AddListener(() => OnClickItem(idx));
        }
        
        scrollbar = Ui_BaseCore.Get<Scrollbar>(gameObject, "Scrollbar");
    }

    public override void OnOpen()
    {
        base.OnOpen();

        OnUpdateDevices(UiChromecast.castDevices);
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    public void OnUpdateDevices(IList<CastDevice> castDevices)
    {
        for (int a = 0; a < goItems.Length; ++a)
        {
            // Devices past the tenth get no row: with 12 devices, only rows 0 to 9 are filled.
            if (a < castDevices.Count)
            {
                goItems[a].SetActive(true);
                Ui_BaseCore.Get<TMPro.TextMeshProUGUI>(goItems[a], "txtName").text = castDevices[a].DeviceName;
                Ui_BaseCore.Get<TMPro.TextMeshProUGUI>(goItems[a], "txtDescription").text = castDevices[a].Status;
                // Every visible row except the last gets a divider: with 3 devices, rows 0 and 1
                // show a line and row 2 does not.
                Ui_BaseCore.Get<Image>(goItems[a], "imgLine").enabled = a < castDevices.Count - 1;
                castIds[a] = castDevices[a].DeviceId;
            }
            else
            {
                goItems[a].SetActive(false);
                // Hidden rows drop their old id, so an earlier device list leaves no stale entry.
                castIds[a] = string.Empty;
            }
        }
        // The scrollbar appears only for more than two devices.
        scrollbar.gameObject.SetActive(castDevices.Count > 2);
    }

    void OnClickItem(int idx)
    {
        UiChromecast.Connect(castIds[idx]);
        UiManager.overlay.popup.Close();
    }
}
