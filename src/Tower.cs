/*
 * Drives an enemy tower that waits for a player vehicle within maxDist, marks itself as aggro in
 * the game logic and aims for a cooldown. If a raycast from the cannon then reaches a
 * Player-tagged collider, it fires a missile or a two-second laser. Targeting runs as a chain of
 * coroutines: AcquireTarget leads to FireMissile or FireLaser, each of which starts AcquireTarget
 * again. SetHP must run before the first hit, because fullHP scales the lifebars, and
 * intScript.towerLevel indexes the per-level arrays. Hits lower hp through HitByMissile; at zero
 * the tower drops its coins, leaves the aggro list, ends the chain and disables itself three
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class Tower : A_Weapon
{
    public GameLogic gl;
    public Collider towerCollider;
    public GameObject cannon;
    public Transform fireIndicator;
    public Transform[] lifebarScalers;
    /// <summary>
    /// Set only by SetHP; HitByMissile divides by it when scaling the lifebars.
    /// </summary>
    float fullHP;
    public float[] cooldownModifierPerTowerLevel;
    public Material[] lifebarMatsPerTowerLevel;
    public Material[] matsPerTowerLevel;
    public MeshRenderer[] meshRenderersToRecolor;

    [Header("Missiles")]
    public float hp;
    public float[] minFireCooldownPerPlayerNumber;
    public float fireCooldown;

    [Header("Laser")]
    public float laserDamage;
    private float laserFireDuration = 2f;
    public float[] laserDamagePerPlayerNumber;
    public float rotationStepMultiplier = 1f;
    public LineRenderer laserLine;
    public ParticleSystem laserImpactParticles;
    public ParticleSystem laserMuzzleParticles;
    public ParticleSystem getDamagedParticles;
    Quaternion targetRotation;
    public float rotationStep;
    public float sqrMFactor;
    /// <summary>
    /// Lifebar depth at full health, taken from the first scaler in Awake. HitByMissile multiplies
    /// it by the fraction of hp remaining.
    /// </summary>
    float startScaleZ;
    Vector3 newScale;
    Missile missile;
    /// <summary>
    /// Kept between cycles, so if the target leaves range during aiming, the last computed
    /// direction is reused.
    /// </summary>
    Vector3 shotDirection;
    float missileSpeed = 2;
    RaycastHit raycastHit;
    public float minDist;
    public float maxDist;
    public float distUpdate;
    public Transform cannonExitPoint;
    public GameObject missileGOInstance;
    public Animator anim;
    public GameObject[] deathParticles;
    
    /// <summary>
    /// Set once hp reaches zero so that further hits are ignored.
    /// </summary>
    bool dead = false;
    public bool isAggro;
    public towerType isTowerType;
    
    public LayerMask layerMaskForRaycast;
    public AudioSource audioSrc;
    public AudioSource laserAudioSrc;
    public AudioSource laserDmgSrc;
    /// <summary>
    /// Limits the spot sound to once every 4 seconds, with AllowSpotSound re-enabling it.
    /// </summary>
    bool allowSpotSound = true;
    WaitForSeconds spotSoundAllowDelay = new WaitForSeconds(4);
    /// <summary>
    /// Cached yield instruction, reused by every fixed-step loop.
    /// </summary>
    WaitForFixedUpdate wffu = new WaitForFixedUpdate();
    Vehicle currentNearest;
    public Int_Tower intScript;
    /// <summary>
    /// These three per-level arrays are indexed by intScript.towerLevel, so only levels 0 to 2 are
    /// valid for them.
    /// </summary>
    private float[] hpBasePerTowerLevel = new float[] { 30f, 45f, 60f };
    private float[] hpIncreasePerPlayerPerTowerLevel = new float[] { 30f, 40f, 50f };
    private float[] damageModifierPerTowerLevel = new float[] {1f, 2f, 3f};
    public Coin[] coins;

    /// <summary>
    /// Coins stay hidden under the tower until it dies; HitByMissile then reveals them.
    /// </summary>
    void Start()
    {
        coins = GetComponentsInChildren<Coin>();
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i].gameObject.SetActive(false);
        }
        if (coins.Length > 1)
        {
            Debug.LogError("There are more than " + coins.Length + " coins assigned to " + name + ".");
        }
    }

    /// <summary>
    /// Runs before Start. Laser towers get a fixed 2-second aiming time, and the targeting chain
    /// starts here.
    /// </summary>
    void Awake()
    {
        startScaleZ = lifebarScalers[0].localScale.z;
        newScale = lifebarScalers[0].localScale;
        getDamagedParticles.Stop();

        if (gl == null)
        {
            gl = FindObjectOfType<GameLogic>();
        }
        if (isTowerType == towerType.LASER)
        {
            fireCooldown = 2;
        }
        StartCoroutine(AcquireTarget(false));
    }

    /// <summary>
    /// Example: tower level 1 with 3 players gives 45 + 3 × 40 = 165 hp. Also refills hp to the new
    /// full value.
    /// </summary>
    public void SetHP(int nrOfPlayers)
    {
        fullHP = hpBasePerTowerLevel[intScript.towerLevel] + (nrOfPlayers * hpIncreasePerPlayerPerTowerLevel[intScript.towerLevel]);
        hp = fullHP;
    }

    IEnumerator AllowSpotSound()
    {
        yield return spotSoundAllowDelay;
        allowSpotSound = true;
    }

    /// <summary>
    /// One targeting cycle: wait for a target, register aggro and aim for fireCooldown seconds. It
    /// fires only if the raycast first hits a Player-tagged collider; otherwise it starts a fresh
    /// cycle.
    /// </summary>
    IEnumerator AcquireTarget(bool ignoreCooldown)
    {
        // Laser visuals left over from the previous burst are switched off while searching.
        if (isTowerType == towerType.LASER)
        {
            laserLine.enabled = false;
            laserImpactParticles.Stop();
            laserMuzzleParticles.Stop();
        }

        // Polls once per fixed step. While nobody is in range, the tower leaves the aggro list and
        // tells the game logic through UpdatedEnemyAggro.
        while (Utilities.NearestPlayer(transform, gl, maxDist) == null)
        {
            if (isAggro)
            {
                isAggro = false;
                if (gl.aggroTowers.Contains(this))
                {
                    gl.aggroTowers.Remove(this);
                    gl.UpdatedEnemyAggro();
                }
            }
            yield return wffu;
        }
        if (!isAggro)
        {
            isAggro = true;
            if (!gl.aggroTowers.Contains(this))
            {
                gl.aggroTowers.Add(this);
                gl.UpdatedEnemyAggro();
                // The spot sound plays only when the tower newly joins the aggro list and the
                // 4-second limit allows it.
                if (allowSpotSound)
                {
                    allowSpotSound = false;
                    audioSrc.PlayOneShot(gl.sfx.towerSpotsPlayerSingle);
                    StartCoroutine(AllowSpotSound());
                }
            }
        }

        currentNearest = Utilities.NearestPlayer(transform, gl, maxDist);

        float startTime = Time.time;
        Debug.Log("firecooldown is " + this.fireCooldown + " on " + this.name);
        // Missile towers snap the cannon onto the target each step, while laser towers turn toward
        // it gradually.
        while ((Time.time - startTime < fireCooldown) && currentNearest != null)
        {
            if (isTowerType == towerType.MISSILE)
            {
                cannon.transform.LookAt(currentNearest.enemyAimTarget.position);
            }
            else
            {
                ApproximateRotation();
            }
            yield return wffu;
        }

        // If the target left range during aiming, shotDirection keeps its previous value.
        if (currentNearest != null)
        {
            shotDirection = currentNearest.enemyAimTarget.position - cannonExitPoint.position;
        }

        // With hp at zero, nothing is fired and no further cycle starts.
        if (hp > 0)
        {
            // Line-of-sight check: if anything other than a Player-tagged collider is hit first,
            // or nothing is hit, the shot is skipped and a new cycle starts at once.
            if (Physics.Raycast(cannonExitPoint.position, shotDirection, out raycastHit, maxDist, layerMaskForRaycast))
            {
                Debug.Log(name + " Raycast is hitting " + raycastHit.collider.gameObject.name + ", with tag " + raycastHit.collider.tag + ", on layer " + raycastHit.collider.gameObject.layer);
                if (raycastHit.collider.tag == "Player")
                {
                    switch (isTowerType)
                    {
                        case towerType.MISSILE:
                            FireMissile();
                            break;
                        case towerType.LASER:
                            StartCoroutine(FireLaser());
                            break;
                    }
                }
                else
                {
                    StartCoroutine(AcquireTarget(true));
                }
            }
            else
            {
                StartCoroutine(AcquireTarget(true));
            }
        }
    }

    /// <summary>
    /// Turn speed, in degrees per call, is rotationStepMultiplier divided by the squared distance,
    /// clamped to 0.2 to 2. With a multiplier of 1, a target 2 units away gives 1/4 = 0.25, and one
    /// 0.5 units away gives 4, clamped to 2. Nearer targets are therefore tracked faster.
    /// </summary>
    void ApproximateRotation()
    {
        Vector3 distVector = currentNearest.enemyAimTarget.position - cannonExitPoint.position;

        rotationStep = Mathf.Clamp((1 / distVector.sqrMagnitude)*rotationStepMultiplier, 0.2f, 2);
        targetRotation = Quaternion.LookRotation(currentNearest.enemyAimTarget.position - cannonExitPoint.position, Vector3.up);
        cannon.transform.rotation = Quaternion.RotateTowards(cannon.transform.rotation, targetRotation, rotationStep);
    }

    /// <summary>
    /// Lifebar depth follows the hp fraction, so 82.5 of 165 hp scales it to half of startScaleZ.
    /// Every lifebar is set from the same newScale vector.
    /// </summary>
    public void HitByMissile(float power)
    {
        if (!dead)
        {
            hp -= power;
            if (hp < 0)
            {
                hp = 0;
            }
            if (!getDamagedParticles.isPlaying)
            {
                getDamagedParticles.Play();
            }
            newScale.z = hp * startScaleZ / fullHP;
            for (int i = 0; i < lifebarScalers.Length; i++)
            {
                lifebarScalers[i].localScale = newScale;
            }
            if (hp <= 0)
            {
                audioSrc.PlayOneShot(gl.sfx.towerDies);
                dead = true;
                gl.mainCam.Shake(.8f, .5f);
                Instantiate(deathParticles[intScript.towerLevel], transform.position, deathParticles[intScript.towerLevel].transform.rotation);
                // Only coins not yet collected by all players drop. They are placed 2 units above
                // the tower and moved under the tower's parent with their world position kept, so
                // deactivating the tower does not hide them.
                for (int i = 0; i < coins.Length; i++)
                {
                    if (!coins[i].alreadyPickedUpByAllPlayers)
                    {
                        coins[i].transform.position = new Vector3(transform.position.x, transform.position.y + 2, transform.position.z);
                        coins[i].transform.SetParent(transform.parent, true);
                        coins[i].gameObject.SetActive(true);
                        coins[i].StartAni();
                    }
                }
                if (isAggro)
                {
                    isAggro = false;
                    if (gl.aggroTowers.Contains(this))
                    {
                        gl.aggroTowers.Remove(this);
                        gl.UpdatedEnemyAggro();
                    }
                }

                if (isTowerType == towerType.LASER)
                {
                    laserLine.enabled = false;
                    laserImpactParticles.Stop();
                    laserAudioSrc.Stop();
                    laserDmgSrc.Stop();
                }

                // Ends the targeting chain along with any laser, spot-sound or animation
                // coroutines.
                StopAllCoroutines();

                towerCollider.enabled = false;
                // Hides the first two children while the death particles play.
                transform.GetChild(0).gameObject.SetActive(false);
                transform.GetChild(1).gameObject.SetActive(false);
                StopAllCoroutines();
                // Started after StopAllCoroutines so it is not cancelled; the whole object goes
                // inactive 3 seconds later.
                StartCoroutine(Deactivate());
            }
        }
    }
    IEnumerator Deactivate()
    {
        yield return new WaitForSeconds(3);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fires for up to laserFireDuration seconds, turning toward the target each fixed step and
    /// casting along the negative forward axis of cannonExitPoint, which is the firing direction
    /// here. A raycast miss ends the burst early. Either way the laser sounds stop and a new cycle
    /// starts, and that cycle switches the beam off.
    /// </summary>
    IEnumerator FireLaser()
    {
        float startTime = Time.time;
        laserAudioSrc.Play();
        while ((Time.time - startTime < laserFireDuration) && currentNearest != null)
        {
            ApproximateRotation();

            shotDirection = -cannonExitPoint.forward;
            Debug.DrawRay(cannonExitPoint.position, -cannonExitPoint.forward, Color.yellow);

            if (Physics.Raycast(cannonExitPoint.position, shotDirection, out raycastHit, maxDist, layerMaskForRaycast))
            {
                laserLine.enabled = true;
                laserLine.SetPosition(0, cannonExitPoint.position);
                laserLine.SetPosition(1, raycastHit.point);
                laserImpactParticles.transform.position = raycastHit.point;
                laserImpactParticles.Play();
                laserMuzzleParticles.Play();
                Debug.Log("Fire Laser: " + name + " Raycast is hitting " + raycastHit.collider.gameObject.name + ", with tag " + raycastHit.collider.tag + ", on layer " + raycastHit.collider.gameObject.layer);
                if (raycastHit.collider.tag == "Player")
                {
                    // Damage applies only when the hit collider's parent is the current target,
                    // not another vehicle in the way. It is dealt every fixed step, so laserDamage
                    // 0.5 at level 2 gives 1.5 per step.
                    if (currentNearest.gameObject == raycastHit.collider.transform.parent.gameObject)
                    {
                        currentNearest.GetHit(laserDamage * damageModifierPerTowerLevel[intScript.towerLevel], causeOfDamage.LASERTOWER, Vector3.zero, false, null);
                        if (!laserDmgSrc.isPlaying)
                        {
                            laserDmgSrc.Play();
                        }
                    }
                    else
                    {
                        if (laserDmgSrc.isPlaying)
                        {
                            laserDmgSrc.Stop();
                        }
                        Debug.Log("nearest vehicle to " + name + " is " + currentNearest.name + ", but raycast hits " +
                            raycastHit.collider.gameObject.name + " with parent " + raycastHit.collider.transform.parent.name);
                    }
                }
                else
                {
                    if (laserDmgSrc.isPlaying)
                    {
                        laserDmgSrc.Stop();
                    }
                }
            }
            else
            {
                if (laserDmgSrc.isPlaying)
                {
                    laserDmgSrc.Stop();
                }
                break;
            }
            yield return wffu;
        }
        laserAudioSrc.Stop();
        laserDmgSrc.Stop();
        StartCoroutine(AcquireTarget(false));
    }

    /// <summary>
    /// Holds the shoot animation for 0.3 seconds, launches a missile along shotDirection and starts
    /// the next cycle right away without waiting for the missile.
    /// </summary>
    void FireMissile()
    {
        anim.SetBool("Shoot", true);
        StartCoroutine(ResetAni("Shoot", 0.3f,false));
        audioSrc.PlayOneShot(gl.sfx.towerFire);
        // Missiles are reused from missileInstances when one is available. Power is set only when
        // a missile is first instantiated, so reused ones keep it. Collision ignoring is lost on
        // deactivation, so a reused one gets it again.
        if (missileInstances.Count > 0)
        {
            newMissileInstance = missileInstances[0];
            newMissileInstance.transform.position = cannonExitPoint.position;
            newMissileInstance.transform.rotation = Quaternion.identity;
            newMissileInstance.gameObject.SetActive(true);
            Physics.IgnoreCollision(newMissileInstance.GetComponent<Collider>(), towerCollider);
            missileInstances.Remove(newMissileInstance);
        }
        else
        {
            missileGOInstance = Instantiate(missilePrefab, cannonExitPoint.position, Quaternion.identity);
            newMissileInstance = missileGOInstance.GetComponent<Missile>();
            Physics.IgnoreCollision(missileGOInstance.GetComponent<Collider>(), towerCollider);
            newMissileInstance.power = missilePower*damageModifierPerTowerLevel[intScript.towerLevel];
            // New missiles are parented to the tower with their world position kept.
            missileGOInstance.transform.SetParent(transform, true);
        }

        // shotDirection is not normalized, so missile speed grows with distance: a target 10 units
        // away gives a velocity of 20.
        newMissileInstance.rb.velocity = shotDirection * missileSpeed;
        newMissileInstance.Init(this);
        StartCoroutine(AcquireTarget(false));
    }

    IEnumerator ResetAni(string name, float wait, bool boolValue)
    {
        yield return new WaitForSeconds(wait);
        anim.SetBool(name, boolValue);
    }

    /// <summary>
    /// Changes materials only; hp and damage still use intScript.towerLevel, not this argument.
    /// </summary>
    public void ApplyLevel(int level)
    {
        for (int i = 0; i < lifebarScalers.Length; i++)
        {
            lifebarScalers[i].GetChild(0).GetComponent<MeshRenderer>().materials = new Material[1] { lifebarMatsPerTowerLevel[level] };
        }
        for (int i = 0; i < meshRenderersToRecolor.Length; i++)
        {
            meshRenderersToRecolor[i].materials = new Material[1] { matsPerTowerLevel[level] };
        }
    }

}
