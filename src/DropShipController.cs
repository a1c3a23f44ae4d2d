/*
 * Runs the drop-ship sequences that bring vehicles into a level. SpawnPlayers delivers every
 * vehicle in GameLogic.playerVehicles, then flags the camera and starts the level timer.
 * RespawnPlayers refills living players and drops each dead one at the given switch's spawn
 * points. Both coroutines take a ship from a reuse pool, set its child Animator's DropPlayers flag
 * around the drop, and return the ship to the pool. Init caches GameLogic and the wait objects
 * both coroutines use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DropShipController : MonoBehaviour 
{
	private GameLogic gl;
	private WaitForSeconds flightWait;
	private WaitForSeconds spawnWaitBetweenPlayers;
	public Transform spawnPos;
	public GameObject dropShipPrefab;
	private GameObject dropShipInstance;
	public ParticleSystem respawnParticles;
	public Transform[] pathPointTransforms;
	private List<GameObject> dropShipPool = new List<GameObject>();
	public List<GameObject> shipsAboutToDrop = new List<GameObject>();
	/// <summary>
	/// Lets Init run only once, whether it is reached from Awake or from SpawnPlayers.
	/// </summary>
	private bool initialized = false;

	private float flightDuration = 2.9f;
	private float betweenPlayersSpawnDuration = .18f;

	private void Awake()
	{
		if (!initialized) Init();
	}

	private void Init()
	{
		gl = FindObjectOfType<GameLogic>();
		// The waits are built once and reused for every yield rather than allocated per wait.
		flightWait = new WaitForSeconds(flightDuration);
		spawnWaitBetweenPlayers = new WaitForSeconds(betweenPlayersSpawnDuration);
		respawnParticles.Stop();
		initialized = true;
	}

	private GameObject GetDropShipInstance()
	{
		// Reuses the oldest returned ship first. A recycled ship keeps its last position, so both
		// callers set the position afterwards.
		if (dropShipPool.Count > 0)
		{
			GameObject recycledShip = dropShipPool[0];
			dropShipPool.Remove(recycledShip);
			return recycledShip;
		} else {
			return Instantiate(dropShipPrefab, spawnPos.position, dropShipPrefab.transform.rotation);
		}
	}

	public IEnumerator RespawnPlayers(Int_RespawnSwitch respawnSwitch)
	{
		dropShipInstance = GetDropShipInstance();
		dropShipInstance.transform.position = respawnSwitch.dropShipPos.position;
		// play drop animation
		dropShipInstance.transform.GetChild(0).GetComponent<Animator>().SetBool("DropPlayers", true);
		AudioSource audioSrc = dropShipInstance.GetComponentInChildren<AudioSource>();
		audioSrc.Play();
		yield return flightWait;

		// Living players are refilled to full HP and a full lifebar before the dead ones are
		// dropped.
		for (int i = 0; i < gl.notDeadPlayers.Count; i++) {
			gl.notDeadPlayers[i].lifebar.color = gl.notDeadPlayers[i].lifebarFull;
			gl.notDeadPlayers[i].hp = gl.notDeadPlayers[i].fullHP;
			gl.notDeadPlayers[i].lifebar.fillAmount = 1f;
		}

		Debug.LogWarning("Begin respawning. dead players count: " + gl.deadPlayers.Count);
		for (int i = 0; i < gl.deadPlayers.Count; i++)
		{
			Debug.Log("respawn a player, i: " + i + ", deviceid: " +gl.deadPlayers[i].deviceId);
			// The delay applies only between drops, so a single dead player lands right after the
			// flight wait.
			if (i > 0) yield return spawnWaitBetweenPlayers;
			audioSrc.PlayOneShot(gl.sfx.dropShipDropOff);
			gl.offScreenInd.AddIndicator(gl.deadPlayers[i].offScreenIndicatorCube, gl.deadPlayers[i].playerColorIndex, gl.deadPlayers[i].playerColor);
			// Dead player i uses spawn transform i, so the switch needs at least as many spawn
			// points as there are dead players.
			gl.deadPlayers[i].transform.position = respawnSwitch.playerSpawnTransforms[i].position;
			respawnParticles.transform.position = gl.deadPlayers[i].transform.position;
			gl.deadPlayers[i].gameObject.SetActive(true);
			gl.deadPlayers[i].Reactivate();
			gl.deadPlayers[i].lastTankWinParticles.Stop();
			respawnParticles.Play();
		}
		// Cleared only after every dead player has been reactivated.
		gl.deadPlayers.Clear();

		audioSrc.PlayOneShot(gl.sfx.dropShipLeave);
		dropShipInstance.transform.GetChild(0).GetComponent<Animator>().SetBool("DropPlayers", false);
		dropShipPool.Add(dropShipInstance);
	}

	public IEnumerator SpawnPlayers(bool isLevelOverview)
	{
		if (!initialized) Init();

		dropShipInstance = GetDropShipInstance();
		AudioSource audioSrc = dropShipInstance.GetComponentInChildren<AudioSource>();
		audioSrc.Play();
		yield return new WaitForSeconds(.2f);
		if (isLevelOverview) {
			dropShipInstance.transform.position = new Vector3(69.2f, 0f, -0.4f);
		} else {
			dropShipInstance.transform.position = Vector3.zero;
		}
		dropShipInstance.transform.GetChild(0).GetComponent<Animator>().SetBool("DropPlayers", true);

		// Timing example: the ship is placed at 0.2 s and the first vehicle lands at 3.1 s. Each
		// later vehicle lands 0.36 s after the previous one, because the per-player wait runs
		// after each drop and again before the next.
		for (int i = 0; i < gl.playerVehicles.Count; i++) {
			if (i == 0) {
				yield return flightWait;
			} else {
				yield return spawnWaitBetweenPlayers;
			}
			gl.offScreenInd.AddIndicator(gl.playerVehicles[i].offScreenIndicatorCube, gl.playerVehicles[i].playerColorIndex, gl.playerVehicles[i].playerColor);
			audioSrc.PlayOneShot(gl.sfx.dropShipDropOff);
			gl.playerVehicles[i].gameObject.SetActive(true);
			gl.playerVehicles[i].Activate();
			respawnParticles.transform.position = gl.playerVehicles[i].transform.position;
			respawnParticles.Play();
			yield return spawnWaitBetweenPlayers;
		}

		audioSrc.PlayOneShot(gl.sfx.dropShipLeave);
		gl.mainCam.spawningShipDone = true;
		gl.StartLevelTimer();

		dropShipInstance.transform.GetChild(0).GetComponent<Animator>().SetBool("DropPlayers", false);
		dropShipPool.Add(dropShipInstance);
		// Once spawning ends, every Image under the indicator canvas is deactivated.
		var indicators =	gl.indicatorCanvas.GetComponentsInChildren<UnityEngine.UI.Image>();
		for (int i = 0; i < indicators.Length; i++)
		{
			indicators[i].transform.gameObject.SetActive(false);
		}
	}

}
