using UnityEngine;

/// <summary>
/// Holds a country and a distance, both set once in the constructor.
/// </summary>
public class AINodeWeight {

	private float _distance;
	public float distance {
		get { return _distance; }
	}

	private Country _country;
	public Country country {
		get { return _country; }
	}

	public AINodeWeight(Country country, float distance) {
		_country = country;
		_distance = distance;
	}

}
