/*
 * A door whose animator integer openLock follows how many activators are held; once all are held,
 * the door opens and its collider is disabled. When the last activator releases, Deactivate plays
 * the close sound, resets openLock, re-enables the collider and starts ShovePlayersAway. That
 * coroutine sphere-casts between the wings every 0.3 seconds and pushes any Player-tagged hit
 * backward along the door's forward axis. It stops when nothing player-tagged is hit or the
 * animator reaches Door_Closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Int_ComboDoor : A_InteractiveElement
{
	private Animator doorAnim;
	public AudioSource audioSrc;
	public Collider doorCollider;
	public Transform leftWing, rightWing;
	private RaycastHit hit;
	private Vehicle hitPlayer;

	public SFXController sfx;

	WaitForSeconds wait = new WaitForSeconds(0.3f);

	void Start()
	{
		doorAnim = GetComponentInChildren<Animator>();
		sfx = FindObjectOfType<SFXController>();
	}

	public override void ActivatorWasTriggered(A_Activator activator)
	{
		base.ActivatorWasTriggered(activator);

		sfx = FindObjectOfType<SFXController>();

		// The base call runs first, so the count already includes this activator and Activate has
		// run if this was the last one.
		doorAnim.SetInteger("openLock", activatedActivators.Count);
	}

	public override void ActivatorWasUnTriggered(A_Activator activator)
	{
		base.ActivatorWasUnTriggered(activator);

		doorAnim.SetInteger("openLock", activatedActivators.Count);
	}

	public override void Activate()
	{
		if (doorCollider != null)
		{
			doorCollider.enabled = false;
		}
	}

	public override void Deactivate()
	{
		audioSrc.PlayOneShot(sfx.doorClose);

		doorAnim.SetInteger("openLock", 0);

		if (doorCollider != null)
		{
			doorCollider.enabled = true;
		}

		//need to shove out players who might accidentally be stuck between the wings
		StartCoroutine(ShovePlayersAway());
	}

	private IEnumerator ShovePlayersAway()
	{
		bool raycastAgain = true;

		while (raycastAgain)
		{
			if (Physics.SphereCast(leftWing.position, 1, (rightWing.position - leftWing.position), out hit, Vector3.Distance(leftWing.position, rightWing.position)))
			{
				if (hit.transform.tag == "Player")
				{
					Debug.LogWarning("hit player");
					hitPlayer = hit.transform.GetComponent<Vehicle>();
					// The force scales with the vehicle's rigidbody mass, so heavy and light
					// vehicles get a similar push.
					hitPlayer.rb.AddForce(-transform.forward * hitPlayer.rb.mass * 250);

					raycastAgain = true;
				} else
				{
					raycastAgain = false;
				}

			} else
			{
				raycastAgain = false;
			}

			if (doorAnim.GetCurrentAnimatorStateInfo(0).IsName("Door_Closed"))
			{
				Debug.Log("door is closed, not casting again. otherwise, would have casted: " + raycastAgain);
				raycastAgain = false;
			}

			yield return wait;
		}



		yield break;
	}
}
