/*
 * Empty component that runs in edit mode; Start and Update do nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Curves : MonoBehaviour {

	void Start () {}
	void Update () {}
}
