/*
 * Drives a level selection pad: it tracks which players stand on it and lights one floor tile per
 * entered player. Once every player vehicle is inside, it either runs a three-step countdown or
 * hands the level choice to the level overview directly. Leaving the pad clears the all-in flag,
 * which aborts a running countdown after its current tick. A separate info trigger fades the
 * level's info texts and sprites in and out, and ShowLevelAsCompleted fills the central tile with
 * the best time, coin count and premium flag. AdjustForPlayerNumber picks the visible tile set and
 * supplies the renderers that UpdateTilesColors colors.
 */
using NDream.AirConsole;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelSelectionTrigger : A_InteractiveElement
{

    //scene references
    public TextMesh levelNameTM;
    //name of the level / scene - needs to be inheritted
    public string levelName;
    //count down TM, filled by trigger behaviour
    public TextMesh countdownTM;
    //access to overview
    public LevelOverview lo;
    public GameLogic gl;

    //tiles on ground showing player numbers and states of trigger
    public GameObject[] tilesPerPlayerNumber;
    public GameObject tilesParent;
    //materials for the tiles
    public Renderer[] tilesRenderers;
    private Material[] offMats;
    private Material[] onMats;
    public Material triggerOffMat;
    public Material triggerOnMat;
    /// <summary>
    /// Length of each countdown tick; a full countdown takes three ticks, about 1.95 s.
    /// </summary>
    private WaitForSeconds waitASec = new WaitForSeconds(0.65f);
    private int countdownInt;

    //information that updates in the triggers:
    //information texts
    private TextMesh[] levelInfoTMs;
    private SpriteRenderer[] levelInfoSRs;
    public Transform levelInfoParent;

    //centre tile for level info
    public MeshRenderer centralTile;
    public TextMesh timeTM;
    public TextMesh coinsTM;

    //parent of player symbols, to be deactivated as soon as countdown starts
    public GameObject symbolsParent;

    //bool for Luchador Mode
    public bool levelIsCompleted;
    public bool levelIsPremiumExclusive;

    //variable to overwrite level index before going into level
    public int overwriteVALevelIndex;

    /// <summary>
    /// Cleared by PlayerLeaves and set again just before a countdown starts; the countdown checks
    /// it after each tick.
    /// </summary>
    private bool allPlayersAreIn = true;
    /// <summary>
    /// Handle of the running countdown, so a new one can replace it.
    /// </summary>
    private Coroutine countdown;

    //counter ui
    public List<Vehicle> playersIn = new List<Vehicle>();

    //info text
    public List<Vehicle> playersInInfoTrigger = new List<Vehicle>();


    public void ShowLevelAsCompleted(bool isCompleted, float bestTime)
    {
        // activeSelf checks only this object's own flag, not whether a parent is inactive.
        if (gameObject.activeSelf)
        {
            if (isCompleted)
            {
                centralTile.materials = onMats;
                System.TimeSpan timer = System.TimeSpan.FromSeconds(bestTime);
                // Shows minutes, seconds and hundredths, so 75.5 s gives 01:15:50;
                // TimeSpan.Minutes runs from 0 to 59, so whole hours are not shown.
                timeTM.text = string.Format("{0:00}:{1:00}:{2:00}", timer.Minutes, timer.Seconds, timer.Milliseconds / 10);
                // Collected coins come from the saved state of device 0 for the connected
                // controllers; without a known total the coin text is left unchanged.
                if (GlobalGameLogic.totalCoinsPerLevel.ContainsKey(levelName))
                    coinsTM.text = GameStateManager.GetCoinsCollectedForLevel(AirConsole.instance.GetCustomDeviceState(0), AirConsole.instance.GetControllerDeviceIds(), levelName) + "/" + GlobalGameLogic.totalCoinsPerLevel[levelName];
            }
            else
            {
                centralTile.materials = offMats;
                timeTM.text = "--:--:--";

                // A missing total is logged here, unlike in the completed branch.
                if (!GlobalGameLogic.totalCoinsPerLevel.ContainsKey(levelName))
                {
                    Debug.LogError("don't know how many coins there are in " + levelName + ". On selector " + name + ". Please update manualy in GGL Awake");
                }
                else
                {
                    coinsTM.text = "0" + "/" + GlobalGameLogic.totalCoinsPerLevel[levelName];
                }
            }
            levelIsCompleted = isCompleted;
            // The premium flag is true when this trigger is in the premium list of the paywall
            // position chosen by the active paywall version.
            if (FindObjectOfType<PayWall>().positions[GlobalGameLogic.activePaywallVersion].GetComponent<PremiumLevelsAssignment>().premiumLevels.Contains(this))
            {
                levelIsPremiumExclusive = true;
            }
            else
            {
                levelIsPremiumExclusive = false;
            }
        }
    }

    //just randomly correcting. This only happens in the luchador level selection scene
    public override void Awake()
    {
        if (countdownTM != null)
        {
            countdownTM.text = string.Empty;
        }
        if (gl == null)
        {
            gl = FindObjectOfType<GameLogic>();
        }
        // Single-element arrays, because renderers take material arrays; each tile and the central
        // tile get one material.
        onMats = new Material[] { triggerOnMat };
        offMats = new Material[] { triggerOffMat };
        if (levelInfoParent != null)
        {
            levelInfoTMs = levelInfoParent.GetComponentsInChildren<TextMesh>();
            levelInfoSRs = levelInfoParent.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < levelInfoSRs.Length; i++)
            {
                // A near-instant fade to 0 hides the info sprites and texts until a player enters
                // the info trigger.
                LeanTween.alpha(levelInfoSRs[i].gameObject, 0, 0.01f);
            }
            for (int i = 0; i < levelInfoTMs.Length; i++)
            {
                LeanTween.alpha(levelInfoTMs[i].gameObject, 0, 0.01f);
            }
        }
    }

    public void PlayerEntersTrigger(Vehicle player)
    {
        // A player who is already counted does nothing on re-entry, so sounds and tiles are not
        // repeated.
        if (!playersIn.Contains(player))
        {
            if (gl == null)
            {
                gl = FindObjectOfType<GameLogic>();
                Debug.LogWarning("gl was null on " + name + " found: " + gl);
            }
            playersIn.Add(player);
            // The clip index follows entry order: the first player plays enterTrigger[0], the
            // second enterTrigger[1].
            gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.enterTrigger[playersIn.Count - 1]);
            UpdateTilesColors(playersIn.Count);

            //special arena mode stuff that only happens with one player
            if (name.Contains("Arena") && gl.playerVehicles.Count == 1)
            {
                // On an arena pad with one player vehicle only a hint appears, and no countdown or
                // level start follows.
                gl.activeCanvas.ShowHint(hintID.ARENASINGLEPLAYER);
            }
            //this is a performance freak, but... 
            else if (gl.playerVehicles.Count == playersIn.Count)
            {
                //for cases with luchador where there is no countdown
                if (lo != null)
                {
                    // Pads without countdown text hand the level over at once and pass
                    // overwriteVALevelIndex; the countdown passes -1 instead.
                    if (countdownTM != null)
                    {
                        // Reset here because an earlier leave left it false, which would end the
                        // new countdown at once.
                        allPlayersAreIn = true;
                        // A countdown from before a leave and re-entry is replaced, not run twice.
                        if (countdown != null) StopCoroutine(countdown);
                        countdown = StartCoroutine(Countdown());
                    }
                    else
                    {
                        lo.TriggerEntered(levelName, overwriteVALevelIndex);
                    }
                }
                else
                {
                    // Without a level overview, all players entering finishes the current level
                    // instead.
                    gl.LevelOver();
                }
            }
        }
    }

    public override void AdjustForPlayerNumber(int players)
    {
        for (int i = 0; i < tilesPerPlayerNumber.Length; i++)
        {
            // Only the tile set for this player count, at index players - 1, is shown and supplies
            // the renderers, and any other active set is hidden; a count outside the array leaves
            // tilesRenderers as it was.
            if (i == players - 1)
            {
                tilesParent = tilesPerPlayerNumber[i];
                tilesParent.SetActive(true);
                tilesPerPlayerNumber[i].SetActive(true);
                tilesRenderers = tilesParent.GetComponentsInChildren<Renderer>();
            }
            else if (tilesPerPlayerNumber[i].activeSelf)
            {
                tilesPerPlayerNumber[i].SetActive(false);
            }
        }

        if (name.Contains("Arena"))
        {
            //ignore 2 player setups, this thing is just meh on two players
            //2 players have a tile layout of one player
            if (players == 1 || players == 2)
            {
                // On an arena pad set 0 is also shown with one or two players; with two, sets 0
                // and 1 are both visible while the colors go to set 1.
                tilesPerPlayerNumber[0].SetActive(true);
            }
        }
    }

    IEnumerator Countdown()
    {
        // Counts down 3, 2, 1, 0 and plays levelTriggerCountdown[3], [2] and [1] before each tick,
        // then starts the level with index -1.
        countdownInt = 3;
        countdownTM.text = countdownInt.ToString();
        // Player symbols are hidden for the countdown and shown again only if it is aborted.
        symbolsParent.SetActive(false);
        while (countdownInt > 0 && allPlayersAreIn)
        {
            gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.levelTriggerCountdown[countdownInt]);
            yield return waitASec;
            // A leave during the wait stops the count without a further decrement; the loop then
            // exits on the flag.
            if (allPlayersAreIn)
            {
                countdownInt--;
                if (countdownInt < 0)
                {
                    countdownInt = 0;
                }
                countdownTM.text = countdownInt.ToString();
            }
        }
        if (allPlayersAreIn)
        {
            lo.TriggerEntered(levelName, -1);
        }
        else
        {
            countdownTM.text = string.Empty;
            symbolsParent.SetActive(true);
        }
    }

    public void PlayerLeaves(Vehicle player)
    {
        if (playersIn.Contains(player))
        {
            // Runs only for counted players, so stray leave events don't touch sounds or tiles.
            gl.sfx.mainSfxSource.PlayOneShot(gl.sfx.leaveTrigger);
            playersIn.Remove(player);
            UpdateTilesColors(playersIn.Count);
            // Any leave, even with no countdown running, marks the pad as not full; the next entry
            // that fills it sets the flag again.
            allPlayersAreIn = false;
            // Text and symbols reset at once instead of waiting for the countdown to see the flag.
            if (countdownTM != null)
            {
                countdownTM.text = string.Empty;
                symbolsParent.SetActive(true);
            }
            
            
        }

        //Hint could be sown on arena whenever the last player has left the trigger, regardless of if it was singleplayer or multiplayer
        if (name.Contains("Arena"))
        {
            // Runs for any leave call, counted or not, so the arena hint hides whenever the pad is
            // empty.
            if (playersIn.Count == 0)
            {
                gl.activeCanvas.HideHint();
            }
        }
    }

    public void UpdateTilesColors(int enteredPlayers)
    {
        // The first enteredPlayers tiles light up and the rest stay off: with four tiles and two
        // players, tiles 0 and 1 are on.
        for (int i = 0; i < tilesRenderers.Length; i++)
        {
            if (i < enteredPlayers)
            {
                tilesRenderers[i].materials = onMats;
            }
            else
            {
                tilesRenderers[i].materials = offMats;
            }
        }
    }

    public void PlayerEntersInfoTrigger(Vehicle player)
    {
        // Fades in only for the first player entering the info area; the list below ignores
        // duplicates.
        if (playersInInfoTrigger.Count == 0)
        {
            for (int i = 0; i < levelInfoSRs.Length; i++)
            {
                LeanTween.alpha(levelInfoSRs[i].gameObject, 1f, 0.3f);
            }
            for (int i = 0; i < levelInfoTMs.Length; i++)
            {
                LeanTween.alpha(levelInfoTMs[i].gameObject, 1f, 0.3f);
            }
        }
        if (!playersInInfoTrigger.Contains(player))
        {
            playersInInfoTrigger.Add(player);
        }
    }

    public void PlayerLeavesInfoTrigger(Vehicle player)
    {
        if (playersInInfoTrigger.Contains(player))
        {
            playersInInfoTrigger.Remove(player);
            // Fades out once the last player has left.
            if (playersInInfoTrigger.Count == 0)
            {
                for (int i = 0; i < levelInfoSRs.Length; i++)
                {
                    LeanTween.alpha(levelInfoSRs[i].gameObject, 0, 0.3f);
                }
                for (int i = 0; i < levelInfoTMs.Length; i++)
                {
                    LeanTween.alpha(levelInfoTMs[i].gameObject, 0, 0.3f);
                }
            }
        }
    }
}
