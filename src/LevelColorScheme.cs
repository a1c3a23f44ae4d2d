/*
 * Applies one of several prepared color schemes to the scene. It stores the chosen scheme, then
 * finds objects by tag and swaps their renderer materials. It also sets the crystals' death
 * particles and copies the fog color to both the camera background and the render fog. Calling it
 * again with another index repaints whichever tagged objects exist at that time.
 */
using UnityEngine;


[System.Serializable]
public class LevelColorScheme : MonoBehaviour {

    //references to level colors and materials
    [SerializeField]
    public ColorScheme selectedColorScheme;
    //list of previously prepared color schemes, usually hand picked and assigned, but can also be generated with the script
    [SerializeField]
    public ColorScheme[] allColorSchemes;

    public void ApplyColorScheme(int index)
    {
        // An index outside allColorSchemes throws before anything is changed.
        selectedColorScheme = allColorSchemes[index];
        // FindGameObjectsWithTag returns only active objects, so inactive ones keep their old
        // materials.
        GameObject[] allRocks = GameObject.FindGameObjectsWithTag("Rocks");
        for(int i = 0; i < allRocks.Length; i++)
        {
            MeshRenderer mr = allRocks[i].GetComponent<MeshRenderer>();
            mr.materials = selectedColorScheme.rocksMats;
        }

        GameObject[] allGround = GameObject.FindGameObjectsWithTag("Floor");
        for (int i = 0; i < allGround.Length; i++)
        {
            MeshRenderer mr = allGround[i].GetComponent<MeshRenderer>();
            // Floors with several material slots get the whole ground set; single-slot floors get
            // only its first material, so their slot count stays at one.
            if(mr.sharedMaterials.Length > 1)
            {
                mr.materials = selectedColorScheme.groundMats;
            } else
            {
                mr.materials = new Material[] { selectedColorScheme.groundMats[0] };
            }
        }

        GameObject[] allMountains = GameObject.FindGameObjectsWithTag("MountainsBG");
        for (int i = 0; i < allMountains.Length; i++)
        {
            MeshRenderer mr = allMountains[i].GetComponent<MeshRenderer>();
            mr.materials = selectedColorScheme.mountainsMats;
        }

        GameObject[] allCrystals = GameObject.FindGameObjectsWithTag("Destructible");
        for (int i = 0; i < allCrystals.Length; i++)
        {
            MeshRenderer mr = allCrystals[i].GetComponent<MeshRenderer>();
            // Crystals also get the scheme's particle prefab for their death effect.
            Destructible de = allCrystals[i].GetComponent<Destructible>();
            mr.materials = selectedColorScheme.crystalMats;
            de.deathParticlePrefab = selectedColorScheme.crystalParticlePrefab;
        }

        GameObject[] allPlants = GameObject.FindGameObjectsWithTag("Plants");
        for (int i = 0; i < allPlants.Length; i++)
        {
            MeshRenderer mr = allPlants[i].GetComponent<MeshRenderer>();
            mr.materials = selectedColorScheme.plantMats;
        }

        FindObjectOfType<MainCamera>().GetComponent<Camera>().backgroundColor = selectedColorScheme.fogColor;
        RenderSettings.fogColor = selectedColorScheme.fogColor;
    }
}
