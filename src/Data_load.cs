/*
 * Runs a coroutine on a newly added Data_load component, tagging that component with a label and
 * an index.
 */
using UnityEngine;
using System.Collections;

public class Data_load : MonoBehaviour {
	
	public string label;
	public int idx;
	
	public static void Load(GameObject go, int idx, string label, IEnumerator ieNumerator) {
		Data_load loader = go.AddComponent<Data_load>();
		loader.label = label;
		loader.idx = idx;
		loader.StartCoroutine(ieNumerator);
	}
}
