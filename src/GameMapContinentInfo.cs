/*
 * Places a continent's bonus icon, bonus text, name icon and name text over one fixed world point
 * and keeps them there each frame. The constructor fixes that point and links itself to the
 * continent through appContinent. Update projects the point into canvas space, and SetVisible and
 * Destroy act on all four widgets together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameMapContinentInfo : GameMapBaseInfo
{
	private Image _bonusIcon;
	private TextMeshProUGUI _bonusLabel;
	private Image _nameIcon;
	private TextMeshProUGUI _nameLabel;
	private Continent _continent;
	private Vector3 _center;

	public GameMapContinentInfo(Continent continent, Image imgBonus, TextMeshProUGUI txtBonus, Image imgLabel, TextMeshProUGUI txtLabel)
	{
		_continent = continent;
		_bonusIcon = imgBonus;
		_bonusLabel = txtBonus;
		_nameIcon = imgLabel;
		_nameLabel = txtLabel;

		// The bonus icon is tinted by the continent's index, so that index must be within
		// Config.colorsContinent.
		_bonusIcon.color = Config.colorsContinent[continent.index];

		// The centre is computed only here. It is the continent's label position when the pack
		// asks for it, otherwise the middle of the mesh bounds. Nothing shown recomputes it later.
		if (PackManager.pack.IsContinentUseCCCenter(continent))
			_center = continent.labelPos;
		else
			_center = continent.GetComponent<MeshRenderer>().bounds.center;

		_continent.appContinent = this;
	}
	//PUBLIC
	public override void Destroy()
	{
		Object.DestroyImmediate(_bonusIcon);
		Object.DestroyImmediate(_bonusLabel);
		Object.DestroyImmediate(_nameIcon);
		Object.DestroyImmediate(_nameLabel);
	}

	public override void Update()
	{
		base.Update();

		// This is recomputed on every Update through the main camera, so the widgets follow camera
		// pans and zooms.
		Vector2 positions = UiTools.GetWorldPosViaWorldCamToGuiCam(Camera.main, UIManager.game.canvas, _center);

		_bonusIcon.transform.localPosition = new Vector3(positions.x, positions.y);
		_bonusLabel.transform.localPosition = new Vector3(positions.x, positions.y);
		_nameIcon.transform.localPosition = new Vector3(positions.x, positions.y);
		_nameLabel.transform.localPosition = new Vector3(positions.x, positions.y);
	}

	public override void SetVisible(bool isVisible)
	{
		base.SetVisible(isVisible);
		UIManager.SetUiGameObjectActive(_bonusIcon.gameObject, isVisible);
		UIManager.SetUiGameObjectActive(_bonusLabel.gameObject, isVisible);
		UIManager.SetUiGameObjectActive(_nameIcon.gameObject, isVisible);
		UIManager.SetUiGameObjectActive(_nameLabel.gameObject, isVisible);
	}
}
