/*
 * Plays a half-second explosion that faces the camera. Enabling picks a random texture and size.
 * Update turns it toward the main camera, steps through a 4x4 sprite sheet and then deactivates
 * it.
 */
using System;
using UnityEngine;

public class UiGameActionExplosionSprite : MonoBehaviour {
	
	public Texture[] textures;
	float tStart;
	UnityEngine.Material material;

	void Start () {
		transform.localScale = Vector3.one * 144;
	}

	void OnEnable() {

		tStart = Time.time;

		material = GetComponent<MeshRenderer>().material;
		material.mainTexture = textures[UnityEngine.Random.Range(0, textures.Length)];

		transform.localScale = Vector3.one * UnityEngine.Random.Range(144f, 190f);
	}

	private void Update() {

		transform.LookAt(
			 transform.position + 
			 Camera.main.transform.rotation * Vector3.forward,
			 Camera.main.transform.rotation * Vector3.up
			 );

		float time = 0.5f;
		if (Time.time - tStart <= time) {
			SetTextureFrame((Time.time - tStart) / time, 4, 4);
		} else {
			gameObject.SetActive(false);
		}
	}
	
    private void SetTextureFrame(float p,int gridX,int gridY) { 

		int type = gridX * gridY;
		// Maps progress to a sheet cell. For example, p=0.5 gives index 8, column 0, row 2 and
		// offset (0,-0.75). At p=1 the index wraps back to 0.
		int index = Mathf.FloorToInt(p*type) % type;
        float x = (index % gridX);
        float y = (Mathf.FloorToInt(index / gridY));

        float scaleX = (1f / gridX);
        float scaleY = (1f / gridY);
        float offsetX = x * scaleX;
        float offsetY = (y + 1) * scaleY;

        material.SetTextureOffset("_MainTex", new Vector2(offsetX, -offsetY));
    }
}
