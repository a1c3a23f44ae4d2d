/*
 * Shows or hides a bridge: activating plays a sound, sets the animator's Open flag and enables the
 * collider; deactivating jumps to the hidden animation and disables the collider.
 */
using UnityEngine;

public class Int_Bridge : A_InteractiveElement
{
    private Animator anim;

    public AudioSource audioSrc;
    public Collider bridgeCollider;

    // Use this for initialization
    void Start()
    {
        anim = GetComponentInChildren<Animator>();
    }

    public override void Activate()
    {
        audioSrc.PlayOneShot(GameObject.FindObjectOfType<SFXController>().bridgeAppear);
        anim.SetBool("Open", true);
        bridgeCollider.enabled = true;
    }

    public override void Deactivate()
    {
        // Switches the animator straight to the hidden state without going through transitions;
        // the Open flag keeps whatever value it had.
        anim.Play("Bridge_hidden");
        bridgeCollider.enabled = false;
    }
}
