/*
 * Owns a map's assets and its country and continent arrays, and drives scene-wide state across
 * them. Update animates a waves material each frame; SetupLobby and SetupWinner recolour every
 * country and continent; isShowContinents toggles every continent at once. The Dbg methods queue
 * points, lines, rectangles and text that OnDrawGizmos draws in the editor until DbgClear replaces
 * the lists.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Map : MonoBehaviour
{
	public Rect[] spriteRect;
	public Material materialWaves;
	public string id;
	public Mesh meshFigure;
	public Texture textureDice;
	public Texture textureDiceGlow;
	public Texture textureMap;
	public Texture textureBorder;
	public Texture textureFigure;
	public Sprite spriteTroop;
	public Sprite[] spriteTroops;

	private bool waveIsShuffled;
	private float waveX;
	private bool _isShowContinents;
	public Country[] countries = new Country[0];
	public Continent[] continents = new Continent[0];
	public Vector3[] pathCamera = new Vector3[0];

	private List<DbgGizmoItem> listPoint = new List<DbgGizmoItem>();
    private List<DbgGizmoItem> listLine = new List<DbgGizmoItem>();
    private List<DbgGizmoItem> listRect = new List<DbgGizmoItem>();
    private List<DbgGizmoItem> listText = new List<DbgGizmoItem>();
	// Use this for initialization
	void Start ()
	{
	}

	void OnDestroy()
	{
		// Resets the waves material's offset and scale so it does not keep the last animated
		// values.
		materialWaves.SetTextureOffset("_MainTex", Vector2.zero);
		materialWaves.SetTextureScale("_MainTex", Vector2.one);
	}
	void Update ()
	{
		if(gameObject.activeSelf && materialWaves != null)
		{
			// Phase within one wave cycle, 0 to 1: with a 4 s duration, Time.time 9 gives 0.25.
			float progressWave = (Time.time % Data.ani.waves.duration) / Data.ani.waves.duration;
			// Once per cycle, in the first half, picks a random X offset and an X tiling between
			// 0.5 and 0.7; the flag clears in the second half so the next cycle shuffles again.
			if(progressWave < 0.5f && waveIsShuffled == false)
			{
				waveIsShuffled = true;
				waveX = UnityEngine.Random.value;
				materialWaves.SetTextureScale("_MainTex", new Vector2(UnityEngine.Random.Range(0.5f,0.7f), 1f));
			}else if(progressWave > 0.5f)
			{
				waveIsShuffled = false;
			}
			float min = 0.5f;
			float max = 0.0f;
			// Maps the first curve's 0..1 to an offset of 0.5..0, so a curve value of 0.4 gives
			// 0.3; the second curve sets alpha.
			float offsetY = min + (Data.ani.waves.curves[0].Evaluate(progressWave) * (max - min));
			float color = Data.ani.waves.curves[1].Evaluate(progressWave);
			materialWaves.SetTextureOffset("_MainTex", Vector2.up * offsetY + (Vector2.right * waveX));
			materialWaves.color = new Color(1f,1f,1f,color);
		}
	}
	public bool isShowContinents 
	{ 
		get 
		{
			return _isShowContinents; 
		} 
		set 
		{ 
			_isShowContinents = value;
			foreach(Continent continent in continents)
			{
				continent.isShowContinent = value;
			}
			UIManager.game.map.OnUpdateState();
			// The tutorial shows only when turning on more than 10 s after the game started.
			if(value && Time.time - GameManager.game.timeStarted > 10f)
			{
				UIManager.game.tutorial.Show(Data.tutorial.tutorial_continents);
			}
		}
	}
	public void SetupLobby()
	{
		foreach(Country country in countries)
		{
            country.gameObject.SetActive(true);
			country.ResetBleed(Config.colorEmpty);
			// After ResetBleed clears any sweep, paints the country's own mesh and its mirror's
			// with the empty colour.
			country.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Config.colorEmpty);
			if(country.mirrorCountry != null)
				country.mirrorCountry.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Config.colorEmpty);
		}
		foreach(Continent continent in continents)
		{
            // Hides each continent's first child and paints its mesh black before its OnUpdate.
            continent.transform.GetChild(0).gameObject.SetActive(false);
            continent.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Color.black);
			continent.OnUpdate();
		}
	}
	public void SetupWinner(Player playerWinner)
	{
		string codeColor = ToolsColor.ColorToHex_24bit (Config.colors [playerWinner.idxColor]);
		foreach(Country country in countries)
		{
            country.gameObject.SetActive(true);
			country.ResetBleed(Config.colorEmpty);
			// Assigning player runs Country's setter, which recolours the country and copies the
			// owner to its mirror.
			country.player = playerWinner;
		}
		foreach(Continent continent in continents)
		{
            continent.transform.GetChild(0).gameObject.SetActive(false);
            continent.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Config.colors [playerWinner.idxColor]);
			continent.OnUpdate();
		}
	}
	public void OnUpdate()
	{
		foreach(Continent continent in continents)
		{
			continent.OnUpdate();
		}
	}
	void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		// Outlines a 1280 × 720 area in the XZ plane; points use B as cube size, and rects become
		// 4-unit-high boxes between corners A and B.
		Gizmos.DrawWireCube(transform.position, new Vector3(1280, 0f, 720));
		for (int i=0; i<listLine.Count; i++) {
			Gizmos.color = listLine[i].color;
			Gizmos.DrawLine(listLine[i].A, listLine[i].B);
		}

		for (int i=0; i<listPoint.Count; i++) {
			Gizmos.color = listPoint[i].color;
			Gizmos.DrawCube(listPoint[i].A, listPoint[i].B);
		}
		for (int i=0; i<listRect.Count; i++) {
			Gizmos.color = listRect[i].color;
			Vector3 center = listRect [i].A + (listRect[i].B - listRect[i].A) / 2f;
			Vector3 size = new Vector3 (listRect[i].B.x - listRect[i].A.x, 4f, listRect[i].B.z - listRect[i].A.z);
			Gizmos.DrawWireCube(center, size);
		}
		for (int i=0; i<listText.Count; i++) {
			ToolsGizmo.Text(listText[i].A, listText[i].text,false,listText[i].color);
		}
	}
	public void DbgClear(Color color, Vector3 A)
	{
		// Replaces all four lists with empty ones.
		listPoint = new List<DbgGizmoItem>();
		listLine = new List<DbgGizmoItem>();
		listRect = new List<DbgGizmoItem>();
		listText = new List<DbgGizmoItem>();
	}
	public void DbgAddPoint(Color color, Vector3 A,float radius)
	{
		// B carries the size, so the cube's edge length equals radius.
		listPoint.Add(new DbgGizmoItem(color,A, Vector3.one * radius));
	}
	public void DbgAddLine(Color color, Vector3 A,Vector3 B)
	{
		listLine.Add(new DbgGizmoItem(color,A,B));
	}
	public void DbgAddRect(Color color, Rect rect)
	{
		// Rect x maps to world X and rect y to world Z, at height 0.
		Vector3 A = new Vector3(rect.min.x, 0, rect.min.y);
		Vector3 B = new Vector3(rect.max.x, 0, rect.max.y);
		listRect.Add(new DbgGizmoItem(color,A,B));
	}
	public void DbgAddText(Color color, Vector3 pos,string text)
	{
		listText.Add(new DbgGizmoItem(color,pos,Vector3.zero,text));
	}
	public int GetMapIndexByName(string name)
	{
		for(int i=0; i<countries.Length; i++)
		{
			if(countries[i].name == name)
			{
				return i;
			}
		}
		// With no match it logs and returns 0, the same result as a match on the first country.
		Debug.Log("DIDN'T FIND THE COUNTRY!!!");
		return 0;
	}
}
