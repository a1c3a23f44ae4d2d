using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using NDream.AirConsole;

/// <summary>
/// Loads, repairs and applies each connected player's stored vehicle data, coins and level data,
/// and keeps re-requesting for any uid whose data has not arrived yet.
/// </summary>
public class PersistentDataHandler : MonoBehaviour {

    private static PersistentDataHandler _instance;

    /// <summary>
    /// Uids still waiting for persistent data. Init replaces the whole list, OnConnect appends to
    /// it, and OnPersistentDataLoaded removes every uid it has handled.
    /// </summary>
    private List<string> uidsMissingPersData = new List<string>();
    // True while a retry chain runs, so a response does not start a second one.
    private bool checkingForMissingData;

    public static PersistentDataHandler instance {
        get { 
            // If _instance hasn't been set yet, we grab it from the scene!
            // This will only happen the first time this reference is used.
            if(_instance == null)
            {
                // A handler found in the scene takes precedence. A new GameObject is created only
                // when none exists, and both survive scene loads.
                _instance = GameObject.FindObjectOfType<PersistentDataHandler>();

                if(_instance == null) {
                    _instance = new GameObject("PersistentDataHandler").AddComponent<PersistentDataHandler>();
                }

                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance; 
        }
    }

    // Use this for initialization
    void Awake () {
        //#accounts
        AirConsole.instance.onReady += OnReady;
        AirConsole.instance.onConnect += OnConnect;
        AirConsole.instance.onPersistentDataLoaded += OnPersistentDataLoaded;
        AirConsole.instance.onPersistentDataStored += OnPersistentDataStored;
    }

    /// <summary>
    /// When we are connected to AirConsole
    /// </summary>
    /// <param name="code">Code.</param>
    void OnReady(string code)
    {
        Init();
    }

    /// <summary>
    /// This re-requests data for every connected controller, so it also resets the missing list to
    /// the current devices.
    /// </summary>
    public void GetAllPersistentDataAgain()
    {
        Init();
    }
    
    /// <summary>
    /// We got Application data from AirConsole
    /// </summary>
    void Init() {
        Debug.Log("getting persistent data");
        List<string> uids = new List<string>();
        List<int> devices = new List<int>();
        devices = AirConsole.instance.GetControllerDeviceIds();
        for(int i = 0; i < devices.Count; i++)
        {
            uids.Add(AirConsole.instance.GetUID(devices[i]));
        }
        // The missing list is replaced rather than merged, so uids from devices that have since
        // disconnected stop being retried.
        uidsMissingPersData = uids;
        AirConsole.instance.RequestPersistentData(uids);
    }

    void OnConnect(int deviceId)
    {
        Debug.Log("PDH: Device " + deviceId + " connected.");
        string uid = AirConsole.instance.GetUID(deviceId);
        uidsMissingPersData.Add(uid);
        // This re-requests the whole pending list, not just the new uid, so earlier players who
        // are still missing data ride along.
        AirConsole.instance.RequestPersistentData(uidsMissingPersData);
    }

    void OnPersistentDataLoaded(JToken data)
    {
        Debug.Log("PDH: received persistent data: " + data);
        // An empty response skips all processing, but the retry coroutine below still runs.
        if (data.HasValues)
        {
            List<string> uids = new List<string>();
            List<int> devices = new List<int>();
            // Device ids are read again here rather than reused from the request, so uids[i] and
            // devices[i] always refer to the same controller at the moment the data arrives.
            devices = AirConsole.instance.GetControllerDeviceIds();
            for (int i = 0; i < devices.Count; i++)
            {
                uids.Add(AirConsole.instance.GetUID(devices[i]));
            }

            for (int i = 0; i < uids.Count; i++)
            {
                // A uid absent from the response keeps its in-memory defaults and stays in the
                // missing list below.
                if (data[uids[i]] != null)
                {
                    //if we receive null, it means that we have no prior data - we want to leave the state like it is then (since we set it up with default values in GSM.HandleStartingVehicleForDevice()
                    if(data[uids[i]]["vehicleData"] == null)
                    {
                        // For a player with no stored vehicle, the current in-game vehicle is
                        // stored as their first save, then written back into the device state.
                        data[uids[i]]["vehicleData"] = GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(0), devices[i]);
                        Debug.LogWarning("no data yet for device " + devices[i] + ", storing new one");
                        AirConsole.instance.StorePersistentData("vehicleData", data[uids[i]]["vehicleData"], uids[i]);
                        AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(0), devices[i], data[uids[i]]["vehicleData"]));
                    }
                    else
                    {
                        //we can not be sure that the stored vehicle data has the same format as the default vehicleData (after updates...)
                        //so remove entries that are unused now, and add default fields that are not saved locally now
                        JObject fixedData = AirConsoleInputAssembly.ValidateVehicleData(data[uids[i]]["vehicleData"] as JObject, devices[i]);
                        // Each Set call reads state 0 fresh, so the vehicle, coin and level
                        // updates build on one another instead of overwriting each other.
                        AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(0), devices[i], fixedData));
                    }

                    //now the same for coins
                    int coins = 0;
                    if(data[uids[i]]["coins"] != null)
                    {
                        // When no coins are stored, the value is 0, which resets any coin count
                        // held in the device state.
                        coins = (int)data[uids[i]]["coins"];
                    }
                    AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateCoinData(AirConsole.instance.GetCustomDeviceState(0), devices[i], coins));

                    //storedLevelStates = "levelData": {levelBestTimes: Array(7), levelFinReached: Array(7), levelUnlocks: Array(7)}, 
                    //we need similar behaviour for the level data as we need for the vehicle data, the format changes with updates, so if that is the case we want to adjust the stored data
                    JObject levelData = LevelDataHandler.ValidateLevelData(data[uids[i]]["levelData"] as JObject);
                    //we need to update the game state so we can handle this too and 'unlock it'
                    AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateLevelDataOnPersLoaded(AirConsole.instance.GetCustomDeviceState(0), devices[i], levelData));
                }

                //once the response holds this uid, its persistent data is loaded and we will not need to ask for it later again
                if (data[uids[i]] != null && uidsMissingPersData.Contains(uids[i])) 
                { 
                    // A uid is retried while it stays absent from every response that has values.
                    uidsMissingPersData.Remove(uids[i]) ;
                }
            }

            //level data needs to be loaded before cosmetics, so they can be updated if there's supposed to be something new unlocked due to a level being completed in the online version we just loaded
            LevelDataHandler.instance.HandleLevelData();

            // Only the assembly scene needs its vehicle display refreshed, because it shows the
            // loaded setup directly.
            if (SceneManager.GetActiveScene().name == "VehicleAssembly")
            {
                AirConsoleInputAssembly airConsoleInputAssembly = GameObject.FindObjectOfType<AirConsoleInputAssembly>();
                if(airConsoleInputAssembly != null)
                {
                    foreach (int device in devices)
                    {
                        airConsoleInputAssembly.HandleVehicleData(device);
                    }
                }
                else
                {
                    Debug.LogWarning("VA scene, but couldn't find AirConsoleInputAssembly");
                }
            }
        }
        else
        {
            Debug.Log("got empty data");
        }

        //check if all devices have data now
        if (!checkingForMissingData) StartCoroutine(CheckForMissingPersistentData());
    }

    /// <summary>
    /// This re-requests every 3 seconds while any uid is pending. OnPersistentDataLoaded starts a
    /// chain only when none runs, so one loop runs at a time.
    /// </summary>
    private IEnumerator CheckForMissingPersistentData()
    {
        checkingForMissingData = uidsMissingPersData.Count > 0;
        if(checkingForMissingData)
        {
            AirConsole.instance.RequestPersistentData(uidsMissingPersData);
            yield return new WaitForSeconds(3);
            StartCoroutine(CheckForMissingPersistentData());
        }
    }

    void OnPersistentDataStored(string uid)
    {
        Debug.Log("stored persistent data for uid: " + uid);
    }

    /// <summary>
    /// Unsubscribing prevents callbacks from reaching a destroyed handler. The null check covers
    /// AirConsole being torn down first.
    /// </summary>
    void OnDestroy()
    {
        if(AirConsole.instance != null)
        {
            AirConsole.instance.onReady -= OnReady;
            AirConsole.instance.onConnect -= OnConnect;
            AirConsole.instance.onPersistentDataLoaded -= OnPersistentDataLoaded;
            AirConsole.instance.onPersistentDataStored -= OnPersistentDataStored;
        }
    }

}
