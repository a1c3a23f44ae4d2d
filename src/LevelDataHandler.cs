/*
 * Turns the per-device level data in the shared game state into a set of completed levels with
 * their best times and shows it on the LevelOverview scene. A lazily created singleton survives
 * scene loads and listens for scene loading, so the overview is updated both when the data is
 * recomputed while that scene is active and when the scene loads with the AirConsole plugin ready.
 * LevelCompleted merges a finished run into each participating device's data, persists it and then
 * recomputes.
 */
using NDream.AirConsole;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

public class LevelDataHandler : MonoBehaviour
{

    private static LevelDataHandler _instance;
    /// <summary>
    /// Looks for an existing component first and creates a host object only if none is found;
    /// either way the object is kept across scene loads.
    /// </summary>
    public static LevelDataHandler instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<LevelDataHandler>();
                if (_instance == null)
                {
                    Debug.Log("didn't find LevelDataHandler instance, making new one");
                    GameObject container = new GameObject("LevelDataHandler");
                    _instance = container.AddComponent<LevelDataHandler>();
                }
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Maps a level name to the lowest best time among connected players who completed it;
    /// HandleLevelData rebuilds it from scratch.
    /// </summary>
    public Dictionary<string, float> completedLevels = new Dictionary<string, float>();

    /// <summary>
    /// Subscribed here and removed in OnDestroy, so an instance listens only while it exists.
    /// </summary>
    private void Awake()
    {
        SceneManager.sceneLoaded += OnLevelLoad;
    }

    //handles level data
    public void HandleLevelData()
    {
        // Cleared first so levels from players who have since left are not kept.
        completedLevels.Clear();

        List<int> playerDeviceIds = AirConsole.instance.GetControllerDeviceIds();

        for (int playerIndex = 0; playerIndex < playerDeviceIds.Count; playerIndex++)
        {
            // The game state is taken from the custom state of device 0.
            JToken levelData = GameStateManager.GetLevelData(AirConsole.instance.GetCustomDeviceState(0), playerDeviceIds[playerIndex]);
            Debug.Log("HandleLevelData for device " + playerDeviceIds[playerIndex] + ". whole data: " + levelData);
            foreach (JProperty levelName in levelData)
            {
                if (levelData[levelName.Name]["completed"] != null && (bool)levelData[levelName.Name]["completed"] == true)
                {
                    // Each level counts once; with several players the smaller bestTime wins, e.g.
                    // 40.1 and 38.7 give 38.7.
                    if (completedLevels.ContainsKey(levelName.Name) == false)
                    {
                        completedLevels.Add(levelName.Name, (float)levelData[levelName.Name]["bestTime"]);
                    }
                    else if ((float)levelData[levelName.Name]["bestTime"] < completedLevels[levelName.Name])
                    {
                        completedLevels[levelName.Name] = (float)levelData[levelName.Name]["bestTime"];
                    }
                }
            }
        }


        // The UI is touched only while the overview scene is active; otherwise OnLevelLoad applies
        // it once that scene loads.
        if (SceneManager.GetActiveScene().name == "LevelOverview")
        {
            ApplyLevelData();
        }
    }

    private void ApplyLevelData()
    {
        string completedLevelsLog = "completedLevels:\n";
        foreach (KeyValuePair<string, float> kvp in completedLevels)
        {
            completedLevelsLog += kvp.Key + "\n";
        }
        Debug.Log("Apply Level Data: " + completedLevelsLog);

        LevelOverview lvlOverview = GameObject.FindObjectOfType<LevelOverview>();
        // Shows the number of distinct completed levels against a fixed total.
        lvlOverview.completionText.text = "COMPLETED " + completedLevels.Count + "/17";

        Int_LevelBarrier[] allBarriers = GameObject.FindObjectsOfType<Int_LevelBarrier>();
        for (int i = 0; i < allBarriers.Length; i++)
        {
            allBarriers[i].MarkLevelsAsCompleted(completedLevels, allBarriers);
        }

        // Counts level triggers that are active, not VehicleAssembly, not completed and not
        // premium-exclusive; when none remain, GameLogic.AllFreeLevelsCompleted is called.
        if (GlobalGameLogic.abTestLoggingEnabled == true)
        {
            int nonCompletedFreeLevels = 0;
            LevelSelectionTrigger[] allLevelSelectionTriggers = GameObject.FindObjectsOfType<LevelSelectionTrigger>();
            Debug.Log("abtest logging is enabled. found " + allLevelSelectionTriggers.Length + " total level triggers");
            for (int lvl = 0; lvl < allLevelSelectionTriggers.Length; lvl++)
            {
                if (allLevelSelectionTriggers[lvl].gameObject.activeSelf == true && allLevelSelectionTriggers[lvl].levelName != "VehicleAssembly" && allLevelSelectionTriggers[lvl].levelIsCompleted == false && allLevelSelectionTriggers[lvl].levelIsPremiumExclusive == false)
                {
                    nonCompletedFreeLevels++;
                }
            }
            Debug.LogWarning("nonCompletedFreeLevels " + nonCompletedFreeLevels);
            if (nonCompletedFreeLevels == 0)
            {
                //last free level has been completed
                GameLogic.AllFreeLevelsCompleted();
            }
        }

        // Set last, after barriers and triggers are updated; this needs a GameLogic in the scene.
        GameObject.FindObjectOfType<GameLogic>().playerSpawningInitialized = true;
    }

    void OnLevelLoad(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("Scene loaded: " + scene.name);
        if (scene.name == "LevelOverview")
        {
            // Applied only when the AirConsole plugin is ready; otherwise HandleLevelData applies
            // it when it next runs in this scene.
            if (AirConsole.instance.IsAirConsoleUnityPluginReady() == true)
            {
                ApplyLevelData();
            }
        }
    }

    /// <summary>
    /// Only devices with a vehicle in gl.playerVehiclesByDeviceId get the run merged in; for each,
    /// the updated state is written back, the device's whole level map is stored as persistent data
    /// under its UID, and completedLevels is rebuilt at the end.
    /// </summary>
    public void LevelCompleted(GameLogic gl, string levelName, JToken newLevelData)
    {
        Debug.Log("LevelCompleted with Data: " + newLevelData);
        List<int> playerDeviceIds = AirConsole.instance.GetControllerDeviceIds();
        for (int playerIndex = 0; playerIndex < playerDeviceIds.Count; playerIndex++)
        {
            if (gl.playerVehiclesByDeviceId.ContainsKey(playerDeviceIds[playerIndex]))
            {
                AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateLevelDataOnCompletion(AirConsole.instance.GetCustomDeviceState(0), playerDeviceIds[playerIndex], levelName, newLevelData));
                AirConsole.instance.StorePersistentData("levelData", GameStateManager.GetLevelData(AirConsole.instance.GetCustomDeviceState(0), playerDeviceIds[playerIndex]), AirConsole.instance.GetUID(playerDeviceIds[playerIndex]));
                Debug.Log("Updated Level Data in Gamestate for device: " + playerDeviceIds[playerIndex] + ". This device's level data is: " + GameStateManager.GetLevelData(AirConsole.instance.GetCustomDeviceState(0), playerDeviceIds[playerIndex]));
            }
            else
            {
                Debug.LogWarning("device " + playerDeviceIds[playerIndex] + " was not part of level. Not saving data for it");
            }
        }
        HandleLevelData();
    }

    /// <summary>
    /// Null or empty input becomes a new empty JObject; an object with content is returned as the
    /// same instance.
    /// </summary>
    public static JObject ValidateLevelData(JObject data)
    {
        JObject processedData = data;

        if (processedData == null || processedData.HasValues == false)
        {
            processedData = new JObject();
        }

        return processedData;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnLevelLoad;
    }
}
