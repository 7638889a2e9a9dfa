/*
 * Draws animated arrows on the map between pairs of countries. UiMapArrow.Create clones a template
 * into a fixed pool, and each clone gets its own material copy. The extension methods turn a
 * country, a pair or a fortify path into from/to pairs and give them to pool slots in order;
 * leftover slots are deactivated. Each active arrow sits midway between its ends and is stretched
 * to their distance. It fades through isActive and its texture scrolls each frame in Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public static class UiMapArrowArrayExtentions{


	public static void Update(this UiMapArrow[] arrows) {

		for (int i = 0; i < arrows.Length; i++) {
			if(arrows[i].isActive)
				arrows[i].Update();
		}
	}

	public static void SetupArrowsHide(this UiMapArrow[] arrows) { 
		foreach (UiMapArrow itm in arrows) {
			itm.isActive = false;
		}
	}

	public static void SetupArrows(this UiMapArrow[] arrows, CmpCountry countryA, CmpCountry countryB) {

		SetupArrows(arrows, new CmpCountry[][] { new CmpCountry[] { countryA, countryB } });
	}

	/// <summary>
	/// Builds one pair from the country to each linked country held by another player, in link
	/// order.
	/// </summary>
	public static void SetupArrows(this UiMapArrow[] arrows,CmpCountry country) {

		//attack arrows
		List<int> listToType = new List<int>();
		for (int i = 0; i < country.links.Count; i++) {
			if (country.links[i].player != country.player) listToType.Add(i);
		}
		CmpCountry[][] pairs = new CmpCountry[listToType.Count][];
		for (int i = 0; i < listToType.Count; i++) {
			pairs[i] = new CmpCountry[2]{
				country,
				country.links[listToType[i]]
			};
		}

		SetupArrows(arrows,pairs);
	}

	public static void SetupArrows(this UiMapArrow[] arrows, CmpCountry[][] pairs) {

		SetupArrows(arrows, 16f, pairs, false);
	}

	public static void SetupArrows(this UiMapArrow[] arrows, float capSize, CmpCountry[][] pairs, bool isFortify) {

		if (isFortify) {
			List<CmpCountry[]> listPairs = new List<CmpCountry[]>();
			for (int i = 0; i < pairs.Length; i++) {
				CmpCountry from = pairs[i][0];
				CmpCountry to = pairs[i][1];
				// In fortify mode, a step whose two ends both have a mirrorCountry is split into
				// two arrows. Each of them runs to or from the mirror of its end country's last
				// link.
				if (from.mirrorCountry != null && to.mirrorCountry != null) {
					Debug.Log("CUT: " + from.name + ":" + to.name + "\t" + (from.mirrorCountry != null) + ":" + (to.mirrorCountry != null));
					listPairs.Add(new CmpCountry[] { from, from.links[from.links.Count - 1].mirrorCountry });
					listPairs.Add(new CmpCountry[] { to.links[to.links.Count - 1].mirrorCountry, to });
				} else {
					listPairs.Add(pairs[i]);
				}
			}
			pairs = listPairs.ToArray();
		}

		// Pairs beyond the pool size get no arrow. Fortify mode uses transform positions; other
		// modes use the country position property.
		for (int i = 0; i < arrows.Length; i++) {
			if (i < pairs.Length) {
				Vector3 posA, posB;
				if (isFortify) {
					posA = pairs[i][0].transform.position;
					posB = pairs[i][1].transform.position;
				} else {
					posA = pairs[i][0].position;
					posB = pairs[i][1].position;
				}
				// Switching an active arrow off and then on restarts its fade-in tween. For an
				// inactive arrow the first assignment is ignored.
				arrows[i].isActive = false;
				arrows[i].isActive = true;
				arrows[i].SetAB(posA, posB, capSize);
			} else {
				arrows[i].isActive = false;
			}
		}
	}

	public static void SetupArrowsFortify(this UiMapArrow[] arrows, CmpCountry A, CmpCountry B) {

		CmpCountry[][]countries = GetFortifyPath(A,B);
		SetupArrows(arrows, 12f, countries, true);
	}

	public static CmpCountry[][] GetFortifyPath(CmpCountry A, CmpCountry B) {
	    /**
         * Convert path to pairs
         * */
		AiPath[] search = AiPathFinding.Search(AiPathFinding.eMode.fortify, A, new CmpCountry[] { B });
		Debug.Log("GetFortifyPath: " + A.name + " to: "+ B.name + " pathfinding results: " + search.Length);
		if (search.Length > 0) {
			// Uses only the first search result and builds steps-1 pairs from consecutive path
			// entries. For example, steps 3 gives [path0,path1] and [path1,path2]. With no result
			// the array is empty, so every arrow is hidden.
			CmpCountry[][] countries = new CmpCountry[search[0].steps-1][];
			for (int i = 0; i < countries.Length; i++) {
				countries[i] = new CmpCountry[2]{ search[0].path[i], search[0].path[i + 1] };
			}
			return countries;
		}
		return new CmpCountry[0][];
	}
}



public class UiMapArrow{

	public GameObject gameObject;

	Material material;
    float arrowLength;
	Tweener tweenFade;
	bool _isActive;
	
	float scaleArchUp = 1;
	public UiMapArrow(GameObject goTemplate,Material material,float scaleArchUp) {
		this.scaleArchUp = scaleArchUp;
		// A separate material copy keeps this arrow's fade and scroll from affecting the others.
		// The arrow starts transparent and inactive.
		this.material = new Material(material);
		gameObject = UnityEngine.Object.Instantiate(goTemplate);
		gameObject.GetComponent<MeshRenderer>().sharedMaterial = this.material;
		gameObject.transform.SetParent(null);
		this.material.color = new Color(1, 1, 1, 0);
		gameObject.SetActive(false);
        arrowLength = 10;
	}

    public void SetAB(Vector3 A, Vector3 B, float capSize = 16) {

        /**Dynamically set the arrows - i.e. when invading other countries*/
        float angle = Mathf.Atan2(-(B - A).z, (B - A).x) * Mathf.Rad2Deg;
	    // The length is the distance minus a cap at each end, but never less than one cap. For
	    // example, distance 100 with cap 16 gives 68, which gives an x scale of 3.4.
	    arrowLength = Mathf.Max(capSize, Vector3.Distance(A, B) - capSize*2);
		Vector3 midPos = A+(B - A)/2f;
		midPos.y = 22.9f;

		gameObject.transform.position = midPos;
		gameObject.transform.eulerAngles = new Vector3(-90, angle, 0);

        gameObject.transform.localScale = new Vector3(
			arrowLength / 10 / 2,
			1.15156f,
			scaleArchUp
			);

	}

	public void Update() {

		// The texture repeats arrowLength/100 times across. The offset runs from 0 to -1 every two
		// seconds, so the pattern moves along the arrow.
		float zoom = arrowLength / 100;

		float move = (-Time.time % 2)/2;
		material.SetTextureScale("_MainTex", Vector2.right * zoom + Vector2.up);
		material.SetTextureOffset("_MainTex", Vector2.right * move);
	}
		

	public bool isActive {
		get { return _isActive; }
		set {

			// Repeated values are ignored. On deactivation the object stays visible until the
			// half-second fade to 0 completes. Killing the old tween stops an earlier fade-out
			// from hiding an arrow that was reactivated.
			if (value == isActive) return;
			_isActive = value;
			if (value) {
				gameObject.SetActive(true);
			}
			if (tweenFade != null) {
				tweenFade.Kill();
				tweenFade = null;
			}

			tweenFade = material.DOFade(value?1:0, 0.5f)
				.OnComplete(() => {
					if (value == false) {
						gameObject.gameObject.SetActive(false);
					}
				});
		}
	}

    public static UiMapArrow[] Create(GameObject goTemplate, float scaleArchUp,int count) {

        Material material = goTemplate.GetComponent<MeshRenderer>().sharedMaterial;
		UiMapArrow[] arrows = new UiMapArrow[count];
		for (int i = 0; i < count; i++) {
			arrows[i] = new UiMapArrow(goTemplate,material,scaleArchUp);
		}
		goTemplate.SetActive(false);
    	return arrows;
	}

	
}
