/*
 * Base for the triggers that feed an interactive element. Each trigger holds an hp value that
 * starts at fullHP, is lowered by subclasses, and is reported to intScript. After the element's
 * hold time, ResetTimingTrigger raises hp back to fullHP on each physics step. As it does, it
 * updates the fill image and the element's center fill, then untriggers the activator and stops
 * the ticking sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class A_Activator : MonoBehaviour
{
	public A_InteractiveElement intScript;

	[SerializeField]
	public GameLogic gl;

	public Image fillImage;

	public float hp;
	public float fullHP;

	public Coroutine resetTriggerCoroutine;

	public float fillPercentage;

	public bool coroutineIsRunning;

	public bool isActivated;

	public WaitForFixedUpdate wffu = new WaitForFixedUpdate();

	public float[] timingMultipliersPerPlayerNr;

	public SFXController sfx;

	private void Start()
	{
		hp = fullHP;

		if (gl == null)
		{
			gl = FindObjectOfType <GameLogic>();
		}
		if (sfx == null)
		{
			sfx = FindObjectOfType<SFXController>();
		}
	}

	public virtual void PlayerEntersTrigger(Vehicle playerVehicle)
	{

	}

	public virtual void PlayerLeavesTrigger(Vehicle playerVehicle)
	{

	}

	public IEnumerator ResetTimingTrigger()
	{
		coroutineIsRunning = true;

		yield return new WaitForSeconds(intScript.secondsStayActive);

		while (hp < fullHP)
		{
			// The step is scaled by the multiplier at index playerCount-1, so
			// timingMultipliersPerPlayerNr needs one entry per possible player count; with 2
			// players, index 1 is used.
			hp += intScript.hpDeclinePerUpdate * timingMultipliersPerPlayerNr[gl.playerVehicles.Count - 1];
			fillPercentage = 1 - hp / fullHP;
			fillImage.fillAmount = fillPercentage;

			intScript.AdjustDoorCenterFill();

			yield return wffu;
		}

		intScript.ActivatorWasUnTriggered(this);
		intScript.fastTickingSource.Stop();
		intScript.slowTickingSource.Stop();

		coroutineIsRunning = false;

		yield break;
	}
}
