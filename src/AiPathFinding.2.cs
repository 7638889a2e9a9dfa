/*
 * Depth-first search over the links between countries, plus route planning built on top of it.
 * Search and SearchNested find a route from one country to its targets, judging ownership against
 * GameManager.game.player; the scanned list and the result list are shared by every recursive
 * branch. GetObjectiveFor groups its targets into linked clusters, which GetLinkedClusters orders
 * by hopping to the nearest cluster. For each cluster it chains an attack path and then a cross
 * path, collecting the countries passed in targetsKeeped. It then scores the route with
 * GetUnitsAttackMove and returns an AiObjective, or an empty one once the units needed exceed what
 * is available.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AiPathFinding
{
	public enum eMode { fortify=0, attackGoalSingle=1, cross=2 }

	/// <summary>
	/// Same search with nothing to ignore.
	/// </summary>
	public static AiPath[] Search( eMode mode, CmpCountry A, CmpCountry[] targets )
	{
		return AiPathFinding.Search(mode, A, targets, new CmpCountry[0]);
	}

	public static AiPath[] Search( eMode mode, CmpCountry A, CmpCountry[] targets, CmpCountry[] ignore )
	{
		List<AiPath> paths = new List<AiPath>();
		SearchNested( mode, new List<CmpCountry>(new CmpCountry[]{A}), targets, new List<CmpCountry>(), paths, ignore );

		if( paths.Count > 0 )
		{
	        paths = paths.OrderBy(o => o.distance).ToList();

			// CompressPath is applied only to the first path after sorting, and only in the two
			// single-goal modes.
			if( mode == eMode.attackGoalSingle || mode == eMode.fortify )
				paths[0].CompressPath();

			return paths.ToArray();
		}
		return new AiPath[0];
	}

	// DON'T RECURSE MORE TIMES THAN WHAT WE EXPECT
	private static void SearchNested( eMode mode, List<CmpCountry> path, CmpCountry[] targets, List<CmpCountry> scanned, List<AiPath> paths, CmpCountry[] ignore )
	{
		// x is the country being expanded, always the last one in the current path.
		var x = path[path.Count-1];

		// Checked before anything else, so once any call has added a path every later call returns
		// at once. paths therefore ends up holding at most one entry.
		if( scanned.Count > 50 || paths.Count >= 1 )
			return;
		// Attack and fortify stop at the target only when exactly one target was given.
		if( (mode == eMode.attackGoalSingle || mode == eMode.fortify) && targets.Length == 1 )
		{
			if( x == targets[0] )
			{
				AiPath path2 = new AiPath( path );
				if( paths.Count == 0 || path2.steps > paths[paths.Count-1].steps )
					paths.Add( path2 );
				else
					paths.Insert( 0, path2 );
				return;
			}
		}
		if( mode == eMode.cross )
		{
			int scount = 0;
			for( int i = 0; i < targets.Length; i++ )
			{
				if( path.Contains( targets[i] ) )
					scount++;
			}
		
			// Cross mode is complete once the path contains every target, in any order.
			if( scount == targets.Length )
			{
				AiPath path2 = new AiPath( path );
				if( paths.Count == 0 || path2.steps > paths[paths.Count-1].steps )
					paths.Add( path2 );
				else
					paths.Insert( 0, path2 );
				return;
			}
		}
		// scanned is shared by all branches, so a country reached by one branch is never expanded
		// again by another; the result is the first route found, not the shortest.
		scanned.Add(x);

		List<NodeWeight> option = new List<NodeWeight>();
		var links = mode == eMode.fortify ? x.FortifyCountries( GameManager.game.player ) : x.EnemiesOf(GameManager.game.player);
		foreach( CmpCountry c in links )
		{
			// step is the index of x in the path, so IsAllowed knows how deep the candidate lies.
			if( IsAllowed( mode, GameManager.game.player, c, path.Count-1 ) && !scanned.Contains( c ) && !ignore.Contains(c) )
			{
				if( mode == eMode.attackGoalSingle || mode == eMode.fortify || (mode == eMode.cross && !targets.Contains( c )) )
				{
					// Weight is the straight-line distance from c to the nearest target not yet on
					// the path; 0 also means none was found, and a lower weight is tried first.
					float shortestDistance = 0;
					foreach( CmpCountry target in targets )
					{
						if( !path.Contains( target ) )
						{
							float distance = Vector3.Distance( c.transform.position, target.transform.position );
							if( shortestDistance == 0 || distance < shortestDistance )
								shortestDistance = distance;
						}
					}
					// In cross mode targets never reach this branch, so the halving applies only
					// in attack and fortify; e.g. 12 becomes 6.
					if( targets.Contains(c) ) // REALLY FAVOR CROSSING TARGETS
						shortestDistance *= 0.5f;
					option.Add(new NodeWeight( c, shortestDistance ));
				}
				else
				if( mode == eMode.cross && targets.Contains(c) )
				{
					// Counts c's neighbours that are either unvisited targets or non-targets.
					// Since options sort ascending, targets with fewer open links are entered
					// first.
					int links_f_target = 0;
					for( int i = 0; i < c.links.Count; i++ )
					{
						var link = c.links[i];
						if( targets.Contains( link ) && !path.Contains( link ) )
							links_f_target++;
						if( !targets.Contains( link ) ) // NON TARGET LINKS WEIGHT ONE, FAVOR GOING AROUND
							links_f_target++;
					}
					option.Add(new NodeWeight( c, links_f_target ));
				}
			}
		}

		if( option.Count > 0 || paths.Count == 0 )
		{
			option = option.OrderBy(o => o.distance).ToList();
			for( int ii = 0; ii < option.Count; ii++ )
			{
				// Cross mode stops trying siblings once a route exists; other modes stop if going
				// one step deeper would exceed the found route's steps.
				if( mode == eMode.cross && paths.Count > 0 )
					return;
				if( paths.Count>0 && path.Count+1 > paths[0].steps )
					return;
				List<CmpCountry> newpath= new List<CmpCountry>(path);
				newpath.Add(option[ii].country);
				
				SearchNested( mode, newpath, targets, scanned, paths, ignore );
			}
		}
	}

	private static bool IsAllowed( eMode mode, Player player, CmpCountry country, int step )
	{
		if( mode == eMode.fortify )
			return country.player == player;
		if( mode == eMode.attackGoalSingle )
			return country.player != player;
		if( mode == eMode.cross ) 
		{
			// Expanding from index 0 or 1 admits neighbours of any owner; deeper nodes admit only
			// countries the player does not own.
			if( step <= 1 ) // FIRST STEP USES FORTIFIED COUNTRIES
				return true;
			return country.player != player;
		}
		return false;
	}
	
	/// <summary>
	/// Index 0 is the start and is skipped. For example, start then enemies with 3 and 5 units give
	/// (2 + 5) * 1.3 + 1 = 10.1, while a path of one country gives 1.
	/// </summary>
	public static float GetUnitsAttackMove( Player player, CmpCountry[] path )
	{
		float max = 0, opponents = 0;
		if( path.Length > 1 )
		{
			for( int i = 0; i < path.Length; i++ )
			{
				if( i > 0 && path[i].player != player )
				{
					opponents++;
					max = Mathf.Max( max, path[i].units );
				}
			}
		}
		return (opponents + max) * 1.3f + 1;
	}

	/// <summary>
	/// Returns groups of mutually linked targets, ordered by travel from posStart.
	/// </summary>
	private static List<List<CmpCountry>> GetLinkedClusters( Vector3 posStart, params CmpCountry[] targets )
	{
		List<List<CmpCountry>> clusters = new List<List<CmpCountry>>();
		List<CmpCountry> allTargets = new List<CmpCountry>();

		foreach( var target in targets )
		{
			var cluster = new List<CmpCountry>(new CmpCountry[]{target}); // CLUSTER FOR THIS TARGET
			// EXPAND CLUSTER
			for( int i = 0; i < targets.Length; i++ )
			{
				foreach( var node in cluster )
				{
					bool foundLink = false;
					foreach( var link in node.links )// FIND NEW LINKS
					{
						if( targets.Contains( link ) && !cluster.Contains(link) )
						{
							cluster.Add(link);
							foundLink = true;
							// Breaking out of both loops right after Add is needed because cluster
							// is being enumerated, and continuing would throw.
							break;
						}
					}
					if( foundLink )
						break;
				}
			}
			
			// SEE IF OCCUPIED ALREADY
			{
				if( clusters.Count == 0 )
				{
					clusters.Add(cluster);
					allTargets.AddRange( cluster );
				}
				else
				{
					// MAY ALREADY BE PART OF ANOTHER NODE
					List<CmpCountry> clusterPreview = null;
					// A new cluster that shares any country with an existing one is merged into
					// that cluster.
					foreach( var clusterT in clusters )
					{
						foreach( var existing_in_cluster in clusterT )
						{
							if( cluster.Contains( existing_in_cluster ) )
							{
								clusterPreview = clusterT;
								break;
							}
						}
						if( clusterPreview != null )
							break;
					}

					// IT IS A NEW CLASTER, CREATE ONE
					if( clusterPreview == null )
					{
						clusters.Add(new List<CmpCountry>());
						clusterPreview = clusters.Last();
					}
					// CHECK IF WE'VE NOT ADDED THIS NODE BEFORE
					foreach( var node in cluster )
					{
						// allTargets keeps a country from landing in two clusters.
						if( !clusterPreview.Contains( node ) && !allTargets.Contains( node ) )
						{
							clusterPreview.Add(node);
							allTargets.Add(node);
						}
					}
				}
			}
		}
		// SORT CLASTERS
		Dictionary<List<CmpCountry>,Vector3> clusterAvgPos = new Dictionary<List<CmpCountry>, Vector3>();
		foreach( var cluster in clusters )
		{
			Vector3 pos = Vector3.zero;
			foreach( var target in cluster )
				pos += target.transform.position;
			// Scaling by 1/count turns the sum into the cluster's average position.
			pos.Scale( Vector3.one * (1f/cluster.Count) );

			clusterAvgPos.Add( cluster, pos );
		}
		List<List<CmpCountry>> list = new List<List<CmpCountry>>();
		// The count is captured first because each pass removes the chosen cluster from clusters.
		int clusterC = clusters.Count;
		for( int i = 0; i < clusterC; i++ )
		{
			Dictionary<List<CmpCountry>,float> sorted = new Dictionary<List<CmpCountry>, float>();
			foreach( var cluster in clusters )
			{
				float distance = Vector3.Distance( posStart, clusterAvgPos[cluster] );
				sorted.Add( cluster, distance );
			}
			// Nearest-neighbour ordering: each pick becomes the new origin for choosing the next
			// cluster.
			var closestCluster = sorted.ToArray().OrderBy(x => x.Value).First().Key;
			list.Add(closestCluster);
			posStart = clusterAvgPos[closestCluster];
			clusters.Remove(closestCluster);
		}
		
		return list;
	}

	private static void AppendPath( List<CmpCountry> path, List<CmpCountry> pathAppend )
	{
		AppendPath( path, pathAppend.ToArray() );
	}
	/// <summary>
	/// Appends in order, skipping countries already present.
	/// </summary>
	private static void AppendPath( List<CmpCountry> path, params CmpCountry[] pathAppend )
	{
		foreach( var country in pathAppend )
		{
			if( !path.Contains( country ) )
				path.Add( country );
		}
	}
	
	public static AiObjective GetObjectiveFor( string question, Player player, CmpCountry countryStart, params CmpCountry[] targets )
	{
		// COUNTRIES TO KEEP IN PROSSESS
		List<CmpCountry> targetsKeeped = new List<CmpCountry>(new CmpCountry[]{countryStart});

		// targetsKeeped starts with countryStart, and its last entry is always where the next
		// search begins.
		var clusters = GetLinkedClusters( countryStart.transform.position, targets );
		foreach( var cluster in clusters )
		{
			// SORT THE CLUSTER BY CLOSEST NEXT CLUSTER NODE
			List<NodeWeight> clusterQueue = new List<NodeWeight>();
			foreach( var node in cluster )
			{
				if(!targetsKeeped.Contains(node))
				{
					float distance = Vector3.Distance( targetsKeeped.Last().transform.position, node.transform.position );
					clusterQueue.Add(new NodeWeight( node, distance ));
				}
			}
			clusterQueue = clusterQueue.OrderBy(o => o.distance).ToList();
			if( clusterQueue.Count == 0 ) // ALL ENEMIES WERE IN PROGRESSION
				continue;

			AiPath path1 = null, path2 = null;
			// Tries the three cluster nodes nearest to the last kept country; the first one that
			// yields both paths wins.
			int check = Mathf.Min( clusterQueue.Count, 3 );
			for( int i = 0; i < check; i++ )
			{
				CmpCountry targetNode = clusterQueue[i].country;

				path1 = path2 = null;
				// Everything kept except the current end is ignored, so the new path does not run
				// back through the route.
				var avoid = new List<CmpCountry>(targetsKeeped.ToArray());
				if( avoid.Count > 0 )
					avoid.Remove(avoid.Last());
				var paths = AiPathFinding.Search( AiPathFinding.eMode.attackGoalSingle, targetsKeeped.Last(), new CmpCountry[]{ targetNode}, avoid.ToArray() );
				if( paths.Length > 0 && paths.First().path.Count > 1 )
				{
					path1 = paths.First();
				}else
				if( path1 == null )
				{
					continue;
				}
				// CAN'T ATTACK UNITS = EMPTY
				if( AiPathFinding.GetUnitsAttackMove( player, path1.path.ToArray() ) > countryStart.units + player.Units )
					return AiObjective.CreateEmpty();

				AppendPath( avoid, path1.path );
				
				// After path1 is appended, its end country is dropped from avoid, since the cross
				// search starts there.
				if( avoid.Count > 0 )
					avoid.Remove(avoid.Last());
				paths = AiPathFinding.Search( AiPathFinding.eMode.cross, path1.path.Last(), cluster.ToArray(), avoid.ToArray() );
				if( paths.Length > 0 && paths.First().path.Count > 0 )
				{
					path2 = paths.First();
				}else{
					continue; // CLUSTER UNREACHABLE, TOO FAR OUT OF RANGE
				}

				// The units check is repeated on the whole accumulated route, not only on the new
				// leg.
				AppendPath(targetsKeeped, path1.path);
				AppendPath(targetsKeeped, path2.path);

				if( AiPathFinding.GetUnitsAttackMove( player, targetsKeeped.ToArray() ) > countryStart.units + player.Units )
					return AiObjective.CreateEmpty();
				break;
			}
			// path1 and path2 are reset for each tried node, so the last attempt failing leaves
			// them null and empties the whole objective.
			if( path1 == null || path2 == null )
				return AiObjective.CreateEmpty();
		}

		// WIN SCORE BY WINNING
		float WIN_SCORE = targets.Length / 5f;
		if( targets.Length == 1 )
			WIN_SCORE = 1; // EASY SINCE WE ARE HALF WAY THERE

		float units_Required = AiPathFinding.GetUnitsAttackMove( player, targetsKeeped.ToArray() );
		// This is the fraction of available units the route needs; e.g. 10.1 / (20 + 5) = 0.404,
		// and 1 - 0.404 = 0.596 is what gets scored.
		float UNITS_REQUIRED = units_Required/( player.Units + (countryStart.units) ); // IS NOT HELPING TO SHIFT
		float UNITS_WIN_PROB = Ai.ScoreItems(WIN_SCORE, 20f, 1-UNITS_REQUIRED, 15f);// THIS SEEMS TO LIKE CORRECT SCORE

		string log = "<color=#f70275>Win "+Ai.FormatP(UNITS_WIN_PROB)+"%</color>, units MaxAttack: " + ((countryStart.units - 1+player.Units)+" =  Required " +units_Required)+"\n";
		log += "<color=#0ffff1>"+question+"</color>, ";

		log += "via: <color=#efebb3>"+ DebugCountryNames(targetsKeeped.ToArray())+"</color>";
		// Uses Unity rich-text colour tags, and the line is logged only for objectives
		// AiObjective.IsPossible accepts.
		if( AiObjective.IsPossible( player, countryStart, UNITS_WIN_PROB, targetsKeeped.ToArray() ) )
		{
			Debug.Log( log );
		}

		return new AiObjective( player, countryStart, targetsKeeped.ToArray(), targets, UNITS_WIN_PROB );
	}

	private static string DebugCountryNames( NodeWeight[] nodes )
	{
		List<string> countries = new List<string>();
		foreach( var node in nodes )
		{
			// Entries are formatted as "name @weight".
			countries.Add(node.country.name + " @" + node.distance );
		}
		return AiPathFinding.DebugCountryNames( countries.ToArray() );
	}

	public static string DebugCountryNames( CmpCountry[] countries )
	{
		List<string> list = new List<string>();
		foreach( var country in countries )
		{
			list.Add(country.name);
		}
		return AiPathFinding.DebugCountryNames( list.ToArray() );
	}

	private static string DebugCountryNames( string[] names )
	{
		return string.Join(", ", names );
	}
}
