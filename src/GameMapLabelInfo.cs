/*
 * Draws one country's map label: an owner icon, a troop count and the territory name, kept over
 * the country's position each frame. The Country links back to it through labelApp, and a cast
 * item mirrors the owner and troop count. The constructor reads the camera, canvas and screen size
 * once and reuses them for every projection. The private sprite setter turns an icon name into
 * enabled state, pivot and size. On tvOS, Update drives that setter to show a troop icon for a
 * selected or hovered country.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/**
* This defines a country label and it's contents
* */
public class GameMapLabelInfo : GameMapBaseInfo
{
	public int iconIndex;
	public int labelIndex;
	private int _units;
	private string _sprite;
	private float _cachedScreenWidth, _cachedScreenHeight;
	private TextMeshProUGUI _unitsLabel;
	private TextMeshProUGUI _territoryLabel;
	private Image _icon;
	private Country _country;
	private GameMapLabelInfoCast _castItem;
	private Canvas _cachedCanvas;
	private Camera _cachedCamera;
	private Vector3 _screenPosition;
	private Player _player;

	public GameMapLabelInfo(Transform trParent, Country country, Image imgIcon, TextMeshProUGUI txtUnits, TextMeshProUGUI txtTerritory, GameMapLabelInfoCast castItem)
	{
		_country = country;
		_icon = imgIcon;
		_unitsLabel = txtUnits;
		_territoryLabel = txtTerritory;
		_castItem = castItem;
		_sprite = _icon.sprite.name;

		_cachedCamera = Camera.main;
		_cachedCanvas = UIManager.game.canvas;
		_cachedScreenWidth = Screen.width;
		_cachedScreenHeight = Screen.height;

		_country.labelApp = this;

		_screenPosition = new Vector3();
		_units = 0;	
		_sprite = string.Empty;
	}
	//GET-SET
	public TextMeshProUGUI unitsLabel {get {return _unitsLabel;}}
	public TextMeshProUGUI territoryLabel {get {return _territoryLabel;}}
	public Image icon {get {return _icon;}}
	public Country country {get {return _country;}}
	/// <summary>
	/// A null player marks the country as defeated and hides both the map icon and the cast image.
	/// A non-null player picks the sprite name "game_map_pieces_" plus its colour index. For
	/// example, index 3 gives "game_map_pieces_3", which takes the pieces layout in the sprite
	/// setter.
	/// </summary>
	public Player player
	{ 
		set
		{
			if (value == null)
			{
				//player is null, so the label is "defeated", so we disable the icons
				_icon.enabled = false;
				_castItem.img.enabled = false;
				_player = null;
			}
			else
			{
				_player = value;
				
				_icon.enabled = true;

				if (_player == null)
					this.sprite = string.Empty;
				else
				{
					this.sprite = "game_map_pieces_" + _player.idxColor;
					Config.SetSpriteColor(_icon, _player.idxColor);
				}

				_castItem.player = value;
			}	
		}
	}
	public int units
	{
		get { return _units; }
		set
		{			
			_units = value;
			
			// When there are zero or fewer troops, the whole label is hidden if the turn belongs
			// to someone other than the device player. This setter never shows the label again;
			// visibility returns only through SetVisible.
			if (units <= 0 && GameManager.game.player != GameManager.game.devicePlayer)
			{
				//city isn't being interacted with so we are low performance
				SetVisible(false);
			}

			// Zero shows an empty count. Any other value, negative ones included, is printed; for
			// example, 12 shows "12".
			string UnitLabel = value == 0 ? string.Empty : value.ToString();
			_unitsLabel.text = UnitLabel;
			_castItem.units = value;
		}
	}

	public bool highlighted {
		set {
		} 
	}

	/// <summary>
	/// Only a changed name restyles the icon. Repeated values each frame skip the layout work but
	/// still reapply the owner's colour. The setter records the name and adjusts the Image's
	/// layout; it does not assign a sprite asset itself.
	/// </summary>
	private string sprite 
	{
		set
		{
			if (_sprite != value)
			{
				if (value == string.Empty)
					_icon.enabled = false;
				else
					_icon.enabled = true;
	
				_sprite = value;
				
				// Any name containing the pieces prefix gets the fixed 92 by 79 size, with or
				// without a colour suffix. Other names, such as the troop sprite, use native size
				// and move to the top of label depth.
				if (value.Contains("game_map_pieces"))
				{
					_icon.rectTransform.pivot = new Vector2(0.5f, 0.63876f);
					_icon.rectTransform.sizeDelta = new Vector2(92, 79);
				}
				else
				{
					_icon.rectTransform.pivot = new Vector2(0.5f, 0.28f);
					_icon.SetNativeSize();
					UIManager.game.map.SetLabelDepthToTop(this);
				}
			}
			
			if (_player != null)
				Config.SetSpriteColor(_icon, _player.idxColor);
		}
	}

	public override void Update()
	{
		if (!_isVisible)
			return;
		
		if (_country == null)
			return;

		// The territory name shows only when both the user setting and the map camera allow
		// labels. Its alpha follows the camera's label opacity.
		TerritoryNameVisible(Settings.territoryNames ? UIManager.game.camera.showLabels : false, UIManager.game.camera.labelOpacity);

		// If we are in battle, and the country is the battlefront, show the troop sprite
		// otherwise, normal
		// If we are in the tv device, check targeting

		if (Platform.isTvOS && UIManager.current != null && UIManager.current.state == BaseScreen.eState.game && GameManager.game != null)
		{
			// This sprite choice runs only on tvOS while the game screen is current. Elsewhere the
			// icon keeps what the player setter gave it. In combat on the device player's turn, a
			// single selected country shows the troop sprite in the device colour, and a hovered
			// one shows it in its owner's colour.
			if (GameManager.game.player.isDevice)
			{
				if (GameManager.game.mode == GameControl.eMode.combat)
				{
					if (UIManager.game.input.selectionCount == 1 && UIManager.game.input.selectedCountries[0] == _country)
					{
						sprite = PackManager.map.spriteTroop.name;
						Config.SetSpriteColor(_icon, GameManager.game.devicePlayer.idxColor);
					}
					else if (_country.hovered)
					{
						sprite = PackManager.map.spriteTroop.name;
						Config.SetSpriteColor(_icon, _country.player.idxColor);
					}
					else if (_player != null)
					{
						sprite = "game_map_pieces";
						Config.SetSpriteColor(_icon, _player.idxColor);
					}
					else
					{
						sprite = String.Empty;
					}
				}
				else
				{
					if (_player != null)
					{
						if (_country.hovered && GameManager.game.player.isDevice)
						{
							sprite = PackManager.map.spriteTroop.name;
							Config.SetSpriteColor(_icon, GameManager.game.devicePlayer.idxColor);
						}
						else
						{
							sprite = "game_map_pieces";
							Config.SetSpriteColor(_icon, _player.idxColor);
						}
					}
					else
					{
						sprite = String.Empty;
					}
				}
			}
			else
			{
				if (_player != null)
				{
					sprite = "game_map_pieces";
					Config.SetSpriteColor(_icon, _player.idxColor);
				}
				else
				{
					sprite = String.Empty;
				}
			}
		}

		// The projection takes the camera, canvas and screen size cached in the constructor.
		_screenPosition = UiTools.GetWorldPosViaWorldCamToGuiCam(_cachedCamera, _cachedCanvas, _country.position, _cachedScreenWidth, _cachedScreenHeight);

		_icon.transform.localPosition = _screenPosition;
		_unitsLabel.transform.localPosition = _screenPosition;
		_territoryLabel.transform.localPosition = _screenPosition;

		// The icon and troop count share the projected point, and the territory name sits 50 units
		// below it.
		_territoryLabel.transform.localPosition = 
			new Vector3(_screenPosition.x, _screenPosition.y - 50.0f, _screenPosition.z);
	}
	public override void Destroy()
	{
		UnityEngine.Object.DestroyImmediate(_unitsLabel);
		UnityEngine.Object.DestroyImmediate(_icon);
		UnityEngine.Object.DestroyImmediate(_territoryLabel);
	}
	
	public override void SetVisible(bool isVisible)
	{
		base.SetVisible(isVisible);
		
		UIManager.SetUiGameObjectActive(_territoryLabel.gameObject, isVisible);
		UIManager.SetUiGameObjectActive(_icon.gameObject, isVisible);
		UIManager.SetUiGameObjectActive(_unitsLabel.gameObject, isVisible);
	}

	public void TerritoryNameVisible(bool isVisible, float labelOpacity)
	{
		UIManager.SetUiGameObjectActive(_territoryLabel.gameObject, isVisible);
		
		// Only alpha is changed; the name's colour channels are kept.
		Color act = _territoryLabel.gameObject.GetComponent<TextMeshProUGUI>().color;
		act.a = labelOpacity;
		_territoryLabel.gameObject.GetComponent<TextMeshProUGUI>().color = act;
	}
}
