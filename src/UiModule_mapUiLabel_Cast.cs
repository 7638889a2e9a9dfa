/*
 * Shows one country's troop icon and count on the cast view, following the country's transform.
 * The paired app label sets player and units through this widget. Update does nothing until the
 * inherited camera and canvas and the country are all set.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class UiModule_mapUiLabel_Cast:UiModule_mapUi
{
	public TextMeshProUGUI txt;
	public Image img;
	public CmpCountry country;
	Player _player;
	public UiModule_mapUiLabel_Cast(Image img, TextMeshProUGUI txt, CmpCountry country)
	{
		this.txt = txt;
		this.img = img;
		this.country = country;
		country.labelCast = this;
	}
	public override void Destroy ()
	{
		MonoBehaviour.DestroyImmediate(this.txt);
		MonoBehaviour.DestroyImmediate(this.img);
	}
	public override void Update ()
	{
		base.Update ();
		if(camera==null || canvas == null || country == null)
		{
			return;
		}

		// This uses the same viewport round trip as the continent label: the depth is replaced by
		// the canvas depth so the point lands on the canvas plane.
		Vector3 viewPortPoint = camera.WorldToViewportPoint(this.country.transform.position);
		viewPortPoint.z = canvas.transform.localPosition.z;
		viewPortPoint = camera.ViewportToWorldPoint(viewPortPoint);
		txt.transform.position = viewPortPoint;
		img.transform.position = viewPortPoint;
	}
	public override void SetVisible (bool isVisible)
	{
		base.SetVisible (isVisible);
		Debug.Log ("**** SET VISIBLE " + isVisible);
		// In combat mode the label stays shown even when asked to hide.
		bool show = GameManager.game.mode == GameControl.eMode.combat ? true : isVisible;
		UiManager.SetUiGameObjectActive(this.img.gameObject, show);
		UiManager.SetUiGameObjectActive(this.txt.gameObject, show);
	}
	public void ForceVisible(bool isVisible)
	{
		if(this.img!= null && this.txt != null)
		{
			this.img.gameObject.SetActive(isVisible);
			this.txt.gameObject.SetActive(isVisible);
		}
	}
	public Player player
	{
		set{
			if(value == null)
			{
				img.enabled = false;
				_player = null;
			}
			else
			{
				_player = value;
				img.enabled = true;
				// The troop sprite is picked from the map's sprite list by the player's colour
				// index.
				img.sprite = PackManager.map.spriteTroops[value.idxColor];
			}
		}
	}
	public int units
	{
		set{
			string str = value == 0 ? string.Empty : value.ToString();
			txt.text = str;
		}
	}
}
