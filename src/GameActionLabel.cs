/*
 * Floats a text label that follows a world position on a UI canvas. Tween stores the position,
 * camera and canvas, then DOTween moves the position along the "y" curve and shrinks the scale
 * along the "alpha" curve. Meanwhile Update reprojects the moving position into canvas coordinates
 * every frame. Callers activate the object before Tween, and Kill stops both tweens and
 * deactivates it.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class GameActionLabel : MonoBehaviour
{
    #region VARIABLES
    private TextMeshProUGUI _label;
    private Vector3 _positionTween;
    private Camera _cameraTween;
    private Canvas _canvasTween;
    private Tweener[] _tweens;
    #endregion

    #region CALLS
    TextMeshProUGUI label
    {
        get 
        {
            if (_label == null)
                _label = gameObject.GetComponent<TextMeshProUGUI>();
            return _label; 
        }
    }

    public string text
    {
        set { label.text = value; }
    }

    public Color color
    {
        set { label.color = value; }
    }
    #endregion

    private void Update()
    {
        if (gameObject.activeSelf && _canvasTween != null && _cameraTween != null)
        {
            Vector2 result = UiTools.GetWorldPosViaWorldCamToGuiCam(_cameraTween, _canvasTween, this._positionTween);
            label.rectTransform.anchoredPosition = result;
        }
    }

    public void Tween(Vector3 pos, Camera camera, Canvas canvas, Vector3 offset)
    {
        if (_tweens == null)
            _tweens = new Tweener[2];

        _positionTween = pos;
        _cameraTween = camera;
        _canvasTween = canvas;

        label.Show();
        label.transform.localScale = Vector3.one;

        KillTweens();
        // The direct call places the label before the first frame renders, so it never shows at
        // its previous position.
        Update();

        _tweens[0] = DOTween.To(() => _positionTween, x => _positionTween = x, pos + offset, Data.ani.gameActionText.duration).SetCurve(Data.ani.gameActionText, "y");
        // When the shrink ends, the label is hidden but its object stays active. The next Tween
        // shows it again and resets the scale.
        _tweens[1] = label.transform.DOScale(Vector3.one * 0.01f, Data.ani.gameActionText.duration).SetCurve(Data.ani.gameActionText, "alpha").OnComplete(() =>
            {
                label.Hide();
                _tweens[1].Kill();
            });
    }

    public void Kill()
    {
        KillTweens();
        gameObject.SetActive(false);
    }

    private void KillTweens()
    {
        for (int i = 0; i < _tweens.Length; ++i)
            if (_tweens[i] != null)
                _tweens[i].Kill();
    }
}
