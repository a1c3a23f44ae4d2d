/*
 * While fire is held, each physics step casts a ray from the weapon's exit point along its up
 * axis, up to 5000 units and filtered by the layer mask. The beam line is stretched from the exit
 * point to the hit point, and the impact and muzzle particle objects are moved to those points.
 * The struck object's tag picks which component takes missilePower. With no hit, the beam ends 100
 * units ahead. FireButtonDown and FireButtonUp only toggle the flag, effects and audio that
 * FixedUpdate reads.
 */
using System;
using UnityEngine;

public class Laser : A_Weapon {

    public GameObject missileGOInstance; // the Game Object to instantiate when the weapon is fired
    /// <summary>
    /// Reused as the raycast's out target on every physics step.
    /// </summary>
    RaycastHit hit; //what the weapon has hit
    Vector3 emptyHitPos;
    /// <summary>
    /// Set by FireButtonDown and cleared by FireButtonUp; FixedUpdate does nothing while it is
    /// false.
    /// </summary>
    bool firing = false;
    public LineRenderer laserLine;
    public GameObject muzzleParticles;
    public GameObject impactParticles;
    AudioSource laserAudioSrc;
    public LayerMask layerMaskForRaycast;

    void Start() {
        // One point for the exit point and one for the beam's end.
        laserLine.positionCount = 2;
        laserAudioSrc = GetComponent<AudioSource>();
    }

    public override void FireButtonDown() {
        base.FireButtonDown();

        firing = true;
        muzzleParticles.SetActive(true);
        impactParticles.SetActive(true);
        laserAudioSrc.Play();
    }

    public override void FireButtonUp() {
        base.FireButtonUp();

        // FixedUpdate turns the line back on during the next press.
        laserLine.enabled = false;
        firing = false;
        muzzleParticles.SetActive(false);
        impactParticles.SetActive(false);
        laserAudioSrc.Stop();

    }

    private void FixedUpdate() {

        if (firing) {
            // Checked every step because FireButtonDown does not enable the line itself.
            if (laserLine.enabled == false) {
                laserLine.enabled = true;
            }
            if (impactParticles.activeSelf == false) {
                impactParticles.SetActive(true);
            }


            // Damage is applied once per physics step while the ray hits, so at 50 steps per
            // second a missilePower of 2 deals 100 per second.
            if (Physics.Raycast(exitPoint.position, exitPoint.up, out hit, 5000, layerMaskForRaycast)) {
                laserLine.SetPosition(0, exitPoint.position);
                laserLine.SetPosition(1, hit.point);

                impactParticles.transform.position = hit.point;
                muzzleParticles.transform.position = exitPoint.position;

                // For Switch, DeadHostile and Player the component is looked up on the collider's
                // parent; for the other tags it is on the collider's own object.
                if (hit.collider.gameObject.tag == "tower") {
                    hit.collider.gameObject.GetComponent<Tower>().HitByMissile(missilePower);
                }
                else if (hit.collider.gameObject.tag == "Hostile") {
                    hit.collider.transform.GetComponent<Enemy>().GetHit(missilePower, vehicle);
                }
                else if (hit.collider.gameObject.tag == "Switch") {
                    hit.collider.transform.parent.GetComponent<Switch>().HitByMissile(missilePower);
                }
                else if (hit.collider.gameObject.tag == "RespawnSwitch") {
                    hit.collider.gameObject.GetComponent<Switch>().HitByMissile(missilePower);
                }
                else if (hit.collider.gameObject.tag == "Destructible") {
                    hit.collider.transform.GetComponent<Destructible>().GetHitByMissile(missilePower);
                }
                else if (hit.collider.gameObject.tag == "DeadHostile") {
                    // The laser passes false here, where a missile hit passes true.
                    hit.collider.transform.parent.GetComponent<Enemy>().GetHitWhenDead(missilePower, false);
                }
                else if (hit.collider.gameObject.tag == "Player") {
                    hit.collider.transform.parent.GetComponent<Vehicle>().GetHit(missilePower, causeOfDamage.FRIENDLYFIRE, transform.position, true, vehicle);
                }
            }
            else {
                // Uses 100 units for the visual end point, not the 5000-unit ray range.
                emptyHitPos = exitPoint.position + (exitPoint.up * 100);

                impactParticles.transform.position = emptyHitPos;
                muzzleParticles.transform.position = exitPoint.position;

                laserLine.SetPosition(0, exitPoint.position);
                laserLine.SetPosition(1, emptyHitPos);
            }
        }
    }

    public override void PlayerDied() {
        // Reuses the release path so the beam, particles and sound all stop.
        FireButtonUp();
    }
}
