/*
 * Opens and closes a door through its animator bool and door sounds, and after closing repeatedly
 * pushes players out of the doorway. The sound controller is looked up on first use by either
 * call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Int_SimpleDoor : A_InteractiveElement {

    public Transform leftWing;
    public Transform rightWing;

    private RaycastHit hit;
    private Vehicle hitPlayer;
    private Animator doorAnim;

    public AudioSource audioSrc;
    private SFXController sfx;
    private WaitForSeconds wait = new WaitForSeconds(0.3f);

    // Use this for initialization
    void Start () {
        doorAnim = GetComponentInChildren<Animator>();
    }

    public override void Activate()
    {
        if(sfx == null)
        {
            sfx = FindObjectOfType<SFXController>();
        }
        audioSrc.PlayOneShot(sfx.doorOpen);
        doorAnim.SetBool("Open", true);
    }

    public override void Deactivate()
    {
        if (sfx == null)
        {
            sfx = FindObjectOfType<SFXController>();
        }
        audioSrc.PlayOneShot(sfx.doorClose);
        doorAnim.SetBool("Open", false);
        StartCoroutine(ShovePlayersAway());
    }

    IEnumerator ShovePlayersAway()
    {
        bool raycastAgain = true;
        while(raycastAgain)
        {
            // Sweeps a sphere of radius 1 from the left wing toward the right wing with no
            // distance limit; only a first hit tagged Player keeps the loop going.
            if (Physics.SphereCast(leftWing.position, 1f, rightWing.position - leftWing.position, out hit))
            {
                if (hit.transform.tag == "Player")
                {
                    hitPlayer = hit.transform.GetComponent<Vehicle>();
                    // Scaling the force by mass gives every player the same push acceleration,
                    // whatever their mass.
                    hitPlayer.rb.AddForce(-transform.forward * hitPlayer.rb.mass * 250f);
                    raycastAgain = true;
                }
                else
                {
                    raycastAgain = false;
                }
            }
            else
            {
                raycastAgain = false;
            }
            //just for safety:
            if(doorAnim.GetCurrentAnimatorStateInfo(0).IsName("Door_Closed") == true)
            {
                Debug.Log("door is closed, not casting again. otherwise, would have casted: " + raycastAgain);
                raycastAgain = false;
            }
            // Casts repeat every 0.3 s until nothing or a non-player is hit, or until the animator
            // reaches the closed state.
            yield return wait;
        }
    }

}
