/*
 * Shows game actions on the map. Init clones eight copies each of the near and distant explosion
 * effects and of the action labels for the device screen and the cast screen, and each Trigger
 * method takes the next copy in turn and plays it. Selections and arrows are handed to the map.
 * Every Trigger method returns early outside the game state, and when called with isMaster by the
 * current player it also sends the same action through NetworkRisk.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class UiModule_action : UiModule {
	/// <summary>
	/// Size of every pool; GetIterative wraps at this count, so each pooled array must hold exactly
	/// this many entries.
	/// </summary>
	const int countCopies = 8;

	GameObject goExplosion;
	GameObject[] goExplosionsClose;
	GameObject[] goExplosionsDistant;
	CmpActionLabel[] txtLabelsScreen;
	CmpActionLabel[] txtLabelsCast;
	CmpCountry[] _countrySelection = new CmpCountry[0];

	/// <summary>
	/// Base particle start sizes by emitter name, recorded before any change so that sizing an
	/// explosion always scales from the original.
	/// </summary>
	Dictionary<string, float> explosionStartSize = new Dictionary<string, float>();
	Dictionary<object, int> iterator = new Dictionary<object, int>();

	public override void Init() {
		ParticleSystem[] @goExplosionPs = go.transform.Find("goExplosion").gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in goExplosionPs) {
			explosionStartSize.Add(ps.name, ps.startSize);
		}

		Transform goTxtLabel = UiManager.instance.gameObject.transform.Find("Ui_game/moduleMap/txtAction");
		Transform goTxtLabelCast = UiChromecast.instance.gameObject.transform.Find("UiC_game/UnitsContainer/txtAction");

		// The label component is added to the template before it is cloned, so each copy carries
		// it and CopyAssets<T> can fetch it.
		goTxtLabel.gameObject.AddComponent<CmpActionLabel>();
		goTxtLabelCast.gameObject.AddComponent<CmpActionLabel>();

		//make copies
		goExplosionsClose = CopyAssets(go.transform.Find("goExplosion").gameObject, null);
		// Explosion copies get a null parent, so they sit at the scene root; label copies share
		// their template's parent.
		goExplosionsDistant = CopyAssets(go.transform.Find("goExplosionSheet").gameObject, null);
		txtLabelsScreen = CopyAssets<CmpActionLabel>(goTxtLabel.gameObject, goTxtLabel.parent);
		txtLabelsCast = CopyAssets<CmpActionLabel>(goTxtLabelCast.gameObject, goTxtLabelCast.parent);

		//deactivate everything
		for (int i = 0; i < countCopies; i++) {
			// Clones take their template's active state at copy time, so every copy is switched
			// off here until it is triggered.
			goExplosionsClose[i].SetActive(false);
			goExplosionsDistant[i].SetActive(false);
			txtLabelsScreen[i].gameObject.SetActive(false);
			txtLabelsCast[i].gameObject.SetActive(false);
		}
	}

	public void ClearScreen() {
		foreach (GameObject exp in goExplosionsClose) {
			if(exp.activeSelf) exp.SetActive(false);
		}
		foreach (GameObject exp in goExplosionsDistant) {
			if(exp.activeSelf) exp.SetActive(false);
		}
		foreach (CmpActionLabel label in txtLabelsScreen) {
			// Labels go through Kill so their running tweens stop as well.
			if(label.gameObject.activeSelf) label.Kill();
		}
	}

	bool isUiOverlapping {
		get {
			return (
				UiManager.game.currentTray == Ui_BaseTray.eTray.gameCards ||
				UiManager.game.currentTray == Ui_BaseTray.eTray.gamePause ||
				UiManager.game.currentTray == Ui_BaseTray.eTray.gamePlayers ||
				UiManager.game.currentTray == Ui_BaseTray.eTray.gameSettings ||
				UiManager.game.currentTray == Ui_BaseTray.eTray.gameAnnouncement ||
				UiManager.overlay.tooltip.isOpen ||
				UiManager.overlay.popup.isOpen
				);
		}
	}

	public void TriggerExplosion(bool isMaster, Vector3 pos, Color color, bool isBig) {
		if(isPlayerFastForward || isInvalid) return;

		bool isCameraAtBattlefield = UiManager.game.camera.lastType == UiModule_camera.eType.attackBattle;
		// The distant sheet effects replace the close ones only when the camera is at the battle
		// view and UI covers the map.
		bool isDistant = isCameraAtBattlefield && isUiOverlapping;

		//audio
		Data.audio.sfx_GameExplosion.Play();

		//visual
		GameObject visExplosion = GetIterative(isDistant ? goExplosionsDistant : goExplosionsClose);
		visExplosion.SetActive(true);
		visExplosion.transform.position = new Vector3(pos.x, 23, pos.z);

		ParticleSystem[] allEmitters = visExplosion.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem emitter in allEmitters) {
			if(emitter.name == "explosionRocks") {
				emitter.startColor = color;
			}
			if(explosionStartSize.ContainsKey(emitter.name)) {
				// Start size is reset from the recorded base on each use, so a copy reused after a
				// big explosion does not stay enlarged; a base of 2 gives 6 for a big blast and 2
				// otherwise.
				emitter.startSize = explosionStartSize[emitter.name] * (isBig ? 3 : 1);
			}
 			emitter.Play();
 			emitter.enableEmission = true;
		}

		UiManager.game.camera.Shake();

		if(isMaster && NetworkRisk.isCurrentPlayer) {
			NetworkRisk.TriggerExplosion(pos, color, isBig);
		}
	}

	public void TriggerLabel(bool isMaster, Vector3 pos, string copy, Color color) {
		if(isInvalid) return;

		// A copy starting with "+" also plays the unit-deployed sound.
		if(copy.StartsWith("+")) {
			Data.audio.sfx_GameUnitDeployed.Play();
		}

		// Labels are not drawn while UI covers the map, but the action is still forwarded over the
		// network below.
		if(!isUiOverlapping) {
			//main view
			CmpActionLabel txtLabelScreen = GetIterative(txtLabelsScreen);
			txtLabelScreen.gameObject.SetActive(true);
			txtLabelScreen.text = copy;
			txtLabelScreen.color = color;
			// The device label starts 40 units above the point and the tween moves it a further
			// (0, 40, 30); the cast label starts at the point itself.
			txtLabelScreen.Tween(pos + Vector3.up * 40, Camera.main, UiManager.game.canvas, new Vector3(0, 40, 30));

			if(UiChromecast.game.isActive) {
				//chromecast
				CmpActionLabel txtLabelCast = GetIterative(txtLabelsCast);
				txtLabelCast.gameObject.SetActive(true);
				txtLabelCast.text = copy;
				txtLabelCast.color = color;
				txtLabelCast.Tween(pos, UiChromecast.camera, UiChromecast.game.canvas, new Vector3(0, 40, 30));
			}
		}

		if(isMaster && NetworkRisk.isCurrentPlayer) {
			NetworkRisk.TriggerLabel(pos, copy, color);
		}
	}

	public void TriggerSelectionClear(bool isMaster) {
		TriggerSelection(isMaster);
	}
	public void TriggerSelection(bool isMaster, params CmpCountry[] countries) {
		if(isInvalid) return;
		if(GameManager.game == null || GameManager.game.player == null ||
		   UiManager.current.state != Ui.eState.game) return;

		string log = string.Empty;
		foreach (CmpCountry country in countries) {
			log += country.name + "|";
		}

		// An empty selection also clears the arrows, with isMaster false so the clearing is not
		// sent as a separate arrows message.
		if(countries.Length == 0) {
			TriggerArrowsClear(false);
		}

		// The selection is stored and the map refreshed only when the current player is not this
		// device's player or is an AI.
		if(GameManager.game.player != GameManager.game.playerDevice || GameManager.game.player.isAi) {
			countrySelection = countries;
			UiManager.game.map.OnUpdate();
		}

		if(isMaster && NetworkRisk.isCurrentPlayer) {
			NetworkRisk.TriggerSelection(countries);
		}
	}

	public void TriggerArrowsClear(bool isMaster) {
		TriggerArrows(isMaster, false, new CmpCountry[0][]);
	}
	public void TriggerArrowsFortify(bool isMaster, bool isFlat, CmpCountry A, CmpCountry B) {
		TriggerArrows(isMaster, isFlat, A.GetFortifyPath(B));
	}
	public void TriggerArrows(bool isMaster, bool isFlat, CmpCountry A) {
		if(isPlayerFastForward || isInvalid) return;

		List<int> idxLinks = new List<int>();
		// Builds one pair from A to each linked country owned by another player; four links with
		// two held by other players give two pairs.
		for (int i = 0; i < A.links.Count; i++) {
			if(A.links[i].player != A.player) {
				idxLinks.Add(i);
			}
		}

		CmpCountry[][] pairs = new CmpCountry[idxLinks.Count][];
		for (int i = 0; i < idxLinks.Count; i++) {
			pairs[i] = new CmpCountry[]{
				A,
				A.links[idxLinks[i]]
			};
		}

		TriggerArrows(isMaster, isFlat, pairs);
	}
	public void TriggerArrows(bool isMaster, bool isFlat, CmpCountry A, CmpCountry B) {
		if(isPlayerFastForward || isInvalid) return;

		TriggerArrows(isMaster, isFlat, new CmpCountry[][]{
			new CmpCountry[]{
				A,
				B
			}
		});
	}
	public void TriggerArrows(bool isMaster, bool isFlat, CmpCountry[][] pairs) {
		// Fast-forward blocks only non-empty sets, so clearing the arrows still works while an AI
		// fast-forwards.
		if(GameManager.game == null || UiManager.current.state != Ui.eState.game ||
		   (isPlayerFastForward && pairs.Length != 0) || isInvalid) return;
		if(GameManager.game.player == null || GameManager.game.playerDevice == null) return;
		
		if(isFlat) {
			List<CmpCountry[]> ignored = new List<CmpCountry[]>();
			//hide when it's mirrored
			foreach (CmpCountry[] pair in pairs) {
				// Only pairs whose two countries both have a mirrorCountry are dropped; the list
				// named ignored holds the pairs that are kept.
				if(pair.Length == 2 && pair[0].mirrorCountry != null && pair[1].mirrorCountry != null) continue;
				ignored.Add(pair);
			}
			pairs = ignored.ToArray();
		}

		if(GameManager.game.player != GameManager.game.playerDevice || GameManager.game.player.isAi) {
			if(isFlat) {
				UiManager.game.map.arrowsSyncedFlat.SetupArrows(pairs);
				UiManager.game.map.arrowsSyncedCurved.SetupArrowsHide();
			} else {
				UiManager.game.map.arrowsSyncedCurved.SetupArrows(pairs);
				UiManager.game.map.arrowsSyncedFlat.SetupArrowsHide();
			}
		} else {
			// When the device's own human player is acting, these arrows are hidden only on an
			// empty set and otherwise left as they are.
			if(pairs.Length == 0) {
				UiManager.game.map.arrowsSyncedCurved.SetupArrowsHide();
				UiManager.game.map.arrowsSyncedFlat.SetupArrowsHide();
			}
		}

		if(isMaster && NetworkRisk.isCurrentPlayer) {
			NetworkRisk.TriggerArrows(isFlat, pairs);
		}
	}

	bool isPlayerFastForward { get {
			return GameManager.game.player != null && GameManager.game.player.isAi && GameManager.game.player.ai.isFastForward;
		} }

	bool isInvalid { get {
			return UiManager.current.state != Ui.eState.game;
		} }

	public CmpCountry[] countrySelection {
		get {
			return _countrySelection;
		}
		protected set {
			_countrySelection = value;
		}
	}

	T[] CopyAssets<T>(GameObject go, Transform parent) {
		T[] list = new T[countCopies];
		GameObject[] goList = CopyAssets(go, parent);

		for (int i = 0; i < goList.Length; i++) {
			list[i] = goList[i].GetComponent<T>();
		}

		return list;
	}
	GameObject[] CopyAssets(GameObject go, Transform parent) {
		GameObject[] list = new GameObject[countCopies];

		for (int i = 0; i < countCopies; i++) {
			// Each clone is placed at the template's world position; SetParent keeps that world
			// position, and the template's local scale is then reapplied under the new parent.
			GameObject clone = (GameObject) GameObject.Instantiate(go, go.transform.position, Quaternion.identity);
			clone.transform.SetParent(parent);
			clone.transform.localScale = go.transform.localScale;
			list[i] = clone;
		}

		go.SetActive(false);

		return list;
	}

	T GetIterative<T>(T[] array) {
		if(!iterator.ContainsKey(array)) {
			iterator.Add(array, 0);
		}
		// The index advances before it is read, so the first call on an array returns index 1 and
		// index 0 comes after the wrap: 1, 2, ..., 7, 0, 1.
		iterator[array] = (iterator[array] + 1) % countCopies;

		return array[iterator[array]];
	}
}
