/*
 * Runs the end-of-level screen. On load it marks the shared game state (the custom device state of
 * device 0) as the end screen and collects the controllers that took part in the level. It then
 * shows the level's time, name and coin count, adds the level's coins to each participant's total,
 * saves that total and fills one coin panel per player. After that it waits for the master
 * controller to send a continue action, which loads the level overview. Handlers are hooked to
 * AirConsole events in Awake and removed in OnDestroy.
 */
using Newtonsoft.Json.Linq;
using NDream.AirConsole;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class EndController : MonoBehaviour
{
    public Text masterContinueText;
    public Text coinsText;
    public Text timeText;
    public Text levelNameText;
    public Image backGroundUI;
    public CoinInfoUI[] coinInfoUIs;
    public Sprite[] infoBGsPerPlayerCount;
    public Text[] masterUIsPerPlayerCount;

    /// <summary>
    /// Controllers that played the level, in AirConsole's controller order. Index i here matches
    /// coin panel i, and the count picks the per-player-count background sprite and master label.
    /// </summary>
    public List<int> playerDevices = new List<int>();
    /// <summary>
    /// Coin totals after this level, keyed by device id; UpdateCoinCounts fills it before
    /// ShowUpdatedCoinCounts reads it.
    /// </summary>
    Dictionary<int, int> newCoinCountPerDeviceId = new Dictionary<int, int>();
    /// <summary>
    /// Totals read from the game state before this level's coins are added. Add throws on a
    /// repeated key, so each device may appear only once and UpdateCoinCounts may run only once.
    /// </summary>
    Dictionary<int, int> oldCoinCountPerDeviceId = new Dictionary<int, int>();

    void Awake()
    {
        AirConsole.instance.onMessage += OnMessage;
        AirConsole.instance.onDeviceStateChange += OnDeviceStateChange;

        if (AirConsole.instance.IsAirConsoleUnityPluginReady())
        {
            AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), "EndScreen"));
            Debug.Log("updated game state: " + AirConsole.instance.GetCustomDeviceState(0));
            List<int> allDevices = AirConsole.instance.GetControllerDeviceIds();
            for (int i = 0; i < allDevices.Count; i++)
            {
                // Devices listed as spare or late players in the game state did not play the
                // level, so they get no panel and no coins.
                if (!GameStateManager.PlayerIsInSpecialState(AirConsole.instance.GetCustomDeviceState(0), "sparePlayers", allDevices[i]) && !GameStateManager.PlayerIsInSpecialState(AirConsole.instance.GetCustomDeviceState(0), "latePlayers", allDevices[i]))
                {
                    playerDevices.Add(allDevices[i]);
                }
                else
                {
                    Debug.Log("not considering device " + allDevices[i] + " on end screen because it wasn't part of the level");
                }
            }
            // The label array holds one entry per player count, so one player uses index 0 and
            // four players use index 3.
            masterContinueText = masterUIsPerPlayerCount[playerDevices.Count - 1];
            masterContinueText.enabled = true;
            masterContinueText.text = "Waiting for " + AirConsole.instance.GetNickname(AirConsole.instance.GetMasterControllerDeviceId()) + " to continue";
        }
        else
        {
            Debug.LogWarning("plugin not ready. Are you sure you wanted to start from end screen?");
        }
        // Max keeps the index at 0 when no players were collected, as happens when the plugin is
        // not ready.
        backGroundUI.sprite = infoBGsPerPlayerCount[Mathf.Max(playerDevices.Count - 1, 0)];
        // Example: 83.456 seconds gives 1 minute, 23 seconds and 456 milliseconds, shown as
        // 01:23:45 because the milliseconds are cut to hundredths.
        TimeSpan t = TimeSpan.FromSeconds(GlobalGameLogic.instance.latestLevelTime);

        string answer = string.Format("{0:00}:{1:00}:{2:00}",
            t.Minutes,
            t.Seconds,
            t.Milliseconds / 10);
        timeText.text = answer;
        levelNameText.text = GlobalGameLogic.instance.latestLevelName;
        coinsText.text = GlobalGameLogic.instance.coinsPickedUpInLatestLevel.ToString();
        // Has to run after the players are collected, since it iterates over playerDevices.
        UpdateCoinCounts();
    }

    private void OnMessage(int deviceId, JToken message)
    {
        Debug.LogWarning("message from " + deviceId + ": " + message);
        StartCoroutine(ProcessMessage(deviceId, message));
    }

    /// <summary>
    /// Waits until the end of the frame before acting on the message. Only the master controller's
    /// continue action loads the level overview; every other message is ignored.
    /// </summary>
    IEnumerator ProcessMessage(int deviceId, JToken message)
    {
        Debug.LogWarning("start debug delay coroutine");
        yield return new WaitForEndOfFrame();
        Debug.LogWarning("wait over, start loading scene");
       
        if (deviceId == AirConsole.instance.GetMasterControllerDeviceId())
        {
            if (message["action"].ToString() == "continue")
            {
                SceneController.instance.LoadSceneWithDelay("LevelOverview", true, false, true);
            }
        }
    }

    /// <summary>
    /// Every participant gets the same level coin count added, so an old total of 10 with 3 coins
    /// picked up becomes 13. The new total goes into the shared game state and into AirConsole
    /// persistent data under the key coins for that player's UID. Each SetCustomDeviceState call
    /// reads the state written by the previous iteration, so the updates accumulate.
    /// </summary>
    void UpdateCoinCounts()
    {
        for (int i = 0; i < playerDevices.Count; i++)
        {
            oldCoinCountPerDeviceId.Add(playerDevices[i], GameStateManager.GetCoinCount(AirConsole.instance.GetCustomDeviceState(0), playerDevices[i]));
            newCoinCountPerDeviceId[playerDevices[i]] = oldCoinCountPerDeviceId[playerDevices[i]] + GlobalGameLogic.instance.coinsPickedUpInLatestLevel;
            AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateCoinData(AirConsole.instance.GetCustomDeviceState(0), playerDevices[i], newCoinCountPerDeviceId[playerDevices[i]]));
            AirConsole.instance.StorePersistentData("coins", newCoinCountPerDeviceId[playerDevices[i]], AirConsole.instance.GetUID(playerDevices[i]));
        }
        Debug.Log("updated coin counts. gamestate: " + AirConsole.instance.GetCustomDeviceState(0));
        // Called only after the loop, so every displayed device already has an entry in
        // newCoinCountPerDeviceId.
        ShowUpdatedCoinCounts();
    }

    /// <summary>
    /// Panel i shows player i. Panels beyond the player count are hidden, so every panel ends up
    /// either filled and active or inactive.
    /// </summary>
    void ShowUpdatedCoinCounts()
    {
        for (int i = 0; i < coinInfoUIs.Length; i++)
        {
            if (i < playerDevices.Count)
            {
                coinInfoUIs[i].playerName.text = AirConsole.instance.GetNickname(playerDevices[i]);
                coinInfoUIs[i].coinCount.text = newCoinCountPerDeviceId[playerDevices[i]].ToString();
                coinInfoUIs[i].gameObject.SetActive(true);
            }
            else
            {
                coinInfoUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the waiting label on every device state change, so it names whichever device is
    /// master at that moment.
    /// </summary>
    private void OnDeviceStateChange(int deviceId, JToken state)
    {
        masterContinueText.text = "Waiting for " + AirConsole.instance.GetNickname(AirConsole.instance.GetMasterControllerDeviceId()) + " to continue";
    }

    private void OnDestroy()
    {
        // The null check covers teardown when the AirConsole instance is already gone.
        // Unsubscribing stops events from calling handlers on a destroyed screen.
        if (AirConsole.instance != null)
        {
            AirConsole.instance.onMessage -= OnMessage;
            AirConsole.instance.onDeviceStateChange -= OnDeviceStateChange;
        }
    }
}
