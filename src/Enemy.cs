/*
 * Drives a navmesh enemy through a state machine of idle, chasing, attacking, searching and dead,
 * which FixedUpdate runs once per physics step. SwitchState is the single place that changes
 * state; it clears the nav path, starts animations and keeps this enemy's entry in GameLogic's
 * aggro list in step. SetEnemyValues fills range, damage, hitpoints and cooldown from type, size
 * and level. GetHit lowers hitpoints and the hp display, makes the attacker an override target for
 * ten seconds, and calls Die at zero. A dead enemy stays as a breakable corpse, and GetHitWhenDead
 * destroys it and may drop a coin.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;


public class Enemy : A_Weapon
{
	public GameLogic gl;
	public NavMeshAgent navAgent;

	public enemyType type;
	public enemyState state;
	/// <summary>
	/// Both ranges are compared with SqrMagnitude, so they hold squared distances: a viewRange of
	/// 800 reaches about 28.3 units.
	/// </summary>
	private float viewRange;
	private float attackRange;
	private int attackDamage;
	[SerializeField]
	private float hitpoints;
	private float fullHitpoints;
	private int visibleHpContainers;
	private Vector3 startPosition;
	private Vehicle target;
	private Vector3 attackDirection;
	private float cooldownTime;
	private float lastAttackTime;
	private float searchStartTime;
	/// <summary>
	/// Time in seconds that SEARCHING lasts before the enemy falls back to IDLE.
	/// </summary>
	private float searchDuration = 5.08f;
	private float attackStartTime;
	private float angleToAttackDir;
	private float attackAniWaitDuration;
	private GameObject missileGOInstance;
	private RaycastHit raycastHit;
	private List<Vehicle> playersInRange = new List<Vehicle>();

	[SerializeField]
	public int enemyLevel;
	public enemySize size;

	public Animator anim;
	[SerializeField]
	private Collider[] allColliders;
	public Collider[] deadColliders;
	public NavMeshObstacle[] deadNavMeshObstacles;

	private bool navAgentWasMoving;
	private Coroutine searchingForPlayer;

	public Transform[] hpDisplayParents;
	public MeshRenderer[] hpDisplayRenderers;
	public GameObject glow;

	public Coin coin;
	/// <summary>
	/// Damage the corpse absorbs before GetHitWhenDead breaks it apart.
	/// </summary>
	private float deadHP = 13f;
	/// <summary>
	/// Set to 0 or 1 in Die; it picks the death animation, the dead collider and the navmesh
	/// obstacle that go together.
	/// </summary>
	private int deathIndex;
	public GameObject[] deathParticlePrefabs;
	private GameObject deathParticlePrefab;
	/// <summary>
	/// Mirrors whether this enemy is in gl.aggroEnemies, so AdjustAggro only adds or removes it on
	/// a real change.
	/// </summary>
	private bool currentAggro;
	private bool allowSpotSound = true;
	private WaitForSeconds spotSoundAllowDelay = new WaitForSeconds(7f);

	public Color[] glowColorsPerLevel;
	public Material[] enemyMatsPerEnemyLevel;

	public LayerMask layerMaskForRaycast;
	public AudioSource audioSource;
	public AudioSource walkAudioSource;
	private WaitForSeconds attackSoundDelay;

	private bool rotating;

	public Transform headBone;
	/// <summary>
	/// Set for ten seconds after each hit; while set, ChasePlayer does not give up on a target out
	/// of view range.
	/// </summary>
	private bool wasRecentlyHit;
	private WaitForSeconds gotHitAggroDuration = new WaitForSeconds(10f);
	private Vehicle overrideTarget;
	private Coroutine resetAggroCoroutine;

	public Color meleeTrailColor;
	public Color meleeTrailTransparent;
	public Sprite[] meleeTrailPerLevel;
	public SpriteRenderer[] meleeTrails;

	public float[] enemyScalePerLevel;


	private void Start()
	{
		gl = FindObjectOfType<GameLogic>();
		// A random start point in the idle clip keeps several enemies from animating in sync.
		anim.Play("Idle", 0, Random.Range(0f, 1f));
		navAgentWasMoving = true;

		// Collected here for RangedAttack, which makes new missiles ignore these colliders, and
		// for Die, which disables them.
		allColliders = GetComponentsInChildren<Collider>();
		startPosition = transform.position;

		for (int i = 0; i < deadColliders.Length; i++)
		{
			deadColliders[i].enabled = false;
		}

		// An empty array means ApplyEnemyLevel has not filled it, so the renderers of the current
		// level's display are used.
		if (hpDisplayRenderers.Length == 0)
		{
			hpDisplayRenderers = hpDisplayParents[enemyLevel].GetComponentsInChildren<MeshRenderer>();
		}

		state = enemyState.IDLE;

		for (int i = 0; i < meleeTrails.Length; i++)
		{
			meleeTrails[i].color = meleeTrailTransparent;
		}
	}


	private void FixedUpdate()
	{
		switch (state)
		{
			case enemyState.IDLE:

				Idle();
				break;

			case enemyState.CHASING:

				ChasePlayer();
				break;

			case enemyState.ATTACKING:

				Attack();
				break;

			case enemyState.SEARCHING:

				SearchPlayer();
				break;

			case enemyState.DEAD:
				break;
		}
	}


	private void LateUpdate()
	{
		// LateUpdate runs after the animator, so the head turn set here is applied over the
		// animated pose for this frame.
		if (headBone != null && target != null && !target.dead)
		{
			if (state == enemyState.CHASING || state == enemyState.ATTACKING)
			{
				headBone.transform.LookAt(target.enemyAimTarget.position);
			}
		}
	}


	private void SwitchState(enemyState newState)
	{
		// Once DEAD, every state change is ignored, so no later call can bring a dead enemy back.
		if (state != enemyState.DEAD)
		{
			// Die disables the agent before switching to DEAD, and ResetPath is skipped then.
			if (navAgent.enabled)
			{
				navAgent.ResetPath();
			}

			if (newState == enemyState.ATTACKING)
			{
				attackStartTime = Time.time;
				anim.SetBool("ChargeAttack", true);
				// ChargeAttack is set and cleared 0.1 seconds later so the animator sees a short
				// pulse.
				StartCoroutine(ResetAni("ChargeAttack", false, 0.1f));
				for (int i = 0; i < meleeTrails.Length; i++)
				{
					LeanTween.color(meleeTrails[i].gameObject, meleeTrailColor, 1.3f);
				}
			}

			if (newState == enemyState.ATTACKING || newState == enemyState.CHASING)
			{
				AdjustAggro(true);
			}
			else
			{
				AdjustAggro(false);
			}

			if (newState == enemyState.SEARCHING)
			{
				searchStartTime = Time.time;
				anim.SetBool("SearchPlayer", true);
				StartCoroutine(ResetAni("SearchPlayer", false, 1f));
			}

			state = newState;
		}
	}


	private void AdjustAggro(bool newAggro)
	{
		// The spot sound plays at most once every seven seconds, through AllowSpotSound, even if
		// aggro is gained again sooner.
		if (newAggro && !currentAggro)
		{
			if (!gl.aggroEnemies.Contains(this))
			{
				if (allowSpotSound)
				{
					audioSource.PlayOneShot(gl.sfx.enemySpotsPlayer, 0.6f);
					allowSpotSound = false;
					StartCoroutine(AllowSpotSound());
				}
				gl.aggroEnemies.Add(this);
				gl.UpdatedEnemyAggro();
			}
		}
		else if (!newAggro && currentAggro && gl.aggroEnemies.Contains(this))
		{
			gl.aggroEnemies.Remove(this);
			gl.UpdatedEnemyAggro();
		}

		currentAggro = newAggro;
	}
	

	private void Idle()
	{
		// A squared distance of 3 is about 1.73 units; inside that the enemy counts as home and
		// stops the run animation and walk sound once.
		if (Vector3.SqrMagnitude(startPosition - transform.position) > 3f)
		{
			navAgent.SetDestination(startPosition);
		}
		else
		{
			if (navAgentWasMoving)
			{
				anim.SetBool("Run", false);
				navAgentWasMoving = false;
				walkAudioSource.Stop();
			}
		}

		// A player in view range comes first; the last attacker is only chased when no one is in
		// view.
		target = Utilities.NearestPlayerBySqrMag(transform, gl, viewRange);

		if (target != null && ! target.dead)
		{
			Debug.Log("found target " + target.name + " switching to chasing");
			SwitchState(enemyState.CHASING);
		}
		else if ( (overrideTarget != null) && (wasRecentlyHit) && (!overrideTarget.dead) )
		{
			
			target = overrideTarget;
			Debug.Log("got hit by target " + target.name + " switching to chasing");
			SwitchState(enemyState.CHASING);
		}
	}


	private void ChasePlayer()
	{
		if (target != null && !target.dead)
		{
			// Direction from the weapon exit point to the aim target; RangedAttack uses the last
			// value set here to aim its missile.
			attackDirection = target.enemyAimTarget.position - exitPoint.position;

			if (navAgentWasMoving == false)
			{
				// The 0.25 velocity threshold switches the run animation and walk loop on or off
				// only when movement really starts or stops.
				if (navAgent.velocity.magnitude > 0.25f)
				{
					anim.SetBool("Run", true);
					navAgentWasMoving = true;
					walkAudioSource.Play();
				}
			}
			else if (navAgent.velocity.magnitude <= 0.25f)
			{
				anim.SetBool("Run", false);
				navAgentWasMoving = false;
				walkAudioSource.Stop();
			}

			// Within ten seconds of a hit the enemy keeps chasing even past view range.
			if (Vector3.SqrMagnitude(target.transform.position - transform.position) > viewRange && !wasRecentlyHit)
			{
				SwitchState(enemyState.SEARCHING);
			}

			else if (Vector3.SqrMagnitude(target.enemyAimTarget.position - transform.position) < attackRange)
			{
				attackDirection = target.enemyAimTarget.position - exitPoint.position;

				// Out of cooldown, the enemy only attacks after a raycast confirms a clear line;
				// during cooldown it stays in range without moving closer.
				if (Time.time - lastAttackTime > cooldownTime)
				{
					if (type == enemyType.MELEE)
					{
						UpdatePlayersInRangeList();

						// The first player in clear view is attacked. Chasing the main target
						// happens only when the ray to the last player in the list is blocked.
						for (int i = 0; i < playersInRange.Count; i++)
						{
							attackDirection = playersInRange[i].enemyAimTarget.position - exitPoint.position;
							Debug.DrawRay(exitPoint.position, attackDirection, Color.magenta, 2);
							// A ray that hits nothing does neither attack nor move, so the enemy
							// holds its place for this step.
							if (Physics.Raycast(exitPoint.position, attackDirection, out raycastHit))
							{
								Debug.Log("melee enemy: raycast toward " + playersInRange[i].name + " hit " + raycastHit.collider.name + ", w/ tag: " + raycastHit.collider.tag);
								if (raycastHit.collider.tag == "Player")
								{
									SwitchState(enemyState.ATTACKING);
									StartCoroutine(PlayAttackSoundAfterDelay());
									break;
								}
								else
								{
									// A blocked ray on an earlier player moves on to the next one.
									if (i == playersInRange.Count - 1)
									{
										//go after target
										navAgent.SetDestination(target.transform.position);
									}
								}
							}
						}
					}
					else if (type == enemyType.RANGED)
					{
						// The drawn ray only shows the path in the editor; the raycast below uses
						// the unscaled direction.
						Debug.DrawRay(exitPoint.position, attackDirection * attackRange, Color.yellow, 2, false);
						if (Physics.Raycast(exitPoint.position, attackDirection, out raycastHit))
						{
							if (raycastHit.collider.tag == "Player")
							{
								SwitchState(enemyState.ATTACKING);
							}
							else
							{
								//go after target
								navAgent.SetDestination(target.transform.position);
							}
						}
					}
				}
			}
			else
			{
				if (navAgent.enabled)
				{
					navAgent.SetDestination(target.transform.position);
				}
			}
		}
		else
		{
			Debug.Log("lost target, switch back to Idle");
			SwitchState(enemyState.IDLE);
		}
	}


	private void Attack()
	{
		// The hit lands only after attackAniWaitDuration, so the charge animation plays first;
		// cooldown is then counted from the hit, not from the charge.
		if (Time.time - attackStartTime > attackAniWaitDuration)
		{
			if (type == enemyType.MELEE)
			{
				MeleeAttack();
			}
			else if (type == enemyType.RANGED)
			{
				RangedAttack();
			}

			lastAttackTime = Time.time;
			Debug.Log("attack over, switching to chasing");
			SwitchState(enemyState.CHASING);
		}
	}


	private void SearchPlayer()
	{
		// Nothing looks for players while searching; after 5.08 seconds IDLE is entered and its
		// view check runs again.
		if (Time.time - searchStartTime > searchDuration)
		{
			Debug.Log("search over, can't find player, switch to idle");

			SwitchState(enemyState.IDLE);
		}
	}


	private void UpdatePlayersInRangeList()
	{
		playersInRange.Clear();

		for (int i = 0; i < gl.playerVehicles.Count; i++)
		{
			// Uses the vehicle's position, while ChasePlayer tests range to the aim target, so the
			// two checks can differ near the edge.
			if (Vector3.SqrMagnitude(gl.playerVehicles[i].transform.position - transform.position) < attackRange)
			{
				playersInRange.Add(gl.playerVehicles[i]);
			}
		}
	}


	/// <summary>
	/// Every player in range with a clear, level ray from the exit point takes damage, so one swing
	/// can hit several players.
	/// </summary>
	private void MeleeAttack()
	{
		UpdatePlayersInRangeList();

		for (int i = 0; i < playersInRange.Count; i++)
		{
			// The direction is flattened onto the horizontal plane, so height differences do not
			// tilt the ray.
			attackDirection = Vector3.ProjectOnPlane(playersInRange[i].enemyAimTarget.position - exitPoint.position, Vector3.up);
			Debug.DrawRay(exitPoint.position, attackDirection * attackRange, Color.yellow, 2, false);
			if (Physics.Raycast(exitPoint.position, attackDirection, out raycastHit))
			{
				Debug.Log("melee enemy raycast hit " + raycastHit.transform.name + " w/ tag: " + raycastHit.collider.tag);
				if (raycastHit.collider.tag == "Player")
				{
					raycastHit.transform.GetComponent<Vehicle>().GetHit(attackDamage, causeOfDamage.MELEEENEMY, transform.position, false, null);
				}
				else
				{
					Debug.Log("player " + playersInRange[i].name + " is in range, but obscured");
				}
			}
			else
			{
				Debug.Log("player " + playersInRange[i].name + " is in range, but raycast didn't hit");
			}
		}

		for (int j = 0; j < meleeTrails.Length; j++)
		{
			// Fades the trails that SwitchState faded in when the charge began.
			LeanTween.color(meleeTrails[j].gameObject, meleeTrailTransparent, 1f);
		}
	}


	private void RangedAttack()
	{
		// Reuses the first pooled missile if there is one and takes it out of the pool; power is
		// set only when a missile is created.
		if (missileInstances.Count > 0)
		{
			Debug.Log("ranged enemy respawns missile");
			newMissileInstance = missileInstances[0];
			newMissileInstance.transform.position = exitPoint.position;
			newMissileInstance.transform.rotation = Quaternion.identity;
			newMissileInstance.gameObject.SetActive(true);
			newMissileInstance.Init(this);
			missileInstances.Remove(newMissileInstance);
		}
		else
		{
			Debug.Log("ranged enemy spawns new missile");
			missileGOInstance = Instantiate(missilePrefab, exitPoint.position, Quaternion.identity);
			newMissileInstance = missileGOInstance.GetComponent<Missile>();

			for (int i = 0; i < allColliders.Length; i++)
			{
				Debug.Log("disabling collision for " + newMissileInstance.coll + " and " + allColliders[i]);
				// New missiles must not collide with this enemy's own colliders, or they would hit
				// the shooter at the exit point.
				Physics.IgnoreCollision(newMissileInstance.coll, allColliders[i]);
			}

			newMissileInstance.power = attackDamage;
			newMissileInstance.Init(this);
			// Parented to the enemy's parent, so the missile does not move with the enemy.
			missileGOInstance.transform.SetParent(transform.parent, true);
		}
		
		audioSource.PlayOneShot(gl.sfx.EnemyRangedAttack(size));

		newMissileInstance.rb.velocity = Vector3.Normalize(attackDirection) * missileForceModifier;
	}
	

	/// <summary>
	/// Reads enemyLevel, so ApplyEnemyLevel must run first for stats to match the level shown. A
	/// level outside 0 to 2 leaves damage, hitpoints and cooldown as they were.
	/// </summary>
	public void SetEnemyValues(bool halveEnemyHP)
	{
		if (type == enemyType.MELEE)
		{
			if (size == enemySize.SMALL)
			{
				attackRange = 23f;
				viewRange = 800f;
				navAgent.speed = 3.7f;
				anim.SetFloat("RunSpeed", 0.6f);
				attackAniWaitDuration = 0.7f;
				attackSoundDelay = new WaitForSeconds(0.5f);

				switch (enemyLevel)
				{
					case 0:
						attackDamage = 14;
						fullHitpoints = 30;
						cooldownTime = 3f;
						break;

					case 1:
						attackDamage = 22;
						fullHitpoints = 50;
						cooldownTime = 3.2f;
						break;

					case 2:
						attackDamage = 18;
						fullHitpoints = 65;
						cooldownTime = 1.5f;
						break;
				}
			}
			else if (size == enemySize.BIG)
			{
				attackRange = 60f;
				viewRange = 1500f;
				navAgent.speed = 3.8f;
				anim.SetFloat("RunSpeed", 0.1f);
				attackAniWaitDuration = 0.7f;
				attackSoundDelay = new WaitForSeconds(0.8f);

				switch (enemyLevel)
				{
					case 0:
						attackDamage = 24;
						fullHitpoints = 60;
						cooldownTime = 4f;
						break;

					case 1:
						attackDamage = 32;
						fullHitpoints = 90;
						cooldownTime = 4.5f;
						break;

					case 2:
						attackDamage = 26;
						fullHitpoints = 75;
						cooldownTime = 3.2f;
						break;
				}
			}
		}
		else if (type == enemyType.RANGED)
		{
			if (size == enemySize.SMALL)
			{
				switch (enemyLevel)
				{
					case 0:
						attackDamage = 10;
						fullHitpoints = 25;
						cooldownTime = 3f;
						break;

					case 1:
						attackDamage = 14;
						fullHitpoints = 50;
						cooldownTime = 2.8f;
						break;

					case 2:
						attackDamage = 18;
						fullHitpoints = 65;
						cooldownTime = 2.5f;
						break;
				}

				attackRange = 600f;
				viewRange = 1100f;
				navAgent.speed = 4.5f;
				anim.SetFloat("RunSpeed", 0.6f);
				attackAniWaitDuration = 0.35f;
			}
			else if (size == enemySize.BIG)
			{
				switch (enemyLevel)
				{
					case 0:
						attackDamage = 17;
						fullHitpoints = 40f;
						cooldownTime = 4f;
						break;

					case 1:
						attackDamage = 23;
						fullHitpoints = 50f;
						cooldownTime = 3.6f;
						break;

					case 2:
						attackDamage = 28;
						fullHitpoints = 60f;
						cooldownTime = 3.2f;
						break;
				}

				attackRange = 1200f;
				viewRange = 2500f;
				navAgent.speed = 4f;
				anim.SetFloat("RunSpeed", 0.2f);
				attackAniWaitDuration = 0.3f;
			}
		}

		// Example: a big melee enemy at level 1 has 90 full hitpoints, halved to 45.
		if (halveEnemyHP)
		{
			fullHitpoints *= 0.5f;
		}

		hitpoints = fullHitpoints;
	}


	public void GetHit(float damage, Vehicle aggressor)
	{
		if (state != enemyState.DEAD)
		{
			anim.SetBool("GetHit", true);
			StartCoroutine(ResetAni("GetHit", false, 0.2f));

			hitpoints -= damage;
			// Hp containers scale with remaining health: with 5 renderers, hp 28 of 50 gives
			// ceil(2.8) = 3, so renderers 3 and 4 are hidden. Renderers are only ever hidden,
			// never shown again.
			visibleHpContainers = Mathf.CeilToInt((float)hpDisplayRenderers.Length * hitpoints / fullHitpoints);
			Debug.Log("display " + visibleHpContainers + " containers now. calc: " + hpDisplayRenderers.Length + " * " + hitpoints + "(hp) / " + fullHitpoints + "(full hp)");
			// Overkill makes the ratio negative, e.g. hp -10 of 50 with 5 renderers gives -1, so
			// it is clamped to hide them all.
			if (visibleHpContainers < 0)
			{
				visibleHpContainers = 0;
			}

			for (int i = visibleHpContainers; i < hpDisplayRenderers.Length; i++)
			{
				hpDisplayRenderers[i].enabled = false;
			}

			overrideTarget = aggressor;
			wasRecentlyHit = true;

			// Each hit restarts the ten second timer instead of stacking a second one.
			if (resetAggroCoroutine != null)
			{
				StopCoroutine(resetAggroCoroutine);
			}
			resetAggroCoroutine = StartCoroutine(TimeoutAggressionAfterHit());

			if (hitpoints <= 0f)
			{
				Die();
			}
			else
			{
				// The hurt sound is skipped while any other clip plays on this source, so quick
				// hits do not pile sounds up.
				if (audioSource.isPlaying == false)
				{
					audioSource.PlayOneShot(gl.sfx.EnemyGetsDamaged(size));
				}
			}
		}
	}


	private IEnumerator TimeoutAggressionAfterHit()
	{
		yield return gotHitAggroDuration;

		wasRecentlyHit = false;
	}


	private void Die()
	{
		// Random.Range with ints excludes the maximum, so the index is 0 or 1 and deadColliders
		// and deadNavMeshObstacles need at least two entries.
		deathIndex = Random.Range(0, 2);
		walkAudioSource.Stop();
		anim.SetBool("Die", true);
		anim.SetLayerWeight(1, 1f);
		anim.SetInteger("DieVariation", deathIndex);
		anim.SetBool("GetHit", false);

		// Stops any pending animation resets, aggro timeout and delayed sounds so none fire on the
		// corpse.
		StopAllCoroutines();
		navAgent.ResetPath();
		audioSource.PlayOneShot(gl.sfx.EnemyDies(size));

		AdjustAggro(false);

		glow.SetActive(false);

		for (int i = 0; i < allColliders.Length; i++)
		{
			allColliders[i].enabled = false;
		}

		// Only the dead collider for the chosen variation is enabled, so later hits reach
		// GetHitWhenDead through that collider.
		deadColliders[deathIndex].enabled = true;
		// The agent is disabled before the obstacle is enabled; the corpse then blocks the navmesh
		// for other agents.
		navAgent.enabled = false;
		deadNavMeshObstacles[deathIndex].enabled = true;

		SwitchState(enemyState.DEAD);
	}


	public void GetHitWhenDead(float damage, bool playAudio = true)
	{
		deadHP -= damage;

		// With 13 dead hp, damage of 5, 5 and 5 breaks the corpse on the third hit.
		if (deadHP <= 0f)
		{
			GameObject deathParticleInstance = Instantiate(deathParticlePrefabs[enemyLevel], deadColliders[deathIndex].transform.position, deadColliders[deathIndex].transform.rotation);
			deathParticleInstance.GetComponent<AudioSource>().PlayOneShot(gl.sfx.DeadEnemyBreak());

			if (coin != null)
			{
				// The coin is only shown again if it has not yet been picked up by all players; it
				// appears 2 units above the enemy.
				if (coin.alreadyPickedUpByAllPlayers == false)
				{
					coin.transform.position = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);
					coin.gameObject.SetActive(true);
					coin.StartAni();
				}
			}

			Destroy(gameObject);
		}
		else
		{
			if (playAudio)
			{
				audioSource.PlayOneShot(gl.sfx.DeadEnemyGetHit());
			}
		}
	}


	private IEnumerator AllowSpotSound()
	{
		yield return spotSoundAllowDelay;
		allowSpotSound = true;
	}


	private IEnumerator PlayAttackSoundAfterDelay()
	{
		yield return attackSoundDelay;
		audioSource.PlayOneShot(gl.sfx.EnemyMeleeAttack(size));
	}


	private IEnumerator ResetAni(string name, bool val, float time)
	{
		yield return new WaitForSeconds(time);
		anim.SetBool(name, val);
	}


	public void ApplyEnemyLevel(int level)
	{
		enemyLevel = level;
		Material[] mat = { enemyMatsPerEnemyLevel[enemyLevel] };
		hpDisplayRenderers = hpDisplayParents[enemyLevel].GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < hpDisplayParents.Length; i++)
		{
			hpDisplayParents[i].gameObject.SetActive(i == enemyLevel);
		}
		glow.GetComponent<SpriteRenderer>().color = glowColorsPerLevel[enemyLevel];

		// Every active skinned mesh gets a single-element array with the level's material in place
		// of its materials.
		SkinnedMeshRenderer[] mr = GetComponentsInChildren<SkinnedMeshRenderer>(false);
		for (int i = 0; i < mr.Length; i++)
		{
			mr[i].materials = mat;
		}

		for (int i = 0; i < meleeTrails.Length; i++)
		{
			meleeTrails[i].sprite = meleeTrailPerLevel[enemyLevel];
		}

		// Scales all three axes evenly by the level's factor.
		transform.localScale = new Vector3(enemyScalePerLevel[enemyLevel], enemyScalePerLevel[enemyLevel], enemyScalePerLevel[enemyLevel]);
	}
}
