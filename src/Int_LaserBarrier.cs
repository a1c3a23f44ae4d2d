/*
 * A laser barrier that, while active, damages the Player- or Hostile-tagged object its ray hits on
 * each physics step. It shuts off when its activators are all triggered. Activate turns off the
 * line, particles and hum and swaps in disabled materials; Deactivate restores them. The ray is
 * cast only while a player is inside the proximity trigger or alwaysRaycastForEnemies is set. The
 * proximity methods keep the list of nearby players and reset the visuals when the last one
 * leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class Int_LaserBarrier : A_InteractiveElement
{
	public Collider proximityTrigger;
	private bool playerInRange;
	public float damage;
	private bool active = true;
	private float laserRange;
	private RaycastHit hit;
	private Vehicle lastPlayerHit;
	private Enemy lastEnemyHit;
	public LayerMask layerMaskForRaycast;

	public ParticleSystem impactParticles, muzzleParticles;

	public LineRenderer laserLine;
	public Transform laserExitPoint, laserEndPoint;
	private List<Vehicle> playersInProximity = new List<Vehicle>();
	public Material[] disabledMats,redMats;
	public Renderer[] redParts;

	public bool barrierIsMoving, alwaysRaycastForEnemies;

	public AudioSource audioSrc,dmgAudioSrc;

	void Start()
	{
		// Range is the exit-to-end distance plus one unit; points 10 apart give 11.
		laserRange = Vector3.Distance(laserExitPoint.position, laserEndPoint.position) + 1;

		ResetLineAndParticles();

		audioSrc.Play();
	}

	/// <summary>
	/// Draws the line to the end point, then shortens it to the first hit in layerMaskForRaycast
	/// and moves the impact particles there; with no hit, the line keeps its full length.
	/// </summary>
	private void ResetLineAndParticles()
	{
		laserLine.SetPosition(0, laserExitPoint.position);
		laserLine.SetPosition(1, laserEndPoint.position);

		if (Physics.Raycast(laserExitPoint.position, laserExitPoint.forward, out hit, laserRange, layerMaskForRaycast))
		{
			impactParticles.transform.position = hit.point;
			laserLine.enabled = true;
			laserLine.SetPosition(1, hit.point);
		}
	}

	public override void UpdateInEditor()
	{
		symbols = GetComponentsInChildren<Symbol>(true);
		base.UpdateInEditor();
	}

	public override void Activate()
	{
		laserLine.enabled = false;
		impactParticles.Stop();
		muzzleParticles.Stop();
		foreach(Renderer r in redParts)
		{
			r.materials = disabledMats;
		}
		active = false;
		audioSrc.Stop();
	}

	public override void Deactivate()
	{
		laserLine.enabled = true;
		impactParticles.Play();
		muzzleParticles.Play();
		foreach(Renderer r in redParts)
		{
			r.materials = redMats;
		}
		active = true;
		audioSrc.Play();
	}

	void FixedUpdate()
	{
		if (active) 
		{
			Debug.DrawRay(laserExitPoint.position, laserExitPoint.forward, Color.yellow);
			// A moving barrier redraws its full-length line every step because its points move; a
			// hit below shortens it again.
			if (barrierIsMoving)
			{
				laserLine.SetPosition(0, laserExitPoint.position);
				laserLine.SetPosition(1, laserEndPoint.position);
			}

			if (playerInRange || alwaysRaycastForEnemies)
			{
				if (Physics.Raycast(laserExitPoint.position, laserExitPoint.forward, out hit, laserRange, layerMaskForRaycast))
				{
					if (hit.transform.tag == "Player")
					{
						// The component lookup is cached and redone only when a different object
						// is hit.
						if (lastPlayerHit == null || hit.transform.gameObject != lastPlayerHit.gameObject)
						{
							lastPlayerHit = hit.transform.GetComponent<Vehicle>();
						}

						if (!dmgAudioSrc.isPlaying) { dmgAudioSrc.Play(); }

						// Damage is applied on every physics step the player stays in the beam, so
						// the total dealt depends on time spent inside it.
						lastPlayerHit.GetHit(damage, causeOfDamage.LASERBARRIER, laserExitPoint.position, false, null);
					}
					else if (hit.transform.tag == "Hostile")
					{
						if (lastEnemyHit == null || hit.transform.gameObject != lastEnemyHit.gameObject)
						{
							lastEnemyHit = hit.transform.GetComponent<Enemy>();
						}

						if (!dmgAudioSrc.isPlaying) { dmgAudioSrc.Play(); }

						lastEnemyHit.GetHit(damage, null);
					} else
					{
						// Any other hit stops the damage sound, but the beam still ends at that
						// point.
						if (dmgAudioSrc.isPlaying) { dmgAudioSrc.Stop(); }
					}

					laserLine.SetPosition(0, laserExitPoint.position);
					laserLine.SetPosition(1, hit.point);

					impactParticles.transform.position = hit.point;
				}
				else
				{
					if (dmgAudioSrc.isPlaying) { dmgAudioSrc.Stop(); }
				}
			} else
			{
				if (dmgAudioSrc.isPlaying) { dmgAudioSrc.Stop(); }
			}
		}
		else
		{
			if (dmgAudioSrc.isPlaying) { dmgAudioSrc.Stop(); }

			// Guarded so the particles are stopped once rather than on every step.
			if (laserLine.enabled)
			{
				laserLine.enabled = false;
				impactParticles.Stop();
				muzzleParticles.Stop();
			}
		}
	}

	public void PlayerEntersProxTrigger(Vehicle player)
	{
		// playerInRange turns on with the first entry; adding the same player again is ignored.
		if (playersInProximity.Count == 0)
		{
			playerInRange = true;
		}

		if (!playersInProximity.Contains(player))
		{
			playersInProximity.Add(player);
		}
	}

	public void PlayerLeavesProxTrigger(Vehicle player)
	{
		if (playersInProximity.Contains(player))
		{
			playersInProximity.Remove(player);

			// Only when the last player leaves does casting stop and the line and particles return
			// to their resting position.
			if (playersInProximity.Count == 0)
			{
				playerInRange = false;
				ResetLineAndParticles();
			}
		}
	}
}
