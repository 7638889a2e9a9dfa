/*
 * Finds AI routes through the country graph and turns them into scored attack objectives. Search
 * seeds a path with one country and runs the recursive SearchNested, which expands neighbours
 * nearest to the remaining targets first and stops at the first complete path or after 50 expanded
 * countries. GetObjectiveFor splits the targets into linked clusters ordered by a nearest-centroid
 * chain. For each cluster it finds an attack path to one of the three nearest targets, then a
 * cross path covering the cluster, and appends both to one shared route. GetUnitsAttackMove
 * estimates the units that route needs, and that estimate drives both the early rejections and the
 * final score.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class AIPathFinding
{
	
	/// <summary>
	/// fortify moves through the player's own countries to one target, attackGoalSingle moves
	/// through countries the player does not own to one target, and cross must visit every given
	/// target.
	/// </summary>
	public enum eMode
	{
		fortify,
		attackGoalSingle,
		cross
	}

	/*
	 * searching functions to find country paths for AI
	 */
	public static AIPath[] Search(eMode mode, Country A, Country[] targets)
	{
		return Search (mode, A, targets, new Country[]{});
	}
	/// <summary>
	/// Because SearchNested stops as soon as one path exists, the returned array holds at most one
	/// path; it is empty when no route was found within the scan limit.
	/// </summary>
	public static AIPath[] Search(eMode mode, Country A, Country[] targets, Country[] ignore)
	{
		
		List<AIPath> paths = new List<AIPath>();
		eMode m = mode;
		List<Country> path = new List<Country>();
		path.Add (A);
		
		SearchNested (m, path, targets, new List<Country>(), paths, ignore);
		
		if (paths.Count > 0) {
			paths = paths.OrderBy (o => o.distance).ToList();
			
			if (mode == eMode.attackGoalSingle || mode == eMode.fortify) {
				paths [0].CompressPath ();
			}
			
			return paths.ToArray ();
		}
		
		return new AIPath[]{};
	}
	/// <summary>
	/// The path list is shared across clusters: each cluster's routes start from its current last
	/// country, and it only grows once both the attack and the cross search succeed for that
	/// cluster.
	/// </summary>
	public static AIObjective GetObjectiveFor(string question, Player player, Country countryStart, params Country[] targets)
	{
		List<Country> path = new List<Country> ();
		path.Add (countryStart);

		// Cluster target countries in islands ;)
		List<List<Country>> clusters = GetLinkedClusters(countryStart.transform.position, targets);

		foreach (List<Country> cluster in clusters) {

			// Get closest distance to most outer country
			List<AINodeWeight> weights = new List<AINodeWeight>();
			foreach(Country country in cluster) {
				if (!path.Contains(country)) {
					
					// Distances are measured from the current end of the route, so later clusters
					// are ranked relative to where the previous cluster finished.
					float dist = Vector3.Distance(path.Last().transform.position, country.transform.position);

					weights.Add(new AINodeWeight(country, dist));
				}
			}
			weights = weights.OrderBy(o => o.distance).ToList();

			if (weights.Count == 0) continue;
			AIPath pathAttack = null;
			AIPath pathCross = null;
			// Only the three nearest unvisited targets are tried as entry points; the first that
			// yields both paths ends the loop through the break.
			for(int i = 0; i < Mathf.Min(weights.Count, 3); i++) {
				Country countryToAttack = weights[i].country;
				pathAttack = null;
				pathCross = null;


				// The route without its last country becomes the ignore list, so the search may
				// start from the current end but cannot step back onto earlier countries.
				List<Country> pathAll = new List<Country>(path.ToArray());
				if (pathAll.Count > 0) {
					pathAll.Remove(pathAll.Last());
				}

				AIPath[] pathsAttack = Search(
					AIPathFinding.eMode.attackGoalSingle, 
					path.Last(), new Country[]{ countryToAttack }, pathAll.ToArray() 
				);
				// A path of one country means no step was taken. pathAttack was reset to null just
				// above, so the else branch always moves on to the next candidate.
				if (pathsAttack.Length > 0 && pathsAttack.First().path.Count > 1) {
					pathAttack = pathsAttack.First();
				} else {
					if (pathAttack == null) {
						continue;
					}
				}

				// Is that attack path unrealistically high already?
				float maybeUnits = GetUnitsAttackMove(player, pathAttack.path.ToArray());

				// An entry route already costing more than the start country's units plus the
				// player's units rejects the whole objective, not just this candidate.
				if (maybeUnits > countryStart.units + player.Units) {
					return AIObjective.CreateEmpty ();
				}

				AppendPath(pathAll, pathAttack.path);
				if (pathAll.Count > 0) {
					// The attack target is dropped from the ignore list because the cross search
					// starts from it.
					pathAll.Remove(pathAll.Last ()); // do not count score for last element in this path
				}

				AIPath[] pathsCross = Search(
					AIPathFinding.eMode.cross, 
					pathAttack.path.Last(), cluster.ToArray(), pathAll.ToArray() 
				);
				if (pathsCross.Length > 0 && pathsCross.First().path.Count > 0) {
					pathCross = pathsCross.First();
				} else {
					// can not find path, try next
					continue;
				}

				// AppendPath skips duplicates, so the attack target, which both paths share,
				// appears only once.
				AppendPath(path, pathAttack.path);
				AppendPath(path, pathCross.path);
				
				// Is that attack path unrealistically high already?
				maybeUnits = GetUnitsAttackMove(player, path.ToArray());
				float unitsEstimated = countryStart.units + player.Units;
				if (maybeUnits > unitsEstimated) {
					return AIObjective.CreateEmpty ();
				}
				break;

			}

			// some error happened, give up
			if (pathAttack == null || pathCross == null) {
				return AIObjective.CreateEmpty();
			}
		}
		

		// More targets give a higher value, for example 10 targets give 2; a single target is
		// raised from 0.2 to 1.
		float scoreNoLinks = targets.Length / 5f;
		if (targets.Length == 1) scoreNoLinks = 1f;

		// how many units are needed?
		float unitsNeeded = GetUnitsAttackMove(player, path.ToArray());
		// Example: needing 8.8 units with 22 available gives 0.4, so 0.6 is passed to the scoring
		// as the third item.
		float winPercentage = unitsNeeded / (player.Units + countryStart.units);
		
		float score = AIHelper.ScoreItems(new float[]{ 
			scoreNoLinks,
			20f,
			1f - winPercentage, // using maximum units incorporates risk ;)
			15f
		});

		string debug = "<color=#f70275>Win " + AIDebug.FormatP(score) + "%</color>, units MaxAttack: " + (countryStart.units - 1 + player.Units) + " =  Required " + unitsNeeded + "\n";
		debug += "<color=#0ffff1>" + question + "</color>, ";
		debug += "via: <color=#efebb3>" + DebugCountryNames(path.ToArray()) + "</color>";
		
		// The objective is returned whether or not it is possible; the check only controls
		// logging.
		if (AIObjective.IsPossible(player, countryStart, score, path.ToArray ())) {
			Debug.Log(debug);
		}

		return new AIObjective(player, countryStart, path.ToArray(), targets, score);
	}
	
	// ignore: countries not to enter
	private static void SearchNested(eMode mode, List<Country> path, Country[] targets, List<Country> scanned, List<AIPath> paths, Country[] ignore)
	{
		// Depth-first search. scanned is shared by every branch, so each country is expanded at
		// most once per Search. The search stops after more than 50 expansions or once any path
		// has been recorded.
		Country lastNode = path [path.Count - 1];
		if (scanned.Count > 50 || paths.Count >= 1) {
			return;
		}
		
		bool pathComplete = false;
		// A single-target mode is complete when the last country is the target; cross is complete
		// when the path contains every target. attackGoalSingle with several targets never
		// completes.
		if ((mode == eMode.attackGoalSingle || mode == eMode.fortify) && targets.Length == 1) {
			if (lastNode == targets[0]) {
				pathComplete = true;
			}
		} else if (mode == eMode.cross) {
			int found = 0;
			for (int i = 0; i < targets.Length; i++) {
				if (path.Contains(targets[i])) {
					found++;
				}
			}
			if (found == targets.Length) {
				pathComplete = true;
			}
		}
		
		if (pathComplete) {
			AIPath pathCountries = new AIPath(path);
			
			if (paths.Count == 0 || (pathCountries.steps > paths[paths.Count-1].steps)) {
				paths.Add(pathCountries);
			} else {
				paths.Insert(0, pathCountries);
			}
			
			return;
		}
		
		// Only expanded countries are marked; a completed endpoint is not.
		scanned.Add (lastNode);
		
		List<AINodeWeight> nextNodes = new List<AINodeWeight>();
		Country[] linksCountries;
		// Neighbours and ownership checks use GameManager.game.player, not a player passed in by
		// the caller.
		if (mode == eMode.fortify) {
			linksCountries = lastNode.FortifyCountries(GameManager.game.player);
		}else {
			linksCountries = lastNode.EnemiesOf(GameManager.game.player);
		}
		foreach(Country linkCountry in linksCountries) {
			// step is the index of the current last country, so in cross mode the first two hops
			// may enter countries of any owner.
			if (IsAllowed(mode, GameManager.game.player, linkCountry, path.Count - 1) && !scanned.Contains(linkCountry) && !ignore.Contains(linkCountry)) {
				
				// && binds tighter than ||, so this covers both single-target modes, plus
				// cross-mode neighbours that are not targets.
				if (mode == eMode.attackGoalSingle || mode == eMode.fortify || mode == eMode.cross && !targets.Contains (linkCountry)) {
					
					// The weight is the distance to the nearest target not yet on the path, and 0
					// if all targets are already on it. A neighbour that is itself a target is
					// halved, for example from 10 to 5, so it sorts ahead.
					float dist = 0;
					foreach (Country target in targets) {
						if (!path.Contains(target)) {
							float distNow = Vector3.Distance(linkCountry.transform.position, target.transform.position);
							if (dist == 0 || distNow < dist) {
								dist = distNow;
							}
						}
					}
					
					if (targets.Contains (linkCountry)) {
						dist *= 0.5f; // use first target country of many as target ;)
					}
					
					nextNodes.Add(new AINodeWeight(linkCountry, dist));
					
				} else if (mode == eMode.cross && targets.Contains (linkCountry)) {
					
					// A target neighbour is weighted by its exits: unvisited target links plus all
					// non-target links. For example, 2 non-targets and 1 unvisited target give 3.
					// Targets with fewer exits are tried first.
					int links = 0;
					for(int c = 0; c < linkCountry.links.Count; c++) {
						Country check = linkCountry.links[c];
						if (targets.Contains (check) && !path.Contains (check)) {
							links++;
						}
						if (!targets.Contains (check)) {
							links++;
						}
					}
					
					nextNodes.Add(new AINodeWeight(linkCountry, links));
					
				}
			}
		}
		
		if (nextNodes.Count > 0 || paths.Count == 0) {
			nextNodes = nextNodes.OrderBy(o => o.distance).ToList();
			
			
			for(int i = 0; i < nextNodes.Count; i++) {
				if (mode == eMode.cross && paths.Count > 0) {
					break; // only go for the one (shortest path)
				}
				
				// only deeper with less steps anyway possible!
				if (paths.Count > 0 && path.Count+1 > paths[0].steps) {
					break;
				}
				
				// Each branch gets its own copy of the path, while scanned and paths stay shared.
				List<Country> pathNext = new List<Country>(path);
				
				pathNext.Add (nextNodes[i].country);
				
				SearchNested(mode, pathNext, targets, scanned, paths, ignore);
			}
		}
		
	}
	
	/// <summary>
	/// Modes not handled below are never allowed.
	/// </summary>
	private static bool IsAllowed(eMode mode, Player player, Country country, int step)
	{
		if (mode == eMode.fortify) {
			
			return country.player == player;
			
		} else if (mode == eMode.attackGoalSingle) {
			
			return country.player != player;
			
		} else if (mode == eMode.cross) {
			
			if (step <= 1) {
				// initial country can be both players ;)
				return true;
			} else {
				return country.player != player;
			}
			
		}
		
		
		return false;
	}
	
	
	
	// unterstützung für mehrere länder, die verbunden sind
	// macht steigende zeitkomplexität
	// ignoriert kosten
	private static List<List<Country>> GetLinkedClusters(Vector3 posStart, params Country[] targets)
	{
		// Each target is grown into a group of targets joined by direct links. A group that shares
		// a country with an existing island is merged into it; scanned keeps any country from
		// entering two islands.
		List<List<Country>> islands = new List<List<Country>>();
		List<Country> scanned = new List<Country> ();
		
		foreach (Country target in targets) {

			// cluster filling process
			List<Country> targetsLinked = new List<Country>();
			targetsLinked.Add(target);
			// Each pass adds at most one linked target, and targets.Length passes are enough to
			// reach every linked target. Breaking right after the Add also keeps the foreach from
			// running over a list that just changed.
			for(int i = 0; i < targets.Length; i++) {
				foreach(Country countryLinked in targetsLinked) {
					bool nextCountry = false;
					foreach(Country targetLink in countryLinked.links) {
						if (targets.Contains (targetLink) && !targetsLinked.Contains(targetLink)) {
							targetsLinked.Add (targetLink);
							nextCountry = true;
							break;
						}
					}
					if (nextCountry) break;
				}
			}

			if (islands.Count == 0) {
				islands.Add (targetsLinked);

				scanned.AddRange(targetsLinked);
			} else {
				List<Country> cluster = null;
				foreach(List<Country> testItem in islands) {
					foreach(Country t in testItem) {
						if (targetsLinked.Contains(t)) { 
							cluster = testItem;
							break;
						}
					}
					if (cluster != null) {
						break;
					} 
				}
				if (cluster == null) {
					islands.Add (new List<Country>());
					cluster = islands.Last ();
				}

				foreach(Country ct in targetsLinked) {
					if (!cluster.Contains (ct) && !scanned.Contains(ct)) {
						cluster.Add (ct);
						scanned.Add (ct);
					}
				}
			}
		}


		// get orientation vector for landmasses
		Dictionary<List<Country>, Vector3> vectorsLandmasses = new Dictionary<List<Country>, Vector3>();
		foreach(List<Country> landmass in islands) {
			Vector3 posClusterVector = Vector3.zero;
			
			foreach(Country country in landmass) {
				posClusterVector += country.transform.position;
			}
			
			// Scaling the sum by 1/count gives the centroid; countries at x=0 and x=4 give x=2.
			posClusterVector.Scale(Vector3.one * (1f / (float)landmass.Count));
			vectorsLandmasses.Add (landmass, posClusterVector);
		}
		
		List<List<Country>> islandsOrdered = new List<List<Country>>();
		
		// The count is taken first because each pass removes the chosen island from islands.
		int loop = islands.Count;
		for(int i = 0; i < loop; i++) {
			Dictionary<List<Country>, float> sortDictDist = new Dictionary<List<Country>, float>();
			foreach (List<Country> cluster in islands) {
				
				float distanceNext = Vector3.Distance(posStart, vectorsLandmasses[cluster]);
				sortDictDist.Add(cluster, distanceNext);
			}
			
			List<Country> clusterNext = (from entry in sortDictDist orderby entry.Value ascending select entry).ToArray().First().Key;

			islandsOrdered.Add(clusterNext);

			// reset pos to ordered start
			posStart = vectorsLandmasses[clusterNext];

			islands.Remove(clusterNext);
		}

		return islandsOrdered;
	}
	
	// add only unique countries in right order to path
	private static void AppendPath(List<Country> path, List<Country> pathAppend)
	{
		AppendPath (path, pathAppend.ToArray());
	}
	private static void AppendPath(List<Country> path, params Country[] pathAppend)
	{
		// A country already on the path keeps its earlier position and is not added again.
		foreach(Country country in pathAppend) {
			if (!path.Contains(country)) {
				path.Add(country);
			}
		}
	}
	

	private static string DebugCountryNames(AINodeWeight[] nodes)
	{
		List<string> names = new List<string>();
		foreach (AINodeWeight node in nodes) {
			names.Add(node.country.name + " @" + node.distance);
		}
		return DebugCountryNames (names.ToArray());
	}
	
	public static string DebugCountryNames(Country[] countries)
	{
		List<string> names = new List<string>();
		foreach (Country node in countries) {
			names.Add(node.name);
		}
		return DebugCountryNames (names.ToArray());
	}
	private static string DebugCountryNames(string[] names)
	{
		return string.Join(", ", names);
	}
	
	/*
	 * Finds out needed units to reach goal
	 */
	public static float GetUnitsAttackMove(Player player, Country[] path)
	{
		// Countries after the first that the player does not own each add 1, plus the largest unit
		// count among them, and the sum is scaled. Example: enemies with 4 and 2 units give (2 +
		// 4) * 1.3 + 1 = 8.8. A path of one country gives 1.
		float needCountriesAttack = 0f;
		float needCountriesMaxUnits = 0f;
		if (path.Length > 1) {
			for(int i = 0; i < path.Length; i++) {
				// skip first
				if (i > 0 && path[i].player != player) {
					needCountriesAttack++;
					
					// most units needed on a single country for attack
					needCountriesMaxUnits = Mathf.Max(needCountriesMaxUnits, path[i].units);
				}
			}
		}

		return (needCountriesAttack + needCountriesMaxUnits) * 1.3f + 1f;
	}
}
