/*
 * Builds the tank model shown in the vehicle assembly view from a player's saved choices and plays
 * the matching animation and sounds. Awake fills allWeaponModels from the four weapon arrays in
 * cannon, gatling, howitzer, laser order, so a weapon index picks an array and an upgrade level
 * picks a model inside it. ApplyVehicleData reads indices from a JSON token and calls
 * DisplayTankModels, which activates one weapon, armor and engine model and collects their
 * renderers. It then calls ColorAllRenderers, which gives those renderers one skin material, so
 * coloring only affects models collected beforehand. AnimateChange pulses an animator bool and
 * plays a sound for the kind of change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class VehicleConfiguration : MonoBehaviour
{
    public Vehicle vehicle;

    // References
    public VehicleAssemblyController assemblyController;
    public GameObject baseTankModel;

    // Modules
    public GameObject[] tankArmorModels;
    public GameObject[] tankEngineModels;

    // List of weapon types - in same order as WeaponType
    public List<GameObject[]> allWeaponModels = new List<GameObject[]>();
    public GameObject[] cannonModels;
    public GameObject[] gatlingModels;
    public GameObject[] howitzerModels;
    public GameObject[] laserModels;

    // Color materials
    public Material[] tankMaterials;

    public Animator vaAnim;
    private AudioSource vaAudioSrc;
    private SFXController sfxCtrl;

    /// <summary>
    /// DisplayTankModels fills this list and ColorAllRenderers reads it. It is only cleared when
    /// hideOthers is true, so calls with false keep appending, and the base tank renderer is added
    /// again on each call.
    /// </summary>
    private List<Renderer> allRenderersToColor = new List<Renderer>();

    private void Awake()
    {
        allWeaponModels.Add(cannonModels);
        allWeaponModels.Add(gatlingModels);
        allWeaponModels.Add(howitzerModels);
        allWeaponModels.Add(laserModels);

        // The first Animator on this object or its children is used, together with this object's
        // audio source and the first SFXController found in the scene; IsDone and AnimateChange
        // rely on all of them.
        vaAnim = transform.GetComponentInChildren<Animator>();
        vaAudioSrc = GetComponent<AudioSource>();
        sfxCtrl = FindObjectOfType<SFXController>();
    }

    public void DisplayTankModels(int weaponIndex, int upgradeLevel, int selectedArmor, int selectedEngine, bool hideOthers)
    {
        // With hideOthers every weapon, armor and engine model is deactivated and the renderer
        // list emptied; without it, models shown earlier stay active beside the new ones.
        if (hideOthers)
        {
            // Hide previous weapon - for all gameObjects in list
            for (int i = 0; i < allWeaponModels.Count; i++)
            {
                for (int q = 0; q < allWeaponModels[i].Length; q++)
                {
                    allWeaponModels[i][q].SetActive(false);
                }
            }

            // Hide previous armor
            for (int i = 0; i < tankArmorModels.Length; i++)
            {
                tankArmorModels[i].SetActive(false);
            }

            // Hide previous engine
            for (int e = 0; e < tankEngineModels.Length; e++)
            {
                tankEngineModels[e].SetActive(false);
            }

            allRenderersToColor.Clear();
        }

        // Hide base tank
        baseTankModel.SetActive(false);

        // Display weapon level
        if (weaponIndex >= 0 && weaponIndex < allWeaponModels.Count)
        {
            allWeaponModels[weaponIndex][upgradeLevel].SetActive(true);
            allRenderersToColor.Add(allWeaponModels[weaponIndex][upgradeLevel].GetComponent<Renderer>());
        }
        else
        {
            Debug.LogWarning("Invalid weapon index: " + weaponIndex);
        }

        // Display armor level
        if (selectedArmor >= 0 && selectedArmor < tankArmorModels.Length)
        {
            tankArmorModels[selectedArmor].SetActive(true);
            allRenderersToColor.Add(tankArmorModels[selectedArmor].GetComponent<Renderer>());
        }
        else
        {
            Debug.LogWarning("Invalid armor level: " + selectedArmor);
        }

        // Display engine level
        if (selectedEngine >= 0 && selectedEngine < tankEngineModels.Length)
        {
            tankEngineModels[selectedEngine].SetActive(true);
            allRenderersToColor.Add(tankEngineModels[selectedEngine].GetComponent<Renderer>());
        }
        else
        {
            Debug.LogWarning("Invalid engine level: " + selectedEngine);
        }

        // Add base tank model so it can be colored, too
        allRenderersToColor.Add(baseTankModel.GetComponent<Renderer>());
    }

    public void ApplyVehicleData(JToken playerData)
    {
        Debug.Log("applying vehicle data: " + playerData);

        // The token must contain preferredWeapon, selectedArmor, selectedEngine, selectedColor and
        // a weaponLevels object. Weapons 0 to 3 read cannonLevel, gatlingLevel, howitzerLevel or
        // laserLevel; any other index keeps level 0, and DisplayTankModels then logs a warning.
        int selectedWeapon = (int)playerData["preferredWeapon"];
        int weaponLevel = 0;
        int armorLevel = (int)playerData["selectedArmor"];
        int engineLevel = (int)playerData["selectedEngine"];
        switch (selectedWeapon)
        {
            case 0:
                weaponLevel = (int)playerData["weaponLevels"]["cannonLevel"];
                break;
            case 1:
                weaponLevel = (int)playerData["weaponLevels"]["gatlingLevel"];
                break;
            case 2:
                weaponLevel = (int)playerData["weaponLevels"]["howitzerLevel"];
                break;
            case 3:
                weaponLevel = (int)playerData["weaponLevels"]["laserLevel"];
                break;
        }
        // A stored level of -1 is shown as the first model, e.g. cannonLevel -1 displays
        // cannonModels[0].
        if(weaponLevel == -1)
        {
            weaponLevel = 0;
        }
        DisplayTankModels(selectedWeapon, weaponLevel, armorLevel, engineLevel, true);
        ColorAllRenderers((int)playerData["selectedColor"]);
    }

    public void IsDone()
    {
        // Plays the VADone clip once on this object's audio source.
        vaAudioSrc.PlayOneShot(sfxCtrl.VADone);
    }

    public void AnimateChange(string aniName)
    {
        // ResetAni clears the bool after the end of the frame, so it is true only for the rest of
        // this frame.
        vaAnim.SetBool(aniName, true);
        StartCoroutine(ResetAni(aniName));

        // call sound according to which updateType
        switch (aniName)
        {
            case "switchWeapon":
                vaAudioSrc.PlayOneShot(sfxCtrl.changeWeapon);
                break;
            case "switchArmor":
                vaAudioSrc.PlayOneShot(sfxCtrl.changeArmor);
                break;
            case "switchEngine":
                vaAudioSrc.PlayOneShot(sfxCtrl.changeEngine);
                break;
            case "switchSkin":
                vaAudioSrc.PlayOneShot(sfxCtrl.changeSkin);
                break;
        }
    }

    IEnumerator ResetAni(string aniName)
    {
        yield return new WaitForEndOfFrame();
        vaAnim.SetBool(aniName, false);
    }

    /// <summary>
    /// skinIndex must be a valid index into tankMaterials. Each collected renderer gets a
    /// one-element material array, so all of its material slots are replaced by this single skin
    /// material.
    /// </summary>
    public void ColorAllRenderers(int skinIndex)
    {
        // All the collected renderers will have this material
        Material[] skinMaterials = new[] {tankMaterials[skinIndex]};
        // Apply changes to all materials
        for (int i = 0; i < allRenderersToColor.Count; i++)
        {
            allRenderersToColor[i].materials = skinMaterials;
        }
    }
}
