/*
 * Drives the three attack dice in the attack tray. Initialize finds the dice meshes under the tray
 * object and wraps each in a GameDie. SetDiceCount scales dice in or out and sets their faces and
 * glow. UpdateDice is called repeatedly to pulse the outline and bob the visible dice. The outline
 * is toggled only through SetDiceOutline, which lets it show only on tvOS and standalone builds.
 * Initialize must run before the other methods, since they all use the list it builds.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// GameAttackTray Dice control/manager.
/// </summary>
public class GameAttackTrayDice 
{

	/// <summary>
	/// Number of dice requested by the last SetDiceCount; UpdateDice leaves the dice alone while it
	/// is zero or less.
	/// </summary>
	private int _diceCount;
	private Transform _container=null;
	private GameAttackTray _attackTray;
	/// <summary>
	/// Shared material taken from die 0's outline renderer; UpdateDice changes its colour alpha on
	/// every call.
	/// </summary>
	private Material _hoverDiceOutlineMaterial;
	private List<GameDie> _dice;

	/// <summary>
	/// Initialize
	/// </summary>
	public void Initialize(GameAttackTray attackTray){
		_attackTray=attackTray;
		_container=_attackTray.go.transform;
		_diceCount=0;
		_dice=new List<GameDie>();

		// Die 0's mesh and glow materials are read once and handed to each of the three GameDie
		// objects.
		Material sharedMaterialDice = _container.Find("container/hoverSelect/dice0").gameObject.GetComponent<MeshRenderer>().sharedMaterial;
		Material sharedMaterialDiceGlow =  _container.Find("container/hoverSelect/dice0/glow").gameObject.GetComponent<MeshRenderer>().sharedMaterial;

		// The tray must hold dice0, dice1 and dice2, each with its glow mesh as first child; if
		// one is missing, Find returns null and the loop throws.
		for(int i = 0; i<3 ;i++){
			Transform die = _container.Find("container/hoverSelect/dice"+i);
			Transform dieGlow = die.GetChild(0);
			GameDie gameDie = new GameDie();
			gameDie.Initialize(die,dieGlow,die.GetComponent<MeshRenderer>(),dieGlow.GetComponent<MeshRenderer>(),sharedMaterialDice,sharedMaterialDiceGlow);
			_dice.Add(gameDie);
		}
		
		// dice outline
		_hoverDiceOutlineMaterial = _dice[0].container.Find("outline").GetComponent<MeshRenderer>().sharedMaterial;
		_hoverDiceOutlineMaterial.hideFlags=HideFlags.HideInHierarchy;

		// Starts with outlines hidden; the platform check never blocks hiding.
		SetDiceOutline(false);
	}

	/// <summary>
	/// Set the dice outline visibility.
	/// </summary>
	public void SetDiceOutline(bool isVisible){

		// show outline only on certain platforms: tvOS, standalone
		if(!Platform.isTvOS && !Platform.isStandalone && isVisible)return;

		// This is reached when isVisible is false on any platform, or true on tvOS or standalone.
		// Only objects whose active state differs are touched, so repeating the same value changes
		// nothing.
		foreach(GameDie die in _dice){
			GameObject goOutline = die.container.Find("outline").gameObject;
			if(goOutline.activeSelf != isVisible)goOutline.SetActive(isVisible);
		}
	}

	/// <summary>
	/// Set the dice textures.
	/// </summary>
	public void SetDiceTextures(Texture textureDice, Texture textureDiceGlow){
		foreach(GameDie die in _dice){
			die.SetTextures(textureDice,textureDiceGlow);
		}
	}

	/// <summary>
	/// Updates the dice pos,rot.
	/// </summary>
	public void UpdateDice(){
		// If GetSin returns -1..1, this maps it to 0..1, giving an outline alpha from 0.25 to 1.
		// This runs even while the dice are hidden.
		float tSin = ((HoverSelectable.GetSin(2f,5f)+1f)/2f);
		_hoverDiceOutlineMaterial.color= new Color(1f,1f,1f,0.25f + tSin*0.75f);

		if(_attackTray.diceHidden || _diceCount <= 0)return;
		float idleFactor = 2;

		float[] idleOffsetsPos = new float[]{0.1f*idleFactor,0.35f*idleFactor,0.21f*idleFactor};
		float[] idleDurationsPos = new float[]{0.6f*idleFactor,0.7f*idleFactor,0.8f*idleFactor};
		float[] idleFrequenciesPos = new float[]{0.9f*idleFactor,1.2f*idleFactor,1.0f*idleFactor};

		idleFactor = 2;
		float[] idleOffsetsRot = new float[]{0.25f*idleFactor,0.15f*idleFactor,0.7f*idleFactor};
		float[] idleDurationsRot = new float[]{1.5f*idleFactor,1.56f*idleFactor,1.7f*idleFactor};
		float[] idleFrequenciesRot = new float[]{1.5f*idleFactor,1.56f*idleFactor,1.7f*idleFactor};

		// Blitz mode runs the bob six times faster so the dice look agitated while rolling.
		float factor = (_attackTray.diceMode == GameAttackTray.eDiceMode.blitz) ? 6 : 1;

		for(var i = 0; i<3 ;i++){

			GameDie die = _dice[i];

			if(die.isVisible){
				// Each axis is a sine with phase ((t - offset) mod period) / period * 2π, with its
				// own period per axis and die. For die 0 the x period is 1.2 s with offset 0.2, so
				// x is 0 at t = 0.2 and t = 1.4. A die moves up to 3 units sideways and 4 units up
				// from its initial position.
				float t = Time.time * factor;

				// pos
				float x = ( Mathf.Sin((t-idleOffsetsPos[i])%idleDurationsPos[i]/idleDurationsPos[i]*(Mathf.PI*2) ) );
				float y = ( Mathf.Sin((t-idleOffsetsPos[i])%idleFrequenciesPos[i]/idleFrequenciesPos[i]*(Mathf.PI*2) ) );
				die.SetPosition(	die.initialPosition 
									+ Vector3.right		* ( x * 3f)
									+ Vector3.up	* ( y * 4f));
				
				// rot
				float x2 = ( Mathf.Sin((t-idleOffsetsRot[i])%idleDurationsRot[i]/idleDurationsRot[i]*(Mathf.PI*2) ) );
				// Rotation uses the same phase formula with the rotation periods, adding up to 6
				// about x and 10 about y to initialRotation.
				float y2 = ( Mathf.Sin((t-idleOffsetsRot[i])%idleDurationsRot[i]/idleDurationsRot[i]*(Mathf.PI*2) ) );
				die.SetRotation(	die.initialRotation
								+ Vector3.right		* ( x2 * 6f)
								+ Vector3.up	* ( y2 * 10f));
			}
		}

		// Turns the blitz splash a quarter degree per call, so its speed follows the call rate.
		_attackTray.splashRect.Rotate(Vector3.forward, -0.25f);
	}

	/// <summary>
	/// Set the count of dice to show.
	/// </summary>
	public void SetDiceCount(int count, bool isBlitz = false)
	{
		_diceCount=count;
		// The splash behind the dice shows only for blitz rolls.
		_attackTray.splashRect.gameObject.SetActive(isBlitz);

		float valueStart = 0.0001f;
		float valueEnd = 6f;
		// Only the first three entries are read, giving dice 0, 1 and 2 the texture indices 5, 4
		// and 1.
		int[] orderInOrientationMap = new int[]{6-1,5-1,2-1,5-1,4-1,1-1};

		for(var i=0;i<3;i++){
			GameDie die=_dice[i];
			// Dice with an index below count are shown, so a count of 3 or more shows all three
			// and 0 or less hides all.
			bool visible=(i<count);
			int orderInOrientation = orderInOrientationMap[i];
			die.SetTextureIndex(orderInOrientation,GameManager.game.player.idxColor,true);
			die.glow.gameObject.SetActive(isBlitz);

			// Dice already shown and not scaling out are not scaled in again, so a repeated call
			// with the same count leaves the animation alone.
			if(visible && (!die.isVisible || DOTween.IsTweening(die))){
				// Kill removes a running scale-out, so its OnComplete does not hide the die after
				// it is shown again. The die then grows from a near-zero scale to 6 along the in
				// curve.
				DOTween.Kill(die);
				die.Show();
				die.container.localScale = Vector3.one * valueStart;
				die.container.DOScale(Vector3.one*valueEnd,Data.ani.gameAttackTrayDiceIn.duration).SetCurve(Data.ani.gameAttackTrayDiceIn,"scale");

			} else if(!visible && die.isVisible){
				GameDie currentDie=die;
				// The completion callback captures the die. The tween id lets the IsTweening and
				// Kill checks above find and cancel this scale-out if the die is requested again
				// before it ends.
				die.container.DOScale(Vector3.one*valueStart,Data.ani.gameAttackTrayDiceOut.duration).SetCurve(Data.ani.gameAttackTrayDiceOut,"scale").SetId(currentDie).OnComplete(()=>{currentDie.Hide();});
			}
		}
	}
}
