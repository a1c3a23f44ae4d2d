/*
 * Base behaviour for the vehicle's weapons. It holds the missile pool, the firing settings and the
 * cooldown state that the subclasses share. Subclasses override the fire button handlers and call
 * these base versions first; those handlers move the tank out of an idle animation variant and
 * record the button state. After a shot, a subclass starts Cooldown. Cooldown drains the vehicle's
 * cooldown image and then sets canShoot back to true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class A_Weapon : MonoBehaviour
{
    public GameObject missilePrefab;
    public Transform exitPoint;
    public Vehicle vehicle;
    public bool buttonIsDown;

    public int weaponLevel = 0;
    public float missileForceModifier;

    public float missilePower;

    public float indirectMissilePower;
    public float knockback;

    /// <summary>
    /// Pool of inactive missiles. The subclasses reuse the missile at index 0 and remove it, and
    /// they instantiate a new missile when the list is empty.
    /// </summary>
    public List<Missile> missileInstances = new List<Missile>();

    public Missile newMissileInstance;

    public float screenShakeDuration;
    public float screenShakeIntensity;

    public bool canShoot = false;
    public float cooldown;
    float cooldownStartTime;
    float passedCdTime;
    public WeaponType isWeaponType;
    private WaitForFixedUpdate wffu = new WaitForFixedUpdate();

    public AudioSource impactAudioSrc;

    private void Awake()
    {
        if(impactAudioSrc != null)
        {
            // Moves the impact audio source under the hierarchy root, so it no longer follows this
            // weapon's transform.
            impactAudioSrc.transform.SetParent(transform.root);
        }
    }

    public void Init()
    {
        canShoot = true;
        // A weaponLevel outside 0 to 3 leaves screenShakeDuration at its previous value.
        switch (weaponLevel)
        {
            case 0:
                screenShakeDuration = 0.1f;
                break;
            case 1:
                screenShakeDuration = 0.1f;
                break;
            case 2:
                screenShakeDuration = 0.2f;
                break;
            case 3:
                screenShakeDuration = 0.3f;
                break;
        }
    }

    public virtual void FireButtonDown()
    {
        // If layer 0 is in either idle variant, it is switched to the plain idle state. The
        // counter reset below restarts the idle variation count.
        if(vehicle.anim.GetCurrentAnimatorStateInfo(0).IsName("Tank_IdleA") || vehicle.anim.GetCurrentAnimatorStateInfo(0).IsName("Tank_IdleB"))
        {
            vehicle.anim.Play("Tank_Idle", 0);
        }

        buttonIsDown = true;

        vehicle.stepsSinceLastIdleAniChange = 0;
    }
    
    public virtual void FireButtonUp()
    {
        if (vehicle.anim.GetCurrentAnimatorStateInfo(0).IsName("Tank_IdleA") || vehicle.anim.GetCurrentAnimatorStateInfo(0).IsName("Tank_IdleB"))
        {
            vehicle.anim.Play("Tank_Idle", 0);
        }

        buttonIsDown = false;

        vehicle.stepsSinceLastIdleAniChange = 0;
    }

    public virtual void PlayerRespawned()
    {
        
    }

    public IEnumerator Cooldown()
    {
        cooldownStartTime = Time.time;
        passedCdTime = 0;

        // Example: with a 2 s cooldown, 0.5 s in gives a fill of 1 - 0.25 = 0.75. With a cooldown
        // of 0 the loop is skipped and canShoot is set at once.
        while (passedCdTime<cooldown)
        {
            yield return wffu;
            passedCdTime = Time.time - cooldownStartTime;

            vehicle.cooldown.fillAmount = 1 - passedCdTime / cooldown;
            if(isWeaponType == WeaponType.HOWITZER)
            {
                if(howitzerComponent == null)
                {
                    howitzerComponent = GetComponent<Howitzer>();
                }
                // Lowers the howitzer gun linearly from the weight recorded at its last shot. For
                // example, 0.8 at 1 s of a 2 s cooldown gives 0.4. The Howitzer component is
                // looked up once and cached.
                howitzerComponent.ResetGunAngle(howitzerComponent.layerWeightForLastShot * (cooldown - passedCdTime) / cooldown);
            }
        }
        canShoot = true;
    }

    Howitzer howitzerComponent;

    public virtual void PlayerDied()
    {

    }
}
