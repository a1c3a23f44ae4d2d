/*
 * Runs a spike trap cycle repeatedly. Each cycle waits, warns with a red field and a sound, then
 * extends the spikes and damages every living player in the damage trigger each physics step for
 * activeTime seconds. timeMode chooses whether the wait comes from a fixed interval, a repeating
 * pattern or a random draw. Trigger callbacks keep the list of players inside, and the trap raises
 * their drag while it hits them and resets it afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpikeTrap : MonoBehaviour {

    //how does the spike trap impose a rhythm
    public trapTimeMode timeMode;
    //how much dmg a trap does
    public float damage;
    public float rhythmInterval;
    public float[] pattern;
    public int randomMin;
    public int randomMax;
    public float activeTime;
    public float startOffset;
    private float activeTimeStart;
    private WaitForSeconds wait;
    private WaitForSeconds colorWait;
    /// <summary>
    /// Warning time between the red field appearing and the spikes attacking.
    /// </summary>
    private float colorTime = 0.7f;
    private int patternIndex;
    private WaitForFixedUpdate wffu = new WaitForFixedUpdate();

    public GameObject redField;
    //the movement of the spikes is game logic (or directly in script), the movement is just in anim
    private Animator anim;
    private SFXController sfx;
    public AudioSource audioSrc;
    public bool disableAudio;

    //players currently colliding with coll box trigger
    public List<Vehicle> playersInDamageTrigger = new List<Vehicle>();

    // Use this for initialization
    void Start () {
        anim = GetComponentInChildren<Animator>();
        if(disableAudio == false)
        {
            // The sound controller is only looked up when audio is enabled, and every sound call
            // checks the same flag.
            sfx = FindObjectOfType<SFXController>();
        }
        colorWait = new WaitForSeconds(colorTime);
        //init wait for according to time mode
        switch (timeMode)
        {
            case trapTimeMode.RHYTHM:
                wait = new WaitForSeconds(rhythmInterval);
                break;
            case trapTimeMode.PATTERN:
                if(pattern.Length == 0)
                {
                    Debug.LogError("no timing set on spike trap " + name + " in " + transform.root.name);
                }
                else
                {
                    patternIndex = 0;
                    wait = new WaitForSeconds(pattern[patternIndex]);
                }
                break;
            case trapTimeMode.RANDOM:
                // Integer Random.Range excludes the maximum: randomMin 2 and randomMax 5 give
                // waits of 2, 3 or 4 seconds.
                wait = new WaitForSeconds(Random.Range(randomMin, randomMax));
                break;
        }
        if (startOffset == 0)
        {
            StartCoroutine(TrapCycle());
        }
        else
        {
            StartCoroutine(StartOffsetWait());
        }
    }

    IEnumerator StartOffsetWait()
    {
        yield return new WaitForSeconds(startOffset);
        StartCoroutine(TrapCycle());
    }

    IEnumerator TrapCycle()
    {
        yield return wait;
        // Waits for the whole activation, so a cycle lasts the wait plus the 0.7 s warning plus
        // activeTime, with frame rounding.
        yield return StartCoroutine(ActivateTrap());
        if (timeMode == trapTimeMode.PATTERN)
        {
            patternIndex++;
            // Pattern waits repeat in order: pattern {1, 3} waits 1 s, fires, waits 3 s, fires,
            // then starts again at 1 s.
            if (patternIndex == pattern.Length)
            {
                patternIndex = 0;
            }
            wait = new WaitForSeconds(pattern[patternIndex]);
        }
        else if (timeMode == trapTimeMode.RANDOM)
        {
            wait = new WaitForSeconds(Random.Range(randomMin, randomMax));
        }
        // Each cycle starts a fresh coroutine and then ends, rather than looping in place.
        StartCoroutine(TrapCycle());
    }

    IEnumerator ActivateTrap()
    {
        // The fade takes 0.56 s, so it finishes before the 0.7 s warning ends.
        LeanTween.alpha(redField, 1f, colorTime * 0.8f);
        if (disableAudio == false)
        {
            audioSrc.PlayOneShot(sfx.spikesAppear);
        }
        yield return colorWait;
        anim.SetBool("attack", true);
        //remove player controls handing to make it really hard to move to safety.
        activeTimeStart = Time.time;
        // Damage is applied every fixed step: damage 1 over an activeTime of 0.5 s at a 0.02 s
        // fixed step hits about 25 times.
        while (Time.time - activeTimeStart < activeTime)
        {
            for(int i = 0; i < playersInDamageTrigger.Count; i++)
            {
                if (playersInDamageTrigger[i].dead == false)
                {
                    playersInDamageTrigger[i].GetHit(damage, causeOfDamage.SPIKETRAP, transform.position);
                    // Drag is set only while it is still 0, so a player with other drag keeps it.
                    if (playersInDamageTrigger[i].rb.drag == 0)
                    {
                        playersInDamageTrigger[i].rb.drag = 15f;
                    }
                } else
                {
                    playersInDamageTrigger[i].rb.drag = 0;
                    // Removing and breaking skips the rest of the list for this step; the
                    // remaining players are hit again from the next fixed step.
                    playersInDamageTrigger.RemoveAt(i);
                    break;
                }
            }
            yield return wffu;
        }
        // Restores drag for the players still inside, since the raised drag lasts only for the
        // active phase.
        for (int i = 0; i < playersInDamageTrigger.Count; i++)
        {
            playersInDamageTrigger[i].rb.drag = 0;
        }
        LeanTween.alpha(redField, 0, 0.2f);
        anim.SetBool("attack", false);
        if (disableAudio == false)
        {
            audioSrc.PlayOneShot(sfx.spikesRetract);
        }
    }

    public void PlayerEntersDmgTrigger(Vehicle player)
    {
        if (!playersInDamageTrigger.Contains(player))
        {
            playersInDamageTrigger.Add(player);
        }
    }

    public void PlayerLeavesDmgTrigger(Vehicle player)
    {
        if (playersInDamageTrigger.Contains(player))
        {
            playersInDamageTrigger.Remove(player);
        }
        // Drag is reset even for a player who is not in the list, so leaving mid-attack frees them
        // at once.
        player.rb.drag = 0;
    }
}
