/*
 * A pad that needs every player standing on it at the same time. Each distinct player who enters
 * lights one more tile and lowers hp by an equal share of fullHP. When the count matches the
 * game's player count, the pad reports to its element and cancels any pending reset. Players who
 * leave are removed while the pad is not yet activated or while the element is timed; this
 * restores hp and, for timed elements, starts the reset countdown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiTrigger : A_Activator
{
	public AudioSource audioSrc;
	public GameObject[] tilesPerPlayerNumber;
	public GameObject tilesParent;
	public Renderer[] tilesRenderers;
	public Material triggerOffMat;
	public Material triggerOnMatBlue;
	public Material triggerOnMatYellow;
	private Material[] offMats;
	private Material[] onMats;
	public List<Vehicle> playerVehicles = new List<Vehicle>();
	private float newHP;

	void Awake()
	{
		onMats = new Material[1];
		if (intScript.isTimed)
		{
			onMats[0] = triggerOnMatYellow;
		} else
		{
			onMats[0] = triggerOnMatBlue;
		}

		offMats = new Material[1];
		offMats[0] = triggerOffMat;
	}

	public override void PlayerEntersTrigger(Vehicle playerVehicle)
	{
		if (!playerVehicles.Contains(playerVehicle))
		{
			playerVehicles.Add(playerVehicle);

			UpdateTilesColors(playerVehicles.Count);

			// The clip index is the new occupant count minus one, so enterTrigger needs one clip
			// per possible player count.
			audioSrc.PlayOneShot(playerVehicle.gl.sfx.enterTrigger[playerVehicles.Count-1]);

			// For example, fullHP 90 with 3 players and two on the pad gives 90 - 30*2 = 30;
			// entering only ever lowers hp.
			newHP = fullHP - (fullHP / gl.playerVehicles.Count) * playerVehicles.Count;
			if (newHP < hp)
			{
				hp = newHP;
			}

			intScript.AdjustDoorCenterFill();

			if (playerVehicles.Count == gl.playerVehicles.Count)
			{
				fillImage.fillAmount = 1;

				audioSrc.PlayOneShot(playerVehicle.gl.sfx.triggerPuzzleComplete);

				GameLogic.ActivatedAnInteractiveElement(name + "_" + transform.root.name);

				intScript.ActivatorWasTriggered(this);

				if (resetTriggerCoroutine != null)
				{
					StopCoroutine(resetTriggerCoroutine);
					coroutineIsRunning = false;
				}

				isActivated = true;
			}
		}
	}

	public override void PlayerLeavesTrigger(Vehicle playerVehicle)
	{
		
		// An activated untimed pad keeps its players, so stepping off changes nothing.
		if (!isActivated || intScript.isTimed)
		{
			if (playerVehicles.Contains(playerVehicle))
			{
				playerVehicles.Remove(playerVehicle);

				UpdateTilesColors(playerVehicles.Count);

				//if switch was not activated, don't update HP
				if (!isActivated) { hp = fullHP - (fullHP / gl.playerVehicles.Count) * playerVehicles.Count; }

				intScript.AdjustDoorCenterFill();

				if (!coroutineIsRunning)
				{
					//switch doesn't get reset if it's not timed

					if (intScript.isTimed)
					{
						resetTriggerCoroutine = StartCoroutine(ResetTimingTrigger());
					}
				}

				audioSrc.PlayOneShot(playerVehicle.gl.sfx.leaveTrigger);


			}

		}
	}

	public void AdjustForPlayerNumber(int players)
	{
		for (int i = 0; i < tilesPerPlayerNumber.Length; i++)
		{
			// Only the tile set at index players-1 is shown, and its renderers become the tiles
			// that UpdateTilesColors lights.
			if (i == (players - 1))
			{
				tilesParent = tilesPerPlayerNumber[i];
				tilesParent.SetActive(true);

				tilesRenderers = tilesParent.GetComponentsInChildren<Renderer>();

			} else if (tilesPerPlayerNumber[i].activeSelf)
			{
				tilesPerPlayerNumber[i].SetActive(false);
			}
		}
	}

	public void UpdateTilesColors(int enteredPlayers)
	{
		for (int i = 0; i < tilesRenderers.Length; i++)
		{
			if (i < enteredPlayers)
			{
				tilesRenderers[i].materials = onMats;
			} else
			{
				tilesRenderers[i].materials = offMats;
			}
		}
	}
}
