/*
 * Holds the shader Country uses to build its bleed blend material.
 */
using UnityEngine;

public class CountryBleedAsset : MonoBehaviour
{
    public Shader shader;
}
