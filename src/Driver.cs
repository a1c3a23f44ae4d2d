/*
 * Moves and turns the tank through its rigidbody. Each physics step it does the following: checks
 * the ground by raycast, handles landing and takeoff effects, applies drive and sideways
 * counter-forces while grounded, and turns the tank toward the heading in angle. That heading is
 * set by UpdateRotation from controller input. Accelerate toggles driving from button input. A
 * tank that stays airborne too long, or that hovers just above a pushAwayFrom surface, is pushed
 * upward at most once per 0.6 s.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Driver : MonoBehaviour
{
    public Vehicle vehicle;
    public AudioSource driverAudioSrc;

    public float maxPositiveSpeed;
    
    public float basicMaxSpeed;
    
    public float driveForceMulti;
    public float dragForceMulti;

    public float boostForceMulti;
    public float boostForceMultiSlow;

    float targetAngle;

    private float rotationStep = 5;

    private float rotationStepArrow = 12;

    public Quaternion currentTargetRotVehicle;
    public bool isGrounded;
    public float maxDistForTrails = .5f;

    private bool wasGrounded = true;

    public bool drawTrails;
    public bool isNotTooSteep;
    public bool accelerating;
    public Vector3 localUp;
    public Transform centerOfMassDebugSphere;
    public Vector3 debugVelocity;

    public Vector3 colliderNormal = Vector3.up;

    public bool debugRotation = true;

    public float rotToTargetAngle;

    public Image arrowCircleSprite;
    public Transform arrowTransform;
    public Transform cubeTransform;
    
    public float angle;
    public LayerMask countsAsGroundedOn;
    public LayerMask pushAwayFrom;
    public RaycastHit groundedHit;

    public float currentDistanceToGround;

    private bool allowCrashSound = true;

    private WaitForSeconds allowCrashSoundDelay = new WaitForSeconds(3);

    private int airtimeFrameCounter = 0;

    private int airtimeFrameMax = 180;

    private float timeOfLastPush = 0;

    private float minTimeBetweenPushes = 0.6f;
     
    /// <summary>
    /// Length of the ground ray. The pushAwayFrom check uses a third of it.
    /// </summary>
    const float groundedDistance = 2f;

    private void Start()
    {
        // Rigidbody centers of mass are local, so this puts the mass point 0.1 below the body's
        // origin.
        vehicle.rb.centerOfMass = new Vector3(0, -0.1f, 0);
    }

    public void Accelerate(bool buttonDown)
    {
        if (buttonDown)
        {
            // Animation, engine audio and particles change only when the state flips, so a
            // repeated press does not restart them.
            if (!accelerating)
            {
                vehicle.anim.SetBool("Drive", true);
                driverAudioSrc.Play();
                vehicle.driveParticles.Play();
            }
            accelerating = true;
        }
        else
        {
            if (accelerating)
            {
                vehicle.anim.SetBool("Drive", false);
                driverAudioSrc.Stop();

                vehicle.driveParticles.Stop();
            }
            accelerating = false;
        }
    }

    IEnumerator AllowCrashSound()
    {
        // After a played crash sound, further landings stay silent for 3 seconds.
        yield return allowCrashSoundDelay;
        allowCrashSound = true;
    }

    private void FixedUpdate()
    {
        // While dead, nothing else runs, and wasGrounded keeps its last value.
        if (vehicle.dead)
        {
            drawTrails = false;
            return;
        }

        isGrounded = IsGrounded();
        isNotTooSteep = IsNotTooSteep();

        centerOfMassDebugSphere.transform.position = vehicle.rb.worldCenterOfMass;

        

        // wasGrounded starts as true, so the first step never counts as a landing.
        if (isGrounded && !wasGrounded)
        {
            //smoke particles
            vehicle.driveParticles.Play();

            //play sound tank crashes into the ground
            if (allowCrashSound)
            {
                allowCrashSound = false;
                vehicle.audioSource.PlayOneShot(vehicle.gl.sfx.TankCrashes());
                StartCoroutine(AllowCrashSound());
            }
            
            if (accelerating)
            {
                driverAudioSrc.Play();
            }
        }
        else if(!isGrounded && wasGrounded)
        {
            //stop particles
            vehicle.driveParticles.Stop();

            driverAudioSrc.Stop();
        }

        if (isGrounded)
        {
            airtimeFrameCounter = 0;
            // Opposes sideways sliding: the lateral share of the velocity direction is negated and
            // rounded to 0.1 steps. For example, a right component of 0.37 becomes -0.4 and pushes
            // left. It is applied only above a speed of 0.5.
            float dragForceToApply = -Vector3.Dot(vehicle.rb.velocity.normalized, transform.right);
            dragForceToApply = 0.1f * Mathf.Round(dragForceToApply/0.1f);

            if (vehicle.rb.velocity.magnitude < maxPositiveSpeed && accelerating)
            {
                // The drive force stops once the speed reaches maxPositiveSpeed.
                vehicle.rb.AddForce(transform.forward * vehicle.rb.mass * maxPositiveSpeed * driveForceMulti);
            }

            if(vehicle.rb.velocity.magnitude > 0.5f)
            {
                vehicle.rb.AddForce(dragForceToApply * transform.right * vehicle.rb.mass * dragForceMulti);
                Debug.DrawRay(transform.position, dragForceToApply * transform.right * vehicle.rb.mass * dragForceMulti, Color.cyan);
            }
        }
        else
        {
            // Counts physics steps in the air. At Unity's default 0.02 s step, the 180-step limit
            // is 3.6 s.
            airtimeFrameCounter++;
        }
        debugVelocity = vehicle.rb.velocity;

        rotToTargetAngle = Quaternion.Angle(vehicle.transform.rotation, currentTargetRotVehicle);

        Vector3 vecXFixed = transform.forward;
        vecXFixed = Vector3.ProjectOnPlane(vecXFixed, Vector3.up);
        
        // A yaw heading in degrees from world forward. Facing +z gives 0, +x gives 90 and -x gives
        // 270.
        float currentRotY = Angle360(Vector3.forward, -vecXFixed);

        //set vehicles target rot
        vehicle.vehicleTargetRot = new Vector3(vehicle.transform.eulerAngles.x, vehicle.cannonRotationReference.eulerAngles.y + angle, vehicle.transform.eulerAngles.z);

        //here we tell the rb of the vehicle where to turn to
        currentTargetRotVehicle = Quaternion.AngleAxis(angle - currentRotY, transform.up)* transform.rotation;

        //rotate arrowTransform
        Quaternion newArrowRotTarget = Quaternion.Euler(new Vector3(arrowTransform.transform.eulerAngles.x, vehicle.vehicleTargetRot.y, arrowTransform.transform.eulerAngles.z));
        arrowTransform.rotation = Quaternion.RotateTowards(arrowTransform.rotation, newArrowRotTarget, rotationStepArrow);

        if (isGrounded && debugRotation)
        {
            // Differences within 5 degrees are ignored. Larger ones turn the tank by at most 5
            // degrees per physics step, and only while grounded.
            if (angle - currentRotY > rotationStep || angle - currentRotY < -rotationStep)
            {
                vehicle.rb.MoveRotation(Quaternion.RotateTowards(vehicle.transform.rotation, currentTargetRotVehicle, rotationStep));
            }
        }

        wasGrounded = isGrounded;

        if(airtimeFrameCounter > airtimeFrameMax)
        {
            Debug.Log("max airtime exceeded, boosting vehicle with id " + vehicle.deviceId + " upwards");
            PushUpwards();
        }
    }

    public void UpdateRotation(JToken moveData)
    {
        vehicle.stepsSinceLastIdleAniChange = 0;
        if (vehicle.anim.GetCurrentAnimatorStateInfo(0).IsName("Tank_IdleA") || vehicle.anim.GetCurrentAnimatorStateInfo(0).IsName("Tank_IdleB"))
        {
            vehicle.anim.Play("Tank_Idle", 0);
        }

        if (moveData["degree"] != null && vehicle.driver.isGrounded)
        {
            // The controller degree is offset by 90. Input is ignored while the tank is airborne
            // or when the degree key is absent.
            angle = (float)moveData["degree"] + 90;
        }
    }

    void PushUpwards()
    {
        // Rate-limited to one push per 0.6 s. Each push adds a mostly upward force with random
        // horizontal parts, scaled by mass × 150.
        if(Time.time - timeOfLastPush >= minTimeBetweenPushes)
        {
            Debug.Log("push up. Time since last is "+(Time.time - timeOfLastPush));
            vehicle.rb.AddForce(transform.up + new Vector3(UnityEngine.Random.Range(-1f, 1f), 1, UnityEngine.Random.Range(-1f, 1f)) * vehicle.rb.mass * 150);
            // Sets the airtime counter to a third of the limit, so another airtime push needs 120
            // more steps in the air.
            airtimeFrameCounter = airtimeFrameMax / 3;

            timeOfLastPush = Time.time;
        }
    }

    public bool IsNotTooSteep()
    {
        Vector3 vecXFixed = transform.forward;
        vecXFixed = Vector3.ProjectOnPlane(vecXFixed, Vector3.up);
        // Pitch is measured as the angle between forward and its horizontal projection. Under 45
        // degrees counts as not too steep.
        float currentRotX = Vector3.Angle(transform.forward, vecXFixed);

        return (currentRotX < 45);
    }

    public bool IsGrounded()
    {
        Debug.DrawRay(cubeTransform.position, -transform.up * groundedDistance, Color.red);
        // The ray starts at cubeTransform and points along the tank's own down, so it follows the
        // tank's tilt.
        bool grounded = Physics.Raycast(cubeTransform.position, -transform.up, out groundedHit, groundedDistance, countsAsGroundedOn);

        if(!grounded)
        {
            bool shouldPushUp = Physics.Raycast(cubeTransform.position, -transform.up, groundedDistance / 3f, pushAwayFrom);
            if(shouldPushUp)
            {
                PushUpwards();
            }
        }

        currentDistanceToGround = groundedHit.distance;
        
        // Trails are drawn only when grounded, close enough to the ground and still under the
        // vehicle's original parent.
        if(groundedHit.distance < maxDistForTrails && grounded && vehicle.transform.parent == vehicle.originalParent)
        {
            drawTrails = true;
        }
        else
        {
            drawTrails = false;
        }

        // colliderNormal keeps the last ground normal while the tank is airborne.
        if (grounded && groundedHit.collider != null)
        {
            colliderNormal = groundedHit.normal;
        }
        
        return (grounded);
        
    }

    private float Angle360(Vector3 from, Vector3 to)
    {
        float yCross = Mathf.Sign(Vector3.Dot(Vector3.up, Vector3.Cross(from, to)));
        float normalAngle = Vector3.Angle(from, to);

        // The signed angle is shifted by 180 into the range 0 to 360.
        return (yCross * normalAngle + 180f) % 360f;
    }
}
