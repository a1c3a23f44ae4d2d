/*
 * Links each level selection trigger to a level name at load time and turns a chosen level into a
 * scene load, recording its index in GlobalGameLogic.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;

public class LevelOverview : MonoBehaviour
{
    public GameLogic gl;
    public string[] levelNames;
    public AudioMixerGroup sfxLayerGroup;
    public LevelSelectionTrigger[] levelTriggers;
    private Vector3 levelSpawnPos;
    public StartPositionParent[] startPositionsByLevel;
    public TextMesh completionText;

    private void Awake()
    {
        // Triggers and names are paired by array index, so levelNames must have at least as many
        // entries as levelTriggers.
        for (int i = 0; i < levelTriggers.Length; i++)
        {
            if (levelTriggers[i].levelNameTM != null)
            {
                levelTriggers[i].levelNameTM.text = levelNames[i];
            }
            else if(levelNames[i] != "VehicleAssembly") {
                Debug.LogWarning("no level text mesh assigned on " + levelTriggers[i].name + " was gonna write name " + levelNames[i]);
            }
            
            levelTriggers[i].levelName = levelNames[i];
            levelTriggers[i].gl = gl;
            levelTriggers[i].lo = this;
        }
        // Sets the exposed "SFXVolume" mixer parameter to 0 dB.
        sfxLayerGroup.audioMixer.SetFloat("SFXVolume", 0);
    }

    public void TriggerEntered(string levelName, int vaIndex = -1)
    {
        // IndexOf returns -1 for a name that is not in levelNames.
        GlobalGameLogic.latestLevelIndexLoaded = System.Array.IndexOf(levelNames, levelName);
        Debug.Log("enter level " + levelName + " with index " + GlobalGameLogic.latestLevelIndexLoaded);

        if (levelName == "VehicleAssembly")
        {
            // For "VehicleAssembly" the looked-up index is replaced by the caller's vaIndex, which
            // defaults to -1.
            GlobalGameLogic.latestLevelIndexLoaded = vaIndex;
            Debug.Log("overwrite level index with " + GlobalGameLogic.latestLevelIndexLoaded);
            SceneController.instance.LoadSceneWithDelay(levelName);
        }
        else
        {
            SceneController.instance.LoadSceneWithDelay(levelName, true);
        }
    }
}
