/*
 * Makes an arena enemy idle out of step with others and now and then play a search animation.
 * Awake starts the Idle state at a random point in its clip; FixedUpdate counts physics steps and,
 * after a random 200 to 2999 steps, sets SearchPlayer, which a coroutine clears one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyArenaBehaviour : MonoBehaviour
{
    private Animator animator;
    private float offset;
    private int idleTimer = 0;
    private int maxTime = 0;

	// Use this for initialization
	void Awake ()
	{
	    animator = GetComponent<Animator>();

	    offset = Random.Range(0f, animator.GetCurrentAnimatorStateInfo(0).length);
	    animator.Play("Idle", 0, offset);

	    SetMaxTime();
	}

    private void FixedUpdate()
    {
        idleTimer ++;
        if (idleTimer > maxTime)
        {
            animator.SetBool("SearchPlayer", true);
            SetMaxTime();
        }
    }

    private void SetMaxTime()
    {
        idleTimer = 0;
        maxTime = Random.Range(200, 3000);
        StartCoroutine(ResetAni());
    }

    IEnumerator ResetAni()
    {
        yield return new WaitForSeconds(1f);
        animator.SetBool("SearchPlayer", false);   
    }
}
