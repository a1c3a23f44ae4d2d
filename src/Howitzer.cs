/*
 * Charge-and-release weapon. A press starts HoldFire, which raises the gun (animator layer 1
 * weight) and the launch force by shrinking steps each physics step. A release fires with the
 * charged force, records the gun weight and starts the shared cooldown. The shared cooldown uses
 * that recorded weight to lower the gun back down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Howitzer : A_Weapon
{
    public Missile missileInstance;
    public GameObject missileGOInstance;

    private bool holdingFire = false;
    private float forceModStep;
    
    public float minForceMod;
    public float minAngle;
    public float angleDelta;
    public float angleDeltaDecay;
    public float forceDelta;
    public float forceDeltaDecay;

    public float layerWeightForLastShot;

    public float maxAngle;

    public Image targetMark;

    private WaitForFixedUpdate wffu = new WaitForFixedUpdate();

    private void Start()
    {
        // The exit point follows the animated head, so the launch direction tilts with the gun.
        exitPoint.SetParent(vehicle.armatureHead);

        // The target mark is moved next to the life bar and starts hidden.
        targetMark.transform.SetParent(vehicle.lifebar.transform.parent, true);
        targetMark.enabled = false;
    }

    public override void FireButtonDown()
    {
        base.FireButtonDown();

        canShoot = false;
        holdingFire = true;
        
        vehicle.audioSource.PlayOneShot(vehicle.gl.sfx.howitzerHoldFire);
        StartCoroutine(HoldFire());
    }

    IEnumerator HoldFire()
    {
        float myNewAngle = minAngle;
        float myNewForce = minForceMod;
        float angleStep = angleDelta;
        float forceStep = forceDelta;

        // Example with angleDelta 0.1 and angleDeltaDecay 0.9: the angle grows 0.1, 0.19, 0.271
        // and approaches minAngle + 1. If that limit stays under maxAngle, only release ends the
        // loop. The first step runs inside StartCoroutine, so any release fires with at least one
        // increment.
        while (holdingFire && myNewAngle < maxAngle)
        {
            myNewAngle += angleStep;
            angleStep *= angleDeltaDecay;

            myNewForce += forceStep;
            forceStep *= forceDeltaDecay;

            myNewAngle = Mathf.Min(myNewAngle, maxAngle);
            // The force is stored on the weapon each step, so the release fires with the latest
            // charged value.
            missileForceModifier = myNewForce;
            vehicle.anim.SetLayerWeight(1, myNewAngle);

            yield return wffu;
        }
    }

    public void ResetGunAngle(float weight)
    {
        vehicle.anim.SetLayerWeight(1, weight);
    }

    public override void FireButtonUp()
    {
        base.FireButtonUp();
        // A release without a running charge fires nothing.
        if(!holdingFire)
        {
            return;
        }

        holdingFire = false;

        if (missileInstances.Count > 0)
        {
            newMissileInstance = missileInstances[0];
            newMissileInstance.transform.position = exitPoint.position;
            newMissileInstance.transform.rotation = Quaternion.identity;
            newMissileInstance.gameObject.SetActive(true);
            missileInstances.Remove(newMissileInstance);
            newMissileInstance.Init(this);
        }
        else
        {
            missileGOInstance = Instantiate(missilePrefab, exitPoint.position, Quaternion.identity);
            newMissileInstance = missileGOInstance.GetComponent<Missile>();

            for (int i = 0; i < vehicle.allColliders.Length; i++)
            {
                Physics.IgnoreCollision(newMissileInstance.coll, vehicle.allColliders[i]);
            }
            //ignore all missile <-> player collisions
            newMissileInstance.Init(this);
            missileGOInstance.transform.SetParent(vehicle.transform.parent, true);
        }

        // Unlike Cannon and Gatling, this launches along positive exit-point up.
        newMissileInstance.rb.velocity = exitPoint.up * missileForceModifier;

        Debug.DrawRay(exitPoint.position, newMissileInstance.rb.velocity, Color.yellow, 3);
        vehicle.anim.SetBool("Shoot", true);
        vehicle.StartCoroutine(vehicle.ResetAni("Shoot", 0.1f));
        vehicle.muzzleFlashParticles.Play();
        
        if (vehicle.driver.isGrounded)
        {
            vehicle.rb.AddForce(-vehicle.transform.forward * vehicle.rb.mass * knockback * vehicle.driver.driveForceMulti);
        }

        // Cuts the hold-fire sound before the fire sound plays.
        vehicle.audioSource.Stop();
        vehicle.audioSource.PlayOneShot(vehicle.gl.sfx.howitzerFire);

        // Read after the charge stops, for Cooldown to scale the gun's return.
        layerWeightForLastShot = vehicle.anim.GetLayerWeight(1);

        StartCoroutine(Cooldown());
    }
}
