/*
 * Single-shot weapon. A press launches one missile from the exit point, recoils the tank when it
 * is grounded, plays the fire effects and starts the shared cooldown. A release only runs the base
 * handler.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cannon : A_Weapon
{
    public Missile missileInstance;
    public GameObject missileGOInstance;

    public override void FireButtonDown()
    {
        base.FireButtonDown();

        canShoot = false;
        // A pooled missile is moved to the exit point, activated, initialised and then taken out
        // of the pool.
        if (missileInstances.Count > 0)
        {
            newMissileInstance = missileInstances[0];
            newMissileInstance.transform.position = exitPoint.position;
            newMissileInstance.transform.rotation = Quaternion.identity;
            newMissileInstance.gameObject.SetActive(true);
            newMissileInstance.Init(this);
            missileInstances.Remove(newMissileInstance);
        }
        else
        {
            missileGOInstance = Instantiate(missilePrefab, exitPoint.position, Quaternion.identity);
            newMissileInstance = missileGOInstance.GetComponent<Missile>();

            // A new missile ignores every collider of its own vehicle. It is then reparented to
            // the vehicle's parent and keeps its world pose.
            for (int i = 0; i < vehicle.allColliders.Length; i++)
            {
                Physics.IgnoreCollision(newMissileInstance.coll, vehicle.allColliders[i]);
            }
            //ignore all missile <-> player collisions
            newMissileInstance.Init(this);
            missileGOInstance.transform.SetParent(vehicle.transform.parent, true);
        }
        

        // Launches the missile along the negative local up of the exit point, at
        // missileForceModifier.
        newMissileInstance.rb.velocity = exitPoint.up * -missileForceModifier;

        if (vehicle.driver.isGrounded)
        {
            // Recoil pushes opposite the tank's forward and equals mass × knockback ×
            // driveForceMulti, so the resulting kick does not depend on the tank's mass.
            vehicle.rb.AddForce(-vehicle.transform.forward * vehicle.rb.mass * knockback * vehicle.driver.driveForceMulti);
        }

        vehicle.audioSource.PlayOneShot(vehicle.gl.sfx.cannonFire);
        vehicle.anim.SetBool("Shoot", true);
        vehicle.StartCoroutine(vehicle.ResetAni("Shoot", 0.1f));
        vehicle.muzzleFlashParticles.Play();
        StartCoroutine(Cooldown());
    }

    public override void FireButtonUp()
    {
        base.FireButtonUp();
    }
}
