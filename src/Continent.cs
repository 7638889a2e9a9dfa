/*
 * Represents one map continent: its localized names, bonus, member countries and the meshes that
 * draw its fill and border. Init finds the core fill mesh (the first child) and the border mesh on
 * this object, creates a second border mesh under a child named "edgeCast", and resets the member
 * countries. OnUpdate is driven from outside each frame; it returns early until Init has run. It
 * tints the fill, works out an owner when every country shares one player, and starts the
 * ClaimContinent flash when a continent gains an owner. isShowContinent and isFlashing both stop
 * OnUpdate from repainting the border while a highlight or flash owns its colour.
 */
using UnityEngine;
using System.Collections;

public class Continent : MonoBehaviour {

    public string name;
	public string name_de;
	public string name_fr;	
	public string name_es;
	public string name_it;
	public int bonus;
	public Country[] countries;
	public int index;

	public bool labelIsRightAligned = true;
	public Vector3 labelPos;

	/// <summary>
	/// Fill mesh on the first child; its active state is what isShowContinent reports.
	/// </summary>
	private MeshFilter meshFilterCore;
	private MeshFilter meshFilterEdgeA;
	/// <summary>
	/// Border mesh on the generated "edgeCast" child, which isShowContinent puts on the "UIC" layer
	/// while edge A stays on "UI".
	/// </summary>
	private MeshFilter meshFilterEdgeB;

	public GameMapContinentInfo appContinent;
	public GameMapContinentInfoCast castContinent;

	/// <summary>
	/// True while ClaimContinent is animating, so OnUpdate leaves the border colours alone.
	/// </summary>
	bool isFlashing;
	public Player owner;
	/// <summary>
	/// Owner seen on the previous OnUpdate; a change from null to a player is what triggers the
	/// claim animation.
	/// </summary>
	public Player prevOwner;

	public void Init()
	{
		meshFilterCore = this.gameObject.transform.GetChild(0).GetComponent<MeshFilter>();
		meshFilterEdgeA = this.gameObject.GetComponent<MeshFilter>();

		// The null check keeps a repeated Init from adding a second edgeCast child.
		if (meshFilterEdgeB == null)
		{
			GameObject edgeCast = new GameObject("edgeCast");
			MeshRenderer renderer = edgeCast.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = meshFilterEdgeA.gameObject.GetComponent<MeshRenderer>().sharedMaterial;

			meshFilterEdgeB = edgeCast.AddComponent<MeshFilter>();
			// A new Mesh object built from edge A's geometry, so vertex colours set on edge B
			// write to a different Mesh than edge A's sharedMesh.
			Mesh mesh = new Mesh();

			MeshExtentions.AppendMesh(mesh, meshFilterEdgeA.sharedMesh);

			meshFilterEdgeB.sharedMesh = mesh;

			edgeCast.transform.SetParent(this.gameObject.transform);
			edgeCast.transform.localScale = Vector3.one;
			edgeCast.transform.localPosition = Vector3.zero;
		}

		// Going through the setter hides the fill, assigns layers and ends by calling OnUpdate, so
		// this needs the mesh filters found above.
		isShowContinent = false;

		foreach (var country in countries)
		{
			country.ResetBleed();
			country.unitsBattleMoveMax = 0;
			country.unitsBattleCountryBase = null;
		}
	}

	private void OnDrawGizmos()
	{
		// Editor-only marker: a 16-unit orange cube and the name at labelPos, for placing the
		// label.
		Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
		Gizmos.DrawCube(labelPos, Vector3.one * 16f);

		ToolsGizmo.Text(labelPos, name, false, Color.white);
	}

	public void OnUpdate()
	{
		if (meshFilterCore == null) 
		{
			return;
		}

		meshFilterCore.sharedMesh.SetVertexColor(Config.colorsContinent[index]);

		// Outside the game and game-end screens, both borders are reset to the empty colour
		// whatever the ownership is.
		if (UIManager.current.state != BaseScreen.eState.game && UIManager.current.state != BaseScreen.eState.gameEnd)
		{
			SetColorBorder(Config.colorContinentBorderEmpty);
		}
		else
		{
			if (meshFilterEdgeA == null || meshFilterEdgeB == null) return;

			// Compared against countries[0].player, null included. For example, with four
			// countries split three to A and one to B, the count is 3, not 4, so there is no
			// owner. If all four are unowned, the count is 4 but owner stays null.
			int countEqual = 0;

			foreach (var country in countries)
			{
				if (country.player == countries[0].player)
				{
					countEqual++;
				}
			}

			if (countEqual == countries.Length)
			{
				owner = countries[0].player;

				// Only the step from no owner to an owner starts the flash and cast updates; an
				// owner that stays the same does nothing more.
				if (prevOwner == null && owner != null)
				{
					UIManager.game.input.lastClaimedContinent = this;
					StartCoroutine( ClaimContinent(owner.color) );

					if (UIManagerCast.isConnected && castContinent != null && owner != null)
					{
						castContinent.AnimateColour(owner.color, owner.idxColor);
						
						if (!GameManager.game.isFastForward)
						{
							UIManagerCast.game.SetupContinentClaimed(name, owner);
						}
						
						if (owner.isDevice)
						{
							Data.audio.sfx_GameContinentClaim.Play();
						}
					}
				}
			}
			else		
			{
				owner = null;

				if (prevOwner != null && UIManagerCast.isConnected && castContinent != null)
				{
					castContinent.AnimateDefault();
				}
			}

			// Stored after both branches, so the next call compares against this frame's result.
			prevOwner = owner;

			// The highlight colour and the flash animation both take priority over the ownership
			// colour.
			if (isFlashing == false && isShowContinent == false)
			{
				if (countries[0].player != null && countEqual == countries.Length)
				{
					meshFilterEdgeA.sharedMesh.SetVertexColor(Config.colors[countries[0].player.idxColor]);
					meshFilterEdgeB.sharedMesh.SetVertexColor(Config.colors[countries[0].player.idxColor]);
				}
				else
				{
					meshFilterEdgeA.sharedMesh.SetVertexColor(Config.colorContinentBorderEmpty);
					meshFilterEdgeB.sharedMesh.SetVertexColor(Config.colorContinentBorderEmpty);
				}
			}
		}
		

	}


	/// <summary>
	/// Fades both borders toward white for up to 40 frames, then toward the owner colour for up to
	/// 50. Each frame closes Time.deltaTime*6 of the remaining gap. At 60 fps that is about 10% per
	/// frame, so roughly 1.5% of the gap is left after phase one. Exact colours are set by OnUpdate
	/// once isFlashing clears.
	/// </summary>
	public IEnumerator ClaimContinent(Color ownerColor)
	{
		isFlashing = true;

		if (Settings.isTutorialGame)
		{
			// Shown only for the device player's own claim, and only once; input is cleared first
			// so the tutorial panel takes over.
			if (GameManager.game.devicePlayer.color == ownerColor && !Data.tutorial.tutorial_continentCaptured.HasBeenSeen)
			{
				UIManager.game.input.Clear();
				UIManager.game.tutorial.Show( Data.tutorial.tutorial_continentCaptured );
			}
		}
		
		// The start colour is the first vertex colour of edge A, so that mesh must have vertices.
		var color 		= meshFilterEdgeA.sharedMesh.colors[0];
		var prevColor 	= color;
		var count 		= 0;

		while (count < 40)
		{
			var colorTarget = Color.Lerp(prevColor, Color.white, Time.deltaTime * 6);

			meshFilterEdgeA.sharedMesh.SetVertexColor(colorTarget);
			meshFilterEdgeB.sharedMesh.SetVertexColor(colorTarget);

			prevColor = colorTarget;

			count++;

			// Exact equality may not be reached within the frame cap; the count limit ends the
			// loop either way.
			if (prevColor == Color.white)
				break;

			yield return 0f;
		}

		count = 0;
		while (count < 50)
		{
			var colorTarget = Color.Lerp(prevColor, ownerColor, Time.deltaTime * 6);

			meshFilterEdgeA.sharedMesh.SetVertexColor(colorTarget);
			meshFilterEdgeB.sharedMesh.SetVertexColor(colorTarget);

			prevColor = colorTarget;

			count++;

			if (prevColor == ownerColor)
				break;

			yield return 0f;
		}

		isFlashing = false;
	}

	/// <summary>
	/// The getter reads the fill object's active state; the setter shows or hides the fill and
	/// moves the countries between the "UIC" and "Default" layers.
	/// </summary>
	public bool isShowContinent
	{
		get
		{
			return meshFilterCore.gameObject.activeSelf;
		}
		set
		{
			if (meshFilterCore == null)
			{
				Debug.Log("Error: " + this.gameObject.name);
				return;
			}

			meshFilterCore.	gameObject.	SetActive(value);
			meshFilterEdgeA.gameObject.	layer = LayerMask.NameToLayer("UI");
			meshFilterCore.	gameObject.	layer = LayerMask.NameToLayer("UI");
			meshFilterEdgeB.gameObject.	layer = LayerMask.NameToLayer("UIC");

			foreach (Country country in countries)
			{
				country.gameObject.layer = LayerMask.NameToLayer(value ? "UIC" : "Default");

				if (value)
				{
					country.meshFilterHighlight.gameObject.layer = LayerMask.NameToLayer("UIC");
				}
				else
				{
					country.meshFilterHighlight.gameObject.layer = LayerMask.NameToLayer("Default");
				}
			}

			if (value) 
			{
				// While shown, edge A takes the continent colour darkened halfway toward black.
				meshFilterEdgeA.sharedMesh.SetVertexColor(Color.Lerp(Config.colorsContinent[index], Color.black, 0.5f));
			}
			else
			{
				meshFilterEdgeA.sharedMesh.SetVertexColor(Config.colorContinentBorderEmpty);
				// Hiding resets edge A, then OnUpdate repaints both borders from ownership, since
				// isShowContinent is now false.
				OnUpdate();
			}

		}
	}

	private void SetColorBorder (Color color)
	{
		meshFilterEdgeA.sharedMesh.SetVertexColor(color);
		meshFilterEdgeB.sharedMesh.SetVertexColor(color);
	}

}
