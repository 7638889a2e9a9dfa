/*
 * Plays the animated dice overlay for one attack round and then restores the game UI. ShowDice
 * stops any running sequence and starts IShowDice. IShowDice waits for the main camera to settle,
 * then lays out up to three dice per side sorted high to low. It compares the dice in pairs and
 * schedules throws, shard bursts, explosions and player-list updates on unscaled DOTween delays.
 * It then plays avatar reactions, moves figures and bleeds colour into a conquered country.
 * Finally SetupAttackDiceEnd resets the tray and selection and hides the overlay; _lastCoroutine
 * marks a running sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class GameAttackDice : BaseModule
{
	private CanvasGroup _canvasGroup;
	private Transform _container;
	private List<GameDie> _dice;

	private Material[] _diceMaterials = new Material[6];
	private Vector3[] _diceInitialPositions = new Vector3[6];

	private Animation[] _diceAnimations = new Animation[6];

	private GameObject[] _diceGlows = new GameObject[6];
	private Material[] _diceGlowMaterials = new Material[6];

	private GameObject[] _diceObjects;
	/// <summary>
	/// Shards 0 and 1 belong to the first two attack dice, and shards 2 and 3 to the first two
	/// defend dice.
	/// </summary>
	private GameObject[] _shards;
	private Animation[] _shardsAnimations = new Animation[4];
	private ParticleSystem[] _shardsParticles = new ParticleSystem[4];

	/// <summary>
	/// Created in Init and enabled only while the overlay is shown.
	/// </summary>
	private Camera _diceCamera;

	/// <summary>
	/// A non-null value means a sequence is running; SetupAttackDiceEnd checks it before cleaning
	/// up.
	/// </summary>
	private IEnumerator _lastCoroutine;
	/// <summary>
	/// Recorded at the start of a sequence and handed to the attack tray when it ends, then
	/// cleared.
	/// </summary>
	private Player _lastPlayerDefense;

	public bool isVisible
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
			// True only once the fade-in has reached full alpha, so it is false for the whole 0.25
			// s fade-in.
			return go.activeSelf && (_canvasGroup.alpha >= 1f);
		}
	}

	public bool isInSequence
	{
		get
		{
			return _lastCoroutine != null;
		}
	}

	// ================================================================================================================
	// ================================================================================================================

	public override void Init ()
	{
		rectTransform.localPosition	= Vector3.zero;

		// Find variables.

		_canvasGroup = go.GetComponent<CanvasGroup> ();
		// The container starts as a child of go, but IShowDice detaches it, so Show and Hide must
		// toggle it separately.
		_container = Get<Transform> (go, "DiceContainer");

		_shards = new GameObject[] 
		{
			Get<Transform> (_container.gameObject, "attackShards1").gameObject,
			Get<Transform> (_container.gameObject, "attackShards2").gameObject,
			Get<Transform> (_container.gameObject, "defendShards1").gameObject,
			Get<Transform> (_container.gameObject, "defendShards2").gameObject
		};

		// Create dice instances.

		_dice = new List<GameDie> ();

		MeshRenderer[] a;
		// The template materials are read before the loop, because each GameDie.Initialize
		// replaces its renderer's shared material with a copy.
		Material diceMaterial = Get<MeshRenderer> (_container.gameObject, "diceAttack1/container/Dice").sharedMaterial;
		Material glowMaterial = Get<MeshRenderer> (_container.gameObject, "diceAttack1/container/quad").sharedMaterial;
		for (int i = 0; i < 6; i++)
		{
			// i 0..2 map to diceAttack1..3 and i 3..5 to diceDefend1..3, e.g. i = 4 gives n = 2,
			// which is diceDefend2. The list therefore holds three attack dice followed by three
			// defend dice.
			int n = (i % 3) + 1;

			Transform diceRoot;
			if (i < 3)
				diceRoot = Get<Transform> (_container.gameObject, "diceAttack" + n);
			else
				diceRoot = Get<Transform> (_container.gameObject, "diceDefend" + n);

			Transform diceContainer = Get<Transform> (diceRoot.gameObject, "container/quad");

			GameDie die = new GameDie();
			die.Initialize (diceRoot, diceContainer, Get<MeshRenderer> (diceRoot.gameObject, "container/Dice"), Get<MeshRenderer> (diceRoot.gameObject, "container/quad"), diceMaterial, glowMaterial);
			_dice.Add (die);
		}
				
		// Set Shards.

		for (int i = 0; i < 4; i++)
		{
			// Shard i uses die i for i 0 and 1, and die i+1 for i 2 and 3, which are list slots 3
			// and 4. From that die it takes its depth, rotation and material.
			_shards[i].transform.localPosition = new Vector3 (0f, -125f, _dice[(i < 2) ? i : (i + 1)].container.localPosition.z);
			_shards[i].transform.localRotation = _dice[(i < 2) ? i : (i + 1)].container.localRotation;

			_shardsAnimations[i] = _shards[i].GetComponent<Animation> ();
			_shardsParticles[i] = _shards[i].GetComponentInChildren<ParticleSystem> ();

			a = _shards[i].GetComponentsInChildren<MeshRenderer> (true);
			for (int k = 0; k < a.Length; k++)
				a[k].sharedMaterial = _dice[(i < 2) ? i : (i + 1)].material;
		}

		// To handle 3D Dice.

		GameObject newCamGO = new GameObject("CameraDice");
		_diceCamera = newCamGO.AddComponent<Camera>();
		// It sits at the main camera's origin so both share a view. It draws only the Dice layer
		// and clears only depth, so the dice render on top of the scene.
		_diceCamera.transform.SetParent (Camera.main.transform);
		_diceCamera.transform.localPosition = Vector3.zero;
		_diceCamera.cullingMask = 1 << LayerMask.NameToLayer("Dice");
		_diceCamera.clearFlags = CameraClearFlags.Depth;
		_diceCamera.enabled = false;

		// Hide everything on start.

		_container.gameObject.SetActive (false);
		go.SetActive (false);
	}

	public override void Show ()
	{
		base.Show ();

		_container.gameObject.SetActive (true);

		_canvasGroup.DOFade (1f, 0.25f);

		_diceCamera.enabled = true;

		UIManager.game.footer.HideFooter ();
	}

	public override void Hide ()
	{
		// Acts only when fully open; a second call during the fade-out does nothing.
		if (isOpen)
		{
			_container.gameObject.SetActive (false);

			// Dropping alpha just below 1 makes isOpen false at once, before the tween has
			// started.
			_canvasGroup.alpha = 0.99f;

			_canvasGroup.DOFade (0f, 0.25f).OnComplete (delegate ()
			{
				// go is deactivated only after the fade has finished, so the fade stays visible.
				go.SetActive (false);
			});

			_diceCamera.enabled = false;

			// The footer comes back only when fewer than two countries are selected.
			if (UIManager.game.input.selectionCount < 2)
			{
				UIManager.game.footer.ShowFooter ();
			}
		}
	}

	// ================================================================================================================
	// Assigns dice textures & glow texture.

	public void SetDiceTextures (Texture textureDice, Texture textureDiceGlow)
	{
		// Writes into each die's own material copies, so Init must have run first.
		foreach (GameDie die in _dice)
			die.SetTextures (textureDice, textureDiceGlow);
	}

	// Shows attack screen & play seuqence.

	public void ShowDice (bool attackerIsLeft, Player playerLeft, Player playerRight, Country countryLeft, Country countryRight, Die[] diceLeft, Die[] diceRight, int lossLeft, int lossRight)
	{
		// A new call stops the previous sequence without running its end-of-sequence cleanup.
		if (_lastCoroutine != null)
			UIManager.game.StopCoroutine (_lastCoroutine);
		
		_lastCoroutine =  IShowDice (attackerIsLeft, playerLeft, playerRight, countryLeft, countryRight, diceLeft, diceRight, lossLeft, lossRight);
		UIManager.game.StartCoroutine (_lastCoroutine);
	}

	public void ForceClose()
	{
		// The cleanup runs only if a sequence is recorded; the queue check and Hide below run in
		// every case.
		SetupAttackDiceEnd ();

		// Init Announcements.
		UIManager.game.announcement.CheckQueue ();

		Hide ();
	}

	// ================================================================================================================
	// ================================================================================================================

	private IEnumerator IShowDice (bool attackerIsLeft, Player playerLeft, Player playerRight, Country countryLeft, Country countryRight, Die[] diceLeft, Die[] diceRight, int lossLeft, int lossRight)
	{
		UIManager.game.attackTray.HideTray ();

		Country.activeCountries = new Country[] { countryLeft, countryRight };

		// FORCE USER TO WAIT CAMERA IS DONE CHANGING ANGLE

		Vector3 cameraPos;
		// Samples the camera position every 0.1 real seconds and goes on only when two samples in
		// a row match.
		do 
		{ 
			cameraPos = Camera.main.transform.position;
			yield return ToolsCoroutine.WaitForRealSeconds(0.1f);
		} 
		while(Camera.main.transform.position != cameraPos);

		Show ();

		// Position & Rotate the Dice.

		_container.position = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.25f, 125f));
		// The container is placed at the horizontal centre, a quarter of the way up the viewport
		// and 125 units ahead. Detaching it keeps that spot if the camera moves later.
		_container.parent = null; // Set the parent null - 'worldPositionStays' is true by default.

		// Only the camera's yaw is copied, which keeps the dice level.
		_container.rotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);

		// Setup Particles & Emojis.

		_lastPlayerDefense = (playerLeft.isDevice)? playerRight : playerLeft;

		// Sort dice by value.

		List<Die> listAttack = new List<Die>(diceLeft);
		// Sorting both sides high to low pairs the highest die with the highest for the
		// comparisons below, e.g. 2,6,4 becomes 6,4,2.
		listAttack = listAttack.OrderByDescending(o => o.value).ToList();
		diceLeft = listAttack.ToArray();

		List<Die> listDefend = new List<Die>(diceRight);
		listDefend = listDefend.OrderByDescending(o => o.value).ToList();
		diceRight = listDefend.ToArray();

		// Assign dice texture & values.

		for (int i = 0; i < 3; ++i)
		{
			GameDie die = _dice [i];
			if (i < diceLeft.Length)
			{
				die.Show ();
				die.SetPosition (die.initialPosition);
				// The scale shrinks as screenRatioScale grows, e.g. a ratio of 1 gives 250 - 50 =
				// 200.
				die.SetScale (Vector3.one * (250f - 50f * GameCamera.screenRatioScale));

				// The die value picks the face column and the player's colour index picks the row,
				// on both the body and the glow.
				die.SetTextureIndex (diceLeft[i].value, playerLeft.idxColor, true);
				die.SetTextureIntensity (die.material, 1f);

				die.glow.gameObject.SetActive (false);

				// Shards

				if (i < 2)
					_shards [i].SetActive (false);

				// Play Animation

				PlayRandomDiceAnim (die.animation);
			}
			else
			{
				die.Hide ();

				if (i < 2)
					_shards [i].SetActive (false);
			}
		}

		for (int i = 0; i < 3; ++i)
		{
			// Defend dice use list slots 3..5.
			GameDie die = _dice[i + 3];
			if (i < diceRight.Length)
			{
				die.Show ();
				die.SetPosition (die.initialPosition);
				die.SetScale (Vector3.one * (250f - 50f * GameCamera.screenRatioScale));

				die.SetTextureIndex (diceRight[i].value, playerRight.idxColor, true);
				die.SetTextureIntensity (die.material, 1f);

				die.glow.gameObject.SetActive (false);

				// Shards
				if (i < 2)
					_shards[i + 2].SetActive (false);

				// Play Animation

				PlayRandomDiceAnim (die.animation);
			}
			else
			{
				die.Hide ();
				if (i < 2)
					_shards[i + 2].SetActive (false);
			}
		}

		// Wait for rolling animation + Display tutorial.

		yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (1.5f));

		// Shown once; the sequence waits a second, then polls every 0.25 s until the tutorial is
		// closed.
		if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack12_outcome.HasBeenSeen)
		{
			UIManager.game.tutorial.Show (Data.tutorial.tutorial_attack12_outcome);

			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds(1f));

			while (UIManager.game.tutorial.IsOpen)
				yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds(0.25f));
		}

		// Dice Destruction & Explosions.

		int explosionsCreated = 0;

		int leftExplosions = 0;
		int rightExplosions = 0;

		for (int i = 0; i < 3; i++)
		{
			GameDie die = _dice [i];
			if (i < diceLeft.Length)
			{
				// Dice past the smaller side's count have no opponent and just shrink, e.g. with 3
				// attack dice against 2 defend dice the third attack die shrinks.
				if (i >= Mathf.Min (diceLeft.Length, diceRight.Length))
				{
					ShrinkDice (die.material, die.container);
				}
				else
				{
					// When left attacks, its die survives only on a strictly higher value; when
					// left defends, it survives on a higher or equal value. Ties go to the
					// defender.
					if ((attackerIsLeft && (diceLeft [i].value > diceRight [i].value)) || (!attackerIsLeft && (diceLeft [i].value >= diceRight [i].value)))
					{
						// Throws are staggered by 1.25 durations per pair. With a duration of 0.4
						// they start at 0, 0.5 and 1.0 s, and each explosion lands one step later,
						// at 0.5, 1.0 and 1.5 s.
						ThrowDice (die.glow.gameObject, die.container, false, _shards[i], _shardsAnimations[i], _shardsParticles[i], Data.ani.gameAttackDice.duration * 1.25f * i);
					}
					else
					{
						ThrowDice (die.glow.gameObject, die.container, true, _shards[i], _shardsAnimations[i], _shardsParticles[i], Data.ani.gameAttackDice.duration * 1.25f * i);
						++leftExplosions;

						// Only the explosion whose running count equals lossLeft is flagged as
						// final, and only that one shows the loss label.
						CreateExplosion(countryLeft.position, playerLeft.color, (++explosionsCreated == lossLeft), lossLeft, Data.ani.gameAttackDice.duration * 1.25f * (i + 1));

						// Update Player List.

						DOVirtual.DelayedCall (Data.ani.gameAttackDice.duration * 1.25f * (i + 1), delegate() 
						{ 
							// A lost left die removes an attacker or a defender from the list,
							// depending on which side attacked.
							if (attackerIsLeft)
								UIManager.game.attackPlayers.DestroyAttacker ();
							else
								UIManager.game.attackPlayers.DestroyDefender ();
						}, true);
					}
				}
			}
		}

		// The counter is reset so the right side's final explosion is matched against lossRight
		// alone.
		explosionsCreated = 0;

		for (int i = 0; i < 3; i++)
		{
			GameDie die = _dice [i+3];
			if (i < diceRight.Length)
			{
				if (i >= Mathf.Min (diceLeft.Length, diceRight.Length))
				{
					ShrinkDice (die.material, die.container);
				}
				else
				{
					// Mirror of the left test: the right die is safe on an equal or higher value
					// as defender, and only on a strictly higher value as attacker.
					if ((attackerIsLeft && (diceLeft [i].value <= diceRight [i].value)) || (!attackerIsLeft && (diceLeft [i].value < diceRight [i].value)))
					{
						ThrowDice (die.glow.gameObject, die.container, false, _shards[i + 2], _shardsAnimations[i + 2], _shardsParticles[i + 2], Data.ani.gameAttackDice.duration * 1.25f * i);
					}
					else
					{
						ThrowDice (die.glow.gameObject, die.container, true, _shards[i + 2], _shardsAnimations[i + 2], _shardsParticles[i + 2], Data.ani.gameAttackDice.duration * 1.25f * i);
						++rightExplosions;

						CreateExplosion(countryRight.position, playerRight.color, (++explosionsCreated == lossRight), lossRight, Data.ani.gameAttackDice.duration * 1.25f * (i + 1));

						// Update Player List.
						DOVirtual.DelayedCall (Data.ani.gameAttackDice.duration * 1.25f * (i + 1), delegate() { 
							if (attackerIsLeft)
								UIManager.game.attackPlayers.DestroyDefender ();
							else
								UIManager.game.attackPlayers.DestroyAttacker (); 
						}, true);
					}
				}
			}
		}
			
		// A fixed wait of two durations plus one second lets the throws and explosions play.
		yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds(Data.ani.gameAttackDice.duration * 2f + 1f));

		// Check for any outcomes.

		// Check if attack round where the last of the attacker or defender was lost.

		if (countryLeft.units <= (attackerIsLeft ? 1 : 0) || countryRight.units <= (attackerIsLeft ? 0 : 1))
		{
			// Reached when the attacking country is down to at most one unit or the defending
			// country to zero. Avatars react only if exactly two countries are selected.
			if (UIManager.game.input.selectionCount == 2)
			{
				if (countryLeft.units == 1 && countryRight.units == 0)
				{
					UIManager.game.PlayCharacter (playerLeft, DAvatar.AvatarAnimationType.lose);
					UIManager.game.PlayCharacter (playerRight, DAvatar.AvatarAnimationType.lose);
				}
				else if (countryRight.units <= (attackerIsLeft ? 0 : 1))
				{
					UIManager.game.PlayCharacter (playerLeft, DAvatar.AvatarAnimationType.victory);
					UIManager.game.PlayCharacter (playerRight, DAvatar.AvatarAnimationType.lose);
				}
				else
				{
					UIManager.game.PlayCharacter (playerLeft, DAvatar.AvatarAnimationType.lose);
					UIManager.game.PlayCharacter (playerRight, DAvatar.AvatarAnimationType.victory);
				}
			}
		}
		else
		{
			// Otherwise avatars react on about one round in five; the side that lost fewer units
			// gets the victory animation.
			if (Random.value < 0.2f)
			{
				if (lossLeft == lossRight)
				{
					UIManager.game.PlayCharacter (playerLeft, DAvatar.AvatarAnimationType.lose);
					UIManager.game.PlayCharacter (playerRight, DAvatar.AvatarAnimationType.lose);
				}
				else if (lossLeft < lossRight)
				{
					UIManager.game.PlayCharacter (playerLeft, DAvatar.AvatarAnimationType.victory);
					UIManager.game.PlayCharacter (playerRight, DAvatar.AvatarAnimationType.lose);
				}
				else
				{
					UIManager.game.PlayCharacter (playerLeft, DAvatar.AvatarAnimationType.lose);
					UIManager.game.PlayCharacter (playerRight, DAvatar.AvatarAnimationType.victory);
				}
			}
		}

		// If defeated, move the attacker's figure to the newly acquired territory.

		if (!attackerIsLeft && countryLeft.units == 0 || attackerIsLeft && countryRight.units == 0)
		{
			Country countryAttacker = (attackerIsLeft)? countryLeft : countryRight;
			Country countryDefender = (!attackerIsLeft)? countryLeft : countryRight;

			// The attacking figure count is capped at 3 and leaves one unit behind. For example, 5
			// units give min(3, 4) = 3, and with no losses newUnitsAttack is 3 - 0 - 1 = 2.
			int initialUnitsAttack = Mathf.Min (3, countryAttacker.units - 1);
			int initialUnitsADefend = Mathf.Min (2, countryDefender.units);

			int newUnitsAttack = initialUnitsAttack - ((attackerIsLeft)? lossLeft : lossRight) - 1;
			int newUnitsDefend = initialUnitsAttack - ((!attackerIsLeft)? lossLeft : lossRight);

			UIManager.game.attackPlayers.MoveFigure (countryAttacker.player, countryDefender.player, initialUnitsAttack, initialUnitsADefend, newUnitsAttack, newUnitsDefend);
		}

		// Move the country figures.

		if (!attackerIsLeft && countryLeft.units == 0)
		{
			// Right country won.

			countryLeft.ColourBleed (countryRight, countryRight.player.color, false);
		}
		else if (attackerIsLeft && countryRight.units == 0)
		{
			// Left country won.

			countryRight.ColourBleed (countryLeft, countryLeft.player.color, false);
		}

		// Wait until the country figures have moved.

		if (countryLeft.units <= (attackerIsLeft ? 1 : 0) || countryRight.units <= (attackerIsLeft ? 0 : 1))
		{
			// Waits for the colour bleed under the same end condition as the avatar check.
			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds(Data.ani.gameAttackCountryBleed.duration));
		}

		// Display Notification - Player Destroyed, Sucessful attack, etc

		if (Settings.isTutorialGame && !Data.tutorial.tutorial_attack13_battleWon.HasBeenSeen)
		{
			// Should be Display only if Player's latest attack country dies.

			if ((attackerIsLeft) ? (countryLeft.player.isDevice && countryRight.units <= 0) : (countryRight.player.isDevice && countryLeft.units <= 0))
			{
				// Shown once, and only when the device player's side attacked and emptied the
				// defending country.
				UIManager.game.tutorial.Show (Data.tutorial.tutorial_attack13_battleWon);

				yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds(1f));

				while (UIManager.game.tutorial.IsOpen)
					yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds(0.25f));
			}
		}

		bool isLostBotLeft = countryLeft.units - lossLeft <= 0 && playerLeft.countriesOwn.Length <= 1;
		bool isLostBotRight = countryRight.units - lossRight <= 0 && playerRight.countriesOwn.Length <= 1;

		// At the natural end _lastCoroutine still holds this coroutine, so the cleanup below runs
		// and then clears it.
		SetupAttackDiceEnd();
	}

	// ================================================================================================================
	// Shrink the dices.

	private void ShrinkDice (Material diceMat, Transform dice)
	{
		// Scales down to zero over one animation duration, then deactivates the die.
		dice.DOScale (0f, Data.ani.gameAttackDice.duration).SetCurve (Data.ani.gameAttackDice, "scale", 0f).OnComplete (delegate() 
		{ 
			// Hide die after it has shrinked.
			dice.gameObject.SetActive (false);
		});
	}

	// ================================================================================================================
	// Throw the dices.

	private void ThrowDice (GameObject glowGO, Transform dice, bool explodes, GameObject goShards, Animation shardsAnim, ParticleSystem dustParticles, float delay)
	{
		// Wait for the given delay.

		DOVirtual.DelayedCall (delay, delegate()
		{
			// Active the glow - visual effect.

			glowGO.SetActive (true);

			// Throw the dice outside the screen

			dice.DOLocalMove (new Vector3(0f, 0f, dice.localPosition.z), Data.ani.gameAttackDice.duration).SetCurve (Data.ani.gameAttackDice, "x", 0f).OnComplete (delegate() 
			{
				// If the dice explodes, disable it & play a shards animation.

				if (explodes)
				{
					// Only dice marked to explode are replaced by the shard burst; the others stay
					// where the move ended.
					dice.gameObject.SetActive (false);

					goShards.SetActive (true);
					dustParticles.Play ();
					shardsAnim.Play ();
				}
			});
		}, true);
	}

	// ================================================================================================================

	private void PlayRandomDiceAnim (Animation anim)
	{
		// To randomize dice animations

		anim.Play ("idle");

		// A random 0.1 to 0.5 s delay before the roll keeps the dice out of step; true means the
		// delay ignores time scale.
		DOVirtual.DelayedCall (Random.Range (0.1f, 0.5f), delegate()
		{
			anim.Play ("Roll1");
		}, true);
	}

	// ================================================================================================================

	private void CreateExplosion (Vector3 countryPos, Color playerColor, bool finalExplosionForPlayer, int totalLossesForPlayer, float delay)
	{
		// Runs on unscaled time, so it lines up with the throw timings.
		DOVirtual.DelayedCall (delay, delegate()
		{
			// Update number in player canvas.

			UIManager.game.attackPlayers.UpdatePlayers ();

			// Play the sfx.

			Data.audio.sfx_GameDiceCollision.Play ();

			// Trigger explosions.

			UIManager.game.action.TriggerExplosion (finalExplosionForPlayer, countryPos, playerColor, false);

			if (finalExplosionForPlayer)
			{
				// Only the final explosion for a side shows that side's total loss, e.g. "-2".
				UIManager.game.action.TriggerLabel (true, countryPos, "-" + totalLossesForPlayer, playerColor);
			}
		}, true);
	}

	// ================================================================================================================
	// ================================================================================================================

	private void SetupAttackDiceEnd ()
	{
		// A second call finds the field cleared and does nothing.
		if (_lastCoroutine != null)
		{
			UIManager.game.StopCoroutine (_lastCoroutine);
			_lastCoroutine = null;

			// Re-Enable Attack Tray.
			if(!GameManager.IsGameOver())
			{
				// The tray reappears unless the game is over; its state is refreshed in either
				// case.
				UIManager.game.attackTray.ShowTray (0);
			}

			UIManager.game.attackTray.OnUpdateState ();

			Hide ();

			// Receives the recorded side before the field is cleared.
			UIManager.game.attackTray.AttackFinished(_lastPlayerDefense);
			_lastPlayerDefense = null;

			// Init Announcements.
			UIManager.game.announcement.CheckQueue();

			// Clear buttons.

			NetworkRisk.TriggerSelection (new Country[0]);
			// An empty selection and empty arrow sets clear the board highlights before the state
			// is refreshed.
			NetworkRisk.TriggerArrows (true, new Country[0][]);
			NetworkRisk.RefreshState ();
		}
	}
}
