/*
 * Automatic weapon. A press starts Fire, which first spins up: shots come at a shrinking interval
 * while AdjustAniSpeed speeds up the barrel animation. After buildupDuration it fires every
 * cooldown seconds with particles and looping audio. It does this until FireButtonUp or PlayerDied
 * clears firing, and then it starts the shared cooldown. ShootMissile takes missiles from the pool
 * or creates them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gatling : A_Weapon
{
    public GameObject missileGOInstance;

    float startTime;
    public ParticleSystem linesParticles, flashParticles, hullsParticles;
    WaitForSeconds shotWait;

    bool firing;

    float buildupDuration = 1.5f;

    float currentCooldown;

    private float minSpeed = 0.01f;

    float gatlingAniSpeed;

    int totalMissileCount;

    AudioSource gatlingAudioSrc;

    WaitForFixedUpdate wffu = new WaitForFixedUpdate();

    Vector3 forceVector;

    public float s = 1;

    public List<Collider> collidersIgnored_DEBUG = new List<Collider>();

    private void Start()
    {
        // Built once, so a later change to cooldown does not change the sustained fire rate.
        shotWait = new WaitForSeconds(cooldown);
        hullsParticles.Stop();
        flashParticles.Stop();
        linesParticles.Stop();

        gatlingAudioSrc = GetComponent<AudioSource>();
    }

    public override void FireButtonDown()
    {
        base.FireButtonDown();

        StartCoroutine(Fire());
    }

    IEnumerator Fire()
    {
        firing = true;
        startTime = Time.time;
        canShoot = false;
        // Example with cooldown 0.1: the waits run 0.6, 0.36, 0.216, 0.1296, and then they are
        // clamped to 0.1. The first shot fires right away.
        currentCooldown = cooldown * 10;
        vehicle.audioSource.PlayOneShot(vehicle.gl.sfx.gatlingBuildup);
        vehicle.anim.SetBool("ShootGatling", true);

        gatlingAniSpeed = minSpeed;

        StartCoroutine(AdjustAniSpeed());

        float timeElapsed = Time.time - startTime;
        while (timeElapsed < buildupDuration && firing)
        {
            //start with a high cooldown (* 10), each time fromt the code below decrease it by a factor until
            //it is equal to cooldown to get this accelerating feel
            if (currentCooldown > cooldown)
            {
                currentCooldown *= 0.6f;
            }
            //if we are below or equal cooldown set it to cooldown
            if (currentCooldown < cooldown)
            {
                currentCooldown = cooldown;
            }
            ShootMissile();
            timeElapsed = Time.time - startTime;
            yield return new WaitForSeconds(currentCooldown);
        }

        // A release during buildup skips the particles and the sustained loop, and goes straight
        // to Cooldown.
        if (firing)
        {
            hullsParticles.Play();
            flashParticles.Play();
            linesParticles.Play();
            gatlingAudioSrc.Play();
        }
        
        while (firing)
        {
            ShootMissile();
            yield return shotWait;
        }

        // Also reached after PlayerDied, which has already set canShoot back to true.
        StartCoroutine(Cooldown());
    }

    IEnumerator AdjustAniSpeed()
    {
        while (Time.time - startTime < buildupDuration)
        {
            // Grows the animation speed by 10% per physics step from 0.01, whether or not the
            // button is still held.
            gatlingAniSpeed = 1.1f * gatlingAniSpeed;
            vehicle.anim.SetFloat("GatlingSpeed", gatlingAniSpeed);
            yield return wffu;
        }
    }

    void ShootMissile()
    {
        forceVector = exitPoint.up;

        if (missileInstances.Count>0)
        {
            newMissileInstance = missileInstances[0];
            newMissileInstance.transform.position = exitPoint.position;
            newMissileInstance.transform.rotation = Quaternion.identity;

            // Clears the reused missile's trail so that it does not draw a line from its old
            // position.
            newMissileInstance.trails.Clear();

            newMissileInstance.gameObject.SetActive(true);
            missileInstances.Remove(newMissileInstance);
        }
        else
        {
            missileGOInstance = Instantiate(missilePrefab, exitPoint.position, Quaternion.identity);
            newMissileInstance = missileGOInstance.GetComponent<Missile>();
            // The counter only increases when a new missile is created, so each created missile
            // gets a distinct name.
            missileGOInstance.name = "GatlingMissile_" + totalMissileCount;
            totalMissileCount++;

            //we dont want actual gravity but adjisted gravity for better handling (set in missile script)
            missileGOInstance.GetComponent<Rigidbody>().useGravity = false;

            for (int i = 0; i < vehicle.allColliders.Length; i++)
            {
                Physics.IgnoreCollision(newMissileInstance.coll, vehicle.allColliders[i]);
                // Besides being ignored, each own-vehicle collider is also recorded in the debug
                // list, once per created missile.
                collidersIgnored_DEBUG.Add(vehicle.allColliders[i]);
            }

            missileGOInstance.transform.SetParent(vehicle.transform.parent, true);
            //ignore all missile <-> player collisions
        }

        if (vehicle.driver.isGrounded)
        {
            // Recoil per shot, not scaled by driveForceMulti.
            vehicle.rb.AddForce(-vehicle.transform.forward * vehicle.rb.mass * knockback);
        }

        // Both pooled and new missiles are initialised before the launch velocity along negative
        // exit-point up is set.
        newMissileInstance.Init(this);
        newMissileInstance.rb.velocity = forceVector * -missileForceModifier;
    }

    public override void PlayerDied()
    {
        // Clearing firing ends whichever Fire loop is running at its next check.
        firing = false;
        canShoot = true;
        gatlingAudioSrc.Stop();
        hullsParticles.Stop();
        flashParticles.Stop();
        linesParticles.Stop();

        vehicle.anim.SetBool("ShootGatling", false);
    }

    public override void PlayerRespawned()
    {
        hullsParticles.Stop();
        flashParticles.Stop();
        linesParticles.Stop();
    }

    public override void FireButtonUp()
    {
        base.FireButtonUp();
        Debug.Log("Fire Button UP");
        firing = false;

        gatlingAudioSrc.Stop();
        // Every release plays the last-bullet sound, including one during buildup.
        vehicle.audioSource.PlayOneShot(vehicle.gl.sfx.gatlingLastBullet);
        hullsParticles.Stop();
        flashParticles.Stop();
        linesParticles.Stop();

        vehicle.anim.SetBool("ShootGatling", false);
    }
}
