/*
 * Plays a camera-facing sprite-sheet explosion. On each activation it picks a random texture and
 * size, steps through a 4×4 frame grid over half a second by shifting the texture offset, then
 * deactivates itself.
 */
using UnityEngine;

public class GameActionExplosionSprite : MonoBehaviour 
{
    private float _startTime;
    public Texture[] textures;
    private Material _material;

    private void Start()
    {
        // Start runs after the first OnEnable, so only the first activation's random size is
        // replaced by 144.
        transform.localScale = Vector3.one * 144f;
    }

    void OnEnable()
    {
        _startTime = Time.time;
        _material = GetComponent<MeshRenderer>().material;
        _material.mainTexture = textures[Random.Range(0, textures.Length)];
        transform.localScale = Vector3.one * Random.Range(144f, 190f);
    }

    void Update()
    {
        transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);

        float seconds = 0.5f;

        if (Time.time - _startTime <= seconds)
        {
            SetTextureFrame((Time.time - _startTime) / seconds, 4, 4);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void SetTextureFrame(float p, int gridX, int gridY)
    {
        int total = gridX * gridY;
        // For example, p = 0.3 gives index 4, column 0, row 1 and offset (0, -0.5).
        int index = Mathf.FloorToInt(p * total) % total;
        float indexX = index % gridX;
        float indexY = Mathf.FloorToInt(index / gridY);

        float startX = indexX * (1f / gridX);
        float startY = (indexY + 1) * (1f / gridY);

        _material.SetTextureOffset("_MainTex", new Vector2(startX, -startY));
    }
}
