/*
 * Keeps a country's troop marker (an image and a unit-count text) placed over the country on the
 * map, and shows who owns it and how many units it holds. The constructor registers the instance
 * as country.labelCast. Update reprojects the country's world position onto the canvas depth each
 * frame, and the player and units setters change what the marker shows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameMapLabelInfoCast : GameMapBaseInfo{

	public TextMeshProUGUI txt;
	public Image img;

	public Country country;

	public GameMapLabelInfoCast(Image img, TextMeshProUGUI txt, Country country)
    {
		this.txt = txt;
		this.img = img;
		this.country = country;

		country.labelCast = this;
	}

	#region override

	public override void Destroy() 
	{
		// Only the txt and img components are destroyed here, not the GameObjects that carry them.
		GameObject.DestroyImmediate(txt);
		GameObject.DestroyImmediate(img);
	}

	public override void Update() 
	{
		base.Update();

		// Positioning is skipped until camera, canvas and country are all set.
		if (camera == null || canvas == null || country == null)
			return;

		var viewport = camera.WorldToViewportPoint(country.transform.position);
		viewport.z = canvas.transform.localPosition.z;

		var screen = camera.ViewportToWorldPoint(viewport);

		txt.transform.position = screen;
		img.transform.position = screen;
	}

    public override void SetVisible(bool isVisible)
    {
        base.SetVisible(isVisible);
        Debug.Log("**** SET VISIBLE " + isVisible);

		// In combat mode the marker stays visible whatever isVisible says.
		bool visible = GameManager.game.mode == GameControl.eMode.combat ? true : isVisible;

        UIManager.SetUiGameObjectActive(img.gameObject, visible);
        UIManager.SetUiGameObjectActive(txt.gameObject, visible);
    }

    #endregion

    #region external

    public void ForceVisible(bool isVisible)
    {
		if(img != null && txt != null)
        {
            img.gameObject.SetActive(isVisible);
            txt.gameObject.SetActive(isVisible);
        }
    }

	#endregion


	#region additional accessors

	Player _player;
	public Player player {
		set { 
			
			// A null player hides the troop image but leaves the count text unchanged.
			if (value == null) {

				img.enabled = false;
				_player = null;

			} else {

                _player = value;

                img.enabled = true;
                img.sprite = PackManager.map.spriteTroop;
                // The troop sprite is tinted with the player's colour index.
                Config.SetSpriteColor(img, value.idxColor);
            }
		}
	}

	public int units {
		set {
			// A count of zero shows an empty text instead of "0".
			txt.text = (value == 0 ? string.Empty : value.ToString());
		}
	}

	#endregion

}
