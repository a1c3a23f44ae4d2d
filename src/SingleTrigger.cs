/*
 * A pad that a single player completes. Entering reports it, sets hp to 0 and fills the image, and
 * disables the collider if the element is untimed. Leaving starts the reset countdown unless one
 * is already running.
 */
using UnityEngine;

public class SingleTrigger : A_Activator
{
	public Collider coll;
	public AudioSource audioSrc;

	public override void PlayerEntersTrigger(Vehicle playerVehicle)
	{
		if (!audioSrc.isPlaying)
		{
			audioSrc.PlayOneShot(playerVehicle.gl.sfx.triggerPuzzleComplete);
		}

		GameLogic.ActivatedAnInteractiveElement(name + "_" + transform.root.name);

		intScript.ActivatorWasTriggered(this);
		isActivated = true;

		if (!intScript.isTimed)
		{
			coll.enabled = false;
		}

		// Cancels a countdown started by an earlier leave.
		if (resetTriggerCoroutine != null)
		{
			StopCoroutine(resetTriggerCoroutine);
			coroutineIsRunning = false;
		}

		fillImage.fillAmount = 1;
		hp = 0;
		intScript.AdjustDoorCenterFill();
	}

	public override void PlayerLeavesTrigger(Vehicle playerVehicle)
	{
		if (intScript.isTimed)
		{
			isActivated = false;
		}

		if (!coroutineIsRunning)
		{
			resetTriggerCoroutine = StartCoroutine(ResetTimingTrigger());
		}
	}
}
