/*
 * Keeps the shared game state as a Json.NET object tree whose top-level sections (scene, mode,
 * vehicle, level, coin, upgrade, cooldown, health, joystick and player data) are mostly keyed by
 * device id as a string. Each updater passes the incoming state through CheckState, edits the
 * resulting object and returns it, and callers use the returned token as the new state. Getters
 * read the given token directly and fall back to an empty object, zero or a default when a device
 * has no entry. Level completion merges each device's results, and the coin helpers combine those
 * results across a list of devices.
 */
using Newtonsoft.Json.Linq;
using NDream.AirConsole;
using UnityEngine;

public class GameStateManager : MonoBehaviour
{
    /// <summary>
    /// Seeds every top-level section as an empty object so later lookups like gs["coins"][id] find
    /// a container.
    /// </summary>
    public static JToken InitializeGameState()
    {
        JToken state = new JObject {
            {"scene",new JObject() },
            {"mode",new JObject() },
            {"vehicleData",new JObject() },
            {"levelData",new JObject() },
            {"coins",new JObject() },
            {"currentlyUpgrading",new JObject() },
            {"cooldowns",new JObject() },
            {"playerhealth",new JObject() },
            {"joystickDistance",new JObject() },
            {"players",new JObject() }
        };

        return state;
    }

    /// <summary>
    /// Replaces the whole scene object with a fresh one from GetSceneSpecificData, so keys such as
    /// donePlayers or deadPlayers from the previous scene are dropped; the Add branch covers a
    /// state that has no scene section at all.
    /// </summary>
    public static JToken NewScene(JToken gameState, string sceneName)
    {
        JObject processedState = CheckState(gameState);
        if (processedState["scene"] != null)
        {
            processedState["scene"] = GetSceneSpecificData(sceneName);
        }
        else
        {
            processedState.Add("scene", GetSceneSpecificData(sceneName));
        }

        Debug.Log("GSM: New Scene " + processedState);
        return processedState;
    }

    /// <summary>
    /// Mode is stored as a plain string, replacing the empty object that InitializeGameState seeds.
    /// </summary>
    public static JToken SetMode(JToken oldGameState, string mode)
    {
        JObject processedState = CheckState(oldGameState);
        processedState["mode"] = mode;
        return processedState;
    }

    /// <summary>
    /// Every scene object carries its name under id; Assembly also gets upgradePrices from
    /// VehicleSettings and an empty donePlayers map, Ingame gets an empty deadPlayers map, and any
    /// other name yields only the id.
    /// </summary>
    public static JToken GetSceneSpecificData(string sceneName)
    {
        JObject data = new JObject();

        data.Add("id", sceneName);

        switch (data["id"].ToString())
        {
            case "Assembly":
                data.Add("upgradePrices",VehicleSettings.VehiclePrices());
                data.Add("donePlayers", new JObject());
                break;
            case "Ingame":
                data.Add("deadPlayers", new JObject());
                break;
            default:
                break;
        }

        return data;
    }

    /// <summary>
    /// Stored as the string given, overwriting the whole joystickDistance section rather than
    /// adding a per-device entry.
    /// </summary>
    public static JToken SetJoystickDistance(JToken oldGameState, string distance)
    {
        JObject processedState = CheckState(oldGameState);
        processedState["joystickDistance"] = distance;
        return processedState;
    }

    /// <summary>
    /// Writes players[deviceId][dataKey] = dataValue and creates the device's object first when it
    /// is missing; e.g. device 3 and key k on an empty players section gives players = {"3": {"k":
    /// dataValue}}.
    /// </summary>
    public static JToken UpdatePlayerData(JToken oldGameState, int deviceId, string dataKey, string dataValue)
    {
        JObject processedState = CheckState(oldGameState);

        if (processedState["players"][deviceId.ToString()] == null)
        {
            JObject players = JObject.FromObject(processedState["players"]);
            players.Add(deviceId.ToString(), new JObject());

            processedState["players"] = players;
        }

        if (processedState["players"][deviceId.ToString()][dataKey] == null)
        {
            JObject data = JObject.FromObject(processedState["players"][deviceId.ToString()]);
            data.Add(dataKey, dataValue);

            processedState["players"][deviceId.ToString()] = data;
        }
        else
        {
            processedState["players"][deviceId.ToString()][dataKey] = dataValue;
        }

        return processedState;
    }

    /// <summary>
    /// The per-device entry is replaced wholesale by vehicleDataUpdate, not merged, so the caller
    /// must pass the complete vehicle data; the empty placeholder added when the entry is missing
    /// is overwritten on the next step.
    /// </summary>
    public static JToken UpdateVehicleData(JToken oldGameState, int deviceId, JToken vehicleDataUpdate)
    {
        JObject gs = CheckState(oldGameState);
        if (gs["vehicleData"][deviceId.ToString()] == null)
        {
            JObject vehicleData = gs["vehicleData"] as JObject;
            vehicleData.Add(deviceId.ToString(), new JObject());
            gs["vehicleData"] = vehicleData;
        }

        gs["vehicleData"][deviceId.ToString()] = vehicleDataUpdate;
        Debug.Log("UpdateVehicleData returns gamestate: " + gs);
        return gs;
    }

    /// <summary>
    /// Reads without CheckState, so gameState must be non-null and contain vehicleData; a device
    /// with no entry gets the result of AirConsoleInputAssembly.ValidateVehicleData on an empty
    /// object with -1, and the state is not changed.
    /// </summary>
    public static JToken GetVehicleData(JToken gameState, int deviceId)
    {
        if (gameState["vehicleData"][deviceId.ToString()] == null)
        {
            Debug.Log("no vehicle data for device " + deviceId + " returning new");
            return AirConsoleInputAssembly.ValidateVehicleData(new JObject(), -1);
        }
        Debug.Log("get vehicle data for device " + deviceId + ", returning: " + gameState["vehicleData"][deviceId.ToString()]);
        return gameState["vehicleData"][deviceId.ToString()];
    }

    /// <summary>
    /// Checks only that an entry exists for the device, not what it holds; this tells stored data
    /// apart from the fallback that GetVehicleData would return.
    /// </summary>
    public static bool HasVehicleData(JToken gameState, int deviceId)
    {
        if(gameState["vehicleData"][deviceId.ToString()]==null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same replace-not-merge pattern as UpdateVehicleData, applied to the currentlyUpgrading
    /// section.
    /// </summary>
    public static JToken UpdateCurrentlyUpgradingData(JToken oldGameState, int deviceId, JToken currentlyUpgradingDataUpdate)
    {
        JObject gs = CheckState(oldGameState);
        if (gs["currentlyUpgrading"][deviceId.ToString()] == null)
        {
            JObject currentlyUpgrading = gs["currentlyUpgrading"] as JObject;
            currentlyUpgrading.Add(deviceId.ToString(), new JObject());
            gs["currentlyUpgrading"] = currentlyUpgrading;
        }

        gs["currentlyUpgrading"][deviceId.ToString()] = currentlyUpgradingDataUpdate;
        return gs;
    }

    /// <summary>
    /// Returns an empty object, not null, for a device without an entry and logs a warning; the
    /// state itself is left untouched.
    /// </summary>
    public static JToken GetCurrentlyUpgradingData(JToken gameState, int deviceId)
    {
        if (gameState["currentlyUpgrading"][deviceId.ToString()] == null)
        {
            Debug.LogWarning("no currentlyUpgrading data for device " + deviceId + " returning empty");
            return new JObject();
        }
        return gameState["currentlyUpgrading"][deviceId.ToString()];
    }

    /// <summary>
    /// A missing entry counts as zero coins; a present entry is cast to int, so it must hold a
    /// number, as UpdateCoinData writes.
    /// </summary>
    public static int GetCoinCount(JToken gameState, int deviceId)
    {
        if (gameState["coins"][deviceId.ToString()] == null)
        {
            Debug.LogWarning("no coin data for device " + deviceId + " returning empty");
            return 0;
        }
        return (int)gameState["coins"][deviceId.ToString()];
    }

    /// <summary>
    /// Ends with coins[deviceId] holding the integer count; the empty object added when the entry
    /// is missing is overwritten right after.
    /// </summary>
    public static JToken UpdateCoinData(JToken oldGameState, int deviceId, int newCoinCount)
    {
        JObject gs = CheckState(oldGameState);
        if (gs["coins"][deviceId.ToString()] == null)
        {
            Debug.Log("UpdateCoinData: no data yet for device " + deviceId);
            JObject coinData = gs["coins"] as JObject;
            coinData.Add(deviceId.ToString(), new JObject());
            gs["coins"] = coinData;
        }

        gs["coins"][deviceId.ToString()] = newCoinCount;
        return gs;
    }

    /// <summary>
    /// Stores the float cooldown per device in the cooldowns section, overwriting any earlier
    /// value.
    /// </summary>
    public static JToken SetCooldown(JToken oldGameState, int deviceId, float value)
    {
        JObject gs = CheckState(oldGameState);
        if (gs["cooldowns"][deviceId.ToString()] == null)
        {
            JObject cooldowns = gs["cooldowns"] as JObject;
            cooldowns.Add(deviceId.ToString(), new JObject());
            gs["cooldowns"] = cooldowns;
        }

        gs["cooldowns"][deviceId.ToString()] = value;
        return gs;
    }

    /// <summary>
    /// Sets scene[dataKey][deviceId] = dataValue and creates the scene sub-object first when
    /// needed, e.g. dataKey donePlayers and device 2 gives scene.donePlayers = {"2": dataValue};
    /// the scene section must already exist, as InitializeGameState or NewScene provides.
    /// </summary>
    public static JToken AddPlayerToSceneData(JToken oldGameState, int deviceId, string dataKey, string dataValue)
    {
        JObject processedState = CheckState(oldGameState);

        if (processedState["scene"][dataKey] == null)
        {
            JObject data = JObject.FromObject(processedState["scene"]);
            data.Add(dataKey, new JObject());
            processedState["scene"] = data;
        }

        // The sub-object is rebuilt and assigned back under scene[dataKey], so the device key ends
        // up there whether or not the sub-object was just created.
        JObject key = JObject.FromObject(processedState["scene"][dataKey]);
        if (key[deviceId.ToString()] == null)
        {
            key.Add(deviceId.ToString(), dataValue);
        }
        else
        {
            key[deviceId.ToString()] = dataValue;
        }
        processedState["scene"][dataKey] = key;

        return processedState;
    }

    /// <summary>
    /// Based on the given state the player is currently it checks whether the player is in this special state (i.e. dataKey = dead)
    /// return: true if player is currently in this state
    /// </summary>
    /// <param name="gameState"></param>
    /// <param name="dataKey"></param>
    /// <param name="deviceId"></param>
    /// <returns></returns>
    public static bool PlayerIsInSpecialState(JToken gameState, string dataKey, int deviceId)
    {
        // Reads a top-level section named dataKey, as written by SetSpecialViewForPlayer; a
        // missing section or a missing device entry means false.
        if (gameState[dataKey] != null)
        {
            if (gameState[dataKey][deviceId.ToString()] != null)
            {
                Debug.Log("PlayerIsInSpecialState: device " + deviceId + " is " + dataKey + ": " + gameState[dataKey][deviceId.ToString()]);
                bool isInSpecialState;
                // Values are stored as strings and parsed here; "true" in any letter case gives
                // true, and any text that is not a boolean gives false because TryParse leaves the
                // output false when it fails.
                bool.TryParse(gameState[dataKey][deviceId.ToString()].ToString(), out isInSpecialState);
                return isInSpecialState;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Writes gameState[dataKey][deviceId] = dataValue at the top level and adds the section if it
    /// does not exist yet; PlayerIsInSpecialState reads the same place, so a dataValue of "true" or
    /// "false" switches that check.
    /// </summary>
    public static JToken SetSpecialViewForPlayer(JToken oldGameState, string dataKey, int deviceId, string dataValue)
    {
        JObject processedState = CheckState(oldGameState);

        JObject key;
        if (processedState[dataKey] != null)
        {
            key = JObject.FromObject(processedState[dataKey]);
        }
        else
        {
            key = new JObject();
        }
        if (key[deviceId.ToString()] == null)
        {
            key.Add(deviceId.ToString(), dataValue);
        }
        else
        {
            key[deviceId.ToString()] = dataValue;
        }
        if (processedState[dataKey] != null)
        {
            processedState[dataKey] = key;
        }
        else
        {
            processedState.Add(dataKey, key);
        }

        Debug.Log("set a special view for " + dataKey + ". for player " + deviceId + " set value " + dataValue + ", new game state: " + processedState);
        return processedState;
    }

    /// <summary>
    /// Replaces the device's whole levelData entry with levelDataUpdate, whereas
    /// UpdateLevelDataOnCompletion merges a single level into it.
    /// </summary>
    public static JToken UpdateLevelDataOnPersLoaded(JToken oldGameState, int deviceId, JToken levelDataUpdate)
    {
        JObject gs = CheckState(oldGameState);
        if (gs["levelData"][deviceId.ToString()] == null)
        {
            JObject levelData = gs["levelData"] as JObject;
            levelData.Add(deviceId.ToString(), new JObject());
            gs["levelData"] = levelData;
        }

        gs["levelData"][deviceId.ToString()] = levelDataUpdate;
        return gs;
    }

    /// <summary>
    /// set the data for a given device and level
    /// </summary>
    /// <param name="oldGameState"></param>
    /// <param name="deviceId"></param>
    /// <param name="levelName"></param>
    /// <param name="levelDataUpdate">Dictionary containing level data with the following keys: "levelTime", "coinData", "completed"</param>
    /// <returns></returns>
    public static JToken UpdateLevelDataOnCompletion(JToken oldGameState, int deviceId, string levelName, JToken levelDataUpdate)
    {

        Debug.Log("UpdateLevelData for device " + deviceId + " with data update: " + levelDataUpdate);

        //the updated data has to be merged with the existing data: go down to the current level's data, make sure it contains the newest data and write it back up the way.
        JObject gs = CheckState(oldGameState);
        if (gs["levelData"][deviceId.ToString()] == null)
        {
            JObject levelData = gs["levelData"] as JObject;
            levelData.Add(deviceId.ToString(), new JObject());
            gs["levelData"] = levelData;
        }

        JObject updatedDataForThisPlayer = gs["levelData"][deviceId.ToString()] as JObject;
        // A level seen for the first time gets an empty object so the fields below can be added to
        // it.
        if (gs["levelData"][deviceId.ToString()][levelName] == null)
        {
            updatedDataForThisPlayer = gs["levelData"][deviceId.ToString()] as JObject;
            updatedDataForThisPlayer.Add(levelName, new JObject());
        }
        JObject updatedDataForThisLevelAndPlayer = gs["levelData"][deviceId.ToString()][levelName] as JObject;

        // levelDataUpdate must contain a boolean completed; a run that is not completed leaves
        // completed and bestTime as they were, so an earlier completion is never undone.
        if ((bool)levelDataUpdate["completed"] == true)
        {
            if (updatedDataForThisLevelAndPlayer["completed"] == null)
            {
                updatedDataForThisLevelAndPlayer.Add("completed", true);
            }
            else
            {
                updatedDataForThisLevelAndPlayer["completed"] = true;
            }

            // bestTime keeps the minimum: a stored 42.5 and a new levelTime of 40.1 gives 40.1,
            // while a new 45.0 leaves 42.5.
            if (updatedDataForThisLevelAndPlayer["bestTime"] == null)
            {
                updatedDataForThisLevelAndPlayer.Add("bestTime", levelDataUpdate["levelTime"]);
            }
            else
            {
                if ((float)levelDataUpdate["levelTime"] < (float)updatedDataForThisLevelAndPlayer["bestTime"])
                {
                    updatedDataForThisLevelAndPlayer["bestTime"] = levelDataUpdate["levelTime"];
                }
            }
        }

        // levelDataUpdate must carry coinData as a JSON array of booleans; after merging, this
        // array becomes the stored one.
        JArray newestCoinData = levelDataUpdate["coinData"] as JArray;

        Debug.Log("set updated coin data to " + levelDataUpdate["coinData"] + " new jArray: " + newestCoinData);

        if (updatedDataForThisLevelAndPlayer["coinData"] != null && updatedDataForThisLevelAndPlayer["coinData"].HasValues)
        {
            JArray existingCoinData = updatedDataForThisLevelAndPlayer["coinData"] as JArray;
            Debug.Log("comparing coin data sets. existing: " + existingCoinData);
            Debug.Log("comparing coin data sets. new: " + levelDataUpdate["coinData"]);
            // Coins are merged as a logical OR by index over the new array's length: existing
            // [true,false,false] and new [false,false,true] give [true,false,true]; existing
            // entries past the new array's length are not carried over.
            for (int i = 0; i < newestCoinData.Count; i++)
            {
                if (i < existingCoinData.Count && (bool)existingCoinData[i] == true)
                {
                    newestCoinData[i] = true;
                }
            }
        }

        if (updatedDataForThisLevelAndPlayer["coinData"] == null)
        {
            updatedDataForThisLevelAndPlayer.Add("coinData", newestCoinData);
        }
        else
        {
            updatedDataForThisLevelAndPlayer["coinData"] = newestCoinData;
        }

        Debug.Log("UpdateLevelData WIP, gamestate: " + gs + "\n updatedDataForThisLevelAndPlayer: " + updatedDataForThisLevelAndPlayer);

        // Writes the level object back into the player's map and that map back into levelData,
        // retracing the path taken down.
        updatedDataForThisPlayer[levelName] = updatedDataForThisLevelAndPlayer;

        Debug.Log("UpdateLevelData WIP, updatedDataForThisPlayer: " + updatedDataForThisPlayer);

        gs["levelData"][deviceId.ToString()] = updatedDataForThisPlayer;

        Debug.Log("Updated Level Data On Completion, returning game state: " + gs);

        return gs;
    }


    /// <summary>
    /// Returns, for each coin index, whether every listed device has collected it; the length comes
    /// from GlobalGameLogic.totalCoinsPerLevel, and an unknown level yields a single false entry.
    /// </summary>
    public static bool[] GetCoinArrayForLevel(JToken gameState, System.Collections.Generic.List<int> deviceIds, string levelName)
    {
        Debug.Log("retrieving coin data for level " + levelName + " with gamestate " + gameState);
        if (!GlobalGameLogic.totalCoinsPerLevel.ContainsKey(levelName))
        {
            Debug.LogWarning("don't know how many coins there are in " + levelName + ".");
            return new bool[1];
        }

        bool[] coinData = new bool[GlobalGameLogic.totalCoinsPerLevel[levelName]];
        // If any device lacks data for this level, no coin can have been found by all of them, so
        // the all-false array is returned early.
        for (int i = 0; i < deviceIds.Count; i++)
        {
            if (gameState["levelData"][deviceIds[i].ToString()] == null ||
                gameState["levelData"][deviceIds[i].ToString()][levelName] == null ||
                gameState["levelData"][deviceIds[i].ToString()][levelName]["coinData"] == null)
            {
                Debug.Log("Device " + deviceIds[i] + " has no (coin) data for level " + levelName + ", so no coin can have been found by every player. Returning all false");
                return coinData;
            }
        }

        // For each coin, the first device with false or a too-short array sets it false and stops;
        // e.g. with three coins and devices [true,false,true] and [true,true], the result is
        // [true,false,false]. An empty device list leaves every coin false because the inner loop
        // never runs.
        for (int coinNumber = 0; coinNumber < coinData.Length; coinNumber++)
        {
            for (int i = 0; i < deviceIds.Count; i++)
            {
                bool[] playersCoinData = gameState["levelData"][deviceIds[i].ToString()][levelName]["coinData"].ToObject<bool[]>();
                if (playersCoinData.Length <= coinNumber || playersCoinData[coinNumber] == false)
                {
                    Debug.Log("coin nr " + coinNumber + " is false (or empty) for a player (" + deviceIds[i] + "), setting to false and breaking loop");
                    coinData[coinNumber] = false;
                    break;
                }
                coinData[coinNumber] = true;
            }
        }

        string dbgString = string.Empty;
        for (int i = 0; i < coinData.Length; i++)
        {
            dbgString += coinData[i] + "\n";
        }

        Debug.Log("returning coin data array: " + dbgString);
        return coinData;
    }

    /// <summary>
    /// Counts the true entries from GetCoinArrayForLevel, so an unknown level or any device without
    /// data gives 0.
    /// </summary>
    public static int GetCoinsCollectedForLevel(JToken gameState, System.Collections.Generic.List<int> deviceIds, string levelName)
    {
        bool[] coinData = GetCoinArrayForLevel(gameState, deviceIds, levelName);
        int coinsCollected = 0;
        for (int coin = 0; coin < coinData.Length; coin++)
        {
            if (coinData[coin] == true)
            {
                coinsCollected++;
            }
        }
        return coinsCollected;
    }

    /// <summary>
    /// Stores each vehicle's hp divided by fullHP under its device id, adding new entries and
    /// overwriting existing ones; devices not in the list keep their previous value.
    /// </summary>
    public static JToken UpdatePlayerHealth(JToken oldGameState, System.Collections.Generic.List<Vehicle> players)
    {
        JObject gs = CheckState(oldGameState);
        for (int i = 0; i < players.Count; i++)
        {
            if (gs["playerhealth"][players[i].deviceId.ToString()] == null)
            {
                JObject playerHealthData = gs["playerhealth"] as JObject;
                playerHealthData.Add(players[i].deviceId.ToString(), players[i].hp / players[i].fullHP);
                gs["playerhealth"] = playerHealthData;
            }
            else
            {
                float healthPercentage = players[i].hp / players[i].fullHP;
                gs["playerhealth"][players[i].deviceId.ToString()] = healthPercentage;
            }
        }

        return gs;
    }

    /// <summary>
    /// Returns the device's map of level name to level object, or an empty object when there is
    /// none; LevelDataHandler iterates this map and persists it per device.
    /// </summary>
    public static JToken GetLevelData(JToken gameState, int deviceId)
    {
        if (gameState["levelData"][deviceId.ToString()] == null)
        {

            Debug.Log("no levelData for device " + deviceId + " returning empty");
            return new JObject();
        }
        return gameState["levelData"][deviceId.ToString()];
    }

    /// <summary>
    /// Sets one string key directly on the scene object, adding or overwriting it; per-device maps
    /// inside the scene go through AddPlayerToSceneData instead.
    /// </summary>
    public static JToken UpdateSceneData(JToken oldGameState, string dataKey, string dataValue)
    {
        JObject processedState = CheckState(oldGameState);

        if (processedState["scene"][dataKey] == null)
        {
            JObject data = JObject.FromObject(processedState["scene"]);
            data.Add(dataKey, dataValue);
            processedState["scene"] = data;
        }
        else
        {
            processedState["scene"][dataKey] = dataValue;
        }

        return processedState;
    }

    /// <summary>
    /// Every updater starts here: a null state is replaced by the seeded sections from
    /// InitializeGameState, and any other token is turned into a JObject with JObject.FromObject.
    /// </summary>
    private static JObject CheckState(JToken oldGameState)
    {
        JObject processedState;
        if (oldGameState != null)
        {
            processedState = JObject.FromObject(oldGameState);
        }
        else
        {
            processedState = JObject.FromObject(InitializeGameState());
        }

        return processedState;
    }
}
