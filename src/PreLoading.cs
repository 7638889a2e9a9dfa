/*
 * Starts loading build scene index 1 asynchronously as soon as this component starts.
 */
using UnityEngine;

public class PreLoading : MonoBehaviour {

	void Start () {		
		Application.LoadLevelAsync(1);
	}

}
