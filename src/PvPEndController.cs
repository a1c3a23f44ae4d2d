/*
 * Shows the results of a PvP round and handles the players' choice afterwards. Awake subscribes to
 * AirConsole messages and disconnects, sets the device state scene to "GameOver", and builds the
 * ranking from GlobalGameLogic's static score, nickname and vehicle tables. The ranking sorts
 * device ids by score, highest first, and drives both the UI boxes and the vehicle models by rank
 * position. The "return-to-overview" and "restart" messages clear every controller's "deadPlayers"
 * view before loading the next scene, and OnDestroy removes the handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using System.Linq;

public class PvPEndController : MonoBehaviour
{
    public Text titleText;
	public PvPEndUIBox[] rankingUIBoxes;
    public GameObject[] endUIsPerPlayerCount; 
    public VehicleConfiguration[] vehiclesByRankAndPos;
	/// <summary>
	/// Device ids sorted by score from high to low; Initialize fills this list, and its order
	/// drives both the UI boxes and the vehicles.
	/// </summary>
	List<int> deviceIdsInOrderOfRank = new List<int>();


	#region startup

	void Awake()
    {
        // Handlers are added here and removed in OnDestroy, so they do not outlive this scene.
        AirConsole.instance.onMessage += OnMessage;
        AirConsole.instance.onDisconnect += OnDisconnect;
        Initialize();
        if (AirConsole.instance.IsAirConsoleUnityPluginReady())
        {
            AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(), "GameOver"));
        }
        else
        {
            Debug.LogWarning("plugin not ready in Arena end screen, what are you doing?");
        }
    }

	// initial setup, populates the UI boxes with the players' data
    void Initialize()
    {
		// The player count comes from the vehicle data table, not the score table.
		int totalPlayers = GlobalGameLogic.pvpTempVehicleDataByDeviceId.Count;

		for (int i = 0; i < endUIsPerPlayerCount.Length; i++)
		{
			// Layouts are indexed by player count minus 2, so element 0 is the two-player layout;
			// with 4 players only element 2 is shown.
			if (i == totalPlayers - 2)
			{
				rankingUIBoxes = endUIsPerPlayerCount[i].GetComponentsInChildren<PvPEndUIBox>();
				endUIsPerPlayerCount[i].SetActive(true);
			}
			else
			{
				endUIsPerPlayerCount[i].SetActive(false);
			}
		}
		// With one player the loop above activates nothing, so the two-player layout is reused
		// with its second box hidden.
		if (totalPlayers == 1)
		{
			Debug.Log("for some reason ending the game in sp mode");
			endUIsPerPlayerCount[0].SetActive(true);
			rankingUIBoxes = endUIsPerPlayerCount[0].GetComponentsInChildren<PvPEndUIBox>();
			rankingUIBoxes[1].gameObject.SetActive(false);
		}
		else
		{
			rankingUIBoxes = endUIsPerPlayerCount[totalPlayers - 2].GetComponentsInChildren<PvPEndUIBox>();
		}

		foreach(KeyValuePair<int, int> scoreAndDevice in GlobalGameLogic.pvpScoreByDeviceId)
		{
			deviceIdsInOrderOfRank.Add(scoreAndDevice.Key);
		}
		// OrderByDescending is a stable sort, so tied scores keep the dictionary's enumeration
		// order; scores {3:5, 7:9} give [7, 3].
		deviceIdsInOrderOfRank = deviceIdsInOrderOfRank.OrderByDescending(element => GlobalGameLogic.pvpScoreByDeviceId[element]).ToList();
		string devicesInRank = string.Empty;
		for(int i = 0; i < deviceIdsInOrderOfRank.Count; i++)
		{
			devicesInRank += "rank " + (i + 1) + ". device " + deviceIdsInOrderOfRank[i] + " with score "
				+ GlobalGameLogic.pvpScoreByDeviceId[deviceIdsInOrderOfRank[i]] + "\n";
		}
		Debug.Log("devices by rank: " + devicesInRank);
		string nicknames = string.Empty;
		foreach (KeyValuePair<int, string> nick in GlobalGameLogic.nicknamesByDeviceId)
		{
			nicknames += "device " + nick.Key + ", name: " + nick.Value + "\n";
		}
		Debug.Log("all names: " + nicknames);
		string scores = string.Empty;
		foreach (KeyValuePair<int, int> score in GlobalGameLogic.pvpScoreByDeviceId)
		{
			scores += "device " + score.Key + ", score: " + score.Value + "\n";
		}
		Debug.Log("all scores: " + scores);

		// Every ranked device needs a nickname entry and a UI box at its rank, otherwise the
		// indexing here throws.
		for (int i = 0; i < deviceIdsInOrderOfRank.Count; i++)
		{
			rankingUIBoxes[i].nameText.text = GlobalGameLogic.nicknamesByDeviceId[deviceIdsInOrderOfRank[i]];

			rankingUIBoxes[i].rankText.text = (i + 1) + ".";
			rankingUIBoxes[i].scoreText.text = GlobalGameLogic.pvpScoreByDeviceId[deviceIdsInOrderOfRank[i]].ToString();

			// Last-man-standing shows a crown; any other mode shows a target icon.
			if (GlobalGameLogic.modeLastPlayed == pvpGameMode.LASTMANSTANDING)
			{
				rankingUIBoxes[i].crownIcon.enabled = true;
				rankingUIBoxes[i].targetIcon.enabled = false;
			}
			else
			{
				rankingUIBoxes[i].crownIcon.enabled = false;
				rankingUIBoxes[i].targetIcon.enabled = true;
			}
		}

		// Vehicle slots are filled by rank, and slots beyond the player count are hidden. First
		// place gets WinState 1, while places 2 to 3 and 4 to 6 play their clips from a random
		// normalized start time.
		for (int i = 0; i < vehiclesByRankAndPos.Length; i++)
		{
			if (i < deviceIdsInOrderOfRank.Count)
			{
				vehiclesByRankAndPos[i].gameObject.SetActive(true);
				vehiclesByRankAndPos[i].ApplyVehicleData(GlobalGameLogic.pvpTempVehicleDataByDeviceId[deviceIdsInOrderOfRank[i]]);

				if (i == 0)
				{
					vehiclesByRankAndPos[i].vaAnim.SetInteger("WinState", 1);
				}
				else if (i < 3) {
					vehiclesByRankAndPos[i].vaAnim.Play("Place 2-3", 0, Random.value);
				}
				else
				{
					vehiclesByRankAndPos[i].vaAnim.Play("Place 4-6", 0, Random.value);
				}
			}
			else
			{
				vehiclesByRankAndPos[i].gameObject.SetActive(false);
			}
		}

		// Expects a "ContinueInstr" Text under the boxes' parent and names the master controller
		// as the one who can continue.
		rankingUIBoxes[0].transform.parent.Find("ContinueInstr").GetComponent<Text>().text = AirConsole.instance.GetNickname(AirConsole.instance.GetMasterControllerDeviceId()) + " can continue";
	}
	#endregion

	private void OnMessage(int deviceId, JToken message)
    {
        // The message must carry an "action" field, since it is read without a check.
        if (message["action"].ToString() == "return-to-overview")
        {
			List<int> controllerIds = AirConsole.instance.GetControllerDeviceIds();
			for (int i = 0; i < controllerIds.Count; i++)
			{
				// Each call reads the current custom state and writes back a changed copy, so the
				// resets accumulate across controllers.
				AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", controllerIds[i], "false"));
			}
			PersistentDataHandler.instance.GetAllPersistentDataAgain();
            SceneController.instance.LoadSceneWithDelay("LevelOverview", true);
        }
        else if (message["action"].ToString() == "restart")
        {
			List<int> controllerIds = AirConsole.instance.GetControllerDeviceIds();
			for (int i = 0; i < controllerIds.Count; i++)
			{
				AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", controllerIds[i], "false"));
			}

			// With a single controller, restarting goes back to the overview instead of loading
			// Arena2.
			if (controllerIds.Count == 1)
			{
				PersistentDataHandler.instance.GetAllPersistentDataAgain();
				SceneController.instance.LoadSceneWithDelay("LevelOverview", true);
			} 
			else { 
				SceneController.instance.LoadSceneWithDelay("Arena2");
			}
        }
    }

	/// <summary>
	/// Raises the disconnect event.
	/// </summary>
	/// <param name="deviceId">The device id that left.</param>
	void OnDisconnect(int deviceId)
    {
        // Clears the "deadPlayers" view for the device that left.
        AirConsole.instance.SetCustomDeviceState(GameStateManager.SetSpecialViewForPlayer(AirConsole.instance.GetCustomDeviceState(), "deadPlayers", deviceId, "false"));
	}

	private void OnDestroy()
	{
		// Checks for null because the AirConsole instance may already be gone when this object is
		// destroyed.
		if (AirConsole.instance != null)
		{
			AirConsole.instance.onMessage -= OnMessage;
			AirConsole.instance.onDisconnect -= OnDisconnect;
		}
	}
}
