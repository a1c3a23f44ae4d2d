/*
 * Waits half a second after Start, then starts the intro audio and the timeline together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class IntroWait : MonoBehaviour
{
    public PlayableDirector playDir;
	public AudioSource audioSrc;
    void Start()
    {
        StartCoroutine(waitAWhile());
    }

    public IEnumerator waitAWhile()
    {
        yield return new WaitForSeconds(.5f);
		audioSrc.Play();
        playDir.Play();
    }
}
