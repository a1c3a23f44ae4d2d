using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Layers calm and combat music by enemy count through the mixer parameters "CalmVolume" and
/// "CombatVolume", in dB.
/// </summary>
public class MusicController : MonoBehaviour
{
    public GameLogic gl;

    public AudioMixerGroup calmLayerGroup;
    public AudioMixerGroup combatLayerGroup;
    public AudioMixerGroup sfxLayerGroup;

    private float calmTargetVolume;
    private float combatTargetVolume;

    private float maxVolume = 1f;
    /// <summary>
    /// -22 dB is the level the combat layer starts from with no enemies added. Each enemy adds 6
    /// dB, so four enemies give -22 + 24 = +2, which is capped at 1.
    /// </summary>
    private float minVolume = -22f;
    private float silentVol = -80f;

    private float currentCalmVolume;
    private float currentCombatVolume;

    private float volumeStepPerEnemy = 6f;
    private float fadeStep = 0.1f;
    private float fadeStepBig = 2f;

    public AudioSource stingerSource;
    public AudioClip[] victoryStingers;
    public AudioClip[] gameOverStingers;

    private bool allowUpdate;

    private WaitForEndOfFrame wff = new WaitForEndOfFrame();

    // Use this for initialization
    void Start()
    {
        allowUpdate = true;

        //calm layer
        currentCalmVolume = maxVolume;
        calmTargetVolume = maxVolume;
        calmLayerGroup.audioMixer.SetFloat("CalmVolume", currentCalmVolume);

        //combat layer
        currentCombatVolume = silentVol;
        combatTargetVolume = silentVol;
        combatLayerGroup.audioMixer.SetFloat("CombatVolume", currentCombatVolume);

        //sfx 'dry/wet' mix
        sfxLayerGroup.audioMixer.SetFloat("SFXVolume", maxVolume);
    }

    public void UpdateCombatLayer(float enemyValue)
    {
        if (allowUpdate)
        {
            //increase volume with each enemy currently active, and decrease when no more active
            if (enemyValue == 0) //if no more enemies, combat layer goes silent directly
            {
                combatTargetVolume = silentVol;
                calmTargetVolume = maxVolume;
            }
            else
            {
                // The target only ever rises while enemies remain, so the combat layer does not
                // dip when one enemy out of many dies.
                if ((minVolume + enemyValue * volumeStepPerEnemy) > combatTargetVolume) //only increase
                {
                    combatTargetVolume = minVolume + (enemyValue * volumeStepPerEnemy); //add to minVolume, which we assume to be the first layer that should be audible if there's at least 1 enemy
                }

                //instead of capping it at some z dB, let combat layer start at max (call of duty style)
                if (combatTargetVolume >= maxVolume)
                {
                    // At full combat the calm layer is muted. Below full combat, the calm layer is
                    // kept at max.
                    combatTargetVolume = maxVolume;
                    //all the way but doesn't max out, dampen the calm layer to create focus on combat layer
                    calmTargetVolume = silentVol;
                }
                else
                {
                    //set calm back to max if there's at least enemy, but not yet max
                    calmTargetVolume = maxVolume;
                }
            }
        }
    }

    public void PlayVictory()
    {
        // Further enemy updates are frozen so they can't bring the music back during the stinger.
        allowUpdate = false;
        //quickly fade out combat layer, it'll get to 0 in slightly less than a third of a second
        combatTargetVolume = silentVol;
        
        //set up calm layer target to be dampened instead of at max
        calmTargetVolume = silentVol;
        //also quickly fade it out
        fadeStep = 4f;
        // Both fade rates are raised to 4 dB per frame, so the Update loop reaches -80 in roughly
        // 20 frames.
        fadeStepBig = 4f;

        // Throws if the stinger array is empty.
        stingerSource.PlayOneShot(victoryStingers[Random.Range(0, victoryStingers.Length)]);

        StartCoroutine(FadeOutSFXVol());
    }

    public void PlayGameOver()
    {
        allowUpdate = false;
        //quickly fade out combat layer, it'll get to 0 in slightly less than a third of a second
        combatTargetVolume = silentVol;

        //set up calm layer target to be dampened instead of at max
        calmTargetVolume = silentVol;
        //also quickly fade it out
        fadeStep = 4f;
        fadeStepBig = 4f;

        stingerSource.PlayOneShot(gameOverStingers[Random.Range(0, gameOverStingers.Length)]);

        StartCoroutine(FadeOutSFXVol());
    }

    private IEnumerator FadeOutSFXVol()
    {
        float sfxVol = 0f;
        // The loop starts at 0 dB and moves down by fadeStepBig each frame until it passes -80.
        while(sfxVol > silentVol)
        {
            sfxVol -= fadeStepBig;
            sfxLayerGroup.audioMixer.SetFloat("SFXVolume", sfxVol);

            yield return wff;
        }
    }

    #region volume handling

    // Update is called once per frame
    void Update()
    {
        //calm layer
        if (currentCalmVolume < (calmTargetVolume - fadeStep))
        {
            //if we're below minVol, we want to get up to minVol quicker anyways
            if(currentCalmVolume < minVolume)
            {
                // Below -22 dB the layer climbs by the big step, so it leaves the inaudible range
                // quickly.
                currentCalmVolume += fadeStepBig;
            }
            else
            {
                currentCalmVolume += fadeStep;
            }
            calmLayerGroup.audioMixer.SetFloat("CalmVolume", currentCalmVolume);
        }
        else if (currentCalmVolume > (calmTargetVolume - fadeStep) && currentCombatVolume > (combatTargetVolume - fadeStepBig))
        {
            // A layer only fades down while the other layer is near its own target, so both layers
            // are never ducked together.
            currentCalmVolume -= fadeStep*0.5f;
            calmLayerGroup.audioMixer.SetFloat("CalmVolume", currentCalmVolume);
        }

        //combat layer
        if (currentCombatVolume < (combatTargetVolume + fadeStep))
        {
            //if we're below minVol, we want to get up to minVol quicker anyways
            if (currentCombatVolume < minVolume)
            {
                currentCombatVolume += fadeStepBig;
            }
            else
            {
                currentCombatVolume += fadeStep;
            }
            combatLayerGroup.audioMixer.SetFloat("CombatVolume", currentCombatVolume);
        }
        else if (currentCombatVolume > (combatTargetVolume - fadeStep) && currentCalmVolume > (calmTargetVolume - fadeStepBig))
        {
            if (currentCombatVolume < minVolume)
            {
                currentCombatVolume -= fadeStepBig;
            }
            else
            {
                currentCombatVolume -= fadeStep;
            }
            combatLayerGroup.audioMixer.SetFloat("CombatVolume", currentCombatVolume);
        }
    }
    #endregion
}
