using UnityEngine;

/// <summary>
/// A candidate move for the AI: a start country, its target countries, the units needed and a
/// score.
/// </summary>
public class AIDeployRequest {

	public enum eGroup {
		objective = 3,
		takeover = 2,
		strengthen = 1
	}
	public eGroup group = eGroup.strengthen;

	public float unitsRequired;
	public float score;
	public int spend;
	public Country countryStart;
	public Country[] countryTargets;

	public string debugQuestion = string.Empty;

	public string debugMessage = string.Empty;

	public AIDeployRequest(eGroup group, Country countryStart, Country[] countryTargets, float unitsRequired, float score, string debugQuestion, string debugMessage) {
		this.group = group;
		this.countryStart = countryStart;
		this.countryTargets = countryTargets;
		this.unitsRequired = unitsRequired;
		this.score = score;
		this.debugMessage = debugMessage;
		this.debugQuestion = debugQuestion;
	}

	/// <summary>
	/// The group value is multiplied by 1000, so the group outranks the score while scores stay
	/// below 1000, e.g. takeover with score 50 gives 2050, strengthen with 999 gives 1999.
	/// </summary>
	public float Sort { get { return ((int)group * 1000f) + score; } }
}
