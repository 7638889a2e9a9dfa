/*
 * Drives the per-continent label on the cast view, made of a bonus badge with black and white
 * backgrounds, an overlay image and a name tag aligned left or right. The constructor looks up the
 * child parts by path under the given object and registers itself on the continent. Update
 * re-anchors the parts at the continent's label position each frame using the inherited camera and
 * canvas, which must be assigned first. AnimateColour tweens the label to a player's colours under
 * a flashing overlay, and AnimateDefault puts the black and white styling back.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class UiModule_mapUiContinent_Cast:UiModule_mapUi
{
	CmpContinent continent;
	GameObject go;
	public RectTransform labelBG;
	public TextMeshProUGUI txtBonus;
	public TextMeshProUGUI txtName;
	public Vector3 center;
	bool rightAligned;
	public Image bgBlack;
	public Image bgWhite;
	public Image imgOverlay;
	public UiModule_mapUiContinent_Cast(CmpContinent continent, GameObject go)
	{
		this.continent = continent;
		this.go = go;
		this.labelBG = go.GetComponent<RectTransform>();
		txtBonus = Ui_BaseCore.Get<TextMeshProUGUI>(go, "txtValue");
		// The bonus is shown with a plus sign, so a bonus of 5 reads "+5".
		txtBonus.text = "+" + continent.bonus.ToString();
		bgBlack = Ui_BaseCore.Get<Image>(go,"bg_black");
		bgWhite = Ui_BaseCore.Get<Image>(go,"bg_white");
		imgOverlay = Ui_BaseCore.Get<Image>(go,"overlay");
		rightAligned = continent.labelIsRightAligned;
		// Only one of the two name tags is used; the other side is deactivated and txtName points
		// into the kept one.
		if(this.continent.labelIsRightAligned)
		{
			Ui_BaseCore.Get<RectTransform>(go, "labelLeft").gameObject.SetActive(false);
			txtName = Ui_BaseCore.Get<TextMeshProUGUI>(go, "labelRight/bgLabel/txtContinent");
			txtName.text = continent.name;
		}
		else
		{
			Ui_BaseCore.Get<RectTransform>(go, "labelRight").gameObject.SetActive(false);
			txtName = Ui_BaseCore.Get<TextMeshProUGUI>(go, "labelLeft/bgLabel/txtContinent");
			txtName.text = continent.name;
		}
		center = continent.labelPos;
		continent.castContinent = this;
	}
	public override void Update ()
	{
		base.Update ();
		// Converts the world point to viewport coordinates, swaps in the canvas depth and converts
		// back, so the label lands on the canvas plane under the same screen spot.
		Vector3 viewPortPoint = camera.WorldToViewportPoint(continent.labelPos);
		viewPortPoint.z = canvas.transform.localPosition.z;
		viewPortPoint = camera.ViewportToWorldPoint(viewPortPoint);
		labelBG.position = viewPortPoint;
		bgWhite.transform.position = viewPortPoint;
		bgBlack.transform.position = viewPortPoint;
		imgOverlay.transform.position = viewPortPoint;
		txtBonus.transform.position = viewPortPoint;
	}
	public void AnimateColour(Color color, int idx)
	{
		if(go == null)
		{
			return;
		}
		Color outlineColor = UiColors.GetFontOutlineColor(idx);
		Image imgLabelOverlay = Ui_BaseCore.Get<Image>(txtName.transform.parent.gameObject, "overlay");
		// The colour swap happens in the fade-in completion callback while the overlay is fully
		// opaque, and then the overlay fades back out; idx picks the outline colour.
		imgOverlay.DOFade(1,Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleIn").OnComplete(
			delegate()
			{
				bgWhite.color = outlineColor;
				txtName.transform.parent.GetComponent<Image>().color = outlineColor;
				bgBlack.color = color;
				txtBonus.outlineColor = outlineColor;
				txtName.outlineColor = outlineColor;
				imgOverlay.DOFade(0,Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleOut");
			}
		);
		imgLabelOverlay.DOFade(1,Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleIn").OnComplete(
			delegate()
			{
				imgLabelOverlay.DOFade(0,Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleOut");
			}
		);
		// The white background pulses up to 1.5 scale and back to 1 over the same two durations as
		// the fades.
		bgWhite.rectTransform.DOScale(1.5f,Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleIn").OnComplete(
			delegate()
			{
				bgWhite.rectTransform.DOScale(1,Data.ani.castContinentLabel.duration).SetCurve(Data.ani.castContinentLabel, "scaleOut");
			}
		);
	}
	public void AnimateDefault()
	{
		if(go == null)
		{
			Debug.Log(">> AnimateDefault escape!");
			return;
		}
		bgWhite.rectTransform.GetComponent<Image>().color = Color.white;
		// The name tag background returns to a dark, mostly opaque grey.
		txtName.transform.parent.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f, 0.78f);
		bgBlack.color = Color.black;
		txtBonus.outlineColor = Color.black;
		txtName.outlineColor = Color.black;

	}
	public void ForceVisible(bool isVisible)
	{
		labelBG.gameObject.SetActive(true);
	}
	public override void Destroy ()
	{
		base.Destroy ();
		MonoBehaviour.DestroyImmediate(imgOverlay.gameObject);
		MonoBehaviour.DestroyImmediate(bgBlack.gameObject);
		MonoBehaviour.DestroyImmediate(bgWhite.gameObject);
		MonoBehaviour.DestroyImmediate(txtBonus.gameObject);
		MonoBehaviour.DestroyImmediate(go);
	}
	Color GetHSB (Color c, float sPhotoshop, float bPhotoshop)
	{
		HSBColor hsbColorRef = new HSBColor(c);
		hsbColorRef.s += sPhotoshop / 100f;
		hsbColorRef.b += (float) bPhotoshop / 100f;
		return hsbColorRef.ToColor ();
	}
}
