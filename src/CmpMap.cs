/*
 * Map component that holds the country and continent components and the map assets. Every frame it
 * animates the wave material: the position in the cycle set by Data.ani.waves drives a vertical
 * scroll and an alpha through two curves, and a random horizontal offset and scale are picked once
 * per cycle. SetupLobby and SetupWinner recolour every country and continent for those screens.
 * isShowContinents toggles the continent display and refreshes the game map. The Dbg methods queue
 * items that OnDrawGizmos draws in the editor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AI;
using GameEngine;

public class CmpMap : MonoBehaviour
{
    public CmpCountry[] countries = new CmpCountry[0];
    public CmpContinent[] continents = new CmpContinent[0];

    public Rect[] spriteRect;

    //Path
    public Vector3[] pathCamera = new Vector3[0];
    public Material materialWaves; //изображение
    public string id;

    // Ресурсы
    public Mesh meshFigure;
    public Texture textureDice;
    public Texture textureDiceGlow;
    public Texture textureMap;
    public Texture textureBorder;
    public Texture textureFigure;
    public Sprite[] spriteTroops;
    /// <summary>
    /// Stops the random offset from being picked again until the cycle passes its halfway point.
    /// </summary>
    private bool waveIsShuffled;
    private float waveX;

    private List<DbgGizmoItem> listPoint = new List<DbgGizmoItem>();
    private List<DbgGizmoItem> listLine = new List<DbgGizmoItem>();
    private List<DbgGizmoItem> listRect = new List<DbgGizmoItem>();
    private List<DbgGizmoItem> listText = new List<DbgGizmoItem>();

    // Use this for initialization
    void Start()
    {
        
    }

	private void OnDestroy()
	{
		// Clean on exit
		if (materialWaves == null)
			return;
		// Offset and scale go back to zero and one, so the material does not keep the last
		// animated values.
		materialWaves.SetTextureOffset("_MainTex", Vector2.zero);
		materialWaves.SetTextureScale("_MainTex", Vector2.one);
	}

	// Update is called once per frame
	void Update()
    {
		if (gameObject.activeSelf && materialWaves != null)
		{
			// Normalised position in the cycle, from 0 up to but not including 1. With a duration
			// of 4 and Time.time at 9, (9 % 4) / 4 = 0.25.
			float waveTime = (Time.time % Data.ani.waves.duration) / Data.ani.waves.duration;
			// Shuffle X (once) halfway through the wave cycle
			if (waveTime < 0.5f && !waveIsShuffled)
			{
				waveIsShuffled = true;
				waveX = UnityEngine.Random.value;
				materialWaves.SetTextureScale("_MainTex", new Vector2(UnityEngine.Random.Range(0.5f, 0.7f), 1.0f));
			}
			else if (waveTime > 0.5f)
				waveIsShuffled = false;

			// Scroll Y and fade in/out over time
			float curveStartY = 0.5f;
			float curveEndY = 0.0f;
			// The first curve moves Y from 0.5 toward 0. A curve value of 0.5 gives 0.5 + 0.5 * (0
			// - 0.5) = 0.25.
			float waveY = curveStartY + Data.ani.waves.curves[0].Evaluate(waveTime) * (curveEndY - curveStartY);

			// The second curve supplies the alpha that fades the waves in and out over the cycle.
			float waveAlpha = Data.ani.waves.curves[1].Evaluate(waveTime);

			materialWaves.SetTextureOffset("_MainTex", Vector2.up * waveY + Vector2.right * waveX);
			materialWaves.color = new Color(1.0f, 1.0f, 1.0f, waveAlpha);
		}
	}

    private bool _isShowContinents;
    public bool isShowContinents
    {
        get { return _isShowContinents; }
        set 
        {
            _isShowContinents = value;
            foreach (CmpContinent c in continents)
                c.isShowContinent = value;
            UiManager.game.map.OnUpdate();

            // The continents tutorial is shown only when more than 10 seconds have passed since
            // the game started.
            if (value && Time.time - GameManager.game.timeStarted > 10)
            {
                UiManager.game.tutorial.Show(Data.tutorial.tutorial_continents);
            }
        }
    }

	public void SetupLobby()
	{
		foreach (CmpCountry country in countries)
		{
			country.gameObject.SetActive(true);

			// Set country display color
			country.ResetBleed(Config.colorEmpty);
			// The colour is written into the shared mesh, so every object using that mesh changes
			// with it.
			country.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Config.colorEmpty);

			if (country.mirrorCountry != null)
			{
				// Set the other half of wrapping country
				country.mirrorCountry.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Config.colorEmpty);
			}
		}

		foreach (CmpContinent continent in continents)
		{
			// disable continent highlights
			continent.transform.GetChild(0).gameObject.SetActive(false);

			// Set continent display color
			continent.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Color.black);

			// Create a lookup array of all the countries for each continent
			continent.OnUpdate();
		}
	}

	public void SetupWinner(Player playerWinner)
	{
		string playerHexString = Config.colors[playerWinner.idxColor].ColorToHex_24bit();

		foreach (CmpCountry country in countries)
		{
			country.gameObject.SetActive(true);

			// Reset the country colors
			country.ResetBleed(Config.colorEmpty);
			country.player = playerWinner;
		}

		foreach (CmpContinent continent in continents)
		{
			// disable continent highlights
			continent.transform.GetChild(0).gameObject.SetActive(false);

			// Set continent display color
			continent.GetComponent<MeshFilter>().sharedMesh.SetVertexColor(Config.colors[playerWinner.idxColor]);

			// Create a lookup array of all the countries for each continent
			continent.OnUpdate();
		}
	}

	// Выполняется постоянно при любом изменении данных с сервера
	public void OnUpdate()
    {
        foreach (CmpContinent c in continents)
        {
            c.OnUpdate();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // Outlines an area 720 deep and 720 * 16 / 9 = 1280 wide, centred on the map.
        Gizmos.DrawWireCube(transform.position, new Vector3( 720* 16/9f, 0, 720));

        for (int i = 0; i < listLine.Count; i++)
        {
            Gizmos.color = listLine[i].color;
            Gizmos.DrawLine(listLine[i].A, listLine[i].B); 
        }

        for (int i = 0; i < listPoint.Count; i++)
        {
            Gizmos.color = listPoint[i].color;
            Gizmos.DrawCube(listPoint[i].A, listPoint[i].B);
        }

        for (int i = 0; i < listRect.Count; i++)
        {
            Gizmos.color = listRect[i].color; 
            // Rect items keep the min and max corners in A and B. The box is centred between them
            // and drawn 4 units tall.
            Vector3 center = listRect[i].A + (listRect[i].B - listRect[i].A) / 2;
            Vector3 size = new Vector3(listRect[i].B.x - listRect[i].A.x, 4f, listRect[i].B.z - listRect[i].A.z);
            Gizmos.DrawWireCube(center, size);
        }

        for (int i = 0; i < listText.Count; i++)
        {
            ToolsGizmo.Text(listText[i].A, listText[i].text, false, listText[i].color);
        }
    }

    /// <summary>
    /// Replaces all four lists, which drops every queued debug item.
    /// </summary>
    public void DbgClear(Color color, Vector3 A)
    {
        listPoint = new List<DbgGizmoItem>() ;
        listLine = new List<DbgGizmoItem>();
        listRect = new List<DbgGizmoItem>();
        listText = new List<DbgGizmoItem>();
    }

    public void DbgAddPoint(Color color, Vector3 A, float radius)
    {
        // A point is drawn as a cube whose edge length equals radius.
        listPoint.Add(new DbgGizmoItem(color, A, Vector3.one * radius));
    }

    public void DbgAddLine(Color color, Vector3 A, Vector3 B)
    {
        listLine.Add(new DbgGizmoItem(color, A, B));
    }

    public void DbgAddRect(Color color, Rect rect)
    {
        // The rect's 2D y becomes world z, so the rect lies on the xz ground plane.
        Vector3 A = new Vector3(rect.min.x, 0, rect.min.y);
        Vector3 B = new Vector3(rect.max.x, 0, rect.max.y);
        listRect.Add(new DbgGizmoItem(color, A, B));
    }

    public void DbgAddText(Color color, Vector3 pos, string text)
    { 
       listText.Add(new DbgGizmoItem(color, pos, Vector3.zero, text));
    }


    public int GetMapIndexByName(string name)
    {
        // Returns the first country whose object name matches. If none matches, it logs and
        // returns 0, the same result as a match on the first country.
        for (int i = 0; i < countries.Length; i++ )
        if (countries[i].name == name)
        {
            return i;
        }

        Debug.Log("DIDN'T FIND THE COUNTRY!!!");
        return 0;
    }

}
