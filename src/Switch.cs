/*
 * A target worn down by missiles: each hit lowers hp, and at 0 the switch reports to its element
 * and lights up. Plain switches show progress in fillImage. When timed, each hit restarts
 * TimedSwitchReset, so hp refills after the hold time. Respawn switches instead scale the
 * lifebar's z; once a respawn switch is emptied, SlowlyReset refills it and calls Reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Switch : A_Activator
{
	public Renderer r;
	public Transform lifebar;
	public MeshRenderer lifebarRenderer;
	private float startScale;
	private Vector3 newScale;
	public bool isRespawnSwitch;
	private Vector3 switchEmptyScale = new Vector3(0.65f, 0.65f, 0);

	private Coroutine timedResetCoroutine;

	public MeshRenderer lightUpOnComplete;
	public Material[] offMats, onMats, onMatsBlue, onMatsYellow;

	public AudioSource audioSrc;

	public void InitRespawnSwitch(float hitpoints)
	{
		fullHP = hitpoints;
		hp = fullHP;

		startScale = lifebar.localScale.x;
		newScale = lifebar.localScale;
		// With hp equal to fullHP, this is 0.65 - startScale, the full-life bar depth.
		newScale.z = 0.65f - ((fullHP * startScale) / fullHP);
		lifebar.localScale = newScale;
	}

	public void Reset()
	{
		hp = fullHP;
		isActivated = false;
		intScript.ActivatorWasUnTriggered(this);

		if (lightUpOnComplete != null)
			lightUpOnComplete.materials = offMats;

		if (isRespawnSwitch)
		{
			lifebar.localScale = switchEmptyScale;
		} else
		{
			fillImage.fillAmount = 0;
		}
	}

	public void HitByMissile(float power)
	{
		// An activated untimed switch ignores further hits.
		if (!isActivated || intScript.isTimed)
		{
			hp -= power;
			if (hp < 0) { hp = 0; }
			if (isRespawnSwitch)
			{
				newScale.z = 0.65f - ((hp * startScale) / fullHP);
				lifebar.localScale = newScale;
			} else
			{
				fillPercentage = 1 - hp / fullHP;
				// Fill is capped at 0.9 until hp reaches 0, so a nearly drained switch never shows
				// as full; hp 5 of 100 gives 0.95, shown as 0.9.
				if (fillPercentage > 0.9f && fillPercentage < 1) { fillPercentage = 0.9f; }
				fillImage.fillAmount = fillPercentage;

				intScript.AdjustDoorCenterFill();
				if (intScript.isTimed)
				{
					if (timedResetCoroutine != null)
					{
						StopCoroutine(timedResetCoroutine);
					}
					// Each hit restarts the wait, so the refill begins secondsStayActive after the
					// latest hit.
					timedResetCoroutine = StartCoroutine(TimedSwitchReset());
				}
			}
			
			if (hp <= 0)
			{
				intScript.ActivatorWasTriggered(this);
				isActivated = true;

				if (!audioSrc.isPlaying) { audioSrc.PlayOneShot(sfx.switchComplete); }

				if (lightUpOnComplete != null)
				{
					lightUpOnComplete.materials = onMats;
				}

				if (isRespawnSwitch)
				{
					StartCoroutine(SlowlyReset());
				} else
				{
					GameLogic.ActivatedAnInteractiveElement(name + "_" + transform.root.name);
				}


			} else
			{
				if (!audioSrc.isPlaying) { audioSrc.PlayOneShot(sfx.switchHit); }
				
			}
		}
		
	}

	private IEnumerator TimedSwitchReset()
	{
		yield return new WaitForSeconds(intScript.secondsStayActive);

		while (hp < fullHP)
		{
			hp += intScript.hpDeclinePerUpdate;
			fillPercentage = 1 - hp / fullHP;
			if (fillPercentage > 0.9f && fillPercentage < 1) { fillPercentage = 0.9f; }
			fillImage.fillAmount = fillPercentage;

			intScript.AdjustDoorCenterFill();

			yield return wffu;
		}

		isActivated = false;
		intScript.ActivatorWasUnTriggered(this);

		if (lightUpOnComplete != null)
		{
			lightUpOnComplete.materials = offMats;
		}

		yield break;
	}

	private IEnumerator SlowlyReset()
	{
		yield return new WaitForSeconds(2.5f);

		lifebarRenderer.materials = onMatsYellow;
		lightUpOnComplete.materials = onMatsYellow;

		if (onMatsYellow.Length == 0) { Debug.LogError ("no yellow material assigned on " + this.name + " in tile/parent " + transform.root.name + " in scene " + SceneManager.GetActiveScene().name); }

		while (hp < fullHP)
		{
			// Refill speed grows with player count, at 0.05 per physics step per player.
			hp +=  0.05f * gl.playerVehicles.Count;

			newScale.z = 0.65f - ((hp * startScale) / fullHP);
			lifebar.localScale = newScale;

			yield return wffu;
		}

		lifebarRenderer.materials = onMatsBlue;

		// Reset also untriggers the element and puts the lifebar back at its empty scale.
		Reset();
		yield break;
	}
}
