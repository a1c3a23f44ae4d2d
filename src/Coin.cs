/*
 * Collectible coin: its child Animator idles from a random phase, and pickup is passed to
 * GameLogic.CollectedCoin.
 */
using System;
using UnityEngine;

[Serializable]
public class Coin : MonoBehaviour 
{
	//optional references
	private Animator anim;
	public ParticleSystem spawnParticleSystem;

	public bool alreadyPickedUpByAllPlayers = false;

	// Use this for initialization
	private void Start () 
	{
		anim = transform.GetChild(0).GetComponent<Animator>();
		if (gameObject.activeSelf && anim != null) {
			anim.Play("Coin_Idle", 0, UnityEngine.Random.Range(0f, 1f));
		}
	}

	public void StartAni () 
	{
		// The Animator is also fetched here, because a coin activated just before this call may
		// not have run Start yet.
		if (anim == null) anim = transform.GetChild(0).GetComponent<Animator>();
		anim.Play("Coin_Idle", 0, UnityEngine.Random.Range(0f, 1f));
	}

	public void GetPickedUp (GameLogic gl) 
	{
		gl.CollectedCoin(this);
	}
}
