/*
 * Fills a UI text element with a copy string looked up by id in Data.copy, optionally with
 * parameters set through SetParam. Check scans the table, records the match in idMatched and
 * passes the text to SetValue, which writes it to the first suitable text target on the object.
 * Because isMatched compares idMatched with id, later unforced checks skip the lookup. In the
 * editor the component draws its frame, icon and id in cyan when matched and magenta when not.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

/**
 * This is a special component that translates a UI textfield component from a data.copy string id
 * Ex.  <Component> TMPro.TextMeshProUGUI </Component>
 * Ex.  <Component> UnityEngine.UI.Text </Component>
 */
public class TranslationComponent : MonoBehaviour {
    public string id = string.Empty;
    protected List<string> stringParams;
    protected string idMatched = "ERROR";

    public virtual void Check (bool doForce = false, bool doUpdateText = true){
		if (!isMatched || doForce) {
			bool isMatched = false;
			// The match ignores case and the loop does not stop at a hit, so with duplicate ids
			// the last entry's text wins.
			for (int i = 0; i < Data.copy.Length; i++) {
				if (Data.copy [i].id.ToUpper () == this.id.ToUpper ()) {
					idMatched = this.id;
                    isMatched = true;
                    if (stringParams == null || stringParams.Count == 0) {
                        SetValue(Data.copy[i].copy);
                    } else {
                        SetValue(Data.copy[i].ListVars(stringParams));
                    }
                }
            }
            if (!isMatched) {
                idMatched = "ERROR";
                // Missing ids are only logged on forced checks, such as the one from SetParam.
                if (doForce) {
                    Debug.LogError("Copy: '" + id + "' from '" + gameObject.name + "' can not be found in Data.cs");
                }
            }
        }
    }

    protected bool isMatched {
        get { return idMatched == this.id; }
    }

    /// <summary>
    /// Tries targets in this order: TextMeshPro on this object, TextMeshPro under a Button, an
    /// InputField's Text placeholder, then any Text on this object or its children. If none exists,
    /// the value is dropped.
    /// </summary>
    protected virtual void SetValue (string v) {
        //helper function to set gameObject text for button, text or inputfield component
        TextMeshProUGUI tmp = gameObject.GetComponent<TextMeshProUGUI>();
        if (tmp != null) {
            tmp.text = v;
            return;
        }
        if (gameObject.GetComponent<Button>() != null) {
            tmp = gameObject.GetComponentInChildren<TextMeshProUGUI>();
            if (tmp != null) {
                tmp.text = v;
                return;
            }
        }
        InputField inputField = gameObject.GetComponent<InputField>();
        if (inputField != null) {
            Text placeholder = inputField.placeholder as Text;
            if (placeholder != null) {
                placeholder.text = v;
                return;
            }
        }
        Text txt = gameObject.GetComponentInChildren<Text>();
        if (txt != null) {
            txt.text = v;
            return;
        }
    }

    public void SetParam (int index, string value) {
        if (stringParams == null) {
            stringParams = new List<string>();
        }
        // Indices past the end are padded with empty strings: with 1 stored parameter, SetParam(3,
        // v) adds two empty entries and then puts v at index 3.
        if (stringParams.Count > index) {
            stringParams [index] = value;

        } else {
            //fill up list
            for (int i = stringParams.Count; i < index; i++) {
                stringParams.Add(string.Empty);
            }
            stringParams.Add(value);
        }
        // Forces a lookup so the new parameters are applied even when the id already matched.
        Check(true);
    }

    void OnDrawGizmos() {
        if (this == null || gameObject == null || !gameObject.activeSelf) {
            return;
        }
		if (!Application.isPlaying) {
			Gizmos.color = isMatched ? Color.cyan : Color.magenta;
			Rect rect = GetRect (true);
			Vector3 pos = new Vector3 (rect.x - rect.width / 2f, rect.y + rect.height / 2f) + Vector3.up*24f;
			if (IsCloseZoom) {
				Gizmos.DrawWireCube (new Vector3(rect.x, rect.y), new Vector3(rect.width, rect.height, 1f));
				ToolsGizmo.Text ( pos + Vector3.up*8f, "...."+"TR:"+id, false, Gizmos.color);
				Gizmos.DrawIcon (pos, "gizmo_icon_translate", false);
			}
		}
	}

	/// <summary>
	/// Returns a zero rect unless the object has a RectTransform under a Canvas. Otherwise x and y
	/// are the world position plus the rect's local centre, and in world mode width and height are
	/// both scaled by the canvas's x scale.
	/// </summary>
	public Rect GetRect (bool isWorld) {
        if (this == null || gameObject == null) {
            return new Rect(0f, 0f, 0f, 0f); ;
        }
		Canvas canvas = gameObject.GetComponentInParent<Canvas> ();
		if (canvas != null && gameObject.transform is RectTransform) {
			RectTransform rt = (RectTransform)gameObject.transform;

			float x = transform.position.x + rt.rect.center.x;
			float y = transform.position.y + rt.rect.center.y;
			float w = rt.rect.width;
			float h = rt.rect.height;

			if (isWorld) {
				RectTransform canvasRT = (RectTransform)canvas.transform;
				float newScale = canvasRT.localScale.x;
				w *= newScale;
				h *= newScale;
			}
			return new Rect (x, y, w, h);
		}
		return new Rect (0f, 0f, 0f, 0f);
	}

	public static bool IsCloseZoom {
		get {
			const float t = 1800f;
			if (Camera.current != null && Camera.current.orthographic) {
				// True only for an orthographic current camera whose full view height is at most
				// 1800 units. For example, size 900 gives 1800 and shows the gizmo, while size 901
				// hides it.
				return (Camera.current.orthographicSize * 2f <= t);
			}
			return false;
		}
	}
}
