/*
 * Floating text label that rises and shrinks at a world point. Tween stores the point, camera and
 * canvas, then starts one tween that moves the point and one that shrinks the text. Update
 * projects the moving point onto the canvas each frame until the shrink completes and hides the
 * label.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class CmpActionLabel : MonoBehaviour {
	TextMeshProUGUI _txt;
	DG.Tweening.Tweener[] tweens = new DG.Tweening.Tweener[2];

	Vector3 tweenPos;
	Camera tweenCamera;
	Canvas tweenCanvas;

	TextMeshProUGUI txt { get {
			if(_txt == null) {
				_txt = gameObject.GetComponent<TextMeshProUGUI>();
			}
			return _txt;
		} }

	public string text {
		set {
			txt.text = value;
		}
	}

	public Color color {
		set {
			txt.color = value;
		}
	}

	void Update() {
		if(gameObject.activeSelf && tweenCanvas != null && tweenCamera != null) {
			Vector2 pos = UiTools.GetWorldPosViaWorldCamToGuiCam(tweenCamera, tweenCanvas, tweenPos);
			txt.rectTransform.anchoredPosition = pos;
		}
	}

	public void Tween(Vector3 pos, Camera camera, Canvas canvas, Vector3 offset) {
		tweenPos = pos;
		tweenCamera = camera;
		tweenCanvas = canvas;

		txt.gameObject.SetActive(true);
		txt.transform.localScale = Vector3.one;

		// Stops any previous run of this label so two tweens never drive the same point or scale.
		KillTweens();

		// Places the label once right away so it appears at its start position before the first
		// frame.
		Update();

		tweens[0] = DOTween.To(
			() => { return tweenPos; },
			x => tweenPos = x,
			pos + offset,
			Data.ani.gameActionText.duration
		).SetCurve(Data.ani.gameActionText, "y");

		tweens[1] = txt.transform.DOScale(Vector3.one * 0.01f, Data.ani.gameActionText.duration).SetCurve(Data.ani.gameActionText, "alpha");
		tweens[1].OnComplete(() => {
			txt.gameObject.SetActive(false);

			tweens[1].Kill();
		});
	}

	public void Kill() {
		KillTweens();
		gameObject.SetActive(false);
	}

	public void KillTweens() {
		for (int i = 0; i < tweens.Length; i++) {
			if(tweens[i] != null) {
				tweens[i].Kill();
			}
		}
	}
}
