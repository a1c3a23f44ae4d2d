/*
 * Keeps boost effects running while any vehicle is inside. PlayerEnters records the vehicle and
 * starts the particles and audio. PlayerLeaves removes the vehicle and stops both only once the
 * list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class Booster : MonoBehaviour 
{
	public ParticleSystem particles;
	private AudioSource audioSrc;
	private List<Vehicle> playersIn = new List<Vehicle>();

	private void Start()
	{
		audioSrc = GetComponent<AudioSource>();
	}

	public void PlayerEnters(Vehicle player)
	{
		if (!playersIn.Contains(player)) playersIn.Add(player);
		particles.Play();
		if (!audioSrc.isPlaying) audioSrc.Play();
	}

	public void PlayerLeaves(Vehicle player) 
	{
		if (playersIn.Contains(player)) playersIn.Remove(player);
		if (playersIn.Count == 0) {
			particles.Stop();
			if (audioSrc.isPlaying) audioSrc.Stop();
		}
	}
}
