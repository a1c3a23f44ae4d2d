/*
 * Holds the inspector-set data for one visual theme: an id, a description, the fog color, a
 * crystal particle prefab, and material arrays per terrain part.
 */
using UnityEngine;

public class ColorScheme : MonoBehaviour 
{
	public string id;
	public string description;
	public Color fogColor;
	public GameObject crystalParticlePrefab;
	public Material[] groundMats = new Material[1];
	public Material[] rocksMats = new Material[1];
	public Material[] mountainsMats = new Material[1];
	public Material[] crystalMats = new Material[1];
	public Material[] plantMats = new Material[1];


}
