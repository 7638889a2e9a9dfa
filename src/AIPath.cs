/*
 * AIPath stores a country route and its length, measured as the sum of straight-line world
 * distances between each pair of consecutive countries, and can shorten the route through the
 * player's own territory.
 */
using System.Collections.Generic;
using UnityEngine;


public class AIPath {
    public float distance;
    public List<Country> path;


    /// <summary>
    /// Needs at least one country, since path[0] is read; a single-country path has distance 0.
    /// </summary>
    public AIPath(List<Country> path) {
        this.path = path;
        distance = 0.0f;
        Vector3 worldPositionFrom = path[0].transform.position;
        for (int i = 1; i < path.Count; ++i) {
            Vector3 worldPositionTo = path[i].transform.position;
            distance += Vector3.Distance(worldPositionFrom, worldPositionTo);
            worldPositionFrom = worldPositionTo;
        }
    }


    public int steps {
        get {
            return path.Count;
        }
    }


    /// <summary>
    /// Finds the first country after index 0 with a same-owner link that also appears later in the
    /// path, and removes the countries between them; e.g. i = 1 and furthest j = 4 drop indices 2
    /// and 3. Only one shortcut is applied per call, and distance keeps its value from
    /// construction.
    /// </summary>
    public void CompressPath() {
        for(int i = 1; i < path.Count; ++i) {
            Country country = path[i];
            int theFurthestIndexByAlly = -1;
            foreach(Country next in country.links) {
                if(next.player == country.player) {
                    for(int j = path.Count - 1; j > 0; --j) {
                        Country other = path[j];
                        if(next == other) {
                            theFurthestIndexByAlly = Mathf.Max(j, theFurthestIndexByAlly);
                        }
                    }
                }
            }
            if(theFurthestIndexByAlly != -1) {
                path.RemoveRange(i + 1, theFurthestIndexByAlly - i - 1);
                break;
            }
        }
    }
}
