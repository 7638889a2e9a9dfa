/*
 * Rotates the object around its local z axis by spinRate degrees every frame.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    public float spinRate = 1;

    private void Update()
    {
        // The amount is per frame, not scaled by frame time.
        transform.Rotate(Vector3.forward, spinRate);
    }
}
