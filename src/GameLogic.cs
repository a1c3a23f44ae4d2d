/*
 * Runs one level scene. On wake it checks for a PvP component, takes spawn transforms from the
 * arena, the start tile or the overview map, resets time scale and restores coin visibility from
 * the AirConsole device state. PlayerJoined waits for spawning to be initialized and for vehicle
 * data, then places a vehicle at the next spawn slot and registers it in the vehicle list, the
 * device-id map and the living list. DespawnPlayer and PlayerDied take vehicles back out of these
 * collections. Update runs the on-screen timer and pushes changed player health to device state no
 * more than once per interval. LevelOver and GameOver stop input, refill hp, write health back and
 * hand off to the next screen, while static helpers send analytics events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NDream.AirConsole;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Greyman;

/// <summary>
/// Most public collections here are shared with other components, which read and fill them
/// directly.
/// </summary>
public class GameLogic : MonoBehaviour {

	public AirConsoleInputIngame inputHandler;
	public MainCamera mainCam;
	private Camera cam;
	public DropShipController dropShipController;
	public MusicController music;
	public SFXController sfx;
	[HideInInspector] public ActiveCanvas activeCanvas;
	public bool allowInput;

	public GameObject playerPrefab;
	/// <summary>
	/// Every spawned vehicle in join order. Update sums hp over it, PlayerJoined scans it for a
	/// free playerIndex, and the end-of-level paths refill hp from it.
	/// </summary>
	public List<Vehicle> playerVehicles = new List<Vehicle>();
	/// <summary>
	/// A rejoining device overwrites its old entry, and DespawnPlayer uses this map to find the
	/// vehicle whose objects it destroys and removes.
	/// </summary>
	public Dictionary<int, Vehicle> playerVehiclesByDeviceId = new Dictionary<int, Vehicle>();
	public List<Vehicle> deadPlayers = new List<Vehicle>();
	/// <summary>
	/// PlayerDied moves a vehicle from this list to deadPlayers. Outside PvP, the game ends when
	/// this list becomes empty.
	/// </summary>
	public List<Vehicle> notDeadPlayers = new List<Vehicle>();
	public Color[] playerColors;

	public LevelElementStart startTile;
	private Vehicle newPlayerVehicle;
	public Transform[] playerSpawnPositions;
	/// <summary>
	/// The next slot in playerSpawnPositions. It wraps to 0 after the last slot, so with four
	/// positions the fifth player reuses the first.
	/// </summary>
	private int spawnPosIndex;
	/// <summary>
	/// Awake sets this only outside LevelOverview. PlayerJoined and SpawnPlayersByShip keep polling
	/// until it is true.
	/// </summary>
	public bool playerSpawningInitialized;
	public LevelBuilder lb;

	//timer
	private static float levelTime;
	/// <summary>
	/// The Time.time recorded by StartLevelTimer. Update measures the static levelTime from it.
	/// </summary>
	private float startTime;
	private int levelIndex;
	private string currentLevelName;

	//enemy aggro (for music)
	public List<Enemy> aggroEnemies = new List<Enemy>();
	/// <summary>
	/// Each tower counts 2.5 times as much as an enemy in UpdatedEnemyAggro.
	/// </summary>
	public List<Tower> aggroTowers = new List<Tower>();

	//coins
	public Dictionary<Coin, bool> foundCoinsInLevel = new Dictionary<Coin, bool>();
	/// <summary>
	/// Counts coins found in saved state plus coins collected in this session. It is shown as
	/// found/total.
	/// </summary>
	private int nrOfCoinsFound;

	public Greyman.OffScreenIndicator offScreenInd;
	/// <summary>
	/// Set only when Awake subscribed to onReady, so OnDestroy unsubscribes only in that case.
	/// </summary>
	private bool registeredOnReady;
	private TimeSpan currentTimeSpan;
	private bool timerCounting;

	public bool gameOver;

	public Canvas indicatorCanvas;
	/// <summary>
	/// Together with the next three fields, this limits health pushes to device state in Update.
	/// </summary>
	private float timeOfLastHealthUpdate;
	private float healthUpdateInterval = 1.5f;
	private float sumOfPlayerHealthAtLastUpdate;
	private float sumOfPlayerHealthNow;

	/// <summary>
	/// Holds names toggled by UpdatePlayerLeftText. Pause reads them to build its label and clears
	/// them on an unpause caused by a player leaving.
	/// </summary>
	public List<string> waitingForThesePlayersToRejoin = new List<string>();
	public PvPLogic pvpLogic;
	public bool isPvPArena;

	/// <summary>
	/// The damage multiplier passed to Vehicle.Initialize: 1.5 in PvP arenas and 0.5 elsewhere. The
	/// self value is only readable through the property.
	/// </summary>
	private float friendlyFireMultiplierPvP = 1.5f;
	private float friendlyFireMultiplierRegular = 0.5f;
	private float _friendlyFireMultiplierPvPSelf = 0.75f;
	public float friendlyFireMultiplierPvPSelf {
		get { return _friendlyFireMultiplierPvPSelf; }
	}

	/// <summary>
	/// Everything below depends on scene objects found by type or tag, so each lookup expects
	/// exactly that object to be present in the scene.
	/// </summary>
	private void Awake() {
		pvpLogic = GetComponent<PvPLogic>();
		if (pvpLogic != null) {
			isPvPArena = true;
			pvpLogic.gl = this;
		} else {
			isPvPArena = false;
		}

		// The build index is later passed to SaveLevelData, and the name selects which branches
		// run here and in PlayerJoined.
		levelIndex = SceneManager.GetActiveScene().buildIndex;
		currentLevelName = SceneManager.GetActiveScene().name;

		if (isPvPArena) {
			playerSpawnPositions = FindObjectOfType<StartPositionParent>().spawnPositions;
			// PvP arenas randomize their spawn order once, so the join order does not fix who
			// starts where.
			ShuffleSpawnTransforms();
		} else if (currentLevelName != "LevelOverview") {
			startTile = GameObject.FindWithTag("StartTile").GetComponent<LevelElementStart>();
			playerSpawnPositions = startTile.playerSpawnPositions;
		} else {
			// On the overview map, the spawn set follows the level that was loaded most recently.
			playerSpawnPositions = FindObjectOfType<LevelOverview>().startPositionsByLevel[GlobalGameLogic.latestLevelIndexLoaded].spawnPositions;
		}
		lb = FindObjectOfType<LevelBuilder>();
		dropShipController = GetComponent<DropShipController>();
		offScreenInd = GetComponent<OffScreenIndicator>();
		activeCanvas = FindObjectOfType<ActiveCanvas>();
		indicatorCanvas = GameObject.FindGameObjectWithTag("IndicatorCanvas").GetComponent<Canvas>();
		offScreenInd.canvas = indicatorCanvas.gameObject;

		// With fromAwake, timeScale returns to 1 and the pause canvas hides, but allowInput stays
		// as it is, so input stays off until StartLevelTimer runs.
		Pause(false, false, true);
		activeCanvas.HideGameOverCanvas();

		if (activeCanvas.GetComponent<Canvas>().worldCamera == null) Debug.LogWarning("DID NOT FIND MAIN CAM, THIS'LL BE TERRIBLE FOR PERFORMANCE");

		GetComponent<OffScreenIndicator>().Init();
		GetComponent<OffScreenIndicatorManager>().Init();
		GetComponent<OffScreenIndicatorManagerCanvas>().Initialize();


		// Coins are restored immediately if the plugin is ready; otherwise OnReady restores them
		// later. LevelOverview skips coins and spawning initialization entirely.
		if (currentLevelName != "LevelOverview") {
			if (AirConsole.instance.IsAirConsoleUnityPluginReady()) {
				if (GlobalGameLogic.totalCoinsPerLevel.ContainsKey(currentLevelName)) {
					ShowAndHideCoins(GameStateManager.GetCoinArrayForLevel(AirConsole.instance.GetCustomDeviceState(0), AirConsole.instance.GetControllerDeviceIds(), currentLevelName));
				} else {
					Debug.LogWarning("no coins in GGL for " + currentLevelName);
				}
			} else {
				AirConsole.instance.onReady += OnReady;
				registeredOnReady = true;
			}

			//spawn all players that are in the game
			playerSpawningInitialized = true;
		}
		// The indicator canvas stays hidden until StartLevelTimer enables it.
		indicatorCanvas.enabled = false;
		Debug.Log("GL awake, got GGL: " + GlobalGameLogic.instance.name + ", got PDH: " + PersistentDataHandler.instance.name + ", LDH: " + LevelDataHandler.instance.name);
	}

	/// <summary>
	/// data[i] belongs to lb.allCoinsInLevel[i], so data needs at least that many entries. Each
	/// coin is added with false, so only coins collected in this session turn true for
	/// SaveLevelData. Coins found earlier are hidden and counted instead. Because Add throws on an
	/// existing key, this may run only once per scene. For example, data {true,false,true} hides
	/// two coins and shows "2/3".
	/// </summary>
	public void ShowAndHideCoins(bool[] data) {
		//show collected coins and put into found dictionary (with "already found")

		string dataLog = string.Empty;
		for (int i = 0; i < data.Length; i++) {
			dataLog += data[i] + "\n";
		}
		Debug.Log("ShowAndHideCoins from bool[]: \n " + dataLog);

		// A mismatch is only logged, and the loop still runs over lb's own coin count.
		if (lb.allCoinsInLevel.Length != GlobalGameLogic.totalCoinsPerLevel[currentLevelName]) {
			Debug.LogError("lb has coin count " + lb.allCoinsInLevel.Length + " for level " + currentLevelName + ", GGL has " + GlobalGameLogic.totalCoinsPerLevel[currentLevelName] + ". Please check if GGL Awake needs to be updated");
		}

		for (int i = 0; i < lb.allCoinsInLevel.Length; i++) {
			foundCoinsInLevel.Add(lb.allCoinsInLevel[i], false);
			if (data[i]) {
				nrOfCoinsFound++;
				lb.allCoinsInLevel[i].gameObject.SetActive(false);
				lb.allCoinsInLevel[i].alreadyPickedUpByAllPlayers = true;
			}
		}
		activeCanvas.coinCount.text = nrOfCoinsFound + "/" + foundCoinsInLevel.Count;
	}

	private void OnReady(string code) {
		if (GlobalGameLogic.totalCoinsPerLevel.ContainsKey(SceneManager.GetActiveScene().name)) {
			ShowAndHideCoins(GameStateManager.GetCoinArrayForLevel(AirConsole.instance.GetCustomDeviceState(0), AirConsole.instance.GetControllerDeviceIds(), currentLevelName));
		} else {
			Debug.LogWarning("this level has no coin count assigned on GGL");
		}
	}

	/// <summary>
	/// This is the point where gameplay begins: the timer, the indicators and input are all
	/// switched on together.
	/// </summary>
	public void StartLevelTimer() {
		indicatorCanvas.enabled = true;
		startTime = Time.time;
		timerCounting = true;
		allowInput = true;

		if (SceneManager.GetActiveScene().name != "LevelOverview") {
			Debug.LogWarning("_______Analytics Call: start level " + SceneManager.GetActiveScene().name);
			Analytics.CustomEvent("startLevel", new Dictionary<string,object>() {
			  {"name", SceneManager.GetActiveScene().name },
			  {"players", playerVehicles.Count}
			});
		}
	}

	private void Update() {
		if (timerCounting) {
			levelTime = Time.time - startTime;
			currentTimeSpan = TimeSpan.FromSeconds(levelTime);
			// Minutes, seconds and hundredths. For example, 75.237 s gives 1, 15 and 237/10 = 23,
			// shown as "01:15:23". TimeSpan.Minutes only runs from 0 to 59, so the display
			// restarts after an hour.
			activeCanvas.timer.text = string.Format("{0:00}" + ":" + "{1:00}" + ":" + "{2:00}", currentTimeSpan.Minutes, currentTimeSpan.Seconds, currentTimeSpan.Milliseconds / 10);
		}

		if (!gameOver && allowInput) {
			//update device Data with new health if necessary
			sumOfPlayerHealthNow = 0;
			for (int i = 0; i < playerVehicles.Count; i++) {
				sumOfPlayerHealthNow += playerVehicles[i].hp;
			}
			// Both conditions must hold. If hp changes 0.5 s after the last push, the push waits
			// until more than 1.5 s have passed, and it happens only if the sum still differs
			// then.
			if (sumOfPlayerHealthNow != sumOfPlayerHealthAtLastUpdate && Time.time - timeOfLastHealthUpdate > healthUpdateInterval) {
				AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdatePlayerHealth(AirConsole.instance.GetCustomDeviceState(0), playerVehicles));
				timeOfLastHealthUpdate = Time.time;
				sumOfPlayerHealthAtLastUpdate = sumOfPlayerHealthNow;
			}
		}
	}

	/// <summary>
	/// A count of 0 leaves the elements unchanged, and null entries in the list are skipped.
	/// </summary>
	public void AdjustLevelForPlayerNumber(int count) {
		if (lb == null) lb = FindObjectOfType<LevelBuilder>();
		if (lb == null) {
			Debug.LogWarning("GL: not adjusting bc lb = null");
		} else {
			Debug.Log("GL: adjusting for player number " + count);
			//change bridge positon
			if (count > 0 && lb != null) {
				List<A_InteractiveElement> bridges = lb.interactivesDependentOnPlayerNumber;
				for (int i = 0; i < bridges.Count; i++) {
					if (bridges[i] != null) {
						bridges[i].AdjustForPlayerNumber(count);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs as a coroutine. Both wait loops poll rather than block, so a device with no vehicle
	/// data keeps retrying every second.
	/// </summary>
	public IEnumerator PlayerJoined(int deviceId, bool delayActivation) {
		Debug.Log("start join player coroutine");
		while (!playerSpawningInitialized) {
			yield return new WaitForSeconds(0.2f);
		}
		Debug.Log("playerSpawningInitialized");

		// PvP joins never delay activation, whatever the caller asked for.
		bool overwriteDelayWith;
		if (isPvPArena) {
			overwriteDelayWith = false;
		} else {
			overwriteDelayWith = delayActivation;
		}
		//can't Activate before the player has vehicle Data
		while (!GameStateManager.HasVehicleData(AirConsole.instance.GetCustomDeviceState(0), deviceId)) {
			Debug.Log("device " + deviceId + " doesn't have vD yet, waiting...");
			yield return new WaitForSeconds(1f);
		}

		//Spawn in a new Player Vehicle for each device that connected, but is not in the game
		var newPlayer = Instantiate(playerPrefab, playerSpawnPositions[spawnPosIndex].position, Quaternion.identity);
		newPlayerVehicle = newPlayer.transform.GetChild(0).GetComponent<Vehicle>();
		// The driver's target rotation, heading angle and arrow yaw all copy the spawn transform,
		// so the vehicle does not turn on its first frame.
		newPlayerVehicle.driver.currentTargetRotVehicle = playerSpawnPositions[spawnPosIndex].rotation;
		newPlayerVehicle.vehicleTargetRot = playerSpawnPositions[spawnPosIndex].eulerAngles;
		newPlayerVehicle.driver.angle = playerSpawnPositions[spawnPosIndex].eulerAngles.y;
		newPlayerVehicle.driver.arrowTransform.eulerAngles = new Vector3(newPlayerVehicle.driver.arrowTransform.transform.eulerAngles.x, playerSpawnPositions[spawnPosIndex].eulerAngles.y, newPlayerVehicle.driver.arrowTransform.transform.eulerAngles.z);

		newPlayerVehicle.gl = this;
		newPlayerVehicle.deviceId = deviceId;
		playerVehicles.Add(newPlayerVehicle);
		notDeadPlayers.Add(newPlayerVehicle);
		Debug.Log("added player w id " + newPlayerVehicle.deviceId + " to notDeadPlayers in PlayerJoined. new count: " + notDeadPlayers.Count);
		// A rejoining device keeps its key but points to the new vehicle. Nothing in this method
		// removes the old one.
		if (playerVehiclesByDeviceId.ContainsKey(deviceId)) {
			playerVehiclesByDeviceId[deviceId] = newPlayerVehicle;
		} else {
			playerVehiclesByDeviceId.Add(deviceId, newPlayerVehicle);
		}
		// The index is the lowest one no other vehicle holds, as DespawnPlayer removes from the
		// list without renumbering the others.
		newPlayerVehicle.playerIndex = 0;
		while (playerVehicles.Exists(v => v != newPlayerVehicle && v.playerIndex == newPlayerVehicle.playerIndex)) newPlayerVehicle.playerIndex++;

		// Vehicles on the overview map cannot take damage.
		if (currentLevelName == "LevelOverview") {
			newPlayerVehicle.allowDamage = false;
		} else {
			newPlayerVehicle.allowDamage = true;
		}

		float dmgMultiplier = 1f;
		if (isPvPArena) {
			dmgMultiplier = friendlyFireMultiplierPvP;
		} else {
			dmgMultiplier = friendlyFireMultiplierRegular;
		}

		if (currentLevelName == "LevelOverview" && GlobalGameLogic.latestLevelIndexLoaded != 19) { //changed this so that it also shows the dojo players spawn w lasers
			newPlayerVehicle.Initialize(false, dmgMultiplier);
		} else {
			newPlayerVehicle.Initialize(overwriteDelayWith, dmgMultiplier);
		}

		// Passing true keeps the indicator cube's world position while detaching it, so it no
		// longer moves with the vehicle. DespawnPlayer destroys it separately.
		newPlayerVehicle.offScreenIndicatorCube.SetParent(null, true);

		spawnPosIndex++;
		if (spawnPosIndex >= playerSpawnPositions.Length) {
			spawnPosIndex = 0;
		}

		// Particles and UI for a PvP join appear only after input has been allowed, meaning once
		// play is under way.
		if (isPvPArena && allowInput) {
			pvpLogic.PrepareUIForPlayer(newPlayerVehicle);
			pvpLogic.DisplayUIForPlayer(newPlayerVehicle);
			dropShipController.respawnParticles.transform.position = newPlayerVehicle.transform.position;
			dropShipController.respawnParticles.Play();
		}

	}

	/// <summary>
	/// Input is disabled first, so players cannot act while the drop ship is still delivering them.
	/// </summary>
	public IEnumerator SpawnPlayersByShip() {
		allowInput = false;
		while (!playerSpawningInitialized) {
			yield return new WaitForSeconds(0.4f);
		}
		if (SceneManager.GetActiveScene().name == "LevelOverview") {
			dropShipController.StartCoroutine(dropShipController.SpawnPlayers(true));
		} else {
			dropShipController.StartCoroutine(dropShipController.SpawnPlayers(false));
		}
	}

	/// <summary>
	/// An unknown device id does nothing. The vehicle is read from the map before each removal,
	/// which is why the map entry is removed last.
	/// </summary>
	public void DespawnPlayer(int deviceId) {
		if (playerVehiclesByDeviceId.ContainsKey(deviceId)) {
			offScreenInd.RemoveIndicator(playerVehiclesByDeviceId[deviceId].offScreenIndicatorCube);
			Destroy(playerVehiclesByDeviceId[deviceId].offScreenIndicatorCube.gameObject);
			Destroy(playerVehiclesByDeviceId[deviceId].transform.parent.gameObject);
			playerVehicles.Remove(playerVehiclesByDeviceId[deviceId]);
			notDeadPlayers.Remove(playerVehiclesByDeviceId[deviceId]);
			deadPlayers.Remove(playerVehiclesByDeviceId[deviceId]);
			playerVehiclesByDeviceId.Remove(deviceId);
			// Only the overview map readjusts its player-dependent elements when someone leaves.
			if (SceneManager.GetActiveScene().name == "LevelOverview") AdjustLevelForPlayerNumber(playerVehiclesByDeviceId.Count);
		}
	}

	/// <summary>
	/// A coin missing from the dictionary is logged and does not change the count.
	/// </summary>
	public void CollectedCoin(Coin coin) {
		if (foundCoinsInLevel.ContainsKey(coin)) {
			foundCoinsInLevel[coin] = true;

			nrOfCoinsFound++;
			activeCanvas.coinCount.text = nrOfCoinsFound + "/" + foundCoinsInLevel.Count;
		} else {
			Debug.LogWarning("found a coin that's not in level coin dictionary! " + SceneManager.GetActiveScene().name + ", coin parent: " + coin.transform.root);
		}
	}

	public void LevelOver() {
		StartCoroutine(WaitForEndMusic());
	}

	/// <summary>
	/// Input stops and hp is refilled before saving. Damage is also disabled, so nothing can change
	/// between the save and the scene load.
	/// </summary>
	private IEnumerator WaitForEndMusic() {
		timerCounting = false;
		allowInput = false;
		for (int i = 0; i < playerVehicles.Count; i++) {
			playerVehicles[i].driver.Accelerate(false);
			playerVehicles[i].allowDamage = false;
			playerVehicles[i].hp = playerVehicles[i].fullHP;
		}
		FindObjectOfType<LevelSelectionTrigger>().transform.GetChild(0).GetComponent<SphereCollider>().enabled = false;
		music.PlayVictory();

		string weaponLog = string.Empty;
		for (int i = 0; i < playerVehicles.Count; i++) {
			// Each player adds two characters of the weapon name plus the weapon level, with no
			// separator between players.
			weaponLog += playerVehicles[i].weapon.name.Substring(0, 2) + playerVehicles[i].weapon.weaponLevel;
		}

		Debug.LogWarning("_______Analytics Call: levelComplete " + SceneManager.GetActiveScene().name);
		Analytics.CustomEvent("levelComplete", new Dictionary<string,object>() {
		  { "name", SceneManager.GetActiveScene().name },
		  { "players", playerVehicles.Count },
		  { "weapons", weaponLog },
		  { "time", levelTime },
		  { "joystickDistance", GlobalGameLogic.activeJoystickDistance }
		});

		// foundCoinsInLevel marks true only the coins collected in this session.
		GlobalGameLogic.instance.SaveLevelData(foundCoinsInLevel, levelTime, levelIndex, SceneManager.GetActiveScene().name, this);

		// Realtime waiting is unaffected by timeScale, so the delay holds even if the game is
		// paused.
		yield return new WaitForSecondsRealtime(2.5f);
		//save health here so the new scene has the correct health values
		AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdatePlayerHealth(AirConsole.instance.GetCustomDeviceState(0), playerVehicles));
		SceneController.instance.LoadSceneWithDelay("LevelEvaluation", false, false, false);
	}

	/// <summary>
	/// The death is forwarded to the input handler first. After that, PvP hands off to pvpLogic,
	/// and other modes check whether anyone is still alive.
	/// </summary>
	public void PlayerDied(Vehicle player, causeOfDamage cause, Vehicle killer) {
		inputHandler.PlayerDied(player.deviceId);
		deadPlayers.Add(player);
		notDeadPlayers.Remove(player);
		Debug.Log("player with id " + player.deviceId + " died. new notDeadPlayers count is " + notDeadPlayers.Count);
		if (isPvPArena) {
			pvpLogic.PlayerDied(player, killer);
		} else {
			offScreenInd.RemoveIndicator(player.offScreenIndicatorCube);
			// Game over starts only when the last living player dies, and never in PvP.
			if (notDeadPlayers.Count == 0) {
				GlobalGameLogic.latestCauseOfPlayerDeath = cause.ToString();
				Debug.LogWarning("_______Analytics Call: last player death " + cause);
				Analytics.CustomEvent("last_player_death", new Dictionary<string, object>() {
				  { "cause", cause }
				});
				StartCoroutine(GameOver());
			}
		}
	}

	/// <summary>
	/// The scaled 2 s wait finishes before timeScale is set to 0 below. Health is then refilled and
	/// written to device state before the controller scene switches to GameOver.
	/// </summary>
	private IEnumerator GameOver() {
		music.PlayGameOver();
		gameOver = true;
		yield return new WaitForSeconds (2.0f);
		activeCanvas.ShowGameOverCavas(playerVehicles.Count == 1);
		allowInput = false;
		Time.timeScale = 0f;
		for (int i = 0; i < playerVehicles.Count; i++) {
			playerVehicles[i].hp = playerVehicles[i].fullHP;
		}
		AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdatePlayerHealth(AirConsole.instance.GetCustomDeviceState(0), playerVehicles));
		AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), "GameOver"));
	}

	/// <summary>
	/// Pausing releases fire and acceleration for every vehicle, so no input stays held while time
	/// is frozen.
	/// </summary>
	public void Pause(bool pause, bool becausePlayerLeft, bool fromAwake = false) {
		if (pause) {
			Time.timeScale = 0f;
			allowInput = false;
			if (activeCanvas.pauseCanvas != null)
				activeCanvas.pauseCanvas.enabled = true;
			foreach (Vehicle v in playerVehicles) {
				v.weapon.FireButtonUp();
				v.driver.Accelerate(false);
			}

			if (becausePlayerLeft) {
				string labelText = string.Empty;

				// Names are joined with commas and " and " before the last. For example, A, B and
				// C gives "A, B and C have left the game."
				if (waitingForThesePlayersToRejoin.Count == 1) {
					labelText = waitingForThesePlayersToRejoin[0] + " has left the game. \nWait for them to rejoin or continue without them?";
				} else {
					for (int i = 0; i < waitingForThesePlayersToRejoin.Count; i++) {
						if (waitingForThesePlayersToRejoin.Count - i >= 3) {
							labelText += waitingForThesePlayersToRejoin[i] + ", ";
						} else if (waitingForThesePlayersToRejoin.Count - i == 2) {
							labelText += waitingForThesePlayersToRejoin[i] + " and ";
						} else {
							labelText += waitingForThesePlayersToRejoin[i];
						}
					}
					labelText += " have left the game. \nWait for them to rejoin or continue without them?";
				}

				activeCanvas.playerLeftText.text = labelText;
				activeCanvas.playerLeftText.enabled = true;
			}

		} else if (!pause) {
			Time.timeScale = 1f;
			// Resuming from Awake leaves input disabled until StartLevelTimer runs.
			if (!fromAwake) allowInput = true;
			if (activeCanvas.pauseCanvas != null)
				activeCanvas.pauseCanvas.enabled = false;
			if (becausePlayerLeft) {
				waitingForThesePlayersToRejoin.Clear();
				activeCanvas.playerLeftText.enabled = false;
			}
		}
	}

	/// <summary>
	/// For example, two enemies and one tower give 2 + 2.5 = 4.5.
	/// </summary>
	public void UpdatedEnemyAggro() {
		music.UpdateCombatLayer(aggroEnemies.Count + (aggroTowers.Count * 2.5f));
	}

	/// <summary>
	/// Calling it twice with the same name adds the name and then removes it.
	/// </summary>
	public void UpdatePlayerLeftText(string nameOfPlayerWhoLeft) {
		if (waitingForThesePlayersToRejoin.Contains(nameOfPlayerWhoLeft)) {
			waitingForThesePlayersToRejoin.Remove(nameOfPlayerWhoLeft);
		} else {
			waitingForThesePlayersToRejoin.Add(nameOfPlayerWhoLeft);
		}
	}

	/// <summary>
	/// The id combines the scene name and path, and the time is levelTime from the current or most
	/// recent timer.
	/// </summary>
	public static void ActivatedAnInteractiveElement(string path) {
		string id = SceneManager.GetActiveScene().name + "_" + path;
		Analytics.CustomEvent("element_activated", new Dictionary<string, object>() {
			{"id", id }, 
			{"time", levelTime }
		});
	}

	public static void AllFreeLevelsCompleted() {
		Debug.LogWarning("_______Analytics Call: " + "free_levels_completed" + ", version: " + GlobalGameLogic.activePaywallVersion);
		Analytics.CustomEvent("free_levels_completed", new Dictionary<string, object>() {
			{"version", GlobalGameLogic.activePaywallVersion}
		});
	}
	public static void PlayerGetsPremium() {
		Debug.LogWarning("_______Analytics Call: " + "convert" + ", version: " + GlobalGameLogic.activePaywallVersion);
		Analytics.CustomEvent("convert", new Dictionary<string, object>() {
			{"version", GlobalGameLogic.activePaywallVersion }
		});
	}

	public static void LogABTestSetup() {
		Debug.LogWarning("_______Analytics Call: " + "init-paywall" + ": " + GlobalGameLogic.activePaywallVersion);
		Analytics.CustomEvent("init-paywall", new Dictionary<string, object>() {
			{"version", GlobalGameLogic.activePaywallVersion}
		});

		Debug.LogWarning("_______Analytics Call: " + "init-joystick" + ": " + GlobalGameLogic.activeJoystickDistance);
		Analytics.CustomEvent("init-joystick", new Dictionary<string, object>() {
			{"version", GlobalGameLogic.activeJoystickDistance }
		});
	}

	/// <summary>
	/// AirConsole.instance can already be null during teardown, so it is checked before
	/// unsubscribing.
	/// </summary>
	private void OnDestroy() {
		if (AirConsole.instance != null && registeredOnReady) AirConsole.instance.onReady -= OnReady;
	}

	/// <summary>
	/// A Fisher–Yates shuffle. Random.Range excludes its integer maximum, so rnd lies between i and
	/// Length-1. The array is shuffled in place, so any other holder of the same array sees the new
	/// order.
	/// </summary>
	public void ShuffleSpawnTransforms() {
		for (int i = 0; i < playerSpawnPositions.Length; i++) {
			Transform temp = playerSpawnPositions[i];
			int rnd = UnityEngine.Random.Range(i, playerSpawnPositions.Length);
			playerSpawnPositions[i] = playerSpawnPositions[rnd];
			playerSpawnPositions[rnd] = temp;
		}
	}

}
