/*
 * Keeps game state that lasts across scenes in static fields and in one persistent component. That
 * state covers PvP scores, vehicle data and nicknames by device id, plus the coin total for each
 * level. The instance getter finds or creates the component and marks it to survive scene loads,
 * and Awake removes duplicates and refills the coin table. SetUpABTesting picks a paywall variant
 * and a joystick distance, from remote settings or from a hash of the screen UID, guarded by a
 * static flag. SaveLevelData builds a JSON record of a finished level and passes it to
 * LevelDataHandler, and ReportLastPlayerDeath sends a recorded death cause to analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using System.Linq;

public class GlobalGameLogic : MonoBehaviour
{
    /// <summary>
    /// Backing field for the instance getter; it is filled lazily on first access.
    /// </summary>
    private static GlobalGameLogic _instance;
    public static int maxPlayers = 6;

	public static int activePaywallVersion;
    /// <summary>
    /// Holds 19 until LevelOverview.TriggerEntered overwrites it with the index of the chosen
    /// level.
    /// </summary>
    public static int latestLevelIndexLoaded = 19;
	public static float activeJoystickDistance;
  	/// <summary>
  	/// Empty means there is nothing to report; ReportLastPlayerDeath sends the cause and resets it
  	/// to empty.
  	/// </summary>
  	public static string latestCauseOfPlayerDeath = string.Empty;

	/// <summary>
	/// These static collections are keyed by AirConsole device id and outlive scene loads;
	/// PvPEndController reads them to build the end screen.
	/// </summary>
	public static Dictionary<int, int> pvpScoreByDeviceId = new Dictionary<int, int>();
	public static Dictionary<int, JToken> pvpTempVehicleDataByDeviceId = new Dictionary<int, JToken>();
	public static Dictionary<string, int> totalCoinsPerLevel = new Dictionary<string, int>();
	public static Dictionary<int, string> nicknamesByDeviceId = new Dictionary<int, string>();
	public static List<int> spareDevices = new List<int>();

    private static JToken vehicleStats;
    public static bool abTestingHasBeenSetUp;
    public static bool abTestLoggingEnabled;
	public static bool loggedFirstLevelStartInSession;
	public static pvpGameMode modeLastPlayed;

    public string latestLevelName;
    public int coinsPickedUpInLatestLevel;
    public float latestLevelTime;

	public static GlobalGameLogic instance
    {
        get
        {
            // Lazy lookup: the getter reuses a component already in the scene, or else creates a
            // new GameObject carrying one, and then marks it DontDestroyOnLoad so it survives
            // scene changes.
            if (_instance == null)
            {
                _instance = FindObjectOfType<GlobalGameLogic>();
                if (_instance == null)
                {
                    GameObject go = new GameObject(nameof(GlobalGameLogic), typeof(GlobalGameLogic));
                    _instance = go.GetComponent<GlobalGameLogic>();
                }
				DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    // All the vehicle stats in a JToken:
    public static JToken GetVehicleStats()
    {
        // cache the vehicle stats
        if(vehicleStats != null && vehicleStats.HasValues)
        {
            return vehicleStats;
        }
        vehicleStats = VehicleSettings.VehicleStats();

        return vehicleStats;
    }

    void Awake()
    {
        // keeps the played persistent across levels
        if (instance != this) // when switching back to menu after a first run where this already exists
        {
            // Destroy takes effect at the end of the frame, so the rest of Awake still runs on the
            // duplicate.
            Destroy(gameObject);
        }        
        
        Debug.Log("GGL Awake. PDH Instance: " + PersistentDataHandler.instance.name);
        
		// The table is static and Add throws on a duplicate key, so it has to be cleared before it
		// is refilled on every Awake.
		totalCoinsPerLevel.Clear();
		totalCoinsPerLevel.Add("_TestLevel", 1);
		totalCoinsPerLevel.Add("001 Baby Steps", 3);
		totalCoinsPerLevel.Add("002 Timing it Right", 6);
		totalCoinsPerLevel.Add("003 Under Fire", 5);
		totalCoinsPerLevel.Add("004 Lift and Lasers", 6);
		totalCoinsPerLevel.Add("005 Upwards to Battle", 8);
		totalCoinsPerLevel.Add("006 Lasers Everywhere!", 6);
		totalCoinsPerLevel.Add("007 Traversal", 3);
		totalCoinsPerLevel.Add("008 A Case of Stairs", 6);
		totalCoinsPerLevel.Add("009 Rooms with a View", 6);
		totalCoinsPerLevel.Add("010 Into the Fray", 6);
		totalCoinsPerLevel.Add("011 Just in Time", 6);
		totalCoinsPerLevel.Add("012 Rust and Ruins", 7);
		totalCoinsPerLevel.Add("013 Wheee", 5);
		totalCoinsPerLevel.Add("014 The Big Lifts", 7);
		totalCoinsPerLevel.Add("015 A Matter of Time", 5);
		totalCoinsPerLevel.Add("016 From Dust Til Dawn", 9);
		totalCoinsPerLevel.Add("017 Now We Fight", 6);
    }

	/// <summary>A hash of the string's characters that is the same in every run.</summary>
	static int StableHash(string s)
	{
		// Multiplies by 31 and adds each character code, with int overflow wrapping around; for
		// "ab" this gives 97, then 97*31+98 = 3105.
		int hash = 0;
		foreach (char c in s) hash = hash * 31 + c;
		return hash;
	}

	public static void SetUpABTesting()
	{
		if (!abTestingHasBeenSetUp)
		{
			// a/b test paywall position
			int paywallRemoteInt = RemoteSettings.GetInt("payWallPosition", -1);
			Debug.LogWarning("paywall version, remote int: " + paywallRemoteInt);
			if (paywallRemoteInt >= 0)
			{
				activePaywallVersion = paywallRemoteInt;
			}
			else
			{
				string uid = AirConsole.instance.GetUID(-1);
				int hash = StableHash(uid);
				// Scales the hash into roughly 0 to 1, and the chain below maps it to five buckets
				// of width 0.2. A hash of 3105 gives about 0.0000014, which selects version 0.
				float abVal = Mathf.Abs(hash) / 2147483647f;

				if (abVal < 0.2f)
				{
					activePaywallVersion = 0;
				}
				else if (abVal < 0.4f)
				{
					activePaywallVersion = 1;
				}
				else if (abVal < 0.6f)
				{
					activePaywallVersion = 2;
				}
				else if (abVal < 0.8f)
				{
					activePaywallVersion = 3;
				}
				else
				{
					activePaywallVersion = 4;
				}
				Debug.LogWarning("Paywall version: " + activePaywallVersion + ", screen uid: " + uid + ", hashed UID: " + hash + ", abVal: " + abVal);
			}

			// a/b test joystick
			float remoteJoyVal = RemoteSettings.GetFloat("joystickDistance", -1f);
			Debug.LogWarning("remoteJoystickVal: " + remoteJoyVal);
			if (remoteJoyVal >= 0)
			{
				activeJoystickDistance = remoteJoyVal;
			}
			else
			{
				// Appending "Joystick" hashes a different string, so the joystick group is drawn
				// separately from the paywall group.
				string uid = AirConsole.instance.GetUID(-1) + "Joystick";
				int hash = StableHash(uid);
				float abVal = Mathf.Abs(hash) / 2147483647f;

				if (abVal < 0.5f)
				{
					activeJoystickDistance = 0.5f;
				}
				else
				{
					activeJoystickDistance = 1f;
				}
				Debug.LogWarning("activeJoystickDistance: " + activeJoystickDistance + ", screen uid: " + uid + ", hashed UID: " + hash + ", abVal: " + abVal);
			}

			// Writes the chosen distance, as a string, into the AirConsole custom device state so
			// that the controllers can read it.
			AirConsole.instance.SetCustomDeviceState(GameStateManager.SetJoystickDistance(AirConsole.instance.GetCustomDeviceState(), activeJoystickDistance.ToString()));
						
			GameLogic.LogABTestSetup();

			// The flag is set only after everything else has run; later calls then do nothing for
			// the rest of the process.
			abTestingHasBeenSetUp = true;
		}
	}

    public void SaveLevelData(Dictionary<Coin, bool> newCoinsCollected, float newLevelTime, int levelIndex, string levelName, GameLogic gl)
    {
        latestLevelName = levelName;
        latestLevelTime = newLevelTime;
        // The counter is reset here and then rebuilt from the coin dictionary, so it reflects only
        // the latest level.
        coinsPickedUpInLatestLevel = 0;
    
        JObject onlineData = new JObject();
        // Save stuff here:
        onlineData.Add("levelTime", newLevelTime);
        onlineData.Add("completed", true);

        // Include the index and name of the level.
        onlineData.Add("levelName", levelName);

        onlineData.Add("levelIndex", levelIndex);

        // Prepare the coin data.
        List<bool> coinData = new List<bool>();
        foreach (KeyValuePair<Coin, bool> coin in newCoinsCollected)
        {
            if (coin.Value)
            {
                coinsPickedUpInLatestLevel++;
            }
            // Each coin's collected flag is stored in the dictionary's enumeration order, one bool
            // for each coin whether or not it was picked up.
            coinData.Add(coin.Value);
        }
        JArray jCoinData = new JArray(coinData.ToArray());
        onlineData.Add("coinData", jCoinData);

		Debug.Log("GGL: saved level data: \n" + onlineData + "\n Coins #: " + coinsPickedUpInLatestLevel + "\nnewLevelTime: " + newLevelTime + ", levelIndex: " + levelIndex + "\nlevelName: " + levelName);
        // update the level data
        LevelDataHandler.instance.LevelCompleted(gl, levelName, onlineData);
	}

	public void ReportLastPlayerDeath()
	{
		// Reports only when a cause was recorded, then clears it so the same death is not sent
		// twice.
		if (latestCauseOfPlayerDeath != string.Empty)
		{
			Debug.LogWarning("_______Analytics Call: last_player_death_continue by " + latestCauseOfPlayerDeath);
			Analytics.CustomEvent("last_player_death_continue", new Dictionary<string, object>
			{
				{ "cause", latestCauseOfPlayerDeath}
			});
			
			latestCauseOfPlayerDeath = string.Empty;
		}
	}

	void OnDestroy()
	{
		Debug.LogWarning("GGL DESTROY");
	}
}
