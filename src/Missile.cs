/*
 * Handles a pooled projectile's life from launch to return. Init is called on each launch: it
 * records the firing weapon, starts a five-second timeout and clears the collision flag. The first
 * collision applies direct damage by tag, plays an impact sound and, for howitzer shots, a radius
 * blast. It then spawns particles and returns the missile to the weapon's pool. Both the timeout
 * and the impact end in Despawn, which deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Missile : MonoBehaviour {

    public A_Weapon spawnedFrom;
    public missileType type;
    public Rigidbody rb;
    /// <summary>
    /// Used only for tower and enemy missiles striking a player; player missiles use the weapon's
    /// missilePower.
    /// </summary>
    public float power;

    public Renderer[] renderers;
    public Collider coll;

    public GameObject impactParticlesPrefab;
    Rigidbody hitRb;
    public TrailRenderer trails;

    /// <summary>
    /// Radius of the howitzer blast's overlap sphere.
    /// </summary>
    public float radius = 7.0F;

    float shakeValue;

    /// <summary>
    /// Set on the first Init from an origin that has the component, and kept across later reuses.
    /// </summary>
    Tower tower;
    Enemy enemy;

    /// <summary>
    /// Guards against a second OnCollisionEnter before deactivation, so one launch deals damage
    /// once.
    /// </summary>
    bool hasCollided;

    public void Init(A_Weapon origin) {
        spawnedFrom = origin;
        // Deactivating the object in Despawn stops this coroutine, so a timeout from an earlier
        // launch cannot despawn a reused missile.
        StartCoroutine(TimeOut());
        hasCollided = false;
        if ((tower == null) && (origin.GetComponent<Tower>() != null)) {
            tower = origin.GetComponent<Tower>();
        }
        if ((enemy == null) && (origin.GetComponent<Enemy>() != null)) {
            enemy = origin.GetComponent<Enemy>();
        }
    }

    private void OnCollisionEnter(Collision collision) {
        if (!hasCollided) {
            hasCollided = true;
            // Holds the directly struck vehicle, so the blast below skips colliders whose parent
            // is that transform.
            Transform hitVeh = null;
            if (collision.gameObject.tag == "Switch") {
                collision.transform.parent.GetComponent<Switch>().HitByMissile(spawnedFrom.missilePower);
            }
            else if (collision.gameObject.tag == "RespawnSwitch") {
                collision.gameObject.GetComponent<Switch>().HitByMissile(spawnedFrom.missilePower);
            }
            else if (collision.gameObject.tag == "tower") {
                collision.gameObject.GetComponent<Tower>().HitByMissile(spawnedFrom.missilePower);
            }
            else if (collision.gameObject.tag == "Hostile") {
                collision.transform.GetComponent<Enemy>().GetHit(spawnedFrom.missilePower, spawnedFrom.vehicle);
            }
            else if (collision.gameObject.tag == "DeadHostile") {
                collision.transform.parent.GetComponent<Enemy>().GetHitWhenDead(spawnedFrom.missilePower, true);
            }
            else if (collision.gameObject.tag == "Destructible") {
                collision.transform.GetComponent<Destructible>().GetHitByMissile(spawnedFrom.missilePower);
            }
            else if (collision.gameObject.tag == "Player") {
                // Player missiles hurt players only when the firing vehicle allows friendly fire;
                // tower and enemy missiles always do.
                if (type == missileType.PLAYER && spawnedFrom.vehicle.allowFriendlyFire) {
                    collision.gameObject.GetComponent<Vehicle>().GetHit(spawnedFrom.missilePower, causeOfDamage.FRIENDLYFIRE, spawnedFrom.transform.position, true, spawnedFrom.vehicle);
                    hitVeh = collision.gameObject.transform;

                    if (spawnedFrom.isWeaponType == WeaponType.HOWITZER) {
                        collision.gameObject.GetComponent<Vehicle>().HitByHowitzerExplosion(transform.position, rb.velocity.magnitude);
                    }
                }
                else if (type == missileType.TOWER) {
                    collision.gameObject.GetComponent<Vehicle>().GetHit(power, causeOfDamage.MISSILETOWER, spawnedFrom.transform.position, false, null);
                }
                else if (type == missileType.ENEMY) {
                    collision.gameObject.GetComponent<Vehicle>().GetHit(power, causeOfDamage.RANGEDENEMY, spawnedFrom.transform.position, false, null);
                }
            }

            // Without a weapon or audio source there is no sound and no blast, but Impact still
            // runs.
            if (spawnedFrom != null && spawnedFrom.impactAudioSrc != null) {
                // Moves the weapon's shared source to the struck object so the one-shot plays
                // there.
                spawnedFrom.impactAudioSrc.transform.position = collision.transform.position;
                if (type == missileType.PLAYER) {
                    spawnedFrom.impactAudioSrc.PlayOneShot(spawnedFrom.vehicle.gl.sfx.MissileImpact(spawnedFrom.isWeaponType));
                }
                else if (type == missileType.TOWER) {
                    spawnedFrom.impactAudioSrc.PlayOneShot(tower.gl.sfx.towerMissileImpact);
                }
                else {
                    spawnedFrom.impactAudioSrc.PlayOneShot(enemy.gl.sfx.EnemyRangedImpact(enemy.size));
                }

                if (spawnedFrom.isWeaponType == WeaponType.HOWITZER) {
                    // Every collider within radius of the missile takes indirectMissilePower
                    // according to its tag.
                    Collider[] colliders = Physics.OverlapSphere(transform.position, radius);
                    // Keyed by parent transform, because one vehicle may own several Player
                    // colliders.
                    List<Transform> hitVehicles = new List<Transform>();
                    foreach (Collider hit in colliders) {
                        if (hitVeh != hit.transform.parent) {
                            // The blast push applies to any nearby vehicle, even when friendly
                            // fire is off; then the vehicle is recorded here, otherwise by the
                            // damage branch below.
                            if (hit.tag == "Player" && !hitVehicles.Contains(hit.transform.parent)) {
                                hit.transform.parent.GetComponent<Vehicle>().HitByHowitzerExplosion(transform.position, rb.velocity.magnitude);
                                if (!spawnedFrom.vehicle.allowFriendlyFire) hitVehicles.Add(hit.transform.parent);
                            }


                            if (hit.tag == "Switch") {
                                hit.transform.parent.GetComponent<Switch>().HitByMissile(spawnedFrom.indirectMissilePower);
                            }
                            else if (hit.tag == "RespawnSwitch") {
                                hit.gameObject.GetComponent<Switch>().HitByMissile(spawnedFrom.indirectMissilePower);
                            }
                            else if (hit.tag == "tower") {
                                hit.gameObject.GetComponent<Tower>().HitByMissile(spawnedFrom.indirectMissilePower);
                            }
                            else if (hit.tag == "Hostile") {
                                hit.transform.GetComponent<Enemy>().GetHit(spawnedFrom.indirectMissilePower, spawnedFrom.vehicle);
                            }
                            else if (hit.gameObject.tag == "DeadHostile") {
                                hit.transform.parent.GetComponent<Enemy>().GetHitWhenDead(spawnedFrom.indirectMissilePower, true);
                            }
                            else if (hit.gameObject.tag == "Destructible") {
                                hit.transform.GetComponent<Destructible>().GetHitByMissile(spawnedFrom.indirectMissilePower);
                            }
                            else if (hit.gameObject.tag == "Player" && spawnedFrom.vehicle.allowFriendlyFire) {
                                if (!hitVehicles.Contains(hit.transform.parent)) {
                                    hit.transform.parent.GetComponent<Vehicle>().GetHit(spawnedFrom.indirectMissilePower, causeOfDamage.FRIENDLYFIRE, spawnedFrom.transform.position, true, spawnedFrom.vehicle);
                                    hitVehicles.Add(hit.transform.parent);
                                }
                                else {
                                    Debug.Log("prevented additional howitzer explosion effect");
                                }
                            }
                        }
                        else if (hitVeh != null) {
                            Debug.Log("prevented indirect howitzer impact on " + hitVeh.GetComponent<Vehicle>().deviceId);
                        }
                    }

                    // Shakes the firing vehicle's camera once per blast, not once per collider.
                    spawnedFrom.vehicle.gl.mainCam.Shake(spawnedFrom.screenShakeDuration, spawnedFrom.screenShakeIntensity);
                }

            }
            else {
                Debug.LogWarning("missile " + gameObject.name + " spawnedfrom is null, despawning w/o effect");
            }
            Impact();
        }
        else {
            Debug.LogWarning("collided a second time, impact prevented");
        }
    }

    private IEnumerator TimeOut() {
        // The missile's lifetime when it hits nothing.
        yield return new WaitForSeconds(5);
        Despawn();
    }

    void Impact() {
        // The particles are a new instance on each impact; only the missile itself is pooled.
        Instantiate(impactParticlesPrefab, transform.position, transform.rotation);

        Despawn();
    }

    void Despawn() {
        
        // Back in the weapon's pool, the missile needs Init again before reuse.
        spawnedFrom.missileInstances.Add(this);
        gameObject.SetActive(false);
    }
}
