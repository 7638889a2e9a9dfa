/*
 * Manages one country's marker on the game canvas: the owner's piece icon, the troop count and the
 * territory name. The constructor captures the main camera, the game canvas and the screen size
 * once and registers itself on the country. Update projects the country position with those cached
 * values each frame. Setting player or units updates this marker and forwards the same value to
 * the paired cast label, so both views stay in step.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class UiModule_mapUiLabel_App:UiModule_mapUi
{
	public TextMeshProUGUI txtUnits;
	public TextMeshProUGUI txtTerritory;
	public Image imgIcon;
	Player _player;
	UiModule_mapUiLabel_Cast castItem;
	int _units;
	bool labelVisibility;
	public CmpCountry country;
	string _sprite = string.Empty;
	public int idxImg;
	public int idxTxt;
	Canvas cachedCanvas;
	Camera cachedCamera;
	Vector3 posScreen = Vector3.zero;
	float cachedScreenWidth, cachedScreenHeight;
	public UiModule_mapUiLabel_App(Transform trParent, CmpCountry country, Image imgIcon,TextMeshProUGUI txtUnits, TextMeshProUGUI txtTerritory, UiModule_mapUiLabel_Cast castItem)
	{
		this.country = country;
		this.imgIcon = imgIcon;
		this.txtUnits = txtUnits;
		this.txtTerritory = txtTerritory;
		this.castItem = castItem;
		// Starting from the icon's current sprite name lets the sprite setter skip work when asked
		// for the same sprite.
		_sprite = imgIcon.sprite.name;
		cachedCamera = Camera.main;
		cachedCanvas = UiManager.game.canvas;
		cachedScreenWidth = Screen.width;
		cachedScreenHeight = Screen.height;
		country.labelApp = this;
	}
	public override void Update ()
	{
		if (!isVisible)
		{
			return;
		}
		if (country == null) { 
			return;
		}
		// Territory names appear only when the setting is on and the game camera allows labels,
		// and their opacity follows the camera value either way.
		TerritoryNameVisible (Settings.territoryNames ? UiManager.game.camera.showLabels : false, UiManager.game.camera.labelOpacity);

		posScreen = UiTools.GetWorldPosViaWorldCamToGuiCam (
			cachedCamera,
			cachedCanvas,
			country.position,
			cachedScreenWidth,
			cachedScreenHeight
		) ;
		imgIcon.transform.localPosition = posScreen;
		txtUnits.transform.localPosition = posScreen;
		txtTerritory.transform.localPosition = posScreen;
		// The last assignment wins, so the territory name sits 50 units below the icon and the
		// count.
		txtTerritory.transform.localPosition = new Vector3 ( posScreen.x, posScreen.y - 50, posScreen.z );
	}
	public Player player
	{
		set{
			if(value == null)
			{
				imgIcon.enabled = false;
				castItem.img.enabled = false;
				_player = null;
			}
			else
			{
				_player = value;
				imgIcon.enabled = true;
				if(_player == null)
				{
					this.sprite = string.Empty;
				}
				else
				{
					// The sprite name is built from the player's colour index; for example, colour
					// 2 gives game_map_pieces_2.
					this.sprite = "game_map_pieces_" + _player.idxColor;
				}
				castItem.player = value;
			}
		}
	}
	string sprite
	{
		set{
			// Unchanged names are ignored. Piece sprites get a fixed pivot and a 92 by 79 size,
			// while any other sprite uses its native size and a lower pivot and is moved to the
			// top of the label depth order.
			if(_sprite != value)
			{
				if(value == string.Empty)
				{
					imgIcon.enabled = false;
				}
				else
				{
					imgIcon.sprite = Assets.Get<Sprite>(value);
					imgIcon.enabled = true;
				}
				_sprite = value;
				if(value.Contains("game_map_pieces_"))
				{
					this.imgIcon.rectTransform.pivot = new Vector2(0.5f, 0.63876f);
					this.imgIcon.rectTransform.sizeDelta = new Vector2(92, 79);
				}
				else
				{
					this.imgIcon.rectTransform.pivot = new Vector2(0.5f, 0.28f);
					this.imgIcon.SetNativeSize();
					UiManager.game.map.SetDepthToTop_labelApp(this);
				}
			}

		}
	}
	public int units
	{
		get{
			return _units;
		}
		set{
			_units = value;
			// An empty country is hidden unless the current turn belongs to the device's player.
			if(units <= 0)
			{
				if(GameManager.game.player != GameManager.game.playerDevice)
				{
					SetVisible(false);
				}
			}
			// Zero shows as blank text rather than "0".
			string str = value == 0 ? string.Empty : value.ToString();
			txtUnits.text = str;
			castItem.units = value;
		}
	}
	public bool highlighted
	{
		set{

			if(imgIcon!= null)
			{
				imgIcon.color = Color.white;
			}
		}
	}
	public override void Destroy ()
	{
		MonoBehaviour.DestroyImmediate(this.txtUnits);
		MonoBehaviour.DestroyImmediate(this.imgIcon);
		MonoBehaviour.DestroyImmediate(this.txtTerritory);
	}
	public override void SetVisible (bool isVisible)
	{
		base.SetVisible (isVisible);
		UiManager.SetUiGameObjectActive(this.txtTerritory.gameObject, isVisible);
		UiManager.SetUiGameObjectActive(this.imgIcon.gameObject, isVisible);
		UiManager.SetUiGameObjectActive(this.txtUnits.gameObject, isVisible);

	}
	public void TerritoryNameVisible ( bool isVisible, float labelOpacity )
	{
		UiManager.SetUiGameObjectActive(this.txtTerritory.gameObject, isVisible);
		Color imgColor = this.txtTerritory.gameObject.GetComponent<TextMeshProUGUI> ().color;
		imgColor.a = labelOpacity;
		this.txtTerritory.gameObject.GetComponent<TextMeshProUGUI>().color = imgColor;
	}
}
