/*
 * Runs the title screen from AirConsole events, with the handlers hooked up in Awake and removed
 * in OnDestroy. When AirConsole is ready, it marks the device state as TitleScreen and loads Intro
 * additively with time frozen. OnSceneLoaded unfreezes time once Intro is in. A continue message
 * from the master controller starts loading LevelOverview and freezes time again.
 */
using System.Collections.Generic;
using UnityEngine;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class TitleController : MonoBehaviour
{
	private List<string> playerNamesList = new List<string>();
	void Awake()
	{
		AirConsole.instance.onMessage += OnMessage;
		AirConsole.instance.onReady += OnReady;
		SceneManager.sceneLoaded += OnSceneLoaded;

		Debug.Log("PDH Instance: " + PersistentDataHandler.instance.name);

		Analytics.CustomEvent("start_intro");  // track every time we start the Intro (new game)
		Debug.LogWarning("_______Analytics Call: start_intro");
	}
	public void ReloadIntroScene()
	{
		SceneController.instance.LoadSceneWithDelay("LevelOverview");
	}
    void OnReady(string code)
    {
		// Reads device 0's custom state and stores the TitleScreen version built from it by
		// GameStateManager.NewScene.
		AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), 
			                                                               "TitleScreen"));

		Debug.Log("Game State: " + AirConsole.instance.GetCustomDeviceState());

		SceneManager.LoadScene("Intro", LoadSceneMode.Additive);
		Time.timeScale = 0;

		FindObjectOfType<AudioListener>().enabled = false;
		SceneController.FadeWhiteOut(false); // clears the required state called by destroyed GameObjects.
    }

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == "Intro")
		{
			Time.timeScale = 1;
		}
	}


    void OnMessage(int deviceId, JToken message)
    {
		Debug.Log("message from " + deviceId + ": " + message);
		// Only the master controller can continue; messages from other devices are just logged.
		if(deviceId == AirConsole.instance.GetMasterControllerDeviceId())
		{
			if(message["action"].ToString() == "continue")
			{
                SceneController.instance.LoadSceneWithDelay("LevelOverview");
                Time.timeScale = 0;
			}
		}
    }

    void OnDestroy()
    {
        // The sceneLoaded handler is also removed only inside this check.
        if(AirConsole.instance != null)
        {
            AirConsole.instance.onMessage -= OnMessage;
            AirConsole.instance.onReady -= OnReady;
			SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
