/*
 * Spins the object by speed Euler degrees on every fixed physics step.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
	public Vector3 speed;

	void FixedUpdate ()
	{
		transform.Rotate (speed);
	}

}
