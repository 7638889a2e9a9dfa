/*
 * Binds a continent's map label prefab to its Continent data. The constructor pulls the label's
 * images and texts out of go, keeps only the left or right label variant, fills in the bonus and
 * the localized name, and registers itself as continent.castContinent. Each Update reprojects
 * continent.labelPos through the camera onto the canvas depth so the label follows the map.
 * AnimateColour recolours the label behind fading overlays and a scale pulse, AnimateDefault
 * restores the black-and-white look, and both return early once go is null.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class GameMapContinentInfoCast : GameMapBaseInfo
{

	private Continent continent;

	#region variaveis do cenário

	private GameObject go;

	public RectTransform labelBG;

	public TextMeshProUGUI txtBonus;

	public TextMeshProUGUI txtName;

	public Vector3 center;

	private bool rightAligned = false;

	public Image bgBlack;

	public Image bgWhite;

	public Image imgOverlay;

	#endregion

	public GameMapContinentInfoCast(Continent continent, GameObject go)
	{

		this.continent = continent;
		this.go = go;

		labelBG = go.GetComponent<RectTransform>();
		txtBonus = go.Get<TextMeshProUGUI>("txtValue");
		// The bonus is prefixed with a plus sign, so a bonus of 5 shows as "+5".
		txtBonus.text = "+" + continent.bonus;

		bgBlack = go.Get<Image>("bg_black");
		bgWhite = go.Get<Image>("bg_white");
		imgOverlay = go.Get<Image>("overlay");

		rightAligned = continent.labelIsRightAligned;

		// Only one of the two label variants stays active, and txtName points at the text inside
		// the kept one, so later name and outline colour changes land on the visible label.
		if (continent.labelIsRightAligned)
		{
			go.Get<RectTransform>("labelLeft").gameObject.SetActive(false);
			txtName = go.Get<TextMeshProUGUI>("labelRight/bgLabel/txtContinent");

			// German, French, Spanish and Italian read their own name fields; every other language
			// falls back to continent.name.
			if (RiskUser.language == DTranslation.eLanguage.de) {
				txtName.text = continent.name_de;
			} else if (RiskUser.language == DTranslation.eLanguage.fr) {
				txtName.text = continent.name_fr;
			} else if (RiskUser.language == DTranslation.eLanguage.es) {
				txtName.text = continent.name_es;
			} else if (RiskUser.language == DTranslation.eLanguage.it) {
				txtName.text = continent.name_it;
			}
			else {
				txtName.text = continent.name;
			}

		}
		else
		{
			go.Get<RectTransform>("labelRight").gameObject.SetActive(false);
			txtName = go.Get<TextMeshProUGUI>("labelLeft/bgLabel/txtContinent");

			if (RiskUser.language == DTranslation.eLanguage.de) {
				txtName.text = continent.name_de;
			} else if (RiskUser.language == DTranslation.eLanguage.fr) {
				txtName.text = continent.name_fr;
			} else if (RiskUser.language == DTranslation.eLanguage.es) {
				txtName.text = continent.name_es;
			} else if (RiskUser.language == DTranslation.eLanguage.it) {
				txtName.text = continent.name_it;
			}
			else {
				txtName.text = continent.name;
			}
		}

		center = continent.labelPos;
		// Registers back on the continent so code holding the Continent can reach this label.
		continent.castContinent = this;
	}

	#region override

	public override void Update()
	{
		base.Update();

		// The viewport depth is replaced with the canvas's local z, so ViewportToWorldPoint
		// returns the point at that distance from the camera instead of at the continent's own
		// depth.
		var viewport = camera.WorldToViewportPoint(continent.labelPos);

		viewport.z = canvas.transform.localPosition.z;
		var screen = camera.ViewportToWorldPoint(viewport);

		labelBG.position = screen;

		// The background images, overlay and bonus text are each set to the same point as labelBG.
		bgWhite.transform.position = screen;
		bgBlack.transform.position = screen;
		imgOverlay.transform.position = screen;
		txtBonus.transform.position = screen;
	}

	public void AnimateColour(Color color, int idx)
	{
		if(go == null)
			return;

		// The outline colour comes from the index, while the fill colour comes from the color
		// argument.
		Color outlineColor = UiColors.GetFontOutlineColor(idx);
        var imgLabelOverlay = txtName.transform.parent.gameObject.Get<Image>("overlay");

		// The overlay fades in first, and the new colours are applied only in its OnComplete, once
		// it fully covers the label; it then fades back out, so the switch happens out of sight.
		imgOverlay.DOFade(1, Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleIn").OnComplete(() => {

			bgWhite.color = outlineColor;
			txtName.transform.parent.GetComponent<Image>().color = outlineColor;
			bgBlack.color = color;

			txtBonus.outlineColor = outlineColor;
			txtName.outlineColor = outlineColor;

			imgOverlay.DOFade(0, Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleOut");
		});
		
        // The name label's own overlay fade and the white background's pulse to 1.5x scale and
        // back run in parallel with the overlay, using the same duration and curve.
        imgLabelOverlay.DOFade(1, Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleIn").OnComplete(() => {
			imgLabelOverlay.DOFade(0, Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleOut");
		});

        bgWhite.rectTransform.DOScale(1.5f, Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleIn").OnComplete(() => {
			bgWhite.rectTransform.DOScale(1, Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleOut");
		});
	}

	public void AnimateDefault()
	{
		if (go == null)
		{
			Debug.Log(">> AnimateDefault escape!");
			return;
		}

		bgWhite.rectTransform.GetComponent<Image>().color = Color.white;
		// The name background goes back to a dark grey at 78% opacity.
		txtName.transform.parent.GetComponent<Image>().color = new Color(.1f, .1f, .1f, .78f);
		bgBlack.color = Color.black;

		txtBonus.outlineColor = Color.black;
		txtName.outlineColor = Color.black;
	}

	public void ForceVisible(bool isVisible)
	{
		labelBG.gameObject.SetActive(true);
	}

	public override void Destroy()
	{
		base.Destroy();

		// Each label part is destroyed, and the root go last.
		GameObject.DestroyImmediate(imgOverlay.gameObject);
		GameObject.DestroyImmediate(bgBlack.gameObject);
		GameObject.DestroyImmediate(bgWhite.gameObject);
		GameObject.DestroyImmediate(txtBonus.gameObject);
		GameObject.DestroyImmediate(go);
	}

	#endregion

	/// <summary>
	/// Adds percentage offsets to HSB saturation and brightness, so sPhotoshop 20 raises saturation
	/// by 0.2.
	/// </summary>
	private Color GetHSB(Color c, float sPhotoshop, float bPhotoshop)
	{

		var hscolor = new HSBColor(c);
		hscolor.s = hscolor.s + (sPhotoshop / 100);
		hscolor.b = hscolor.b + (bPhotoshop / 100);

		return hscolor.ToColor();
	}


}
