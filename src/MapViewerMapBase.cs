/*
 * Drives one map card in a vertical flip carousel. Awake caches the children under "MapContainer"
 * and routes the card's button to the subclass's MapPressed. SetInfo records the pack and whether
 * this card is the one to show. Animate reads that flag to either flip the card in to the centre
 * or flip it out and deactivate it, so SetInfo must run before Animate. All motion uses DOTween,
 * with curves and duration taken from Data.ani.mapFlip.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class MapViewerMapBase : MonoBehaviour {
	public DataTypes.Packs mapPack {
		get;
		protected set;
	}

	public bool IsCurrentMap {
		get;
		protected set;
	}

	private CanvasGroup canvasGroup;

	private Transform flipContainer;

	private TextMeshProUGUI txtName;

	public RawImage mapImage;

	protected Image mapShadow;

	private Tweener moveTween;

	private Tweener rotTween;

	private Button btn;

	public Image imageFlipContainerHack;

	protected abstract void Update();

	protected virtual void Awake() {
		canvasGroup = gameObject.Get<CanvasGroup>("MapContainer");
		flipContainer = gameObject.Get<Transform>("MapContainer/flipContainer");
		mapImage = gameObject.Get<RawImage>("MapContainer/flipContainer/mapImage");
		mapShadow = gameObject.Get<Image>("MapContainer/mapShadow");
		btn = GetComponent<Button>();
		btn.onClick.AddListener(MapPressed);
		imageFlipContainerHack = flipContainer.GetComponent<Image>();
	}

	public abstract void MapPressed();

	/// <summary>
	/// The label is looked up lazily because a subclass can assign mapName in its own Awake before
	/// base Awake runs, as MapViewerPlayersMap does.
	/// </summary>
	public string mapName {
		get {
			if (txtName == null) {
				GetTxtName();
			}

			return txtName.text;
		}
		protected set {
			if (txtName == null) {
				GetTxtName();
			}

			txtName.text = value;
		}
	}

	/// <summary>
	/// The CmpTranslate on the label is destroyed on the first lookup only, because txtName stays
	/// cached after that.
	/// </summary>
	private void GetTxtName() {
		txtName = gameObject.Get<TextMeshProUGUI>("MapContainer/txtName");
		CmpTranslate cmp = txtName.GetComponent<CmpTranslate>();

		if (cmp != null) {
			Destroy(cmp);
		}
	}

	public virtual void SetInfo(DataTypes.Packs map, bool current) {
		IsCurrentMap = current;

		// A repeated pack only refreshes IsCurrentMap, so the thumbnail is not reloaded. A null
		// pack clears mapPack but leaves the previous texture in place.
		if (mapPack == map) {
			return;
		}

		mapPack = map;

		if (map != null) {
			mapImage.texture = Assets.Get<Texture2D>("textureThumbnail_" + map.id);
		}
	}

	public virtual void Animate(bool down, bool transition) {
		// Running tweens are stopped first, so a quick second flip starts from the card's current
		// pose instead of competing with the old tweens.
		if (moveTween != null) {
			moveTween.Kill();
		}

		if (rotTween != null) {
			rotTween.Kill();
		}

		if (IsCurrentMap) {
			btn.interactable = true;
			gameObject.SetActive(true);

			if (transition) {
				if (down) {
					// An incoming card always enters from the side opposite the direction of
					// travel. For example, going down with a height of 1920, a card above centre
					// jumps to -480 and then rises to 0.
					if (transform.localPosition.y > 0) {
						transform.localPosition = Vector3.up * -UiManager.height * 0.25f;
					}
				} else {
					if (transform.localPosition.y < 0) {
						transform.localPosition = Vector3.up * UiManager.height * 0.25f;
					}
				}

				moveTween = transform.DOLocalMoveY(0, Data.ani.mapFlip.duration, true)
					.SetCurve(Data.ani.mapFlip, "y", 0, true);

				// The card starts edge-on, at 90° about x (-90° when going down), and rotates to
				// zero, which gives the flip look.
				flipContainer.localRotation = Quaternion.Euler(Vector3.right * 90 * (down ? -1 : 1));
				rotTween = flipContainer.DOLocalRotate(Vector3.zero, Data.ani.mapFlip.duration)
					.SetCurve(Data.ani.mapFlip, "rot", 0, true);

				canvasGroup.DOKill();
				canvasGroup.alpha = 0;
				canvasGroup.DOFade(1, Data.ani.mapFlip.duration).SetCurve(Data.ani.mapFlip, "alpha", 0, true);
				// A null pack, as on tutorial or emptied cards, falls back to the classic
				// background colour.
				UiManager.background.SetBgColor(mapPack == null ? Data.packs.classic.bgColor : mapPack.bgColor, Data.ani.mapFlip.duration);
			} else {
				canvasGroup.DOKill();
				transform.localPosition = Vector3.zero;
				flipContainer.localRotation = Quaternion.identity;
				canvasGroup.alpha = 1;
				UiManager.background.SetBgColor(mapPack == null ? Data.packs.classic.bgColor : mapPack.bgColor, 0);
			}
		} else {
			if (transition) {
				canvasGroup.DOKill();

				// The outgoing card heads to the opposite quarter-height offset, for example +480
				// when going down with a height of 1920.
				moveTween = transform.DOLocalMoveY(UiManager.height * (down ? .25f : -.25f), Data.ani.mapFlip.duration, true)
					.SetCurve(Data.ani.mapFlip, "y", 0, false);

				rotTween = flipContainer.DOLocalRotate(Vector3.right * 90 * (down ? 1 : -1), Data.ani.mapFlip.duration)
					.SetCurve(Data.ani.mapFlip, "rot", 0, false);

				canvasGroup.alpha = 1;
				canvasGroup.DOFade(0, Data.ani.mapFlip.duration)
					.SetCurve(Data.ani.mapFlip, "alpha", 0, false)
					.OnComplete(() => {
						// The flag is checked again because a later SetInfo may have made this
						// card current during the fade, and deactivating it would then hide the
						// shown card.
						if (!IsCurrentMap) {
							gameObject.SetActive(false);
						}
					});

				btn.interactable = false;
			} else {
				// An instant hide parks the card a quarter height above centre, fully transparent.
				transform.localPosition = Vector3.up * UiManager.height * .25f;
				flipContainer.localRotation = Quaternion.identity;
				canvasGroup.alpha = 0;
				gameObject.SetActive(false);
				btn.interactable = false;
			}
		}
	}
}
