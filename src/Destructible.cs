/*
 * Breakable object that hides its Coin children until it is destroyed. GetHitByMissile subtracts
 * damage and plays a hit sound. At zero or below it scatters the coins not yet claimed by all
 * players, spawns death particles and hides itself.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class Destructible : MonoBehaviour 
{
	public GameObject deathParticlePrefab;
	[SerializeField] //This makes it show up in the inspector
	public Coin[] coins;

	private Vector3 coinpos = new Vector3(0.0f,0.0f,2.0f);

	public float hitPoints;

	Collider coll;
	Renderer ren;
	NavMeshObstacle navMeshObstacle;
	AudioSource audioSrc;
	SFXController sfxController;
	public AudioClip[] crystalGetHit;
	public AudioClip[] crystalBreak;

	Vector3 newPos = new Vector3(0f, 0f, 0f);


	public virtual void Start()
	{
		audioSrc = GetComponent<AudioSource>();
		ren = GetComponent<Renderer>();
		coll = GetComponent<Collider>();
		navMeshObstacle = GetComponent<NavMeshObstacle>();
		// Start resets this to 11. For example, at 4 damage per hit it goes 7, 3, -1 and breaks on
		// the third hit.
		hitPoints = 11;

		//Get the coin children at startup
		coins = gameObject.transform.GetComponentsInChildren<Coin>();

		//place those coins at the right transform. and set active false.
		for(int i = 0; i < coins.Length; i++)
		{
			coins[i].transform.localPosition = coinpos;
			coins[i].gameObject.SetActive(false);
		}



	}

	public virtual void GetHitByMissile(float dmg)
	{
		hitPoints -= dmg;

		if(hitPoints <= 0)
		{
			audioSrc.PlayOneShot(crystalBreak[UnityEngine.Random.Range(0, crystalBreak.Length)]);

			//Spread the loot
			for(int i = 0; i < coins.Length; i++)
			{
				if(!coins[i].alreadyPickedUpByAllPlayers)
				{
					// Each coin gets a random x and y in [-1, 1] at the same local depth of 2 used
					// when it was parked.
					newPos = Vector3.zero;
					newPos.x += UnityEngine.Random.Range(-1f, 1f);
					newPos.y += UnityEngine.Random.Range(-1f, 1f);
					newPos.z = 2f;

					Debug.Log(" placed coin at newpos: " + newPos +", localpos " +coins[i].transform.localPosition);
					//moving the collectibles

					coins[i].transform.localPosition = newPos;
					coins[i].gameObject.SetActive(true);
					coins[i].StartAni();

				}
			}
			// The death particles are parented to this object. The object is not destroyed, only
			// made invisible, non-colliding and removed from the navmesh.
			Instantiate(
					deathParticlePrefab, 
					transform.position, 
					deathParticlePrefab.transform.rotation, 
					transform
			);
			ren.enabled = false;
			coll.enabled = false;
			navMeshObstacle.enabled = false;


		}
		else
		{
			// Skipped while any clip is still playing, so rapid hits do not stack sounds.
			if (!audioSrc.isPlaying) audioSrc.PlayOneShot(crystalGetHit[UnityEngine.Random.Range(0, crystalGetHit.Length)]);
		}
	}
}
