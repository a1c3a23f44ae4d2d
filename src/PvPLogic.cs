/*
 * Runs a player-versus-player arena match from mode choice to end screen. Start hides every Coin
 * and WeaponPickup in the scene. InitializePvP and SelectMode drive the mode-choice screen, and
 * StartGame runs a one-time countdown that shows the per-player UI boxes, enables input and starts
 * two self-repeating pickup spawners. During play, PlayerDied and PlayerLeft update scores, start
 * Respawn coroutines and refresh crowns. Reaching the target score, or having one player left,
 * starts GameOver, which freezes play, stores health, scores and vehicle data for the next scenes,
 * then loads the end screen. UI boxes are always indexed by Vehicle.playerIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NDream.AirConsole;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PvPLogic : MonoBehaviour {
    public GameLogic gl;
    public Canvas pvpCanvas;
    public Text winText;
    public Text winTextHint;
    private Coin[] healthUps;
    /// <summary>
    /// Base spawn delays in seconds, picked at random. Health pickups scale them by 0.8 (4 to 8 s)
    /// and weapon pickups by 1.5 (7.5 to 15 s).
    /// </summary>
    private float[] healthWaits = new float[] { 5, 6, 7, 10 };
    /// <summary>
    /// Cached yield instruction, reused by the respawn and start countdowns so each one-second step
    /// allocates nothing new.
    /// </summary>
    private WaitForSeconds waitASec = new WaitForSeconds(1f);
    private WeaponPickup[] weaponPickups;
    private WaitForSeconds weaponSpawnAnnouncementWait = new WaitForSeconds(6);
    private WaitForSeconds healthSpawnAnnouncementWait = new WaitForSeconds(6);

    public PvPIngameUIBox[] playerUIBoxes;
    public Text countdownText;
    public Text readyText;
    public Image playerUIBGLines;
    public pvpGameMode selectedGameMode;
    public Image modeImageLeft;
    public Image modeImageRight;
    public Text[] modeTextsLeft;
    public Text[] modeTextsRight;
    public Color textActive;
    public Color textInactive;
    public GameObject leftModeParent;
    public GameObject rightModeParent;
    public GameObject introScreenParent;
    public GameObject instructionsParent;
    public Text topInstruction;
    public Sprite activeModeSpriteLeft;
    public Sprite inactiveModeSpriteLeft;
    public Sprite activeModeSpriteRight;
    public Sprite inactiveModeSpriteRight;
    /// <summary>
    /// Set once the countdown starts, so repeated start requests cannot run a second countdown.
    /// </summary>
    private bool started;

    /// <summary>
    /// Each pickup's spawn particle system is moved up to the pickup's parent before the pickup is
    /// deactivated. Deactivating a GameObject also deactivates its children, so this keeps the
    /// announcement effect playable while the pickup itself is still hidden.
    /// </summary>
    private void Start() {
        healthUps = FindObjectsOfType<Coin>();
        for (int i = 0; i < healthUps.Length; i++) {
            healthUps[i].spawnParticleSystem.Stop();
            healthUps[i].spawnParticleSystem.transform.SetParent(healthUps[i].transform.parent);
            healthUps[i].gameObject.SetActive(false);
        }

        weaponPickups = FindObjectsOfType<WeaponPickup>();
        for (int i = 0; i < weaponPickups.Length; i++) {
            weaponPickups[i].spawnParticleSystem.Stop();
            weaponPickups[i].spawnParticleSystem.transform.SetParent(weaponPickups[i].transform.parent);
            weaponPickups[i].gameObject.SetActive(false);
        }

        // The background lines stay hidden until the countdown ends. The intro screen covers the
        // arena until then.
        playerUIBGLines.enabled = false;
        introScreenParent.SetActive(true);
    }

    /// <summary>
    /// In MOSTKILLS mode the killer gains a point unless the killer is null or the victim itself,
    /// and the victim respawns after a 10-second countdown with spawn points reshuffled. Other
    /// modes hand the death to the round logic. Crowns are recomputed in both cases.
    /// </summary>
    public void PlayerDied(Vehicle player, Vehicle killer) {
        if (selectedGameMode == pvpGameMode.MOSTKILLS) {
            if (killer != null && killer != player) {
                killer.pvpScore += 1;
                playerUIBoxes[killer.playerIndex].scoreText.text = killer.pvpScore.ToString();

                // Scores grow by one per kill, so this exact check fires once, on the fifth kill.
                if (killer.pvpScore == 5) {
                    StartCoroutine(GameOver());
                }
            }

            // The flag is set while a Respawn coroutine is pending, so a second death report
            // cannot queue a second respawn for the same vehicle.
            if (!player.isBeingRespawnedInPvP) {
                StartCoroutine(Respawn(player, true));
            }
        }
        else {
            HandleLTSScoresAndRespawningAfterDeathOrLeaving(player);
        }
        UpdateCrowns();
    }

    /// <summary>
    /// Round logic that reads gl.notDeadPlayers after a death or departure. Zero survivors counts
    /// as a draw: every dead player respawns and nobody scores. One survivor wins the round, and a
    /// third round win ends the match; otherwise the dead respawn. Two or more survivors leave the
    /// round running. The player argument is only used for logging and is null when called from
    /// PlayerLeft.
    /// </summary>
    private void HandleLTSScoresAndRespawningAfterDeathOrLeaving(Vehicle player = null) {

        if (player != null) {
            Debug.Log("player w/ id: " + player.deviceId + " died in LTS, remaining player count: " + gl.notDeadPlayers.Count);
        }
        if (gl.notDeadPlayers.Count == 0) {
            // Spawn points are shuffled once here and Respawn is told not to shuffle, so all
            // players respawned together use one assignment, each taking the spawn point at its
            // playerIndex.
            gl.ShuffleSpawnTransforms();
            foreach (Vehicle p in gl.deadPlayers) {
                if (!p.isBeingRespawnedInPvP) {
                    StartCoroutine(Respawn(p, false));
                }
            }
        }
        else if (gl.notDeadPlayers.Count == 1) {
            gl.notDeadPlayers[0].pvpScore += 1;
            playerUIBoxes[gl.notDeadPlayers[0].playerIndex].scoreText.text = gl.notDeadPlayers[0].pvpScore.ToString();
            // The winner stays alive, and Respawn stops these particles the next time this vehicle
            // respawns.
            gl.notDeadPlayers[0].lastTankWinParticles.Play();

            if (gl.notDeadPlayers[0].pvpScore == 3) {
                StartCoroutine(GameOver());
            }
            else {
                gl.ShuffleSpawnTransforms();
                foreach (Vehicle p in gl.deadPlayers) {
                    if (!p.isBeingRespawnedInPvP) {
                        StartCoroutine(Respawn(p, false));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears every crown, finds the top score, then crowns everyone who has it. Example: scores 2,
    /// 2, 1 give crowns to both players on 2. If every score is 0, highestScore stays 0 and nobody
    /// is crowned.
    /// </summary>
    private void UpdateCrowns() {
        List<Vehicle> topSpotPlayers = new List<Vehicle>();
        int highestScore = 0;

        //remove crowns from all players, reset UI crown display
        for (int i = 0; i < gl.playerVehicles.Count; i++) {
            gl.playerVehicles[i].arenaCrown.SetActive(false);
            playerUIBoxes[gl.playerVehicles[i].playerIndex].crownImage.enabled = false;
            if (gl.playerVehicles[i].pvpScore > highestScore) highestScore = gl.playerVehicles[i].pvpScore;
        }
        //check which player/s have the highest score, save it into the list, display crowns only for those
        if (highestScore > 0) {
            for (int i = 0; i < gl.playerVehicles.Count; i++) {
                if (gl.playerVehicles[i].pvpScore == highestScore)
                    topSpotPlayers.Add(gl.playerVehicles[i]);
            }
            for (int i = 0; i < topSpotPlayers.Count; i++) {
                topSpotPlayers[i].arenaCrown.SetActive(true);
                playerUIBoxes[topSpotPlayers[i].playerIndex].crownImage.enabled = true;
            }
        }
    }

    /// <summary>
    /// The leaving player's UI box is looked up by device id before gl.DespawnPlayer runs. If only
    /// one vehicle remains, the match ends. Otherwise, in last-man-standing mode, the departure is
    /// fed to the round logic with no player, since it can leave a single survivor.
    /// </summary>
    public void PlayerLeft(int deviceId) {
        playerUIBoxes[gl.playerVehiclesByDeviceId[deviceId].playerIndex].gameObject.SetActive(false);
        gl.DespawnPlayer(deviceId);
        if (gl.playerVehicles.Count == 1) {
            StartCoroutine(GameOver());
        }
        else {
            if (selectedGameMode == pvpGameMode.LASTMANSTANDING) {
                HandleLTSScoresAndRespawningAfterDeathOrLeaving();
            }
            UpdateCrowns();
        }
    }

    /// <summary>
    /// Shows a per-second countdown on the player's UI box (10 s in MOSTKILLS, 5 s otherwise). It
    /// then places the vehicle at the spawn point of its playerIndex, restores full HP and both
    /// lifebars, and reactivates it. Finally it removes the vehicle from gl.deadPlayers and clears
    /// the pending flag.
    /// </summary>
    private IEnumerator Respawn(Vehicle player, bool shuffleSpawnTransforms) {
        player.isBeingRespawnedInPvP = true;
        int i = player.playerIndex;
        // Example: in MOSTKILLS the overlay reads 10, 9 … 1, about ten seconds in total before the
        // vehicle returns.
        int remainingSeconds = selectedGameMode == pvpGameMode.MOSTKILLS ? 10 : 5;
        while (remainingSeconds > 0) {
            playerUIBoxes[i].countdownOverlay.gameObject.SetActive(true);
            playerUIBoxes[i].countdownText.text = remainingSeconds.ToString();
            yield return waitASec;
            remainingSeconds -= 1;
        }
        // The vehicle can be destroyed while the countdown runs, for example if its player leaves.
        // In that case only a warning is logged.
        if (player != null) {
            playerUIBoxes[i].countdownOverlay.gameObject.SetActive(false);
            gl.offScreenInd.AddIndicator(player.offScreenIndicatorCube, player.playerColorIndex, player.playerColor);
            // Only MOSTKILLS respawns ask for a reshuffle here. Round respawns were already
            // shuffled by the caller.
            if (shuffleSpawnTransforms) gl.ShuffleSpawnTransforms();
            player.transform.position = gl.playerSpawnPositions[i].position;
            player.transform.rotation = gl.playerSpawnPositions[i].rotation;
            player.gameObject.SetActive(true);
            gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.dropShipDropOff);
            player.hp = player.fullHP;
            player.lifebar.fillAmount = 1f;
            player.lifebar.color = player.lifebarFull;
            player.lastTankWinParticles.Stop();
            player.Reactivate();
            playerUIBoxes[i].lifebar.fillAmount = 1f;
            playerUIBoxes[i].lifebar.color = player.lifebarFull;
            gl.dropShipController.respawnParticles.transform.position = player.transform.position;
            gl.dropShipController.respawnParticles.Play();
            // Removal happens only after the vehicle is active again, so during the countdown the
            // player still counts as dead for the round logic.
            gl.deadPlayers.Remove(player);
            player.isBeingRespawnedInPvP = false;
        }
        else {
            Debug.LogWarning("tried to respawn a player (with playerindex " + i + ", but that player vehicle is null");
        }
    }

    /// <summary>
    /// Blocks input, stops every vehicle accelerating and disables damage, then plays victory
    /// music. After three seconds it saves data for the following scenes and loads ArenaEndScreen.
    /// </summary>
    private IEnumerator GameOver() {
        gl.allowInput = false;
        for (int i = 0; i < gl.playerVehicles.Count; i++) {
            gl.playerVehicles[i].driver.Accelerate(false);
            gl.playerVehicles[i].allowDamage = false;
        }
        gl.music.PlayVictory();
        yield return new WaitForSeconds(3f);

        //save health states to global custom device state so vehicle assembly can grab it
        AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdatePlayerHealth(AirConsole.instance.GetCustomDeviceState(0), gl.playerVehicles));

        //save which game mode was played last so the vehicle selection knows which mode to load again
        GlobalGameLogic.modeLastPlayed = selectedGameMode;
        // Both global dictionaries are cleared before refilling, so they hold only the current
        // players and Add never meets a key left from an earlier match.
        GlobalGameLogic.pvpScoreByDeviceId.Clear();
        GlobalGameLogic.pvpTempVehicleDataByDeviceId.Clear();
        for (int i = 0; i < gl.playerVehicles.Count; i++) {
            GlobalGameLogic.pvpTempVehicleDataByDeviceId.Add(gl.playerVehicles[i].deviceId, gl.playerVehicles[i].tempVehicleDataForPvP);
            GlobalGameLogic.pvpScoreByDeviceId.Add(gl.playerVehicles[i].deviceId, gl.playerVehicles[i].pvpScore);
        }

        Debug.LogWarning("_______Analytics Call: levelComplete " + SceneManager.GetActiveScene().name);
        Analytics.CustomEvent("levelComplete", new Dictionary<string, object>
        {
          { "name", SceneManager.GetActiveScene().name },
          { "players", gl.playerVehicles.Count },
          { "mode", selectedGameMode },
          { "joystickDistance", GlobalGameLogic.activeJoystickDistance }
        });

        SceneController.instance.LoadSceneWithDelay("ArenaEndScreen", false, false, false);
    }

    /// <summary>
    /// Waits a random delay, plays the announcement particles on one random health pickup, then
    /// activates it six seconds later unless it is already active. It then starts itself again, so
    /// it loops for the rest of the match. Example: a base of 7 gives 5.6 s plus the 6 s
    /// announcement.
    /// </summary>
    private IEnumerator ActivateHealthUps() {
        float wait = healthWaits[UnityEngine.Random.Range(0, healthWaits.Length)] * 0.8f;
        Debug.Log("next healthup in " + wait);
        yield return new WaitForSeconds(wait);

        int chosenHU = UnityEngine.Random.Range(0, healthUps.Length);
        healthUps[chosenHU].spawnParticleSystem.Play();
        yield return healthSpawnAnnouncementWait;
        // Only the chosen index passes the check. An already active pickup is left as it is, and
        // that cycle spawns nothing new.
        for (int i = 0; i < healthUps.Length; i++) {
            if (i == chosenHU && healthUps[i].gameObject.activeSelf == false) {
                healthUps[i].gameObject.SetActive(true);
                gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.spawnHealthInPvP, 0.15f);
            }
        }

        StartCoroutine(ActivateHealthUps());
    }

    /// <summary>
    /// Same loop as the health spawner with longer delays, for example a base of 10 gives 15 s.
    /// Init runs after activation so the pickup is set up each time it appears.
    /// </summary>
    private IEnumerator ActivateWeaponPickups() {
        float wait = healthWaits[UnityEngine.Random.Range(0, healthWaits.Length)] * 1.5f;
        Debug.Log("next weapon in " + wait);
        yield return new WaitForSeconds(wait);
        int chosenInt = UnityEngine.Random.Range(0, weaponPickups.Length);
        weaponPickups[chosenInt].spawnParticleSystem.Play();
        yield return weaponSpawnAnnouncementWait;
        for (int i = 0; i < weaponPickups.Length; i++) {
            if (i == chosenInt && weaponPickups[i].gameObject.activeSelf == false) {
                weaponPickups[i].gameObject.SetActive(true);
                gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.spawnWeaponInPvP, 0.35f);
                weaponPickups[i].Init();
            }
        }
        StartCoroutine(ActivateWeaponPickups());
    }

    /// <summary>
    /// Ignored unless the instructions screen is showing. Once the countdown hides that screen, the
    /// mode is locked. The left panel stands for MOSTKILLS and the right for the other mode; the
    /// chosen side is scaled to 1.1 and gets the active sprite and text colour, and the choice is
    /// also written into the shared device state.
    /// </summary>
    public void SelectMode(pvpGameMode newMode) {
        if (instructionsParent.gameObject.activeSelf == false) {
            return;
        }
        gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.modeSelect);
        selectedGameMode = newMode;
        if (newMode == pvpGameMode.MOSTKILLS) {
            leftModeParent.transform.localScale = Vector3.one * 1.1f;
            rightModeParent.transform.localScale = Vector3.one;
            modeImageRight.sprite = inactiveModeSpriteRight;
            modeImageLeft.sprite = activeModeSpriteLeft;

            //save mode to state
            AirConsole.instance.SetCustomDeviceState(GameStateManager.SetMode(AirConsole.instance.GetCustomDeviceState(0), "pvp-bo5"));

            for (int i = 0; i < modeTextsLeft.Length; i++) {
                modeTextsLeft[i].color = textActive;
            }
            for (int i = 0; i < modeTextsRight.Length; i++) {
                modeTextsRight[i].color = textInactive;
            }
        }
        else {
            leftModeParent.transform.localScale = Vector3.one;
            rightModeParent.transform.localScale = Vector3.one * 1.1f;
            modeImageRight.sprite = activeModeSpriteRight;
            modeImageLeft.sprite = inactiveModeSpriteLeft;

            //save mode to state
            AirConsole.instance.SetCustomDeviceState(GameStateManager.SetMode(AirConsole.instance.GetCustomDeviceState(0), "pvp-lts"));

            for (int i = 0; i < modeTextsLeft.Length; i++) {
                modeTextsLeft[i].color = textInactive;
            }
            for (int i = 0; i < modeTextsRight.Length; i++) {
                modeTextsRight[i].color = textActive;
            }
        }
    }

    /// <summary>
    /// Only the first call starts the countdown. Later calls are only logged.
    /// </summary>
    public void StartGame() {
        if (!started) {
            StartCoroutine(Countdown());
            started = true;
        }
        else {
            Debug.Log("received start game input again, but cd is already running");
        }
    }

    /// <summary>
    /// Disables input, marks the PvPInstruction scene in the device state, and preselects
    /// MOSTKILLS. It names the master controller's player as the one who chooses.
    /// </summary>
    public void InitializePvP() {
        gl.allowInput = false;

        //save that we are no longer in title or vehicle selection
        AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), "PvPInstruction"));

        SelectMode(pvpGameMode.MOSTKILLS);
        topInstruction.text = AirConsole.instance.GetNickname(AirConsole.instance.GetMasterControllerDeviceId()) + " selects the game mode";
    }

    /// <summary>
    /// Hides the instructions, which locks the mode. It hides all UI boxes, fills in names and
    /// pictures for the present players, and counts down 3, 2, 1. It then shows the UI boxes of
    /// present players only, starts the spawners, enables input and queues the combat music.
    /// </summary>
    private IEnumerator Countdown() {
        instructionsParent.SetActive(false);
        readyText.enabled = true;
        countdownText.enabled = true;
        for (int i = 0; i < playerUIBoxes.Length; i++) {
            playerUIBoxes[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < gl.playerVehicles.Count; i++) {
            PrepareUIForPlayer(gl.playerVehicles[i]);
        }
        int cd = 3;
        while (cd > 0) {
            // cd is used for the sound before it is decremented, so the loop plays cues 3, 2, 1.
            // After the loop cd is 0, so the next line plays cue 0 as the start signal.
            gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.levelTriggerCountdown[cd]);
            countdownText.text = cd.ToString();
            cd -= 1;
            yield return waitASec;
        }
        gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.levelTriggerCountdown[cd]);

        playerUIBGLines.enabled = true;
        for (int i = 0; i < gl.playerVehicles.Count; i++) {
            DisplayUIForPlayer(gl.playerVehicles[i]);
        }

        //save that we are no longer in title or vehicle selection
        AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), "Ingame"));

        StartCoroutine(ActivateHealthUps());
        // Both spawners start only after the countdown, so no pickup appears before play begins.
        StartCoroutine(ActivateWeaponPickups());
        readyText.enabled = false;
        countdownText.enabled = false;
        introScreenParent.SetActive(false);
        gl.allowInput = true;
        StartCoroutine(BeginCombatMusic());

        Debug.LogWarning("_______Analytics Call: start level " + SceneManager.GetActiveScene().name);
        Analytics.CustomEvent("startLevel", new Dictionary<string, object>
        {
          { "name", SceneManager.GetActiveScene().name },
          { "players", gl.playerVehicles.Count }
        });
    }

    /// <summary>
    /// The combat music layer comes in seven seconds after the fight starts.
    /// </summary>
    private IEnumerator BeginCombatMusic() {
        yield return new WaitForSeconds(7f);
        gl.music.UpdateCombatLayer(10f);
    }

    /// <summary>
    /// Starts an asynchronous download of the player's 128-pixel profile picture and sets the
    /// nickname right away. The picture appears when the download finishes.
    /// </summary>
    public void PrepareUIForPlayer(Vehicle player) {
        StartCoroutine(DisplayProfilePic(AirConsole.instance.GetProfilePicture(player.deviceId, 128), player.playerIndex));
        playerUIBoxes[player.playerIndex].playerName.text = AirConsole.instance.GetNickname(player.deviceId);
    }

    public void DisplayUIForPlayer(Vehicle player) {
        playerUIBoxes[player.playerIndex].gameObject.SetActive(true);
        // The background sprite is picked by the player's colour index, not by playerIndex.
        playerUIBoxes[player.playerIndex].backgroundImage.sprite = playerUIBoxes[player.playerIndex].backgroundsByColorIndex[player.playerColorIndex];
        playerUIBoxes[player.playerIndex].countdownOverlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits for the WWW request, builds a sprite from the whole downloaded texture with a centred
    /// pivot, then disposes the request.
    /// </summary>
    private IEnumerator DisplayProfilePic(string url, int index) {
        var www = new WWW(url);
        yield return www;
        playerUIBoxes[index].profilePic.sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        www.Dispose();
    }
}
