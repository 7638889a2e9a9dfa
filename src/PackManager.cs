/*
 * Owns the active map pack and its scene object. SetPack only records the chosen pack; Show builds
 * the map prefab when the pack has changed, resets continents and lobby colors, and pushes the
 * map's textures onto the background, dice and figures. Clear removes owners and troops from every
 * country. The lookup helpers search map.countries and map.continents, so they need Show to have
 * built a map first. IsConnected checks whether two countries are joined by a path through one
 * owner's territory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class PackManager
{
    public static Map map;
    static GameObject gameObjectMapBackground;
    static GameObject gameObjectMap;
    /// <summary>
    /// Starts on the classic pack until SetPack changes it.
    /// </summary>
    public static DataTypes.Packs pack = Data.packs.classic;
  
    // Initialization
    public static void Init()
    {
		gameObjectMapBackground = GameObject.Find("mapBackground");
    }
    public static void SetPack(DataTypes.Packs packData)
    {
        pack = packData;
    }
    // Control
    public static void Show(bool isSetupLobbyColors = true)
    {
        if (pack == null)
        {
            Hide();
            return;
        }

        // Create the map from when a new map is chosen.
        if (map == null || map.id != pack.id)
        {
            map = GetResource<Map>(pack, "map_" + pack.id, ref gameObjectMap);
			map.gameObject.hideFlags = HideFlags.DontSave;
			
			MeshFilter[] gameObjectMapMeshFilters = map.GetComponentsInChildren<MeshFilter>();
			foreach (var meshFilter in gameObjectMapMeshFilters)
	        {
	            // Reading MeshFilter.mesh makes a per-object copy of the mesh, which is then also
	            // excluded from scene saving.
	            meshFilter.mesh.hideFlags = HideFlags.DontSave;
	        }
        }

        if (map != null)
        {
            // Setup Continents
            foreach (Continent continent in map.continents)
            {               
                continent.Init();
            }
    
            // Default colors;
            Country.activeCountries = new Country[0];
            if (isSetupLobbyColors)
            {
                map.SetupLobby();
            }

            GameObject gameObjectBackground = GameObject.Find("mapBackground");
            if (gameObjectBackground != null)
            {                
                // These are shared materials, so the change affects every renderer that uses them.
                gameObjectBackground.transform.Find("mapBorder").GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", map.textureBorder);
                gameObjectBackground.transform.Find("mapLines").GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", map.textureMap);
            }
            UIManager.game.attackTray.dices.SetDiceTextures(map.textureDice, map.textureDiceGlow);
            UIManager.game.attackDices.SetDiceTextures(map.textureDice, map.textureDiceGlow);
            UIManager.game.attackPlayers.SetupFigureAndTextures(map.meshFigure, map.textureFigure);
        }
       
        if (gameObjectMap != null)
        {
            gameObjectMap.SetActive(true);
        }

        // The camera is not reset during an active game, so showing the map does not move the
        // player's view.
        if (UIManager.current != null && UIManager.current.state != BaseScreen.eState.game)
        {
            UIManager.game.camera.Reset();
        }
    }

    public static void Hide()
    {    
        if (gameObjectMap != null)
        {
            gameObjectMap.SetActive(false);
        }
    }

    public static void Clear()
    {
		if (map != null)
        {
			foreach(Country country in map.countries)
			{
				country.player = null;
				country.selected = false;
				country.units = 0;
			}
			UIManager.game.OnUpdateState();
		}
	}

    // Get or create the map resource
    private static T GetResource<T>(DataTypes.Packs packData, string prefabId, ref GameObject go)
    {
        // An existing object is reused only if it has T and its Map id matches the pack. Otherwise
        // it is destroyed and the prefab named "map_" plus the pack id is loaded from Resources,
        // so an id of 3 loads map_3.
        if (go != null && go.GetComponent<T>() != null)
        {
            if(go.GetComponent<Map>() != null)
            {
                if (go.GetComponent<Map>().id == packData.id)
                    return go.GetComponent<T>();
            }            
        }

        if (go != null) GameObject.Destroy( go );
        go = GameObject.Instantiate( Resources.Load( prefabId, typeof( GameObject ) ) ) as GameObject;
        
        return go.GetComponent<T>();
    }

    // Get returns null if not found.
    public static Country GetCountry(Vector3 screenPos)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        // RaycastAll does not sort hits by distance, so with overlapping colliders the country
        // returned is the first one in the array, not always the nearest.
        RaycastHit[] hit = Physics.RaycastAll(ray, 1000000);
        
        if (hit.Length > 0)
        {
            foreach (RaycastHit h in hit)
            {
                Country country = h.collider.gameObject.GetComponent<Country>();
                if (country != null)
                    return country;
            }
        }
        return null;
    }

	public static Country GetCountry(Country[] pool, string name)
    {
		// Names are compared in upper case, so the match ignores case. If nothing matches, the
		// first country in the pool is returned, or null when the pool is empty.
		name = name.ToUpper();
        foreach (Country country in pool)
        {
            if (country.name.ToUpper() == name)
                return country;
        }

		// Return any country
		if (pool.Length == 0)
			return null;
		return pool[0];
    }

    public static Country GetCountry(string name)
    {
        name = name.ToUpper();
        foreach (Country country in map.countries)
        {
            if (country.name.ToUpper() == name)
                return country;
        }
        return null;
    }

    public static Continent GetContinent(string name)
    {
        name = name.ToUpper();
        foreach (Continent continent in map.continents)
        {
            if (continent.name.ToUpper() == name)
                return continent;
        }
        return null;
    }

    public static Country GetRandomCountry()
    {
        return map.countries[UnityEngine.Random.Range( 0, map.countries.Length )];
    }

    public static Continent GetRandomContinent()
    {
        return map.continents[UnityEngine.Random.Range(0, map.continents.Length)];
    }

    public static bool IsConnected(Country previous, Country target)
    {
        return IsConnected(previous, target, new List<Country>());
    }

    /// <summary>
    /// A depth-first search. Steps can only go through countries owned by the target's owner, but
    /// the target counts as reached as soon as it is a direct link of any visited country. For
    /// example, if A borders B, B borders C, and B and C share an owner, then A to C is true. The
    /// shared scanned list stops revisits and loops.
    /// </summary>
    public static bool IsConnected(Country previous, Country target, List<Country> scanned)
    {
        // Cannot move to itself.
        if (previous == target)
            return false;

        for (int i = 0; i < previous.links.Count; i++)
        {
            Country next = previous.links[i];

            // Stop searching
            if (next == target)
                return true;

            // Don't duplicate searching nodes
            if (!scanned.Contains(next))
            {
                scanned.Add(next);

                if (next.player == target.player && IsConnected(next, target, scanned))
                    return true;
            }
        }
        return false;
    }
}
