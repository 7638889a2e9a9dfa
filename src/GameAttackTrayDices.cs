/*
 * Animates three dice under an attack tray. Init_Dice must run first: it finds the dice, gives
 * each die its own copy of the first die's body and glow materials, records each rest pose, and
 * hides them. SetDiceCount scales dice in or out with tweens and picks each die's face and colour
 * from a texture atlas. Update_Dice, called repeatedly, pulses the outline alpha and moves each
 * active die around its rest pose. isVisbleDice links the two: it records which dice were last
 * scaled in.
 */
using UnityEngine;
using DG.Tweening;
public class GameAttackTrayDices {

	private int diceCount; //number of dices this tray should display
	private GameObject _container;
	private GameAttackTray _attackTray;

	private Material hoverDiceOutlineMaterial;

	public void Init_Dice(GameAttackTray attackTray){

		_attackTray = attackTray;
		_container = _attackTray.go;

		Material dice0Material = _container.transform.Find("container/hoverSelect/dice0").gameObject.GetComponent<MeshRenderer>().sharedMaterial;
		Material dice0MaterialGlow = _container.transform.Find("container/hoverSelect/dice0/glow").gameObject.GetComponent<MeshRenderer>().sharedMaterial;

		for(int i=0; i<3; i++){
			diceGameObjects[i] = _container.transform.Find("container/hoverSelect/dice"+i).gameObject;
			// Copies are made so texture and offset changes on one die's material leave the other
			// dice unchanged.
			diceGameObjects[i].GetComponent<MeshRenderer>().sharedMaterial = new Material(dice0Material);
			diceGameObjects[i].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = new Material(dice0MaterialGlow);
			
			diceInitialPos[i] = diceGameObjects[i].transform.localPosition;
			diceInitialEul[i] = diceGameObjects[i].transform.localEulerAngles;
			diceGameObjects[i].SetActive(false);
			diceGameObjects[i].transform.localScale = Vector3.one * 0.1f;
		}

		// The outline material is not copied, so the alpha written in Update_Dice reaches every
		// renderer sharing it.
		hoverDiceOutlineMaterial = diceGameObjects[0].transform.Find("outline").GetComponent<MeshRenderer>().sharedMaterial;
		hoverDiceOutlineMaterial.hideFlags = HideFlags.HideInHierarchy;
		SetDiceOutline(false);

	}


	public void SetDiceOutline(bool isVisible){
		// Outlines are only shown on tvOS or standalone, but hiding them works on every platform.
		if(Platform.isTvOS || Platform.isStandalone || !isVisible){
			foreach(GameObject diceGameObject in diceGameObjects){
				GameObject outlineGO = diceGameObject.transform.Find("outline").gameObject;
				if(outlineGO.activeSelf != isVisible){
					outlineGO.SetActive(isVisible);
				}
			}
		}
	}

	public void SetDiceTextures(Texture textureDice, Texture textureDiceGlow){

		foreach(GameObject diceGameObject in diceGameObjects){
			diceGameObject.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", textureDice);
			diceGameObject.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", textureDiceGlow);
		}

	}


	public void Update_Dice(){

		float sinOutline = (HoverSelectable.GetSin(2.0f, 5f) + 1f) /2f;
		// Alpha is 0.25 + 0.75 × s, so s = 0 gives 0.25 and s = 1 gives full opacity.
		hoverDiceOutlineMaterial.color = new Color(1f,1f,1f, 0.25f +sinOutline*0.75f);

		// The outline pulse above runs even while the dice are hidden or absent.
		if(_attackTray.diceHidden)	return;
		if(diceCount<=0)	return;


		float speedMulti = 2f;


		float[] randInitialPosOffset  = new float[]{0.1f*speedMulti, 0.35f*speedMulti, 0.21f*speedMulti};
		float[] randPosCycleDuration  = new float[]{0.6f*speedMulti, 0.7f*speedMulti, 0.8f*speedMulti};
		float[] randPosCycle  		  = new float[]{0.9f*speedMulti, 1.2f*speedMulti, 1.0f*speedMulti};

		speedMulti = 2f;

		float[] randInitialRotOffset     = new float[]{0.25f*speedMulti, 0.15f*speedMulti, 0.7f*speedMulti};
		float[] randRotCycle  	  		 = new float[]{1.5f*speedMulti, 1.56f*speedMulti, 1.7f*speedMulti};
		float[] randRotCycleDuration     = new float[]{1.5f*speedMulti, 1.56f*speedMulti, 1.7f*speedMulti};


		// AttackDiceSequence mode runs the motion six times faster.
		float speed = _attackTray.diceMode== GameAttackTray.DiceMode.AttackDiceSequence? 6f : 1f; // speed multiplier


		for(int i=0; i<3; i++){

			if(diceGameObjects[i].activeSelf){
				
				
				
				float tweenTime = Time.time*speed;
				
				// Phase is ((t − offset) mod period) / period × 2π. For die 0 the offset is 0.2
				// and the period is 1.2. At t = 1.0 this gives 0.667 × 2π, a sine of −0.866, so x
				// shifts by −2.6.
				float sin =  Mathf.Sin((tweenTime-randInitialPosOffset[i]) % randPosCycleDuration[i]/randPosCycleDuration[i]*Mathf.PI*2f);
				// This also uses Mathf.Sin, but with a different period from the line above, so
				// the horizontal and vertical motion drift apart.
				float cos =  Mathf.Sin((tweenTime-randInitialPosOffset[i]) % randPosCycle[i]      /randPosCycle[i]     *Mathf.PI*2f);
				diceGameObjects[i].transform.localPosition = diceInitialPos[i] + (Vector3.right * sin*3f) + (Vector3.up * cos*4f);
				
				
				float sinRot    =  Mathf.Sin((tweenTime-randInitialRotOffset[i]) % randRotCycle[i]  /randRotCycle[i]  *Mathf.PI*2f);
				// This uses the same period and offset as sinRot, so the X and Y tilts move
				// together.
				float cosRot    =  Mathf.Sin((tweenTime-randInitialRotOffset[i]) % randRotCycle[i]  /randRotCycle[i]*Mathf.PI*2f);
				diceGameObjects[i].transform.localEulerAngles = diceInitialEul[i] + (Vector3.right * sinRot*6f) + (Vector3.up * cosRot*10f);

			}
		}

		// Turns the splash by a fixed amount per call, so the spin speed follows the call rate.
		_attackTray.splashRect.Rotate(Vector3.forward,-0.25f);

	}

	private bool[] isVisbleDice = {false,false,false};
	private Vector3[] diceInitialPos = new Vector3[3];
	private Vector3[] diceInitialEul = new Vector3[3];

	private GameObject[] diceGameObjects = new GameObject[3];

	/// <summary>
	/// A count of 3 or more shows all three dice; a count of 0 or less hides them all.
	/// </summary>
	public void SetDiceCount(int count, bool isBlitz=false){

		diceCount = count;
		_attackTray.splashRect.gameObject.SetActive(isBlitz);

		float scaleMin = 0.0001f;
		float scaleMax = 1f *6f;


		// Only the first three entries are read, giving atlas indices 5, 4 and 1.
		int[] diceValues = {6,5,2,5,4,1}; // same as in .xlsx and dice textures

		for(int i=0; i<3; i++){
			bool visible = i<count;
			int diceValuesIndex = diceValues[i]-1;
			// The body uses the player's colour row; the glow child always uses row 0.
			SetDiceTexture(diceGameObjects[i], diceValuesIndex, GameManager.game.player.idxColor);
			SetDiceTexture(diceGameObjects[i].transform.GetChild(0).gameObject, diceValuesIndex);
			diceGameObjects[i].transform.GetChild(0).gameObject.SetActive(isBlitz);

			if(visible && !isVisbleDice[i]){
				isVisbleDice[i]=true;
				// Stops any scale-out still running, so the scale-in starts from scaleMin without
				// competing tweens.
				diceGameObjects[i].transform.DOKill();
				diceGameObjects[i].SetActive(true);
				diceGameObjects[i].transform.localScale = Vector3.one*scaleMin;
				
				TweenerExtentions.SetCurve(diceGameObjects[i].transform.DOScale(Vector3.one*scaleMax, Data.ani.gameAttackTrayDiceIn.duration), Data.ani.gameAttackTrayDiceIn);

			}else if(!visible && isVisbleDice[i]){
				GameObject go = diceGameObjects[i];
				isVisbleDice[i] = false;
				// The die stays active at near-zero scale after scaling out.
				TweenerExtentions.SetCurve(diceGameObjects[i].transform.DOScale(Vector3.one*scaleMin, Data.ani.gameAttackTrayDiceOut.duration), Data.ani.gameAttackTrayDiceOut);
			}
		}

	}

	public static void SetDiceTexture(Material mat, int idxValue, int idxColor){
		mat.SetTextureScale("_MainTex", new Vector2(1024f/768f, 1f));
		// The offset steps by a sixth of the texture width per value. For example, idxValue 5
		// gives 3 × 170.67 / 1024 = 0.5, and idxValue 1 gives −0.167.
		float x = (idxValue-2) * (512f/3f) / 1024f;
		// Each colour row moves the texture down by 160/1024; colour 2 gives −0.3125.
		float y = idxColor * -160f / 1024f;
		mat.SetTextureOffset("_MainTex", new Vector2(x,y));
	}

	private void SetDiceTexture(GameObject go, int idxValue){
		SetDiceTexture(go, idxValue, 0);
	}

	private void SetDiceTexture(GameObject go, int idxValue, int idxColor){
		Material mat = go.GetComponent<MeshRenderer>().sharedMaterial;
		SetDiceTexture(mat, idxValue, idxColor);
	}
}
