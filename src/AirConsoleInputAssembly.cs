/*
 * Drives the vehicle assembly scene from AirConsole controller input. Awake subscribes to the
 * AirConsole events, and Start or OnReady initialises the scene. Up to GlobalGameLogic.maxPlayers
 * devices become players and the rest are marked as spare. For each device, the vehicle data and
 * coin count held in the screen's custom device state (device 0) are snapshotted so that a later
 * "revert" can restore them. Controller messages cycle parts, preview and buy upgrades, or mark
 * the player done. SaveAllChangedData writes the touched devices' data to persistent storage, and
 * ValidateVehicleData fills default fields using a static shuffled color order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

/// <summary>
/// Lives on the same GameObject as a VehicleAssemblyController, which it fetches with GetComponent
/// and drives through PlayerJoined, DeviceLeft, the per-device vehicle configs and UpdateUIStats.
/// </summary>
public class AirConsoleInputAssembly : MonoBehaviour
{
    // assembly specific
    private VehicleAssemblyController assemblyController;

    /// <summary>
    /// Start and OnReady can both try to initialise the scene, and this flag makes only the first
    /// call run InitScene.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// A permutation of the color indices 0 to 12, built by ShuffleColors. Being static, it and the
    /// two fields below are shared by every instance and kept across scene loads.
    /// </summary>
    private static List<int> randomlyAssignedColors;
    private static bool colorRandomnessInitialized;
    /// <summary>
    /// The next position in randomlyAssignedColors to hand out; it wraps to 0 after the last entry.
    /// </summary>
    private static int indexInColorList;

    /// <summary>
    /// A device's position in this list is its player index. Messages from devices not in the list
    /// are ignored by OnMessage.
    /// </summary>
    public List<int> deviceIdsPerPlayer = new List<int>();
    /// <summary>
    /// Devices whose data SaveAllChangedData stores. Entries are only added if absent, so there are
    /// no duplicates.
    /// </summary>
    public List<int> deviceIdsThatMadeChangesToVehicleData = new List<int>();
    /// <summary>
    /// Snapshots taken by HandleVehicleData. The "revert" message indexes these directly, so it
    /// expects HandleVehicleData to have run for that device.
    /// </summary>
    public Dictionary<int, JToken> originalDataPerDeviceId = new Dictionary<int, JToken>();
    public Dictionary<int, int> originalCoinCountPerDeviceId = new Dictionary<int, int>();

    #region AirConsole functions

    void Awake()
    {
        // Subscribing here, before Start, lets the handlers catch events from the first frame.
        // OnDestroy removes the same handlers.
        assemblyController = GetComponent<VehicleAssemblyController>();

        AirConsole.instance.onReady += OnReady;
        AirConsole.instance.onMessage += OnMessage;
        AirConsole.instance.onConnect += OnConnect;
        AirConsole.instance.onDisconnect += OnDisconnect;
        AirConsole.instance.onAdShow += OnAdShow;
        AirConsole.instance.onAdComplete += OnAdComplete;
        AirConsole.instance.onCustomDeviceStateChange += OnCustomDeviceStateChange;
    }

    /// <summary>
    /// Handles a plugin that is already ready when the scene starts. Devices are taken in the order
    /// GetControllerDeviceIds returns them. For example, with maxPlayers 4 and six controllers, the
    /// first four become players and the last two become spares.
    /// </summary>
    void Start()
    {
        // if the AirConsole plugin is already ready, register the connected devices and init the scene
        if (AirConsole.instance.IsAirConsoleUnityPluginReady())
        {
            List<int> players = AirConsole.instance.GetControllerDeviceIds();
            for (int i = 0; i < players.Count; i++)
            {
                if (i < GlobalGameLogic.maxPlayers)
                {
                    deviceIdsPerPlayer.Add(players[i]);
                    assemblyController.PlayerJoined(players[i]);

                    // Devices that join later through OnConnect do not pass through this call, so
                    // they get no snapshot from this class.
                    HandleVehicleData(players[i]);
                }
                else
                {
                    AirConsoleInputIngame.DesignateAsSpareDevice(players[i]);
                }
            }

            if (!initialized)
            {
                InitScene();
            }
            else
            {
                Debug.Log("Start, but Scene already initialized");
            }
        }
    }

    void OnReady(string code)
    {
        if (!initialized)
        {
            InitScene();
        }
        else
        {
            Debug.Log("onReady, but Scene already initialized");
        }
    }

    /// <summary>
    /// Reads device 0's state, has GameStateManager.NewScene switch it to "Assembly", and publishes
    /// the result as the new custom device state.
    /// </summary>
    void InitScene()
    {
        AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), "Assembly"));
        Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState(0));
        initialized = true;
    }

    /// <summary>
    /// Records the device's current vehicle data and coin count as its revert point, overwriting
    /// any earlier snapshot. Then, unless the device is listed under "sparePlayers", it starts
    /// pushing the data to the model and the controller.
    /// </summary>
    public void HandleVehicleData(int deviceId)
    {
        if (assemblyController == null)
        {
            assemblyController = GetComponent<VehicleAssemblyController>();
            Debug.Log("assembly controller was null");
        }

        if (!originalDataPerDeviceId.ContainsKey(deviceId))
        {
            JToken originalData = JToken.FromObject(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
            originalDataPerDeviceId.Add(deviceId, originalData);
        }
        else
        {
            JToken originalData = JToken.FromObject(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
            originalDataPerDeviceId[deviceId] = originalData;
        }

        if (!originalCoinCountPerDeviceId.ContainsKey(deviceId))
        {
            originalCoinCountPerDeviceId.Add(deviceId, GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), deviceId));
        }
        else
        {
            originalCoinCountPerDeviceId[deviceId] = GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), deviceId);
        }

        // Spare devices get no vehicle model, so the delayed data push is skipped for them.
        if (!GameStateManager.PlayerIsInSpecialState(AirConsole.instance.GetCustomDeviceState(0), "sparePlayers", deviceId))
        {
            StartCoroutine(DelayDataHandling(deviceId));
        }
    }

    /// <summary>
    /// Polls every 0.3 seconds until the assembly controller has a position index for the device,
    /// and loops for as long as none is assigned. It then applies the stored vehicle data to the
    /// model at that index, refreshes the UI stats, and sends the controller an object with
    /// vehicleData and coins.
    /// </summary>
    IEnumerator DelayDataHandling(int deviceId)
    {
        while (!assemblyController.positionIndexByDeviceId.ContainsKey(deviceId))
        {
            Debug.Log("assembly controller hasn't assigned pos index to " + deviceId + " yet, stalling");

            yield return new WaitForSeconds(0.3f);
        }

        assemblyController.vehicleConfigs[assemblyController.positionIndexByDeviceId[deviceId]].ApplyVehicleData(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
        assemblyController.UpdateUIStats(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId), deviceId);

        var m = new { vehicleData = GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId), coins = GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), deviceId) };
        AirConsole.instance.Message(deviceId, m);
    }

    /// <summary>
    /// A message can carry several keys. They are checked independently in this order: action,
    /// preview-upgrade, cancel-upgrade, revert, upgrade.
    /// </summary>
    void OnMessage(int deviceId, JToken message)
    {
        Debug.Log("Device " + deviceId + " sends a message: " + message);

        // IndexOf gives -1 for spares and unknown devices, which are rejected before any state is
        // touched.
        int playerIndex = deviceIdsPerPlayer.IndexOf(deviceId);
        if (playerIndex == -1)
        {
            Debug.LogWarning("device " + deviceId + " is not an active player");
            return;
        }

        if (message["action"] != null)
        {
            if ((string)message["action"] == "done")
            {
                // The bool returned by PlayerIsDone is stored as a string under "donePlayers" in
                // the shared state.
                bool ready = assemblyController.PlayerIsDone(deviceId);
                AirConsole.instance.SetCustomDeviceState(GameStateManager.AddPlayerToSceneData(AirConsole.instance.GetCustomDeviceState(0), deviceId, "donePlayers", ready.ToString()));

                assemblyController.GetVehicleConfigForDeviceId(deviceId).IsDone();

                Debug.Log("device " + deviceId + " sent done, state is: " + AirConsole.instance.GetCustomDeviceState(0));
            }

            else if (GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId).HasValues) // vehicle data hasn't been initialized yet, don't allow Assembly
            {
                // Reached only for actions other than "done" and only when the stored vehicle data
                // has values. previewData is edited below and then written back through
                // UpdateVehicleData.
                JToken previewData = GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId);

                // Weapons cycle through 0 to 3 with wraparound. For example, "weapon-left" on 0
                // gives 3, and "weapon-right" on 3 gives 0.
                if ((string)message["action"] == "weapon-left")
                {
                    int weaponSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["preferredWeapon"];
                    weaponSelected--;
                    if (weaponSelected < 0)
                    {
                        weaponSelected = 3;
                    }
                    previewData["preferredWeapon"] = weaponSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchWeapon");
                }
                else if ((string)message["action"] == "weapon-right")
                {
                    int weaponSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["preferredWeapon"];
                    weaponSelected++;
                    if (weaponSelected > 3)
                    {
                        weaponSelected = 0;
                    }
                    previewData["preferredWeapon"] = weaponSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchWeapon");
                }

                // The weapon, armor, engine and skin checks are separate if chains. The action is
                // a single string, so at most one branch matches.
                if ((string)message["action"] == "armor-right")
                {
                    // Armor cycles through 0 to 2. For example, "armor-right" on 2 gives 0.
                    int armorSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["selectedArmor"];
                    armorSelected++;
                    if (armorSelected > 2)
                    {
                        armorSelected = 0;
                    }
                    previewData["selectedArmor"] = armorSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchArmor");
                }
                else if ((string)message["action"] == "armor-left")
                {
                    int armorSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["selectedArmor"];
                    armorSelected--;
                    if (armorSelected < 0)
                    {
                        armorSelected = 2;
                    }
                    previewData["selectedArmor"] = armorSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchArmor");
                }

                if ((string)message["action"] == "engine-right")
                {
                    // Engines also cycle through 0 to 2. For example, "engine-left" on 0 gives 2.
                    int engineSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["selectedEngine"];
                    engineSelected++;
                    if (engineSelected > 2)
                    {
                        engineSelected = 0;
                    }
                    previewData["selectedEngine"] = engineSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchEngine");
                }
                else if ((string)message["action"] == "engine-left")
                {
                    int engineSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["selectedEngine"];
                    engineSelected--;

                    if (engineSelected < 0)
                    {
                        engineSelected = 2;
                    }
                    previewData["selectedEngine"] = engineSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchEngine");
                }

                if ((string)message["action"] == "skin-right")
                {
                    int skinSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["selectedColor"];

                    skinSelected++;

                    // The skin range comes from the number of tankMaterials on the prefab's
                    // VehicleConfiguration. With 5 materials, "skin-right" on 4 gives 0 and
                    // "skin-left" on 0 gives 4.
                    if (skinSelected >= assemblyController.assemblyVehiclePrefab.GetComponent<VehicleConfiguration>().tankMaterials.Length)
                    {
                        skinSelected = 0;
                    }

                    previewData["selectedColor"] = skinSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchSkin");
                }
                else if ((string)message["action"] == "skin-left")
                {
                    int skinSelected = (int)GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["selectedColor"];

                    skinSelected--;

                    if (skinSelected < 0)
                    {
                        skinSelected = assemblyController.assemblyVehiclePrefab.GetComponent<VehicleConfiguration>().tankMaterials.Length - 1;
                    }

                    previewData["selectedColor"] = skinSelected;

                    assemblyController.GetVehicleConfigForDeviceId(deviceId).AnimateChange("switchSkin");
                }

                // Runs for any action that got past the checks above, including one that matched
                // no branch, in which case unchanged data is written back. The model and UI are
                // then refreshed from the stored state, and the device is marked as changed.
                AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId, previewData));
                assemblyController.GetVehicleConfigForDeviceId(deviceId).ApplyVehicleData(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
                assemblyController.UpdateUIStats(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId), deviceId);

                if (!deviceIdsThatMadeChangesToVehicleData.Contains(deviceId))
                {
                    deviceIdsThatMadeChangesToVehicleData.Add(deviceId);
                }
            }

            else
            {
                Debug.LogWarning("not ready yet");
            }
        }

        if (message["preview-upgrade"] != null)
        {
            // Shows the payload's previewData on the model and stats without changing the stored
            // vehicle data.
            assemblyController.GetVehicleConfigForDeviceId(deviceId).ApplyVehicleData(message["preview-upgrade"]["previewData"]);
            assemblyController.UpdateUIStats(message["preview-upgrade"]["previewData"], deviceId);


            // Stores the whole payload as the device's currently-upgrading entry. The "upgrade"
            // handler later reads its "cost" and "previewData".
            AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateCurrentlyUpgradingData(AirConsole.instance.GetCustomDeviceState(0), deviceId, message["preview-upgrade"]));
            Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState(0));
        }

        if (message["cancel-upgrade"] != null)
        {
            // Redraws the model and stats from the stored vehicle data, discarding the preview.
            // The currently-upgrading entry is left as it is.
            assemblyController.GetVehicleConfigForDeviceId(deviceId).ApplyVehicleData(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
            assemblyController.UpdateUIStats(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId), deviceId);
        }

        if (message["revert"] != null)
        {
            Debug.LogWarning("revert to coins " + originalCoinCountPerDeviceId[deviceId] + ", data: " + originalDataPerDeviceId[deviceId]);

            // Each SetCustomDeviceState call reads the latest state back, so the coin update
            // builds on the vehicle-data update instead of overwriting it.
            AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId, originalDataPerDeviceId[deviceId]));
            AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateCoinData(AirConsole.instance.GetCustomDeviceState(0), deviceId, originalCoinCountPerDeviceId[deviceId]));
            assemblyController.GetVehicleConfigForDeviceId(deviceId).ApplyVehicleData(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
            assemblyController.UpdateUIStats(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId), deviceId);
        }

        if (message["upgrade"] != null)
        {
            // The cost is subtracted from the stored coins. For example, 120 coins and a cost of
            // 50 give 70.
            int newCoinCount = GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), deviceId) - (int)GameStateManager.GetCurrentlyUpgradingData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["cost"];
            Debug.Log("upgrade, new coin count: " + newCoinCount);
            AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateCoinData(AirConsole.instance.GetCustomDeviceState(0), deviceId, newCoinCount));
            Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState(0));

            // Commits the stored preview as the vehicle data. The model is not reapplied here, so
            // it keeps whatever was last shown.
            AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId, GameStateManager.GetCurrentlyUpgradingData(AirConsole.instance.GetCustomDeviceState(0), deviceId)["previewData"]));
            Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState(0));

            if (!deviceIdsThatMadeChangesToVehicleData.Contains(deviceId))
            {
                deviceIdsThatMadeChangesToVehicleData.Add(deviceId);
            }
        }
    }

    // when a new player has connected
    void OnConnect(int deviceId)
    {
        // A new device fills a free player slot if one exists. HandleVehicleData is not called
        // here, so the device gets no snapshot and no data push from this class.
        if (deviceIdsPerPlayer.Count < GlobalGameLogic.maxPlayers)
        {
            deviceIdsPerPlayer.Add(deviceId);
            Debug.Log("Device " + deviceId + " connected. Assigned player index " + (deviceIdsPerPlayer.IndexOf(deviceId)));
            assemblyController.PlayerJoined(deviceId);
        }
        else
        {
            // With all slots taken, the device waits as a spare until a player disconnects.
            AirConsoleInputIngame.DesignateAsSpareDevice(deviceId);
        }
    }

    // when a player leaves the game
    void OnDisconnect(int deviceId)
    {
        Debug.Log("Device " + deviceId + " disconnected");
        // A spare holds no slot: it only leaves the spare list and view, and nobody takes its place.
        if (GlobalGameLogic.spareDevices.Remove(deviceId))
        {
            AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(0), "sparePlayers", deviceId, "false"));
            return;
        }

        // A player leaving frees its slot, which is then given to the oldest spare. For example,
        // with spares [5, 9], device 5 becomes a player and 9 stays in the queue.
        assemblyController.DeviceLeft(deviceId);
        deviceIdsPerPlayer.Remove(deviceId);

        if (GlobalGameLogic.spareDevices.Count > 0)
        {
            deviceIdsPerPlayer.Add(GlobalGameLogic.spareDevices[0]);
            assemblyController.PlayerJoined(GlobalGameLogic.spareDevices[0]);

            // This goes straight to the coroutine rather than HandleVehicleData, so the promoted
            // device gets no revert snapshot.
            StartCoroutine(DelayDataHandling(GlobalGameLogic.spareDevices[0]));

            // remove them from the spare list, and from already in game data
            AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(0), "sparePlayers", GlobalGameLogic.spareDevices[0], "false"));
            // Clears the promoted device from the spare list only after its state flag has been
            // reset, because both steps read spareDevices[0].
            GlobalGameLogic.spareDevices.Remove(GlobalGameLogic.spareDevices[0]);
        }
    }

    /// <summary>
    /// Only logs state changes; nothing here reacts to them.
    /// </summary>
    void OnCustomDeviceStateChange(int from, JToken state)
    {
        Debug.Log("custom device update: " + state);
    }

    #endregion

    /// <summary>
    /// For each changed device, stores the vehicle data and coins found in the current state under
    /// its AirConsole UID. A reverted device is therefore saved with its reverted values. The list
    /// is not cleared afterwards.
    /// </summary>
    public void SaveAllChangedData()
    {
        foreach (int deviceId in deviceIdsThatMadeChangesToVehicleData)
        {
            AirConsole.instance.StorePersistentData("vehicleData", GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId), AirConsole.instance.GetUID(deviceId));
            AirConsole.instance.StorePersistentData("coins", GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), deviceId), AirConsole.instance.GetUID(deviceId));
            Debug.Log("Called StorePersistent for coin data: " + GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), deviceId));
            Debug.Log("Called StorePersistent for vehicle data: " + GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId));
        }
    }
    /// <summary>
    /// Empty handler; it is only subscribed in Awake and unsubscribed in OnDestroy.
    /// </summary>
    void OnAdShow()
    {

    }

    void OnAdComplete(bool adWasShown)
    {

    }

    /// <summary>
    /// A Fisher–Yates shuffle: slot i is swapped with a random slot in [i, Count), since Unity's
    /// integer Random.Range excludes its upper bound. The result is a permutation of 0 to 12, and
    /// handing-out restarts at its start.
    /// </summary>
    static void ShuffleColors()
    {
        randomlyAssignedColors = new List<int>(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 });

        for (int i = 0; i < randomlyAssignedColors.Count; i++)
        {
            int temp = randomlyAssignedColors[i];
            int randomIndex = UnityEngine.Random.Range(i, randomlyAssignedColors.Count);
            randomlyAssignedColors[i] = randomlyAssignedColors[randomIndex];
            randomlyAssignedColors[randomIndex] = temp;
        }

        indexInColorList = 0;
        colorRandomnessInitialized = true;
    }

    /// <summary>
    /// Fills only missing keys and leaves existing values as they are. A non-empty object is
    /// modified in place and returned, while a null or empty one is replaced by a new object. The
    /// defaults are part 0 selected, only part 0 unlocked, cannon level 0 and the other weapons at
    /// -1.
    /// </summary>
    public static JObject ValidateVehicleData(JObject data, int deviceID = -1)
    {
        JObject dataToValidate = data;
        if (dataToValidate == null || !dataToValidate.HasValues)
        {
            dataToValidate = new JObject();
        }

        Debug.Log("now validating vehicle data for device " + deviceID + ", data: " + dataToValidate + 
            "\n selected color is null: " + (dataToValidate["colorUnlocked"] == null) + ", is: " + dataToValidate["colorUnlocked"] +
            "\ncolor unlocked is null: " + (dataToValidate["selectedColor"] == null) + ", is: " + dataToValidate["selectedColor"]);

        // make sure all (new) variables are initialized
        if (dataToValidate["preferredWeapon"] == null)
        {
            dataToValidate.Add("preferredWeapon", 0);
        }

        if (dataToValidate["selectedArmor"] == null)
        {
            dataToValidate.Add("selectedArmor", 0);
        }

        if (dataToValidate["selectedEngine"] == null)
        {
            dataToValidate.Add("selectedEngine", 0);
        }

        if (dataToValidate["armorUnlocked"] == null)
        {
            bool[] armorUnlocked = { true, false, false };
            dataToValidate.Add("armorUnlocked", new JArray(armorUnlocked));
        }

        if (dataToValidate["engineUnlocked"] == null)
        {
            bool[] engineUnlocked = { true, false, false };
            dataToValidate.Add("engineUnlocked", new JArray(engineUnlocked));
        }

        JObject weaponLevelData;
        if (dataToValidate["weaponLevels"] == null)
        {
            weaponLevelData = new JObject();
        }
        else
        {
            // An existing weaponLevels object is reused, so only its missing levels are added and
            // its present ones are kept.
            weaponLevelData = (JObject)dataToValidate["weaponLevels"];
        }
        if (weaponLevelData["cannonLevel"] == null)
        {
            weaponLevelData.Add("cannonLevel", 0);
        }
        if (weaponLevelData["gatlingLevel"] == null)
        {
            weaponLevelData.Add("gatlingLevel", -1);
        }
        if (weaponLevelData["howitzerLevel"] == null)
        {
            weaponLevelData.Add("howitzerLevel", -1);
        }
        if (weaponLevelData["laserLevel"] == null)
        {
            weaponLevelData.Add("laserLevel", -1);
        }

        // This stays 0 unless colorUnlocked is missing. Data that has colorUnlocked but lacks
        // selectedColor therefore gets color 0.
        int colorSelected = 0;
        if (!colorRandomnessInitialized)
        {
            // only runs once to assign the first color seeds
            Debug.Log("colors weren't initialized yet, shuffling now");
            ShuffleColors();
        }

        // Takes the next color from the shared permutation and unlocks only that one. For example,
        // with the order [7, 2, …], the first new data unlocks and selects 7 and the next gets 2.
        // After 13 assignments the same order repeats, because it is shuffled only once.
        if (dataToValidate["colorUnlocked"] == null)
        {
            bool[] colorUnlocked = new bool[13];

            // assign a random color
            colorSelected = randomlyAssignedColors[indexInColorList]; 
            for (int i = 0; i < colorUnlocked.Length; i++)
            {
                if (i == colorSelected)
                {
                    colorUnlocked[i] = true;
                }
                else
                {
                    colorUnlocked[i] = false;
                }
            }

            indexInColorList++;
            if (indexInColorList >= randomlyAssignedColors.Count)
            {
                indexInColorList = 0;
            }

            dataToValidate.Add("colorUnlocked", new JArray(colorUnlocked));


        }
        if (dataToValidate["selectedColor"] == null)
        {
            dataToValidate.Add("selectedColor", colorSelected);
        }

        // Puts the completed weapon levels back under their key, whether the key was missing or
        // already present.
        if (dataToValidate["weaponLevels"] == null)
        {
            dataToValidate.Add("weaponLevels", weaponLevelData);
        }
        else
        {
            dataToValidate["weaponLevels"] = weaponLevelData;
        }

        return dataToValidate;
    }

    /// <summary>
    /// The null check lets teardown skip unsubscribing when the AirConsole instance no longer
    /// exists.
    /// </summary>
    private void OnDestroy()
    {
        if (AirConsole.instance != null)
        {
            AirConsole.instance.onReady -= OnReady;
            AirConsole.instance.onMessage -= OnMessage;
            AirConsole.instance.onConnect -= OnConnect;
            AirConsole.instance.onDisconnect -= OnDisconnect;
            AirConsole.instance.onAdShow -= OnAdShow;
            AirConsole.instance.onAdComplete -= OnAdComplete;
            AirConsole.instance.onCustomDeviceStateChange -= OnCustomDeviceStateChange;
        }
    }
}
