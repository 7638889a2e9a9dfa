/*
 * Keeps a continent's bonus image, bonus text, label image and label text pinned over the
 * continent on the game canvas. The constructor fixes a world-space anchor once and registers the
 * widget on the continent. Each Update then projects that anchor through the main camera onto the
 * canvas, and SetVisible toggles all four elements together.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class UiModule_mapUiContinent_App:UiModule_mapUi
{
	Image imgBonus;
	TextMeshProUGUI txtBonus;
	Image imgLabel;
	TextMeshProUGUI txtLabel;
	CmpContinent continent;
	Vector3 center;
	public UiModule_mapUiContinent_App(CmpContinent continent, Image imgBonus, TextMeshProUGUI txtBonus, Image imgLabel, TextMeshProUGUI txtLabel)
	{
		this.continent = continent;
		this.imgBonus = imgBonus;
		this.txtBonus = txtBonus;
		this.imgLabel = imgLabel;
		this.txtLabel = txtLabel;

		// The bonus image takes the colour configured for this continent's index.
		imgBonus.color = Config.colorsContinent[continent.index];
		// The anchor is either the continent's stored label position or the centre of its mesh
		// bounds, as the pack decides, and it is computed only here, so every Update uses this
		// value.
		if(PackManager.pack.IsContinentUseCCCenter(continent))
		{
			center = continent.labelPos;
		}
		else
		{
			center = continent.GetComponent<MeshRenderer>().bounds.center;
		}
		continent.appContinent = this;
	}
	public override void Destroy ()
	{
		MonoBehaviour.DestroyImmediate(imgBonus);
		MonoBehaviour.DestroyImmediate(txtBonus);
		MonoBehaviour.DestroyImmediate(imgLabel);
		MonoBehaviour.DestroyImmediate(txtLabel);
	}
	public override void Update ()
	{
		base.Update ();
		// All four elements receive the same projected point, so they stack at one spot.
		Vector2 viewPortPoint = UiTools.GetWorldPosViaWorldCamToGuiCam(Camera.main, UiManager.game.canvas, center);
		imgBonus.transform.localPosition = new Vector3(viewPortPoint.x, viewPortPoint.y);
		txtBonus.transform.localPosition = new Vector3(viewPortPoint.x, viewPortPoint.y);
		imgLabel.transform.localPosition = new Vector3(viewPortPoint.x, viewPortPoint.y);
		txtLabel.transform.localPosition = new Vector3(viewPortPoint.x, viewPortPoint.y);
	}
	public override void SetVisible (bool isVisible)
	{
		base.SetVisible (isVisible);
		UiManager.SetUiGameObjectActive(imgBonus.gameObject, isVisible);
		UiManager.SetUiGameObjectActive(txtBonus.gameObject, isVisible);
		UiManager.SetUiGameObjectActive(imgLabel.gameObject, isVisible);
		UiManager.SetUiGameObjectActive(txtLabel.gameObject, isVisible);
	}
}
