/*
 * Routes AirConsole controller events into the scene's GameLogic and mirrors player state back to
 * the phones through the shared custom device state. Awake subscribes to the events and, if the
 * plugin is already ready, seats the connected controllers: the first maxPlayers become players in
 * deviceIdsPerPlayer, and the rest go on the global spare list. Later connects, disconnects and
 * button messages change seats, pause the game or load scenes, depending on the active scene name.
 * Each view change reads the current custom device state, edits it through GameStateManager and
 * writes it back, so every update builds on the one before. OnDestroy detaches the handlers.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using NDream.AirConsole;
using UnityEngine.UI;

public class AirConsoleInputIngame : MonoBehaviour
{
	/// <summary>
	/// GameLogic found on this same object; the handlers below use it without further null checks.
	/// </summary>
	private GameLogic gameLogic;

	/// <summary>
	/// A device's position in this list is its player index. GetUID maps an index to a device,
	/// OnConnect reinserts a returning device near its old index, and Count feeds
	/// AdjustLevelForPlayerNumber.
	/// </summary>
	public List<int> deviceIdsPerPlayer = new List<int>();
	/// <summary>
	/// Holds devices that dropped out during a level: their vehicles stay until "continue-without"
	/// despawns them, or OnConnect takes them off again when they return.
	/// </summary>
	private List<int> recentlyLeftDevices = new List<int>(); //we don't actually have to check which players left, the loading of a new scene will just despawn all of them at that point

	// Use this for initialization
	void Awake()
	{
		//defining events
		gameLogic = this.GetComponent<GameLogic>();
		if (gameLogic == null)
		{
			Debug.LogWarning("No Game Logic on Game Controller Object!");
		}
		// Handlers are attached before the ready check, and OnDestroy detaches exactly this set.
		AirConsole.instance.onReady += OnReady;
		AirConsole.instance.onMessage += OnMessage;
		AirConsole.instance.onConnect += OnConnect;
		AirConsole.instance.onDisconnect += OnDisconnect;
		AirConsole.instance.onAdShow += OnAdShow;
		AirConsole.instance.onAdComplete += OnAdComplete;
		AirConsole.instance.onCustomDeviceStateChange += OnCustomDeviceStateChange;
		AirConsole.instance.onDeviceProfileChange += OnEditProfile;

		// Covers controllers that were already connected when this component woke: they are seated
		// from GetControllerDeviceIds here rather than through OnConnect.
		if (AirConsole.instance.IsAirConsoleUnityPluginReady())
		{
			List<int> connectedControllerDeviceIDs = AirConsole.instance.GetControllerDeviceIds();
			// Seating follows the order of GetControllerDeviceIds: with maxPlayers 4 and six
			// controllers, the first four become players 0 to 3 and the last two become spares.
			for (int i = 0; i < connectedControllerDeviceIDs.Count; i++)
			{
				if (i < GlobalGameLogic.maxPlayers)
				{
					deviceIdsPerPlayer.Add(connectedControllerDeviceIDs[i]);
					gameLogic.StartCoroutine(gameLogic.PlayerJoined(connectedControllerDeviceIDs[i], true));
					// A former spare that now has a seat is removed from the spare list and its
					// spare view is cleared.
					if (GlobalGameLogic.spareDevices.Contains(connectedControllerDeviceIDs[i]))
					{
						GlobalGameLogic.spareDevices.Remove(connectedControllerDeviceIDs[i]);
						AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "sparePlayers", connectedControllerDeviceIDs[i], "false"));
					}
					// Every seated device also has its late-player view cleared, whether or not it
					// was set.
					AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "latePlayers", connectedControllerDeviceIDs[i], "false"));
				}
				else
				{
					DesignateAsSpareDevice(connectedControllerDeviceIDs[i]);
				}
				// Nicknames are cached once per device; later edits arrive through OnEditProfile.
				if (!GlobalGameLogic.nicknamesByDeviceId.ContainsKey(connectedControllerDeviceIDs[i]))
					GlobalGameLogic.nicknamesByDeviceId.Add(connectedControllerDeviceIDs[i], AirConsole.instance.GetNickname(connectedControllerDeviceIDs[i]));
			}
			if (gameLogic.GetComponent<PvPLogic>() != null)
				gameLogic.GetComponent<PvPLogic>().InitializePvP();

			// The level is scaled to the seated count before any ships are spawned below.
			gameLogic.AdjustLevelForPlayerNumber(deviceIdsPerPlayer.Count);
			// Ship spawning is skipped in any scene whose name contains "Arena", and in
			// LevelOverview unless the last loaded level index is 19.
			if (!(SceneManager.GetActiveScene().name == "LevelOverview" && GlobalGameLogic.latestLevelIndexLoaded != 19) && !SceneManager.GetActiveScene().name.Contains("Arena"))
			{
				gameLogic.StartCoroutine(gameLogic.SpawnPlayersByShip());
			}

			GlobalGameLogic.SetUpABTesting();
			// Scenes without PvPLogic count as campaign, so the phones get the "Ingame" scene and
			// "campaign" mode; PvP scenes keep their scene and mode here.
			if (gameLogic.GetComponent<PvPLogic>() == null)
			{
				AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Ingame"));
				AirConsole.instance.SetCustomDeviceState(GameStateManager.SetMode(AirConsole.instance.GetCustomDeviceState(), "campaign"));
			}
			Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState());
		}
	}

	/// <summary>
	/// Every ready event puts the phones in the Ingame view; the premium check below runs only when
	/// the code is not "0".
	/// </summary>
	void OnReady(string code)
	{
		GlobalGameLogic.SetUpABTesting();
		AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Ingame"));
		Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState());
		if (code != "0")
		{
			GlobalGameLogic.SetUpABTesting();
			// A-B logging is turned off when at least one premium device is present, and turned on
			// otherwise.
			if (AirConsole.instance.GetPremiumDeviceIds().Count > 0)
			{
				Debug.LogWarning("Heroes in this session, A-B logging is disabled");
				GlobalGameLogic.abTestLoggingEnabled = false;
			}
			else
			{
				Debug.LogWarning("No Heroes in this session, A-B logging is enabled");
				GlobalGameLogic.abTestLoggingEnabled = true;
			}
		}
	}

    /// <summary>
    /// An out-of-range index returns an empty string instead of throwing, so callers must handle
    /// the empty result.
    /// </summary>
    public string GetUID(int playerIndex)
    {
		if (playerIndex >= 0 && playerIndex < deviceIdsPerPlayer.Count)
			return AirConsole.instance.GetUID(deviceIdsPerPlayer[playerIndex]);
		else
		{
			Debug.Log("invalid uid request for player index " + playerIndex);
			return string.Empty;
		}
	}

	void OnMessage(int deviceId, JToken message)
	{
		// Only devices that own a vehicle are handled: messages without "action", or from devices
		// without a vehicle, are ignored entirely, including pause and restart.
		if (message["action"] != null && gameLogic.playerVehiclesByDeviceId.ContainsKey(deviceId))
		{
			// Steering and firing need a living vehicle and allowInput; self-destruct needs only a
			// living vehicle.
			if (!gameLogic.playerVehiclesByDeviceId[deviceId].dead)
			{
				if (gameLogic.allowInput)
				{
					if ((string)message["action"] == "move")
					{
						// The joystick position token is passed on unparsed, and the driver
						// interprets it.
						gameLogic.playerVehiclesByDeviceId[deviceId].driver.UpdateRotation(message["joystick_left"]["position"]);
					}
					else if ((string)message["action"] == "fire")
					{
						// A fire press is dropped while the weapon cannot shoot, but the matching
						// "fire-up" is always forwarded.
						if (gameLogic.playerVehiclesByDeviceId[deviceId].weapon.canShoot)
						{
							gameLogic.playerVehiclesByDeviceId[deviceId].weapon.FireButtonDown();
						}
					}
					else if ((string)message["action"] == "fire-up")
					{
						gameLogic.playerVehiclesByDeviceId[deviceId].weapon.FireButtonUp();
					}
					else if ((string)message["action"] == "accelerate")
					{
						gameLogic.playerVehiclesByDeviceId[deviceId].driver.Accelerate(true);
					}
					else if ((string)message["action"] == "accelerate-up")
					{
						gameLogic.playerVehiclesByDeviceId[deviceId].driver.Accelerate(false);
					}
				}
				// Self-destruct deals 1000 damage, then unpauses and returns the phones to the
				// Ingame view.
				if ((string)message["action"] == "self-destruct")// debug only
				{
					gameLogic.playerVehiclesByDeviceId[deviceId].GetHit(1000, causeOfDamage.SELFDESTRUCT, Vector3.zero, pvpDmgSource: null);
					gameLogic.Pause(false, false, false);
					AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Ingame"));
				}
			}

			// Menu actions work for dead players too, as long as their device still has a vehicle
			// entry.
			switch ((string)message["action"])
			{
				case "pause":
					// Pausing is ignored in LevelOverview and while input is locked; resume has no
					// such check.
					if (SceneManager.GetActiveScene().name != "LevelOverview" && gameLogic.allowInput)
					{
						gameLogic.Pause(true, false, false);
						AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Pause"));
					}
					break;
				case "resume":
					gameLogic.Pause(false, false, false);
					AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Ingame"));
					break;
				case "return-to-overview":
					//clear dead player overlays
					List<int> connectedControllerDeviceIDs = AirConsole.instance.GetControllerDeviceIds();
					for (int i = 0; i < connectedControllerDeviceIDs.Count; i++)
					{
						AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", connectedControllerDeviceIDs[i], "false"));
					}
					// When the game is over, the last death is reported before the scene is left.
					if (gameLogic.gameOver)
					{
						GlobalGameLogic.instance.ReportLastPlayerDeath();
					}
					// PvP arenas fetch the persistent data again before returning to the overview.
					if (gameLogic.isPvPArena)
					{
						PersistentDataHandler.instance.GetAllPersistentDataAgain();
					}
					SceneController.instance.LoadSceneWithDelay("LevelOverview", true, false, true);
					break;
				case "restart":
					//clear dead player overlays
					connectedControllerDeviceIDs = AirConsole.instance.GetControllerDeviceIds();
					for (int i = 0; i < connectedControllerDeviceIDs.Count; i++)
					{
						AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", connectedControllerDeviceIDs[i], "false"));
					}
					if (gameLogic.gameOver)
					{
						GlobalGameLogic.instance.ReportLastPlayerDeath();
					}
					// Restart reloads the active scene by its own name.
					SceneController.instance.LoadSceneWithDelay(SceneManager.GetActiveScene().name, false, true, false);
					break;
				case "continue-without":
					// Despawns every device that left and did not come back, rescales the level to
					// the vehicles that remain, and then resumes play.
					for (int i = 0; i < recentlyLeftDevices.Count; i++)
					{
						gameLogic.DespawnPlayer(recentlyLeftDevices[i]);
					}
					Debug.Log("ACI: despawned player vehicles, plV count is " + gameLogic.playerVehicles.Count + ", vehiclesByDeviceID count is " + gameLogic.playerVehiclesByDeviceId.Count);
					// Uses the vehicle count, which the despawns just above have already reduced.
					gameLogic.AdjustLevelForPlayerNumber(gameLogic.playerVehicles.Count);
					recentlyLeftDevices.Clear();
					gameLogic.Pause(false, true, false);
					AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Ingame"));
					break;
				case "select-deathmatch":
					gameLogic.pvpLogic.SelectMode(pvpGameMode.MOSTKILLS);
					break;
				case "select-lts":
					gameLogic.pvpLogic.SelectMode(pvpGameMode.LASTMANSTANDING);
					break;
				case "pvp-start":
					gameLogic.pvpLogic.StartGame();
					break;
			}
		}
	}

	/// <summary>
	/// Adding to the spare list is idempotent, but the spare view is set again on every call.
	/// </summary>
	public static void DesignateAsSpareDevice(int deviceId)
	{
		Debug.Log("spare device: " + deviceId);
		if (!GlobalGameLogic.spareDevices.Contains(deviceId)) GlobalGameLogic.spareDevices.Add(deviceId);
		AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "sparePlayers", deviceId, "true"));
	}

	void OnConnect(int deviceId)
	{
		// A device that still owns a vehicle is a returning player: it gets its old seat back
		// instead of a new one.
		if (gameLogic.playerVehiclesByDeviceId.ContainsKey(deviceId))// wiederverbinden, zurück von MainMenu oder vorher disconnected
		{
			gameLogic.UpdatePlayerLeftText(GlobalGameLogic.nicknamesByDeviceId[deviceId]);
			recentlyLeftDevices.Remove(deviceId);
			if (!deviceIdsPerPlayer.Contains(deviceId))
				deviceIdsPerPlayer.Insert(Mathf.Min(gameLogic.playerVehiclesByDeviceId[deviceId].playerIndex, deviceIdsPerPlayer.Count), deviceId);
			// The game resumes only when no other player is still awaited; otherwise it stays
			// paused.
			if (gameLogic.waitingForThesePlayersToRejoin.Count == 0)
			{
				gameLogic.Pause(false, true, false);
				GlobalGameLogic.SetUpABTesting();
				AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "Ingame"));
			}
			else
			{
				gameLogic.Pause(true, true, false);
			}

		}
		else
		{
			if (!GlobalGameLogic.nicknamesByDeviceId.ContainsKey(deviceId))
				GlobalGameLogic.nicknamesByDeviceId.Add(deviceId, AirConsole.instance.GetNickname(deviceId));
			// New devices get a seat only while fewer than maxPlayers are seated; otherwise they
			// become spares.
			if (deviceIdsPerPlayer.Count < GlobalGameLogic.maxPlayers)
			{
				// Joining during play is allowed only in LevelOverview and Arena2. In other scenes
				// the device is shown as a late player and holds no seat.
				if (SceneManager.GetActiveScene().name == "LevelOverview" || SceneManager.GetActiveScene().name == "Arena2")
				{
					deviceIdsPerPlayer.Add(deviceId);
					Debug.Log("Device " + deviceId + " connected. Assigned player index " + deviceIdsPerPlayer.IndexOf(deviceId) + ", previous player count was " + gameLogic.playerVehicles.Count);

					gameLogic.StartCoroutine(gameLogic.PlayerJoined(deviceId, false));
					gameLogic.AdjustLevelForPlayerNumber(deviceIdsPerPlayer.Count);
					gameLogic.mainCam.spawningShipDone = true; //in arenas, we actually want the camera in the level to be somewhat smooth when the device_connect event doesn't happen too early, we do wanna wait for that to set in
					// Input is forced on so the newcomer can move at once.
					if (!gameLogic.allowInput)
					{
						gameLogic.allowInput = true;
						Debug.LogWarning("a device connected in LO, Arena, or editor. input was not allowed on gl before, but is now");
					}
				}
				else
				{
					AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "latePlayers", deviceId, "true"));
				}

			}
			else
			{
				DesignateAsSpareDevice(deviceId);
			}
		}
	}

	/// <summary>
	/// Keeps the nickname cache current, and adds an entry for devices not seen before.
	/// </summary>
	void OnEditProfile(int deviceId)
	{
		if (GlobalGameLogic.nicknamesByDeviceId.ContainsKey(deviceId))
			GlobalGameLogic.nicknamesByDeviceId[deviceId] = AirConsole.instance.GetNickname(deviceId);
		else
			GlobalGameLogic.nicknamesByDeviceId.Add(deviceId, AirConsole.instance.GetNickname(deviceId));
	}

	void OnDisconnect(int deviceId)
	{
		Debug.Log("Device " + deviceId + " disconnected");
		string activeSceneName = SceneManager.GetActiveScene().name;
		// The seat is freed first, so a spare promoted below is appended at the end of the list.
		if (deviceIdsPerPlayer.Contains(deviceId))
			deviceIdsPerPlayer.Remove(deviceId);
		// A spare holds no slot: it only leaves the spare list and view, so it is never promoted
		// later, and nobody takes its place.
		if (GlobalGameLogic.spareDevices.Remove(deviceId))
		{
			AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "sparePlayers", deviceId, "false"));
			return;
		}
		// In LevelOverview the vehicle is despawned at once and the oldest spare, at index 0,
		// takes the free seat.
		if (activeSceneName == "LevelOverview")
		{
			gameLogic.DespawnPlayer(deviceId);
			if (GlobalGameLogic.spareDevices.Count > 0)
			{
				deviceIdsPerPlayer.Add(GlobalGameLogic.spareDevices[0]);

				gameLogic.StartCoroutine(gameLogic.PlayerJoined(GlobalGameLogic.spareDevices[0], false));
				AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "sparePlayers", GlobalGameLogic.spareDevices[0], "false"));
				// The spare is removed only after its id has been used for the seat, the join and
				// the view.
				GlobalGameLogic.spareDevices.RemoveAt(0);

			}
		}
        else if (activeSceneName.Contains("Arena"))
        {
			// Arenas hand the departure to the PvP logic and clear the device's dead overlay.
			gameLogic.pvpLogic.PlayerLeft(deviceId);
			AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", deviceId, "false"));
		}
		else
		{
			// In levels, the game pauses on the player-left view, and the vehicle stays until the
			// device rejoins or "continue-without" is chosen.
			if (GlobalGameLogic.nicknamesByDeviceId.ContainsKey(deviceId))
			{
				gameLogic.UpdatePlayerLeftText(GlobalGameLogic.nicknamesByDeviceId[deviceId]);
				gameLogic.Pause(true, true, false);
				AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", deviceId, "false"));
				AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "PlayerLeft"));
			}
			// The device is recorded as recently left even when no nickname is cached for it.
			recentlyLeftDevices.Add(deviceId);
		}
	}

	/// <summary>
	/// Only logs the new state.
	/// </summary>
	void OnCustomDeviceStateChange(int from, JToken state)
	{
		Debug.Log("custom device update: " + state);
	}

	void OnAdShow()
	{
	}

	void OnAdComplete(bool adWasShown)
	{
	}

	/// <summary>
	/// Sets this device's dead overlay; PlayerWasRevived and the overview or restart actions clear
	/// it.
	/// </summary>
	public void PlayerDied(int deviceId)
	{
		AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", deviceId, "true"));
	}

	public void PlayerWasRevived(int deviceId)
	{
		AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", deviceId, "false"));
	}

	/// <summary>
	/// The premium-trigger view is set here and cleared by PlayerLeavesPremiumTrigger.
	/// </summary>
	public void PlayerEntersPremiumTrigger(int deviceId)
	{
		AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "playersInPremiumTrigger", deviceId, "true"));
	}

	public void PlayerLeavesPremiumTrigger(int deviceId)
	{
		AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "playersInPremiumTrigger", deviceId, "false"));
	}

	void OnDestroy()
	{
		// The null check skips detaching when no AirConsole instance exists anymore.
		if (AirConsole.instance != null)
		{
			AirConsole.instance.onReady -= OnReady;
			AirConsole.instance.onMessage -= OnMessage;
			AirConsole.instance.onConnect -= OnConnect;
			AirConsole.instance.onDisconnect -= OnDisconnect;
			AirConsole.instance.onAdShow -= OnAdShow;
			AirConsole.instance.onAdComplete -= OnAdComplete;
			AirConsole.instance.onCustomDeviceStateChange -= OnCustomDeviceStateChange;
			AirConsole.instance.onDeviceProfileChange -= OnEditProfile;
		}
	}
}
