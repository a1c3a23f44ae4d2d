/*
 * Destroys its own GameObject lifetime seconds of scaled game time after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
	public float lifetime;

	void Start()
	{
		StartCoroutine (Die ());
	}

	IEnumerator Die()
	{
		yield return new WaitForSeconds (lifetime);

		Destroy (gameObject);
	}
}
