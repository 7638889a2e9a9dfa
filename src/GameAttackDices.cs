/*
 * Runs the full-screen dice battle that plays out one attack between two countries. Init gives
 * each of the six dice its own material copies and ties four shard objects to the first two dice
 * of each side. It also creates a hidden camera that renders only the "Dice" layer. ShowDice
 * starts the IShowDice coroutine on UIManager.game, which waits for the main camera to settle,
 * sorts and pairs the dice, then throws or explodes them with delayed explosions and unit
 * removals. After that it plays avatar reactions, colour bleed and tutorials. SetupAttackDiceEnd
 * is the shared teardown, reached at the end of the sequence or early through ForceClose.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using DG.Tweening;

public class GameAttackDices : BaseModule
{
	/// <summary>
	/// Its alpha drives the fades and decides isOpen.
	/// </summary>
	private CanvasGroup _canvasGroup;
	private Transform _dicesContainer;
	/// <summary>
	/// Slots 0-2 are the left (attack) dice and 3-5 the right (defend) dice; every six-element
	/// array below uses this same indexing.
	/// </summary>
	private GameObject[] _diceObjects;
	/// <summary>
	/// One material per die so each die can show its own face texture and intensity without
	/// changing the others.
	/// </summary>
	private Material[] _diceMaterials = new Material[6];
	/// <summary>
	/// Recorded in Init so each new roll puts back dice that ThrowDice moved during the previous
	/// roll.
	/// </summary>
	private Vector3[] _diceInitialPositions = new Vector3[6];
	private Animation[] _diceAnimations = new Animation[6];
	private GameObject[] _diceGlows = new GameObject[6];
	private Material[] _diceGlowMaterials = new Material[6];
	/// <summary>
	/// Shards 0 and 1 belong to dice 0 and 1, shards 2 and 3 to dice 3 and 4 (index i &lt; 2 ? i :
	/// i+1); the third die of each side has no shards.
	/// </summary>
	private GameObject[] _shards;
	private Animation[] _shardsAnimations = new Animation[4];
	private ParticleSystem[] _shardsParticles = new ParticleSystem[4];
	
	private Camera _diceCamera;
	
	/// <summary>
	/// Handle of the running IShowDice; non-null means a sequence is in progress, and
	/// SetupAttackDiceEnd clears it.
	/// </summary>
	private IEnumerator _lastCoroutine;
	/// <summary>
	/// Set in IShowDice to whichever of the two players is not the device player, and handed to
	/// AttackFinished during teardown.
	/// </summary>
	private Player _lastPlayerDefense;
	
	
	public bool IsVisible
	{
		get
		{
			return go.activeSelf;
		}
	}

	public bool isOpen
	{
		get
		{
			// Requires full alpha, so Hide does nothing while a fade-in is still running (alpha
			// below 1).
			return go.activeSelf && _canvasGroup.alpha >= 1;
		}
	}

	public bool isInSequence
	{
		get
		{
			return _lastCoroutine != null;
		}
	}
	
	
	public override void Init()
	{				
		base.rectTransform.localPosition = Vector3.zero;
		_canvasGroup = go.GetComponent<CanvasGroup> ();
		_dicesContainer = Get<Transform>(go, "DiceContainer");
		
		//get reference for attack dices
		_diceObjects = new GameObject[]
		{
			Get<Transform> (_dicesContainer.gameObject, "diceAttack1").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "diceAttack2").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "diceAttack3").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "diceDefend1").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "diceDefend2").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "diceDefend3").gameObject
		};
		
		_shards = new GameObject[]
		{			
			Get<Transform> (_dicesContainer.gameObject, "attackShards1").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "attackShards2").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "defendShards1").gameObject,
			Get<Transform> (_dicesContainer.gameObject, "defendShards2").gameObject
		};
		
		//create material for dice and set texture
		_diceMaterials[0] = new Material(Get<MeshRenderer>(_diceObjects[0], "container/Dice").sharedMaterial);
		// Templates taken from die 0's shared materials; the loop clones them for every die, so
		// index 0 is also replaced by a fresh copy.
		_diceGlowMaterials[0] = new Material(Get<MeshRenderer>(_diceObjects[0], "container/quad").sharedMaterial);
		
		//set material for dices/shards
		for (int i = 0; i < 6; i++)
		{			
			_diceGlows[i] = Get<Transform>(_diceObjects[i], "container/quad").gameObject;
			_diceMaterials[i] = new Material(_diceMaterials[0]);

			// Assigning the clone as sharedMaterial makes this renderer use the die's own
			// instance, so later SetTexture and SetFloat calls touch only this die.
			Get<MeshRenderer>(_diceObjects[i], "container/Dice").sharedMaterial = _diceMaterials[i];

			_diceGlowMaterials[i] = new Material(_diceGlowMaterials[0]);
			Get<MeshRenderer>(_diceObjects[i], "container/quad").sharedMaterial = _diceGlowMaterials[i];

			_diceAnimations[i] = _diceObjects[i].GetComponent<Animation>();
			_diceInitialPositions[i] = _diceObjects[i].transform.localPosition;
		}
		
		for (int i = 0; i < 4; i++)
		{
			// Each shard group sits at y -125 with the depth and rotation of its die; for i = 2
			// that is die 3, the first defend die.
			_shards[i].transform.localPosition = new Vector3(0, -125, _diceObjects[i < 2 ? i : i+1].transform.localPosition.z);
			_shards[i].transform.localRotation = _diceObjects[i < 2 ? i : i+1].transform.localRotation;
			_shardsAnimations[i] = _shards[i].GetComponent<Animation>();
			_shardsParticles[i] = _shards[i].GetComponentInChildren<ParticleSystem>();
			
			MeshRenderer[] shardsMeshRenderers = _shards[i].GetComponentsInChildren<MeshRenderer>(true);
			for (int j = 0; j < shardsMeshRenderers.Length; j++)
			{
				// Fragments share their die's material so they show the same face texture as the
				// die that burst.
				shardsMeshRenderers[j].sharedMaterial = _diceMaterials[i < 2 ? i : i+1];
			}
		}
		
		// The camera is parented to the main camera at zero local offset so it follows it.
		// Clearing only depth draws the dice over the main image. It stays disabled until Show.
		GameObject goCamera = new GameObject("CameraDice");
		_diceCamera = goCamera.AddComponent<Camera>();
		_diceCamera.transform.SetParent(Camera.main.transform);
		_diceCamera.transform.localPosition = Vector3.zero;
		
		_diceCamera.cullingMask = (1 << (LayerMask.NameToLayer("Dice")));
		_diceCamera.clearFlags = CameraClearFlags.Depth;
		_diceCamera.enabled = false;
		
		_dicesContainer.gameObject.SetActive (false);
		go.SetActive(false);
	}
	
	public override void Show ()
	{
		base.Show ();
		
		_dicesContainer.gameObject.SetActive(true);
		// Fades to full alpha over 0.25 s; isOpen becomes true only once this fade completes.
		_canvasGroup.DOFade(1, 0.25f);
		
		_diceCamera.enabled = true;
		
		UIManager.game.footer.HideFooter();
	}
	
	public override void Hide ()
	{
		if (isOpen)
		{		
			_dicesContainer.gameObject.SetActive (false);
			_canvasGroup.alpha = 0.99f; //make sure we have a different alpha then 0 before showing to prevent show/hide events not being called.
			// The object is deactivated only after the fade-out finishes, so the fade stays
			// visible.
			_canvasGroup.DOFade (0, 0.25f).OnComplete(() =>
			{
				go.SetActive(false);
			});
			
			_diceCamera.enabled = false;
			// The footer returns only when at most one country is selected.
			if (UIManager.game.input.selectionCount <= 1)
			{
				UIManager.game.footer.ShowFooter();
			}
		}
	}
	
	/// <summary>
	/// Writes the base textures into all six die and glow copies; IShowDice later passes these
	/// materials to GameAttackTrayDices.SetDiceTexture with each die's value and player colour.
	/// </summary>
	public void SetDiceTextures(Texture textureDice, Texture textureDiceGlow)
	{
		//set texture
		for (int i = 0; i < _diceMaterials.Length; i++)
		{
			_diceMaterials[i].SetTexture("_MainTex", textureDice);
		}

		for (int i = 0; i < _diceGlowMaterials.Length; i++)
		{
			_diceGlowMaterials[i].SetTexture("_MainTex", textureDiceGlow);
		}
	}
	
		
	
	public void ShowDice (bool attackerIsLeft, Player playerLeft, Player playerRight, Country countryLeft, Country countryRight, Dice[] diceLeft, Dice[] diceRight, int lossLeft, int lossRight)
	{
		// A new roll replaces a running one; tweens and delayed calls already scheduled by the
		// stopped sequence are not cancelled here.
		if (_lastCoroutine != null)
		{
			UIManager.game.StopCoroutine(_lastCoroutine);
		}
		
		// Stored before starting so isInSequence is true at once and SetupAttackDiceEnd can stop
		// this exact enumerator.
		_lastCoroutine = IShowDice(attackerIsLeft, playerLeft, playerRight, countryLeft, countryRight, diceLeft, diceRight,lossLeft, lossRight);
		UIManager.game.StartCoroutine(_lastCoroutine);
	}
	
	public void ForceClose()
	{
		// When no sequence is running SetupAttackDiceEnd does nothing, so the two calls below
		// still advance the announcement queue and close the panel.
		SetupAttackDiceEnd();
		
		//start next announcement in queue
		UIManager.game.announcement.CheckQueue();
		Hide();
	}
	
	/// <summary>
	/// Shows the actual dice rolling
	/// throw & explode the dice
	/// </summary>
	/// <returns>The dice.</returns>
	/// <param name="attackerIsLeft">If set to <c>true</c> attacker is left.</param>
	/// <param name="playerLeft">Player left.</param>
	/// <param name="playerRight">Player right.</param>
	/// <param name="countryLeft">Country left.</param>
	/// <param name="countryRight">Country right.</param>
	/// <param name="diceLeft">Dice left.</param>
	/// <param name="diceRight">Dice right.</param>
	/// <param name="lossLeft">Loss left.</param>
	/// <param name="lossRight">Loss right.</param>
	IEnumerator IShowDice (bool attackerIsLeft, Player playerLeft, Player playerRight, Country countryLeft, Country countryRight, Dice[] diceLeft, Dice[] diceRight, int lossLeft, int lossRight)
	{		
		UIManager.game.attackTray.HideTray();
		// Marks the two fighting countries as the active pair.
		Country.activeCountries = new Country[2]{countryLeft, countryRight};		
		
		Vector3 cameraPos;
		// Samples the main camera every 0.1 s and continues only when two consecutive samples
		// match, so the dice are placed relative to a stationary view.
		do {
			cameraPos = Camera.main.transform.position;
			yield return ToolsCoroutine.WaitForRealSeconds (0.1f);
		} while(Camera.main.transform.position != cameraPos); //wait till camera stopped moving
		
		Show ();
		
		// Horizontally centred, a quarter of the way up the screen, 125 units in front of the
		// camera.
		_dicesContainer.position = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.25f, 125));

		// Detached so its world placement no longer follows the parent; only the camera's yaw is
		// copied, keeping the dice upright.
		_dicesContainer.parent = null;
		_dicesContainer.rotation = Quaternion.Euler(0f, Camera.main.transform.rotation.eulerAngles.y, 0f);
		_lastPlayerDefense = playerLeft.isDevice ? playerRight : playerLeft;
		
		
		//order dice by value
		
		//attack dice
		System.Collections.Generic.List<Dice> listAttack = new System.Collections.Generic.List<Dice>(diceLeft);
		// Descending order makes index i pair the i-th highest die of each side. Example: left
		// 2,6,4 becomes 6,4,2 and right 5,3 stays 5,3, giving 6 vs 5 and 4 vs 3, while the left 2
		// has no opponent.
		listAttack = listAttack.OrderByDescending(o => o.value).ToList();
		diceLeft = listAttack.ToArray();
		
		//defend dice
		System.Collections.Generic.List<Dice> listDefend = new System.Collections.Generic.List<Dice>(diceRight);
		listDefend = listDefend.OrderByDescending(o => o.value).ToList();
		diceRight = listDefend.ToArray();
		
		//show attack dice
		for (int i = 0; i < 3; i++)
		{
			if (i < diceLeft.Length)
			{
				_diceObjects[i].SetActive(true);
				_diceObjects[i].transform.localPosition = _diceInitialPositions[i];
				// Dice shrink on wider ratios: with screenRatioScale 1 the scale is 250 - 50 =
				// 200.
				_diceObjects[i].transform.localScale = Vector3.one * (250 - (50 * GameCamera.screenRatioScale));
				_diceGlows[i].SetActive(false);
				// Only the first two dice of a side have shards, so only they hide them here.
				if (i < 2)
				{
					_shards[i].SetActive(false);
				}
				
				GameAttackTrayDices.SetDiceTexture(_diceMaterials[i], diceLeft[i].value, playerLeft.idxColor);
				GameAttackTrayDices.SetDiceTexture(_diceGlowMaterials[i], diceLeft[i].value, playerLeft.idxColor);
				// Reset to full intensity on every roll.
				_diceMaterials[i].SetFloat("_Intensity", 1);
				PlayRandomDiceAnim(_diceAnimations[i]);
			}
			else
			{
				_diceObjects[i].SetActive(false);
				if (i < 2)
				{
					_shards[i].SetActive(false);
				}
			}
		}
		
		//show defend dice
		for (int i = 0; i < 3; i++)
		{
			if (i < diceRight.Length)
			{
				_diceObjects[i + 3].gameObject.SetActive(true);
				_diceObjects[i + 3].transform.localPosition = _diceInitialPositions[i + 3];
				_diceObjects[i + 3].transform.localScale = Vector3.one * (250 - (50 * GameCamera.screenRatioScale));
				_diceGlows[i + 3].SetActive(false);
				if (i < 2)
				{
					_shards[i + 2].SetActive(false);
				}
				
				GameAttackTrayDices.SetDiceTexture(_diceMaterials[i + 3], diceRight[i].value, playerRight.idxColor);
				GameAttackTrayDices.SetDiceTexture(_diceGlowMaterials[i + 3], diceRight[i].value, playerRight.idxColor);
				_diceMaterials[i + 3].SetFloat("_Intensity", 1);
				PlayRandomDiceAnim(_diceAnimations[i + 3]);
			}
			else
			{
				_diceObjects[i + 3].SetActive(false);
				if (i < 2)
				{
					_shards[i + 2].SetActive(false);
				}
			}
		}
		

		//briefly pause with dice
		yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (1.5f));
		
		//play tutorial after dice are rolled
		if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack12_outcome.HasBeenSeen)
		{
			UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack12_outcome);
			
			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (1f));
			//wait till its hidden again
			while (UIManager.game.tutorial.IsOpen)
			{
				yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (0.25f));
			}
		}
		
		// explosionsCreated counts exploded dice per side and is reset before the right side. The
		// explosion whose count equals that side's loss gets the "-N" label.
		int explosionsCreated = 0;
		int leftExplosions = 0;
		int rightExplosions = 0;
		//throw/explode dice - left
		for (int i = 0; i < 3; i++)
		{
			if (i < diceLeft.Length)
			{
				// A die with no opponent, because its index is past the shorter set, only shrinks
				// away.
				if (i >= UnityEngine.Mathf.Min(diceLeft.Length, diceRight.Length))
				{
					ShrinkDice(_diceMaterials[i], _diceObjects[i].transform);
				}
				else if ((attackerIsLeft ? diceLeft[i].value > diceRight[i].value : diceLeft[i].value >= diceRight[i].value))		
				{
					//win, dice does not explode
					ThrowDice(_diceGlows[i], _diceObjects[i].transform, false, _shards[i], _shardsAnimations[i], _shardsParticles[i], Data.ani.gameAttackDice.duration * 1.25f * (i));
				}
				else
				{
					//no win for us, dice explode
					ThrowDice(_diceGlows[i], _diceObjects[i].transform, true, _shards[i], _shardsAnimations[i], _shardsParticles[i], Data.ani.gameAttackDice.duration * 1.25f * (i));
					leftExplosions++;
					int localExplosionsCreated = ++explosionsCreated;
					CreateExplosion(countryLeft.position, playerLeft.color, localExplosionsCreated == lossLeft, lossLeft, Data.ani.gameAttackDice.duration * 1.25f * (i + 1));					
					
					//kill leftover unit
					DOVirtual.DelayedCall(Data.ani.gameAttackDice.duration * 1.25f * (i + 1), () =>
					                      {						
						// An exploded left die removes a figure from whichever role the left side
						// plays.
						if (attackerIsLeft)
						{
							UIManager.game.attackPlayers.DestroyAttacker();
						}
						else
						{
							UIManager.game.attackPlayers.DestroyDefender();
						}
					});
				}
			}
		}
		
		explosionsCreated = 0;
		//throw/explode dice - right
		for (int i = 0; i < 3; i++)
		{
			if (i < diceRight.Length)
			{
				if (i >= UnityEngine.Mathf.Min(diceLeft.Length, diceRight.Length))
				{
					ShrinkDice(_diceMaterials[i+3], _diceObjects[i+3].transform);
				}
				else if (attackerIsLeft ? (diceLeft[i].value <= diceRight[i].value) : (diceLeft[i].value < diceRight[i].value))
				{
					//win, dice does not explode
					ThrowDice(_diceGlows[i+3], _diceObjects[i+3].transform, false, _shards[i+2], _shardsAnimations[i+2], _shardsParticles[i+2], Data.ani.gameAttackDice.duration * 1.25f * (i));
				}
				else
				{
					//no win for us, dice explode
					ThrowDice(_diceGlows[i+3], _diceObjects[i+3].transform, true, _shards[i+2], _shardsAnimations[i+2], _shardsParticles[i+2], Data.ani.gameAttackDice.duration * 1.25f * (i));
					rightExplosions++;
					int localExplosionsCreated = ++explosionsCreated;
					CreateExplosion(countryRight.position, playerRight.color, localExplosionsCreated == lossRight, lossRight, Data.ani.gameAttackDice.duration * 1.25f * (i + 1));					
					
					//kill leftover unit
					DOVirtual.DelayedCall(Data.ani.gameAttackDice.duration * 1.25f * (i + 1), () =>
					                      {						
						if (attackerIsLeft)
						{
							UIManager.game.attackPlayers.DestroyDefender();
						}
						else
						{
							UIManager.game.attackPlayers.DestroyAttacker();	
						}
					});
				}
			}
		}
		
		//wait till all dice animations are finished		
		yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (Data.ani.gameAttackDice.duration * 2 + 1f));
		
		//check victory/defeat chat for player
		if (countryLeft.units <= (attackerIsLeft ? 1 : 0) || countryRight.units <= (attackerIsLeft ? 0 : 1))
		{
			//win/loss game
			if (UIManager.game.input.selectionCount == 2)
			{
				//both are players
				if (countryLeft.units == 1 && countryRight.units == 0)
				{
					//both loose.. airstrike
					UIManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
					UIManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
				}
				else if (countryRight.units <= (attackerIsLeft ? 0 : 1))
				{
					UIManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.victory);
					UIManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
				}
				else
				{
					UIManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
					UIManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.victory);
				}
			}
		}
		else if (UnityEngine.Random.value < 0.2f)
		{
			//20% chance that attacker/defender will laugh at the other players dice results
			if (lossLeft == lossRight)
			{
				//evenly
				UIManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
				UIManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
			}
			else if (lossLeft < lossRight)
			{
				//left wins
				UIManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.victory);
				UIManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.lose);
			}
			else
			{
				UIManager.game.PlayCharacter(playerLeft, DAvatar.AvatarAnimationType.lose);
				UIManager.game.PlayCharacter(playerRight, DAvatar.AvatarAnimationType.victory);
			}
		}
		

		//move defender player figure to new player paw location
		if ((!attackerIsLeft && countryLeft.units == 0) || (attackerIsLeft && countryRight.units == 0))
		{
			Country countryAttacker = attackerIsLeft ? countryLeft : countryRight;
			Country countryDefender = !attackerIsLeft ? countryLeft : countryRight;

			// Attacking figures are min(3, units - 1) and defending figures min(2, units). The new
			// attack count also subtracts that side's loss and one more figure. Example: attacker
			// units 5 and loss 1 give 3 initial and 3 - 1 - 1 = 1 new.
			int initialUnitsAttack = UnityEngine.Mathf.Min(3, countryAttacker.units - 1);
			int initialUnitsADefend = UnityEngine.Mathf.Min(2, countryDefender.units);
			int newUnitsAttack = initialUnitsAttack - (attackerIsLeft ? lossLeft : lossRight) - 1;
			int newUnitsDefend = initialUnitsADefend - (!attackerIsLeft ? lossLeft : lossRight);

			UIManager.game.attackPlayers.MoveFigure(countryAttacker.player, countryDefender.player, initialUnitsAttack, initialUnitsADefend, newUnitsAttack, newUnitsDefend);
		}
			
		//start country bleed when attack is lost
		if (!attackerIsLeft && countryLeft.units == 0)
		{
			// The emptied country bleeds to the colour of the attacking country's owner.
			countryLeft.ColourBleed(countryRight, countryRight.player.color);
		}
		else if (attackerIsLeft && countryRight.units == 0)
		{
			countryRight.ColourBleed(countryLeft, countryLeft.player.color);
		}
			
		//wait for country bleed to finish
		if (countryLeft.units <= (attackerIsLeft ? 1 : 0) || countryRight.units <= (attackerIsLeft ? 0 : 1))
		{
			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (Data.ani.gameAttackCountryBleed.duration));
		}
		
		//conquer country - play tutorial
		if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack13_battleWon.HasBeenSeen && 
		    ((attackerIsLeft && countryLeft.player.isDevice && countryRight.units <= 0) ||
		 (!attackerIsLeft && countryRight.player.isDevice && countryLeft.units <= 0)))
		{
			UIManager.game.tutorial.Show(Data.tutorial.tutorial_attack13_battleWon);
			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (1f));
			//wait till closed
			while (UIManager.game.tutorial.IsOpen)
			{
				yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (0.25f));
			}
		}
		
		//player is gone from the board, after this action..
		bool isLostBotLeft = countryLeft.units - lossLeft <= 0 && playerLeft.countriesOwn.Length <= 1;
		bool isLostBotRight = countryRight.units - lossRight <= 0 && playerRight.countriesOwn.Length <= 1;
		
		// Teardown runs from inside the sequence itself; it clears _lastCoroutine, hides the panel
		// and restores the tray.
		SetupAttackDiceEnd();
	}
	
	private void ShrinkDice(Material diceMat, Transform dice)
	{
		//shrink dice
		dice.DOScale(0, Data.ani.gameAttackDice.duration).SetCurve(Data.ani.gameAttackDice, "scale", 0f, false).OnComplete(() =>
		{
			dice.gameObject.SetActive(false);
		});
	}
	
	private void ThrowDice(GameObject glowGO, Transform dice, bool explodes, GameObject goShards, Animation shardsAnim, ParticleSystem dustParticles, float delay)
	{
		//dice is going to fall down
		DOVirtual.DelayedCall(delay, () =>
		                      {
			//throw away the dice - move downward on Y
			glowGO.SetActive(true);
			// Moves the die to x 0, y 0 at its own depth along the "x" curve; a winning die stays
			// there with its glow showing.
			dice.DOLocalMove(new Vector3(0, 0, dice.localPosition.z), Data.ani.gameAttackDice.duration).SetCurve(Data.ani.gameAttackDice, "x", 0f, false).OnComplete(() =>
			                                                                                                                                         {
				//seccond part.. if dice explodes
				if (explodes)
				{
					//explode, hide dice, show shards
					dice.gameObject.SetActive(false);
					// A losing die is swapped for its shards, and the shard dust and break
					// animation start together.
					goShards.SetActive(true);
					dustParticles.Play();
					shardsAnim.Play();
				}
			});
		});
	}
	
	private void PlayRandomDiceAnim(Animation anim)
	{
		// The idle clip plays first, and each die starts rolling after its own random 0.1-0.5 s
		// delay so the dice are out of sync.
		anim.Play("idle");
		DOVirtual.DelayedCall(UnityEngine.Random.Range(0.1f, 0.5f), () =>
		                      {
			anim.Play("Roll1");
		});
	}
	
	private void CreateExplosion(Vector3 countryPos, Color playerColor, bool finalExplosionForPlayer, int totalLossesForPlayer, float delay)
	{
		DOVirtual.DelayedCall(delay, () =>
		                      {		
			
			// At the delay the player figures are refreshed, the collision sound plays and an
			// explosion is triggered at the country.
			UIManager.game.attackPlayers.UpdatePlayers();
			Data.audio.sfx_GameDiceCollision.Play();
			
			//create the actual explosion
			UIManager.game.action.TriggerExplosion(finalExplosionForPlayer, countryPos, playerColor);
			
			if (finalExplosionForPlayer)
			{
				// Only the final explosion for a side shows the total loss, such as "-2".
				UIManager.game.action.TriggerLabel(true, countryPos, "-" + totalLossesForPlayer, playerColor);
			}
			
		});
	}
	
	private void SetupAttackDiceEnd()
	{
		// The guard makes the teardown run once per sequence; later calls do nothing until a new
		// ShowDice.
		if (_lastCoroutine != null)
		{
			UIManager.game.StopCoroutine(_lastCoroutine);
			// Cleared before Hide and the follow-up calls, so isInSequence is already false while
			// they run.
			_lastCoroutine = null;
			
			//only show if still game
			if (GameManager.IsGameOver == false)
			{
				// The tray is shown again only while the game is still running.
				UIManager.game.attackTray.ShowTray();
			}
			
			UIManager.game.attackTray.OnUpdateState();
			
			Hide ();
			// The stored defending player is reported and then dropped, so a later roll cannot
			// reuse it.
			UIManager.game.attackTray.AttackFinished(_lastPlayerDefense);
			_lastPlayerDefense = null;
			
			//start next announcement in queue
			UIManager.game.announcement.CheckQueue();
			
			//clear country highlights
			NetworkRisk.TriggerSelection(new Country[0]);
			NetworkRisk.TriggerArrows(true, new Country[0][]);
			
			NetworkRisk.RefreshState();
		}
	}
}
